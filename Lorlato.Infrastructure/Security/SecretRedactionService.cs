using System.Text.RegularExpressions;
using Lorlato.Core.Interfaces;

namespace Lorlato.Infrastructure.Security;

/// <summary>
/// Finds secrets by pattern: PEM blocks, bearer tokens, well-known API key formats, key/secret/token
/// assignments, connection-string passwords and passwords inside URLs. Only the secret part is
/// masked, so the text around it keeps its meaning ("Password=***"), and masked text is not found
/// again.
/// </summary>
public sealed partial class SecretRedactionService : ISecretRedactor
{
    public const string Mask = "***";

    /// <summary>Each pattern with its replacement; <c>$1</c> keeps the name in front of the secret.</summary>
    private static readonly (Regex Pattern, string Replacement)[] Rules =
    [
        (PemBlock(), "-----BEGIN $1-----" + Mask + "-----END $1-----"),
        (Bearer(), "$1" + Mask),
        (KnownKeyFormat(), Mask),
        (NamedSecret(), "$1" + Mask),
        (ConnectionPassword(), "$1" + Mask),
        (UrlPassword(), "$1" + Mask + "@")
    ];

    public string Redact(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        foreach (var (pattern, replacement) in Rules)
        {
            input = pattern.Replace(input, replacement);
        }

        return input;
    }

    public bool ContainsSecrets(string input)
        => !string.IsNullOrEmpty(input) && Rules.Any(rule => rule.Pattern.IsMatch(input));

    [GeneratedRegex(@"-----BEGIN ([A-Z0-9 ]+)-----(?!\*\*\*-----END)[\s\S]*?-----END \1-----")]
    private static partial Regex PemBlock();

    [GeneratedRegex(@"(?i)(\bBearer\s+)[A-Za-z0-9\-._~+/]{8,}=*")]
    private static partial Regex Bearer();

    /// <summary>OpenAI/Anthropic-style, GitHub, GitLab, Slack, AWS access key and Google API keys.</summary>
    [GeneratedRegex(@"\b(?:sk-[A-Za-z0-9_\-]{16,}|gh[pousr]_[A-Za-z0-9]{20,}|github_pat_[A-Za-z0-9_]{20,}|glpat-[A-Za-z0-9_\-]{20,}|xox[abprs]-[A-Za-z0-9\-]{10,}|AKIA[0-9A-Z]{16}|AIza[0-9A-Za-z_\-]{35})")]
    private static partial Regex KnownKeyFormat();

    [GeneratedRegex(@"(?i)(\b[\w.\-]*(?:api[_\-]?key|secret|access[_\-]?token|auth[_\-]?token|client[_\-]?secret)[""']?\s*[:=]\s*[""']?)(?!\*\*\*)[^\s""';,]{4,}")]
    private static partial Regex NamedSecret();

    [GeneratedRegex(@"(?i)(\b(?:password|pwd)\s*=\s*)(?!\*\*\*(?:[;\s""']|$))(?:""[^""]*""|'[^']*'|[^;\s""']+)")]
    private static partial Regex ConnectionPassword();

    [GeneratedRegex(@"(\b[a-z][a-z0-9+.\-]*://[^\s:/@]+:)(?!\*\*\*@)[^\s@/]+@", RegexOptions.IgnoreCase)]
    private static partial Regex UrlPassword();
}
