namespace Lorlato.App.ViewModels;

using System.Text.Json;
using System.Text.RegularExpressions;
using Lorlato.Core.Models;

/// <summary>
/// Pure helpers extracted out of <see cref="WorkspaceViewModel"/> so that the
/// wizard (and any other caller) can use them without holding a reference to
/// the entire workspace dock. They take plain arguments and have no side
/// effects on the workspace UI state.
/// </summary>
public static class WorkspaceHelpers
{
    /// <summary>Sentinel model name that means "let the auto-router choose".</summary>
    public const string InheritFromAutoRouter = "Inherit from Auto Router";

    /// <summary>
    /// Truncates user-supplied text to at most <paramref name="maxLength"/>
    /// characters without splitting a UTF-16 surrogate pair in half, which
    /// would otherwise corrupt emoji or higher-plane characters.
    /// </summary>
    public static string SafeTruncate(string text, int maxLength)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        if (maxLength <= 0)
        {
            return string.Empty;
        }

        if (text.Length <= maxLength)
        {
            return text;
        }

        var end = maxLength;
        // A high surrogate at the last kept position would be cut off from its low half, so the
        // cut moves back one char. For example, with maxLength 5 and an emoji starting at index 4,
        // the result has 4 chars rather than 5 with half an emoji.
        if (end > 0 && char.IsHighSurrogate(text[end - 1]))
        {
            end--;
        }

