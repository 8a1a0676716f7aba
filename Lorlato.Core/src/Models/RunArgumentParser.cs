using System.Collections.Generic;
using System.Text;

namespace Lorlato.Core.Models;

/// <summary>
/// Splits a free-form arguments string into argv-style tokens for a process
/// start.
///
/// Splitting rules: unquoted whitespace separates arguments; a double-quoted
/// span is preserved verbatim with its quotes stripped, so a quoted run
/// counts as a single argument even when it contains spaces. The quote
/// characters themselves never appear in the output.
/// </summary>
public static class RunArgumentParser
{
    public static List<string> Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return new List<string>();

        var arguments = new List<string>();
        var current = new StringBuilder();
        var inQuotes = false;
        // Tracks whether a token has started separately from current's length, so a pair of empty
        // quotes ("") still yields an empty-string argument.
        var hasToken = false;

        foreach (var ch in text)
        {
            if (ch == '"')
            {
                // Toggle quoted-section state. The quote itself is dropped —
                // quoted spans behave as normal arguments with their content
                // preserved exactly (including interior spaces).
                inQuotes = !inQuotes;
                // Quotes can join unquoted text: a"b c" becomes the single argument ab c.
                hasToken = true;
            }
            else if (char.IsWhiteSpace(ch) && !inQuotes)
            {
                // Runs of whitespace collapse; no empty arguments come from consecutive spaces.
                if (hasToken)
                {
                    arguments.Add(current.ToString());
                    current.Clear();
                    hasToken = false;
                }
            }
            else
            {
                current.Append(ch);
                hasToken = true;
            }
        }

        // A trailing unterminated quote section is still emitted as a final
        // argument so the user sees it instead of silently losing input.
        if (hasToken)
            arguments.Add(current.ToString());

        return arguments;
    }

    /// <summary>
    /// Returns the parsed arguments as the debugger expects (a list whose
    /// element at index 0 is the executable's first argument, i.e. the
    /// program name is *not* included), or null when the parse is empty.
    /// </summary>
    public static List<string>? ForDebugger(string? text)
    {
        var parsed = Parse(text);
        // Returning null rather than an empty list lets callers treat "no arguments" as unset.
        return parsed.Count > 0 ? parsed : null;
    }
}
