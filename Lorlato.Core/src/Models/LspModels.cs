/*
 * Plain data shapes for language-server results: diagnostics, completions, locations, hover text,
 * text edits and signature parameters. Alongside them are the definition used to describe a server
 * and an observable status row. Computed properties turn the raw fields into compact display text,
 * such as file:line labels, severity letters and colors, one-line hover previews and range
 * descriptions. Line and column fields default to 1.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.IO;

namespace Lorlato.Core.Models;

/// <summary>LSP diagnostic shown on the right rail.</summary>
public class LspDiagnostic
{
    public string FilePath { get; set; } = string.Empty;
    public int Line { get; set; } = 1;
    public int Column { get; set; } = 1;
    public int Length { get; set; } = 1;
    public string Message { get; set; } = string.Empty;
    public DiagnosticSeverity Severity { get; set; }
    public string Source { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string LocationText => $"{Path.GetFileName(FilePath)}:{Line}";

    /// <summary>
    /// Any severity other than Error, Warning or Information maps to "H".
    /// </summary>
    public string SeverityLetter => Severity switch
    {
        DiagnosticSeverity.Error => "E",
        DiagnosticSeverity.Warning => "W",
        DiagnosticSeverity.Information => "I",
        _ => "H"
    };

    public string SeverityColor => Severity switch
    {
        DiagnosticSeverity.Error => "#F85149",
        DiagnosticSeverity.Warning => "#F5A524",
        DiagnosticSeverity.Information => "#58A6FF",
        _ => "#8B949E"
    };
}

/// <summary>LSP completion item.</summary>
public class LspCompletionItem
{
    public string Label { get; set; } = string.Empty;
    public string Detail { get; set; } = string.Empty;
    /// <summary>
    /// Kind is kept as display text rather than an enum and defaults to "Text".
    /// </summary>
    public string Kind { get; set; } = "Text";
    public string Documentation { get; set; } = string.Empty;
    /// <summary>What accepting the item inserts, as the server gives it; empty for the label.</summary>
    public string InsertText { get; set; } = string.Empty;
    /// <summary>What the typed word is matched against, as the server gives it; empty for the insert text.</summary>
    public string FilterText { get; set; } = string.Empty;
}

/// <summary>LSP location result.</summary>
public class LspLocation
{
    public string FilePath { get; set; } = string.Empty;
    public int Line { get; set; } = 1;
    public int Column { get; set; } = 1;
    public string DisplayText => $"{Path.GetFileName(FilePath)}:{Line}:{Column}";
}

/// <summary>LSP hover content.</summary>
public class LspHover
{
    public string Content { get; set; } = string.Empty;
    public bool IsMarkdown { get; set; }
    public bool HasContent => !string.IsNullOrWhiteSpace(Content);
    /// <summary>
    /// The content is cut to 80 characters before line breaks are replaced, and the ellipsis is
    /// added only when it was longer. Each CR and LF becomes a space, so a CRLF turns into two
    /// spaces.
    /// </summary>
    public string Preview => Content.Length > 80 ? Content[..80].Replace("\n", " ").Replace("\r", " ") + "…" : Content.Replace("\n", " ").Replace("\r", " ");
}

/// <summary>LSP server definition.</summary>
public class LspServerDefinition
{
    public string Name { get; set; } = string.Empty;
    public string Language { get; set; } = string.Empty;
    /// <summary>
    /// Both lists start out empty, never null.
    /// </summary>
    public List<string> Extensions { get; set; } = [];
    public string Command { get; set; } = string.Empty;
    public List<string> Arguments { get; set; } = [];
    public string LanguageId { get; set; } = string.Empty;
    public string InstallHint { get; set; } = string.Empty;
}

/// <summary>LSP server status.</summary>
public partial class LspServerStatus : ObservableObject
{
    [ObservableProperty]
    public partial bool IsRunning { get; set; }

    [ObservableProperty]
    public partial string StatusText { get; set; } = "Stopped";

    public string Name { get; set; } = string.Empty;
    public string Language { get; set; } = string.Empty;

    [ObservableProperty]
    public partial int DiagnosticCount { get; set; }

    public string BadgeText => IsRunning ? "RUNNING" : "STOPPED";
    public string BadgeColor => IsRunning ? "#23D18B" : "#8B949E";
}

/// <summary>LSP text edit.</summary>
public class LspTextEdit
{
    public int StartLine { get; set; } = 1;
    public int StartColumn { get; set; } = 1;
    public int EndLine { get; set; } = 1;
    public int EndColumn { get; set; } = 1;
    public string NewText { get; set; } = string.Empty;
    public string RangeText => StartLine == EndLine ? $"Ln {StartLine}, Col {StartColumn}–{EndColumn}" : $"Ln {StartLine}:{StartColumn} → {EndLine}:{EndColumn}";
}

/// <summary>Represents an individual function argument type hint parameter,
/// parsed from a Language Server Protocol (LSP) SignatureHelp response.
/// </summary>
public class LspParameterInfo
{
    public string Label { get; set; } = string.Empty;
    public string Documentation { get; set; } = string.Empty;
}
