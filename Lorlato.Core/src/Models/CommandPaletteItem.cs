namespace Lorlato.Core.Models;

/// <summary>
/// A row in the command palette. It runs a sync action or an async action.
/// </summary>
public class CommandPaletteItem
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
	public string Shortcut { get; set; }
	public string Category { get; set; } = "General";

	/// <summary>
	/// The first letter of the trimmed category, upper-cased, shown as the row's icon; a blank
	/// category shows "?".
	/// </summary>
	public string Monogram => string.IsNullOrWhiteSpace(Category) ? "?" : Category.Trim()[0].ToString().ToUpperInvariant();
    public string Description { get; set; }
    public Action ExecuteAction { get; set; }
    public Func<Task> ExecuteAsyncAction { get; set; }

    // Reasoning override: present only on per-model rows, null everywhere else.
    public ReasoningOverride Reasoning { get; set; }

    // True on rows tied to a model; only those show a reasoning badge.
    public bool UsesModel { get; set; }

    /// <summary>"Inherit"/"Default"/"High"-style badge text for the palette row.</summary>
    public string ReasoningBadge => UsesModel ? Reasoning?.Badge ?? "Inherit" : string.Empty;

    /// <summary>Effective reasoning for executing this row; rows without an override
    /// get a copy of the app-wide setting.</summary>
    public ReasoningSetting EffectiveReasoning(ReasoningSetting appWide)
        => Reasoning?.Effective(appWide) ?? appWide.Clone();

    /// <summary>
    /// When both actions are set, only the synchronous ExecuteAction runs; with neither set, this
    /// does nothing.
    /// </summary>
    public async Task ExecuteAsync()
    {
        if (ExecuteAction != null)
        {
            ExecuteAction();
        }
        else if (ExecuteAsyncAction != null)
        {
            await ExecuteAsyncAction();
        }
    }
}
