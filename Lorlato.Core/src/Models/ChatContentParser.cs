using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace Lorlato.Core.Models;

/// <summary>
/// Splits one chat-message body into renderable <see cref="ChatSegment"/>s: fenced code
/// blocks and inline images stay structured rather than being dumped as one text blob.
/// Kept as pure Core logic so the rules are testable without a UI host.
/// </summary>
public static class ChatContentParser
{
    /// <summary>
    /// Matches a fenced code block: an opening ``` or ~~~ fence + optional language tag,
    /// the code body, then a matching closing fence. Non-greedy body so two adjacent
    /// blocks don't swallow each other.
    /// </summary>
    private static readonly Regex FenceRegex = new(
        @"(?<fence>```+|~~~+)[ \t]*(?<lang>[A-Za-z0-9_+\-.#]*)[ \t]*\r?\n(?<code>[\s\S]*?)(?:\r?\n)?(?<close>\k<fence>)",
        RegexOptions.Compiled);

    /// <summary>Markdown image: <c>![alt](src "optional title")</c>.</summary>
    private static readonly Regex MarkdownImageRegex = new(
        @"!\[(?<alt>[^\]]*)\]\((?<src>[^)\s]+)(?:\s+""[^""]*"")?\)",
        RegexOptions.Compiled);

