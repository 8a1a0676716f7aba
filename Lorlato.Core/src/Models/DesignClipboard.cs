namespace Lorlato.Core.Models;

/// <summary>
/// Holds a design node that was cut or copied, shared by all design panes.
///
/// Also carries an optional list of nodes so a copy of a multi-selection
/// (e.g. two buttons) can be pasted back as several nodes.
/// </summary>
public static class DesignClipboard
{
    private static DesignNode? _content;
    private static IReadOnlyList<DesignNode>? _group;

    public static bool HasContent => _content is not null || (_group is { Count: > 0 });

    public static void Copy(DesignNode node)
    {
        _content = node.DeepClone();
        _group = null;
    }

    public static void CopyMany(IReadOnlyList<DesignNode> nodes)
    {
        _group = nodes.Select(n => n.DeepClone()).ToList();
        _content = null;
    }

    public static DesignNode? Paste()
    {
        var target = _content?.DeepClone() ?? _group?.FirstOrDefault()?.DeepClone();
        return target;
    }

    public static IReadOnlyList<DesignNode>? PasteMany()
    {
        if (_group is { Count: > 0 })
            return _group.Select(n => n.DeepClone()).ToList();
        return _content is null ? null : new[] { _content.DeepClone() };
    }

    public static void Clear() { _content = null; _group = null; }
}
