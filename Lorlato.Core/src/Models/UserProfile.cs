using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lorlato.Core.Models;

public class UserProfile
{
    /// <summary>
    /// Renders the current copyright line from the template, expanding
    /// <c>{year}</c>, <c>{organization}</c> and <c>{name}</c> placeholders.
    /// </summary>
    public string BuildCopyrightLine(DateTime? now = null)
    {
        // Passing now fixes the year, for example for tests. Otherwise the current UTC year is
        // used.
        var year = (now ?? DateTime.UtcNow).Year;
        // Placeholders match case-insensitively, so {Year} also expands. With an empty
        // Organization, the default template ends in a space that Trim removes.
        return (CopyrightText ?? string.Empty)
            .Replace("{year}", year.ToString(), StringComparison.OrdinalIgnoreCase)
            .Replace("{organization}", Organization ?? string.Empty, StringComparison.OrdinalIgnoreCase)
            .Replace("{name}", FullName ?? string.Empty, StringComparison.OrdinalIgnoreCase)
            .Trim();
    }

    public bool SignOffCommits { get; set; }

    public string ProfileName { get; set; } = "Default";

    public string FullName { get; set; } = string.Empty;

    public string CodeName { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string Organization { get; set; } = string.Empty;

    public string JobTitle { get; set; } = string.Empty;

    public string Website { get; set; } = string.Empty;

    public string Location { get; set; } = string.Empty;

    public string CopyrightText { get; set; } = "Copyright (c) {year} {organization}";

    public string License { get; set; } = "MIT";

    public string DefaultNamespace { get; set; } = string.Empty;

    public string DefaultBranch { get; set; } = "main";

    public string PhotoPath { get; set; } = string.Empty;

    public string AccentColor { get; set; } = "#4C8DFF";

    public string ThemeName { get; set; } = "Amethyst";

    public string Bio { get; set; } = string.Empty;

    public bool AddCopyrightHeaders { get; set; } = true;

    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>Marks the profile in use among the saved ones; UI state, never serialised.</summary>
    [JsonIgnore]
    public bool IsActive { get; set; }

    public string Initials
    {
        get
        {
            // FullName is preferred, and CodeName is used only when FullName is blank.
            var source = !string.IsNullOrWhiteSpace(FullName) ? FullName : CodeName;
            if (string.IsNullOrWhiteSpace(source))
            {
                return "?";
            }

            // Splits on spaces only, so a tab stays inside a word.
            var parts = source.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 1)
            {
                // One word yields its first two letters, e.g. "nova" becomes "NO", and a
                // one-letter word yields just that letter.
                return parts[0].Length >= 2 ? parts[0].Substring(0, 2).ToUpperInvariant() : parts[0].ToUpperInvariant();
            }

            // Several words yield the first letters of the first and last words, so "alpha beta
            // gamma" becomes "AG".
            return $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant();
        }
    }

    public string SummaryLine
    {
        get
        {
            var pieces = new List<string>();
            if (!string.IsNullOrWhiteSpace(Organization))
            {
                pieces.Add(Organization);
            }

            if (!string.IsNullOrWhiteSpace(CodeName))
            {
                pieces.Add(CodeName);
            }

            // For example, Organization "Research Lab" with CodeName "nova" gives "Research Lab -
            // nova".
            return pieces.Count > 0 ? string.Join(" - ", pieces) : "No details yet";
        }
    }
}
