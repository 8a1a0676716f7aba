/*
 * Counts text tokens and breaks a prompt's token use down against a limit.
 */
using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

public interface ITokenizerService
{
    int CountTokens(string text);
    TokenBreakdown CalculateBreakdown(string systemPrompt, string contextText, string historyText, string inputDraft, int limit = 128000);
}
