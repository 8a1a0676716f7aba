/*
 * Exercises the designer's document model: undo and redo of edits, reversible commands, the JSON
 * form of a document, clipboard encoding, canvas geometry and reordering of children. Each test
 * starts from its own document built by Document(), so the only state shared between tests is the
 * static DesignClipboard. In the undo tests each change is made on the tree by hand and then
 * recorded, and the assertions read the tree after Undo and Redo to show what each edit restores.
 */
using System.Text.Json;
using Lorlato.Core.Models;
using Xunit;

namespace Lorlato.Tests.Core;

public class DesignTests
{
    /// <summary>
    /// Every test starts from a root with exactly one child, a Button whose Text is "Ok"; later
    /// assertions rely on that child count of 1 and on "Ok" as the starting Text.
    /// </summary>
    private static (DesignDocument Doc, DesignNode Button) Document()
    {
        var doc = new DesignDocument();
        var button = new DesignNode { Type = "Button", Name = "Ok" };
        button.SetProperty("Text", "Ok");
        doc.InsertNode(button);
        return (doc, button);
    }

    [Fact]
    public void Edits_are_undone_and_redone_in_order_and_a_new_edit_drops_the_redo_list()
    {
        var (doc, button) = Document();
        var stack = new DesignUndoStack();
        // Snapshots are taken on each side of the X change, so IsMeaningful is true here (X went
        // from unset to "40") and false at the end, where nothing has moved since "after" was
        // captured.
        var before = MoveResizeEdit.Capture(button);
        button.SetProperty("X", "40");
        var after = MoveResizeEdit.Capture(button);
        Assert.True(MoveResizeEdit.IsMeaningful(before, after));
        stack.Record(new MoveResizeEdit(button, before, after, "Move Button"));
        var label = new DesignNode { Type = "TextBlock" };
        // The label is added by applying the edit directly; an equivalent edit is then recorded so
        // the stack has an add to undo.
        new AddWidgetEdit(doc.Root, label, 0, "Add Label").Apply(doc);
        stack.Record(new AddWidgetEdit(doc.Root, label, 0, "Add Label"));

        // Undo runs newest first: the first call takes the label off the root, the second puts X
        // back, which leaves "Move Button" as the next redo.
        Assert.True(stack.Undo(doc) && stack.Undo(doc));
        // An unset property reads as an empty string, and the root is back to the single button.
        Assert.Equal(("", 1, "Move Button"), (button.GetProperty("X"), doc.Root.Children.Count, stack.RedoDescription));
        Assert.True(stack.Redo(doc));
        Assert.Equal("40", button.GetProperty("X"));
        // Recording while the label add is still undone discards it from the redo list, so the
        // Redo below returns false.
        stack.Record(new PropertyEdit(button, "Text", "Ok", "Go", "Change Text"));
        Assert.False(stack.Redo(doc));
        Assert.False(MoveResizeEdit.IsMeaningful(after, MoveResizeEdit.Capture(button)));
    }

    [Fact]
    public void The_undo_stack_keeps_only_its_depth()
    {
        var (doc, button) = Document();
        // With a depth of 2, recording "a", "b" and "c" keeps only the last two, so exactly two
        // undos succeed and the third returns false.
        var stack = new DesignUndoStack(2);
        foreach (var value in new[] { "a", "b", "c" })
            stack.Record(new PropertyEdit(button, "Text", null, value, "set " + value));

        Assert.Equal(2, stack.Count);
        Assert.True(stack.Undo(doc) && stack.Undo(doc));
        Assert.False(stack.Undo(doc));
    }

