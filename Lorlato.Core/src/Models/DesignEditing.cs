namespace Lorlato.Core.Models;

/* Editing geometry and hit-testing for the visual designer: resize grips with a
 * minimum size, per-axis snapping to sibling edges/centres and to the grid, guide
 * lines, marquee selection that intersects, flow insertion-index math, group move,
 * and Z-order up/down/front/back within a sibling list.
 *
 * Everything works over geometry the caller already knows, so it is testable off
 * the UI thread. */

/// <summary>Axis-aligned screen rectangle (design units, top-left origin).</summary>
public readonly record struct DesignBounds(double X, double Y, double Width, double Height)
{
    public double Right => X + Width;
    public double Bottom => Y + Height;
    public double CenterX => X + Width / 2;
    public double CenterY => Y + Height / 2;
    public bool IsEmpty => Width <= 0 || Height <= 0;

    public DesignBounds Offset(double dx, double dy) => this with { X = X + dx, Y = Y + dy };

    public bool Contains(double px, double py)
        => px >= X && px <= Right && py >= Y && py <= Bottom;

    /// <summary>True when the rectangles overlap at all (marquee “touches” semantics).</summary>
    public bool IntersectsWith(DesignBounds other)
        => !(other.X > Right || other.Right < X || other.Y > Bottom || other.Bottom < Y);

    /// <summary>Euclidean distance between two rectangles, null when they overlap
    /// or touch. Per-axis gap clamped at zero then combined, so a diagonal
    /// separation reads as the straight-line distance between the nearest
    /// corner/edge pair.</summary>
    public double? DistanceTo(DesignBounds other)
    {
        if (IntersectsWith(other))
            return null;

        double dx = Math.Max(0, Math.Max(X - other.Right, other.X - Right));
        double dy = Math.Max(0, Math.Max(Y - other.Bottom, other.Y - Bottom));

        return Math.Sqrt(dx * dx + dy * dy);
    }
}

/// <summary>Direction of a snap guide line.</summary>
public enum DesignGuideOrientation
{
    /// <summary>A vertical line, aligning left/centre/right edges.</summary>
    Vertical,

    /// <summary>A horizontal line, aligning top/middle/bottom edges.</summary>
    Horizontal
}

/// <summary>
/// A snap guide line in <b>design</b> coordinates. <paramref name="From"/> and
/// <paramref name="To"/> span the combined extent of the widget being dragged and the sibling it
/// lined up with along the perpendicular axis.
/// <paramref name="AlignedWith"/> names the sibling that matched and the edge/centre that
/// did (e.g. "Panel 2 centre to this left").
/// </summary>
public sealed record DesignAlignmentGuide(
    DesignGuideOrientation Orientation, double Position, string AlignedWith,
    double From, double To);

/// <summary>
/// Pure editing geometry + hit-testing for the visual designer, so the UI layer
/// is pure input/visual wiring over tested logic.
/// </summary>
public static class DesignEditing
{
    /// <summary>How close a drag must get to a sibling edge/centre
    /// before per-axis snapping engages.</summary>
    public const double DefaultSnapThreshold = 6.0;

    /// <summary>A widget can never be resized smaller than this on either axis.</summary>
    public const double MinimumSize = 8.0;

    /// <summary>Every node whose bounds <i>intersect</i> the marquee rectangle (touches
    /// count) rather than only fully-enclosed ones, in the order of the given list.</summary>
    public static IReadOnlyList<DesignNode> MarqueeSelect(
        IReadOnlyList<DesignNode> nodesFrontToBack, DesignBounds marquee,
        Func<DesignNode, DesignBounds> boundsOf)
    {
        var hits = new List<DesignNode>();
        foreach (var node in nodesFrontToBack)
        {
            if (boundsOf(node).IntersectsWith(marquee)) hits.Add(node);
        }
        return hits;
    }

    /// <summary>Normalises two drag corners into a positive-size rectangle.</summary>
    public static DesignBounds Normalise(double ax, double ay, double bx, double by)
        => new(Math.Min(ax, bx), Math.Min(ay, by), Math.Abs(bx - ax), Math.Abs(by - ay));

