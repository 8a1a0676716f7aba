/*
 * Loads toolchain settings from a per-user file and an optional per-project file. It merges them
 * so that values set in the project file win. LoadOne turns read exceptions into warnings and
 * labels each parse warning with its source. A missing file produces neither a config nor a
 * warning. The readFile delegate replaces disk access, for example in tests. SaveUserConfig writes
 * back only the user file.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Lorlato.Core.Models;

public static class ToolchainConfigLoader
{
    public const string ProjectFileName = "lorlato.toolchains.json";

    public const string UserFolderName = "Lorlato";

    public const string UserFileName = "toolchains.json";

    /// <summary>A starting point for a project's file: a compiler, a language server and the run settings.</summary>
    public const string ExampleJson = """
        {
          "version": 1,
          "toolchains": {
            "c": { "command": "gcc", "arguments": ["-g", "-O0"] }
          },
          "lsp": {
            "python": { "command": "pyright-langserver", "arguments": ["--stdio"], "extensions": [".py"] }
          },
          "run": { "program": "build/app", "args": [], "cwd": "." }
        }
        """;

    /// <summary>
    /// Under the per-user application-data folder, for example %APPDATA%\Lorlato\toolchains.json on
    /// Windows.
    /// </summary>
    public static string UserConfigPath() =>
        Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), UserFolderName, UserFileName);

    public static string ProjectConfigPath(string projectRoot) =>
        Path.Combine(projectRoot, ProjectFileName);

    public static (ToolchainConfig Config, IReadOnlyList<string> Warnings) Load(string? projectRoot, Func<string, string?>? readFile = null)
    {
        var read = readFile ?? ReadIfExists;
        var warnings = new List<string>();

        // The user layer loads first, so warnings come out in user-then-project order.
        var (user, userWarnings) = LoadOne(UserConfigPath(), "the user config", read);
        foreach (var warning in userWarnings)
        {
            warnings.Add(warning);
        }

        ToolchainConfig? project = null;
        // With a blank root, project stays null and Merge skips it, leaving user settings over the
        // defaults.
        if (!string.IsNullOrWhiteSpace(projectRoot))
        {
            var (loaded, projectWarnings) = LoadOne(ProjectConfigPath(projectRoot), "the project config", read);
            project = loaded;
            foreach (var warning in projectWarnings)
            {
                warnings.Add(warning);
            }
        }

        // Argument order sets precedence: the later layer, project, overrides the user layer field
        // by field.
        var merged = ToolchainConfigMerge.Merge(user, project);
        return (merged, warnings);
    }

    private static (ToolchainConfig? Config, IReadOnlyList<string> Warnings) LoadOne(string path, string label, Func<string, string?> readFile)
    {
        var warnings = new List<string>();
        string? text;
        try
        {
            text = readFile(path);
        }
        catch (Exception ex)
        {
            warnings.Add($"Could not read {label} at '{path}': {ex.Message}. Using the defaults.");
            return (null, warnings);
        }

        // Null means the file does not exist, which is normal and raises no warning.
        if (text is null)
        {
            return (null, warnings);
        }

        var (config, parseWarnings) = ToolchainConfig.Parse(text);
        foreach (var warning in parseWarnings)
        {
            // Each parse warning is prefixed with its source, for example "the project config
            // (/repo/lorlato.toolchains.json): …".
            warnings.Add($"{label} ({path}): {warning}");
        }

        return (config, warnings);
    }

    private static string? ReadIfExists(string path)
    {
        try
        {
            // A missing file gives null. Any exception is rethrown as an IOException carrying the
            // same message, and LoadOne turns it into a warning.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
        catch (Exception ex)
        {
            throw new IOException(ex.Message, ex);
        }
    }

    public static void SaveUserConfig(ToolchainConfig config)
    {
        var path = UserConfigPath();
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory))
        {
            // Creates the folder on first save so the writes below have a directory to land in.
            Directory.CreateDirectory(directory);
        }

        // Writing to a sibling .tmp file first and then moving it over the target means an
        // interrupted write leaves the previous file in place.
        var temp = path + ".tmp";
        File.WriteAllText(temp, config.ToJson());
        File.Move(temp, path, overwrite: true);
    }
}
