namespace Lorlato.App.ViewModels;

/// <summary>
/// A single diagnostic check result with status and detail.
/// </summary>
public class DiagnosticResult
{
    public string Feature { get; set; } = string.Empty;
    public string Check { get; set; } = string.Empty;
    public string Status { get; set; } = "Pass"; // Pass, Warn, Fail
    public string Detail { get; set; } = string.Empty;

    /// <summary>
    /// Any status other than "Pass" or "Warn" falls through to the fail colour, including an
    /// unknown or misspelled one. IsFail, however, matches only the exact string "Fail".
    /// </summary>
    public string StatusColor => Status switch
    {
        "Pass" => "#23D18B",
        "Warn" => "#F5A524",
        _ => "#F85149"
    };

    public bool IsFail => Status == "Fail";
    public bool IsWarn => Status == "Warn";
    public bool IsPass => Status == "Pass";
}
