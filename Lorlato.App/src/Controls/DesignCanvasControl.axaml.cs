/*
 * Renders a design document as editable boxes on an Avalonia canvas and turns pointer and
 * drag-and-drop input into editing events for the host. Render rebuilds one box per direct child
 * of the root, or switches to a fixed 80x24 text preview when the adapter is a terminal one. A
 * left press on the surface is hit-tested against Nodes: a hit starts a move or resize through
 * BeginPointerDrag, each move writes X/Y/Width/Height back and raises NodeChanged, and release
 * ends it; a miss starts a marquee drawn on the overlay that raises MarqueeSelection. The
 * alignment guides a move leaves in _activeGuides are painted by DrawOverlay together with the
 * grid and the selection handles.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Lorlato.Core.Models;

namespace Lorlato.App.Controls;

public partial class DesignCanvasControl : UserControl
{
    public const string WidgetDragFormat = "lorlato/widget-type";

    /// <summary>Which adapter to render with.</summary>
    public string Framework { get; set; } = "Avalonia";

    /// <summary>The nodes on the canvas with their bounds, used for hit testing, snapping and marquee selection.</summary>
    public IReadOnlyList<(DesignNode Node, DesignBounds Bounds)> Nodes { get; set; } = Array.Empty<(DesignNode Node, DesignBounds Bounds)>();

    /// <summary>Grid cell size to snap to; 0 turns the grid off.</summary>
    public double GridCellSize { get; set; }

    public DesignCanvasControl()
    {
        InitializeComponent();

        // Drag-and-drop is listened for on the direct and bubble routes, so a drag over or a drop
        // onto any child box still reaches these handlers.
        CanvasSurface.AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble, handledEventsToo: false);
        CanvasSurface.AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble, handledEventsToo: false);
        CanvasSurface.AddHandler(DragDrop.DragLeaveEvent, OnDragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble, handledEventsToo: false);
        // The overlay canvas is cached in a field, and every marquee and overlay drawing method
        // checks it for null before use.
        _overlay = EditingOverlay;

        // Marquee / pointer routing on the outer surface: a press on empty
        // canvas starts a rubber-band selection; a press on a node drags it.
        CanvasSurface.AddHandler(InputElement.PointerPressedEvent, OnSurfacePointerPressed, RoutingStrategies.Tunnel, handledEventsToo: false);
        // The press handler above runs on the tunnel route, so it sees a press before the node
        // wrapper's own handler marks it handled. Move and release listen on the bubble route.
        CanvasSurface.AddHandler(InputElement.PointerMovedEvent, OnSurfacePointerMoved, RoutingStrategies.Bubble, handledEventsToo: false);
        CanvasSurface.AddHandler(InputElement.PointerReleasedEvent, OnSurfacePointerReleased, RoutingStrategies.Bubble, handledEventsToo: false);
    }

    public void Render(DesignDocument document)
    {
        // The document is kept so OnDragLeave can re-render without being given it again.
        _document = document;

        // Terminal adapters get a text preview instead, and the widget canvas is left untouched.
        if (IsTerminalTarget)
        {
            RenderTui(document);
            return;
        }

        CanvasRoot.IsVisible = true;
        TerminalPreview.IsVisible = false;
        // Every render rebuilds the boxes from scratch, so each box's outline reflects the node's
        // selection and hover state at this moment.
        CanvasRoot.Children.Clear();
        if (document?.Root is null)
        {
            HintText.Text = "No design open";
            return;
        }

        HintText.Text = "Drag a widget here";
        // Only the root's direct children get a wrapper box of their own here.
        foreach (var node in document.Root.Children)
        {
            CanvasRoot.Children.Add(BuildNodeBox(node));
        }

        // An empty root would leave a blank surface, so a placeholder line is added in its place.
        if (document.Root.Children.Count == 0)
        {
            CanvasRoot.Children.Add(new TextBlock
            {
                Text = "This design is empty. Drag a widget from the palette to begin.",
                FontSize = 11,
                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#6E7681")),
                Margin = new Thickness(0, 20, 0, 20),
            });
        }
    }

    /// <summary>
    /// Cache for IsTerminalTarget: the Framework value last looked up and the answer that lookup
    /// gave.
    /// </summary>
    private string? _terminalCheckedFor;
    private bool _isTerminal;

    /// <summary>Whether the active adapter is the Console.Out (TUI) target, which is
    /// rendered as a text preview rather than a widget tree.</summary>
    public bool IsTerminalTarget
    {
        get
        {
            // The adapter is looked up again only when Framework differs by ordinal comparison
            // from the cached value. The first read always looks it up, because the cache starts
            // as null. An unknown framework counts as non-terminal.
            if (!string.Equals(_terminalCheckedFor, Framework, StringComparison.Ordinal))
            {
                _terminalCheckedFor = Framework;
                _isTerminal = DesignerAdapters.For(Framework)?.IsTerminal ?? false;
            }
            return _isTerminal;
        }
    }

    /// <summary>Re-render the design as a monospace character preview.
    /// The render is always at 80x24 (a conventional terminal size); what the design
    /// would actually produce at runtime depends on the real terminal dimensions. A
    /// design taller than 24 rows is clipped here and said so.</summary>
    public void RenderTui(DesignDocument document)
    {
        CanvasRoot.IsVisible = false;
        TerminalPreview.IsVisible = true;

        // The preview size is fixed and does not follow the control's real size.
        const int width = 80, height = 24;
        if (document?.Root is null)
        {
            HintText.Text = "No design open";
            TerminalPreview.Text = string.Empty;
            return;
        }

        TerminalPreview.Text = TerminalGridRenderer.Render(document, width, height);
        // The hint says whether rows past the 24th were cut off, as reported by OverflowsHeight
        // for the same height.
        HintText.Text = TerminalGridRenderer.OverflowsHeight(document, height)
            ? $"Terminal preview — 80x24; the design is taller than {height} rows, so the rest is not shown"
            : $"Terminal preview — 80x24, one character per cell";
    }

    private Control BuildNodeBox(DesignNode node)
    {
        // The widget is built from the node, and the Border around it carries the outline, the
        // badge and the node itself in Tag.
        var widget = DesignWidgetRenderer.Build(node);
        var selected = node.IsSelected;
        // Hover is matched by reference, so only this exact node instance shows as hovered.
        var hovered = ReferenceEquals(node, _hoveredNode);
        // Selected takes priority over hovered: blue when selected, amber when only hovered, and
        // no border otherwise.
        var highlighted = selected || hovered;

        var wrapper = new Border
        {
            Padding = new Thickness(2),
            Margin = new Thickness(0, 2, 0, 2),
            Background = Avalonia.Media.Brushes.Transparent,
            BorderBrush = selected ? new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#58A6FF"))
                        : hovered ? new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#F5A524"))
                        : Avalonia.Media.Brushes.Transparent,
            BorderThickness = new Thickness(highlighted ? 2 : 0),
            CornerRadius = new Avalonia.CornerRadius(4),
            Tag = node,
        };

        // A selected node gets a small "Name (Type)" badge stacked above its widget.
        if (selected)
        {
            var body = new StackPanel { Spacing = 2 };
            body.Children.Add(new Border
            {
                Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#58A6FF")),
                CornerRadius = new Avalonia.CornerRadius(3),
                Padding = new Thickness(6, 1),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                Child = new TextBlock { Text = $"{node.Name} ({node.Type})", FontSize = 9, FontWeight = Avalonia.Media.FontWeight.SemiBold, Foreground = Avalonia.Media.Brushes.White },
            });
            body.Children.Add(widget);
            wrapper.Child = body;
        }
        else
        {
            wrapper.Child = widget;
        }

        // A pointer press selects this node, also one the widget under it has handled (a Button's);
        // dragging is driven by the surface handlers.
        wrapper.AddHandler(PointerPressedEvent, (_, args) =>
        {
            // The second argument tells the listener whether Control was held. Marking the event
            // handled keeps it from reaching outer wrappers, so only the nearest node is selected.
            NodeSelected?.Invoke(node, args.KeyModifiers.HasFlag(KeyModifiers.Control));
            args.Handled = true;
        }, handledEventsToo: true);

        // The live document tree is rebuilt on selection, so track hover here and re-apply the
        // outline on this exact instance rather than relying on a re-render.
        wrapper.PointerEntered += (_, _) =>
        {
            // Entering a child box's area can fire again for the same node, so a repeat enter is
            // ignored.
            if (ReferenceEquals(_hoveredNode, node)) return;
            _hoveredNode = node;
            ApplyOutline(wrapper, node);
        };
        wrapper.PointerExited += (_, _) =>
        {
            // Only the node that owns the hover may clear it, so leaving one box does not wipe a
            // hover another box has already taken.
            if (!ReferenceEquals(_hoveredNode, node)) return;
            _hoveredNode = null;
            ApplyOutline(wrapper, node);
        };

        return wrapper;
    }

    /// <summary>Selected wins over hovered. Re-applies onto an already-built box.</summary>
    private void ApplyOutline(Border wrapper, DesignNode node)
    {
        // This repeats the brush choice in BuildNodeBox. The two must stay alike, or a box would
        // change its look between a hover update and the next full render.
        var selected = node.IsSelected;
        var hovered = ReferenceEquals(_hoveredNode, node);
        var highlighted = selected || hovered;
        wrapper.BorderBrush = selected ? new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#58A6FF"))
                             : hovered ? new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#F5A524"))
                             : Avalonia.Media.Brushes.Transparent;
        wrapper.BorderThickness = new Thickness(highlighted ? 2 : 0);
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        // The Copy effect is offered only when a non-blank widget type can be read from the
        // payload. Anything else shows as not droppable.
        e.DragEffects = HasWidgetPayload(e) ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    private void OnDragLeave(object? sender, RoutedEventArgs e)
    {
        // Leaving the canvas drops the hover, and a full re-render removes the amber outline from
        // the last hovered box.
        _hoveredNode = null;
        Render(_document!);
    }

    private void OnDrop(object? sender, DragEventArgs e)
    {
        // A drop with no readable type is ignored and left unhandled.
        var type = ReadWidgetType(e);
        if (string.IsNullOrWhiteSpace(type)) return;

        // Resolve the DEEPEST node under the pointer, so dropping a widget inside a panel encloses it in there
        // rather than at the top level.
        var target = FindNodeUnderPointer(e.Source as Control);
        // The hover is cleared before the event, so a re-render the listener triggers does not
        // show a stale outline.
        _hoveredNode = null;
        // The target is null when the drop lands outside every node box, which stands for a drop
        // at the top level.
        WidgetDropped?.Invoke(type, target);
        e.Handled = true;
    }

    private static string? ReadWidgetType(DragEventArgs e)
    {
        var data = e.DataTransfer;
        if (data is null) return null;

        // Returns the text of the first item that has non-blank text, or null when no item has
        // any.
        foreach (var item in data.Items)
        {
            if (item.TryGetRaw(DataFormat.Text) is string s && !string.IsNullOrWhiteSpace(s)) return s;
        }
        return null;
    }

    private static bool HasWidgetPayload(DragEventArgs e) => !string.IsNullOrWhiteSpace(ReadWidgetType(e));

    private DesignNode? FindNodeUnderPointer(Control? source)
    {
        // Walks up the visual parents from the control under the pointer. The first Tag holding a
        // DesignNode belongs to the nearest enclosing box, so inner boxes win over outer ones. A
        // null source gives null.
        for (var current = source; current is not null; current = current.Parent as Control)
        {
            if (current.Tag is DesignNode node) return node;
        }
        return null;
    }

    /// <summary>
    /// The drop event carries the widget type and the node it landed in, or null for the top level.
    /// </summary>
    public event System.Action<string, DesignNode?>? WidgetDropped;
    public event System.Action<DesignNode, bool>? NodeSelected;
    public event System.Action<DesignNode>? NodeChanged;
    public event System.Action<IReadOnlyList<DesignNode>>? MarqueeSelection;
    public event System.Action<DesignNode>? NodeEditBegan;

    /// <summary>Bounds of a node at design time, read from its X/Y/Width/Height properties with the adapter's defaults as fallback.</summary>
    public static DesignBounds BoundsOf(DesignNode node, DesignerAdapter? adapter = null)
    {
        // Missing position values fall back to 0, and missing size values to the adapter's
        // defaults, or to 120x32 when no adapter is given.
        var x = ReadNumber(node, "X", 0);
        var y = ReadNumber(node, "Y", 0);
        var width = ReadNumber(node, "Width", adapter?.DefaultWidth ?? 120);
        var height = ReadNumber(node, "Height", adapter?.DefaultHeight ?? 32);
        // Size is clamped at zero, so a width that reads as -10 comes back as 0.
        return new DesignBounds(x, y, Math.Max(0, width), Math.Max(0, height));
    }

    private static double ReadNumber(DesignNode node, string key, double fallback) =>
        Lorlato.App.ViewModels.DesignLength.Read(node.GetProperty(key, ""), fallback);

    private void WriteNumber(DesignNode node, string key, double value)
    {
        var adapter = DesignerAdapters.For(Framework);
        // The value is written with at most two decimals using the invariant culture, so 12.5
        // gives "12.5" and 100 gives "100". An adapter can then add its unit suffix; without one
        // the plain number is stored.
        var text = adapter?.FormatLength(value.ToString("0.##", CultureInfo.InvariantCulture), adapter.UnitSuffix ?? string.Empty) ?? value.ToString("0.##", CultureInfo.InvariantCulture);
        node.SetProperty(key, text);
    }

    private Canvas? _overlay;
    private DesignDocument? _document;
    private DesignNode? _hoveredNode;

    /// <summary>Begin an edit on a press. Resize wins over move.</summary>
    public void BeginPointerDrag(DesignNode node, Point position)
    {
        var adapter = DesignerAdapters.For(Framework);
        // When this returns early, the drag flags stay false, so ContinuePointerDrag does nothing
        // and the surface's release leaves state unchanged.
        if (adapter is null || !adapter.UsesAbsolutePositioning) return;  // trees need re-layout, not a pointer move

        var bounds = BoundsOf(node, DesignerAdapters.For(Framework));
        // The start bounds and the press point are kept so every later move is measured from the
        // start, not from the previous move.
        _dragStartBounds = bounds;
        _dragOrigin = position;
        // The 8 passed to HandleAt matches the size of the grips DrawOverlay paints.
        _activeHandle = DesignEditing.HandleAt(bounds, position.X, position.Y, 8);
        _dragNode = node;
        // A press on a handle resizes; a press anywhere else moves the node. Exactly one of the
        // two flags is set.
        _isResizing = _activeHandle != DesignResizeHandle.None;
        _isDragging = !_isResizing;
        NodeEditBegan?.Invoke(node);
    }

    /// <summary>Update on pointer move: resize by the active handle, or move with snapping to neighbours or the grid.</summary>
    public void ContinuePointerDrag(DesignNode node, Point position)
    {
        // Nothing happens unless BeginPointerDrag armed a move or a resize.
        if (!_isDragging && !_isResizing) return;

        // The offset is taken from the press point and applied to the start bounds, so rounding
        // never builds up. With the press at (100,50), the pointer at (130,45) and a start X of
        // 40, the delta is (30,-5) and the new X is 70.
        var deltaX = position.X - _dragOrigin.X;
        var deltaY = position.Y - _dragOrigin.Y;

        DesignBounds target;
        if (_isResizing)
        {
            target = DesignEditing.Resize(_dragStartBounds, _activeHandle, deltaX, deltaY);
        }
        else
        {
            var moved = _dragStartBounds.Offset(deltaX, deltaY);
            // The dragged node is left out of its own snap targets. Each neighbour is labelled by
            // its name, or by its type when the name is blank.
            var neighbours = Nodes.Where(n => !ReferenceEquals(n.Node, node)).Select(n => (n.Bounds, string.IsNullOrWhiteSpace(n.Node.Name) ? n.Node.Type : n.Node.Name)).ToList();
            var threshold = DesignerAdapters.For(Framework)?.SnapThreshold ?? DesignEditing.DefaultSnapThreshold;
            var snapped = DesignEditing.Snap(moved, neighbours, threshold);
            var snappedBounds = snapped.Item1;
            var guides = snapped.Item2;
            // Grid snapping runs after neighbour snapping and has the final say, and it drops that
            // step's guides.
            if (GridCellSize > 0)
            {
                snappedBounds = DesignEditing.SnapToGrid(snappedBounds, GridCellSize);
                guides = Array.Empty<DesignAlignmentGuide>();  // the grid is background, not a per-edit guide
            }
            _activeGuides = guides;
            target = snappedBounds;
        }

        // All four values are written even on a plain move. A move keeps the start size, and a
        // resize can change any of them.
        WriteNumber(node, "X", target.X);
        WriteNumber(node, "Y", target.Y);
        WriteNumber(node, "Width", target.Width);
        WriteNumber(node, "Height", target.Height);
        NodeChanged?.Invoke(node);
    }

    public void EndPointerDrag()
    {
        // _dragNode is left set here; the surface release handler clears it afterwards.
        _isDragging = false;
        _isResizing = false;
        _activeHandle = DesignResizeHandle.None;
        _activeGuides = Array.Empty<DesignAlignmentGuide>();
    }

    public bool IsEditing => _isDragging || _isResizing;
    public bool IsMarquee => _isMarquee;
    public IReadOnlyList<DesignAlignmentGuide> ActiveGuides => _activeGuides;

    private bool _isDragging, _isResizing, _isMarquee;
    private Point _marqueeStart;
    private DesignNode? _dragNode;
    private Border? _marqueeBox;

    // Editing transient state — separate from any committed change
    private Point _dragOrigin;
    private DesignBounds _dragStartBounds;
    private DesignResizeHandle _activeHandle;
    private IReadOnlyList<DesignAlignmentGuide> _activeGuides = Array.Empty<DesignAlignmentGuide>();

    // Canvas-surface pointer routing — empty press starts a marquee, non-empty press drags the hit node.

    private void OnSurfacePointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only the left button starts a drag or a marquee.
        if (!e.GetCurrentPoint(CanvasSurface).Properties.IsLeftButtonPressed) return;
        var point = ToContentPoint(e);

        // The hit test reads each node's bounds from its properties through BoundsOf, not from the
        // Bounds stored in Nodes.
        var hit = HitTestNode(point);
        if (hit is not null)
        {
            BeginPointerDrag(hit, point);
        }
        else
        {
            // The pointer is captured so move and release still arrive when the marquee is dragged
            // past the surface's edge.
            _isMarquee = true;
            _marqueeStart = point;
            e.Pointer?.Capture(CanvasSurface);
        }
    }

    private void OnSurfacePointerMoved(object? sender, PointerEventArgs e)
    {
        var point = ToContentPoint(e);
        if (_isMarquee)
        {
            // The rectangle is built from the press corner and the current point, so the marquee
            // can be dragged in any direction.
            var rect = DesignEditing.Normalise(_marqueeStart.X, _marqueeStart.Y, point.X, point.Y);
            DrawMarquee(rect);
        }
        else if (_dragNode is not null)
        {
            // _dragNode is set only by BeginPointerDrag on absolute-positioning adapters, so moves
            // on other adapters drag nothing.
            ContinuePointerDrag(_dragNode, point);
        }
    }

    private void OnSurfacePointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (_isMarquee)
        {
            var point = ToContentPoint(e);
            var rect = DesignEditing.Normalise(_marqueeStart.X, _marqueeStart.Y, point.X, point.Y);
            // The marquee state and its drawn box are removed before selecting, so the listener
            // sees a clean overlay.
            _isMarquee = false;
            ClearMarquee();
            // A marquee no more than 3 units wide and 3 tall counts as a click on empty canvas and
            // selects nothing. A 3x2 rectangle is ignored, while a 4x1 one still selects.
            if (rect.Width > 3 || rect.Height > 3)
            {
                var hits = DesignEditing.MarqueeSelect(Nodes.Select(n => n.Node).ToList(), rect, n => BoundsOf(n, DesignerAdapters.For(Framework)));
                MarqueeSelection?.Invoke(hits);
            }
            // Releases the capture taken at press time.
            e.Pointer?.Capture(null);
        }
        else if (_dragNode is not null)
        {
            // Ends the move or resize and forgets the node, so later pointer moves without a press
            // do nothing.
            EndPointerDrag();
            _dragNode = null;
        }
    }

    /// <summary>The point in CanvasRoot's coordinate space — the same space Nodes' bounds are defined in.</summary>
    private Point ToContentPoint(PointerEventArgs e) => e.GetPosition(CanvasRoot);

    private DesignNode? HitTestNode(Point position) => DesignEditing.HitTest(Nodes.Select(n => n.Node).ToList(), position.X, position.Y, n => BoundsOf(n, DesignerAdapters.For(Framework)));

    private void DrawMarquee(DesignBounds marquee)
    {
        if (_overlay is null) return;
        // Each pointer move replaces the previous marquee box instead of resizing it.
        if (_marqueeBox is not null) { _overlay.Children.Remove(_marqueeBox); _marqueeBox = null; }
        // The box has a minimum size of 1 so a zero-size rectangle still shows, and it ignores hit
        // tests so it never takes pointer input from the surface.
        _marqueeBox = new Border
        {
            Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.FromArgb(28, 88, 166, 255)),
            BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#58A6FF")),
            BorderThickness = new Thickness(1),
            Width = Math.Max(1, marquee.Width),
            Height = Math.Max(1, marquee.Height),
            IsHitTestVisible = false
        };
        Canvas.SetLeft(_marqueeBox, marquee.X);
        Canvas.SetTop(_marqueeBox, marquee.Y);
        _overlay.Children.Add(_marqueeBox);
    }

    private void ClearMarquee()
    {
        if (_overlay is null || _marqueeBox is null) return;
        _overlay.Children.Remove(_marqueeBox);
        _marqueeBox = null;
    }

    /// <summary>Paint the editing-overlay layer from the current state. The grid is always painted when
    /// a grid is armed (it is the snap target, so it is what a drag aligns to); alignment guides and
    /// the selection highlight are transient and cleared each call.</summary>
    public void DrawOverlay(DesignNode? selected, DesignBounds? selectionBounds)
    {
        // Everything on the overlay, marquee box included, is cleared and repainted from state on
        // each call.
        _overlay?.Children.Clear();
        if (_overlay is null) return;

        // The grid is skipped until the overlay has been laid out with a non-zero size.
        if (GridCellSize > 0 && _overlay.Bounds.Width > 0 && _overlay.Bounds.Height > 0)
        {
            var gridBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.FromArgb(36, 88, 166, 255));
            var cell = GridCellSize;
            // Keep the rendered line count bounded as the adapter's default grid gets finer.
            var everyNthRuler = cell >= 16 ? 1 : cell >= 8 ? 2 : 4;
            for (var x = 0d; x <= _overlay.Bounds.Width; x += cell)
            {
                var line = new Border { Width = 1, Height = _overlay.Bounds.Height, Background = gridBrush, IsHitTestVisible = false };
                Canvas.SetLeft(line, x); Canvas.SetTop(line, 0);
                _overlay.Children.Add(line);
                // The line's index is recovered by rounding x over the cell size. With a cell of
                // 8, lines at 0, 8, 16 and 24 have indices 0 to 3, so only 0 and 16 are labelled.
                if ((long)Math.Round(x / cell) % everyNthRuler == 0)
                {
                    var top = new Border { Width = 1, Height = 8, Background = gridBrush, IsHitTestVisible = false };
                    Canvas.SetLeft(top, x); Canvas.SetTop(top, 0);
                    _overlay.Children.Add(top);
                    var label = new TextBlock { Text = FormatRuler(x), FontSize = 8, Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.FromArgb(140, 88, 166, 255)), IsHitTestVisible = false, Margin = new Thickness(2, 10, 0, 0) };
                    // The label is moved 6 to the left so it sits roughly centred on its tick.
                    Canvas.SetLeft(label, x - 6); Canvas.SetTop(label, 0);
                    _overlay.Children.Add(label);
                }
            }
            for (var y = 0d; y <= _overlay.Bounds.Height; y += cell)
            {
                var line = new Border { Width = _overlay.Bounds.Width, Height = 1, Background = gridBrush, IsHitTestVisible = false };
                Canvas.SetLeft(line, 0); Canvas.SetTop(line, y);
                _overlay.Children.Add(line);
                if ((long)Math.Round(y / cell) % everyNthRuler == 0)
                {
                    var left = new Border { Width = 8, Height = 1, Background = gridBrush, IsHitTestVisible = false };
                    Canvas.SetLeft(left, 0); Canvas.SetTop(left, y);
                    _overlay.Children.Add(left);
                    var label = new TextBlock { Text = FormatRuler(y), FontSize = 8, Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.FromArgb(140, 88, 166, 255)), IsHitTestVisible = false, Margin = new Thickness(10, 0, 0, 0) };
                    Canvas.SetLeft(label, 0); Canvas.SetTop(label, y - 3);
                    _overlay.Children.Add(label);
                }
            }
        }

        var guideBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#F5A524"));
        // Guides are the ones the last ContinuePointerDrag left. A vertical guide is a 1-wide bar
        // at x = Position running from From to To, and a horizontal guide is the mirror of that.
        foreach (var guide in _activeGuides)
        {
            var marker = new Border
            {
                Background = guideBrush,
                Width = guide.Orientation == DesignGuideOrientation.Vertical ? 1 : Math.Max(1, guide.To - guide.From),
                Height = guide.Orientation == DesignGuideOrientation.Vertical ? Math.Max(1, guide.To - guide.From) : 1,
                IsHitTestVisible = false
            };
            Canvas.SetLeft(marker, guide.Orientation == DesignGuideOrientation.Vertical ? guide.Position : guide.From);
            Canvas.SetTop(marker, guide.Orientation == DesignGuideOrientation.Vertical ? guide.From : guide.Position);
            _overlay.Children.Add(marker);
        }

        // Without both a node and its bounds, only the grid and the guides are painted.
        if (selected is null || selectionBounds is null) return;
        var adapter = DesignerAdapters.For(Framework);
        // Handles are fixed 8px boxes centred on the corners and edge midpoints of the node's rect.
        var bounds = selectionBounds.Value;

        var highlight = new Border
        {
            BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#58A6FF")),
            BorderThickness = new Thickness(1),
            Width = Math.Max(1, bounds.Width),
            Height = Math.Max(1, bounds.Height),
            IsHitTestVisible = false
        };
        Canvas.SetLeft(highlight, bounds.X);
        Canvas.SetTop(highlight, bounds.Y);
        _overlay.Children.Add(highlight);

        // Resize handles only on adapters that position nodes absolutely.
        if (!(adapter?.UsesAbsolutePositioning ?? false)) return;

        // Eight grips: four corners and four edge midpoints, each with a matching resize cursor.
        foreach (var (handle, cx, cy) in new[]
        {
            (DesignResizeHandle.TopLeft, bounds.X, bounds.Y), (DesignResizeHandle.Top, bounds.CenterX, bounds.Y), (DesignResizeHandle.TopRight, bounds.Right, bounds.Y),
            (DesignResizeHandle.Right, bounds.Right, bounds.CenterY), (DesignResizeHandle.BottomRight, bounds.Right, bounds.Bottom), (DesignResizeHandle.Bottom, bounds.CenterX, bounds.Bottom),
            (DesignResizeHandle.BottomLeft, bounds.X, bounds.Bottom), (DesignResizeHandle.Left, bounds.X, bounds.CenterY)
        })
        {
            var grip = new Border
            {
                Width = 8,
                Height = 8,
                Background = Avalonia.Media.Brushes.White,
                BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#58A6FF")),
                BorderThickness = new Thickness(1),
                Cursor = new Cursor(handle switch { DesignResizeHandle.Top or DesignResizeHandle.Bottom => StandardCursorType.SizeNorthSouth, DesignResizeHandle.Left or DesignResizeHandle.Right => StandardCursorType.SizeWestEast, DesignResizeHandle.TopLeft or DesignResizeHandle.BottomRight => StandardCursorType.TopLeftCorner, _ => StandardCursorType.TopRightCorner }),
                IsHitTestVisible = false
            };
            // Offsetting by half of the 8-unit grip centres it on its point.
            Canvas.SetLeft(grip, cx - 4); Canvas.SetTop(grip, cy - 4);
            _overlay.Children.Add(grip);
        }
    }

    /// <summary>
    /// Rounds to a whole number for ruler labels, so 39.6 shows as "40".
    /// </summary>
    private static string FormatRuler(double value) => ((long)Math.Round(value)).ToString();
}