    /// <summary>Which resize grip (if any) is under the given point, for a widget with the
    /// given bounds; eight grips (corners plus edges).</summary>
    public static DesignResizeHandle HandleAt(DesignBounds bounds, double px, double py, double gripSize = 8.0)
    {
        double grip = gripSize / 2;
        bool left = Math.Abs(px - bounds.X) <= grip;
        bool right = Math.Abs(px - bounds.Right) <= grip;
        bool top = Math.Abs(py - bounds.Y) <= grip;
        bool bottom = Math.Abs(py - bounds.Bottom) <= grip;
        bool insideX = px >= bounds.X - grip && px <= bounds.Right + grip;
        bool insideY = py >= bounds.Y - grip && py <= bounds.Bottom + grip;
        if (!insideX || !insideY) return DesignResizeHandle.None;

        if (left && top) return DesignResizeHandle.TopLeft;
        if (right && top) return DesignResizeHandle.TopRight;
        if (right && bottom) return DesignResizeHandle.BottomRight;
        if (left && bottom) return DesignResizeHandle.BottomLeft;
        if (top) return DesignResizeHandle.Top;
        if (bottom) return DesignResizeHandle.Bottom;
        if (left) return DesignResizeHandle.Left;
        if (right) return DesignResizeHandle.Right;
        return DesignResizeHandle.None;
    }

    /// <summary>Applies a design-unit drag delta to an original bounds per the grabbed
    /// handle, preventing the opposite edge from crossing and clamping the resulting size
    /// to <see cref="MinimumSize"/> on either axis. Only the edges the handle grabs
    /// move; an edge handle (<see cref="DesignResizeHandle.Left"/> and the like)
    /// resizes exactly one axis, leaving the other untouched.</summary>
    public static DesignBounds Resize(
        DesignBounds start, DesignResizeHandle handle,
        double dx, double dy)
    {
        if (handle == DesignResizeHandle.None) return start;

        double left = start.X, top = start.Y;
        double right = start.Right, bottom = start.Bottom;

        bool movesLeft = handle is DesignResizeHandle.TopLeft or DesignResizeHandle.Left or DesignResizeHandle.BottomLeft;
        bool movesRight = handle is DesignResizeHandle.TopRight or DesignResizeHandle.Right or DesignResizeHandle.BottomRight;
        bool movesTop = handle is DesignResizeHandle.TopLeft or DesignResizeHandle.Top or DesignResizeHandle.TopRight;
        bool movesBottom = handle is DesignResizeHandle.BottomLeft or DesignResizeHandle.Bottom or DesignResizeHandle.BottomRight;

        if (movesLeft) left = Math.Min(left + dx, right - MinimumSize);
        if (movesRight) right = Math.Max(right + dx, left + MinimumSize);
        if (movesTop) top = Math.Min(top + dy, bottom - MinimumSize);
        if (movesBottom) bottom = Math.Max(bottom + dy, top + MinimumSize);

        return new DesignBounds(left, top, right - left, bottom - top);
    }