    /// <summary>Bare http(s) URL ending in an image extension.</summary>
    private static readonly Regex BareImageUrlRegex = new(
        @"(?<![(\[])\bhttps?://[^\s<>()\[\]""]+?\.(?:png|jpe?g|gif|webp|bmp|svg)(?:\?[^\s<>()\[\]""]*)?",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>A line that is just a local image path (absolute or drive-letter form).</summary>
    private static readonly Regex LocalImagePathRegex = new(
        @"^\s*(?<path>(?:[A-Za-z]:\\|/)[^\r\n""<>|?*]+?\.(?:png|jpe?g|gif|webp|bmp))\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

    /// <summary>
    /// Code blocks longer than this many lines start collapsed and show only the first 12 lines as
    /// a preview; a block of exactly 12 lines is never collapsed.
    /// </summary>
    public const int CodePreviewLineLimit = 12;

    /// <summary>
    /// Parses <paramref name="content"/> into ordered segments. Text/image spans keep
    /// their original order with code fences interleaved; empty input yields no segments.
    /// </summary>
    public static IReadOnlyList<ChatSegment> Parse(string content)
    {
        var segments = new List<ChatSegment>();
        // Null or empty content returns an empty list rather than a single blank text segment.
        if (string.IsNullOrEmpty(content)) return segments;

        // Collect code fences first so prose parsing can run on the spans between them.
        var fences = new List<(int Start, int End, ChatSegment Segment)>();
        // The regex scans left to right without overlap, so fences never intersect and the spans
        // between them are plain prose.
        foreach (Match match in FenceRegex.Matches(content))
        {
            var code = match.Groups["code"].Value;
            var language = match.Groups["lang"].Value;
            // End is exclusive; it becomes the start of the next prose slice.
            fences.Add((match.Index, match.Index + match.Length, BuildCodeSegment(code, language)));
        }

        var lastIndex = 0;
        // Ordering is defensive; the regex already yields matches in index order.
        foreach (var fence in fences.OrderBy(f => f.Start))
        {
            if (fence.Start > lastIndex)
                AddProseSegments(segments, content[lastIndex..fence.Start]);
            segments.Add(fence.Segment);
            lastIndex = fence.End;
        }

        // Trailing prose after the last fence, or the whole body when no fence matched.
        if (lastIndex < content.Length)
            AddProseSegments(segments, content[lastIndex..]);

        return segments;
    }

    private static ChatSegment BuildCodeSegment(string code, string language)
    {
        // Only trailing newlines are stripped, so leading blank lines and indentation inside the
        // block are kept.
        var normalized = code.TrimEnd('\r', '\n');
        // An empty body gives zero lines instead of one empty line, so LineCount is 0 for an empty
        // fence.
        var lines = normalized.Length == 0 ? Array.Empty<string>() : normalized.Split('\n');
        // An explicit fence tag always wins; guessing runs only when the tag is blank.
        var resolvedLanguage = string.IsNullOrWhiteSpace(language) ? GuessLanguage(normalized) : language;
        // For example, 20 lines gives a preview of 12 lines, IsCollapsed true and LineCount 20.
        var truncated = lines.Length > CodePreviewLineLimit;
        var preview = truncated
            ? string.Join("\n", lines.Take(CodePreviewLineLimit))
            : normalized;

        return new ChatSegment
        {
            Kind = ChatSegmentKind.Code,
            Content = normalized,
            Language = resolvedLanguage,
            IsCollapsed = truncated,
            PreviewContent = preview,
            LineCount = lines.Length
        };
    }

    /// <summary>
    /// Splits a prose span into text runs and image references. Text stays a single run
    /// when no image matches; markdown images take priority over bare URLs and paths.
    /// </summary>
    private static void AddProseSegments(List<ChatSegment> segments, string prose)
    {
        if (string.IsNullOrEmpty(prose)) return;

        // Each hit is recorded as an offset within this prose span, not within the whole message.
        var imageHits = new List<(int Start, int Length, string Source)>();

        foreach (Match match in MarkdownImageRegex.Matches(prose))
            imageHits.Add((match.Index, match.Length, match.Groups["src"].Value));

        // Markdown images were collected first, so a bare URL inside their parentheses is dropped
        // as overlapping.
        foreach (Match match in BareImageUrlRegex.Matches(prose))
        {
            if (Overlaps(imageHits, match.Index, match.Length)) continue;
            imageHits.Add((match.Index, match.Length, match.Value));
        }

        foreach (Match match in LocalImagePathRegex.Matches(prose))
        {
            // Overlap is checked on the path group alone, so the surrounding whitespace the match
            // consumed does not count.
            if (Overlaps(imageHits, match.Groups["path"].Index, match.Groups["path"].Length)) continue;
            imageHits.Add((match.Groups["path"].Index, match.Groups["path"].Length, match.Groups["path"].Value));
        }

        // With no images the whole span stays a single text run.
        if (imageHits.Count == 0)
        {
            AddText(segments, prose);
            return;
        }

        var lastIndex = 0;
        // Hits from the three regexes are appended out of order, so they must be sorted before
        // slicing.
        foreach (var hit in imageHits.OrderBy(h => h.Start))
        {
            if (hit.Start > lastIndex)
                AddText(segments, prose[lastIndex..hit.Start]);
            segments.Add(new ChatSegment { Kind = ChatSegmentKind.Image, Content = hit.Source.Trim() });
            lastIndex = hit.Start + hit.Length;
        }

        if (lastIndex < prose.Length)
            AddText(segments, prose[lastIndex..]);
    }

    private static bool Overlaps(List<(int Start, int Length, string Source)> existing, int start, int length)
        => existing.Any(e => start < e.Start + e.Length && e.Start < start + length);

    private static void AddText(List<ChatSegment> segments, string text)
    {
        // Whitespace-only gaps between images or fences produce no segment.
        if (string.IsNullOrWhiteSpace(text)) return;
        // Only CR and LF are trimmed, so leading spaces of the text are kept.
        segments.Add(new ChatSegment { Kind = ChatSegmentKind.Text, Content = text.Trim('\r', '\n') });
    }

    /// <summary>
    /// Infers a code-fence language from its content:
    /// C#/JavaScript/TypeScript first since they're cross-language fingerprints, then
    /// JSON/shell/etc. relative to plain text.
    /// </summary>
    public static string GuessLanguage(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return "text";

        // Order matters: the first pattern that matches wins, so for example "import React" is
        // reported as JavaScript, never Python.
        var probe = code;
        if (Regex.IsMatch(probe, @"^\s*(using System|namespace |public class |private void |Console\.WriteLine)", RegexOptions.Multiline))
            return "csharp";
        if (Regex.IsMatch(probe, @"^\s*(import React|export default|const \w+ = \(|=> \{)", RegexOptions.Multiline))
            return "javascript";
        if (Regex.IsMatch(probe, @"^\s*(interface \w+ \{|type \w+ =|: string|: number)", RegexOptions.Multiline))
            return "typescript";
        if (Regex.IsMatch(probe, @"^\s*(def \w+\(|import \w+$|from \w+ import|print\()", RegexOptions.Multiline))
            return "python";
        if (Regex.IsMatch(probe, @"^\s*(fn \w+\(|let mut |impl \w+|use std::)", RegexOptions.Multiline))
            return "rust";
        if (Regex.IsMatch(probe, @"^\s*(package main|func \w+\(|fmt\.Print)", RegexOptions.Multiline))
            return "go";
        if (Regex.IsMatch(probe, @"^\s*(<!DOCTYPE html|<html|<div|<span)", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            return "html";
        if (Regex.IsMatch(probe, @"^\s*[\w-]+\s*\{[^}]*:[^}]*;", RegexOptions.Multiline))
            return "css";
        // A brace at the start of a line alone does not count as JSON; the content must also
        // contain a colon.
        if (Regex.IsMatch(probe, @"^\s*(\{|""[\w-]+""\s*:)", RegexOptions.Multiline) && probe.Contains(':'))
            return "json";
        if (Regex.IsMatch(probe, @"^\s*(SELECT|INSERT|UPDATE|CREATE TABLE)\b", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            return "sql";
        // Checked last because "# ", "$ " and "> " prefixes also appear in other languages and in
        // prose.
        if (Regex.IsMatch(probe, @"^\s*(#\s|\$\s|>\s)", RegexOptions.Multiline))
            return "bash";

        return "text";
    }

    /// <summary>True when the image source looks displayable: an http(s) URL, an inline
    /// data URI, or a local file that exists on disk.</summary>
    public static bool IsDisplayableImage(string source)
    {
        if (string.IsNullOrWhiteSpace(source)) return false;
        if (source.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            || source.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            || source.StartsWith("data:image/", StringComparison.OrdinalIgnoreCase)) return true;

        // File.Exists does not throw for bad paths; the catch covers anything else the probe might
        // raise.
        try
        {
            return File.Exists(source);
        }
        catch
        {
            return false;
        }
    }
}
