/*
 * Checks CompletionFilter, DiagnosticMapper and TextEditApplier on hand-built inputs without
 * starting a language server. Each expected value is a small worked example of a rule: ranking by
 * kind of match, choosing by severity, clamping to the line, and applying edits against the
 * original positions.
 */
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Lsp;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Lsp;

/// <summary>The pure rules behind completion filtering, diagnostic mapping and text edits.</summary>
public class EditorServicesTests
{
    private static LspTextEdit Edit(int line, int start, int endLine, int end, string text)
        => new() { StartLine = line, StartColumn = start, EndLine = endLine, EndColumn = end, NewText = text };

    [Fact]
    public void Completions_rank_exact_case_prefix_then_any_case_then_initials_then_letters_in_order()
    {
        var items = new[] { "GetHashCode", "StringBuilder", "sbyte", "Substring", "SByte", "ToString", "sb" }
            .Select(label => new LspCompletionItem { Label = label });

        var labels = new CompletionFilter().Filter(items, "sb").Select(i => i.Label);

        // "sb" and "sbyte" match the prefix in exact case, "SByte" only ignoring case,
        // "StringBuilder" by its initials S and B, and "Substring" by s and b appearing in order;
        // GetHashCode and ToString have no b after an s and are dropped.
        Assert.Equal(["sb", "sbyte", "SByte", "StringBuilder", "Substring"], labels);
        // An empty prefix filters nothing out, so all seven items remain.
        Assert.Equal(7, new CompletionFilter().Filter(items, "").Count);
    }

    [Fact]
    public void Diagnostics_group_by_line_most_severe_first_and_the_caret_finds_the_most_severe_cover()
    {
        var warning = new LspDiagnostic { Line = 3, Column = 5, Length = 4, Severity = DiagnosticSeverity.Warning };
        var error = new LspDiagnostic { Line = 3, Column = 7, Length = 2, Severity = DiagnosticSeverity.Error };
        var other = new LspDiagnostic { Line = 9, Column = 1, Severity = DiagnosticSeverity.Hint };
        var mapper = new DiagnosticMapper();

        var byLine = mapper.GroupByLine([warning, other, error]);

        Assert.Equal([error, warning], byLine[3]);
        Assert.Equal([other], byLine[9]);
        // The warning covers columns 5 to 8 and the error columns 7 to 8; only the warning covers
        // 5, both cover 8 and the more severe error wins, and neither reaches 10.
        Assert.Same(warning, mapper.FindAt([warning, error], 3, 5));
        Assert.Same(error, mapper.FindAt([warning, error], 3, 8));
        Assert.Null(mapper.FindAt([warning, error], 3, 10));
        Assert.Null(mapper.FindAt([warning, error], 4, 6));
    }

    [Fact]
    public void A_range_past_the_line_end_is_clamped_but_stays_one_character_wide_within_the_line()
    {
        var missingSemicolon = new LspDiagnostic { Line = 12, Column = 30, Length = 5, Severity = DiagnosticSeverity.Error };

        var range = new DiagnosticMapper().MapToRange(missingSemicolon, 10, 20);

        Assert.Equal((10, 21, 1, "#F85149"), (range.Line, range.StartColumn, range.Length, range.Color));
        // The squiggle takes the line's last character; an empty line has none to take.
        Assert.Equal((119, 120), range.ToOffsets(100, 20));
        Assert.Equal((100, 100), range.ToOffsets(100, 0));
    }

    [Fact]
    public void Edits_apply_end_to_start_against_the_original_positions_with_inserts_kept_in_order()
    {
        var text = "int a = 1;\r\nint b = a;\r\n";

        var result = new TextEditApplier().Apply(text,
        [
            Edit(1, 5, 1, 6, "first"),
            Edit(2, 9, 2, 10, "first"),
            Edit(2, 1, 2, 1, "// "),
            Edit(2, 1, 2, 1, "x: "),
        ]);

        Assert.Equal("int first = 1;\r\n// x: int b = first;\r\n", result);
        // Twelve is the first line with its \r\n and ten is the second line's text, so arguments 1
        // and 99 land at the end of the second line's text, before its line break.
        Assert.Equal(12 + 10, new TextEditApplier().ToOffset(text, 1, 99));
    }
}
