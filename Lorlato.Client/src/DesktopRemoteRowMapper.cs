using Lorlato.Client.Sessions;
using Lorlato.Core.Models;

namespace Lorlato.Client;

/// <summary>
/// Turns the Desktop's <see cref="ChatRow"/> — the surface's neutral view of a
/// session block — into the <see cref="ChatMessage"/>s the Hub renders.
///
/// <see cref="ChatRow"/> is deliberately already painter-shaped: role plus text, a
/// thinking entry set apart, and a landed question (which also carries what its
/// options looked like).
///
/// Kept free of the session model so it is testable without a live agent, and so
/// the Hub only ever holds one message type.
/// </summary>
public static class DesktopRemoteRowMapper
{
    /// <summary>Converts one accepted block into a renderable message.</summary>
    public static ChatMessage ToMessage(ChatRow row)
    {
        // Any role other than "user" or "tool", including an empty one, renders as assistant.
        var message = new ChatMessage
        {
            Role = row.Role switch
            {
                "user" => ChatRole.User,
                "tool" => ChatRole.Tool,
                _ => ChatRole.Assistant
            },
            Content = row.Text
        };

        // A blank reasoning summary is left unset so no empty thinking panel is shown.
        if (!string.IsNullOrWhiteSpace(row.Thinking))
        {
            message.ThinkingContent = row.Thinking;
        }

        if (row.Kind == ChatRowKind.Question)
        {
            // Reconstruct the asked question from the row alone, so a resumed
            // session renders the actual prompt with no live state.
            message.Question = new AgentQuestion
            {
                Question = row.Text,
                Options = row.Choices
                    .Select((c, i) => new AgentQuestionOption
                    {
                        Title = c.Label,
                        Description = c.Description ?? string.Empty,
                        Index = i + 1
                    })
                    .ToList()
            };
            // A question counts as answered once any chosen id is present; the answer shown is the
            // chosen option's label (the id itself when no option has it).
            message.QuestionDismissed = !string.IsNullOrEmpty(row.ChosenChoiceId);
            message.QuestionChosenAnswer = row.Choices.FirstOrDefault(c => c.Id == row.ChosenChoiceId)?.Label ?? row.ChosenChoiceId ?? string.Empty;
        }

        return message;
    }
}
