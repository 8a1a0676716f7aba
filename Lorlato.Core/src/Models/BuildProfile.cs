namespace Lorlato.Core.Models;

/// <summary>
/// A compile command Lorlato can run for a project, detected from its files and edited through the
/// build panel. Detection yields a draft; the user may change the command, arguments, or working
/// directory before running.
///
/// <para><b>No compilers are bundled.</b> This type only describes the command Lorlato will run, and
/// that command has to resolve to a toolchain already installed on the machine. Making them
/// installable is a separate, deliberate feature (attestation + checksum verification, see
/// <c>Architecture.md</c> §4.11) and nothing here downloads or unpacks anything.</para>
/// </summary>
public sealed class BuildProfile
{
    public string Name { get; init; } = string.Empty;

    /// <summary>Executable name only — no path, no shell, no quoting concerns.</summary>
    public string Command { get; init; } = string.Empty;

    /// <summary>Pass the project (<c>.sln</c>/<c>.csproj</c>) as an explicit argument — never relies on the working directory being guessed.</summary>
    public List<string> Arguments { get; init; } = new();

    /// <summary>What the build produces, shown next to the result so the user knows where to look.</summary>
    public string OutputHint { get; init; } = string.Empty;

    /// <summary>
    /// Anything that makes this profile lie about what it builds, shown in the profile card.
    /// </summary>
    public string? Caveat { get; init; }

    /// <summary>
    /// Used for display only: arguments are joined with spaces and no quoting, so a path containing
    /// spaces will look split here.
    /// </summary>
    public string DisplayCommand => Arguments.Count == 0
        ? Command
        : Command + " " + string.Join(' ', Arguments);

    /// <summary>
    /// The project or solution path is passed as is, relative to the folder the files were listed
    /// from.
    /// </summary>
    internal static BuildProfile DotNet(string project) => new()
    {
        Name = "C# / F# (.NET)",
        Command = "dotnet",
        Arguments = ["build", project],
        OutputHint = "bin/"
    };

    internal static BuildProfile CMake() => new()
    {
        Name = "C / C++ (CMake)",
        Command = "cmake",
        // Pinned to ./build so a build from the IDE and the one a developer runs by hand reuse
        // the same configured tree.
        Arguments = ["-S", ".", "-B", "build"],
        OutputHint = "build/"
    };

    /// <summary>
    /// Files that run without any build step: a static page or a Python script. The honest answer
    /// to "what do I run" is the entry file itself rather than a compiler invocation.
    /// </summary>
    internal static BuildProfile NoBuild(string name, string entryFile) => new()
    {
        Name = name + " (no build step)",
        // Empty on purpose: the run gesture recognises this and opens the entry file instead of
        // spawning a process, which is what those files are for.
        Command = string.Empty,
        Arguments = [],
        OutputHint = entryFile,
        Caveat = name + " runs from source, so there is nothing to compile. Press Run to execute it."
    };

    /// <summary>True for profiles that produce no artefacts because they are not compiled at all.</summary>
    public bool HasNoBuildStep => string.IsNullOrWhiteSpace(Command);

    /// <summary>
    /// No arguments, so make runs its default target.
    /// </summary>
    internal static BuildProfile Make() => new()
    {
        Name = "C / C++ (Make)",
        Command = "make",
        Arguments = [],
        OutputHint = "."
    };

    /// <summary>
    /// The args array is copied into a new list, so later edits to the profile do not change the
    /// caller's array.
    /// </summary>
    internal static BuildProfile Simple(string name, string command, string[] args, string output) => new()
    {
        Name = name,
        Command = command,
        Arguments = args.ToList(),
        OutputHint = output
    };

    /// <summary>
    /// AVR, the microcontroller dialect Arduino uses. Arduino projects are written against a board,
    /// so the profile offers a common default and anything else is whatever the user edits in
    /// before running.
    /// </summary>
    internal static BuildProfile Arduino() => new()
    {
        Name = "AVR / Arduino (avr-gcc)",
        Command = "avr-gcc",
        // A starting point, not an answer: the MCU and clock are hardware facts only the user
        // knows. Pinned to a build/ folder so the .elf is not written into the project root.
        Arguments = ["-mmcu=atmega328p", "-DF_CPU=16000000UL", "-Os", "-o", "build/firmware.elf"],
        OutputHint = "build/",
        Caveat = "Assumes an ATmega328P at 16 MHz (Arduino Uno). Change the board in lorlato.toolchains.json."
    };

