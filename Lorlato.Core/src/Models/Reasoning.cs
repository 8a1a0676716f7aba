namespace Lorlato.Core.Models;

/// <summary>How much reasoning a model is asked for: thinking on/off/auto and the effort level.</summary>
public sealed class ReasoningSetting
{
    public ThinkingMode Thinking { get; set; } = ThinkingMode.Auto;
    public ReasoningEffort Effort { get; set; } = ReasoningEffort.Medium;

    /// <summary>Badge text: "Off" when thinking is off, else the effort.</summary>
    public string Label => Thinking == ThinkingMode.Off ? "Off" : Effort.ToString();

    public ReasoningSetting Clone() => new() { Thinking = Thinking, Effort = Effort };
}

/// <summary>A per-row reasoning override; a null setting inherits the app-wide one.</summary>
public sealed class ReasoningOverride
{
    public ReasoningSetting? Setting { get; set; }

    public string Badge => Setting?.Label ?? "Inherit";

    public ReasoningSetting Effective(ReasoningSetting appWide) => Resolve(Setting, appWide);

    /// <summary>The tier's own setting wins; otherwise a copy of the app-wide one.</summary>
    public static ReasoningSetting Resolve(ReasoningSetting? tier, ReasoningSetting appWide) => (tier ?? appWide).Clone();
}

/// <summary>Human text for the media a task needs.</summary>
public static class MediaCapability
{
    public static string Label(MediaInputKind kind) => kind switch
    {
        MediaInputKind.Images => "images",
        MediaInputKind.Audio => "audio",
        MediaInputKind.Video => "video",
        MediaInputKind.ImagesAndAudio => "images and audio",
        MediaInputKind.ImagesAndVideo => "images and video",
        MediaInputKind.AudioAndVideo => "audio and video",
        _ => "any media",
    };
}
