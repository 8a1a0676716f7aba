/*
 * Reads unified-diff text, such as a model reply, into UnifiedDiffChunk objects. Each chunk is
 * bound to the file named by the nearest preceding ---/+++ pair and carries old and new line
 * numbers taken from its header. ApplyDiffChunkAsync and RejectDiffChunkAsync both go through
 * RewriteAsync. It swaps one side of the hunk for the other at the matching run of lines nearest
 * the header's position. The IsApplied and IsRejected flags change only after the file write
 * succeeds.
 */
using System.Text.RegularExpressions;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Services;

/// <summary>
/// Finds the unified diffs in a reply (one chunk per <c>@@</c> hunk) and writes or reverts them on
/// the files under the workspace root.
/// </summary>
public sealed partial class DiffApplierService : IDiffApplierService
{
    /// <summary>
    /// Groups: 1 old start, 2 old count, 3 new start, 4 new count; a missing count is read as 1 by
    /// Count.
    /// </summary>
    [GeneratedRegex(@"^@@ -(\d+)(?:,(\d+))? \+(\d+)(?:,(\d+))? @@")]
    private static partial Regex HunkHeader();

    public List<UnifiedDiffChunk> ParseDiffs(string text, string defaultWorkspaceRoot = "")
    {
        var chunks = new List<UnifiedDiffChunk>();
        // A null text yields no chunks; CRLF is folded to LF before splitting.
        var lines = (text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
        string? target = null;
        for (var i = 0; i < lines.Length; i++)
        {
            // A file header needs "--- " directly followed by "+++ ". The new path wins, and the
            // old one is used when the new is /dev/null. Hunks with no usable path are skipped
            // because target stays null.
            if (lines[i].StartsWith("--- ") && i + 1 < lines.Length && lines[i + 1].StartsWith("+++ "))
            {
                var path = FilePath(lines[i + 1]) ?? FilePath(lines[i]);
                target = path is null ? null : Path.IsPathRooted(path) || defaultWorkspaceRoot.Length == 0 ? path : Path.Combine(defaultWorkspaceRoot, path);
                // Skips the +++ line the header already consumed.
                i++;
                continue;
            }

            if (target is null || !lines[i].StartsWith("@@"))
                continue;

            var header = HunkHeader().Match(lines[i]);
            // A bare "@@" that fails the pattern numbers from 1 and gets counts of 0. The loop
            // then reads while lines start with a space, "+" or "-".
            int oldLine = header.Success ? int.Parse(header.Groups[1].Value) : 1, newLine = header.Success ? int.Parse(header.Groups[3].Value) : 1;
            int oldLeft = Count(header, 2), newLeft = Count(header, 4);
            var chunk = new UnifiedDiffChunk { TargetFilePath = target, Header = lines[i] };
            // With "@@ -3,2 +3,3 @@", one context line, one deletion and two additions bring old
            // 2→1→0 and new 3→2→1→0, so exactly four lines are read.
            while (i + 1 < lines.Length && (header.Success ? oldLeft > 0 || newLeft > 0 : lines[i + 1].Length > 0 && " +-".Contains(lines[i + 1][0])))
            {
                var line = lines[++i];
                // Stepping back lets the outer loop see the fence, the next hunk or the next file
                // header. While old lines remain, a "--- " line is a deletion of a line starting
                // "-- ".
                if (line.StartsWith("```") || line.StartsWith("@@") || (line.StartsWith("--- ") && oldLeft <= 0))
                {
                    i--;
                    break;
                }

                // "\ No newline at end of file" markers are skipped and not counted.
                if (line.StartsWith('\\'))
                    continue;

                // An empty line is taken as unchanged context with empty content.
                var body = line.Length > 0 ? line[1..] : string.Empty;
                chunk.Lines.Add(line.Length > 0 && line[0] == '+'
                    ? new DiffLine { Type = DiffLineType.Addition, Content = body, NewLineNumber = newLine++ }
                    : line.Length > 0 && line[0] == '-'
                        ? new DiffLine { Type = DiffLineType.Deletion, Content = body, OldLineNumber = oldLine++ }
                        : new DiffLine { Type = DiffLineType.Unchanged, Content = body, OldLineNumber = oldLine++, NewLineNumber = newLine++ });
                oldLeft -= line.StartsWith('+') ? 0 : 1;
                newLeft -= line.StartsWith('-') ? 0 : 1;
            }

            chunks.Add(chunk);
        }

        return chunks;
    }

    public async Task<bool> ApplyDiffChunkAsync(string workspaceRoot, UnifiedDiffChunk chunk, CancellationToken cancellationToken = default)
    {
        // ParseDiffs may already have made the path rooted; otherwise it is joined to
        // workspaceRoot here.
        var path = Path.IsPathRooted(chunk.TargetFilePath) ? chunk.TargetFilePath : Path.Combine(workspaceRoot, chunk.TargetFilePath);
        if (!await RewriteAsync(path, chunk, DiffLineType.Deletion, DiffLineType.Addition, cancellationToken))
            return false;

        chunk.IsApplied = true;
        chunk.IsRejected = false;
        return true;
    }

    /// <summary>
    /// Marks the chunk rejected; a chunk already applied is first reverted in its file.
    /// </summary>
    public async Task<bool> RejectDiffChunkAsync(UnifiedDiffChunk chunk, CancellationToken cancellationToken = default)
    {
        // The revert uses TargetFilePath as stored; a relative path resolves against the current
        // directory.
        if (chunk.IsApplied && !await RewriteAsync(chunk.TargetFilePath, chunk, DiffLineType.Addition, DiffLineType.Deletion, cancellationToken))
            return false;

        chunk.IsApplied = false;
        chunk.IsRejected = true;
        return true;
    }

    /// <summary>
    /// Replaces the hunk's lines without <paramref name="adds"/> by its lines without
    /// <paramref name="removes"/>, at the match nearest the hunk's line number.
    /// </summary>
    private static async Task<bool> RewriteAsync(string path, UnifiedDiffChunk chunk, DiffLineType removes, DiffLineType adds, CancellationToken cancellationToken)
    {
        // A missing file reads as empty, but only a hunk with nothing to remove or keep may create
        // it.
        var exists = File.Exists(path);
        var text = exists ? await File.ReadAllTextAsync(path, cancellationToken) : string.Empty;
        // Any CRLF in the file makes the whole rewrite use CRLF.
        var newline = text.Contains("\r\n") ? "\r\n" : "\n";
        // Trailing newlines are dropped here and one is added back on write.
        var lines = text.Length == 0 ? [] : text.Replace("\r\n", "\n").TrimEnd('\n').Split('\n').ToList();
        // When applying, "before" is context plus deletions and "after" is context plus additions;
        // reverting swaps the two roles.
        var before = chunk.Lines.Where(l => l.Type != adds).Select(l => l.Content).ToList();
        var after = chunk.Lines.Where(l => l.Type != removes).Select(l => l.Content).ToList();
        if (!exists && before.Count > 0)
            return false;

        // The 0-based start of the side being replaced. For example, a first OldLineNumber of 10
        // gives a hint of 9, clamped to the file.
        var hint = Math.Clamp((chunk.Lines.Select(l => removes == DiffLineType.Deletion ? l.OldLineNumber : l.NewLineNumber).FirstOrDefault(n => n.HasValue) ?? 1) - 1, 0, lines.Count);
        // Every match is tried and the nearest to the hint wins. With matches at 2 and 15 and a
        // hint of 9, the distances are 7 and 6, so 15 is chosen; equal distances keep the earlier
        // match. An empty "before" matches everywhere, so pure insertions go at the hint.
        var at = Enumerable.Range(0, lines.Count - before.Count + 1)
            .Where(start => lines.Skip(start).Take(before.Count).SequenceEqual(before))
            .OrderBy(start => Math.Abs(start - hint))
            .DefaultIfEmpty(-1)
            .First();
        if (at < 0)
            return false;

        lines.RemoveRange(at, before.Count);
        lines.InsertRange(at, after);
        // Creates the parent folder for a new file.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        await File.WriteAllTextAsync(path, string.Join(newline, lines) + (lines.Count > 0 ? newline : string.Empty), cancellationToken);
        return true;
    }

    /// <summary>
    /// A failed header gives 0 so the loop uses the line-prefix rule.
    /// </summary>
    private static int Count(Match header, int group) =>
        !header.Success ? 0 : header.Groups[group].Success ? int.Parse(header.Groups[group].Value) : 1;

    private static string? FilePath(string line)
    {
        // Strips the "--- " or "+++ " prefix and anything after a tab, such as a timestamp.
        var path = line[4..].Split('\t')[0].Trim();
        return path == "/dev/null" ? null : path.StartsWith("a/") || path.StartsWith("b/") ? path[2..] : path;
    }
}
