/*
 * Parses an extension manifest into an ExternalCompatibilityReport, reading it leniently and never
 * failing on a missing or wrongly typed field except at the root. Analyze first takes the identity
 * fields, then walks the contributes object. Each mcpServers entry, each language with an id, and
 * each snippet entry become report items. Every language shares the command taken from the first
 * server-path setting default in configuration. Themes and icon themes are only counted, and keys
 * outside Understood are listed as unsupported. The Text and Entries helpers turn absent or odd
 * nodes into empty strings and lists, so a loop over such a node does nothing.
 */
using System.Text.Json.Nodes;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Marketplace;

/// <summary>
/// Reads a VS Code extension's <c>package.json</c> and sorts its contributions into what Lorlato
/// can use (MCP servers, language servers, snippets, themes) and what it cannot.
/// </summary>
public sealed class ExternalExtensionAnalyzer : IExternalExtensionAnalyzer
{
    /// <summary>Contribution points that are read into the report rather than listed as unsupported.</summary>
    private static readonly HashSet<string> Understood = ["languages", "snippets", "themes", "iconThemes", "mcpServers", "configuration", "grammars"];

    /// <exception cref="System.Text.Json.JsonException">The text is not a JSON object.</exception>
    public ExternalCompatibilityReport Analyze(string packageJsonText)
    {
        // Comments are skipped and trailing commas accepted; a root that is not a JSON object
        // makes AsObject throw.
        var manifest = JsonNode.Parse(packageJsonText, documentOptions: new() { CommentHandling = System.Text.Json.JsonCommentHandling.Skip, AllowTrailingCommas = true })!.AsObject();
        var name = Text(manifest["name"]);
        var publisher = Text(manifest["publisher"]);
        // With publisher "pub" and name "ext" the id is "pub.ext"; with no publisher it is just
        // "ext". The display name falls back to the name when displayName is empty.
        var report = new ExternalCompatibilityReport
        {
            ExtensionId = publisher.Length > 0 ? $"{publisher}.{name}" : name,
            Name = Text(manifest["displayName"]) is { Length: > 0 } display ? display : name,
            Version = Text(manifest["version"]),
        };
        // A missing or non-object contributes reads as an empty object, so every later lookup
        // gives null and each section adds nothing.
        var contributes = manifest["contributes"] as JsonObject ?? new JsonObject();

        // Each property is one server, keyed by its name; a value that is not an object still
        // gives an item, with an empty command.
        if (contributes["mcpServers"] is JsonObject servers)
            foreach (var (serverName, value) in servers)
                report.Items.Add(McpServer(serverName, value as JsonObject ?? new JsonObject()));

        // Looked up once, so every language of this extension gets the same server command.
        var serverPath = ServerPathSetting(contributes["configuration"]);
        foreach (var language in Entries(contributes["languages"]))
        {
            var id = Text(language["id"]);
            // Languages without a string id are skipped entirely: no item and no requirement.
            if (id.Length == 0) continue;
            // For display name "Kotlin" and id "kotlin" the server is named "Kotlin (kotlin)".
            // Language is the first alias, else the id. Non-string or empty extensions are
            // dropped.
            var definition = new LspServerDefinition
            {
                Name = $"{report.Name} ({id})",
                Language = language["aliases"] is JsonArray { Count: > 0 } aliases ? Text(aliases[0]) : id,
                Extensions = (language["extensions"] as JsonArray ?? []).Select(Text).Where(e => e.Length > 0).ToList(),
                LanguageId = id,
                Command = serverPath ?? string.Empty,
                InstallHint = $"Install a language server for {id} and put it on PATH.",
            };
            report.Items.Add(new ExternalExtensionItem { Kind = ExternalItemKind.LanguageServer, DisplayName = $"Language: {id}", LanguageServer = definition });
            // The language item is listed even without a command; only the native requirement
            // marks that none was found.
            if (serverPath is null)
                report.NativeRequirements.Add(new ExternalNativeRequirement { Description = $"A language server for {id}; the extension starts its own from JavaScript." });
        }

        // Leading dots and slashes are trimmed, so "./snippets/k.json" becomes "snippets/k.json",
        // ready to join with the extension folder.
        foreach (var snippet in Entries(contributes["snippets"]))
            report.Items.Add(new ExternalExtensionItem
            {
                Kind = ExternalItemKind.SnippetPack,
                DisplayName = $"Snippets: {Text(snippet["language"])}",
                SnippetFile = Text(snippet["path"]).TrimStart('.', '/'),
                SnippetLanguage = Text(snippet["language"]),
            });

        report.ThemeCount = Entries(contributes["themes"]).Count + Entries(contributes["iconThemes"]).Count;
        // Every contribution key outside Understood is listed once, for example "commands" or
        // "keybindings".
        report.UnsupportedFeatures.AddRange(contributes.Select(p => p.Key).Where(k => !Understood.Contains(k)));
        // The note is added only when nothing usable was found and the manifest names a main
        // script.
        if (report.Items.Count == 0 && report.ThemeCount == 0 && manifest["main"] is not null)
            report.TroubleshootingNotes = $"Its features run as JavaScript ({Text(manifest["main"])}) inside a VS Code extension host, which Lorlato does not provide.";
        return report;
    }

    /// <summary>An <c>mcpServers</c> entry in the shape MCP client configurations use.</summary>
    private static ExternalExtensionItem McpServer(string name, JsonObject server) => new()
    {
        Kind = ExternalItemKind.McpServer,
        DisplayName = $"MCP server: {name}",
        McpServer = new McpServerDefinition
        {
            Name = name,
            Command = Text(server["command"]),
            Arguments = (server["args"] as JsonArray ?? []).Select(Text).ToList(),
            Environment = (server["env"] as JsonObject ?? []).ToDictionary(p => p.Key, p => Text(p.Value)),
            Url = server["url"] is null ? null : Text(server["url"]),
        },
    };

    /// <summary>The default of a setting such as <c>kotlin.languageServer.path</c>, when the extension names its server binary.</summary>
    private static string? ServerPathSetting(JsonNode? configuration)
    {
        // configuration may be a single object or an array of objects; any other shape yields no
        // sections.
        var sections = configuration is JsonArray array ? array.OfType<JsonObject>() : configuration is JsonObject one ? [one] : [];
        // The first non-empty string default wins, in section order. A key matches
        // case-insensitively: "kotlin.languageServer.path" ends in "server.path".
        return sections
            .SelectMany(s => s["properties"] as JsonObject ?? [])
            .Where(p => p.Key.EndsWith("server.path", StringComparison.OrdinalIgnoreCase) || p.Key.EndsWith("serverPath", StringComparison.OrdinalIgnoreCase))
            .Select(p => Text((p.Value as JsonObject)?["default"]))
            .FirstOrDefault(v => v.Length > 0);
    }

    /// <summary>
    /// A non-array node gives an empty list, and non-object elements are dropped.
    /// </summary>
    private static List<JsonObject> Entries(JsonNode? node) => (node as JsonArray ?? []).OfType<JsonObject>().ToList();

    /// <summary>
    /// Only JSON string values give text; numbers, booleans, objects, arrays and null give an empty
    /// string.
    /// </summary>
    private static string Text(JsonNode? node) => node is JsonValue value && value.TryGetValue<string>(out var text) ? text : string.Empty;
}
