using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using AvaloniaEdit;
using AvaloniaEdit.CodeCompletion;
using AvaloniaEdit.Document;
using AvaloniaEdit.Highlighting;
using AvaloniaEdit.Highlighting.Xshd;
using AvaloniaEdit.Rendering;
using AvaloniaEdit.TextMate;
using Lorlato.App.ViewModels;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Iciclecreek.Avalonia.Terminal;
using Microsoft.Extensions.DependencyInjection;
using TextMateSharp.Grammars;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Builds one row of the workflow list: a star column holds the stretching select button and an
    /// auto column holds the delete button, so long names never push the "x" out of view.
    /// </summary>
    private static Control BuildWorkflowItem()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Auto)
            },
            Margin = new Thickness(0, 0, 0, 4)
        };

        var selectButton = new Button();
        Grid.SetColumn(selectButton, 0);
        selectButton.Classes.Add("workflow-chip");
        // Toggles the "active" style class from the item's IsSelected, which gives the highlight
        // for the selected entry.
        selectButton.BindClass("active", new ReflectionBinding("IsSelected"), null);
        selectButton.Padding = new Thickness(6, 4, 6, 4);
        selectButton.HorizontalAlignment = HorizontalAlignment.Stretch;
        selectButton.HorizontalContentAlignment = HorizontalAlignment.Left;
        selectButton.Bind(Button.CommandProperty, WindowCommandBinding("SelectWorkflowCommand"));
        // An empty path binds to the row's DataContext itself, so the command receives the whole
        // workflow item as its parameter.
        selectButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        ToolTip.SetTip(selectButton, "Select to edit");

        var nameText = new TextBlock();
        nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        // Resource observables keep font size and colour in step with the window's theme resources
        // if they change at runtime.
        nameText.Bind(TextBlock.FontSizeProperty, nameText.GetResourceObservable("LorlatoFontSize11"));
        nameText.Bind(TextBlock.ForegroundProperty, nameText.GetResourceObservable("LorlatoTextPrimary"));
        selectButton.Content = nameText;
        grid.Children.Add(selectButton);

        var deleteButton = new Button
        {
            Content = "x",
            Background = Brushes.Transparent
        };
        Grid.SetColumn(deleteButton, 1);
        deleteButton.Bind(Button.ForegroundProperty, deleteButton.GetResourceObservable("LorlatoNeonRed"));
        deleteButton.BorderThickness = new Thickness(0);
        deleteButton.Bind(Button.FontSizeProperty, deleteButton.GetResourceObservable("LorlatoFontSize10"));
        deleteButton.Padding = new Thickness(4, 2, 4, 2);
        deleteButton.Bind(Button.CommandProperty, WindowCommandBinding("DeleteWorkflowCommand"));
        deleteButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        ToolTip.SetTip(deleteButton, "Delete workflow");
        grid.Children.Add(deleteButton);

        return grid;
    }

    /// <summary>
    /// Binds to a command on the enclosing Window's DataContext rather than the item's own
    /// DataContext, because each row's DataContext is a workflow item and the command lives on the
    /// window's view model. If no Window ancestor exists yet, the binding yields no command and the
    /// button stays inert.
    /// </summary>
#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.MarketplaceCard.axaml.cs, whose copy is built
    private static ReflectionBinding WindowCommandBinding(string commandName) =>
        new ReflectionBinding($"DataContext.{commandName}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        };
#endif
}
