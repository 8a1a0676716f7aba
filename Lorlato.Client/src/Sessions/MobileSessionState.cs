/*
 * Turns a stream of session frames into an ordered chat transcript plus the flags the UI reads.
 * Apply routes each frame by kind: snapshots merge server blocks into rows, token and thinking
 * frames grow the trailing assistant row, questions and approvals add a row and set a pending id,
 * and errors add a notice and mark the session failed. Every row added goes into both the ordered
 * list and the id index as the same object, so an update found through the index shows in the
 * transcript. Callers echo prompts before sending, report answers through the Mark methods, and
 * use Clear to reset everything.
 */
using System.Text.Json;
using Lorlato.Server.Contracts;

namespace Lorlato.Client.Sessions;

/// <summary>
/// Message rows carry user or assistant text, while Question, Approval and Notice rows are added by
/// their own handlers below.
/// </summary>
public enum ChatRowKind
{
    Message,
    Question,
    Approval,
    Notice
}

public sealed class MobileSessionState
{
    private readonly List<ChatRow> _rows = [];
    /// <summary>
    /// Holds the same row objects as _rows, so changing a row found here also changes what Rows
    /// shows.
    /// </summary>
    private readonly Dictionary<string, ChatRow> _rowsById = new(StringComparer.Ordinal);
    /// <summary>
    /// Holds row ids (a block id or "seq:N") that a snapshot has already applied; a later block
    /// with one of these ids is skipped.
    /// </summary>
    private readonly HashSet<string> _seenSequences = new(StringComparer.Ordinal);

    public IReadOnlyList<ChatRow> Rows => _rows;
    public long LastSequence { get; private set; }
    public string State { get; private set; } = nameof(SessionState.Idle);
    public bool IsStreaming { get; private set; }
    public string SessionId { get; private set; } = string.Empty;

    public string? PendingQuestionId { get; private set; }
    public string? PendingApprovalId { get; private set; }
    /// <summary>
    /// True while either a question or an approval is unresolved.
    /// </summary>
    public bool NeedsUser => PendingQuestionId is not null || PendingApprovalId is not null;

