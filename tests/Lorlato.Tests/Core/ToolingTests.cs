/*
 * Tests the project tooling: writing a template into a folder, picking a build from the root
 * files, picking a run target from the build outputs, parsing run arguments and storing them per
 * project. It also parses disassembly and register listings from a debugger, merges toolchain
 * config, decides whether to probe a tool for its version, and builds the commands that install
 * and run agents. Tests that touch the disk each use a new temporary folder, and the config test
 * reads files through a lookup function instead of the disk.
 */
using Lorlato.Core.Models;
using Xunit;

namespace Lorlato.Tests.Core;

// The user config path follows XDG_CONFIG_HOME, which the App tests set: run with them, not beside them.
[Collection(nameof(Lorlato.Tests.App.ProgramStartTests))]
public class ToolingTests
{
    /// <summary>
    /// Each call creates a new, uniquely named folder under the system temporary directory.
    /// </summary>
    private static string TempDir() => Directory.CreateTempSubdirectory("lorlato-test-").FullName;

    [Fact]
    public void A_template_is_written_to_an_empty_folder_and_its_build_is_then_detected()
    {
        // The language is looked up as lowercase "c#", and the project name "My App!" has
        // characters that are awkward in file names and identifiers.
        var template = ProjectTemplateCatalog.Find("c#", "Linux", "Console app")!;
        var root = TempDir();

        // An empty list of existing files means no conflicts, and Apply returns the relative paths
        // it wrote, which must match the template's file keys.
        var written = ProjectScaffolder.Apply(ProjectScaffolder.BuildPlan(template, [], "My App!"), root);

        Assert.Equal(template.Files.Keys.Order(), written.Order());
        var files = Directory.GetFiles(root).Select(Path.GetFileName).ToList();
        Assert.Equal("dotnet", BuildProfileDetector.Detect(files!)!.Command);
        // No file under the folder may still hold the project name placeholder.
        Assert.DoesNotContain("{{projectName}}", string.Concat(Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(File.ReadAllText)));
    }

    [Fact]
    public void Every_template_scaffolds_into_a_project_whose_build_is_detected()
    {
        // The detector is given only root-level file names (keys without '/'), because it looks at
        // the root of a project only.
        Assert.Equal(13, ProjectTemplateCatalog.All().Count);
        Assert.All(ProjectTemplateCatalog.All(), t =>
            Assert.True(BuildProfileDetector.Detect(t.Files.Keys.Where(f => !f.Contains('/'))) is not null, t.DisplayName));
        Assert.Contains("Linux", ProjectTemplateCatalog.PlatformsFor("C"));
    }

    [Fact]
    public void Scaffolding_refuses_a_folder_that_holds_any_of_its_files_and_writes_nothing()
    {
        var template = ProjectTemplateCatalog.ForLanguage("Rust")[0];
        // The existing name "\Cargo.toml" still counts as a conflict with the template's
        // Cargo.toml, so the leading backslash is dropped; notes.txt is not a template file and
        // does not conflict.
        var plan = ProjectScaffolder.BuildPlan(template, [@"\Cargo.toml", "notes.txt"]);
        var root = TempDir();

        Assert.Equal(["Cargo.toml"], plan.Conflicts);
        // Apply throws on any conflict before writing, so the folder stays empty.
        var error = Assert.Throws<InvalidOperationException>(() => ProjectScaffolder.Apply(plan, root));
        Assert.StartsWith("This folder already contains 1 of the files this template writes: Cargo.toml.", error.Message);
        Assert.Empty(Directory.GetFileSystemEntries(root));
    }

    /// <summary>
    /// A .csproj wins over a Makefile, and CMakeLists.txt wins over a Makefile. Cargo.toml beside
    /// build.py gives an empty command. An .asm file builds with nasm by default but gives no
    /// profile when fasm is named, and README.md alone gives none.
    /// </summary>
    [Theory]
    [InlineData("Makefile|app.csproj", null, "dotnet")]
    [InlineData("x.slnx", null, "dotnet")]
    [InlineData("Makefile|CMakeLists.txt", null, "cmake")]
    [InlineData("Cargo.toml|build.py", null, "")]
    [InlineData("boot.asm", null, "nasm")]
    [InlineData("boot.asm", "fasm", null)]
    [InlineData("start.riscv|README.md", null, "riscv64-unknown-elf-gcc")]
    [InlineData("sketch.ino", null, "avr-gcc")]
    [InlineData("b.c|a.c", null, "gcc")]
    [InlineData("README.md", null, null)]
    public void The_build_is_chosen_from_the_root_files_in_priority_order(string files, string? assembler, string? command) =>
        Assert.Equal(command, BuildProfileDetector.Detect(files.Split('|'), assembler)?.Command);