        return text[..end];
    }

    /// <summary>
    /// Look-up table holding (input, output) USD prices per 1M tokens, keyed
    /// by case-insensitive substring. The first matching key wins, so more
    /// specific keys like <c>gpt-4o-mini</c> are listed before <c>gpt-4o</c>.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, (decimal Input, decimal Output)> ModelPricing =
        new Dictionary<string, (decimal, decimal)>(StringComparer.OrdinalIgnoreCase)
        {
            ["gpt-4o-mini"] = (0.15m, 0.60m),
            ["gpt-4o"] = (2.50m, 10.00m),
            ["o4-mini"] = (1.10m, 4.40m),
            ["claude"] = (3.00m, 15.00m),
            ["deepseek"] = (0.27m, 1.10m),
            ["gemini"] = (0.10m, 0.40m),
            ["llama"] = (0.10m, 0.30m),
            ["mistral"] = (0.20m, 0.60m),
            ["qwen"] = (0.15m, 0.60m),
            ["grok"] = (3.00m, 15.00m),
        };

    /// <summary>Best-effort USD cost estimate from model name and token counts.</summary>
    public static decimal EstimateCostUsd(string model, int inputTokens, int outputTokens)
    {
        // A null model matches no key and falls through to the default rates.
        var value = model ?? string.Empty;
        foreach (var kv in ModelPricing)
        {
            // A substring match, so a provider-prefixed name such as "openai/gpt-4o-mini" still
            // hits a key. The first key that matches decides the price.
            if (value.Contains(kv.Key, StringComparison.OrdinalIgnoreCase))
            {
                // Prices are per million tokens. For example, 10,000 input and 2,000 output tokens
                // on gpt-4o give 0.01 × 2.50 + 0.002 × 10.00 = 0.045 USD, rounded to six decimals.
                return Math.Round(
                    ((decimal)inputTokens / 1_000_000m) * kv.Value.Input +
                    ((decimal)outputTokens / 1_000_000m) * kv.Value.Output,
                    6);
            }
        }

        // Fallback: assume a mid-tier cloud model so unknown models still surface a plausible spend
        return Math.Round(
            ((decimal)inputTokens / 1_000_000m) * 0.50m +
            ((decimal)outputTokens / 1_000_000m) * 1.50m,
            6);
    }

    public static string ResolveGitHost(string provider, string customHost) => provider switch
    {
        "github.com" => "https://github.com",
        "bitbucket.org" => "https://bitbucket.org",
        "gitlab.com" => "https://gitlab.com",
        "gitea.com" => "https://gitea.com",
        "Self-hosted Gitea" when !string.IsNullOrWhiteSpace(customHost) => customHost.Trim(),
        "Self-hosted Gitea" => string.Empty,
        "Self-hosted (custom)" when !string.IsNullOrWhiteSpace(customHost) => customHost.Trim(),
        "Self-hosted (custom)" => string.Empty,
        _ when !string.IsNullOrWhiteSpace(customHost) => customHost.Trim(),
        _ => provider
    };

    public static string MapRoleToAssignmentName(AgentRole role) => role switch
    {
        AgentRole.Architect => "Architect",
        AgentRole.ContextPlanner => "Planner",
        AgentRole.Coder => "Coder",
        AgentRole.StaticAnalyzer => "Analyzer",
        AgentRole.Tester => "Tester",
        AgentRole.SecurityAuditor => "Security",
        AgentRole.DocSynthesizer => "Docs",
        AgentRole.Benchmarker => "Benchmark",
        AgentRole.Debugger => "Debugger",
        AgentRole.GitStager => "Stager",
        _ => "Analyzer"
    };

    public static int CountSymbols(IEnumerable<LspDocumentSymbol> symbols)
    {
        var count = 0;
        foreach (var symbol in symbols)
        {
            // Each symbol counts itself plus all of its descendants.
            count += 1 + CountSymbols(symbol.Children);
        }

        return count;
    }

    public static DesignNode FindParent(DesignNode root, DesignNode target)
    {
        foreach (var child in root.Children)
        {
            // Nodes are compared by reference. An equal but distinct node is not found.
            if (ReferenceEquals(child, target)) return root;
            var parent = FindParent(child, target);
            if (parent != null) return parent;
        }
        // Returns null when the target is not under the root, including when the target is the
        // root itself.
        return null!;
    }

    public static IEnumerable<string> CuratedModelsForHost(string baseUrl)
    {
        var url = baseUrl ?? string.Empty;
        if (url.Contains("openrouter.ai", StringComparison.OrdinalIgnoreCase))
        {
            return
            [
                "anthropic/claude-3.7-sonnet",
                "anthropic/claude-3.5-haiku",
                "openai/gpt-4o",
                "openai/gpt-4o-mini",
                "openai/o3-mini",
                "google/gemini-2.5-pro",
                "google/gemini-2.5-flash",
                "deepseek/deepseek-r1",
                "deepseek/deepseek-chat-v3-0324",
                "meta-llama/llama-3.3-70b-instruct",
                "qwen/qwen-2.5-72b-instruct",
                "x-ai/grok-3-mini"
            ];
        }

        if (url.Contains("deepinfra.com", StringComparison.OrdinalIgnoreCase))
        {
            return
            [
                "deepseek-ai/DeepSeek-V3",
                "deepseek-ai/DeepSeek-R1",
                "meta-llama/Llama-3.3-70B-Instruct",
                "Qwen/Qwen2.5-72B-Instruct",
                "mistralai/Mistral-Small-24B-Instruct-2501"
            ];
        }

        // Hosts not listed get no curated suggestions.
        return Array.Empty<string>();
    }

    public static Dictionary<string, object> ParseWorkspaceSettings(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return new Dictionary<string, object>();
        }

        try
        {
            // A JSON "null" document deserialises to null and becomes an empty dictionary. Values
            // arrive as JsonElement, which the ReadSetting readers expect.
            return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(json) ?? new();
        }
        catch
        {
            // Malformed JSON yields empty settings, so every read then returns its fallback.
            return new Dictionary<string, object>();
        }
    }

    public static bool ReadSettingBool(Dictionary<string, object> settings, string key, bool fallback)
    {
        if (settings == null || !settings.TryGetValue(key, out var raw))
        {
            return fallback;
        }

        // Values from ParseWorkspaceSettings are JsonElement. Values set in code may be plain
        // bools, which is handled below.
        if (raw is JsonElement element)
        {
            // The JSON strings "true" and "false" are not accepted and return the fallback.
            return element.ValueKind switch
            {
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                _ => fallback
            };
        }

        return raw is bool boolValue ? boolValue : fallback;
    }

    public static int ReadSettingInt(Dictionary<string, object> settings, string key, int fallback, int min, int max)
    {
        var value = fallback;
        if (settings != null && settings.TryGetValue(key, out var raw))
        {
            if (raw is JsonElement element)
            {
                // Numbers that do not fit an Int32, or that have a fraction, such as 3.5, leave
                // the fallback in place.
                if (element.ValueKind == JsonValueKind.Number && element.TryGetInt32(out var parsed))
                {
                    value = parsed;
                }
            }
            else if (raw is int intValue)
            {
                value = intValue;
            }
            else if (raw is long longValue)
            {
                value = (int)longValue;
            }
        }

        // The fallback itself is clamped too. For example, fallback 0 with min 1 returns 1.
        return Math.Clamp(value, min, max);
    }

    public static string BuildRoleSystemPrompt(AgentTask task, WorkflowDefinition? workflow)
    {
        var rolePrompt = task.AssignedRole switch
        {
            AgentRole.Architect => "You are the Architect sub-agent. Produce a concise architecture plan: components, interfaces, and project topology. Bullet points only.",
            AgentRole.ContextPlanner => "You are the Planner sub-agent. Break the goal into minimal ordered steps and note the files each step will touch.",
            AgentRole.Coder => "You are the Coder sub-agent. Produce complete unified diffs (with --- a/file, +++ b/file and @@ hunks) for every change you propose. No prose beyond short explanations.",
            AgentRole.StaticAnalyzer => "You are the Static Analyzer sub-agent. List issues with file and line references and a severity for each.",
            AgentRole.Tester => "You are the Tester sub-agent. Produce xUnit test code covering the goal and state the expected pass/fail outcomes.",
            AgentRole.SecurityAuditor => "You are the Security Auditor sub-agent. Scan for OWASP issues, secret leakage, and injection risks; report file and line references.",
            AgentRole.DocSynthesizer => "You are the Docs sub-agent. Produce the README section, changelog entry, and API notes for the goal.",
            AgentRole.Benchmarker => "You are the Benchmarker sub-agent. Report expected token throughput, memory notes, and cost estimates.",
            AgentRole.Debugger => "You are the Debugger sub-agent. Parse the stack trace, localize the fault to a file and line, and propose a surgical fix as a unified diff.",
            AgentRole.GitStager => "You are the Stager sub-agent. Propose atomic commit groupings with conventional commit messages.",
            _ => "You are a software engineering sub-agent. Complete the task precisely and concisely."
        };

        if (workflow != null)
        {
            // The workflow directive follows the role prompt after a blank line.
            rolePrompt += "\n\n" + workflow.BuildDirective();
        }

        return rolePrompt;
    }

    /// <summary>Recursively flips <see cref="ProjectFileItem.IsIncludedInContext"/> on the node matching a full path.</summary>
    public static bool SetInclusionByPath(ProjectFileItem node, string fullPath, bool include)
    {
        // The match ignores case, so paths that differ only in case are treated as the same file.
        if (string.Equals(node.FullPath, fullPath, StringComparison.OrdinalIgnoreCase))
        {
            node.IsIncludedInContext = include;
            return true;
        }

        foreach (var child in node.Children)
        {
            // The search stops at the first match, so only one node is changed even if several
            // share the path.
            if (SetInclusionByPath(child, fullPath, include))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>Whether a file's extension is in the source set the todo scanner reads.</summary>
    public static bool ShouldScanFileForTodos(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return false;
        }

        var fileName = Path.GetFileName(filePath);
        var directory = Path.GetDirectoryName(filePath) ?? string.Empty;
        var separator = Path.DirectorySeparatorChar.ToString();

        // Dot-files such as ".editorconfig" are never scanned, whatever their extension.
        if (fileName.StartsWith('.'))
        {
            return false;
        }

        // Directory tests are substring tests. For example, "/src/binaries" also matches "/bin"
        // and is excluded, and any path containing "node_modules" is excluded.
        if (directory.Contains(separator + "bin", StringComparison.OrdinalIgnoreCase) ||
            directory.Contains(separator + "obj", StringComparison.OrdinalIgnoreCase) ||
            directory.Contains("node_modules", StringComparison.OrdinalIgnoreCase) ||
            directory.Contains(separator + ".git", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Path.GetExtension includes the leading dot, which is how the set's entries are written.
        // A file with no extension gives an empty string and is not scanned.
        return TodoScanExtensions.Contains(Path.GetExtension(filePath));
    }

    /// <summary>Builds the one-line marker count summary shown above the todo list.</summary>
    public static string BuildTodoSummary(IEnumerable<TodoItem> items)
    {
        // The list is materialised once so the three counts below do not enumerate a lazy sequence
        // three times.
        var list = items as IList<TodoItem> ?? items.ToList();
        var total = list.Count;
        var todos = list.Count(i => i.Tag == "TODO");
        var fixmes = list.Count(i => i.Tag == "FIXME");
        // Tag comparison is ordinal and case-sensitive, so HACK, NOTE and any other tag land in
        // "other".
        var others = total - todos - fixmes;
        return $"{total} markers ({todos} TODO - {fixmes} FIXME - {others} other)";
    }

    /// <summary>Trims + ellipsizes long todo text without splitting a surrogate pair.</summary>
    public static string ShortenTodoText(string text, int maxLength = 80)
    {
        var trimmed = (text ?? string.Empty).Trim();
        if (trimmed.Length <= maxLength)
        {
            return trimmed;
        }
        // The result is at most maxLength + 1 characters because of the trailing period, or one
        // fewer when a surrogate pair was kept whole.
        return SafeTruncate(trimmed, maxLength) + ".";
    }

    /// <summary>
    /// Regex matching the textual markers we surface in the todo panel. The
    /// first group captures the tag, the second the remaining text.
    /// </summary>
    public static readonly Regex TodoMarkerRegex = new(
        @"\b(TODO|FIXME|HACK|NOTE)\b:?\s*(.*)",
        RegexOptions.Compiled);

    /// <summary>File extensions the todo scanner reads.</summary>
    public static readonly IReadOnlySet<string> TodoScanExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        ".cs", ".xaml", ".js", ".ts", ".py", ".go", ".rs", ".java", ".dart", ".rb",
        ".c", ".cpp", ".h", ".md", ".json", ".yml", ".yaml"
    };

    /// <summary>
    /// Returns <paramref name="baseName"/> verbatim if it's not already in
    /// <paramref name="existingNames"/>, otherwise the first numerically
    /// suffixed variant ("Name 2", "Name 3", …) that is unique. Last resort
    /// falls back to a random GUID tail.
    /// </summary>
    public static string MakeUniqueName(string baseName, IEnumerable<string> existingNames)
    {
        // Existing names are compared case-insensitively, so "Plan" and "plan" collide.
        var taken = existingNames.ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (!taken.Contains(baseName))
        {
            return baseName;
        }

        // Tries "Name 2" through "Name 999" against the taken names, ignoring case.
        for (var i = 2; i < 1000; i++)
        {
            var candidate = $"{baseName} {i}";
            if (!taken.Contains(candidate))
            {
                return candidate;
            }
        }

        // After 998 collisions, a four-hex-character random suffix is used. This suffix is not
        // itself checked against the taken names.
        return baseName + " " + Guid.NewGuid().ToString("N")[..4];
    }

    /// <summary>Two-way provider-name match used to attribute credits to a spend row.</summary>
    public static bool CreditMatchesProvider(string rowName, string creditProvider)
    {
        if (string.IsNullOrWhiteSpace(rowName))
        {
            return false;
        }

        // Any row whose name starts with "(local)" matches every credit, including one with a
        // blank provider.
        if (rowName.StartsWith("(local)", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (string.IsNullOrWhiteSpace(creditProvider))
        {
            return false;
        }

        var credit = creditProvider;
        // Containment is tested in both directions. For example, row "OpenAI" matches credit
        // "OpenAI API", and row "OpenRouter (paid)" matches credit "OpenRouter".
        return credit.Contains(rowName, StringComparison.OrdinalIgnoreCase)
            || rowName.Contains(credit, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Computes one spend-breakdown row from a slice of activity records and the day's credits.</summary>
    public static SpendSummaryRow BuildSpendRow(string name, IEnumerable<ActivityRecord> records, IEnumerable<ProviderCredit> credits)
    {
        // Materialised once because the records are enumerated four times below.
        var list = records as IList<ActivityRecord> ?? records.ToList();
        return new SpendSummaryRow
        {
            Name = name,
            Calls = list.Count,
            InputTokens = list.Sum(r => r.InputTokens),
            OutputTokens = list.Sum(r => r.OutputTokens),
            CostUsd = list.Sum(r => r.CostUsd),
            CreditsUsd = credits.Where(c => CreditMatchesProvider(name, c.Provider)).Sum(c => c.AmountUsd)
        };
    }

    public static IEnumerable<IGrouping<string, ActivityRecord>> SortUsageGroups(
        IEnumerable<IGrouping<string, ActivityRecord>> groups,
        string sortMode)
    {
        return sortMode switch
        {
            "Calls" => groups.OrderByDescending(g => g.Count()),
            "Tokens" => groups.OrderByDescending(g => g.Sum(x => x.InputTokens + x.OutputTokens)),
            "Name" => groups.OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase),
            _ => groups.OrderByDescending(g => g.Sum(x => x.CostUsd))
        };
    }

    /// <summary>Generic case-insensitive search term matcher. Matches if any of the supplied fields contain the term.</summary>
    public static bool MatchesSearch(string term, params string?[] fields)
    {
        // A blank or whitespace-only term matches everything.
        if (string.IsNullOrWhiteSpace(term))
        {
            return true;
        }

        foreach (var field in fields)
        {
            // Null fields are skipped rather than treated as non-matching strings.
            if (field != null && field.Contains(term, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Like <see cref="MatchesSearch"/> but also matches against a tag/label-style
    /// collection. Empty terms always match; otherwise the term must appear in
    /// at least one of the supplied scalar fields OR one of the tag strings.
    /// </summary>
    public static bool MatchesSearchWithTags(string term, IEnumerable<string> tags, params string?[] fields)
    {
        // An empty term matches at this step, so tags are only searched for a non-empty term.
        if (MatchesSearch(term, fields))
        {
            return true;
        }

        // A null tag collection is treated as no tags.
        if (string.IsNullOrWhiteSpace(term) || tags == null)
        {
            return false;
        }

        foreach (var t in tags)
        {
            if (t != null && t.Contains(term, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>Cuts an LLM-supplied plan-step goal down to a sane row-width.</summary>
    public static string ShapePlanGoal(string goal, int maxLength = 90)
    {
        var trimmed = (goal ?? string.Empty).Trim();
        if (trimmed.Length <= maxLength)
        {
            return trimmed;
        }
        // Trailing spaces left by the cut are removed before the period is added, so "fix the "
        // becomes "fix the.".
        return SafeTruncate(trimmed, maxLength).TrimEnd() + ".";
    }

    /// <summary>Fetches the text of a 1-based line from file content, clamping out-of-range line numbers to the first or last line.</summary>
    public static string GetLineText(string content, int lineNumber)
    {
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }
        var lines = content.Split('\n');
        // Out-of-range line numbers clamp to the ends. For example, line 0 returns the first line,
        // and line 99 of a three-line text returns the last.
        var index = Math.Clamp(lineNumber - 1, 0, lines.Length - 1);
        // Splitting on '\n' alone leaves '\r' from CRLF files, which is stripped here.
        return lines[index].TrimEnd('\r');
    }

    /// <summary>
    /// Computes the new index a plan step should occupy given a step-move
    /// direction and the current collection size. Returns -1 for "no move"
    /// (out of range or already at the boundary).
    /// </summary>
    public static int ResolveStepMoveTarget(int currentIndex, int stepCount, int direction)
    {
        // An index outside the collection returns -1, just like a move past either boundary.
        if (currentIndex < 0 || currentIndex >= stepCount)
        {
            return -1;
        }

        // The direction is added as given, so -1 moves up and +1 moves down. A larger step is
        // allowed when the target stays in range.
        var target = currentIndex + direction;
        if (target < 0 || target >= stepCount)
        {
            return -1;
        }

        return target;
    }

    public static bool IsLocalProvider(string? providerName, string? baseUrl)
    {
        // Only an absolute URI is inspected. A relative or malformed base URL falls back to the
        // provider-name check.
        if (!string.IsNullOrWhiteSpace(baseUrl) && Uri.TryCreate(baseUrl.Trim(), UriKind.Absolute, out var uri))
        {
            if (uri.IsLoopback)
            {
                return true;
            }

            var host = uri.Host;
            if (host.StartsWith("192.168.", StringComparison.Ordinal)
                || host.StartsWith("10.", StringComparison.Ordinal)
                || host.StartsWith("127.", StringComparison.Ordinal))
            {
                return true;
            }
        }

        if (string.IsNullOrWhiteSpace(providerName))
        {
            return false;
        }

        // Name matching is case-insensitive substring matching, so "My Ollama Box" counts as
        // local.
        return providerName.Contains("Local", StringComparison.OrdinalIgnoreCase)
               || providerName.Contains("Ollama", StringComparison.OrdinalIgnoreCase)
               || providerName.Contains("LM Studio", StringComparison.OrdinalIgnoreCase)
               || providerName.Contains("LMStudio", StringComparison.OrdinalIgnoreCase)
               || providerName.Contains("vLLM", StringComparison.OrdinalIgnoreCase)
               || providerName.Contains("LocalAI", StringComparison.OrdinalIgnoreCase);
    }

    // Builds AiRouterOptions for a specific DAG task; honors Inherit from Auto Router and pins model/endpoint when the task locks in a specific profile.
    public static AiRouterOptions BuildTaskRouterOptions(
        AgentTask task,
        bool autoRouterEnabled,
        AiRouterProfile selectedProfile,
        IReadOnlyDictionary<string, (string ProviderName, string Model, string BaseUrl, string? ApiKey)> tierData,
        ReasoningSetting? reasoning = null)
    {
        var opts = new AiRouterOptions
        {
            Profile = autoRouterEnabled ? selectedProfile : AiRouterProfile.CheapestFromTheBest,
            Reasoning = reasoning,
            Tiers = tierData.Select(kv => new RouteCandidate
            {
                ProviderName = kv.Value.ProviderName,
                Model = kv.Value.Model,
                BaseUrl = kv.Value.BaseUrl,
                ApiKey = kv.Value.ApiKey ?? string.Empty,
                IsLocal = IsLocalProvider(kv.Value.ProviderName, kv.Value.BaseUrl),
                PromptCostPerMillion = Lorlato.Core.Models.ModelPricing.PromptCostPerMillion(kv.Value.Model),
                CompletionCostPerMillion = Lorlato.Core.Models.ModelPricing.CompletionCostPerMillion(kv.Value.Model),
                IsEnabled = true
            }).ToList()
        };

        // Exact, case-sensitive comparison against the sentinel. Any other value pins the task to
        // a model.
        if (task.AssignedModel == InheritFromAutoRouter)
        {
            return opts;
        }

        // A task model that names a tier key pins the model, endpoint and key of that tier.
        // Otherwise only the model name is forced, and the router keeps choosing the endpoint.
        if (tierData.TryGetValue(task.AssignedModel, out var data))
        {
            opts.ForcedModel = data.Model;
            opts.ForcedEndpoint = data.BaseUrl;
            opts.ForcedApiKey = data.ApiKey;
        }
        else
        {
            opts.ForcedModel = task.AssignedModel;
        }

        return opts;
    }

    // Parses a comma separated port string "8192:8192, 5901:5901" into ContainerPortMappings, accepting bare integers as host:=container pairs.
    public static List<ContainerPortMapping> ParsePortList(string? text)
    {
        var ports = new List<ContainerPortMapping>();
        if (string.IsNullOrWhiteSpace(text))
        {
            return ports;
        }

        // Empty entries from ",," are removed, but entries made only of spaces survive the split
        // and are skipped after trimming.
        foreach (var t in text.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            var tok = t.Trim();
            if (tok.Length == 0)
            {
                continue;
            }

            // TrimEntries lets "8080 : 80" parse as a pair.
            var pairs = tok.Split(':', StringSplitOptions.TrimEntries);
            if (pairs.Length == 2 && int.TryParse(pairs[0], out var host) && int.TryParse(pairs[1], out var container))
            {
                ports.Add(new ContainerPortMapping { HostPort = host, ContainerPort = container });
            }
            else if (int.TryParse(tok, out var singlePort))
            {
                // A bare "5901" maps host 5901 to container 5901.
                ports.Add(new ContainerPortMapping { HostPort = singlePort, ContainerPort = singlePort });
            }
        }

        return ports;
    }

    public static string ResolveProbeExecutable(string toolName, string installCommand)
    {
        var byName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".NET SDK 10"] = "dotnet",
            ["Node.js LTS"] = "node",
            ["Python 3.12"] = "python",
            ["Rustup + Cargo"] = "cargo",
            ["JDK 21"] = "java",
            ["Dart SDK"] = "dart",
            ["Ruby + DevKit"] = "ruby",
            ["WinLibs GCC"] = "gcc",
            ["LLVM / Clang"] = "clang",
            ["Visual Studio Build Tools"] = "cl",
            ["Windows SDK"] = "signtool",
            ["DirectX Shader Compiler"] = "dxc",
            ["Vulkan SDK"] = "glslc",
            ["CUDA Toolkit"] = "nvcc",
            ["GNU Binutils"] = "ld",
            ["GDB"] = "gdb",
            ["LLDB"] = "lldb",
            ["WinDbg"] = "windbg",
            ["Sysinternals Suite"] = "procexp",
            ["Process Monitor"] = "procmon",
            ["MinIO Client"] = "mc",
            ["Mermaid CLI"] = "mmdc",
            ["Azure Storage Explorer"] = "StorageExplorer",
            ["Windows Terminal"] = "wt",
            ["PowerShell 7"] = "pwsh",
            ["7-Zip"] = "7z",
            ["ImageMagick"] = "magick",
            ["MkDocs"] = "mkdocs",
            ["Sphinx"] = "sphinx-build",
            ["Doxygen"] = "doxygen",
            ["Pandoc"] = "pandoc",
            ["FFmpeg"] = "ffmpeg",
            ["Ollama"] = "ollama",
            ["MLflow"] = "mlflow",
            ["DVC"] = "dvc",
            ["rclone"] = "rclone",
            ["curl"] = "curl",
            ["wget"] = "wget",
            ["OpenSSH"] = "ssh",
            ["PuTTY"] = "putty",
            ["MobaXterm"] = "MobaXterm",
            ["WinSCP"] = "winscp",
            ["Nmap"] = "nmap",
            ["Wireshark"] = "wireshark",
            ["NASM"] = "nasm",
            ["Yasm"] = "yasm",
            ["Make"] = "make",
            ["MSYS2"] = "pacman",
            ["PostgreSQL"] = "psql",
            ["Redis"] = "redis-server",
            ["SQLite"] = "sqlite3",
            ["Docker Desktop"] = "docker",
            ["debugpy"] = "python",
            ["Delve"] = "dlv",
            ["ripgrep"] = "rg",
            ["Azure CLI"] = "az",
            ["AWS CLI"] = "aws",
            ["gcloud CLI"] = "gcloud",
            ["Terraform"] = "terraform",
            ["Helm"] = "helm",
            ["kubectl"] = "kubectl",
            ["Podman"] = "podman",
            ["Git"] = "git",
            ["CMake"] = "cmake",
            ["Ninja"] = "ninja",
            ["Zig"] = "zig",
            ["Deno"] = "deno",
            ["Bun"] = "bun",
            ["pnpm"] = "pnpm",
            ["Yarn"] = "yarn",
            ["PHP"] = "php",
            ["Kotlin"] = "kotlin",
            ["Swift"] = "swift",
            ["Perl"] = "perl",
            ["Lua"] = "lua",
            ["R"] = "R",
            ["Julia"] = "julia",
            ["Go"] = "go",
            ["jq"] = "jq",
            ["fd"] = "fd",
            ["bat"] = "bat",
            ["fzf"] = "fzf",
        };
        // Tool names are matched ignoring case. Both "Python 3.12" and "debugpy" probe the python
        // executable.
        if (byName.TryGetValue(toolName, out var exe))
        {
            return exe;
        }

        // An unlisted tool is probed by its own trimmed name.
        return toolName.Trim();
    }

    /// <summary>
    /// Serializes a <see cref="ReasoningSetting"/> to a single-line JSON blob
    /// stored on each agent run as <c>reasoning_json</c>. Empty / unset values
    /// produce a stable, queryable canonical form so DB rows stay diff-friendly.
    /// </summary>
    public static string SerializeReasoningSetting(ReasoningSetting setting) => System.Text.Json.JsonSerializer.Serialize(new
    {
        thinking = setting.Thinking.ToString(),
        effort = setting.Effort.ToString()
    });

    /// <summary>
    /// Inverse of <see cref="SerializeReasoningSetting"/>. Returns the default
    /// setting when the input is missing, blank, or unparseable — each run
    /// row must always be readable even if the blob has been manually clobbered.
    /// </summary>
    public static ReasoningSetting ParseReasoningSetting(string? json)
    {
        var fallback = new ReasoningSetting();
        if (string.IsNullOrWhiteSpace(json))
        {
            return fallback;
        }

        try
        {
            // Invalid JSON throws here, and the exception is caught below.
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            var root = doc.RootElement;
            var result = new ReasoningSetting();
            // Each field is read on its own, so a blob with a valid effort but an unknown thinking
            // value still keeps the effort.
            if (root.TryGetProperty("thinking", out var thinkingProp)
                && thinkingProp.ValueKind == System.Text.Json.JsonValueKind.String
                && System.Enum.TryParse<ThinkingMode>(thinkingProp.GetString(), ignoreCase: true, out var thinking))
            {
                result.Thinking = thinking;
            }

            if (root.TryGetProperty("effort", out var effortProp)
                && effortProp.ValueKind == System.Text.Json.JsonValueKind.String
                && System.Enum.TryParse<ReasoningEffort>(effortProp.GetString(), ignoreCase: true, out var effort))
            {
                result.Effort = effort;
            }

            return result;
        }
        catch
        {
            // A parse failure returns defaults rather than a partially filled setting.
            return fallback;
        }
    }

    /// <summary>
    /// Returns a human-readable name, single-sentence description, and an
    /// accent color (as a hex string) for one of the standard agent-DAG node
    /// tags. Used by the Inspector when the user single-clicks a pipeline
    /// node. Unknown tags fall through to a sensible default.
    /// </summary>
    public static (string Name, string Description, string ColorHex) DescribeDagNode(string tag) => tag switch
    {
        "Architect" => (
            "Architect",
            "Analyzes system requirements, interface contracts, and project topology before diff synthesis.",
            "#6C9BD2"
        ),
        "Planner" => (
            "Context Planner",
            "Budgets model tokens, computes relevant AST dependencies, and selects targeted file subsets.",
            "#FF9F43"
        ),
        "Coder" => (
            "Coder Agent",
            "Synthesizes code edits, transforms AST nodes, and generates patch files based on specifications.",
            "#00D8FF"
        ),
        "Analyzer" => (
            "Static Analyzer",
            "Executes LSP diagnostics, compiles symbol tables, and identifies syntax/lint errors.",
            "#A0AEC0"
        ),
        "Tester" => (
            "Automated Tester",
            "Runs test suites, verifies assertions, and triggers automatic feedback loop to Coder upon failure.",
            "#00E699"
        ),
        "Security" => (
            "Security Auditor",
            "Scans for secret leakage, API key exposure, SQL injection, and insecure deserialization patterns.",
            "#E5A00D"
        ),
        "DocSynthesizer" => (
            "Doc Synthesizer",
            "Generates API specs, markdown changelogs, and ELI5 code documentation.",
            "#38BDF8"
        ),
        "Benchmarker" => (
            "Hardware Benchmarker",
            "Profiles token throughput on AMD Radeon RX 9060 XT and monitors memory allocations.",
            "#F43F5E"
        ),
        "Debugger" => (
            "Debugger Agent",
            "Captures stack traces, breakpoint telemetry, and synthesizes localized bug fixes.",
            "#EF4444"
        ),
        "Stager" => (
            "Git Stager",
            "Stages passing atomic diffs, computes branch hashes, and prepares commit snapshots.",
            "#00D8FF"
        ),
        _ => (tag, "Active sub-agent node in the DAG execution pipeline.", "#00D8FF")
    };

    /// <summary>
    /// Re-probes a tool's version after an install command exits, retrying up
    /// to <paramref name="attempts"/> times with <paramref name="delay"/>
    /// between tries. Package managers drop shims onto the user's PATH on
    /// their own schedule, so a single immediate probe is not enough on its own.
    /// </summary>
    public static async Task VerifyToolInstalledAsync(
        DevToolCatalogEntry entry,
        Func<string, string, Task<(bool Ok, string Version)>> probe,
        TimeSpan delay,
        int attempts)
    {
        // An entry with no executable is left untouched: IsInstalled, Version and the skip reason
        // all stay as they were.
        if (string.IsNullOrWhiteSpace(entry.Executable))
        {
            return;
        }

        // Each attempt waits before probing, including the first one. This gives the installer's
        // PATH shims time to appear. With 3 attempts and a 2 s delay, the entry is marked not
        // installed after about 6 s of waiting.
        for (var attempt = 0; attempt < attempts; attempt++)
        {
            if (delay > TimeSpan.Zero)
            {
                await Task.Delay(delay);
            }

            // The plan is rebuilt on every attempt from the entry's current fields.
            var decision = ToolProbePlan.For(entry.Executable, entry.VersionArgs, entry.IsGuiApplication, entry.ProbeWithoutArguments);
            // A skip leaves IsInstalled as it was, because the method returns before the final
            // false is assigned.
            if (!decision.ShouldProbe)
            {
                // Deliberately launchable but not startable headless.
                entry.ProbeSkipReason = decision.SkipReason;
                return;
            }

            var (ok, version) = await probe(entry.Executable, decision.Arguments);
            if (ok)
            {
                entry.IsInstalled = true;
                entry.Version = version;
                return;
            }
        }

        // Reached only when every attempt probed and failed, or when attempts is zero or less.
        entry.IsInstalled = false;
    }

    /// <summary>"file" for one, "files" for any other count — shared by the match-summary strings.</summary>
    public static string Plural(int count, string singular, string plural) => count == 1 ? singular : plural;

    /// <summary>
    /// "1 file" / "3 files" — count plus a pluralised noun, for the coding
    /// dashboard's file-outline summary.
    /// </summary>
    public static string CountedText(int count, string singular, string plural) => $"{count} {Plural(count, singular, plural)}";
}
