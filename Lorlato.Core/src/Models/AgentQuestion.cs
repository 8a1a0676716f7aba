using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lorlato.Core.Models;

/// <summary>
/// A single clickable option an agent presents when it asks the user a question.
/// </summary>
public class AgentQuestionOption
{
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;

    /// <summary>Marks the option the agent recommends.</summary>
    public bool Recommended { get; set; }

    /// <summary>
    /// Set by the parser to a 1-based position after deserializing. It is ignored in JSON, so a
    /// value an agent sends is never read.
    /// </summary>
    [JsonIgnore]
    public int Index { get; set; }
}

/// <summary>A question rendered in place of a raw text block in the agent chat.</summary>
public class AgentQuestion
{
    public string Question { get; set; } = string.Empty;
    public List<AgentQuestionOption> Options { get; set; } = [];
}

/// <summary>
/// Parses the agent's machine-readable <c>lorlato-question</c> fenced block (a small JSON
/// object with <c>question</c> and <c>options</c>).
/// </summary>
public static class AgentQuestionParser
{
    private const string Fence = "```lorlato-question";

    /// <summary>
    /// Extracts an embedded <c>lorlato-question</c> block from <paramref name="content"/>.
    /// Returns <c>false</c> (and leaves <paramref name="cleanedContent"/> equal to the input) when there is
    /// no valid block, so the caller can show the raw model text as-is.
    /// </summary>
    public static bool TryParse(string content, out AgentQuestion? question, out string cleanedContent)
    {
        question = null;
        cleanedContent = content;

        if (string.IsNullOrWhiteSpace(content))
        {
            return false;
        }

        // The fence match ignores case, so "```Lorlato-Question" also counts. Only the first fence
        // in the reply is used.
        var start = content.IndexOf(Fence, StringComparison.OrdinalIgnoreCase);
        if (start < 0)
        {
            return false;
        }

        // The JSON begins on the line after the fence. A fence with no line break after it is
        // rejected.
        var jsonStart = content.IndexOf('\n', start);
        if (jsonStart < 0)
        {
            return false;
        }

        // The search starts after that line break, so the opening fence's own backticks are never
        // taken as the close. Backticks inside a JSON string would end the block early, and the
        // JSON then fails to parse.
        var end = content.IndexOf("```", jsonStart + 1, StringComparison.Ordinal);
        if (end < 0)
        {
            return false;
        }

        var json = content[(jsonStart + 1)..end].Trim();

        try
        {
            var parsed = JsonSerializer.Deserialize<AgentQuestion>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            // A question with no text or no options is treated as no question, and cleanedContent
            // keeps the full raw reply.
            if (parsed is null || string.IsNullOrWhiteSpace(parsed.Question) || parsed.Options is null
                || parsed.Options.Count == 0 || parsed.Options.Any(o => o is null))
            {
                return false;
            }

            for (var i = 0; i < parsed.Options.Count; i++)
            {
                parsed.Options[i].Index = i + 1;
            }

            question = parsed;
            // The fence and its JSON are cut out, and the text before and after is joined. "intro
            // ```lorlato-question\n{..}\n``` tail" becomes "intro  tail" after the outer trim. end +
            // 3 skips the closing three backticks.
            cleanedContent = (content[..start] + content[(end + 3)..]).Trim();
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
