using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.TextMate;
using Lorlato.Core.Models;
using Lorlato.App.ViewModels;
using TextMateSharp.Grammars;
using Lorlato.App.Themes;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;

namespace Lorlato.App.Controls;

public static class TextEditorBindingHelper
{
    static TextEditorBindingHelper()
    {
        // Fires for every BoundText change, including the first set, which is when editor events
        // get hooked.
        BoundTextProperty.Changed.AddClassHandler<TextEditor>((editor, e) =>
        {
            EnsureSubscribed(editor);
            if (e.NewValue is string str)
            {
                // The equality check stops a text change pushed back from the editor from
                // resetting the document and losing the caret.
                if (editor.Text != str) 
                {
                    // The shown tab's text changed by the model (a completion, a rename, a format)
                    // is replaced only where it differs, so the caret and folds around it stay;
                    // another tab's text replaces the document and its undo history.
                    if (editor.DataContext is EditorTab tab && ReferenceEquals(editor.GetValue(ShownTabProperty), tab))
                    {
                        var old = editor.Text;
                        var start = 0;
                        while (start < old.Length && start < str.Length && old[start] == str[start]) start++;
                        var end = 0;
                        while (end < old.Length - start && end < str.Length - start && old[^(end + 1)] == str[^(end + 1)]) end++;
                        editor.Document.Replace(start, old.Length - start - end, str[start..^end]);
                    }
                    else
                    {
                        editor.Text = str;
                    }
                }
                editor.SetValue(ShownTabProperty, editor.DataContext as EditorTab);
            }
            ApplyTextMate(editor);
        });
    }
    
    private static void EnsureSubscribed(TextEditor editor)
    {
        // Runs on every BoundText change, so the editor events are subscribed only once,
        // guarded by an attached flag.
        if (editor.GetValue(IsSubscribedProperty))
        {
            return;
        }
        editor.SetValue(IsSubscribedProperty, true);

        editor.TextChanged += (_, _) =>
        {
            // The comparison keeps a text set from the model from marking the tab dirty again.
            if (editor.DataContext is EditorTab vm && vm.Content != editor.Text)
            {
                vm.Content = editor.Text;
                vm.IsDirty = true;
            }
        };

        if (editor.TextArea?.Caret is { } caret)
        {
            caret.PositionChanged += (_, _) =>
            {
                if (editor.DataContext is EditorTab vm)
                {
                    // Reads the editor's caret, not the event sender, so values are the ones
                    // current at the time of the change.
                    vm.CaretLine = editor.TextArea.Caret.Line;
                    vm.CaretColumn = editor.TextArea.Caret.Column;
                }
            };
        }

        if (editor.TextArea?.TextView is { } scrollView)
        {
            scrollView.ScrollOffsetChanged += (_, _) =>
            {
                if (editor.DataContext is EditorTab vm)
                {
                    // Records the document line at the top of the viewport; stays unchanged when
                    // no line is found at that offset.
                    var docLine = scrollView.GetDocumentLineByVisualTop(scrollView.ScrollOffset.Y);
                    if (docLine != null)
                        vm.FirstVisibleLine = docLine.LineNumber;
                }
            };
        }

        // Whenever a tab becomes the editor's data context, follow its caret changes and
        // apply the highlighting and the stored caret position.
        PropertyChangedEventHandler? tabPropHandler = null;
        // Captured per editor so the previous tab's handler can be removed when the context
        // switches; without it, old tabs keep moving this editor's caret.
        EditorTab? subscribedTab = null;
        EventHandler onDataContextChanged = (_, _) =>
        {
            if (subscribedTab != null && tabPropHandler != null)
            {
                subscribedTab.PropertyChanged -= tabPropHandler;
                subscribedTab = null;
            }

            if (editor.DataContext is EditorTab vm)
            {
                // Only CaretLine triggers a jump; a change to just CaretColumn does not.
                tabPropHandler = (_, args) =>
                {
                    if (args.PropertyName == nameof(EditorTab.CaretLine))
                    {
                        JumpToCaret(editor);
                    }
                };
                vm.PropertyChanged += tabPropHandler;
                subscribedTab = vm;
                // Highlighting is applied here too because a tab can arrive after the bound text
                // is already set.
                ApplyTextMate(editor);
                JumpToCaret(editor);
            }
        };
        editor.DataContextChanged += onDataContextChanged;
        // The tab the editor already holds when it is first hooked is followed the same way.
        onDataContextChanged(editor, EventArgs.Empty);
    }
    
