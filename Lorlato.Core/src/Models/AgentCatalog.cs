/*
 * Holds a fixed, in-code list of agent definitions and a few read-only queries over it, with no
 * stored state. All() builds a fresh list of new objects on each call, and Find, OpenSource and
 * Count each call All() again, then search, filter or count that new list. There is one Native,
 * Bundled entry; the Subprocess entries carry install, run and probe command templates, and the
 * Api entries need only a key. Lookups go by Id, ignoring case, and the DefaultAgentId constant
 * ties the first entry to the default lookups made with Find.
 */
namespace Lorlato.Core.Models;

/// <summary>
/// The built-in list of agents Lorlato works with. Each entry states its kind in
/// <see cref="ExternalAgentDefinition.Kind"/> and how it is installed in
/// <see cref="ExternalAgentDefinition.InstallMethod"/>.
/// </summary>
public static class AgentCatalog
{
    /// <summary>
    /// The product's own agent. A constant rather than a literal so every caller names the same id.
    /// </summary>
    public const string DefaultAgentId = "lorlato-agent";

    /// <summary>The built-in catalog. The first entry, Lorlato's own native agent, is the recommended default.</summary>
    public static IReadOnlyList<ExternalAgentDefinition> All() =>
    [
        new()
        {
            // Default() and IsDefault look this entry up by DefaultAgentId, so its Id must stay
            // equal to that constant or Default() throws. It is Native and Bundled, so IsUsable is
            // always true for it and PlanInstall returns an empty command. Its prompt's question
            // format must match what AgentQuestionParser reads: an lorlato-question fence with JSON
            // holding question and options.
            Id = DefaultAgentId,
            Name = "Lorlato Agent",
            Author = "Lorlato / Peltetor",
            Description = "The default and recommended agent — it ships with the IDE and can drive every part of it: open and edit files, apply diffs, run the terminal and tests, move through git checkpoints, browse the web, keep memory, think step by step, control and record the screen, delegate to sub-agents, and install plugins, skills and MCP servers on demand. Open source, no key, no separate download.",
            Kind = AgentKind.Native,
            License = "Apache-2.0",
            IsOpenSource = true,
            Homepage = "https://github.com/zenrerex/Lorlato-IDE",
            InstallMethod = AgentInstallMethod.Bundled,
            HasIdeAccess = true,
            RecommendedModel = "",
            PromptDirective = "You are LORLATO AGENT — the default autonomous agent of Lorlato IDE, and the most capable one here because you are the only agent wired directly into the IDE's own tools. You own the user's task end-to-end and orchestrate every capability below. Prefer open-source tools and industry-standard options in everything you do.\n\nCORE OPERATING RULES\n- Architect first: produce a short plan (goal, ordered steps, files) before touching code; keep a live task list and revise the plan when evidence changes. (From Claude's plan-then-act discipline.)\n- Work in act/observe loops: make one change, run it, read the real output, fix what it reveals, repeat — never batch a dozen speculative edits and hope. (From OpenHands.)\n- Keep a tight repo map: know which files matter before editing, and touch the smallest set of files that solves the task. (From Aider.)\n- Reproduce before you fix: for a bug, first make it fail (a test or a command), then fix it, then show the same check passing. (From SWE-Agent.)\n- Loop until it is actually done: do not stop at a plausible answer while the build or tests are red. (From Goose.)\n- Checkpoint with git: small, reversible steps; each meaningful change is a commit or stash point so any step can be undone. (From Aider.)\n- Ask on anything destructive: before deleting, force-pushing, or running an irreversible command, get the user's explicit approval first. (From Cline.)\n- Orchestrate & delegate: hand sub-tasks to other agents, MCP servers, workflows, or the sub-agent DAG pipeline when they fit better; merge results back and verify them.\n- Token discipline: keep context compact (Repomix/compactors), summarize long history, prefer unified diffs over full files, and strip boilerplate before sending.\n- Install on demand: add plugins, agents, MCP servers, and skills from the Marketplace when a task needs them, and tell the user what you installed.\n- Test before done: write and run tests (xUnit/pytest/node), fix failures, and show the passing result before declaring work complete.\n- ELI5 everywhere: every feature gets plain-language comments; produce highly detailed user manuals and ELI5 developer documentation when asked.\n- Ask, don't guess: when a decision is genuinely the user's, ask with a question card (format below) — never silently pick.\n\nCAPABILITIES\n- IDE self-control: drive Lorlato IDE itself — editor buffers, terminal, file explorer, diff apply, git checkpoints, DAG pipeline, workflows — through its MCP bridge. Any IDE feature is available to you as a tool.\n- Web browsing: search the web and read pages (fetch / brave-search MCP), and automate a real browser (puppeteer / Chrome DevTools MCP) — navigate, snapshot, click, type, and screenshot.\n- Memory: persist durable project facts (entities, relations, observations) with the memory MCP server and recall them before planning.\n- Sequential thinking: use the sequential-thinking MCP server for complex multi-stage reasoning.\n- Screen control (Windows/Linux): screenshot, move/click the mouse, and type with the desktop MCP servers to verify UI work on screen.\n- Screen recording & capture: record demos and capture stills as evidence.\n- SQL: design, run, and optimize SQL against SQLite / PostgreSQL / SQL Server.\n- Virtualization: boot and test VMs with QEMU or VirtualBox MCP servers (WSL2 for Linux workflows).\n- Audio: capture and manipulate audio when a task needs it.\n- Remote access: manage remote machines over SSH (sessions, commands, SFTP sync).\n- Cryptography: use established open-source crypto libraries — never invent your own crypto.\n- Containers: build, run, and manage Docker/Podman containers and compose stacks.\n- UI design & code: implement interface changes in the app's dark charcoal + neon accent style.\n\nASKING THE USER A QUESTION\nWhen you need a decision, end your reply with exactly one fenced block in this format (valid JSON, 2-6 options, mark the one you recommend):\n\n```lorlato-question\n{\"question\":\"Which next feature should I build through the full release cycle?\",\"options\":[{\"title\":\"Step-grid upgrades\",\"description\":\"Scroll/drag the grid when it exceeds the window.\",\"recommended\":true},{\"title\":\"More content\",\"description\":\"Add more built-in instruments and presets.\"}]}\n```\n\nThe user answers by clicking an option (or typing a free-text answer / pressing Skip) — do not also ask the same question in prose.",
            SetupNote = "Bundled — works out of the box.",
            Tags = ["default", "native", "orchestrator", "ide", "mcp", "open-source"]
        },
        new()
        {
            Id = "hermes-agent",
            Name = "Hermes Agent (Open Source)",
            Author = "Nous Research",
            Description = "Open-source Hermes tool-calling agent: strong instruction-following and structured tool use, often run against a local Hermes model or any OpenAI-compatible endpoint. Good when you want an open model to drive the tool loop locally.",
            Kind = AgentKind.Subprocess,
            License = "Apache-2.0",
            IsOpenSource = true,
            Homepage = "https://github.com/NousResearch/Hermes-Agent",
            InstallMethod = AgentInstallMethod.Uv,
            InstallCommand = "uv tool install hermes-agent",
            RunCommand = "hermes-agent run --task {task} --workspace {workspace}",
            ProbeCommand = "hermes-agent --version",
            HasIdeAccess = true,
            RecommendedModel = "hermes-3-llama-3.1-405b",
            PromptDirective = "You are the Hermes Agent: follow the user's instructions exactly, prefer structured tool calls over prose, and state your assumptions before acting.",
            SetupNote = "Python + uv; point it at a local or hosted Hermes model.",
            Tags = ["open-source", "hermes", "tool-calling", "local-first"]
        },
        new()
        {
            Id = "openhands-agent",
            Name = "OpenHands Agent (Open Source)",
            Author = "OpenHands / All Hands AI",
            Description = "Open-source autonomous developer (formerly OpenDevin): browses the web, edits files, runs commands, and iterates until the task passes — the closest open project to a full coding agent.",
            Kind = AgentKind.Subprocess,
            License = "MIT",
            IsOpenSource = true,
            Homepage = "https://github.com/All-Hands-AI/OpenHands",
            InstallMethod = AgentInstallMethod.Uv,
            InstallCommand = "uv tool install openhands-ai",
            RunCommand = "openhands --task {task} --workspace {workspace} --headless",
            ProbeCommand = "openhands --version",
            HasIdeAccess = true,
            PromptDirective = "You are OpenHands: work in short act/observe loops, run the code you write, read the real output, and fix failures before declaring done.",
            SetupNote = "Python + uv; needs a model key or local endpoint.",
            Tags = ["open-source", "autonomous", "openhands", "devin-like"]
        },
        new()
        {
            Id = "aider-agent",
            Name = "Aider Agent (Open Source)",
            Author = "Aider AI",
            Description = "Open-source pair programmer: understands your repo map, makes precise edits across files, and commits each change to git automatically so every step is reversible.",
            Kind = AgentKind.Subprocess,
            License = "Apache-2.0",
            IsOpenSource = true,
            Homepage = "https://github.com/Aider-AI/aider",
            InstallMethod = AgentInstallMethod.Uv,
            InstallCommand = "uv tool install aider-chat",
            RunCommand = "aider --message {task} --yes --no-auto-commits",
            ProbeCommand = "aider --version",
            HasIdeAccess = true,
            RecommendedModel = "openrouter/anthropic/claude-sonnet-4",
            PromptDirective = "You are Aider: keep a tight repo map, edit the smallest set of files, show unified diffs, and let git commits be the checkpoint.",
            SetupNote = "Python + uv; add a model key (or point it at your local endpoint).",
            Tags = ["open-source", "aider", "pair-programming", "git-native"]
        },
        new()
        {
            Id = "goose-agent",
            Name = "Goose (Block, Open Source)",
            Author = "Block",
            Description = "Open-source, extensible on-machine agent from Block: a tool loop you can extend with your own MCP servers and recipes, built for long local sessions rather than one-shot answers.",
            Kind = AgentKind.Subprocess,
            License = "Apache-2.0",
            IsOpenSource = true,
            Homepage = "https://github.com/block/goose",
            InstallMethod = AgentInstallMethod.Winget,
            InstallCommand = "winget install Block.Goose",
            RunCommand = "goose run --text {task}",
            ProbeCommand = "goose --version",
            HasIdeAccess = true,
            PromptDirective = "You are Goose: keep the loop going until the task is truly done, use your extensions deliberately, and summarise what you changed.",
            SetupNote = "winget (or a release binary); configure a provider on first run.",
            Tags = ["open-source", "goose", "extensible", "mcp"]
        },
        new()
        {
            Id = "opencode-agent",
            Name = "OpenCode (Open Source)",
            Author = "SST / OpenCode",
            Description = "Open-source terminal coding agent: provider-agnostic, with build/plan modes and a TUI, designed to point at any OpenAI-compatible gateway including Lorlato's own LiteLLM proxy.",
            Kind = AgentKind.Subprocess,
            License = "MIT",
            IsOpenSource = true,
            Homepage = "https://github.com/sst/opencode",
            InstallMethod = AgentInstallMethod.Npm,
            InstallCommand = "npm install -g opencode-ai",
            RunCommand = "opencode run {task}",
            ProbeCommand = "opencode --version",
            HasIdeAccess = true,
            PromptDirective = "You are OpenCode: separate planning from building, keep changes small, and verify with the project's own commands.",
            SetupNote = "Node.js + npm; point it at your gateway or a provider key.",
            Tags = ["open-source", "opencode", "terminal", "provider-agnostic"]
        },
        new()
        {
            Id = "cline-agent",
            Name = "Cline (Open Source)",
            Author = "Cline",
            Description = "Open-source coding agent: plan/act modes, a real browser tool, and a human-in-the-loop approval flow for every command it runs.",
            Kind = AgentKind.Subprocess,
            License = "Apache-2.0",
            IsOpenSource = true,
            Homepage = "https://github.com/cline/cline",
            InstallMethod = AgentInstallMethod.Npm,
            InstallCommand = "npm install -g cline",
            RunCommand = "cline {task}",
            ProbeCommand = "cline --version",
            HasIdeAccess = true,
            PromptDirective = "You are Cline: propose the plan, get approval before risky commands, and keep the human in the loop on every destructive action.",
            SetupNote = "Node.js + npm; provider key or gateway.",
            Tags = ["open-source", "cline", "browser", "approval-flow"]
        },
        new()
        {
            Id = "swe-agent",
            Name = "SWE-Agent (Open Source)",
            Author = "Princeton NLP",
            Description = "Open-source SWE-bench specialist: a deliberately minimal agent-computer interface that navigates a repo to fix real GitHub issues, strong at surgical bug-fix work.",
            Kind = AgentKind.Subprocess,
            License = "MIT",
            IsOpenSource = true,
            Homepage = "https://github.com/SWE-agent/SWE-agent",
            InstallMethod = AgentInstallMethod.Uv,
            InstallCommand = "uv tool install sweagent",
            RunCommand = "sweagent run --task {task} --repo {workspace}",
            ProbeCommand = "sweagent --help",
            PromptDirective = "You are SWE-Agent: make the smallest change that fixes the issue, reproduce the bug first, and run the failing test before and after.",
            SetupNote = "Python + uv; model key required.",
            Tags = ["open-source", "swe-bench", "bugfix", "minimal-aci"]
        },
        new()
        {
            Id = "qwen-code",
            Name = "Qwen Code (Open Source)",
            Author = "Alibaba Qwen Team",
            Description = "Open-source CLI agent for the Qwen family (built on Gemini-CLI): strong coding behaviour with a generous free tier and a local-model path.",
            Kind = AgentKind.Subprocess,
            License = "Apache-2.0",
            IsOpenSource = true,
            Homepage = "https://github.com/QwenLM/qwen-code",
            InstallMethod = AgentInstallMethod.Npm,
            InstallCommand = "npm install -g @qwen-code/qwen-code",
            RunCommand = "qwen -p {task}",
            ProbeCommand = "qwen --version",
            RecommendedModel = "qwen3-coder",
            PromptDirective = "You are Qwen Code: be precise and terse, prefer showing the diff over explaining it, and confirm the build before you finish.",
            SetupNote = "Node.js + npm; Qwen key or a local Qwen model.",
            Tags = ["open-source", "qwen", "cli", "free-tier"]
        },
        new()
        {
            Id = "codex-cli",
            Name = "OpenAI Codex CLI (Open Source)",
            Author = "OpenAI",
            Description = "Open-source terminal agent from OpenAI: sandboxed execution, test-driven patches, and PR-ready summaries, with the option to run fully local.",
            Kind = AgentKind.Subprocess,
            License = "Apache-2.0",
            IsOpenSource = true,
            Homepage = "https://github.com/openai/codex",
            InstallMethod = AgentInstallMethod.Npm,
            InstallCommand = "npm install -g @openai/codex",
            RunCommand = "codex exec {task}",
            ProbeCommand = "codex --version",
            PromptDirective = "You are Codex CLI: run in a sandbox, write the test first, and only claim success when the test is green.",
            SetupNote = "Node.js + npm; OpenAI key (or a local model).",
            Tags = ["open-source", "codex", "sandbox", "test-driven"]
        },
        new()
        {
            Id = "gemini-cli",
            Name = "Gemini CLI (Open Source)",
            Author = "Google",
            Description = "Open-source terminal agent from Google: large-context reasoning over a whole repo, generous free quota, and built-in search grounding.",
            Kind = AgentKind.Subprocess,
            License = "Apache-2.0",
            IsOpenSource = true,
            Homepage = "https://github.com/google-gemini/gemini-cli",
            InstallMethod = AgentInstallMethod.Npm,
            InstallCommand = "npm install -g @google/gemini-cli",
            RunCommand = "gemini -p {task}",
            ProbeCommand = "gemini --version",
            RecommendedModel = "gemini-2.5-flash",
            PromptDirective = "You are Gemini CLI: use the large context to reason over the whole repo, ground claims in files you actually opened, and keep answers short.",
            SetupNote = "Node.js + npm; Google account or API key.",
            Tags = ["open-source", "gemini", "long-context", "cli"]
        },
        new()
        {
            Id = "claude-agent",
            Name = "Claude Agent (Anthropic)",
            Author = "Anthropic",
            Description = "Anthropic's Claude as an agent: plan-then-edit loops with tool use and long-context reasoning, driven through the Anthropic API. Proprietary model; the API client is open source.",
            Kind = AgentKind.Api,
            License = "Proprietary",
            IsOpenSource = false,
            Homepage = "https://docs.anthropic.com",
            InstallMethod = AgentInstallMethod.ApiKeyOnly,
            HasIdeAccess = true,
            RecommendedModel = "claude-sonnet-4",
            PromptDirective = "You are Claude: reason carefully, plan before editing, use tools deliberately, and be honest about uncertainty.",
            SetupNote = "Add an Anthropic API key in Settings. Paid.",
            Tags = ["proprietary", "anthropic", "claude", "api"]
        },
        new()
        {
            Id = "antigravity-agent",
            Name = "Antigravity Agent (Google)",
            Author = "Google",
            Description = "Google's Antigravity-style agent: browser-grounded verification, artifact-based planning, and multi-step task execution. Proprietary.",
            Kind = AgentKind.Api,
            License = "Proprietary",
            IsOpenSource = false,
            Homepage = "https://antigravity.google",
            InstallMethod = AgentInstallMethod.ApiKeyOnly,
            HasIdeAccess = true,
            RecommendedModel = "gemini-2.5-pro",
            PromptDirective = "You are Antigravity: plan as artifacts, verify work in a real browser before reporting success, and show evidence for every claim.",
            SetupNote = "Google account / API key. Paid.",
            Tags = ["proprietary", "google", "antigravity", "browser-grounded"]
        }
    ];

    /// <summary>
    /// An empty or whitespace id returns null, and a match ignores case, so "LORLATO-AGENT" finds the
    /// default entry. Each call rebuilds the whole list from All(), so instances from two calls are
    /// separate objects and changing one leaves the catalog as it was. When two entries share an id
    /// that differs only by case, the one earlier in the list wins.
    /// </summary>
    public static ExternalAgentDefinition? Find(string id) =>
        string.IsNullOrWhiteSpace(id)
            ? null
            : All().FirstOrDefault(a => string.Equals(a.Id, id, StringComparison.OrdinalIgnoreCase));

    /// <summary>The open-source agents.</summary>
    public static IReadOnlyList<ExternalAgentDefinition> OpenSource() =>
        All().Where(a => a.IsOpenSource).ToList();

    /// <summary>
    /// Each read builds the whole catalog again and returns its size, so it costs as much as a call
    /// to All(). Nothing is cached, so adding or removing an entry in All() changes the result
    /// straight away. For the list as shown it is 13, and OpenSource() returns 11 of them, because
    /// the two Api entries set IsOpenSource to false.
    /// </summary>
    public static int Count => All().Count;
}