    /// <summary>
    /// <b>Per-axis</b> snap of <paramref name="moving"/>'s left/centre/right (and top/middle/bottom)
    /// to every sibling's, with guide lines. Snapping each axis independently lets a widget line up
    /// horizontally with one sibling while it lines up vertically with another at the same time.
    /// Each guide's <see cref="DesignAlignmentGuide.AlignedWith"/> names the sibling (see
    /// <paramref name="others"/> labels) and which of its edges/centre matched this one's edge/centre.
    /// The guide's <c>[From..To]</c> perpendicular span covers the combined extent of the moving
    /// widget and the matched sibling.
    /// </summary>
    public static (DesignBounds Snapped, IReadOnlyList<DesignAlignmentGuide> Guides) Snap(
        DesignBounds moving, IReadOnlyList<(DesignBounds Bounds, string Label)> others,
        double threshold = DefaultSnapThreshold)
    {
        var guides = new List<DesignAlignmentGuide>();
        if (others.Count == 0) return (moving, guides);

        double dx = 0, dy = 0;
        double bestX = double.MaxValue, bestY = double.MaxValue;

        DesignGuideOrientation vertical = DesignGuideOrientation.Vertical;
        DesignGuideOrientation horizontal = DesignGuideOrientation.Horizontal;
        DesignAlignmentGuide? bestVerticalGuide = null;
        DesignAlignmentGuide? bestHorizontalGuide = null;

        var movingHorizontal = new[] { (moving.X, "left"), (moving.CenterX, "centre"), (moving.Right, "right") };
        var movingVertical = new[] { (moving.Y, "top"), (moving.CenterY, "middle"), (moving.Bottom, "bottom") };
        foreach (var (sibling, label) in others)
        {
            var siblingHorizontal = new[] { (sibling.X, "left"), (sibling.CenterX, "centre"), (sibling.Right, "right") };
            var siblingVertical = new[] { (sibling.Y, "top"), (sibling.CenterY, "middle"), (sibling.Bottom, "bottom") };

            foreach (var (movingPos, movingEdge) in movingHorizontal)
                foreach (var (siblingPos, siblingEdge) in siblingHorizontal)
                {
                    double distance = Math.Abs(movingPos - siblingPos);
                    if (distance <= threshold && distance < bestX)
                    {
                        bestX = distance;
                        dx = siblingPos - movingPos;
                        bestVerticalGuide = new DesignAlignmentGuide(
                            vertical, siblingPos, $"{label} {siblingEdge} to this {movingEdge}",
                            Math.Min(moving.Y, sibling.Y), Math.Max(moving.Bottom, sibling.Bottom));
                    }
                }

            foreach (var (movingPos, movingEdge) in movingVertical)
                foreach (var (siblingPos, siblingEdge) in siblingVertical)
                {
                    double distance = Math.Abs(movingPos - siblingPos);
                    if (distance <= threshold && distance < bestY)
                    {
                        bestY = distance;
                        dy = siblingPos - movingPos;
                        bestHorizontalGuide = new DesignAlignmentGuide(
                            horizontal, siblingPos, $"{label} {siblingEdge} to this {movingEdge}",
                            Math.Min(moving.X, sibling.X), Math.Max(moving.Right, sibling.Right));
                    }
                }
        }

        var snapped = moving.Offset(bestX == double.MaxValue ? 0 : dx, bestY == double.MaxValue ? 0 : dy);
        if (bestVerticalGuide is not null) guides.Add(bestVerticalGuide);
        if (bestHorizontalGuide is not null) guides.Add(bestHorizontalGuide);
        return (snapped, guides);
    }

    /// <summary>Rounds a single coordinate to the nearest <paramref name="cellSize"/>
    /// multiple. A non-positive cell size disables snapping.</summary>
    public static double SnapToGridLine(double value, double cellSize)
        => cellSize <= 0 ? value : Math.Round(value / cellSize) * cellSize;

    /// <summary>Snaps a whole rectangle's position and size to the grid. A
    /// non-positive cell size disables snapping.</summary>
    public static DesignBounds SnapToGrid(DesignBounds bounds, double cellSize)
        => cellSize <= 0 ? bounds
        : new(SnapToGridLine(bounds.X, cellSize), SnapToGridLine(bounds.Y, cellSize),
              Math.Max(MinimumSize, SnapToGridLine(bounds.Width, cellSize)),
              Math.Max(MinimumSize, SnapToGridLine(bounds.Height, cellSize)));

    /// <summary>The last node in the list whose bounds contain the given point, or null
    /// when none does.</summary>
    public static DesignNode? HitTest(
        IReadOnlyList<DesignNode> nodesFrontToBack, double px, double py,
        Func<DesignNode, DesignBounds> boundsOf)
    {
        for (int i = nodesFrontToBack.Count - 1; i >= 0; i--)
        {
            if (boundsOf(nodesFrontToBack[i]).Contains(px, py)) return nodesFrontToBack[i];
        }
        return null;
    }

