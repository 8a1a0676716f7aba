namespace Lorlato.Core.Interfaces;

/// <summary>
/// Masks API keys, session tokens, credentials, connection strings and
/// other secrets before any text leaves the process — into the rolling
/// debug log, a crash report, or an AI prompt/context (README §15).
/// </summary>
public interface ISecretRedactor
{
    /// <summary>Returns <paramref name="input"/> with every detected secret replaced by a short mask.</summary>
    string Redact(string input);

    /// <summary>True when <paramref name="input"/> contains at least one detected secret.</summary>
    bool ContainsSecrets(string input);
}
