namespace Lorlato.Client.Sessions;

/// <summary>One question option carried on a <see cref="ChatRow"/>.</summary>
public sealed class ChatChoice
{
    /// <summary>
    /// The value ChatRow.ChosenChoiceId refers to once the question is answered.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    /// <summary>
    /// Optional; ToMessage turns null into an empty description.
    /// </summary>
    public string? Description { get; set; }
}
