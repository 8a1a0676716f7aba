/*
 * Builds a task-list row in code: text and visibility come from ReflectionBinding paths resolved
 * by name against the row's DataContext at runtime. Colors and font sizes come through
 * GetResourceObservable, so they follow later resource changes such as a theme switch.
 * CreateStatusDot supplies the four status dots that share one slot.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using Lorlato.App.ViewModels;
using Avalonia.Controls.Shapes;
using Lorlato.Server.Contracts;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using Lorlato.Infrastructure;
using Iciclecreek.Avalonia.Terminal;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Avalonia.Data;
using Avalonia.Layout;
namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    // Row of a task list: a status dot, the title and a short description.
    private static Control BuildTaskStatusRow()
    {
        var row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 7,
            Margin = new Thickness(0, 0, 0, 6),
            VerticalAlignment = VerticalAlignment.Center
        };

        // A Panel lays every child over the same 9x9 area, so the four dots occupy one spot and
        // their bound flags decide which ones show. If several flags are true at once, the
        // later-added dot draws on top, so IsFailed covers IsRunning.
        var indicator = new Panel
        {
            Width = 9,
            Height = 9,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 3, 0, 0)
        };
        // The order of these calls sets the stacking order, from pending at the bottom to failed
        // at the top.
        indicator.Children.Add(CreateStatusDot("LorlatoTextMuted", "IsPending"));
        indicator.Children.Add(CreateStatusDot("LorlatoNeonOrange", "IsRunning"));
        indicator.Children.Add(CreateStatusDot("LorlatoNeonGreen", "IsCompleted"));
        indicator.Children.Add(CreateStatusDot("LorlatoNeonRed", "IsFailed"));
        row.Children.Add(indicator);

        var title = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The Title path is looked up by name at runtime, so a misspelled or missing property is
        // not caught when compiling.
        title.Bind(TextBlock.TextProperty, new ReflectionBinding("Title"));
        title.Bind(TextBlock.FontSizeProperty, title.GetResourceObservable("LorlatoFontSize10"));
        title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("LorlatoTextPrimary"));
        row.Children.Add(title);

        var description = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        };
        description.Bind(TextBlock.TextProperty, new ReflectionBinding("ShortDescription"));
        description.Bind(TextBlock.FontSizeProperty, description.GetResourceObservable("LorlatoFontSize9"));
        description.Bind(TextBlock.ForegroundProperty, description.GetResourceObservable("LorlatoTextMuted"));
        row.Children.Add(description);

        return row;
    }

    /// <summary>
    /// The dot's fill tracks the named brush resource, and its visibility tracks the named property
    /// on the DataContext.
    /// </summary>
    private static Ellipse CreateStatusDot(string fillResourceKey, string visibilityPath)
    {
        var dot = new Ellipse
        {
            Width = 9,
            Height = 9
        };
        dot.Bind(Shape.FillProperty, dot.GetResourceObservable(fillResourceKey));
        dot.Bind(Visual.IsVisibleProperty, new ReflectionBinding(visibilityPath));
        return dot;
    }
}