    /// <summary>Moves a node one step forward (toward the front/end) or backward (toward
    /// the back/start) within its sibling list, returning whether it actually moved.</summary>
    public static bool MoveInOrder(IList<DesignNode> siblings, DesignNode node, bool forward)
    {
        int index = siblings.IndexOf(node);
        if (index < 0) return false;
        int target = forward ? index + 1 : index - 1;
        if (target < 0 || target >= siblings.Count) return false;
        siblings.RemoveAt(index);
        siblings.Insert(target, node);
        return true;
    }

    /// <summary>True when <paramref name="node"/> is already at the front (<paramref name="front"/>
    /// true, the last index) or back (the first index) of its sibling list, so a caller can dim or
    /// disable a send-to-front/back command that has nowhere left to go rather than offering a
    /// no-op. False when the node is not in the list.</summary>
    public static bool IsAtExtreme(IList<DesignNode> siblings, DesignNode node, bool front)
    {
        int index = siblings.IndexOf(node);
        if (index < 0) return false;
        return front ? index == siblings.Count - 1 : index == 0;
    }

    /// <summary>Moves a node to the very front (end) or very back (start) of its sibling
    /// list in one step, the complement of the one-step-at-a-time
    /// <see cref="MoveInOrder"/>.</summary>
    public static bool MoveToExtreme(IList<DesignNode> siblings, DesignNode node, bool toFront)
    {
        int index = siblings.IndexOf(node);
        if (index < 0) return false;
        siblings.RemoveAt(index);
        if (toFront) siblings.Add(node);
        else siblings.Insert(0, node);
        return true;
    }

    /// <summary>True when a drag into <paramref name="container"/> is valid: the container
    /// takes children at all (per <see cref="DesignerToolbox.TakesChildren"/>), and — when
    /// <paramref name="beingMoved"/> and a <paramref name="searchRoot"/> tree to walk up are
    /// given — it is not the dragged node itself or any of its own descendants.</summary>
    public static bool CanDropInto(DesignNode container, DesignNode? beingMoved, string framework, DesignNode? searchRoot = null)
    {
        if (!DesignerToolbox.TakesChildren(container.Type, framework)) return false;
        if (beingMoved is null) return true;

        for (DesignNode? ancestor = container; ancestor is not null; ancestor = FindParentOf(ancestor, searchRoot))
        {
            if (ReferenceEquals(ancestor, beingMoved)) return false;
        }
        return true;
    }

    /// <summary>The container node whose <see cref="DesignNode.Children"/> holds
    /// <paramref name="node"/>, anywhere in <paramref name="searchRoot"/>'s tree.</summary>
    public static DesignNode? FindParentOf(DesignNode node, DesignNode? searchRoot)
    {
        if (searchRoot is null) return null;
        foreach (var candidate in searchRoot.Flatten())
        {
            if (candidate.Children.Contains(node)) return candidate;
        }
        return null;
    }

    /// <summary>For a flow container, the insertion index for a drop at the given point: the
    /// first child whose centre lies past the drop point, or the child count when none does.</summary>
    public static int FlowInsertionIndex(IReadOnlyList<DesignBounds> children, double px, double py, bool vertical)
    {
        if (children.Count == 0) return 0;
        for (int i = 0; i < children.Count; i++)
        {
            double center = vertical ? children[i].CenterY : children[i].CenterX;
            double cursor = vertical ? py : px;
            if (cursor < center) return i;
        }
        return children.Count;
    }

    /// <summary>Moves a group of <paramref name="starts"/> bounds by a common drag delta,
    /// keeping their relative layout intact.</summary>
    public static IReadOnlyList<DesignBounds> GroupMove(IReadOnlyList<DesignBounds> starts, double dx, double dy)
    {
        var moved = new DesignBounds[starts.Count];
        for (int i = 0; i < starts.Count; i++) moved[i] = starts[i].Offset(dx, dy);
        return moved;
    }
}
