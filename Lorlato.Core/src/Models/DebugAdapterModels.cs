using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.Core.Models;

/// <summary>A breakpoint — live in the editor, or parked in the Debug panel until its source opens.</summary>
public partial class DebugBreakpoint : ObservableObject
{
    /// <summary>Absolute path of the file the breakpoint belongs to.</summary>
    public string FilePath { get; set; } = "";

    /// <summary>1-based line number.</summary>
    public int Line { get; set; } = 1;

    /// <summary>False leaves the marker in place but withholds it from the adapter.</summary>
    [ObservableProperty]
    public partial bool IsEnabled { get; set; } = true;

    /// <summary>The adapter accepted and bound it.</summary>
    [ObservableProperty]
    public partial bool IsVerified { get; set; }

    /// <summary>Optional break-condition expression.</summary>
    public string Condition { get; set; } = "";

    /// <summary>Short display text for the Breakpoints panel.</summary>
    public string LocationText => Path.GetFileName(FilePath) + ":" + Line;

    /// <summary>Marker colour — red while enabled, grey once unticked.</summary>
    public string DotColor => IsEnabled
        ? "#F85149"
        : "#6E7681";
}

/// <summary>A single stop location within a thread's call stack.</summary>
public class DebugStackFrame
{
    /// <summary>Adapter-assigned frame id (used for scope requests).</summary>
    public int Id { get; set; }

    /// <summary>Display name (function name).</summary>
    public string Name { get; set; } = "";

    /// <summary>Source path (may be empty for frames without source info).</summary>
    public string FilePath { get; set; } = "";

    /// <summary>1-based line number.</summary>
    public int Line { get; set; } = 1;

    /// <summary>Column number.</summary>
    public int Column { get; set; } = 1;

    /// <summary>Panel text — <c>&lt;frame&gt;  (&lt;file&gt;:&lt;line&gt;)</c> when source is known, else just the frame name.</summary>
    public string DisplayText => !string.IsNullOrWhiteSpace(FilePath)
        ? $"{Name}  ({Path.GetFileName(FilePath)}:{Line})"
        : Name;
}

/// <summary>A named variable scope in a stack frame (e.g. Locals, Arguments).</summary>
public class DebugScope
{
    /// <summary>Adapter reference id used to request child variables.</summary>
    public int VariablesReference { get; set; }

    /// <summary>Scope display name (e.g. "Locals", "Arguments", "Registers").</summary>
    public string Name { get; set; } = "";

    /// <summary>True when the scope is expensive to expand (deep nesting).</summary>
    public bool IsExpensive { get; set; }
}

/// <summary>A variable entry with optional child variables.</summary>
public class DebugVariable
{
    /// <summary>Variable display name.</summary>
    public string Name { get; set; } = "";

    /// <summary>Value display string.</summary>
    public string Value { get; set; } = "";

    /// <summary>Type display string (may be empty when the adapter does not report it).</summary>
    public string Type { get; set; } = "";

    /// <summary>
    /// Child reference id — positive when the variable can expand.
    /// </summary>
    public int VariablesReference { get; set; }

    /// <summary>True when this variable can be expanded.</summary>
    public bool CanExpand => VariablesReference > 0;

    /// <summary>Resolved tree display text — <c>name: type = value</c>, or <c>name = value</c> without type info.</summary>
    public string DisplayText => !string.IsNullOrWhiteSpace(Type)
        ? $"{Name}: {Type} = {Value}"
        : $"{Name} = {Value}";
}

/// <summary>A debug thread entry.</summary>
public class DebugThread
{
    /// <summary>Adapter-assigned thread id.</summary>
    public int Id { get; set; }

    /// <summary>Thread display name.</summary>
    public string Name { get; set; } = "";
}

/// <summary>Describes a known debug adapter.</summary>
public class DebugAdapterDefinition
{
    /// <summary>Display name (e.g. "netcoredbg (.NET)").</summary>
    public string Name { get; set; } = "";

    /// <summary>Primary language identifier (e.g. "csharp").</summary>
    public string Language { get; set; } = "";

    /// <summary>File extensions this adapter applies to (e.g. [".cs", ".cshtml"]).</summary>
    public List<string> Extensions { get; set; } = [];

    /// <summary>Executable name (without path) once installed (e.g. "netcoredbg").</summary>
    public string Command { get; set; } = "";

    /// <summary>Arguments passed to the adapter executable.</summary>
    public List<string> Arguments { get; set; } = [];

    /// <summary>Guidance shown when the user must supply the adapter themselves.</summary>
    public string InstallHint { get; set; } = "";
}
