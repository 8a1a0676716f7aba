using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text.Json;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Lorlato.Client;
using Lorlato.Core.Models;
using Lorlato.McpServer;
using Lorlato.Server.Contracts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel : ViewModelBase
{
    /// <summary>
    /// Partial properties with [ObservableProperty] get a generated body that raises
    /// PropertyChanged only when the new value differs from the old one.
    /// </summary>
    [ObservableProperty] public partial WidgetValidationResult WidgetValidation { get; set; }

    [ObservableProperty] public partial string WidgetSdkStatusText { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] public partial bool IsWidgetSdkPanelOpen { get; set; }
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// Changing RenamePreview also raises PropertyChanged for HasRenamePreview, so bindings on that
    /// flag refresh whenever a preview is set or cleared.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasRenamePreview))]
    public partial LspWorkspaceEdit? RenamePreview { get; set; }
#endif

    [ObservableProperty] public partial string RenameNewName { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] public partial bool IsRenamePanelOpen { get; set; }
#endif

    [ObservableProperty] public partial string RenameStatusText { get; set; }

    /// <summary>
    /// Replacing the collection raises PropertyChanged for HasCodeActions; adding or removing items
    /// in the existing collection does not, so swap in a new collection to refresh that flag.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCodeActions))]
    public partial ObservableCollection<LspCodeAction> CodeActions { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] public partial bool IsCodeActionsPanelOpen { get; set; }
#endif

    [ObservableProperty] public partial string CodeActionsStatusText { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// Setting or clearing SignatureHelp also notifies HasSignatureHelp, so a null value here is
    /// how the popup state is turned off.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSignatureHelp))]
    public partial LspSignatureHelp? SignatureHelp { get; set; }
#endif

    [ObservableProperty] public partial string FormatStatusText { get; set; }

    [ObservableProperty] public partial string SymbolsStatusText { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// These Has* flags carry no linked notification, so they stay in step with their results only
    /// where they are assigned.
    /// </summary>
    [ObservableProperty] public partial bool HasDocumentSymbols { get; set; }
#endif

    [ObservableProperty] public partial string WorkspaceSymbolQuery { get; set; }

    [ObservableProperty] public partial string WorkspaceSymbolsStatusText { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] public partial bool HasWorkspaceSymbols { get; set; }
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] public partial bool IsSearchingWorkspaceSymbols { get; set; }
#endif

    [ObservableProperty] public partial string FoldingStatusText { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] public partial bool HasFoldingRanges { get; set; }
#endif

    /// <summary>
    /// Index into the current selection-range chain; it is a plain int with no range check at this
    /// point.
    /// </summary>
    [ObservableProperty] public partial int SelectionRangeIndex { get; set; }

    [ObservableProperty] public partial string SelectionRangeStatusText { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] public partial bool HasSelectionRanges { get; set; }
#endif

    [ObservableProperty] public partial string SemanticTokensStatusText { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] public partial bool HasSemanticTokens { get; set; }
#endif

    [ObservableProperty] public partial string InlayHintsStatusText { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] public partial bool HasInlayHints { get; set; }
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] public partial bool ShowInlayHints { get; set; }
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] public partial LspCallHierarchyItem? CallHierarchyRoot { get; set; }
#endif

    [ObservableProperty] public partial string CallHierarchyStatusText { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] public partial bool HasCallHierarchy { get; set; }
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] public partial bool IsDetectingToolchains { get; set; }
#endif

    [ObservableProperty] public partial string PathRepairStatus { get; set; }
}
