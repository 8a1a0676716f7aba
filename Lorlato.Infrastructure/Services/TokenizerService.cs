using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Microsoft.ML.Tokenizers;

namespace Lorlato.Infrastructure.Services;

/// <summary>
/// Counts tokens with the o200k_base BPE vocabulary (the GPT-4o family), which ships inside the
/// Microsoft.ML.Tokenizers.Data.O200kBase package, so counting works offline. Other models'
/// counts differ a little; the gauge is an estimate.
/// </summary>
public sealed class TokenizerService : ITokenizerService
{
    private static readonly Lazy<Tokenizer> Encoding = new(() => TiktokenTokenizer.CreateForEncoding("o200k_base"));

    public int CountTokens(string text)
        => string.IsNullOrEmpty(text) ? 0 : Encoding.Value.CountTokens(text);

    public TokenBreakdown CalculateBreakdown(string systemPrompt, string contextText, string historyText, string inputDraft, int limit = 128000)
        => new()
        {
            SystemPromptTokens = CountTokens(systemPrompt),
            ContextTokens = CountTokens(contextText),
            HistoryTokens = CountTokens(historyText),
            InputDraftTokens = CountTokens(inputDraft),
            Limit = limit
        };
}
