namespace Lorlato.Core.Models;

/// <summary>
/// Parses GDB/LLDB <c>info registers</c> output.
///
/// <para>
/// Both debuggers print one register per line, but their column layouts differ
/// enough that treating the output as whitespace-delimited tokens is the only
/// robust approach. A register line is recognised by its shape rather than by a
/// fixed column position: a register-shaped name, an immediately-numeric value,
/// an optional numeric decimal, and an optional trailing annotation.
/// </para>
/// </summary>
public static class RegisterParser
{
    /// <summary>
    /// One named register together with its values and any annotation the
    /// debugger printed after them — the string a register points at, or the
    /// <c>&lt;symbol+offset&gt;</c> a branch target resolves to.
    ///
    /// <para>
    /// Both <see cref="HexValue" /> and <see cref="DecimalValue" /> are kept
    /// because the annotation names where an address lands while the numbers
    /// still tell you what the program computed — an off-by-one is far clearer
    /// in decimal.
    /// </para>
    /// </summary>
    public sealed record Register(string Name, string HexValue, string DecimalValue, string? Annotation)
    {
        /// <summary>
        /// The preferred headline figure — decimal when there is one,
        /// otherwise hex.
        /// </summary>
        public string DisplayValue => !string.IsNullOrWhiteSpace(DecimalValue) ? DecimalValue : HexValue;

        /// <summary>True when the debugger resolved this value to something symbolic.</summary>
        public bool HasAnnotation => !string.IsNullOrWhiteSpace(Annotation);
    }

    /// <summary>
    /// Parse the full output of an <c>info registers</c> command.
    ///
    /// <para>
    /// Header rows, headings (<c>Name Value</c>) and the odd continuation or
    /// message line are filtered out by the per-line grammar; nothing that does
    /// not have the shape of a register is ever emitted, so a garbled or
    /// truncated output degrades to "no registers shown" rather than to rows of
    /// misaligned noise.
    /// </para>
    /// </summary>
    public static IReadOnlyList<Register> Parse(string output)
    {
        var registers = new List<Register>();
        if (string.IsNullOrWhiteSpace(output))
            return registers;

        // CRLF is folded to LF first, so Windows output does not leave a trailing carriage return
        // on each register's last field.
        foreach (var rawLine in output.Replace("\r\n", "\n").Split('\n'))
        {
            var line = rawLine.Trim();
            if (line.Length == 0)
                continue;

            // Role: whitespace-separated fields on one line.
            var fields = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            // A lone token can never be a register because a value must follow the name.
            if (fields.Length < 2)
                continue;

            var name = fields[0];

            // A register name is a single identifier token: letters then
            // characters GDB itself allows in a register name (alphanumerics and
            // underscore — `xmm0`, `cs`, `fs_base`). The first character must be
            // a letter so a stray numeric column or an address
            // (`0x00007ff7…:`) never counts as a name.
            // Role: scan name characters.
            if (!name.All(c => char.IsLetterOrDigit(c) || c == '_') || !char.IsLetter(name[0]))
                continue;

            // A value must follow immediately — that is what separates
            // "rip 0x00007ff7728c1a2b" (a register) from a heading or a sentence
            // that merely starts with a word. Role: value candidate.
            var value = fields[1];
            // This is what rejects headings such as "Name Value" and prose lines, because their
            // second word is not numeric.
            if (!LooksLikeANumber(value))
                continue;

            // Optional decimal, then an optional annotation of arbitrary width.
            // The annotation is the remainder of the line, its fields joined by
            // single spaces — it is what carries "libc.so.6 <read+12>" and a
            // string's contents. Role: decimal and annotation.
            var decimalValue = string.Empty;
            string? annotation = null;

            if (fields.Length >= 3)
            {
                var third = fields[2];

                // Role: branch for bracketed flag annotations.
                if (third.StartsWith('['))
                {
                    // GDB prints flag registers as "eflags 0x202 [ IF ]" — the "decimal"
                    // slot is really an annotation, and must not be mistaken for a decimal.
                    annotation = string.Join(' ', fields[2..]);
                }
                else
                {
                    // Any other third field is taken as the decimal without a numeric check, and
                    // only fields from the fourth onward form the annotation.
                    decimalValue = third;
                    if (fields.Length >= 4)
                        annotation = string.Join(' ', fields[3..]);
                }
            }

            // With exactly two fields the decimal stays empty and the annotation stays null, so
            // DisplayValue falls back to the hex value.
            registers.Add(new Register(name, value, decimalValue, annotation));
        }

        return registers;
    }

    /// <summary>
    /// Order registers for display: program counter and stack/frame pointers
    /// first, then the general-purpose set in their conventional order, then
    /// everything else in the order the debugger reported it.
    ///
    /// <para>
    /// Reordering is purely presentational — the parse result itself keeps the
    /// debugger's own order. A stable sort guarantees that same-rank registers
    /// (for example an <c>rbx</c> that the debugger printed twice) do not
    /// shuffle between refreshes.
    /// </para>
    /// </summary>
    public static IReadOnlyList<Register> Prioritise(IReadOnlyList<Register> registers)
    {
        // Conventional display order: the registers a user checks first
        // (program counter, stack/frame pointers) lead, followed by the
        // general-purpose set in calling-convention order. Anything not listed
        // keeps the debugger's own order, sorting after the known ones.
        string[] preferred =
        [
            "rip", "eip", "pc",
            "rsp", "esp", "sp",
            "rbp", "ebp", "fp",
            "rax", "eax", "a0",
            "rcx", "ecx", "a1",
            "rdx", "edx", "a2",
            "rbx", "ebx",
            "rsi", "esi", "a3",
            "rdi", "edi", "a4",
        ];

        // OrderBy is stable, so registers sharing the "unknown" rank keep the
        // debugger's own order.
        return registers
            .OrderBy(r =>
            {
                // Matching ignores case, and FindIndex returns the first hit, so a name repeated
                // in the list keeps its earlier rank.
                var index = Array.FindIndex(preferred, p =>
                    string.Equals(p, r.Name, StringComparison.OrdinalIgnoreCase));
                // Unlisted names all share int.MaxValue, so they sort after every known register;
                // because the sort is stable they keep their parsed order.
                return index >= 0 ? index : int.MaxValue;
            })
            .ToList();
    }

    /// <summary>
    /// True when a token has the shape of a debugger-printed number: a run of
    /// hex digits behind an optional <c>0x</c> and an optional minus sign.
    /// Deliberately stricter than "starts with a digit" — a float
    /// (<c>0.000000</c>) or a vector register's packed text must not be
    /// mistaken for a value, or the rest of its line would be swallowed as its
    /// "annotation".
    /// </summary>
    private static bool LooksLikeANumber(string text)
    {
        if (text.Length == 0)
            return false;

        // The prefix check ignores case, so "0X1F" parses the same as "0x1f"; a bare "0x" is
        // rejected just below.
        var body = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? text[2..] : text;
        if (body.Length == 0)
            return false;

        // The minus sign is accepted only after any 0x prefix, so "0x-5" passes while "-0x5" fails
        // on the 'x'.
        if (body[0] == '-')
            body = body[1..];
        // Every remaining character must be an ASCII hex digit, so "0.000000" fails on the dot; a
        // bare word made only of hex letters such as "abc" still passes.
        return body.Length > 0 && body.All(char.IsAsciiHexDigit);
    }
}
