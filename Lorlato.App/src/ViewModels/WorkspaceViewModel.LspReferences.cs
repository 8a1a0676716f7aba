using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Lorlato.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using ReferenceModels = Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel
{
    // -------------------------------------------------------------------------
    // LSP References Observable Properties
    // -------------------------------------------------------------------------

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReferenceCountText), nameof(HasReferences))]
    public partial ObservableCollection<LspLocation> References { get; set; } = [];

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// Opening the panel and filling References are separate properties, so the panel can be open
    /// while the list is empty.
    /// </summary>
    [ObservableProperty]
    public partial bool IsReferencesPanelOpen { get; set; }
#endif

    [ObservableProperty]
    public partial string ReferencesStatusText { get; set; } = string.Empty;

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// Null means no hover information is currently shown.
    /// </summary>
    [ObservableProperty]
    public partial LspHover? CurrentHover { get; set; }
#endif
}
