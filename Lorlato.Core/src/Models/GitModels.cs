/*
 * Holds the display data for a changed file and for a connected Git hosting account. GitChangeItem
 * turns a file path, change status and line counts into a file name, a folder, a one-letter badge
 * with a color and a diff summary. GitProviderAccount shows its token with only the tail visible.
 * The staged flag and the line counts raise change notifications; the path and status are plain
 * properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.IO;

namespace Lorlato.Core.Models;

public partial class GitChangeItem : ObservableObject
{
    [ObservableProperty]
    public partial bool IsStaged { get; set; }

    public string FilePath { get; set; } = string.Empty;

    /// <summary>
    /// For a path such as "src/app/Main.cs" this gives "Main.cs"; an empty path gives an empty
    /// name.
    /// </summary>
    public string FileName => Path.GetFileName(FilePath);

    /// <summary>
    /// GetDirectoryName can return null, for example for a root path, so null becomes an empty
    /// string and the binding always gets text.
    /// </summary>
    public string DirectoryPath => Path.GetDirectoryName(FilePath) ?? string.Empty;

    public GitChangeStatus Status { get; set; }

    [ObservableProperty]
    public partial int Additions { get; set; }

    [ObservableProperty]
    public partial int Deletions { get; set; }

    /// <summary>
    /// An unrecognised status falls back to the Modified letter, but BadgeColor falls back to grey
    /// for it instead of the Modified color.
    /// </summary>
    public string BadgeText => Status switch
    {
        GitChangeStatus.Modified => "M",
        GitChangeStatus.Added => "A",
        GitChangeStatus.Deleted => "D",
        GitChangeStatus.Renamed => "R",
        GitChangeStatus.Untracked => "U",
        _ => "M"
    };

    public string BadgeColor => Status switch
    {
        GitChangeStatus.Modified => "#E2C08D",
        GitChangeStatus.Added => "#73C991",
        GitChangeStatus.Deleted => "#E5534B",
        GitChangeStatus.Renamed => "#79C0FF",
        GitChangeStatus.Untracked => "#73C991",
        _ => "#8B949E"
    };

    /// <summary>
    /// A zero count is left out: 5 additions and 0 deletions give "+5", and when both are zero the
    /// summary is empty.
    /// </summary>
    public string DiffSummary
    {
        get
        {
            if (Additions > 0 && Deletions > 0)
            {
                return $"+{Additions} -{Deletions}";
            }
            if (Additions > 0)
            {
                return $"+{Additions}";
            }
            if (Deletions > 0)
            {
                return $"-{Deletions}";
            }
            return string.Empty;
        }
    }
}

public class GitProviderAccount : ObservableObject
{
    public string Provider { get; set; } = string.Empty;
    public string HostUrl { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
    public DateTime ConnectedAt { get; set; } = DateTime.UtcNow;

    // Masked version for safe UI display
    public string DisplayToken => string.IsNullOrEmpty(Token) 
        ? string.Empty 
        : "••••••••" + Token[^Math.Min(4, Token.Length)..];

    /// <summary>
    /// DisplayToken puts a fixed mask in front of at most the last four characters of the token, so
    /// a three-character token is shown whole after the mask, and an empty token leaves the
    /// parentheses empty.
    /// </summary>
    public string DisplayText => $"{Username} @ {Provider} ({DisplayToken})";
}
