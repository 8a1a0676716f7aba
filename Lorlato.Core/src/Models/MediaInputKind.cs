namespace Lorlato.Core.Models;

/// <summary>
/// Generative Media Extension (README §5.3): which input kind a model
/// accepts. "Augmented Models" layer more than one of these.
/// </summary>
public enum MediaInputKind
{
    /// <summary>
    /// Combined values describe models that accept more than one input kind.
    /// </summary>
    Images,
    Audio,
    Video,
    ImagesAndAudio,
    ImagesAndVideo,
    AudioAndVideo,
    Any
}
