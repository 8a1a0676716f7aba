/*
 * Shows one code segment from a chat message, bound as DataContext, as a shortened preview that
 * the user can expand to the full content or copy to the clipboard. Each DataContext change runs
 * ApplySegment, which fills the header and resets to the preview. ApplyText swaps the text,
 * reapplies highlighting and records the state that the toggle handler flips.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Lorlato.Core.Models;

namespace Lorlato.App.Controls;

/// <summary>
/// A single fenced code block: a LanguageLabel + Copy header over a syntax-highlighted,
/// readonly TextEditor, with a "Show more"/"Show less" toggle when the block is longer than
/// the preview limit.
/// </summary>
public partial class ChatCodeBlockControl : UserControl
{
    /// <summary>
    /// Only ApplyText writes this, so the toggle always inverts the state last shown.
    /// </summary>
    private bool _expanded;

    public ChatCodeBlockControl()
    {
        InitializeComponent();
        // A rebind fills the labels again and collapses the block back to the preview.
        DataContextChanged += (_, _) => ApplySegment();
    }

    private void ApplySegment()
    {
        // A null or non-segment context leaves the controls as they were.
        if (DataContext is not ChatSegment segment) return;

        if (this.FindControl<TextBlock>("LanguageLabel") is { } label)
            label.Text = string.IsNullOrWhiteSpace(segment.Language) || segment.Language == "text"
                ? "code" : segment.Language;
        if (this.FindControl<TextBlock>("HiddenCountLabel") is { } hidden)
            hidden.Text = segment.ExpandLabel;
        if (this.FindControl<Button>("ToggleButton") is { } toggle)
            toggle.IsVisible = segment.HiddenLineCount > 0;

        ApplyText(segment, expanded: false);
    }

    private void ApplyText(ChatSegment segment, bool expanded)
    {
        if (this.FindControl<AvaloniaEdit.TextEditor>("CodeViewer") is not { } viewer) return;

        viewer.Text = expanded ? segment.Content : segment.PreviewContent;
        // The language is turned into a file name, e.g. "Python" becomes "block.py".
        TextMateHelper.InstallSyntaxHighlighting(
            viewer, "block." + MapExtension(segment.Language), "Match UI theme", "Amethyst");

        if (this.FindControl<Button>("ToggleButton") is { } toggle)
            toggle.Content = expanded ? "Show less" : segment.ExpandLabel;
        _expanded = expanded;
    }

    private void OnToggleClicked(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not ChatSegment segment) return;
        // Flips between the preview and the full content.
        ApplyText(segment, !_expanded);
    }

    private async void OnCopyClicked(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not ChatSegment segment) return;
        try
        {
            // A control not attached to a window has no top level, so nothing is copied and the
            // label stays unchanged.
            var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            if (clipboard is not null)
            {
                // This copies the full Content even while only the preview is shown.
                await clipboard.SetTextAsync(segment.Content);
                if (this.FindControl<TextBlock>("CopyLabel") is { } copyLabel)
                    copyLabel.Text = "Copied";
            }
        }
        catch { }
    }

    /// <summary>
    /// Matching is case-insensitive, so "C#" gives "cs". Null, empty or unknown names give "txt".
    /// </summary>
    private static string MapExtension(string? language) => (language ?? string.Empty).ToLowerInvariant() switch
    {
        "csharp" or "cs" or "c#" => "cs",
        "js" or "javascript" => "js",
        "ts" or "typescript" => "ts",
        "python" or "py" => "py",
        "rs" or "rust" => "rs",
        "golang" or "go" => "go",
        "java" => "java",
        "kotlin" => "kt",
        "rb" or "ruby" => "rb",
        "php" => "php",
        "swift" => "swift",
        "cpp" or "c++" => "cpp",
        "c" => "c",
        "header" or "h" => "h",
        "html" => "html",
        "css" => "css",
        "scss" => "scss",
        "json" => "json",
        "yaml" or "yml" => "yml",
        "xml" => "xml",
        "sql" => "sql",
        "sh" or "bash" or "shell" => "sh",
        "powershell" or "ps1" => "ps1",
        "md" or "markdown" => "md",
        "docker" or "dockerfile" => "dockerfile",
        "toml" => "toml",
        "ini" => "ini",
        "diff" or "patch" => "diff",
        "xaml" => "xaml",
        "razor" => "razor",
        "vue" => "vue",
        "graphql" => "graphql",
        "text" or "plaintext" or "" => "txt",
        _ => "txt",
    };
}