    /// <summary>
    /// A C or C++ source with no build file next to it: compiled on its own, with debug information
    /// and without optimisation.
    /// </summary>
    internal static BuildProfile LoneSource(string file) => new()
    {
        Name = "C / C++ (single file)",
        Command = "gcc",
        Arguments = ["-g", "-O0", "-o", OutputNameFor(file), file],
        OutputHint = ".",
        Caveat = "No build file found, so this compiles the single file directly. Add a Makefile or CMakeLists.txt to build a whole project."
    };

    /// <summary>
    /// A project whose build is what the source is, not a make flag: assemble with a named
    /// assembler. Each format has its own driver because the tools are not interchangeable.
    /// </summary>
    internal static BuildProfile? Assembly(string assembler, IEnumerable<string> rootFiles)
    {
        // Root returns the first file in list order with a matching extension, so with several
        // sources only one is assembled.
        var files = rootFiles.ToList();
        var windows = OperatingSystem.IsWindows();
        string? Root(params string[] extensions) => files.FirstOrDefault(f => extensions.Any(e =>
            f.EndsWith(e, StringComparison.OrdinalIgnoreCase)));

        switch (assembler.ToLowerInvariant())
        {
            case "nasm":
            {
                var source = Root(".asm", ".nasm");
                if (source is null) return null;
                // The object file name comes from the source name: "main.asm" becomes
                // "build/main.o".
                var output = Path.GetFileNameWithoutExtension(source) + ".o";
                // The output format and debug format follow the host OS: win64 with cv8 (CodeView)
                // on Windows, and elf64 with dwarf elsewhere.
                var format = windows ? "win64" : "elf64";
                var debug = windows ? "cv8" : "dwarf";
                return new BuildProfile
                {
                    Name = "Assembly (NASM)",
                    Command = "nasm",
                    // Debug info in the platform's format: CodeView for Win64, DWARF for ELF.
                    Arguments = ["-f", format, "-g", "-F", debug, source, "-o", "build/" + output],
                    OutputHint = "build/",
                    // Described, not asserted: this is what a user needs to believe before they
                    // set a breakpoint that lands on a label.
                    Caveat = windows
                        ? "NASM cannot write DWARF for Windows targets, so the debugger gets no "
                          + "line numbers: breakpoints work at labels, and stepping is instruction-level."
                        : null
                };
            }
            case "fasm":
            {
                var source = Root(".fasm");
                if (source is null) return null;
                return new BuildProfile
                {
                    Name = "Assembly (FASM)",
                    Command = "fasm",
                    Arguments = [source, OutputNameFor(source)],
                    OutputHint = ".",
                    // The source already names its output format, which is why no format flag
                    // is here; the output format belongs to the source, not to us.
                    Caveat = "FASM writes the executable directly; the output format is set inside "
                             + "the source, not here."
                };
            }
            case "gas":
            {
                var source = Root(".s", ".S");
                if (source is null) return null;
                return new BuildProfile
                {
                    Name = "Assembly (GAS)",
                    Command = "gcc",
                    Arguments = ["-g", "-o", OutputNameFor(source), source],
                    OutputHint = "."
                };
            }
            case "riscv":
            {
                var source = Root(".riscv");
                if (source is null) return null;
                return new BuildProfile
                {
                    Name = "Assembly (RISC-V)",
                    Command = "riscv64-unknown-elf-gcc",
                    // rv32im with the ilp32 ABI, which is the embedded baseline. -nostdlib because
                    // source with no .globl main is almost always a routine to link elsewhere.
                    Arguments = ["-march=rv32im", "-mabi=ilp32", "-nostdlib", "-o",
                        OutputNameFor(source), "-x", "assembler", source],
                    OutputHint = ".",
                    Caveat = "Needs the RISC-V toolchain, which has no Windows package - install "
                             + "it in WSL or from the vendor."
                };
            }
            default:
                return null;
        }
    }

    /// <summary>
    /// The output name is the source name without its extension, plus ".exe" on Windows only. For
    /// example, "hello.c" gives "hello.exe" on Windows and "hello" elsewhere.
    /// </summary>
    private static string OutputNameFor(string source)
    {
        var name = Path.GetFileNameWithoutExtension(source);
        return OperatingSystem.IsWindows() ? name + ".exe" : name;
    }
}