    /// <summary>
    /// Moves the caret and the scroll position to the ones stored on the tab.  A
    /// CaretLine of 0 means there is no stored position.
    /// </summary>
    private static void JumpToCaret(TextEditor editor)
    {
        if (editor.DataContext is not EditorTab tab || tab.CaretLine <= 0)
        {
            return;
        }

        // Deferred to a background dispatcher turn so the bound text is in place first.
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            try
            {
                // The line is checked again inside the deferred call because the document may have
                // changed in the meantime.
                if (editor.Document != null && tab.CaretLine <= editor.Document.LineCount)
                {
                    // A column of 0 or less is treated as column 1.
                    editor.ScrollTo(tab.CaretLine, tab.CaretColumn > 0 ? tab.CaretColumn : 1);
                    // Line and column move together: a move of the line alone reports the old
                    // column back to the tab before its own column is read.
                    editor.TextArea.Caret.Position = new TextViewPosition(tab.CaretLine, tab.CaretColumn > 0 ? tab.CaretColumn : 1);

                    // Restoring the stored top line runs after ScrollTo, so it overrides the
                    // scroll to the caret.
                    if (tab.FirstVisibleLine > 0 && tab.FirstVisibleLine <= editor.Document.LineCount)
                    {
                        var topOffset = editor.TextArea.TextView.GetVisualTopByDocumentLine(tab.FirstVisibleLine);
                        editor.ScrollToVerticalOffset(topOffset);
                    }
                }
            }
            catch
            {
                // The stored position no longer fits the document.
            }
        }, Avalonia.Threading.DispatcherPriority.Background);
    }
    private static void ApplyTextMate(TextEditor editor)
    {
        // Files without a path get no grammar, and no installation is recorded, so a later call
        // can still install one.
        if (editor.DataContext is EditorTab vmTab && !string.IsNullOrEmpty(vmTab.FilePath))
        {
            // TextMate is installed once per editor.
            if (editor.GetValue(TextMateInstallationProperty) == null)
            {
                // The theme is taken from the hosting window, so it is only found once the editor
                // is in a visual tree; before that the defaults apply.
                var textMateInstallation = TextMateHelper.InstallSyntaxHighlighting(
                    editor, vmTab.FilePath, EditorThemeChoiceOf(editor), UiThemeOf(editor));
                editor.SetValue(TextMateInstallationProperty, textMateInstallation);
            }
        }
    }
    
    /// <summary>The editor colour scheme chosen on the hosting window's
    /// WorkspaceViewModel, or "Match UI theme" when there is none.</summary>
    private static string EditorThemeChoiceOf(TextEditor editor) =>
        (editor.FindAncestorOfType<Window>()?.DataContext as WorkspaceViewModel)?.EditorThemeChoice ?? "Match UI theme";

    /// <summary>The application's current UI theme name, for resolving the
    /// editor scheme when it follows the UI theme.</summary>
    private static string UiThemeOf(TextEditor editor) =>
        (editor.FindAncestorOfType<Window>()?.DataContext as WorkspaceViewModel)?.CurrentThemeName ?? "Amethyst";

    /// <summary>
    /// Two-way by default, so edits flow back to the binding source.
    /// </summary>
    public static readonly AttachedProperty<string?> BoundTextProperty =
        AvaloniaProperty.RegisterAttached<TextEditor, string?>("BoundText", typeof(TextEditorBindingHelper), null, false, Avalonia.Data.BindingMode.TwoWay);
        
    /// <summary>
    /// One-shot subscription guard for <see cref="EnsureSubscribed"/>.
    /// </summary>
    private static readonly AttachedProperty<bool> IsSubscribedProperty =
        AvaloniaProperty.RegisterAttached<TextEditor, bool>("IsSubscribed", typeof(TextEditorBindingHelper));

    /// <summary>The tab whose text the editor shows, so a new text can be told from a new tab.</summary>
    private static readonly AttachedProperty<EditorTab?> ShownTabProperty =
        AvaloniaProperty.RegisterAttached<TextEditor, EditorTab?>("ShownTab", typeof(TextEditorBindingHelper));

    /// <summary>
    /// Public so theme changes can reach the live installation and reapply its colours.
    /// </summary>
    public static readonly AttachedProperty<TextMate.Installation?> TextMateInstallationProperty =
        AvaloniaProperty.RegisterAttached<TextEditor, TextMate.Installation?>("TextMateInstallation", typeof(TextEditorBindingHelper));


    public static string? GetBoundText(TextEditor element) => element.GetValue(BoundTextProperty);
    public static void SetBoundText(TextEditor element, string? value) => element.SetValue(BoundTextProperty, value);
}