    [Fact]
    public void Design_commands_revert_to_the_tree_they_started_from()
    {
        var (doc, button) = Document();
        // Commands find the button by Id. The AddNodeCommand puts the TextBlock inside the button,
        // and MoveNodeCommand carries both the old point (0,0) and the new one (5,6).
        var commands = new IDesignEdit[]
        {
            new SetPropertyCommand(button.Id, "Width", 120),
            new SetPropertyCommand(button.Id, "Text", "Go"),
            new AddNodeCommand(new DesignNode { Type = "TextBlock" }, button.Id),
            new MoveNodeCommand(button.Id, new DesignPoint(0, 0), new DesignPoint(5, 6)),
        };
        foreach (var command in commands) command.Apply(doc);
        // Width was given as the integer 120 and reads back as the string "120".
        Assert.Equal(("120", "Go", 1), (button.GetProperty("Width"), button.GetProperty("Text"), button.Children.Count));

        // Reverting newest first removes Width entirely rather than blanking it, so Text is the
        // only key left and the canvas position returns to the old point.
        foreach (var command in commands.Reverse()) command.Revert(doc);

        Assert.Equal(["Text"], button.Properties.Keys);
        Assert.Equal(("Ok", 0, new DesignPoint(0, 0)), (button.GetProperty("Text"), button.Children.Count, doc.CanvasPositions[button.Id]));
        // Reverting a removal puts back the same node instance, not a copy.
        var remove = new RemoveNodeCommand(button.Id);
        remove.Apply(doc);
        Assert.Null(doc.FindById(button.Id));
        remove.Revert(doc);
        Assert.Same(button, doc.FindById(button.Id));
    }

    [Fact]
    public void Runtime_only_selection_and_file_path_are_not_serialised()
    {
        var (doc, button) = Document();
        // FilePath and IsSelected are runtime state; the JSON must leave both out while still
        // writing the node's properties as name/value pairs.
        doc.FilePath = "/tmp/a.design";
        button.IsSelected = true;

        var json = JsonSerializer.Serialize(doc);

        Assert.DoesNotContain("FilePath", json);
        Assert.DoesNotContain("IsSelected", json);
        Assert.Contains("\"Text\":\"Ok\"", json);
    }

    [Fact]
    public void The_clipboard_round_trips_nodes_with_fresh_ids_and_refuses_foreign_text()
    {
        var (_, button) = Document();
        // The child gives the button a subtree, so the decoded copy must count 2 nodes: the button
        // and its image.
        button.Children.Add(new DesignNode { Type = "Image" });

        // Several nodes encode into one payload and decode back in their original order.
        var pasted = DesignClipboardCodec.DecodeMany(DesignClipboardCodec.Encode([button, new DesignNode { Type = "Border" }]))!;
        var single = DesignClipboardCodec.Decode(DesignClipboardCodec.Encode(button))!;

        Assert.Equal(["Button", "Border"], pasted.Select(n => n.Type));
        Assert.Equal(("Ok", 2), (single.GetProperty("Text"), single.CountAll()));
        // Decoding gives the copy a new Id, so a pasted node never collides with its source.
        Assert.NotEqual(button.Id, single.Id);
        // A payload with the wrong marker, with no marker, or that is not JSON at all decodes to
        // null rather than throwing.
        Assert.Null(DesignClipboardCodec.Decode("""{"marker":"other","widget":{}}"""));
        Assert.Null(DesignClipboardCodec.Decode("""{"widget":{}}"""));
        Assert.Null(DesignClipboardCodec.DecodeMany("not json"));
        DesignClipboard.CopyMany([button, single]);
        Assert.Equal(2, DesignClipboard.PasteMany()!.Count);
        DesignClipboard.Copy(button);
        // Each Paste returns a new instance, so pasting twice never inserts the same node object
        // twice.
        Assert.NotSame(DesignClipboard.Paste(), DesignClipboard.Paste());
    }

    /// <summary>
    /// For a 100 by 100 box at the origin, (50,102) and (103,50) still hit the bottom and right
    /// grips although they lie just outside the box, while the centre and a point far to the right
    /// hit none.
    /// </summary>
    [Theory]
    [InlineData(0, 0, DesignResizeHandle.TopLeft)]
    [InlineData(50, 102, DesignResizeHandle.Bottom)]
    [InlineData(103, 50, DesignResizeHandle.Right)]
    [InlineData(50, 50, DesignResizeHandle.None)]
    [InlineData(200, 0, DesignResizeHandle.None)]
    public void Grips_sit_on_the_corners_and_edges(double x, double y, DesignResizeHandle handle) =>
        Assert.Equal(handle, DesignEditing.HandleAt(new DesignBounds(0, 0, 100, 100), x, y));

