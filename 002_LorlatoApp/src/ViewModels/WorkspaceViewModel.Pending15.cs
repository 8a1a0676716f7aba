// TEMPORARY until WorkspaceViewModel.13 lands
// Throwaway declarations of what WorkspaceViewModel.11 (and the toolchain probe) call from the
// issue-16 files, so the build holds until those files are in it. No behaviour lives here.
using System.Collections.ObjectModel;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel
{
    public ObservableCollection<ChatMessage> ChatMessages => throw new NotImplementedException();

    public Task SendPromptAsync() => throw new NotImplementedException();
}

public static class WorkspaceHelpers
{
    public static string ResolveProbeExecutable(string toolName, string installCommand) => throw new NotImplementedException();
}
