/*
 * Turns a command name into the path of an existing file, trying each PATH folder in order and
 * then the dotnet tools folder in the user's profile. A rooted path is only checked for existence.
 */
namespace Lorlato.Infrastructure.Lsp;

/// <summary>Finds a command on PATH, or in ~/.dotnet/tools where dotnet tools install.</summary>
public static class ExecutableLocator
{
    public static string? Find(string command)
    {
        if (Path.IsPathRooted(command))
            return File.Exists(command) ? command : null;

        var folders = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
            .Append(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dotnet", "tools"));
        // On Windows each folder is tried with .exe, .cmd and .bat before the bare name, so "foo"
        // finds "foo.exe" ahead of "foo". Elsewhere only the bare name is tried.
        string[] suffixes = OperatingSystem.IsWindows() ? [".exe", ".cmd", ".bat", ""] : [""];
        return folders
            .SelectMany(folder => suffixes.Select(suffix => Path.Combine(folder, command + suffix)))
            .FirstOrDefault(File.Exists);
    }
}
