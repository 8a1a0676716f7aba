/*
 * Keeps an editor's code folds in step with an attached collection of folding ranges. Setting the
 * ranges moves one per-editor collection-changed handler from the previously watched collection to
 * the new one, if it notifies, and rebuilds at once; later changes to that collection rebuild
 * again. Each rebuild installs a folding manager on first use, resolves the ranges into line
 * blocks against the document's line count, turns those into offsets and replaces the manager's
 * foldings.
 */
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Avalonia;
using AvaloniaEdit;
using AvaloniaEdit.Folding;
using Lorlato.Core.Models;
using Lorlato.App.ViewModels;

namespace Lorlato.App.Controls;

public static class TextEditorFoldingHelper
{
    /// <summary>One collection-changed handler per editor, so it can be removed again.</summary>
    private static readonly ConditionalWeakTable<TextEditor, NotifyCollectionChangedEventHandler> Handlers = new();

    static TextEditorFoldingHelper()
    {
        // When the bound ranges are replaced, move the subscription to the new
        // collection and rebuild the foldings.
        FoldingRangesProperty.Changed.AddClassHandler<TextEditor>((editor, e) =>
        {
            // The same delegate is returned for an editor every time, so the unsubscribe below
            // removes exactly the handler added earlier; a fresh lambda would not match and the
            // old collection would keep rebuilding.
            var handler = Handlers.GetValue(editor, ed => (_, _) => Rebuild(ed));
            if (editor.GetValue(WatchedProperty) is { } oldWatch)
            {
                oldWatch.CollectionChanged -= handler;
            }
            INotifyCollectionChanged? newWatch = e.NewValue as INotifyCollectionChanged;
            if (newWatch is not null)
            {
                newWatch.CollectionChanged += handler;
            }
            // Stores null when the new ranges do not raise change notifications, so the next
            // replacement has nothing to unsubscribe.
            editor.SetValue(WatchedProperty, newWatch);

            Rebuild(editor);
        });
    }

    /// <summary>
    /// Installs the folding manager on first use and replaces its foldings with the
    /// blocks resolved from the bound ranges.
    /// </summary>
    private static void Rebuild(TextEditor editor)
    {
        var manager = editor.GetValue(ManagerProperty);
        if (manager == null)
        {
            manager = FoldingManager.Install(editor.TextArea);
            editor.SetValue(ManagerProperty, manager);
        }

        var ranges = editor.GetValue(FoldingRangesProperty);
        if (ranges == null)
        {
            // An empty set clears any folds from earlier ranges; -1 as the first error offset
            // means the document has no parse error.
            manager.UpdateFoldings(System.Array.Empty<NewFolding>(), -1);
            return;
        }

        var blocks = LspEditorHelpers.ResolveFoldBlocks(ranges, editor.Document.LineCount);
        var folds = new System.Collections.Generic.List<NewFolding>();
        foreach (var (startLine, endLine, name) in blocks)
        {
            int startOffset = editor.Document.GetOffset(startLine, 1);
            // The end offset sits after the last character of the end line: for a 12-character
            // line, column 13 is its end.
            int endOffset = editor.Document.GetOffset(endLine, editor.Document.GetLineByNumber(endLine).Length + 1);
            // New folds start expanded.
            folds.Add(new NewFolding(startOffset, endOffset) { Name = name, DefaultClosed = false });
        }
        manager.UpdateFoldings(folds, -1);
    }

    public static readonly AttachedProperty<System.Collections.Generic.IEnumerable<LspFoldingRange>?> FoldingRangesProperty =
        AvaloniaProperty.RegisterAttached<TextEditor, System.Collections.Generic.IEnumerable<LspFoldingRange>?>("FoldingRanges", typeof(TextEditorFoldingHelper));

    private static readonly AttachedProperty<FoldingManager?> ManagerProperty =
        AvaloniaProperty.RegisterAttached<TextEditor, FoldingManager?>("Manager", typeof(TextEditorFoldingHelper));

    /// <summary>The range collection currently subscribed to, so its handler can be
    /// removed when the ranges are replaced.</summary>
    private static readonly AttachedProperty<INotifyCollectionChanged?> WatchedProperty =
        AvaloniaProperty.RegisterAttached<TextEditor, INotifyCollectionChanged?>("Watched", typeof(TextEditorFoldingHelper));

    public static System.Collections.Generic.IEnumerable<LspFoldingRange>? GetFoldingRanges(TextEditor editor) => editor.GetValue(FoldingRangesProperty);
    public static void SetFoldingRanges(TextEditor editor, System.Collections.Generic.IEnumerable<LspFoldingRange>? value) => editor.SetValue(FoldingRangesProperty, value);
}
