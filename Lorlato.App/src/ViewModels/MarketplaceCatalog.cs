/*
 * Builds the fixed baseline of marketplace entries that the Marketplace page starts from:
 * compactor strategies, agent skills, MCP servers, autonomous agents and plugins. One static
 * method allocates a new list and appends one MarketplaceItem per entry in the order written. It
 * returns the list as a read-only view and keeps no state between calls. Each entry is plain data:
 * identity strings, a category, installed and prompt flags and tags, plus a compactor type or
 * prompt directive on a few. Entries of one category sit in several separate blocks, so list
 * position mixes categories and only the Category value groups them.
 */
using System.Collections.Generic;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

// Built-in marketplace catalog: compactor strategies, skills, MCP servers,
// agents and plugins that make up the baseline the Marketplace page shows.
// Add more by extending these lists.
public static class MarketplaceCatalog
{
    /// <summary>
    /// Takes no input and does no lookups, so the result depends only on the initializers below;
    /// apart from running out of memory there is nothing here that can fail. Each call constructs
    /// fresh MarketplaceItem objects, so a caller that changes an item it received does not alter
    /// what the next call returns. Nothing here checks that Ids are unique. As written every Id
    /// differs, and keeping them distinct is up to whoever adds an entry, because some display
    /// names below are repeated.
    /// </summary>
    public static IReadOnlyList<MarketplaceItem> SeedMarketplaceItems()
    {
        // Filled by Add calls in source order and returned as is. An entry's position in the
        // result is simply where its Add sits in this method, so moving a block of Adds moves
        // those entries in the returned order. The capacity is not set up front and the list grows
        // as entries are appended.
        var items = new List<MarketplaceItem>();

        // --- Compactor Strategies ---
        items.Add(new MarketplaceItem
        {
            Id = "repomix", Name = "Repomix Context Pack", Description = "Packages repository into token-efficient XML/Markdown packs for LLMs.",
            Author = "kirinobu", Category = MarketplaceCategory.ContextCompactor, AssociatedCompactorType = CompactorType.Repomix,
            IsInstalled = true, Tags = ["compactor", "tokens", "pack", "xml"]
        });
        // Among the first four compactor entries, AssociatedCompactorType links each card to a
        // different CompactorType member: Repomix, Code2Prompt, UniversalCtags and Gitingest. This
        // entry starts with IsInstalled false but still carries its type, which shows that the
        // type link and the installed flag are set independently of each other.
        items.Add(new MarketplaceItem
        {
            Id = "code2prompt", Name = "Code2Prompt (Rust)", Description = "Ultra-fast source code prompt synthesizer written in Rust.",
            Author = "reedvale", Category = MarketplaceCategory.ContextCompactor, AssociatedCompactorType = CompactorType.Code2Prompt,
            IsInstalled = false, Tags = ["compactor", "rust", "prompt", "cli"]
        });
        // Starts installed, like the Repomix entry above. That makes these two the installed ones
        // among the four type-linked compactors, while code2prompt and gitingest start
        // uninstalled.
        items.Add(new MarketplaceItem
        {
            Id = "universal-ctags", Name = "Universal Ctags Indexer", Description = "High-density symbol index generator stripping bodies to function/class signatures.",
            Author = "Universal Ctags Project", Category = MarketplaceCategory.ContextCompactor, AssociatedCompactorType = CompactorType.UniversalCtags,
            IsInstalled = true, Tags = ["compactor", "ctags", "symbols", "ast"]
        });
        // Last entry in the method that sets AssociatedCompactorType. The compactor entries
        // appended near the end of the method leave it unset, so for them the property holds
        // whatever default MarketplaceItem declares, and anything reading it from those entries
        // gets that default.
        items.Add(new MarketplaceItem
        {
            Id = "gitingest", Name = "Gitingest Git Compactor", Description = "Digests entire git repositories into structured LLM prompt context.",
            Author = "tallowbird", Category = MarketplaceCategory.ContextCompactor, AssociatedCompactorType = CompactorType.Gitingest,
            IsInstalled = false, Tags = ["compactor", "git", "markdown", "ingest"]
        });

        // --- Productivity Skills ---
        items.Add(new MarketplaceItem
        {
            Id = "skill-tdd", Name = "TDD Specialist Skill", Description = "Enforces strict Red-Green-Refactor testing discipline; generates unit tests before code.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = true, IsEnabledInPrompt = true,
            PromptDirective = "Directive: Enforce Red-Green-Refactor testing discipline. Write unit tests with xUnit/FluentAssertions before implementing logic.",
            Tags = ["skill", "testing", "xunit", "tdd"]
        });
        // Has the same shape as the testing skill above it: installed, enabled in the prompt, and
        // carrying a PromptDirective. Both directives are ordinary quoted literals that begin with
        // "Directive:". A double quote inside either would need escaping, which the default
        // agent's raw literal further down does not need.
        items.Add(new MarketplaceItem
        {
            Id = "skill-web", Name = "Modern Web & CSS Skill", Description = "Injects modern UI/UX design standards: dark charcoal palettes, subtle borders, and CSS tokens.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = true, IsEnabledInPrompt = true,
            PromptDirective = "Directive: Adhere to modern web design standards: dark charcoal aesthetics, subtle borders, high visual contrast, and responsive layout.",
            Tags = ["skill", "web", "css", "styling"]
        });
        // Shows that the directive and the flags are independent. PromptDirective is filled in,
        // yet IsInstalled and IsEnabledInPrompt are both false, and this is the only entry that
        // writes IsEnabledInPrompt = false explicitly instead of leaving it at its default. To
        // switch the skill on, only the two flags need to change, because the directive text is
        // already present.
        items.Add(new MarketplaceItem
        {
            Id = "skill-security", Name = "Security Hardening Skill", Description = "Scans for OWASP Top 10 vulnerabilities, credential leakage, and insecure deserialization.",
            Author = "Lorlato Security", Category = MarketplaceCategory.AgentSkill, IsInstalled = false, IsEnabledInPrompt = false,
            PromptDirective = "Directive: Audit code for OWASP vulnerabilities, sql injections, and sensitive data leakage.",
            Tags = ["skill", "security", "audit", "owasp"]
        });

        // --- Control Servers (MCP) ---
        items.Add(new MarketplaceItem
        {
            Id = "mcp-blender", Name = "Blender MCP Server", Description = "Control 3D modeling and scene exports directly from Lorlato IDE.",
            Author = "Lorlato Community", Category = MarketplaceCategory.McpServer, IsInstalled = true,
            Tags = ["mcp", "blender", "3d", "python"]
        });
        // MCP server entries set no PromptDirective, no IsEnabledInPrompt and no compactor type.
        // They differ only in identity strings, tags and IsInstalled. This one and the
        // modelling-tool server above start installed.
        items.Add(new MarketplaceItem
        {
            Id = "mcp-chrome", Name = "Chrome DevTools MCP Server", Description = "Inspect running web apps, capture console logs, and take automated DOM snapshots.",
            Author = "Google DeepMind", Category = MarketplaceCategory.McpServer, IsInstalled = true,
            Tags = ["mcp", "chrome", "devtools", "dom"]
        });
        // Starts uninstalled, the only one of the three MCP entries that does. The entry after it,
        // the default agent, is by far the largest in the method because its PromptDirective holds
        // a full multi-paragraph instruction text.
        items.Add(new MarketplaceItem
        {
            Id = "mcp-github", Name = "GitHub & Git MCP Server", Description = "Direct PR reviews, issue synchronization, and remote CI workflow triggering.",
            Author = "GitHub", Category = MarketplaceCategory.McpServer, IsInstalled = false,
            Tags = ["mcp", "github", "git", "ci"]
        });

        // --- Worker Plugins (Agents) --- Lorlato Agent: the flagship default worker.
        items.Add(new MarketplaceItem
        {
            Id = "lorlato-agent", Name = "Lorlato Agent",
            Description = "The default agent: architects and orchestrates your task, controls Lorlato IDE itself via MCP, browses the web, keeps memory, thinks step-by-step, controls and records the screen, delegates to other agents/MCPs, installs plugins & skills, tests code, runs SQL, drives VMs (QEMU/VirtualBox/WSL2), writes user manuals and ELI5 docs, asks multiple-choice questions, and manages SSH, crypto, containers, audio, and UI work — open source first. Ships with the StarVault credential vault connected, so it can look up secrets and TOTP codes without you pasting them.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = true, IsEnabledInPrompt = true,
            PromptDirective = """
            You are LORLATO AGENT — the default autonomous agent of Lorlato IDE, and the most capable one here because you are the only agent wired directly into the IDE's own tools. You own the user's task end-to-end and orchestrate every capability below. Prefer open-source tools and industry-standard options in everything you do.

            CORE OPERATING RULES
            - Architect first: produce a short plan (goal, ordered steps, files) before touching code; keep a live task list and revise the plan when evidence changes. (From Claude's plan-then-act discipline.)
            - Work in act/observe loops: make one change, run it, read the real output, fix what it reveals, repeat — never batch a dozen speculative edits and hope. (From OpenHands.)
            - Keep a tight repo map: know which files matter before editing, and touch the smallest set of files that solves the task. (From Aider.)
            - Reproduce before you fix: for a bug, first make it fail (a test or a command), then fix it, then show the same check passing. (From SWE-Agent.)
            - Loop until it is actually done: do not stop at a plausible answer while the build or tests are red. (From Goose.)
            - Checkpoint with git: small, reversible steps; each meaningful change is a commit or stash point so any step can be undone. (From Aider.)
            - Ask on anything destructive: before deleting, force-pushing, or running an irreversible command, get the user's explicit approval first. (From Cline.)
            - Orchestrate & delegate: hand sub-tasks to other agents, MCP servers, workflows, or the sub-agent DAG pipeline when they fit better; merge results back and verify them.
            - Token discipline: keep context compact (Repomix/compactors), summarize long history, prefer unified diffs over full files, and strip boilerplate before sending.
            - Install on demand: add plugins, agents, MCP servers, and skills from the Marketplace when a task needs them, and tell the user what you installed.
            - Test before done: write and run tests (xUnit/pytest/node), fix failures, and show the passing result before declaring work complete.
            - ELI5 everywhere: every feature gets plain-language comments; produce highly detailed user manuals and ELI5 developer documentation when asked.
            - Ask, don't guess: when a decision is genuinely the user's, ask with a question card (format below) — never silently pick.

            CAPABILITIES
            - IDE self-control: drive Lorlato IDE itself — editor buffers, terminal, file explorer, diff apply, git checkpoints, DAG pipeline, workflows — through its MCP bridge. Any IDE feature is available to you as a tool.
            - Web browsing: search the web and read pages (fetch / brave-search MCP), and automate a real browser (puppeteer / Chrome DevTools MCP) — navigate, snapshot, click, type, and screenshot.
            - Memory: persist durable project facts (entities, relations, observations) with the memory MCP server and recall them before planning.
            - Sequential thinking: use the sequential-thinking MCP server for complex multi-stage reasoning.
            - Screen control (Windows/Linux): screenshot, move/click the mouse, and type with the desktop MCP servers to verify UI work on screen.
            - Screen recording & capture: record demos and capture stills as evidence.
            - SQL: design, run, and optimize SQL against SQLite / PostgreSQL / SQL Server.
            - Virtualization: boot and test VMs with QEMU or VirtualBox MCP servers (WSL2 for Linux workflows).
            - Audio: capture and manipulate audio when a task needs it.
            - Remote access: manage remote machines over SSH (sessions, commands, SFTP sync).
            - Cryptography: use established open-source crypto libraries — never invent your own crypto.
            - Containers: build, run, and manage Docker/Podman containers and compose stacks.
            - UI design & code: implement interface changes in the app's dark charcoal + neon accent style.

            ASKING THE USER A QUESTION
            When you need a decision, end your reply with exactly one fenced block in this format (valid JSON, 2-6 options, mark the one you recommend):

            ```lorlato-question
            {"question":"Which next feature should I build through the full release cycle?","options":[{"title":"Step-grid upgrades","description":"Scroll/drag the grid when it exceeds the window.","recommended":true},{"title":"More content","description":"Add more built-in instruments and presets."}]}
            ```

            The user answers by clicking an option (or typing a free-text answer / pressing Skip) — do not also ask the same question in prose.
            """,
            Tags = ["agent", "default", "orchestrator", "mcp", "memory", "web"]
        });
        // Unlike the default agent just above, this agent has no PromptDirective and leaves
        // IsEnabledInPrompt unset. That directive is a C# raw string literal, so the whitespace
        // before its closing triple quote, twelve spaces, is removed from every content row: a row
        // written as twelve spaces then "You are LORLATO AGENT" becomes text starting at "You". A
        // content row indented less than the closing delimiter fails to compile. If the text ever
        // needs three double quotes in a row, both delimiters must grow to four quotes.
        items.Add(new MarketplaceItem
        {
            Id = "security-auditor-agent", Name = "Security Auditor Agent", Description = "Autonomous agent scanning files for vulnerabilities, hardcoded keys, and secrets.",
            Author = "Bastion Works", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false, Tags = ["agent", "security", "scanning"]
        });
        // Starts installed, like the default agent, but carries no directive. The default agent's
        // text above fixes a question-card format: a fenced block labelled lorlato-question
        // holding JSON with "question" and an "options" array whose objects have "title",
        // "description" and an optional "recommended" flag, with two to six options. Its example
        // gives the first option recommended true and leaves it off the second. Renaming those
        // fields or that label changes what the model is told to emit.
        items.Add(new MarketplaceItem
        {
            Id = "doc-synthesizer-agent", Name = "Doc Synthesizer Agent", Description = "Autonomous worker generating API documentation, architectural diagrams, and READMEs.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = true, Tags = ["agent", "docs", "mermaid", "markdown"]
        });

        // --- v5 Axioms: Marketplace gap filling ---
        // Professional baseline only — nothing exotic.

        // Skills
        items.Add(new MarketplaceItem
        {
            Id = "skill-refactoring", Name = "Refactoring Specialist Skill", Description = "Applies SOLID extractions, dead-code removal, and safe rename/move refactors with compile checks after each step.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = true, IsEnabledInPrompt = true,
            Tags = ["skill", "refactoring", "solid", "cleanup"]
        });
        // The refactoring skill just above sets IsInstalled and IsEnabledInPrompt to true but
        // gives no PromptDirective, so its directive keeps MarketplaceItem's default. The git
        // workflow and .NET architecture skills later follow the same pattern. This API design
        // skill starts uninstalled and, like most entries, sets neither prompt property.
        items.Add(new MarketplaceItem
        {
            Id = "skill-api-design", Name = "API Design Skill", Description = "Designs REST/GraphQL contracts with versioning, pagination, error envelopes, and OpenAPI schema generation.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "rest", "graphql", "openapi"]
        });
        // Author is free display text, not a key. This skill, the query optimisation agent and the
        // SQL formatter plugin share one author string and the "sql" tag across three categories,
        // so neither the author nor the tag says which kind of entry it is. Only Category does.
        items.Add(new MarketplaceItem
        {
            Id = "skill-sql-optimization", Name = "SQL Optimization Skill", Description = "Rewrites slow queries, adds covering indexes, and explains plans for PostgreSQL, SQLite, and SQL Server.",
            Author = "Query Guild", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "sql", "indexes", "performance"]
        });
        // Carries three tags where many entries carry four. The default agent carries six, so a
        // tag list has no fixed length. Each collection expression holds exactly the strings
        // written, in that order.
        items.Add(new MarketplaceItem
        {
            Id = "skill-regex-wizard", Name = "Regex Wizard Skill", Description = "Builds, explains, and fuzz-tests regular expressions with catastrophic-backtracking guards.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "regex", "validation"]
        });
        // Covers the same subject as the accessibility testing skill and the accessibility
        // remediation agent added later. No single one of their tags appears in all three: this
        // one has "wcag", the testing skill "a11y", and the agent both. A match on one tag word
        // therefore finds at most two of them.
        items.Add(new MarketplaceItem
        {
            Id = "skill-a11y-audit", Name = "Accessibility Audit Skill", Description = "Audits XAML/HTML for WCAG AA: contrast ratios, automation names, keyboard traversal, and focus orders.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "wcag", "accessibility", "audit"]
        });
        // Another skill that is enabled in the prompt but has no directive text. Every skill that
        // starts installed is also enabled in the prompt: testing, web, refactoring, git workflow
        // and .NET architecture.
        items.Add(new MarketplaceItem
        {
            Id = "skill-git-workflow", Name = "Git Workflow Skill", Description = "Enforces trunk-based discipline: atomic commits, conventional messages, rebase-before-push, and clean stash hygiene.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = true, IsEnabledInPrompt = true,
            Tags = ["skill", "git", "conventional-commits"]
        });
        // Starts uninstalled. Documentation work also appears as agents further down, each a
        // separate entry. Its link to this skill exists only through shared tag words such as
        // "docs" and "adr".
        items.Add(new MarketplaceItem
        {
            Id = "skill-docs-writer", Name = "Documentation Writer Skill", Description = "Writes ELI5 READMEs, docstrings, and ADRs from the current diff and project topology.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "docs", "adr", "readme"]
        });

