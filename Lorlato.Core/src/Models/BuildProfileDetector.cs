/*
 * Chooses a build profile from a project's root file names. Detect first normalises the names by
 * dropping blank ones and trimming the rest. It then tries .NET project and solution files, then
 * an assembler, which is either passed in or inferred from extensions. After that it tries fixed
 * build files and extensions in a set order and, last, a single C or C++ source. It returns null
 * when nothing matches.
 */
namespace Lorlato.Core.Models;

/// <summary>
/// Picks the <see cref="BuildProfile"/> a project's root files imply. The first check that matches
/// wins, in the order they appear below.
/// </summary>
public static class BuildProfileDetector
{
    public static BuildProfile? Detect(IEnumerable<string> rootFiles, string? assembler = null)
    {
        // A null sequence is treated as empty rather than throwing.
        var files = (rootFiles ?? Enumerable.Empty<string>())
            .Where(f => !string.IsNullOrWhiteSpace(f))
            .Select(f => f.Trim())
            .ToList();
        // An explicit assembler keeps going with no files, but it then finds no source and the
        // result is still null.
        if (files.Count == 0 && assembler is null) return null;

        // Matching is case-insensitive on the whole string, so "cmakelists.txt" counts but
        // "src/CMakeLists.txt" does not.
        bool HasFile(string name) => files.Any(f => string.Equals(f, name, StringComparison.OrdinalIgnoreCase));
        bool HasAnyFile(params string[] names) => names.Any(HasFile);
        bool HasExtension(string extension) => files.Any(f => f.EndsWith(extension, StringComparison.OrdinalIgnoreCase));

        // .NET wins over every other kind, and a .csproj or .fsproj is preferred to a solution
        // even if the solution comes first in the list.
        if (HasExtension(".csproj") || HasExtension(".fsproj") || HasExtension(".sln") || HasExtension(".slnx"))
        {
            var project = files.FirstOrDefault(f =>
                f.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase)
                || f.EndsWith(".fsproj", StringComparison.OrdinalIgnoreCase));
            if (project is not null) return BuildProfile.DotNet(project);

            // First cannot throw here, because the enclosing check already found a .sln or .slnx.
            return BuildProfile.DotNet(files.First(f =>
                f.EndsWith(".sln", StringComparison.OrdinalIgnoreCase)
                || f.EndsWith(".slnx", StringComparison.OrdinalIgnoreCase)));
        }

        // If the chosen assembler finds no matching source, detection falls through. For example,
        // a caller's "nasm" with only a Makefile yields the Make profile.
        var chosenAssembler = assembler ?? InferAssembler(files);
        if (chosenAssembler is not null)
        {
            var assemblyProfile = BuildProfile.Assembly(chosenAssembler, files);
            if (assemblyProfile is not null) return assemblyProfile;
        }

        // Order decides ties: a folder with both CMakeLists.txt and a Makefile gets CMake.
        if (HasFile("CMakeLists.txt")) return BuildProfile.CMake();
        if (HasAnyFile("Makefile", "makefile", "GNUmakefile")) return BuildProfile.Make();
        // Any .py file selects Python ahead of Cargo, Go and npm. The entry hint is "main.py"
        // whatever the script is named.
        if (HasExtension(".py")) return BuildProfile.NoBuild("Python", "main.py");
        if (HasFile("Cargo.toml")) return BuildProfile.Simple("Rust (Cargo)", "cargo", ["build"], "target/");
        if (HasFile("go.mod")) return BuildProfile.Simple("Go (modules)", "go", ["build", "./..."], ".");
        if (HasFile("package.json")) return BuildProfile.Simple("Node (npm)", "npm", ["run", "build"], "dist/");
        if (HasExtension(".ino")) return BuildProfile.Arduino();
        if (HasFile("index.html")) return BuildProfile.NoBuild("Static web", "index.html");

        // This is the last resort: the first .c, .cpp or .cc file in list order is compiled on its
        // own.
        var lone = files.FirstOrDefault(f =>
            f.EndsWith(".c", StringComparison.OrdinalIgnoreCase)
            || f.EndsWith(".cpp", StringComparison.OrdinalIgnoreCase)
            || f.EndsWith(".cc", StringComparison.OrdinalIgnoreCase));
        return lone is not null ? BuildProfile.LoneSource(lone) : null;
    }

    /// <summary>
    /// Precedence is fasm, riscv, nasm, then gas. A folder holding both boot.asm and lib.fasm is
    /// therefore treated as FASM.
    /// </summary>
    private static string? InferAssembler(IEnumerable<string> files)
    {
        var list = files.ToList();
        if (list.Any(f => f.EndsWith(".fasm", StringComparison.OrdinalIgnoreCase))) return "fasm";
        if (list.Any(f => f.EndsWith(".riscv", StringComparison.OrdinalIgnoreCase))) return "riscv";
        if (list.Any(f => f.EndsWith(".nasm", StringComparison.OrdinalIgnoreCase))) return "nasm";
        if (list.Any(f => f.EndsWith(".asm", StringComparison.OrdinalIgnoreCase))) return "nasm";
        if (list.Any(f => f.EndsWith(".s", StringComparison.OrdinalIgnoreCase)
                          || f.EndsWith(".S", StringComparison.Ordinal))) return "gas";
        return null;
    }

    /// <summary>
    /// The assembler a source file implies, which is what makes an assembly project detectable at
    /// all: there is no <c>.sln</c> and no CMakeLists, so without this a folder of <c>main.asm</c>
    /// is a build target nothing recognises.
    /// </summary>
    public static string? AssemblerForExtension(string? extension) => extension?.ToLowerInvariant() switch
    {
        ".asm" or ".nasm" => "nasm",
        ".fasm" => "fasm",
        ".s" or ".S" => "gas",
        ".riscv" => "riscv",
        _ => null
    };
}
