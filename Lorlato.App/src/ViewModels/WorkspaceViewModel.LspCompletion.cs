using System.Diagnostics.CodeAnalysis;
using Lorlato.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CompletionModels = Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel
{
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// The source generator raises change notification only when the selected completion item
    /// actually changes.
    /// </summary>
    [ObservableProperty]
    public partial LspCompletionItem? SelectedCompletion { get; set; }
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    public partial bool IsCompletionPopupOpen { get; set; }
#endif

    [ObservableProperty]
    public partial string CompletionStatusText { get; set; } = string.Empty;
}
