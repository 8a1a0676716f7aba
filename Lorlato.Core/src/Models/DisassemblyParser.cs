namespace Lorlato.Core.Models;

/// <summary>
/// Parses GDB/LLDB <c>disassemble</c> output.
///
/// <para>
/// Both debuggers print one instruction per line with the marker column up front:
/// <c>=&gt; 0x7ff7728c1a2b &lt;main+75&gt;:	callq  0x7ff7728c2000 &lt;printf&gt;</c>.
/// The same philosophy as <see cref="RegisterParser" />: recognise a line by its shape rather
/// than by a fixed column position, so a debugger rearranging the columns between releases
/// degrades to "fewer lines parsed" instead of to misaligned noise.
/// </para>
/// </summary>
public static class DisassemblyParser
{
    /// <summary>
    /// One disassembled instruction: where it is, its offset into its symbol, and what it says,
    /// plus a marker on the instruction about to run.
    /// </summary>
    public sealed record Instruction(string Address, string Offset, string Text, bool IsCurrent)
    {
        /// <summary>The address with leading zeroes stripped — what a reader skims for.</summary>
        public string ShortAddress => Address.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
            ? "0x" + Address[2..].TrimStart('0').PadLeft(1, '0')
            : Address;
    }

    /// <summary>
    /// Parse a disassembly listing.
    ///
    /// <para>
    /// Lines that are not instructions — the function header, <c>Dump of assembler code</c>,
    /// <c>End of assembler dump.</c> — are filtered by the per-line grammar, which demands an
    /// address: nothing without one is ever emitted.
    /// </para>
    /// </summary>
    public static IReadOnlyList<Instruction> Parse(string output)
    {
        var instructions = new List<Instruction>();
        if (string.IsNullOrWhiteSpace(output))
            return instructions;

        foreach (var rawLine in output.Replace("\r\n", "\n").Split('\n'))
        {
            // Only the right side is trimmed here, because the current-line marker is located
            // after trimming the left side separately.
            var line = rawLine.TrimEnd();
            if (line.Trim().Length == 0)
                continue;

            // Only the current instruction carries the marker (GDB's "=>", LLDB's "->"); it is
            // stripped so the address check below sees the same shape as on every other line.
            var isCurrent = line.TrimStart().StartsWith("=>", StringComparison.Ordinal)
                || line.TrimStart().StartsWith("->", StringComparison.Ordinal);
            if (isCurrent)
                line = line.TrimStart()[2..];

            var trimmed = line.Trim();
            // Requiring a leading 0x is what drops headers and the "Dump of assembler code" and
            // "End of assembler dump." lines.
            if (trimmed.Length == 0 || !trimmed.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                continue;

            // Address, then the offset in angle brackets when present, then the text.
            var firstSpace = trimmed.IndexOfAny([' ', '\t']);
            // An address with nothing after it has no instruction text, so the line is skipped.
            if (firstSpace < 0)
                continue;
            var address = trimmed[..firstSpace];
            var rest = trimmed[firstSpace..].Trim();

            var offset = string.Empty;
            if (rest.StartsWith('<'))
            {
                var close = rest.IndexOf('>');
                // When the closing bracket is missing, the offset stays empty and the text keeps
                // its leading '<' instead of the line being dropped.
                if (close > 0)
                {
                    offset = rest[1..close];
                    // Stripping the colon and whitespace turns "<main+75>:\tcallq ..." into offset
                    // "main+75" and text "callq ...".
                    rest = rest[(close + 1)..].TrimStart([':', ' ', '\t']);
                }
            }

            // An address and offset with no instruction after them are not emitted.
            if (rest.Length == 0)
                continue;
            instructions.Add(new Instruction(address, offset, rest, isCurrent));
        }

        return instructions;
    }

    /// <summary>The index of the instruction the debugger is about to execute, or <c>-1</c> when none is shown.</summary>
    public static int CurrentIndex(IReadOnlyList<Instruction> instructions)
    {
        // The first marked instruction wins; Parse sets at most one marker per line, but a listing
        // could still contain several marked lines.
        for (var i = 0; i < instructions.Count; i++)
            if (instructions[i].IsCurrent)
                return i;
        return -1;
    }
}