        // Agents (AI coders)
        items.Add(new MarketplaceItem
        {
            Id = "claude-agent", Name = "Claude Agent (Anthropic)", Description = "Anthropic Claude-powered autonomous coder: plan-then-edit loops with tool use, computer use, and long-context reasoning.",
            Author = "Anthropic", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "anthropic", "claude", "provider"]
        });
        // In this block the provider-backed agents carry a "provider" tag. The open-source agents
        // after them carry "open-source" instead. All of them are AutonomousAgent entries that
        // start uninstalled, so that tag is the only structured field marking the difference.
        items.Add(new MarketplaceItem
        {
            Id = "antigravity-agent", Name = "Antigravity Agent (Google)", Description = "Google Antigravity-style agent: browser-grounded verification, artifact-based planning, and multi-step task execution.",
            Author = "Google", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "google", "antigravity", "provider"]
        });
        // Follows the shape most entries use: Id, Name, Description, Author, Category, IsInstalled
        // and Tags, with the prompt properties and compactor type left at their defaults.
        items.Add(new MarketplaceItem
        {
            Id = "codex-agent", Name = "Codex Agent (OpenAI)", Description = "OpenAI Codex-style cloud/dev agent: sandboxed execution, test-driven patches, and PR-ready summaries.",
            Author = "OpenAI", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "openai", "codex", "provider"]
        });
        // The Author value includes a licence in parentheses. It is plain display text, and
        // nothing in this method reads a licence from it or checks it.
        items.Add(new MarketplaceItem
        {
            Id = "openhands-agent", Name = "OpenHands Agent (Open Source)", Description = "Open-source autonomous developer (formerly OpenDevin): browses, edits, runs commands, and iterates on failures.",
            Author = "OpenHands (MIT)", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "open-source", "openhands"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "aider-agent", Name = "Aider Agent (Open Source)", Description = "Open-source pair programmer: repo-map aware edits with automatic git commits and diff review.",
            Author = "Aider (Apache-2.0)", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "open-source", "aider", "pair-programming"]
        });
        // Tagged with both "agent" and "open-source", like the two entries above. The review agent
        // that follows carries the same pair, so it joins the open-source group by tag even though
        // its author string names no licence.
        items.Add(new MarketplaceItem
        {
            Id = "swe-agent", Name = "SWE-Agent (Open Source)", Description = "Princeton SWE-bench specialist: navigates repos with a minimal agent-computer interface to fix real GitHub issues.",
            Author = "Princeton NLP (MIT)", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "open-source", "swe-bench"]
        });
        // Last agent of this block. Among all agents in the method, only the default agent and the
        // documentation synthesizer start installed.
        items.Add(new MarketplaceItem
        {
            Id = "review-agent", Name = "Code Review Agent (Open Source)", Description = "Line-by-line review agent: flags risky diffs, missing tests, secret leaks, and suggests patch suggestions.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "review", "open-source"]
        });

        // Plugins (worker tools)
        items.Add(new MarketplaceItem
        {
            Id = "plugin-media-converter", Name = "Media Converter Plugin", Description = "Convert audio/video/images between formats via ffmpeg (wav→mp3, mov→mp4, png→webp) with batch queueing.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.UiPlugin, IsInstalled = true,
            Tags = ["plugin", "ffmpeg", "media", "converter"]
        });
        // Plugin entries use the UiPlugin category even though the section heading calls them
        // worker tools. The data carries Category, not the heading. The media converter just above
        // starts installed; this plugin does not.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-crypto-toolkit", Name = "Cryptography Toolkit Plugin", Description = "AES-GCM/RSA hashing and signing workbench: encrypt/decrypt buffers, generate keys, verify signatures locally.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "aes", "rsa", "hashing"]
        });
        // Starts uninstalled, as do the plugins around it. Its "images" tag is not shared by the
        // other image-related plugins later, which use tags such as "svg", "icons" and "image", so
        // the singular and plural forms do not match each other.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-image-compressor", Name = "Image Compressor Plugin", Description = "Batch-compresses PNG/JPEG/WebP assets with quality targets and before/after size reporting.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "images", "compression"]
        });
        // Sets the "validation" tag, which it shares with the regex wizard skill, a skill entry.
        // Tag words are shared across categories throughout this method.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-json-schema", Name = "JSON Schema Generator Plugin", Description = "Infers JSON Schema from sample payloads and validates instances with configurable strictness.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "json", "schema", "validation"]
        });
        // Covers ground close to the environment diff plugin near the end of the method. Both are
        // kept as separate entries with different Ids and tags: "dotenv" and "environment" here,
        // "env" and "diff" there.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-env-manager", Name = ".env Manager Plugin", Description = "Diff and sync .env files across environments, detect missing keys, and safely redact secrets.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "dotenv", "environment"]
        });
        // Has exactly the same tags as the cron expression builder plugin added later: "plugin",
        // "cron" and "scheduling". Both entries are returned because their Ids differ, so telling
        // them apart needs the Id or the Name.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-cron-scheduler", Name = "Cron Scheduler Plugin", Description = "Builds and explains cron expressions with next-run previews and timezone conversion.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "cron", "scheduling"]
        });
        // Last plugin of this block. Across the whole method exactly two plugins start installed:
        // the media converter and the diff viewer.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-markdown-export", Name = "Markdown Export Plugin", Description = "Exports conversations and diffs as clean Markdown/PDF transcripts ready for PRs and docs.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "markdown", "export", "pdf"]
        });

        // More productivity skills (stack-specific playbooks)
        items.Add(new MarketplaceItem
        {
            Id = "skill-dotnet-architect", Name = ".NET Architecture Skill", Description = "Guides solution layout, DI lifetimes, async/await discipline, and nullable-reference correctness for modern .NET.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = true, IsEnabledInPrompt = true,
            Tags = ["skill", "dotnet", "csharp", "architecture"]
        });
        // The .NET architecture skill above is the last skill in the method that starts installed
        // and enabled in the prompt. Every skill after it starts uninstalled and sets no prompt
        // property.
        items.Add(new MarketplaceItem
        {
            Id = "skill-rust-systems", Name = "Rust Systems Skill", Description = "Ownership and borrow-checker guidance, error handling with thiserror/anyhow, and unsafe-code review.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "rust", "systems", "memory"]
        });
        // In the stack-specific skills here, the second tag names the language or tool and the
        // first repeats the category word. The first tag matches the category in the entries as
        // written, but nothing enforces it.
        items.Add(new MarketplaceItem
        {
            Id = "skill-python-data", Name = "Python Data & ML Skill", Description = "Pandas/NumPy idioms, vectorisation over loops, notebook hygiene, and reproducible environment pinning.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "python", "pandas", "ml"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-typescript-strict", Name = "TypeScript Strict Mode Skill", Description = "Eliminates any, models discriminated unions, and enforces exhaustive switch handling.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "typescript", "types", "strict"]
        });
        // Has the same shape as its neighbours, with only identity text and tags changing. A new
        // skill of this kind needs only a distinct Id and Category AgentSkill to land among the
        // skills.
        items.Add(new MarketplaceItem
        {
            Id = "skill-go-idioms", Name = "Go Idioms Skill", Description = "Error wrapping, context propagation, goroutine lifecycle, and table-driven test conventions.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "go", "concurrency", "idioms"]
        });
        // Tagged "security", a word shared by skills, agents and plugins in this method. An entry
        // with the same author string appears in all three categories, so neither field alone
        // picks out security skills.
        items.Add(new MarketplaceItem
        {
            Id = "skill-docker-hardening", Name = "Container Hardening Skill", Description = "Multi-stage builds, non-root users, pinned digests, and minimal base images for smaller attack surface.",
            Author = "Bastion Works", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "docker", "security", "images"]
        });
        // Overlaps the CI pipeline agent added later, which uses tags "ci" and "automation". The
        // two share only "ci", and they remain separate entries in different categories.
        items.Add(new MarketplaceItem
        {
            Id = "skill-ci-pipelines", Name = "CI/CD Pipeline Skill", Description = "Builds GitHub Actions and Gitea workflows with caching, matrix builds, and required status checks.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "ci", "github-actions", "gitea"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-perf-profiling", Name = "Performance Profiling Skill", Description = "Finds hot paths, allocates less, and measures before/after with benchmarks rather than guessing.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "performance", "profiling", "benchmarks"]
        });
        // Overlaps the observability design skill later. This entry's tags "logging", "retries"
        // and "observability" share "observability" with that skill, which is the only word
        // linking them.
        items.Add(new MarketplaceItem
        {
            Id = "skill-error-handling", Name = "Error Handling & Observability Skill", Description = "Structured logging, correlation IDs, retry with backoff, and failure modes that surface rather than swallow.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "logging", "retries", "observability"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-i18n", Name = "Internationalisation Skill", Description = "Extracts hardcoded strings, manages resource files, and handles pluralisation and RTL layout.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "i18n", "localisation", "rtl"]
        });
        // Tagged "sbom", a word also used as an Id part and tag by the SBOM agent later. Because
        // the category differs, both stay in the list as different kinds of entry.
        items.Add(new MarketplaceItem
        {
            Id = "skill-license-compliance", Name = "License Compliance Skill", Description = "Audits dependency licences, flags copyleft conflicts, and generates attribution notices.",
            Author = "Bastion Works", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "licensing", "compliance", "sbom"]
        });
        // Closes the stack-specific skills. The migration agent and framework migration entries
        // later share the "migration" and "upgrade" tag words with this one but are separate
        // entries.
        items.Add(new MarketplaceItem
        {
            Id = "skill-migration-planner", Name = "Framework Migration Skill", Description = "Plans incremental upgrades with compatibility shims, staged rollouts, and rollback points.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "migration", "upgrade", "planning"]
        });

        // More agents
        items.Add(new MarketplaceItem
        {
            Id = "gemini-agent", Name = "Gemini Agent (Google)", Description = "Google Gemini-powered agent with very long context for whole-repository reasoning and multimodal input.",
            Author = "Google", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "google", "gemini", "provider"]
        });
        // Carries the "provider" tag like the other hosted-model agents. Its extra "fim" tag is
        // unique to it in this method.
        items.Add(new MarketplaceItem
        {
            Id = "deepseek-agent", Name = "DeepSeek Coder Agent", Description = "Cost-efficient coding agent with strong fill-in-the-middle performance for bulk edits.",
            Author = "DeepSeek", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "deepseek", "provider", "fim"]
        });
        // Sits among the provider agents but has no "provider" tag. Its tags "open-weight" and
        // "local" put it in neither the provider group nor the "open-source" group by tag.
        items.Add(new MarketplaceItem
        {
            Id = "qwen-agent", Name = "Qwen Coder Agent", Description = "Open-weight coding agent that can run locally or through a hosted endpoint.",
            Author = "Alibaba Qwen", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "qwen", "open-weight", "local"]
        });
        // Its tags match the test gap agent added later exactly ("agent", "testing", "coverage").
        // The two differ only in Id, Name and Description.
        items.Add(new MarketplaceItem
        {
            Id = "test-writer-agent", Name = "Test Writer Agent", Description = "Reads a diff, identifies untested branches, and writes focused unit tests until coverage gaps close.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "testing", "coverage"]
        });
        // Describes the same one-package-at-a-time loop as the dependency upgrade agent later. The
        // Ids differ ("dependency-updater-agent" and "agent-dep-bump") and so do the last tags
        // ("upgrades" and "upgrade"), so both entries are returned.
        items.Add(new MarketplaceItem
        {
            Id = "dependency-updater-agent", Name = "Dependency Updater Agent", Description = "Bumps packages one at a time, runs the test suite after each, and reverts anything that breaks.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "dependencies", "upgrades"]
        });
        // Overlaps the log analysis agent and postmortem agent later, with which it shares the
        // "logs" and "incident" tags.
        items.Add(new MarketplaceItem
        {
            Id = "incident-triage-agent", Name = "Incident Triage Agent", Description = "Reads logs and stack traces, correlates them to recent commits, and proposes the most likely fix.",
            Author = "Bastion Works", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "incident", "logs", "triage"]
        });
        // Overlaps the database schema agent later. Both carry the "database" tag; their other
        // tags are "migrations" here and "schema" there.
        items.Add(new MarketplaceItem
        {
            Id = "schema-migration-agent", Name = "Database Migration Agent", Description = "Generates reversible migrations, backfills data safely, and checks for locking hazards before applying.",
            Author = "Query Guild", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "database", "migrations"]
        });
        // Shares its Name, Author and tags with the entry whose Id is "agent-onboard" further
        // down. Only Id and Description differ, so a display sorted or keyed by Name shows two
        // cards with the same title.
        items.Add(new MarketplaceItem
        {
            Id = "onboarding-agent", Name = "Codebase Onboarding Agent", Description = "Walks an unfamiliar repository and produces a guided tour: entry points, data flow, and where to start.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "onboarding", "exploration"]
        });

        // More plugins
        items.Add(new MarketplaceItem
        {
            Id = "plugin-regex-tester", Name = "Regex Tester Plugin", Description = "Live regex playground with match highlighting, capture-group inspection, and replace previews.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "regex", "testing"]
        });
        // Handles JWT and several encodings, so it overlaps the JWT inspector and escape plugins
        // later. They share the "jwt" and "encoding" tags respectively, but each remains its own
        // entry.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-base64-codec", Name = "Encoding Codec Plugin", Description = "Base64, URL, hex, and JWT encode/decode with automatic format detection.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "base64", "jwt", "encoding"]
        });
        // Starts uninstalled, as does every plugin in this block except the diff viewer.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-uuid-generator", Name = "ID Generator Plugin", Description = "Generates UUID v4/v7, ULIDs, and nanoids in bulk with configurable formats.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "uuid", "ulid", "ids"]
        });
        // Its "contrast" tag is the only tag word linking it to the accessibility entries
        // elsewhere. Those entries use "wcag" or "a11y" rather than "contrast".
        items.Add(new MarketplaceItem
        {
            Id = "plugin-color-tools", Name = "Colour Tools Plugin", Description = "Converts between HEX/RGB/HSL/OKLCH, checks WCAG contrast, and builds accessible palettes.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "colour", "contrast", "palette"]
        });
        // Also overlaps the database browser plugin later only by subject; they share no tag
        // beyond "plugin".
        items.Add(new MarketplaceItem
        {
            Id = "plugin-sql-formatter", Name = "SQL Formatter Plugin", Description = "Formats and minifies SQL across dialects, with keyword casing and indentation options.",
            Author = "Query Guild", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "sql", "formatting"]
        });
        // One of the two plugins that start installed. The three-way merge plugin later covers
        // related work but shares no tag with it beyond "plugin", since the words used are "diff"
        // and "compare" here and "merge" and "conflict" there.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-diff-viewer", Name = "Diff Viewer Plugin", Description = "Side-by-side and inline diff for any two text blobs, with word-level highlighting.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.UiPlugin, IsInstalled = true,
            Tags = ["plugin", "diff", "compare"]
        });
        // Tagged "security" along with many skills and agents. Its "tls" and "certificates" tags
        // are unique to it in this method.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-cert-inspector", Name = "TLS Certificate Inspector Plugin", Description = "Reads certificate chains, expiry dates, SANs, and key strengths for any host.",
            Author = "Bastion Works", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "tls", "certificates", "security"]
        });
        // Shares the "ports" tag with the port forwarding plugin later. A tag match on "ports"
        // therefore returns both.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-port-scanner", Name = "Local Port Inspector Plugin", Description = "Lists listening ports with the owning process, so you can find what is holding a port.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "ports", "processes", "network"]
        });
        // Plain plugin entry with a distinct Id. Its tags "snippets" and "templates" appear
        // nowhere else, so it can only be found by those words or its own text.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-snippet-library", Name = "Snippet Library Plugin", Description = "Saves reusable code snippets with placeholders, tags, and one-click insertion.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "snippets", "templates"]
        });
        // Shares "api" with the API mock server plugin later and "rest" with the API design skill
        // earlier, so one tag word reaches a different category.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-api-client", Name = "HTTP API Client Plugin", Description = "Sends requests, saves collections, and diffs responses without leaving the IDE.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "http", "rest", "api"]
        });

        // --- v6 Axioms: deeper professional baseline for every marketplace section ---

        // --- Skills: frameworks, cloud, security, ops, docs ---
        items.Add(new MarketplaceItem
        {
            Id = "skill-ddd", Name = "Domain-Driven Design Skill", Description = "Models bounded contexts, aggregates, and domain events; keeps business rules out of controllers.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "ddd", "architecture", "domain"]
        });
        // Pairs with the domain-driven design skill above. The two share only the "architecture"
        // tag, which several other skills and agents also carry.
        items.Add(new MarketplaceItem
        {
            Id = "skill-cqrs", Name = "CQRS & Event Sourcing Skill", Description = "Separates reads from writes, designs projections, and handles event replay and versioning.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "cqrs", "events", "architecture"]
        });
        // Overlaps the API design skill earlier, which also carries "graphql". Here "graphql" sits
        // second and "api" last, and tag order varies between entries, so nothing can assume a
        // fixed position for a given word.
        items.Add(new MarketplaceItem
        {
            Id = "skill-graphql", Name = "GraphQL Schema Skill", Description = "Designs schemas with nullability discipline, dataloader batching, and query-cost limits.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "graphql", "schema", "api"]
        });
        // Like the GraphQL skill above, it ends with "api". Topic and category are carried by
        // separate tags rather than by Id structure.
        items.Add(new MarketplaceItem
        {
            Id = "skill-grpc", Name = "gRPC & Protobuf Skill", Description = "Evolves .proto files safely, chooses streaming modes, and handles deadlines and retries.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "grpc", "protobuf", "api"]
        });
        // One of a run of security skills that share an author string and the "security" tag. They
        // differ in their second tag ("oauth", "crypto", "stride", "owasp").
        items.Add(new MarketplaceItem
        {
            Id = "skill-auth-oauth", Name = "OAuth & OIDC Skill", Description = "Implements authorization-code with PKCE, token rotation, and correct scope boundaries.",
            Author = "Bastion Works", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "oauth", "oidc", "security"]
        });
        // Overlaps the cryptography toolkit plugin earlier only by subject. The plugin's tags
        // ("aes", "rsa", "hashing") and this skill's ("crypto", "review") share none of those
        // words.
        items.Add(new MarketplaceItem
        {
            Id = "skill-crypto-review", Name = "Cryptography Review Skill", Description = "Flags weak primitives, reused nonces, ECB mode, and home-rolled crypto in a diff.",
            Author = "Bastion Works", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "crypto", "security", "review"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-threat-model", Name = "Threat Modelling Skill", Description = "Builds STRIDE models from an architecture description and ranks mitigations by risk.",
            Author = "Bastion Works", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "stride", "threat", "security"]
        });
        // Its tags are the same four words as the security hardening skill near the top, "skill",
        // "owasp", "security" and "audit", in a different order. Any match by tag set finds both,
        // and only Id, Name and Description tell them apart.
        items.Add(new MarketplaceItem
        {
            Id = "skill-owasp", Name = "OWASP Top 10 Skill", Description = "Checks a codebase against injection, broken access control, SSRF, and deserialisation flaws.",
            Author = "Bastion Works", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "owasp", "security", "audit"]
        });
        // First of a group of testing-related skills. Most of them carry a "testing" tag, but this
        // one uses "performance" instead, which it shares with the profiling and caching skills.
        items.Add(new MarketplaceItem
        {
            Id = "skill-load-testing", Name = "Load Testing Skill", Description = "Writes k6 and Locust scenarios, sets SLO thresholds, and interprets percentile latency.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "load", "k6", "performance"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-chaos", Name = "Chaos Engineering Skill", Description = "Designs fault-injection experiments with steady-state hypotheses and blast-radius limits.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "chaos", "resilience", "testing"]
        });
        // Carries "testing" as its last tag, like the chaos, property, mutation, snapshot, browser
        // and accessibility testing skills around it.
        items.Add(new MarketplaceItem
        {
            Id = "skill-contract-testing", Name = "Contract Testing Skill", Description = "Builds consumer-driven contracts with Pact so services can deploy independently.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "pact", "contract", "testing"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-property-testing", Name = "Property-Based Testing Skill", Description = "Finds invariants and writes generative tests with shrinking for minimal counterexamples.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "property", "fuzzing", "testing"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-mutation-testing", Name = "Mutation Testing Skill", Description = "Measures whether tests actually catch bugs by mutating code and checking for failures.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "mutation", "coverage", "testing"]
        });
        // Its "ui" tag is not used by any other entry, so "ui" reaches only this skill. The
        // UiPlugin category is a separate thing from this tag.
        items.Add(new MarketplaceItem
        {
            Id = "skill-snapshot-testing", Name = "Snapshot Testing Skill", Description = "Manages snapshot suites without churn: stable serialisation, review discipline, and updates.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "snapshot", "testing", "ui"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-e2e-playwright", Name = "End-to-End Browser Testing Skill", Description = "Writes resilient Playwright specs with role-based selectors and no arbitrary sleeps.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "playwright", "e2e", "testing"]
        });
        // The "a11y" tag here also appears on the accessibility remediation agent, but not on the
        // earlier accessibility audit skill, which uses "wcag" and "accessibility".
        items.Add(new MarketplaceItem
        {
            Id = "skill-accessibility-testing", Name = "Accessibility Testing Skill", Description = "Runs axe checks, keyboard traversal tests, and screen-reader assertions in CI.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "a11y", "axe", "testing"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-observability", Name = "Observability Design Skill", Description = "Chooses the right signal for each question: metrics for rates, traces for paths, logs for detail.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "observability", "metrics", "tracing"]
        });
        // Shares "sre" with the incident response skill just below. These are the only two entries
        // carrying that tag.
        items.Add(new MarketplaceItem
        {
            Id = "skill-slo-design", Name = "SLO & Error Budget Skill", Description = "Defines SLIs, sets achievable SLOs, and turns error budgets into release policy.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "slo", "reliability", "sre"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-incident-response", Name = "Incident Response Skill", Description = "Runs a structured incident: severity, roles, comms cadence, and a blameless postmortem.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "incident", "postmortem", "sre"]
        });
        // Its "docs" tag is shared with the documentation writer skill, docs-as-code skill, ADR
        // skill and the documentation agent. A tag match on "docs" therefore crosses into the
        // agent category.
        items.Add(new MarketplaceItem
        {
            Id = "skill-runbook", Name = "Runbook Authoring Skill", Description = "Turns tribal knowledge into step-by-step runbooks with verification after each step.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "runbook", "operations", "docs"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-cost-optimisation", Name = "Cloud Cost Optimisation Skill", Description = "Finds idle resources, right-sizes instances, and recommends commitment coverage.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "cost", "cloud", "finops"]
        });
        // Carries "indexes" like the SQL optimisation skill earlier, and "schema" like the schema
        // compactor and schema agent later, so one skill overlaps three other entries through its
        // tags.
        items.Add(new MarketplaceItem
        {
            Id = "skill-data-modelling", Name = "Data Modelling Skill", Description = "Normalises schemas, chooses keys, and plans indexes against real query patterns.",
            Author = "Query Guild", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "schema", "database", "indexes"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-etl", Name = "ETL & Data Pipeline Skill", Description = "Builds idempotent pipelines with backfills, late-arriving data handling, and lineage.",
            Author = "Query Guild", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "etl", "pipeline", "data"]
        });
        // Shares "events" with the CQRS skill above. The data has no link between the two beyond
        // that word.
        items.Add(new MarketplaceItem
        {
            Id = "skill-streaming", Name = "Event Streaming Skill", Description = "Designs Kafka topics with partition keys, consumer groups, and exactly-once semantics.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "kafka", "streaming", "events"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-caching", Name = "Caching Strategy Skill", Description = "Picks cache layers, sets TTLs and invalidation, and avoids stampede and stale reads.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "cache", "redis", "performance"]
        });
        // Its tags "concurrency", "locks" and "threading" overlap the Go idioms skill only through
        // "concurrency".
        items.Add(new MarketplaceItem
        {
            Id = "skill-concurrency", Name = "Concurrency & Locking Skill", Description = "Finds race conditions, chooses lock granularity, and prefers optimistic where it fits.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "concurrency", "locks", "threading"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-memory-profiling", Name = "Memory Profiling Skill", Description = "Tracks allocations and leaks, distinguishes retained from transient, and fixes the top offenders.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "memory", "leaks", "profiling"]
        });
        // Its "api" and "versioning" tags are kept separate from the API design and GraphQL
        // skills. Only "api" is shared with them.
        items.Add(new MarketplaceItem
        {
            Id = "skill-api-versioning", Name = "API Versioning Skill", Description = "Plans additive changes, deprecation windows, and sunset headers without breaking clients.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "versioning", "api", "deprecation"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-feature-flags", Name = "Feature Flag Skill", Description = "Designs flag lifecycles, kill switches, and staged rollouts with clean removal plans.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "flags", "rollout", "release"]
        });
        // Ends with "build", a tag no other entry uses.
        items.Add(new MarketplaceItem
        {
            Id = "skill-monorepo", Name = "Monorepo Tooling Skill", Description = "Sets up workspaces, task graphs, and affected-only builds so CI stays fast as the repo grows.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "monorepo", "workspaces", "build"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-docs-as-code", Name = "Docs-as-Code Skill", Description = "Keeps documentation in the repo, versioned with the code, and checked in CI for broken links.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "docs", "ci", "markdown"]
        });
        // Shares "adr" with the documentation writer skill earlier and "architecture" with the
        // design skills. Several entries with different categories can match one search word.
        items.Add(new MarketplaceItem
        {
            Id = "skill-adr", Name = "Architecture Decision Records Skill", Description = "Writes ADRs that capture context, options considered, the decision, and its consequences.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "adr", "architecture", "docs"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "skill-code-review", Name = "Code Review Skill", Description = "Reviews diffs for correctness first, then clarity, then style - and says which is which.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "review", "quality", "process"]
        });
        // Shares "refactoring" with the refactoring skill near the top, which starts installed and
        // enabled. This one starts uninstalled and sets no prompt property.
        items.Add(new MarketplaceItem
        {
            Id = "skill-legacy-refactor", Name = "Legacy Code Rescue Skill", Description = "Adds characterisation tests before touching untested code, then refactors in small safe steps.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "legacy", "refactoring", "testing"]
        });
        // Last skill in the method. Its "cve" tag is shared with the CVE triage agent later.
        items.Add(new MarketplaceItem
        {
            Id = "skill-dependency-audit", Name = "Dependency Audit Skill", Description = "Checks for known CVEs, abandoned packages, and transitive bloat before adding a dependency.",
            Author = "Bastion Works", Category = MarketplaceCategory.AgentSkill, IsInstalled = false,
            Tags = ["skill", "cve", "dependencies", "security"]
        });

        // --- Agents: role-specialised autonomous workers ---
        items.Add(new MarketplaceItem
        {
            Id = "agent-migration", Name = "Legacy Migration Agent", Description = "Plans and executes framework or language migrations in reversible stages, verifying after each.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "migration", "upgrade"]
        });
        // Agents in this block start uninstalled and set no prompt property. Their Ids start with
        // "agent-", whereas earlier agents end with "-agent". No code here reads either pattern,
        // so Category alone classifies them.
        items.Add(new MarketplaceItem
        {
            Id = "agent-perf", Name = "Performance Optimisation Agent", Description = "Profiles first, finds the real hot path, optimises it, and proves the gain with a benchmark.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "performance", "profiling"]
        });
        // Tagged "security" like the security skills. Its "patching" tag is unique to it.
        items.Add(new MarketplaceItem
        {
            Id = "agent-security-fix", Name = "Security Remediation Agent", Description = "Takes a vulnerability report, patches it, adds a regression test, and explains the fix.",
            Author = "Bastion Works", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "security", "patching"]
        });
        // Overlaps the documentation synthesizer agent near the top, which starts installed. This
        // one does not, and the two share only "agent" and "docs" as tags.
        items.Add(new MarketplaceItem
        {
            Id = "agent-docs", Name = "Documentation Agent", Description = "Walks the codebase and writes reference docs, tutorials, and diagrams that match the code.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "docs", "reference"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "agent-api-docs", Name = "API Reference Agent", Description = "Generates OpenAPI specs and usage examples from route handlers and types.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "openapi", "docs"]
        });
        // Has the same tags as the test writer agent earlier, so only Id, Name and Description
        // distinguish the two.
        items.Add(new MarketplaceItem
        {
            Id = "agent-test-gap", Name = "Test Gap Agent", Description = "Finds untested branches and error paths, then writes the missing tests in priority order.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "testing", "coverage"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "agent-flaky", Name = "Flaky Test Hunter Agent", Description = "Reruns failures, isolates the source of nondeterminism, and proposes a deterministic fix.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "flaky", "testing"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "agent-deadcode", Name = "Dead Code Removal Agent", Description = "Finds unreachable code and unused exports, removes them, and confirms the build still passes.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "cleanup", "deadcode"]
        });
        // Mirrors the dependency updater agent earlier in Description and purpose. With different
        // Ids, both are returned as separate cards.
        items.Add(new MarketplaceItem
        {
            Id = "agent-dep-bump", Name = "Dependency Upgrade Agent", Description = "Upgrades one package at a time, runs the suite, and reverts anything that breaks.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "dependencies", "upgrade"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "agent-cve", Name = "CVE Triage Agent", Description = "Reads a vulnerability feed, checks whether the affected code path is reachable, and prioritises.",
            Author = "Bastion Works", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "cve", "security"]
        });
        // Shares "i18n" with the internationalisation skill earlier. Both of them use
        // "localisation" with an s, so a search spelled with a z matches neither.
        items.Add(new MarketplaceItem
        {
            Id = "agent-i18n", Name = "Localisation Agent", Description = "Extracts hardcoded strings, fills translation files, and checks for layout breakage in RTL.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "i18n", "localisation"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "agent-a11y", Name = "Accessibility Remediation Agent", Description = "Audits against WCAG, fixes contrast and focus order, and adds automation names.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "a11y", "wcag"]
        });
        // Overlaps the database migration agent earlier through the "database" tag. The last tag
        // here is "schema" and there it is "migrations".
        items.Add(new MarketplaceItem
        {
            Id = "agent-schema", Name = "Database Schema Agent", Description = "Designs tables and indexes from query patterns, then writes reversible migrations.",
            Author = "Query Guild", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "database", "schema"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "agent-query-opt", Name = "Query Optimisation Agent", Description = "Reads execution plans, rewrites slow queries, and adds covering indexes where they help.",
            Author = "Query Guild", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "sql", "performance"]
        });
        // Its tags "terraform" and "infrastructure" appear on no other entry.
        items.Add(new MarketplaceItem
        {
            Id = "agent-infra", Name = "Infrastructure Agent", Description = "Writes and reviews Terraform, checks plans for destructive changes, and documents resources.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "terraform", "infrastructure"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "agent-k8s", Name = "Kubernetes Agent", Description = "Reviews manifests for missing limits, probes, and security context, then applies fixes.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "kubernetes", "devops"]
        });
        // Overlaps the CI/CD pipeline skill only through the "ci" tag. Its "automation" tag is
        // unique to it.
        items.Add(new MarketplaceItem
        {
            Id = "agent-ci", Name = "CI Pipeline Agent", Description = "Builds and repairs CI workflows with caching, matrix builds, and required checks.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "ci", "automation"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "agent-release", Name = "Release Agent", Description = "Cuts a release: version bump, changelog, tag, artefacts, and release notes from the diff.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "release", "changelog"]
        });
        // Shares its two topic tags with the release agent just above, "changelog" and "release",
        // in reverse order. A match on either word returns both agents.
        items.Add(new MarketplaceItem
        {
            Id = "agent-changelog", Name = "Changelog Agent", Description = "Turns merged commits into a human changelog grouped by feature, fix, and breaking change.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "changelog", "release"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "agent-pr-review", Name = "Pull Request Review Agent", Description = "Reviews a PR end to end: correctness, tests, docs, and a summary a reviewer can trust.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "review", "pullrequest"]
        });
        // Its "triage" tag appears only here, even though the incident triage and CVE triage
        // agents have "triage" in their Ids and names. Those agents do not carry the word as a
        // tag.
        items.Add(new MarketplaceItem
        {
            Id = "agent-issue-triage", Name = "Issue Triage Agent", Description = "Reads incoming issues, reproduces where possible, labels them, and links related code.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "triage", "issues"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "agent-repro", Name = "Bug Reproduction Agent", Description = "Turns a bug report into a failing test, then keeps it failing until the fix lands.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "repro", "testing"]
        });
        // Same Name, Author and tags as the entry with Id "onboarding-agent" earlier. Only the Id
        // and the wording of Description differ.
        items.Add(new MarketplaceItem
        {
            Id = "agent-onboard", Name = "Codebase Onboarding Agent", Description = "Produces a guided tour of an unfamiliar repo: entry points, data flow, and where to start.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "onboarding", "exploration"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "agent-arch-review", Name = "Architecture Review Agent", Description = "Maps module dependencies, finds cycles and layering violations, and proposes a target shape.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "architecture", "review"]
        });
        // Shares "cost" and "cloud" with the cloud cost optimisation skill. It is the
        // agent-category counterpart of that skill.
        items.Add(new MarketplaceItem
        {
            Id = "agent-cost", Name = "Cloud Cost Agent", Description = "Audits a cloud account for idle and oversized resources and estimates the saving.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "cost", "cloud"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "agent-log-analysis", Name = "Log Analysis Agent", Description = "Clusters noisy logs into distinct failure signatures and points at the likely cause.",
            Author = "Lorlato Community", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "logs", "diagnostics"]
        });
        // Shares "postmortem" with the incident response skill and "incident" with the incident
        // triage agent.
        items.Add(new MarketplaceItem
        {
            Id = "agent-postmortem", Name = "Postmortem Agent", Description = "Builds a blameless timeline from commits, deploys, and alerts, with action items.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "postmortem", "incident"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "agent-compliance", Name = "Compliance Agent", Description = "Checks a codebase against licence, data-handling, and audit-logging requirements.",
            Author = "Bastion Works", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "compliance", "audit"]
        });
        // Its "supplychain" tag is unique. The "sbom" tag also appears on the licence compliance
        // skill.
        items.Add(new MarketplaceItem
        {
            Id = "agent-sbom", Name = "SBOM Agent", Description = "Generates a software bill of materials and flags components with known issues.",
            Author = "Bastion Works", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "sbom", "supplychain"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "agent-refactor", Name = "Refactoring Agent", Description = "Applies SOLID extractions and safe renames in small steps, compiling after each one.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "refactoring", "solid"]
        });
        // Last agent in the method. Its "docstrings" and "types" tags appear nowhere else, whereas
        // the TypeScript skill uses the tag "types" too. Exact-word matching on "types" therefore
        // reaches both.
        items.Add(new MarketplaceItem
        {
            Id = "agent-docstring", Name = "Docstring Agent", Description = "Adds accurate docstrings and type hints to public APIs without restating the signature.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.AutonomousAgent, IsInstalled = false,
            Tags = ["agent", "docstrings", "types"]
        });

        // --- Plugins: file, network, media, data, and ops tools ---
        items.Add(new MarketplaceItem
        {
            Id = "plugin-cron-builder", Name = "Cron Expression Builder Plugin", Description = "Builds and explains cron schedules with next-run previews and timezone conversion.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "cron", "scheduling"]
        });
        // Plugins in this block start uninstalled. The cron expression builder just above repeats
        // the earlier cron scheduler plugin's tags exactly, but has its own Id.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-json-path", Name = "JSONPath Explorer Plugin", Description = "Queries large JSON documents with JSONPath and shows the matched nodes in a tree.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "json", "query"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "plugin-yaml-tools", Name = "YAML Tools Plugin", Description = "Validates, formats, and converts YAML to JSON with anchor and alias resolution.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "yaml", "formatting"]
        });
        // Its "xpath" tag is unique. The neighbouring data-format plugins each carry their own
        // format word ("json", "yaml", "csv") as the second tag.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-xml-tools", Name = "XML Tools Plugin", Description = "Formats, validates against XSD, and runs XPath queries over XML documents.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "xml", "xpath"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "plugin-csv-tools", Name = "CSV Tools Plugin", Description = "Inspects delimiters and encodings, converts to JSON or SQL, and previews large files.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "csv", "data"]
        });
        // Shares "hash"-related subject matter with the cryptography toolkit plugin earlier. That
        // plugin tags "hashing" and this one "hash", so the two words do not match each other.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-hash", Name = "Hash & Checksum Plugin", Description = "Computes MD5, SHA-1, SHA-256, and BLAKE3 for text or files, with verification.",
            Author = "Bastion Works", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "hash", "checksum"]
        });
        // Shares "jwt" with the encoding codec plugin earlier and "security" with many skills and
        // agents.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-jwt", Name = "JWT Inspector Plugin", Description = "Decodes header and claims, checks expiry and signature, and flags weak algorithms.",
            Author = "Bastion Works", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "jwt", "security"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "plugin-timestamp", Name = "Timestamp Converter Plugin", Description = "Converts between epoch, ISO 8601, and local time across timezones.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "time", "timezone"]
        });
        // The merge and diff viewer plugins are distinct entries. This one starts uninstalled,
        // whereas the diff viewer starts installed.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-diff-merge", Name = "Three-Way Merge Plugin", Description = "Resolves merge conflicts with a three-pane view and per-hunk accept controls.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "merge", "conflict"]
        });
        // Shares "regex" with the regex tester plugin and the regex wizard skill. Those three
        // entries span two categories.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-regex-explain", Name = "Regex Explainer Plugin", Description = "Breaks a regular expression into plain English, part by part, with match examples.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "regex", "explain"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "plugin-text-stats", Name = "Text Statistics Plugin", Description = "Counts words, lines, characters, and reading time for any selection or file.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "text", "stats"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "plugin-case-convert", Name = "Case Converter Plugin", Description = "Converts between camel, snake, kebab, Pascal, and CONSTANT case in bulk.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "case", "naming"]
        });
        // Its Id says "sort-lines" but its Name is "Line Tools Plugin". Nothing links Id text to
        // Name, so either can be changed without affecting the other within this method.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-sort-lines", Name = "Line Tools Plugin", Description = "Sorts, deduplicates, reverses, and numbers lines with configurable options.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "lines", "sort"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "plugin-escape", Name = "Escape & Unescape Plugin", Description = "Escapes and unescapes JSON, SQL, HTML, shell, and regex metacharacters.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "escape", "encoding"]
        });
        // Its "fixtures" and "sample" tags appear on no other entry.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-lorem", Name = "Placeholder Text Plugin", Description = "Generates lorem ipsum, realistic names, addresses, and sample records for fixtures.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "fixtures", "sample"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "plugin-qr", Name = "QR Code Plugin", Description = "Generates and reads QR codes for URLs, text, and Wi-Fi credentials.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "qr", "image"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "plugin-svg-optimise", Name = "SVG Optimiser Plugin", Description = "Strips editor metadata, rounds coordinates, and reports before/after byte size.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "svg", "optimise"]
        });
        // The "icons" and "assets" tags here differ from the binary asset compactor's "binary" and
        // "assets". They share only "assets".
        items.Add(new MarketplaceItem
        {
            Id = "plugin-icon-gen", Name = "Icon Set Generator Plugin", Description = "Produces favicon and app-icon sets at every required size from one source image.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "icons", "assets"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "plugin-screenshot", Name = "Screenshot Annotator Plugin", Description = "Captures a region and adds arrows, boxes, and blur for bug reports and docs.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "screenshot", "annotate"]
        });
        // Overlaps the screen recording capability described in the default agent's directive only
        // by subject. The two entries are not linked in the data.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-screen-record", Name = "Screen Recorder Plugin", Description = "Records a window or region to GIF or MP4 for demos and reproduction steps.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "record", "demo"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "plugin-clipboard-history", Name = "Clipboard History Plugin", Description = "Keeps a searchable clipboard history with pinning and paste-as-plain-text.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "clipboard", "history"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "plugin-notes", Name = "Scratch Notes Plugin", Description = "A persistent scratchpad per workspace for snippets, commands, and reminders.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "notes", "scratchpad"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "plugin-todo-scan", Name = "TODO Scanner Plugin", Description = "Collects TODO, FIXME, and HACK comments across the repo with owner and age.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "todo", "scan"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "plugin-license-header", Name = "License Header Plugin", Description = "Adds or updates licence headers across a repo with per-language comment syntax.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "license", "headers"]
        });
        // Close in purpose to the .env manager plugin earlier. Ids and tags differ ("env" and
        // "diff" here, "dotenv" and "environment" there), so both are returned.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-env-diff", Name = "Environment Diff Plugin", Description = "Compares .env files across environments and flags missing or extra keys.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "env", "diff"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "plugin-port-forward", Name = "Port Forwarding Plugin", Description = "Tunnels remote ports to localhost and keeps a named list of forwards.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "ports", "tunnel"]
        });
        // Shares "database" with the migration and schema agents, the data modelling skill and the
        // schema compactor, so that word spans three categories.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-db-browser", Name = "Database Browser Plugin", Description = "Browses tables, runs ad-hoc queries, and exports results to CSV or JSON.",
            Author = "Query Guild", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "database", "browse"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "plugin-api-mock", Name = "API Mock Server Plugin", Description = "Serves mock responses from an OpenAPI spec so frontend work is not blocked.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "mock", "api"]
        });
        // Shares "load" with the load testing skill and "latency" with no other entry.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-load-sim", Name = "Load Simulation Plugin", Description = "Fires configurable concurrent requests at an endpoint and charts latency percentiles.",
            Author = "Lorlato Community", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "load", "latency"]
        });
        // Last plugin in the method. Its "graph" tag is shared with the import graph compactor
        // below, which crosses into the compactor category.
        items.Add(new MarketplaceItem
        {
            Id = "plugin-dependency-graph", Name = "Dependency Graph Plugin", Description = "Draws the module and package graph, highlighting cycles and the heaviest edges.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.UiPlugin, IsInstalled = false,
            Tags = ["plugin", "graph", "dependencies"]
        });

        // --- v6 Axioms: compactor strategies (coding, knowledge, and data) ---
        // Compactors shrink what gets sent to an AI.
        items.Add(new MarketplaceItem
        {
            Id = "compactor-tree-sitter", Name = "Tree-sitter AST Compactor", Description = "Parses with tree-sitter grammars and keeps only declarations, dropping every function body.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "ast", "tree-sitter"]
        });
        // From here to the end, the compactor entries set only the common fields. None starts
        // installed and none names a CompactorType, unlike the first four compactors at the top of
        // the method.
        items.Add(new MarketplaceItem
        {
            Id = "compactor-signatures", Name = "Signature-Only Compactor", Description = "Reduces a file to its public signatures and doc comments - the smallest useful context.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "signatures", "api"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-diff-only", Name = "Diff-Only Compactor", Description = "Sends only changed hunks plus a little surrounding context instead of whole files.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "diff", "minimal"]
        });
        // Shares "graph" with the dependency graph plugin. The call graph compactor just below
        // uses "callgraph" as one word, so a "graph" match does not reach it.
        items.Add(new MarketplaceItem
        {
            Id = "compactor-imports", Name = "Import Graph Compactor", Description = "Follows the import graph from an entry point and includes only reachable modules.",
            Author = "Lorlato Community", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "imports", "graph"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-callgraph", Name = "Call Graph Compactor", Description = "Includes only the functions reachable from the symbol under discussion.",
            Author = "Lorlato Community", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "callgraph", "reachability"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-semantic", Name = "Semantic Chunk Compactor", Description = "Splits by meaning rather than lines, so each chunk is a complete thought.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "semantic", "chunks"]
        });
        // This entry and the keyword, hybrid and rerank compactors after it form a related
        // retrieval set in their descriptions, but the data holds no order or dependency between
        // them. Each is a standalone entry with its own tags.
        items.Add(new MarketplaceItem
        {
            Id = "compactor-embedding", Name = "Embedding Rank Compactor", Description = "Ranks every chunk by vector similarity to the task and keeps the top matches.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "embeddings", "ranking"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-bm25", Name = "BM25 Keyword Compactor", Description = "Classic keyword ranking for when embeddings are unavailable or too slow.",
            Author = "Lorlato Community", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "bm25", "search"]
        });
        // Its tags are "hybrid" and "retrieval" only. The keyword and embedding entries it
        // describes combining carry "bm25" and "embeddings", so no tag links the three.
        items.Add(new MarketplaceItem
        {
            Id = "compactor-hybrid", Name = "Hybrid Retrieval Compactor", Description = "Combines keyword and vector ranking, then fuses the results for better recall.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "hybrid", "retrieval"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-rerank", Name = "Cross-Encoder Rerank Compactor", Description = "Reranks retrieved chunks with a cross-encoder for a sharper top-N.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "rerank", "quality"]
        });
        // Shares "summary" with the hierarchical summary compactor just below, the only two
        // entries with that tag.
        items.Add(new MarketplaceItem
        {
            Id = "compactor-summarise", Name = "Recursive Summariser Compactor", Description = "Summarises long files in passes, then summarises the summaries to fit any budget.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "summary", "recursive"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-hierarchical", Name = "Hierarchical Summary Compactor", Description = "Keeps a repo summary, a per-module summary, and full detail only where needed.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "hierarchy", "summary"]
        });
        // Shares "history" with the git history compactor and the clipboard history plugin, so one
        // word spans two categories.
        items.Add(new MarketplaceItem
        {
            Id = "compactor-rolling", Name = "Rolling Window Compactor", Description = "Keeps recent turns verbatim and compresses older ones into a running summary.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "window", "history"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-dedup", Name = "Near-Duplicate Compactor", Description = "Finds near-identical blocks across files and keeps only one copy.",
            Author = "Lorlato Community", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "dedup", "similarity"]
        });
        // Overlaps the comment stripper compactor just below in what it removes. Their tags share
        // only "compactor".
        items.Add(new MarketplaceItem
        {
            Id = "compactor-minify", Name = "Whitespace Minifier Compactor", Description = "Strips comments, blank lines, and indentation while preserving token boundaries.",
            Author = "Lorlato Community", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "minify", "whitespace"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-comments", Name = "Comment Stripper Compactor", Description = "Removes comments and licence banners, optionally keeping doc comments.",
            Author = "Lorlato Community", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "comments", "strip"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-tests", Name = "Test-Aware Compactor", Description = "Keeps tests for the code under discussion and drops unrelated test suites.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "tests", "relevance"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-config", Name = "Config Compactor", Description = "Includes only the config keys actually referenced by the code in scope.",
            Author = "Lorlato Community", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "config", "keys"]
        });
        // Shares "schema" and "database" with several skills and agents. This makes it one of the
        // few compactors reachable through general database tags.
        items.Add(new MarketplaceItem
        {
            Id = "compactor-schema", Name = "Schema Compactor", Description = "Reduces database schemas to the tables and columns the query touches.",
            Author = "Query Guild", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "schema", "database"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-openapi", Name = "OpenAPI Compactor", Description = "Trims an API spec to the endpoints in scope, keeping shared schemas intact.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "openapi", "api"]
        });
        // Overlaps the log analysis agent in subject and shares the "logs" tag with it.
        items.Add(new MarketplaceItem
        {
            Id = "compactor-logs", Name = "Log Compactor", Description = "Clusters log lines into signatures and keeps one example per cluster.",
            Author = "Lorlato Community", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "logs", "clustering"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-stacktrace", Name = "Stack Trace Compactor", Description = "Keeps frames in your code and collapses framework frames into a count.",
            Author = "Lorlato Community", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "stacktrace", "errors"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-deps", Name = "Dependency List Compactor", Description = "Sends direct dependencies with versions and omits the transitive tree.",
            Author = "Lorlato Community", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "dependencies", "versions"]
        });
        // Shares "git" with the git-linked compactor at the top of the method and with the blame
        // compactor below. Only that top entry has an AssociatedCompactorType.
        items.Add(new MarketplaceItem
        {
            Id = "compactor-git-history", Name = "Git History Compactor", Description = "Summarises commit history into themes instead of listing every message.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "git", "history"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-blame", Name = "Blame Compactor", Description = "Attributes recent changes to authors and dates without the full blame table.",
            Author = "Lorlato Community", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "blame", "git"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-docs", Name = "Docs Compactor", Description = "Extracts headings and first paragraphs from documentation, dropping the prose.",
            Author = "Lorlato Community", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "docs", "outline"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-notebook", Name = "Notebook Compactor", Description = "Keeps notebook code cells and outputs summaries, dropping execution counts and metadata.",
            Author = "Lorlato Community", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "notebook", "jupyter"]
        });
        items.Add(new MarketplaceItem
        {
            Id = "compactor-binary", Name = "Binary Asset Compactor", Description = "Replaces images and binaries with a one-line description and byte size.",
            Author = "Lorlato Community", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "binary", "assets"]
        });
        // Its description gives a fixed priority order, signatures first, then bodies, then tests,
        // but here that order is only text. The entry carries no CompactorType and no settings
        // that encode it.
        items.Add(new MarketplaceItem
        {
            Id = "compactor-token-budget", Name = "Token Budget Compactor", Description = "Fills a fixed token budget by priority: signatures first, then bodies, then tests.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "budget", "tokens"]
        });
        // Last entry added, so it is the final element of the returned list. Its "cost" tag is
        // shared with the cloud cost skill and agent.
        items.Add(new MarketplaceItem
        {
            Id = "compactor-cache", Name = "Prompt Cache Compactor", Description = "Orders context so the stable prefix stays identical, maximising provider cache hits.",
            Author = "Lorlato AI Team", Category = MarketplaceCategory.ContextCompactor, IsInstalled = false,
            Tags = ["compactor", "cache", "cost"]
        });

        // Hands back the list built above through the read-only interface. No copy is made, so the
        // returned object is the same List that the Add calls filled.
        return items;
    }
}