    /// <summary>
    /// The run target is found among the listed outputs under the project root "/p": "hello" for
    /// hello.c and "build/boot" for boot.asm. A Makefile gives "app" from app and tool but nothing
    /// from x and y, and a sketch's firmware.elf is not run.
    /// </summary>
    [Theory]
    [InlineData("hello.c", "hello.o|hello|other", "hello")]
    [InlineData("boot.asm", "build/boot.o|build/boot", "build/boot")]
    [InlineData("Makefile", "app|tool", "app")]
    [InlineData("Makefile", "x|y", null)]
    [InlineData("sketch.ino", "build/firmware.elf", null)]
    public void The_run_target_is_the_expected_output_or_the_only_runnable_one(string source, string outputs, string? program)
    {
        var build = BuildProfileDetector.Detect([source])!;

        Assert.Equal(program, RunProfileDetector.Detect(build, "/p", outputs.Split('|'), ["-v"])?.Program);
    }

    /// <summary>
    /// Quotes group spaces into one argument and join with any text next to them, "" gives an empty
    /// argument, an unclosed quote runs to the end, and blank text gives no arguments.
    /// </summary>
    [Theory]
    [InlineData("a \"b c\"  d", new[] { "a", "b c", "d" })]
    [InlineData("x\"y z\"", new[] { "xy z" })]
    [InlineData("\"\"", new[] { "" })]
    [InlineData("\"open end", new[] { "open end" })]
    [InlineData("   ", new string[0])]
    public void Run_arguments_split_on_spaces_outside_quotes(string text, string[] expected) =>
        Assert.Equal(expected, RunArgumentParser.Parse(text));

    [Fact]
    public void Run_arguments_persist_per_project_and_a_corrupt_file_reads_as_empty()
    {
        var root = TempDir();

        // Saving empty arguments reports false. A corrupt file loads as empty arguments rather
        // than throwing, and blank text gives the debugger no arguments at all (null).
        Assert.False(new RunConfiguration().Save(root));
        Assert.True(new RunConfiguration { Arguments = "--port 1" }.Save(root));
        Assert.Equal("--port 1", RunConfiguration.Load(root).Arguments);
        File.WriteAllText(RunConfiguration.PathFor(root), "{oops");
        Assert.Equal("", RunConfiguration.Load(root).Arguments);
        Assert.Null(RunArgumentParser.ForDebugger(" "));
    }

    [Fact]
    public void Disassembly_and_registers_are_read_from_debugger_output()
    {
        // The line with only an address has no offset and is dropped, so two instructions remain,
        // and the "=>" marker makes index 1 current.
        var listing = DisassemblyParser.Parse("""
            Dump of assembler code for function main:
               0x0000555555555149 <+0>:	push   %rbp
            => 0x000055555555514d <+4>:	mov    %rsp,%rbp
               0x0000555555555150
            End of assembler dump.
            """);

        Assert.Equal(2, listing.Count);
        Assert.Equal(1, DisassemblyParser.CurrentIndex(listing));
        // The short address drops the leading zeros of the 16-digit address.
        Assert.Equal(("+4", "mov    %rsp,%rbp", "0x55555555514d"), (listing[1].Offset, listing[1].Text, listing[1].ShortAddress));
        // LLDB marks the current instruction with "->".
        Assert.Equal(1, DisassemblyParser.CurrentIndex(DisassemblyParser.Parse("    0x100003f40 <+0>:  pushq  %rbp\n->  0x100003f44 <+4>:  movq   %rsp, %rbp")));

        // The "Name Value" header and the line that does not start with a register name are
        // dropped.
        var registers = RegisterParser.Prioritise(RegisterParser.Parse("""
            Name Value
            rax            0x1c                28
            eflags         0x246               [ IF ZF PF ]
            rip            0x55555555514d      0x55555555514d <main+4>
            a4             0x4                 4
            a3             0x3                 3
            0x7ffe 12
            """));
        // In the expected order rip comes first, then rax, then a3 before a4 though they arrived
        // the other way round, and eflags last.
        Assert.Equal(["rip", "rax", "a3", "a4", "eflags"], registers.Select(r => r.Name));
        Assert.Equal(("0x55555555514d", "<main+4>"), (registers[0].DisplayValue, registers[0].Annotation));
        // The value is the hex column and the annotation is the text after it, such as the symbol
        // of rip or the flag list of eflags.
        Assert.Equal(("0x246", "[ IF ZF PF ]"), (registers[4].DisplayValue, registers[4].Annotation));
    }

