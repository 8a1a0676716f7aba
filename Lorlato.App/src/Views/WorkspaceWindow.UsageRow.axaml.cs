/*
 * Builds, in code rather than markup, the row template for a usage list: a four-column grid
 * showing an item's name, call count, input token count and cost text. Every value is bound by
 * property name to whatever data context the host control gives the row. Fonts and colors come
 * from resource lookups.
 */
#pragma warning disable AVLN3001
#nullable disable
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Lorlato.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using AvaloniaEdit;
using TextMateSharp.Grammars;
using AvaloniaEdit.Rendering;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// The lambda ignores both the data item and the name scope, so each call builds a fresh row
    /// that gets its values only through the data context.
    /// </summary>
    private static readonly FuncDataTemplate<object> UsageRowTemplate =
        new FuncDataTemplate<object>((_, _) => BuildUsageRow());

    private static Control BuildUsageRow()
    {
        // The name column takes the remaining width; each stat column is fixed at 90 pixels, and
        // the bottom margin spaces stacked rows.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(90, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(90, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(90, GridUnitType.Pixel))
            },
            Margin = new Thickness(0, 0, 0, 3)
        };

        var name = new TextBlock();
        Grid.SetColumn(name, 0);
        // ReflectionBinding resolves the property by name at runtime, so a misspelled name is not
        // caught at compile time.
        name.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        // Resource observables keep tracking the key, so a resource change restyles rows already
        // built.
        name.Bind(TextBlock.FontFamilyProperty, name.GetResourceObservable("LorlatoCodeFont"));
        name.Bind(TextBlock.FontSizeProperty, name.GetResourceObservable("LorlatoFontSize11"));
        name.Bind(TextBlock.ForegroundProperty, name.GetResourceObservable("LorlatoTextPrimary"));
        row.Children.Add(name);

        var calls = new TextBlock();
        Grid.SetColumn(calls, 1);
        // For example, 7 shows as "7 calls".
        calls.Bind(TextBlock.TextProperty, new ReflectionBinding("Calls") { StringFormat = "{0} calls" });
        calls.Bind(TextBlock.FontSizeProperty, calls.GetResourceObservable("LorlatoFontSize10"));
        calls.Bind(TextBlock.ForegroundProperty, calls.GetResourceObservable("LorlatoTextMuted"));
        row.Children.Add(calls);

        var inputTokens = new TextBlock();
        Grid.SetColumn(inputTokens, 2);
        // N0 adds group separators and no decimals, so 12345 shows as "12,345 in" under an English
        // culture.
        inputTokens.Bind(TextBlock.TextProperty, new ReflectionBinding("InputTokens") { StringFormat = "{0:N0} in" });
        inputTokens.Bind(TextBlock.FontSizeProperty, inputTokens.GetResourceObservable("LorlatoFontSize10"));
        inputTokens.Bind(TextBlock.ForegroundProperty, inputTokens.GetResourceObservable("LorlatoNeonOrange"));
        row.Children.Add(inputTokens);

        var cost = new TextBlock();
        Grid.SetColumn(cost, 3);
        // Cost text is shown exactly as the view model supplies it, with no format string.
        cost.Bind(TextBlock.TextProperty, new ReflectionBinding("CostText"));
        cost.Bind(TextBlock.FontSizeProperty, cost.GetResourceObservable("LorlatoFontSize10"));
        cost.FontWeight = FontWeight.SemiBold;
        cost.Bind(TextBlock.ForegroundProperty, cost.GetResourceObservable("LorlatoNeonGreen"));
        row.Children.Add(cost);

        return row;
    }
}
