namespace Lorlato.Core.Models;

/// <summary>The eight resize handles around a selected node's bounding box, in canvas-screen space (README §6.2).</summary>
public enum DesignResizeHandle
{
    /// <summary>
    /// None means the pointer is over no handle.
    /// </summary>
    None,
    TopLeft,
    Top,
    TopRight,
    Right,
    BottomRight,
    Bottom,
    BottomLeft,
    Left
}
