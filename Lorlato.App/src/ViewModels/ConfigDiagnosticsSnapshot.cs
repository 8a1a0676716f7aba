/*
 * Holds, as immutable records, the inputs a config-readiness check reads: fallback provider tiers,
 * auto-continue limits, role-to-model assignments, workspace, terminal and MCP server state.
 * Values are set through init-only properties, and collections left unset start empty rather than
 * null.
 */
using System;
using System.Collections.Generic;

namespace Lorlato.App.ViewModels;

public sealed record ConfigDiagnosticsFallbackTier(
    string ProviderName,
    string BaseUrl,
    string Model,
    string ApiKey,
    bool IsEnabled);

public sealed record ConfigDiagnosticsAssignment(
    string RoleName,
    string ModelName);

/// <summary>
/// Immutable view of the inputs the config-readiness diagnostics are evaluated against.
/// </summary>
public sealed record ConfigDiagnosticsSnapshot
{
    public IReadOnlyList<ConfigDiagnosticsFallbackTier> FallbackTiers { get; init; } =
        Array.Empty<ConfigDiagnosticsFallbackTier>();

    public int AutoContinueMaxIterations { get; init; }
    public int AutoContinueStallTimeoutSeconds { get; init; }
    public string AutoContinueCustomDirectives { get; init; } = string.Empty;

    public IReadOnlyList<ConfigDiagnosticsAssignment> DagAssignments { get; init; } =
        Array.Empty<ConfigDiagnosticsAssignment>();
    /// <summary>
    /// The default set uses the ordinal comparer, so membership tests on it are case-sensitive.
    /// </summary>
    public IReadOnlySet<string> ResolvableTierModels { get; init; } = new HashSet<string>();

    public bool HasWorkspace { get; init; }
    public string WorkspaceRootPath { get; init; } = string.Empty;

    public bool HasTerminalSession { get; init; }

    /// <summary>
    /// The two MCP counts are independent ints, and nothing here keeps the connected count within
    /// the server count.
    /// </summary>
    public int McpServerCount { get; init; }
    public int McpConnectedCount { get; init; }
}
