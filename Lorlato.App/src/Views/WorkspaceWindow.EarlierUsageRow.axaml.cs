/*
 * Builds one row of the usage list in code as a four-column grid of text blocks. Each cell binds
 * by reflection to a property of the row's DataContext: Name, Calls, InputTokens or CostText.
 * Fonts, sizes and colors come from resource observables, so a changed resource restyles existing
 * rows.
 */
using System.Net.Http;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Media;
using AvaloniaEdit.TextMate;
using Lorlato.App.Services;
using Lorlato.Client.Configuration;
using Lorlato.Infrastructure.Configuration;
using Lorlato.Server.Contracts.Logs;
using Lorlato.Server.Contracts.Tasks;
using TextMateSharp.Grammars;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    // Row of the usage list: name, call count, input tokens and cost.
    private static Control BuildUsageRow()
    {
        // The name column takes all the remaining width. The three numeric columns are fixed at 90
        // each so they line up from row to row.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,90,90,90"),
            Margin = new Thickness(0, 0, 0, 3)
        };

        var nameText = new TextBlock();
        Grid.SetColumn(nameText, 0);
        // ReflectionBinding resolves "Name" at runtime, so renaming the source property leaves the
        // cell empty without any build error.
        nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        nameText.Bind(TextBlock.FontFamilyProperty, nameText.GetResourceObservable("LorlatoCodeFont"));
        nameText.Bind(TextBlock.FontSizeProperty, nameText.GetResourceObservable("LorlatoFontSize11"));
        nameText.Bind(TextBlock.ForegroundProperty, nameText.GetResourceObservable("LorlatoTextPrimary"));
        grid.Children.Add(nameText);

        var callsText = new TextBlock();
        Grid.SetColumn(callsText, 1);
        // With Calls = 5, this cell shows "5 calls".
        callsText.Bind(TextBlock.TextProperty, new ReflectionBinding("Calls") { StringFormat = "{0} calls" });
        callsText.Bind(TextBlock.FontSizeProperty, callsText.GetResourceObservable("LorlatoFontSize10"));
        callsText.Bind(TextBlock.ForegroundProperty, callsText.GetResourceObservable("LorlatoTextMuted"));
        grid.Children.Add(callsText);

        var inputTokensText = new TextBlock();
        Grid.SetColumn(inputTokensText, 2);
        // N0 adds group separators and drops decimals, so 12345 shows as "12,345 in" under a
        // culture that groups with commas.
        inputTokensText.Bind(TextBlock.TextProperty, new ReflectionBinding("InputTokens") { StringFormat = "{0:N0} in" });
        inputTokensText.Bind(TextBlock.FontSizeProperty, inputTokensText.GetResourceObservable("LorlatoFontSize10"));
        inputTokensText.Bind(TextBlock.ForegroundProperty, inputTokensText.GetResourceObservable("LorlatoNeonOrange"));
        grid.Children.Add(inputTokensText);

        var costText = new TextBlock();
        Grid.SetColumn(costText, 3);
        // No StringFormat is applied here, so the cost appears exactly as the CostText string
        // supplies it.
        costText.Bind(TextBlock.TextProperty, new ReflectionBinding("CostText"));
        costText.Bind(TextBlock.FontSizeProperty, costText.GetResourceObservable("LorlatoFontSize10"));
        // The weight is set directly rather than from a resource, so it stays SemiBold whatever
        // the resources hold.
        costText.FontWeight = FontWeight.SemiBold;
        costText.Bind(TextBlock.ForegroundProperty, costText.GetResourceObservable("LorlatoNeonGreen"));
        grid.Children.Add(costText);

        // The row's bindings only show values once the grid receives a DataContext.
        return grid;
    }
}
