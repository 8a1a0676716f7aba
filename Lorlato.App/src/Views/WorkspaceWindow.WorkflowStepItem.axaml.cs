using System.IO;
using System.IO.Pipes;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using Lorlato.App.Services;
using Lorlato.App.ViewModels;
using Lorlato.Client;
using Lorlato.Infrastructure;
using Lorlato.Server.Contracts;
using Iciclecreek.Avalonia.Terminal;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
#if WORKSPACE_WINDOW_REPEATS // the window's one constructor is WorkspaceWindow.ConstructorAndWiring.axaml.cs
    public WorkspaceWindow()
    {
        AvaloniaXamlLoader.Load(this);
    }
#endif

    // Item layout for one workflow step: an editable card followed by a connector arrow.
    private static Control BuildWorkflowStepItem()
    {
        var root = new StackPanel();

        var card = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(10, 8, 10, 8),
            Margin = new Thickness(14, 0, 0, 0)
        };
        root.Children.Add(card);
        BindResource(card, Border.BackgroundProperty, "LorlatoSurface1");
        BindResource(card, Border.BorderBrushProperty, "LorlatoCyan");

        var body = new StackPanel { Spacing = 6 };
        card.Child = body;

        // Column 0 takes the remaining width for the title; columns 1 and 2 hold the move and
        // remove buttons. The fourth Auto column is empty in this layout.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto") };
        body.Children.Add(header);

        var titleBox = new TextBox
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            FontWeight = FontWeight.SemiBold
        };
        header.Children.Add(titleBox);
        Grid.SetColumn(titleBox, 0);
        // TwoWay so edits to the title write back to the step's Title property.
        titleBox.Bind(TextBox.TextProperty, new ReflectionBinding("Title") { Mode = BindingMode.TwoWay });
        BindResource(titleBox, TextBox.FontSizeProperty, "LorlatoFontSize11");
        BindResource(titleBox, TextBox.ForegroundProperty, "LorlatoTextPrimary");

        header.Children.Add(CreateStepButton("▲", 1, "LorlatoTextSecondary", "LorlatoFontSize9", "MoveWorkflowStepUpCommand", "Move step up"));
        header.Children.Add(CreateStepButton("x", 2, "LorlatoNeonRed", "LorlatoFontSize10", "RemoveWorkflowStepCommand", "Remove step"));

        var toolBox = CreateStepField("Tool", "Tool / binary / model for this step (e.g. repomix, dotnet test, Claude)");
        body.Children.Add(toolBox);
        BindResource(toolBox, TextBox.FontFamilyProperty, "LorlatoCodeFont");

        var directiveBox = CreateStepField("Directive", "Directive the AI must remember for this step…");
        // Directives may span several lines, so Enter inserts a newline instead of being ignored.
        directiveBox.AcceptsReturn = true;
        directiveBox.MinHeight = 44;
        body.Children.Add(directiveBox);

        body.Children.Add(CreateStepField("LinkedSkill", "Linked skill (optional)"));
        body.Children.Add(CreateStepField("LinkedRole", "Linked DAG role (optional — tagged as \"run as\", e.g. Coder)"));

        // Stretch.None keeps the chevron at its drawn 12×14 size instead of scaling it to the
        // panel width.
        var connector = new Avalonia.Controls.Shapes.Path
        {
            Height = 14,
            Stretch = Stretch.None,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(26, 2, 0, 2),
            Data = Geometry.Parse("M6 0 L12 7 L6 14 L3 14 L8 7 L3 0 Z"),
            Opacity = 0.7
        };
        // The connector is added after the card, so each step shows an arrow below it, including
        // the last one.
        root.Children.Add(connector);
        BindResource(connector, Avalonia.Controls.Shapes.Shape.FillProperty, "LorlatoCyan");

        return root;
    }

    private static Button CreateStepButton(string content, int column, string foregroundKey, string fontSizeKey, string commandName, string tip)
    {
        var button = new Button
        {
            Content = content,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(4, 2, 4, 2)
        };
        Grid.SetColumn(button, column);
        BindResource(button, Button.ForegroundProperty, foregroundKey);
        BindResource(button, Button.FontSizeProperty, fontSizeKey);
        // The card is an item template whose DataContext is the step, so the command is looked up
        // on the enclosing Window's DataContext instead; a button outside a Window gets no
        // command.
        button.Bind(Button.CommandProperty, new ReflectionBinding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        });
        // An empty binding passes the item's own DataContext, so the command receives the step it
        // was clicked on.
        button.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        ToolTip.SetTip(button, tip);
        return button;
    }

    private static TextBox CreateStepField(string path, string placeholder)
    {
        var field = new TextBox
        {
            PlaceholderText = placeholder,
            Padding = new Thickness(6, 4, 6, 4),
            CornerRadius = new CornerRadius(4)
        };
        // The path names a property on the step object; a misspelled path fails silently at
        // runtime because ReflectionBinding is resolved by reflection.
        field.Bind(TextBox.TextProperty, new ReflectionBinding(path) { Mode = BindingMode.TwoWay });
        BindResource(field, TextBox.BackgroundProperty, "LorlatoBgInput");
        BindResource(field, TextBox.BorderBrushProperty, "LorlatoBorder");
        BindResource(field, TextBox.FontSizeProperty, "LorlatoFontSize10");
        return field;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    private static void BindResource(Control target, AvaloniaProperty property, string key)
    {
        // Resources are bound as observables rather than read once, so theme or resource changes
        // after construction still restyle the card; a missing key leaves the property unset
        // rather than throwing.
        target.Bind(property, target.GetResourceObservable(key));
    }
#endif
}
