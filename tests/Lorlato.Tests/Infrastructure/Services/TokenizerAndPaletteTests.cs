using Lorlato.Core.Models;
using Lorlato.Infrastructure.Services;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Services;

public class TokenizerAndPaletteTests
{
    [Fact]
    public void Token_breakdown_counts_each_part_and_sums_them_against_the_limit()
    {
        var tokenizer = new TokenizerService();

        var breakdown = tokenizer.CalculateBreakdown("You are helpful.", "class A { }", "", "hello world", limit: 100);

        Assert.Equal(2, tokenizer.CountTokens("hello world"));
        Assert.Equal((tokenizer.CountTokens("You are helpful."), tokenizer.CountTokens("class A { }"), 0, 2),
            (breakdown.SystemPromptTokens, breakdown.ContextTokens, breakdown.HistoryTokens, breakdown.InputDraftTokens));
        Assert.Equal(breakdown.SystemPromptTokens + breakdown.ContextTokens + 2, breakdown.TotalTokens);
        Assert.Equal(100 - breakdown.TotalTokens, breakdown.RemainingTokens);
    }

    [Fact]
    public void Palette_filter_matches_letters_in_order_ranks_titles_first_and_replaces_by_id()
    {
        var palette = new CommandPaletteService();
        palette.Register(new CommandPaletteItem { Id = "run", Title = "Run Tests", Category = "Testing" });
        palette.Register(new CommandPaletteItem { Id = "commit", Title = "Git: Commit", Category = "Git" });
        palette.Register(new CommandPaletteItem { Id = "log", Title = "Show Log", Description = "git commit history" });
        palette.Register(new CommandPaletteItem { Id = "run", Title = "Run All Tests", Category = "Testing" });

        Assert.Equal(["Run All Tests", "Git: Commit", "Show Log"], palette.GetAll().Select(i => i.Title));
        Assert.Equal(["Git: Commit", "Show Log"], palette.Filter("gcommit").Select(i => i.Title));
        Assert.Equal(["Run All Tests"], palette.Filter("rat").Select(i => i.Title));
        Assert.Empty(palette.Filter("zzz"));
        Assert.Equal(3, palette.Filter("  ").Count);
    }
}
