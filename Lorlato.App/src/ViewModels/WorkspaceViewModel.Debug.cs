using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Lorlato.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.App.ViewModels;

/// <summary>
/// Debug Adapter Protocol integration for <see cref="WorkspaceViewModel"/>.
/// </summary>
public partial class WorkspaceViewModel
{
    // -------------------------------------------------------------------------
    // Debug state observable properties
    // -------------------------------------------------------------------------

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(BreakpointCountText))]
    public partial ObservableCollection<DebugBreakpoint> DebugBreakpoints { get; set; } = [];

    /// <summary>
    /// Replacing this collection notifies bindings, but edits to the existing instance go only
    /// through its own collection events.
    /// </summary>
    [ObservableProperty]
    public partial ObservableCollection<DebugStackFrame> DebugCallStack { get; set; } = [];

    [ObservableProperty]
    public partial ObservableCollection<DebugVariable> DebugVariables { get; set; } = [];

    [ObservableProperty]
    public partial ObservableCollection<RegisterParser.Register> DebugRegisters { get; set; } = [];

    [ObservableProperty]
    public partial ObservableCollection<DisassemblyParser.Instruction> DebugDisassembly { get; set; } = [];

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// Null means no call stack frame is selected.
    /// </summary>
    [ObservableProperty]
    public partial DebugStackFrame? SelectedDebugFrame { get; set; }
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// DebugState has no stored copies of its dependents; IsDebugPaused, IsDebugActive and
    /// DebugStateText are re-read when it changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDebugPaused), nameof(IsDebugActive), nameof(DebugStateText))]
    public partial DebugSessionState DebugState { get; set; } = DebugSessionState.Idle;
#endif

    [ObservableProperty]
    public partial string DebugStatusText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string DebugConsoleText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial ObservableCollection<DebugAdapterStatus> DebugAdapterStatuses { get; set; } = [];

    // -------------------------------------------------------------------------
    // Build / Program detection state observable properties
    // -------------------------------------------------------------------------

    [ObservableProperty]
    public partial string ToolchainConfigJson { get; set; } = string.Empty;

    /// <summary>
    /// Problems are kept as a list separate from ToolchainConfigStatus, so the status line can be
    /// shown without the full problem list.
    /// </summary>
    [ObservableProperty]
    public partial ObservableCollection<string> ToolchainConfigProblems { get; set; } = [];

    [ObservableProperty]
    public partial string ToolchainConfigStatus { get; set; } = string.Empty;

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    public partial bool HasToolchainConfig { get; set; }
#endif

    [ObservableProperty]
    public partial ObservableCollection<string> BuildOutput { get; set; } = [];

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// CanBuild depends on both DetectedBuildProfile and IsBuilding, so each one notifies it on
    /// change.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(BuildProfileText), nameof(CanBuild), nameof(HasBuildProfile))]
    public partial BuildProfile? DetectedBuildProfile { get; set; }
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// While true, CanBuild is re-evaluated, so a second build is not offered during a running one.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanBuild))]
    public partial bool IsBuilding { get; set; }
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// Null until a build has finished.
    /// </summary>
    [ObservableProperty]
    public partial Lorlato.Core.Build.BuildRunner.BuildResult? LastBuildResult { get; set; }
#endif

    [ObservableProperty]
    public partial string BuildStatusText { get; set; } = string.Empty;

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(RunTargetText), nameof(CanRun))]
    public partial RunProfile? DetectedRunProfile { get; set; }
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// CanRun is recomputed from both DetectedRunProfile and IsProgramRunning, so each one notifies
    /// it on change.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanRun))]
    public partial bool IsProgramRunning { get; set; }
#endif
}
