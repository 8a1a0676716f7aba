/*
 * Connects the window to its view model's keymap. Once the window has loaded, keys from the keymap
 * reach OnKeyDown, which tries, in order, chord starts, fixed Alt and Shift shortcuts, and then
 * registered chords, stopping at the first that handles the key. Giving the editor focus makes the
 * document the focused pane.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Lorlato.Infrastructure.Composition;
using Lorlato.App.ViewModels;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    public WorkspaceWindow()
    {
        StyleCompiler.EnsureLoaded();
        InitializeComponent();
    }

    protected override void OnLoaded(Avalonia.Interactivity.RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // Only a WorkspaceViewModel present at load time gets this subscription.
        if (DataContext is WorkspaceViewModel vm)
            vm.Keymap.KeyDown += OnKeyDown;
        Editor.GotFocus += (_, _) => { if (DataContext is WorkspaceViewModel v) v.FocusedPane = v.Document; };
    }

    private void OnKeyDown(KeyEventArgs e)
    {
        // Unmodified keys typed into a text box are left to the text box, so plain typing never
        // starts a chord.
        if (DataContext is WorkspaceViewModel vm && e.Source is TextBox && !vm.Keymap.IsModified(e.KeyModifiers))
            return;
        if (DataContext is WorkspaceViewModel vm2 && vm2.TryBeginKeyChord(e.Key, e.KeyModifiers))
        { e.Handled = true; return; }
        // Alt with D8 or Oem5 moves to the next code unit; if the command cannot run, later checks
        // still see the key.
        if (DataContext is WorkspaceViewModel vm3 && e.KeyModifiers.HasFlag(KeyModifiers.Alt) && (e.Key == Key.D8 || e.Key == Key.Oem5) && vm3.NextCodeUnitCommand.CanExecute(null))
        { vm3.NextCodeUnitCommand.Execute(null); e.Handled = true; return; }
        if (DataContext is WorkspaceViewModel vm4 && e.KeyModifiers.HasFlag(KeyModifiers.Alt) && e.Key == Key.D9 && vm4.PreviousCodeUnitCommand.CanExecute(null))
        { vm4.PreviousCodeUnitCommand.Execute(null); e.Handled = true; return; }
        if (DataContext is WorkspaceViewModel vm5 && e.KeyModifiers.HasFlag(KeyModifiers.Alt) && e.Key == Key.D3 && vm5.NextTypeUnitCommand.CanExecute(null))
        { vm5.NextTypeUnitCommand.Execute(null); e.Handled = true; return; }
        if (DataContext is WorkspaceViewModel vm6 && e.KeyModifiers.HasFlag(KeyModifiers.Alt) && e.Key == Key.D2 && vm6.PreviousTypeUnitCommand.CanExecute(null))
        { vm6.PreviousTypeUnitCommand.Execute(null); e.Handled = true; return; }
        // Shift must be held, but the key is compared as a normalized chord without modifiers
        // against F12.
        if (DataContext is WorkspaceViewModel vm7 && e.KeyModifiers.HasFlag(KeyModifiers.Shift) && KeyChordMap.ToNormalizedChord(Key.F12, KeyModifiers.None) == vm7.Keymap.NormalizeChord(e.Key, KeyModifiers.None)) { vm7.FoldLeftCommand.Execute(null); e.Handled = true; return; }
        if (DataContext is WorkspaceViewModel vm8 && e.KeyModifiers.HasFlag(KeyModifiers.Shift) && KeyChordMap.ToNormalizedChord(Key.F3, KeyModifiers.None) == vm8.Keymap.NormalizeChord(e.Key, KeyModifiers.None)) { vm8.FoldRightCommand.Execute(null); e.Handled = true; return; }
        if (DataContext is WorkspaceViewModel vm9 && vm9.TryExecuteKeyChord(e.Key, e.KeyModifiers))
        { e.Handled = true; return; }

        if (DataContext is not WorkspaceViewModel current)
            return;

        // A modified key that reaches this point is marked handled whether or not a chord runs.
        if (!current.Keymap.IsModified(e.KeyModifiers))
            return;

        current.TryExecuteKeyChord(e.Key, e.KeyModifiers);
        e.Handled = true;
    }
}