    [Fact]
    public void Toolchain_config_merges_the_project_over_the_user_and_reports_bad_files()
    {
        // The project file uses trailing commas and a block comment, which the loader must accept.
        var files = new Dictionary<string, string>
        {
            [ToolchainConfigLoader.UserConfigPath()] = """{ "toolchains": { "gcc": { "command": "gcc-13", "arguments": ["-O2"] } }, "run": { "cwd": "/u" } }""",
            [ToolchainConfigLoader.ProjectConfigPath("/p")] = """{ "version": 2, "toolchains": { "gcc": { "command": "clang", }, }, /* note */ "run": { "program": "a.out" } }""",
        };

        var (config, warnings) = ToolchainConfigLoader.Load("/p", path => files.GetValueOrDefault(path));

        Assert.Empty(warnings);
        // The project overrides the gcc command and the version but keeps the user's -O2
        // arguments; run gets program from the project and cwd from the user.
        Assert.Equal((2, "clang", "-O2", "a.out", "/u"), (config.Version, config.Toolchains["gcc"].Command, config.Toolchains["gcc"].Arguments![0], config.Run.Program, config.Run.Cwd));
        files[ToolchainConfigLoader.ProjectConfigPath("/p")] = "{";
        // Reading the user file throws IOException and the project file is cut off at "{". Both
        // come back as warnings, user first, and no toolchains survive.
        var (fallback, bad) = ToolchainConfigLoader.Load("/p", path => path.StartsWith("/p") ? files[path] : throw new IOException("denied"));
        Assert.Equal(2, bad.Count);
        Assert.StartsWith("Could not read the user config", bad[0]);
        Assert.StartsWith("the project config", bad[1]);
        Assert.Empty(fallback.Toolchains);
    }

    /// <summary>
    /// Nothing is probed when there is no executable, when it is a GUI program, or when the flag is
    /// blank. The flag is trimmed, and a bare tool is probed with empty arguments.
    /// </summary>
    [Theory]
    [InlineData("", "--version", false, false, false, "no executable was resolved for this tool")]
    [InlineData("code", "--version", true, false, false, "this is a GUI application, which has no console version output")]
    [InlineData("nasm", " -v ", false, false, true, "-v")]
    [InlineData("fasm", "", false, true, true, "")]
    [InlineData("tool", " ", false, false, false, "this tool declares no version flag")]
    public void Tools_are_probed_with_their_version_flag_unless_they_cannot_answer(string exe, string args, bool gui, bool bare, bool probe, string detail)
    {
        var decision = ToolProbePlan.For(exe, args, gui, bare);

        Assert.Equal((probe, detail), (decision.ShouldProbe, probe ? decision.Arguments : decision.SkipReason));
    }

    [Fact]
    public void Agents_install_and_run_from_the_catalogue_with_the_task_quoted_for_the_shell()
    {
        // The agent id is matched whatever its case.
        var aider = AgentSelectionPolicy.Resolve("AIDER-AGENT");

        Assert.Equal("uv tool install aider-chat", AgentInstallPlanner.PlanInstall(aider).Command);
        // On POSIX the task is wrapped in single quotes, each ' becomes '\'' and $HOME stays
        // literal, and the CR LF becomes one space.
        Assert.Equal("aider --message 'it'\\''s $HOME a b' --yes --no-auto-commits", AgentInstallPlanner.BuildRunCommand(aider, "it's $HOME\r\na b", "/w", isWindows: false));
        // On Windows the text is wrapped in double quotes and each inner quote is doubled.
        Assert.Equal("\"say \"\"hi\"\"\"", AgentInstallPlanner.Quote("say \"hi\"", isWindows: true));
        Assert.Equal(AgentCatalog.DefaultAgentId, AgentSelectionPolicy.Resolve("nope").Id);
        Assert.Equal(13, AgentCatalog.Count);
        // Agent ids stay unique even when compared without case.
        Assert.Equal(AgentCatalog.All().Count, AgentCatalog.All().Select(a => a.Id.ToLowerInvariant()).Distinct().Count());

        var claude = AgentCatalog.Find("claude-agent")!;
        // Claude needs no install command and can be used without one, while aider is not usable
        // until it is installed.
        Assert.Equal(("", "Claude Agent (Anthropic) needs no install; add the Anthropic API key in Settings."), AgentInstallPlanner.PlanInstall(claude));
        Assert.True(AgentSelectionPolicy.IsUsable(claude, isInstalled: false));
        Assert.False(AgentSelectionPolicy.IsUsable(aider, isInstalled: false));
        Assert.Equal("uv (Python runner)", AgentSelectionPolicy.RequiredToolchain(aider.InstallMethod));
    }
}
