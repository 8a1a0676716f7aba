// TEMPORARY until WorkspaceViewModel.11 lands: the .11 member WorkspaceViewModel.13.cs calls.
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel
{
    /// <summary>Writes the chunk to its file in the workspace.</summary>
    private Task ApplyDiffChunkAsync(UnifiedDiffChunk chunk) =>
        _diffApplier.ApplyDiffChunkAsync(Workspace?.RootPath ?? string.Empty, chunk);
}
