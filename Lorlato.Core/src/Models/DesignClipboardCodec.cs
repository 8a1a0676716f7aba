using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lorlato.Core.Models;

/* Cut/copy/paste payload for the visual designer: lift a DesignNode subtree to and
 * from the clipboard as JSON, wrapped in a marker envelope so Lorlato can tell
 * its own payload apart from any other text or JSON on the clipboard. The UI layer
 * owns the actual clipboard access; this type owns the payload format and is
 * testable. */

/// <summary>
/// Serialises a <see cref="DesignNode"/> subtree to and from the clipboard as a marked JSON envelope,
/// deep-copies pasted nodes, and refuses to decode anything that is not an Lorlato design payload.
/// </summary>
public static class DesignClipboardCodec
{
    /// <summary>The envelope marker; guards against decoding unrelated JSON or text as a design node.</summary>
    public const string Marker = "lorlato-design";

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = false,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    private sealed class Envelope
    {
        // Single-node payload, written by Encode(DesignNode).
        [JsonPropertyName("widget")] public DesignNode? Widget { get; set; }
        // Collection payload — what Encode(IEnumerable<DesignNode>) writes, so a
        // multi-selection copy round-trips to paste.
        [JsonPropertyName("widgets")] public List<DesignNode>? Widgets { get; set; }
        [JsonPropertyName("marker")] public string Marker { get; set; } = string.Empty;
    }

    /// <summary>The serialised, pretty-print-free JSON string for one node subtree.</summary>
    public static string Encode(DesignNode widget)
        => JsonSerializer.Serialize(new Envelope { Widget = widget.DeepClone(), Marker = DesignClipboardCodec.Marker }, JsonOptions);

    /// <summary>
    /// Serialises several node subtrees (a multi-selection copy) into one marked JSON envelope
    /// under <see cref="Envelope.Widgets"/>, so the whole selection travels as a single clipboard
    /// payload.
    /// </summary>
    public static string Encode(IEnumerable<DesignNode> widgets)
    {
        var clones = widgets.Select(w => w.DeepClone()).ToList();
        return JsonSerializer.Serialize(new Envelope { Widgets = clones, Marker = DesignClipboardCodec.Marker }, JsonOptions);
    }

    /// <summary>
    /// A deep copy of the node subtree encoded in <paramref name="text"/> (the first one of a
    /// collection payload), or <see langword="null"/> when the text is not an Lorlato design payload,
    /// so pasting unrelated clipboard content (plain text, another app's JSON) can never raise.
    /// </summary>
    public static DesignNode? Decode(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        try
        {
            var envelope = JsonSerializer.Deserialize<Envelope>(text, JsonOptions);
            if (envelope?.Marker != Marker) return null;
            if (envelope.Widgets is { Count: > 0 } widgets) return widgets[0].DeepClone();
            return envelope.Widget?.DeepClone();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Deep copies of every node subtree encoded in <paramref name="text"/>:
    /// the whole <see cref="Envelope.Widgets"/> collection when present, otherwise the single-node
    /// <see cref="Envelope.Widget"/> form as a one-element list, or
    /// <see langword="null"/> when the text is not an Lorlato design payload (the same robustness
    /// contract as <see cref="Decode"/>, which only ever returns the first).
    /// </summary>
    public static IReadOnlyList<DesignNode>? DecodeMany(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        try
        {
            var envelope = JsonSerializer.Deserialize<Envelope>(text, JsonOptions);
            if (envelope?.Marker != Marker) return null;
            if (envelope.Widgets is { Count: > 0 })
                return envelope.Widgets.Select(w => w.DeepClone()).ToList();
            return envelope.Widget is null ? null : new[] { envelope.Widget.DeepClone() };
        }
        catch
        {
            return null;
        }
    }
}