    [Fact]
    public void Geometry_hit_tests_selects_resizes_snaps_and_finds_flow_slots()
    {
        // The two boxes overlap in the square from 40 to 50 on both axes.
        var a = new DesignNode { Name = "a" };
        var b = new DesignNode { Name = "b" };
        var bounds = new Dictionary<DesignNode, DesignBounds> { [a] = new(0, 0, 50, 50), [b] = new(40, 40, 50, 50) };

        // The point (45,45) lies in both boxes, and the later node in the list, b, is the one
        // returned.
        Assert.Same(b, DesignEditing.HitTest([a, b], 45, 45, n => bounds[n]));
        // The drag runs from (100,100) back to (60,60); that area overlaps b (40 to 90) without
        // containing it and misses a (0 to 50), so only b is picked.
        Assert.Equal([b], DesignEditing.MarqueeSelect([a, b], DesignEditing.Normalise(100, 100, 60, 60), n => bounds[n]));
        // Dragging the left grip to x=150, past the right edge at 100, clamps the width to 8 and
        // keeps the right edge fixed, which puts X at 100 − 8 = 92.
        Assert.Equal(new DesignBounds(92, 0, 8, 10), DesignEditing.Resize(new(0, 0, 100, 10), DesignResizeHandle.Left, 150, 0));
        // The box's left edge at 103 is 3 from the panel's right edge at 100 and snaps onto it,
        // although the panel sits far lower at y=200.
        var (snapped, guides) = DesignEditing.Snap(new(103, 0, 20, 20), [(new(0, 200, 100, 30), "Panel")]);
        Assert.Equal(100, snapped.X);
        Assert.Equal("Panel right to this left", Assert.Single(guides).AlignedWith);
        // On a grid of 10, 12→10, 18→20 and 26→30, while the width of 4 rounds down below the
        // minimum and is raised to MinimumSize.
        Assert.Equal(new DesignBounds(10, 20, DesignEditing.MinimumSize, 30), DesignEditing.SnapToGrid(new(12, 18, 4, 26), 10));
        // The children span y 0–20 and 20–60; y=5 falls in the first, 30 in the top of the second
        // and 80 below both, which gives insertion slots 0, 1 and 2.
        Assert.Equal([0, 1, 2], new[] { 5.0, 30, 80 }.Select(y => DesignEditing.FlowInsertionIndex([new(0, 0, 10, 20), new(0, 20, 10, 40)], 0, y, vertical: true)));
        Assert.Equal(new DesignBounds(5, 5, 50, 50), DesignEditing.GroupMove([bounds[a]], 5, 5)[0]);
    }

    [Fact]
    public void Reordering_moves_within_siblings_and_a_container_cannot_take_itself()
    {
        var panel = new DesignNode { Type = "StackPanel" };
        var inner = new DesignNode { Type = "Border" };
        var text = new DesignNode { Type = "TextBlock" };
        panel.Children.Add(inner);
        panel.Children.Add(text);
        var before = ReorderEdit.Capture(panel);

        // The text block is already last, so moving it forward fails: forward means towards the
        // end of the list.
        Assert.False(DesignEditing.MoveInOrder(panel.Children, text, forward: true));
        // Sending the text block to the back moves it to index 0, which leaves inner last and so
        // at the front.
        Assert.True(DesignEditing.MoveToExtreme(panel.Children, text, toFront: false));
        Assert.True(DesignEditing.IsAtExtreme(panel.Children, inner, front: true));
        // Reverting restores the order captured before the move. A new empty document is passed
        // because the edit works on the panel's own child list.
        new ReorderEdit(panel, before, ReorderEdit.Capture(panel), "Send to back").Revert(new DesignDocument());
        Assert.Same(inner, panel.Children[0]);
        // Dropping the panel into inner, which sits inside that panel, is refused.
        Assert.False(DesignEditing.CanDropInto(inner, panel, "Avalonia", panel));
        Assert.False(DesignEditing.CanDropInto(text, null, "Avalonia"));
        // Dropping the text block into the Border inner, under the same panel, is allowed.
        Assert.True(DesignEditing.CanDropInto(inner, text, "Avalonia", panel));
    }
}