    /// <summary>
    /// Returns whether anything visible changed, so the caller knows when to repaint; a null frame
    /// or an unhandled kind returns false and leaves the state as it was.
    /// </summary>
    public bool Apply(SessionFrame? frame)
    {
        if (frame is null)
        {
            return false;
        }

        if (!string.IsNullOrWhiteSpace(frame.SessionId))
        {
            SessionId = frame.SessionId;
        }

        switch (frame.Kind)
        {
            case FrameKind.Snapshot:
                return ApplySnapshot(frame);
            case FrameKind.Token:
                return AppendToken(frame.Text ?? string.Empty);
            case FrameKind.Thinking:
                return AppendThinking(frame.Text ?? string.Empty);
            case FrameKind.Question:
                return ShowQuestion(frame);
            // A tool call that does not need approval falls through to default and returns false.
            case FrameKind.ToolCall when frame.RequiresApproval:
                return ShowApproval(frame);
            case FrameKind.Error:
                AppendNotice(frame.Text ?? "Something went wrong.", isError: true);
                State = nameof(SessionState.Failed);
                IsStreaming = false;
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// A blank value falls back to Idle; any other string is stored as given without being checked.
    /// </summary>
    public void SetState(string? state)
    {
        State = string.IsNullOrWhiteSpace(state)
            ? nameof(SessionState.Idle)
            : state;
    }

    public void Clear()
    {
        _rows.Clear();
        _rowsById.Clear();
        _seenSequences.Clear();
        LastSequence = 0;
        State = nameof(SessionState.Idle);
        IsStreaming = false;
        PendingQuestionId = null;
        PendingApprovalId = null;
        SessionId = string.Empty;
    }

    /// <summary>
    /// Marks the session as streaming right away, so the UI shows a reply pending before any frame
    /// arrives. If a later snapshot block has the same id, ApplySnapshot updates this row instead
    /// of adding another one.
    /// </summary>
    public void EchoPrompt(string text, string optimisticId)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        var row = new ChatRow
        {
            Kind = ChatRowKind.Message,
            Id = optimisticId,
            Role = "user",
            Text = text
        };
        _rows.Add(row);
        _rowsById[optimisticId] = row;
        IsStreaming = true;
    }

    /// <summary>
    /// Records the choice on the row even when it is not the pending question; the pending id is
    /// cleared only when it matches.
    /// </summary>
    public void MarkAnswered(string questionId, string choiceId)
    {
        if (!_rowsById.TryGetValue(questionId, out var row))
        {
            return;
        }

        row.ChosenChoiceId = choiceId;
        if (PendingQuestionId is not null && PendingQuestionId.Equals(questionId, StringComparison.Ordinal))
        {
            PendingQuestionId = null;
        }
    }

    /// <summary>
    /// Returns false and changes nothing when the id is blank, is not the pending approval, or has
    /// no row.
    /// </summary>
    public bool MarkApprovalAnswered(string approvalId, bool granted)
    {
        if (string.IsNullOrWhiteSpace(approvalId))
        {
            return false;
        }

        // Only resolve the approval that is actually awaiting this decision.
        if (!string.Equals(PendingApprovalId, approvalId, StringComparison.Ordinal))
        {
            return false;
        }

        if (!_rowsById.TryGetValue(approvalId, out var row))
        {
            return false;
        }

        row.ApprovalAnswered = true;
        row.ApprovalGranted = granted;
        PendingApprovalId = null;
        return true;
    }

    /// <summary>
    /// Applies blocks in sequence order. A block without an Id is keyed by its sequence, e.g.
    /// Sequence 7 becomes "seq:7". A block whose key was already applied is skipped, even if its
    /// content changed.
    /// </summary>
    private bool ApplySnapshot(SessionFrame frame)
    {
        var changed = false;
        foreach (var block in frame.Blocks.OrderBy(b => b.Sequence))
        {
            var rowId = string.IsNullOrWhiteSpace(block.Id) ? $"seq:{block.Sequence}" : block.Id;
            if (_seenSequences.Contains(rowId))
            {
                continue;
            }

            _seenSequences.Add(rowId);
            // Takes the maximum, so blocks arriving out of order never move LastSequence backward.
            LastSequence = Math.Max(LastSequence, block.Sequence);

            if (_rowsById.TryGetValue(rowId, out var existing))
            {
                existing.Text = block.Content;
                existing.Thinking = block.ThinkingContent;
                existing.Role = block.Role;
                changed = true;
                continue;
            }

            var row = new ChatRow
            {
                Kind = ChatRowKind.Message,
                Id = rowId,
                Role = string.IsNullOrWhiteSpace(block.Role)
                    ? "assistant"
                    : block.Role,
                Text = block.Content,
                Thinking = block.ThinkingContent
            };
            _rows.Add(row);
            _rowsById[rowId] = row;
            changed = true;
        }

        // An empty snapshot is the server's end of a turn: nothing is left to paint or to stream,
        // and its LastSeenSequence is where a later attach resumes.
        if (frame.Blocks.Count == 0)
        {
            // This overwrites changed, which is still false because there were no blocks. A frame
            // that ends a streaming turn returns true, and a repeat end-of-turn while already Idle
            // returns false.
            changed = IsStreaming || State != nameof(SessionState.Idle);
            State = nameof(SessionState.Idle);
            IsStreaming = false;
        }

        // Can move past the highest block sequence, since the server reports how far it has seen
        // even when it sends no blocks.
        LastSequence = Math.Max(LastSequence, frame.LastSeenSequence);
        if (!string.IsNullOrWhiteSpace(frame.SessionId))
        {
            SessionId = frame.SessionId;
        }

        return changed;
    }

    private bool AppendToken(string text)
    {
        // An empty chunk returns false, so it causes no repaint and does not set streaming.
        if (text.Length == 0)
        {
            return false;
        }

        IsStreaming = true;
        var row = EnsureAssistantRow();
        row.Text += text;
        return true;
    }

    private bool AppendThinking(string text)
    {
        if (text.Length == 0)
        {
            return false;
        }

        IsStreaming = true;
        var row = EnsureAssistantRow();
        row.Thinking = (row.Thinking ?? string.Empty) + text;
        return true;
    }

    /// <summary>
    /// Reuses the last row only if it is an assistant message. After a user echo, a notice, a
    /// question or an approval, the next token starts a new row with a fresh "stream:" id.
    /// </summary>
    private ChatRow EnsureAssistantRow()
    {
        var last = _rows.Count > 0 ? _rows[^1] : null;
        if (last is not null && last.Kind == ChatRowKind.Message
            && last.Role == "assistant")
        {
            return last;
        }

        var row = new ChatRow
        {
            Kind = ChatRowKind.Message,
            Id = $"stream:{Guid.NewGuid():N}",
            Role = "assistant"
        };
        _rows.Add(row);
        _rowsById[row.Id] = row;
        return row;
    }

    /// <summary>
    /// Without a QuestionId a new random id is made, so a repeat of that frame adds a second row. A
    /// repeat that carries an id reuses its row and replaces its choices, but keeps the row's first
    /// text.
    /// </summary>
    private bool ShowQuestion(SessionFrame frame)
    {
        var id = string.IsNullOrWhiteSpace(frame.QuestionId)
            ? $"q:{Guid.NewGuid():N}"
            : frame.QuestionId;

        if (!_rowsById.TryGetValue(id, out var row))
        {
            row = new ChatRow
            {
                Kind = ChatRowKind.Question,
                Id = id,
                Role = "assistant",
                Text = frame.Text ?? string.Empty
            };
            _rows.Add(row);
            _rowsById[id] = row;
        }

        row.Choices = ParseChoices(frame.ToolArgumentsJson);
        PendingQuestionId = id;
        State = nameof(SessionState.WaitingForUser);
        IsStreaming = false;
        return true;
    }

    /// <summary>
    /// Accepts a JSON array of strings or objects. For example ["Yes", {"label":"No"}] gives
    /// choice-0 "Yes" and then choice-1 "No". Elements that are neither strings nor objects are
    /// skipped without using up an index. An object's label falls back to its "text" property, and
    /// a missing or empty id falls back to choice-N.
    /// </summary>
    private static List<ChatChoice> ParseChoices(string? json)
    {
        var choices = new List<ChatChoice>();
        if (string.IsNullOrWhiteSpace(json))
        {
            return choices;
        }

        try
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Array)
            {
                return choices;
            }

            var index = 0;
            foreach (var element in doc.RootElement.EnumerateArray())
            {
                if (element.ValueKind == JsonValueKind.String)
                {
                    var text = element.GetString() ?? string.Empty;
                    choices.Add(new ChatChoice { Id = $"choice-{index++}", Label = text });
                    continue;
                }

                if (element.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }

                var choiceId = element.TryGetProperty("id", out var idProp)
                    ? ReadText(idProp) ?? string.Empty
                    : $"choice-{index}";
                var label = element.TryGetProperty("label", out var labelProp)
                    ? ReadText(labelProp) ?? string.Empty
                    : element.TryGetProperty("text", out var textProp)
                        ? ReadText(textProp) ?? string.Empty
                        : string.Empty;
                var description = element.TryGetProperty("description", out var descProp)
                    ? ReadText(descProp)
                    : null;

                choices.Add(new ChatChoice
                {
                    Id = string.IsNullOrEmpty(choiceId) ? $"choice-{index}" : choiceId,
                    Label = label,
                    Description = description
                });
                index++;
            }
        }
        catch (JsonException)
        {
            // Malformed options yield no choices.
        }

