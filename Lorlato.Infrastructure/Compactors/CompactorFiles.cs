using System.Diagnostics;
using System.Text;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Compactors;

/// <summary>
/// What the compactors share: the files a compaction covers, the token estimate, the outside tools
/// they run and the result they return.
/// </summary>
internal static class CompactorFiles
{
    /// <summary>
    /// The selected files (a selected folder counts with every file under it), or the whole
    /// workspace when none is selected, leaving out excluded folders and files over 1 MB.
    /// </summary>
    public static List<string> Collect(CompactorInput input)
    {
        var roots = input.SelectedFilePaths.Count > 0 ? input.SelectedFilePaths : [input.WorkspaceRoot];
        return roots
            .SelectMany(p => Directory.Exists(p) ? Directory.EnumerateFiles(p, "*", SearchOption.AllDirectories) : File.Exists(p) ? [p] : [])
            .Select(Path.GetFullPath)
            .Where(p => !Path.GetRelativePath(input.WorkspaceRoot, p).Split('/', '\\').Any(s => input.ExcludePatterns.Contains(s, StringComparer.OrdinalIgnoreCase)))
            .Where(p => new FileInfo(p).Length <= 1_000_000)
            .Distinct()
            .Order(StringComparer.Ordinal)
            .ToList();
    }

    public static string Relative(CompactorInput input, string path) =>
        Path.GetRelativePath(input.WorkspaceRoot, path).Replace('\\', '/');

    /// <summary>About four characters a token, as the tokenizers of the common models average.</summary>
    public static int EstimateTokens(string text) => (text.Length + 3) / 4;

    /// <summary>The file paths drawn as an indented tree under the workspace folder's name.</summary>
    public static string Tree(CompactorInput input, IEnumerable<string> files)
    {
        var builder = new StringBuilder(Path.GetFileName(Path.TrimEndingDirectorySeparator(input.WorkspaceRoot)) + "/\n");
        var drawn = new HashSet<string>();
        foreach (var parts in files.Select(f => Relative(input, f).Split('/')))
        {
            for (var depth = 0; depth < parts.Length; depth++)
            {
                if (drawn.Add(string.Join('/', parts[..(depth + 1)])))
                    builder.Append(' ', depth * 4).Append("└── ").Append(parts[depth]).Append(depth < parts.Length - 1 ? "/\n" : "\n");
            }
        }

        return builder.ToString();
    }

    public static bool OnPath(string tool) =>
        (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator)
            .Any(dir => File.Exists(Path.Combine(dir, tool)) || File.Exists(Path.Combine(dir, tool + ".cmd")) || File.Exists(Path.Combine(dir, tool + ".exe")));

    /// <summary>Runs an outside tool in the workspace and returns its standard output.</summary>
    public static async Task<string> RunAsync(string tool, IEnumerable<string> arguments, string workingDirectory, CancellationToken cancellationToken)
    {
        var start = new ProcessStartInfo(tool) { WorkingDirectory = workingDirectory, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var argument in arguments)
            start.ArgumentList.Add(argument);

        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEndAsync(cancellationToken);
        var error = process.StandardError.ReadToEndAsync(cancellationToken);
        await process.WaitForExitAsync(cancellationToken);
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"{tool} exited with {process.ExitCode}: {await error}");

        return await output;
    }

    /// <summary>
    /// The result of a compaction, its text cut to the input's token target.
    /// </summary>
    public static CompactedContextResult Result(CompactorType type, CompactorInput input, IEnumerable<string> files, string compacted, Stopwatch watch)
    {
        var raw = string.Concat(files.Select(File.ReadAllText));
        if (EstimateTokens(compacted) > input.MaxTokenTarget)
            compacted = compacted[..(input.MaxTokenTarget * 4)];

        return new CompactedContextResult
        {
            RawContent = raw,
            CompactedContent = compacted,
            CompactorUsed = type,
            OriginalTokenCount = EstimateTokens(raw),
            CompactedTokenCount = EstimateTokens(compacted),
            DurationMilliseconds = watch.ElapsedMilliseconds,
        };
    }
}
