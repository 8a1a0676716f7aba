/*
 * One piece of a chat message (text, code or image), with the line counts a view needs to show a
 * long code block collapsed behind an expand label.
 */
namespace Lorlato.Core.Models;

public class ChatSegment
{
    public ChatSegmentKind Kind { get; set; }
    public string Content { get; set; } = string.Empty;
    public string Language { get; set; } = string.Empty;
    public string PreviewContent { get; set; } = string.Empty;
    public bool IsCollapsed { get; set; }
    public int LineCount { get; set; }

    /// <summary>
    /// Only the lines past 12 are hidden. A 20-line block hides 8 and reads "Show 8 more lines"; 12
    /// lines or fewer give 0 and an empty label.
    /// </summary>
    public int HiddenLineCount => Math.Max(0, LineCount - 12);

    public string ExpandLabel
        => HiddenLineCount > 0 ? $"Show {HiddenLineCount} more lines" : string.Empty;

    public bool IsText => Kind == ChatSegmentKind.Text;
    public bool IsCode => Kind == ChatSegmentKind.Code;
    public bool IsImage => Kind == ChatSegmentKind.Image;
    /// <summary>
    /// Being an image is not enough to display it: the content must also pass
    /// ChatContentParser.IsDisplayableImage.
    /// </summary>
    public bool IsImageDisplayable => Kind == ChatSegmentKind.Image && ChatContentParser.IsDisplayableImage(Content);
}
