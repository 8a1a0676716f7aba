using System;

namespace Lorlato.Core.Models;

public class DiagnosticRange
{
    public int Line { get; set; } = 1;
    public int StartColumn { get; set; } = 1;
    public int Length { get; set; } = 1;
    /// <summary>
    /// Used when no severity colour is assigned.
    /// </summary>
    public string Color { get; set; } = "#F85149"; // Fallback: Red
    public string Message { get; set; } = string.Empty;

    /// <summary>Column just past the squiggle -- 1-based, like StartColumn.</summary>
    public int EndColumn => StartColumn + Length;

    /// <summary>
    /// Converts the 1-based line/column fields into 0-based document offsets a text
    /// view understands: the start offset and the end offset, both clamped to the
    /// line, with the end one past the start wherever the line has a character to mark.
    /// </summary>
    public (int offset, int length) ToOffsets(int lineOffset, int lineLength)
    {
        // Both ends are clamped to the line, so columns past its end land at the line end.
        var start = lineOffset + Math.Clamp(StartColumn - 1, 0, lineLength);
        var end = lineOffset + Math.Clamp(EndColumn - 1, 0, lineLength);
        if (end <= start)
        {
            // A zero-length or inverted range is widened to one character so it stays visible; at
            // the line's end that is the last character, and an empty line keeps an empty range.
            end = Math.Min(start + 1, lineOffset + lineLength);
            start = Math.Min(start, Math.Max(lineOffset, end - 1));
        }

        // The second value is the end offset, not a length, despite the tuple name.
        return (start, end);
    }
}