        return choices;
    }

    /// <summary>
    /// Numbers and booleans come back as their raw JSON text, so an id of 3 becomes "3"; objects,
    /// arrays and null give null.
    /// </summary>
    private static string? ReadText(JsonElement value) =>
        value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False => value.GetRawText(),
            _ => null
        };

    /// <summary>
    /// A new random id is made when ApprovalId is blank, just as for questions. ToolName and
    /// ToolArguments are refreshed on every frame, even when the row already exists.
    /// </summary>
    private bool ShowApproval(SessionFrame frame)
    {
        var id = string.IsNullOrWhiteSpace(frame.ApprovalId)
            ? $"approval:{Guid.NewGuid():N}"
            : frame.ApprovalId;

        if (!_rowsById.TryGetValue(id, out var row))
        {
            row = new ChatRow
            {
                Kind = ChatRowKind.Approval,
                Id = id,
                ApprovalId = id,
                Role = "tool",
                Text = frame.Text ?? "The agent wants to run a command."
            };
            _rows.Add(row);
            _rowsById[id] = row;
        }

        row.ToolName = frame.ToolName;
        row.ToolArguments = frame.ToolArgumentsJson;
        PendingApprovalId = id;
        State = nameof(SessionState.WaitingForApproval);
        IsStreaming = false;
        return true;
    }

    /// <summary>
    /// Append an inline system notice to the transcript.
    /// </summary>
    public void AppendNotice(string text, bool isError = false)
    {
        // Blank text adds no row, so a whitespace-only error message still marks the session
        // failed but leaves no notice.
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        var row = new ChatRow
        {
            Kind = ChatRowKind.Notice,
            Id = $"notice:{Guid.NewGuid():N}",
            Role = isError ? "error" : "system",
            Text = text
        };
        _rows.Add(row);
        _rowsById[row.Id] = row;
    }
}
