/*
 * Shows the designer's tables as draggable boxes on a canvas, with a small dot beside each
 * foreign-key column. Setting Designer calls Rebuild, and so does ending a drag. Rebuild clears
 * the surface and the box lookup, then creates every box and marker from the view model's current
 * positions. Pressing a box selects its table and records where the pointer and the table started.
 * Surface move events then shift that box and report its new position through MoveTable. The
 * release event clears the drag and rebuilds, so the markers follow the moved box. Pressing empty
 * surface clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Lorlato.App.ViewModels;
using Lorlato.Core.Models;

namespace Lorlato.App.Controls;

public partial class ErDiagramCanvas : UserControl
{
    public static readonly StyledProperty<DatabaseDesignerViewModel?> DesignerProperty =
        AvaloniaProperty.Register<ErDiagramCanvas, DatabaseDesignerViewModel?>(nameof(Designer));

    public DatabaseDesignerViewModel? Designer
    {
        get => GetValue(DesignerProperty);
        set => SetValue(DesignerProperty, value);
    }

    /// <summary>
    /// Maps each table to its on-screen box so a drag can move the box directly, without a rebuild
    /// on every pointer move.
    /// </summary>
    private readonly Dictionary<ErTableViewModel, Border> _boxes = [];
    /// <summary>
    /// Non-null only between a press on a box and the next release on the surface. The move handler
    /// and the empty-surface press handler both test it.
    /// </summary>
    private ErTableViewModel? _dragging;
    private Point _dragOrigin;
    private double _dragStartX;
    private double _dragStartY;

    static ErDiagramCanvas()
    {
        DesignerProperty.Changed.AddClassHandler<ErDiagramCanvas>((c, _) => c.Rebuild());
    }

    public ErDiagramCanvas()
    {
        InitializeComponent();

        DiagramSurface.PointerPressed += OnSurfacePressed;
        DiagramSurface.PointerMoved += OnSurfaceMoved;
        DiagramSurface.PointerReleased += OnSurfaceReleased;
    }

    /// <summary>
    /// Rebuilds the displayed boxes from the ViewModel.
    /// </summary>
    public void Rebuild()
    {
        // Both the lookup and the children are cleared, so boxes from an earlier designer or an
        // earlier layout never linger.
        _boxes.Clear();
        DiagramSurface.Children.Clear();

        var designer = Designer;
        if (designer == null)
            return;

        // Table boxes first
        foreach (var table in designer.Tables)
        {
            // Boxes are added before any marker, so markers come later in the child order and draw
            // on top of the boxes.
            DiagramSurface.Children.Add(BuildTableBox(table));
        }

        // Foreign-key markers, added after the boxes
        foreach (var table in designer.Tables)
        {
            foreach (var fk in table.Design.ForeignKeys)
            {
                // Matches the referenced table by name and takes the first match. A foreign key
                // pointing to a table not on the canvas gets no marker.
                var target = designer.Tables.FirstOrDefault(t => t.Name == fk.ReferencesTable);
                if (target == null)
                    continue;

                DiagramSurface.Children.Add(BuildRelationLine(table, fk.Column, target));
            }
        }

        // The hint shows only when the designer has no tables. With a null designer, Rebuild
        // returns earlier and leaves the hint as it was.
        EmptyHint.IsVisible = designer.Tables.Count == 0;
    }

    private Border BuildTableBox(ErTableViewModel table)
    {
        var header = new Border
        {
            Background = new SolidColorBrush(Color.Parse("#58A6FF"), 1.0),
            Padding = new Thickness(8, 4),
            CornerRadius = new CornerRadius(4, 4, 0, 0),
            Child = new TextBlock
            {
                Text = table.Name,
                FontSize = 11,
                FontWeight = FontWeight.Bold,
                Foreground = Brushes.White,
            }
        };

        var columns = new StackPanel();
        foreach (var col in table.Design.Columns)
        {
            var row = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                Margin = new Thickness(8, 2),
            };
            var pk = new TextBlock
            {
                Text = col.IsPrimaryKey ? "🔑" : "  ",
                FontSize = 9,
                Foreground = new SolidColorBrush(Color.Parse("#F5A524"), 1.0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            var name = new TextBlock
            {
                Text = col.Name,
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.Parse("#D0D7DE"), 1.0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            var type = new TextBlock
            {
                Text = col.DataType,
                FontSize = 9,
                Foreground = new SolidColorBrush(Color.Parse("#8B949E"), 1.0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(pk, 0);
            Grid.SetColumn(name, 1);
            Grid.SetColumn(type, 2);
            row.Children.Add(pk);
            row.Children.Add(name);
            row.Children.Add(type);
            columns.Children.Add(row);
        }

        // MinWidth 160 is the same figure BuildRelationLine adds to X when placing markers. Tag
        // keeps the table on the box.
        var box = new Border
        {
            Background = new SolidColorBrush(Color.Parse("#161B22"), 1.0),
            BorderBrush = new SolidColorBrush(Color.Parse("#30363D"), 1.0),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            MinWidth = 160,
            Tag = table,
            Cursor = new Cursor(StandardCursorType.SizeAll),
            Child = new StackPanel
            {
                Children = { header, columns }
            }
        };

        // Per-box drag — single foreground press selects + arms a drag.
        box.PointerPressed += (_, e) =>
        {
            if (Designer != null)
                Designer.SelectedTable = table;
            // Recording the start position of both the pointer and the table lets the move handler
            // work from the total offset rather than summing small steps.
            _dragging = table;
            _dragOrigin = e.GetPosition(DiagramSurface);
            _dragStartX = table.X;
            _dragStartY = table.Y;
            // Capturing on the box keeps move and release events coming while the pointer leaves
            // the box. They bubble up to DiagramSurface, the box's parent, where the drag handlers
            // run.
            e.Pointer?.Capture(box);
        };

        // The box is placed at the table's stored coordinates, so a rebuild after MoveTable draws
        // it where the drag left it.
        Canvas.SetLeft(box, table.X);
        Canvas.SetTop(box, table.Y);

        _boxes[table] = box;

        return box;
    }

    private Control BuildRelationLine(ErTableViewModel from, string column, ErTableViewModel to)
    {
        // A small marker at the source table's right edge, beside the FK
        // column. It surfaces the FK relationship without routing a
        // connector across arbitrary canvas positions.
        var line = new Border
        {
            Background = new SolidColorBrush(Color.Parse("#58A6FF"), 1.0),
            Width = 8,
            Height = 8,
            CornerRadius = new CornerRadius(4),
            IsHitTestVisible = false,
        };

        // The marker's y is the table's Y plus 24, plus 18 per row before the FK column, plus 10.
        // For example, Y=100 with the column at index 2 gives 100+24+36+10 = 170. If the column is
        // not found, FindIndex gives -1, which Math.Max turns into row 0.
        double y = from.Y + 24 + Math.Max(0, from.Design.Columns.FindIndex(c => c.Name == column)) * 18 + 10;
        // The marker sits 160 to the right of the box's left edge, which is the box's minimum
        // width. A wider box puts the marker inside it.
        double x = from.X + 160;

        Canvas.SetLeft(line, x);
        Canvas.SetTop(line, y);

        return line;
    }

    /// <summary>
    /// Clears the selection only when no drag is armed. A press on a box has already set _dragging
    /// by the time this runs, so it keeps the table the box just selected.
    /// </summary>
    private void OnSurfacePressed(object? sender, PointerPressedEventArgs e)
    {
        // Click on empty canvas deselects the active table. Box clicks are
        // handled by each box's own PointerPressed, which runs first in
        // bubbling order.
        if (_dragging == null && Designer != null)
            Designer.SelectedTable = null;
    }

    private void OnSurfaceMoved(object? sender, PointerEventArgs e)
    {
        if (_dragging == null || Designer == null)
            return;

        var pos = e.GetPosition(DiagramSurface);
        // New position = start position + pointer offset. For example, a table starting at X=40,
        // pressed at x=100 and now at x=130, moves to 70.
        double nx = _dragStartX + (pos.X - _dragOrigin.X);
        double ny = _dragStartY + (pos.Y - _dragOrigin.Y);
        // The view model gets every intermediate position. The markers are not moved here and stay
        // at their old place until the release triggers a rebuild.
        Designer.MoveTable(_dragging, nx, ny);

        if (_boxes.TryGetValue(_dragging, out var box))
        {
            Canvas.SetLeft(box, nx);
            Canvas.SetTop(box, ny);
        }
    }

    private void OnSurfaceReleased(object? sender, PointerReleasedEventArgs e)
    {
        // Released on any pointer release over the surface, which also ends a drag begun on a box
        // because that box holds the capture. The markers are drawn again beside the moved box.
        var moved = _dragging != null;
        _dragging = null;
        e.Pointer?.Capture(null);
        if (moved)
            Rebuild();
    }
}
