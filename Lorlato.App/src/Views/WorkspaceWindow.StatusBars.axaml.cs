/*
 * Builds two near-identical usage rows as code-built Avalonia grids of text blocks, differing only
 * in whether the third column shows input or output tokens. Each call returns a new control tree
 * that is not stored or attached anywhere. Text comes from bindings against the row's inherited
 * DataContext, while font sizes and colours follow named resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    // ------------------------------------------------------------------
    // Usage row with a name column followed by three fixed-width columns:
    //   name -> calls -> input tokens -> cost.
    // Texts bind to Name / Calls / InputTokens / CostText on the row's data.
    // ------------------------------------------------------------------
    private Control BuildStatusBar()
    {
        var root = new Grid();
        // The star column takes whatever width remains after three fixed 90-unit columns, so a
        // 400-wide row leaves 130 for the name.
        root.ColumnDefinitions = new ColumnDefinitions("*,90,90,90");
        // A 3-unit bottom margin separates rows when several are stacked.
        root.Margin = new Thickness(0, 0, 0, 3);

        // Left: row name.
        var left = new TextBlock();
        // The name sits in the shrinking star column, so long names are cut with an ellipsis
        // instead of running into the calls column.
        left.TextTrimming = TextTrimming.CharacterEllipsis;
        // The binding has no Source, so it resolves against the DataContext the row inherits, and
        // the text stays empty until one is set.
        left.Bind(TextBlock.TextProperty, new Binding { Path = "Name" });
        // A resource observable keeps tracking the key, so a changed resource restyles the text
        // without rebuilding the row.
        left.Bind(TextBlock.FontSizeProperty, left.GetResourceObservable("LorlatoFontSize11"));
        left.Bind(TextBlock.ForegroundProperty, left.GetResourceObservable("LorlatoTextPrimary"));
        Grid.SetColumn(left, 0);
        root.Children.Add(left);

        // Middle: totals, each with its own bound label.
        var calls = new TextBlock();
        // StringFormat turns a Calls value of 12 into "12 calls".
        calls.Bind(TextBlock.TextProperty, new Binding { Path = "Calls", StringFormat = "{0} calls" });
        calls.Bind(TextBlock.FontSizeProperty, calls.GetResourceObservable("LorlatoFontSize10"));
        calls.Bind(TextBlock.ForegroundProperty, calls.GetResourceObservable("LorlatoTextMuted"));
        Grid.SetColumn(calls, 1);
        root.Children.Add(calls);

        var inTok = new TextBlock();
        // N0 groups digits by culture and drops decimals, so 1234567 becomes "1,234,567 in" under
        // en-US.
        inTok.Bind(TextBlock.TextProperty, new Binding { Path = "InputTokens", StringFormat = "{0:N0} in" });
        inTok.Bind(TextBlock.FontSizeProperty, inTok.GetResourceObservable("LorlatoFontSize10"));
        inTok.Bind(TextBlock.ForegroundProperty, inTok.GetResourceObservable("LorlatoNeonOrange"));
        Grid.SetColumn(inTok, 2);
        root.Children.Add(inTok);

        var spend = new TextBlock();
        spend.FontWeight = FontWeight.SemiBold;
        // CostText is bound without a format, so the row's data must supply the finished string.
        spend.Bind(TextBlock.TextProperty, new Binding { Path = "CostText" });
        spend.Bind(TextBlock.FontSizeProperty, spend.GetResourceObservable("LorlatoFontSize10"));
        spend.Bind(TextBlock.ForegroundProperty, spend.GetResourceObservable("LorlatoNeonGreen"));
        Grid.SetColumn(spend, 3);
        root.Children.Add(spend);

        // The grid is returned unattached, and the caller decides where it goes.
        return root;
    }

    // Same row layout, with output tokens in the third column.
    private Control BuildOutputStatusBar()
    {
        var root = new Grid();
        // These column widths match BuildStatusBar, so a width change in one builder needs the
        // same change in the other to keep both layouts identical.
        root.ColumnDefinitions = new ColumnDefinitions("*,90,90,90");
        root.Margin = new Thickness(0, 0, 0, 3);

        var name = new TextBlock();
        name.TextTrimming = TextTrimming.CharacterEllipsis;
        name.Bind(TextBlock.TextProperty, new Binding { Path = "Name" });
        name.Bind(TextBlock.FontSizeProperty, name.GetResourceObservable("LorlatoFontSize11"));
        name.Bind(TextBlock.ForegroundProperty, name.GetResourceObservable("LorlatoTextPrimary"));
        Grid.SetColumn(name, 0);
        root.Children.Add(name);

        var callCount = new TextBlock();
        callCount.Bind(TextBlock.TextProperty, new Binding { Path = "Calls", StringFormat = "{0} calls" });
        callCount.Bind(TextBlock.FontSizeProperty, callCount.GetResourceObservable("LorlatoFontSize10"));
        callCount.Bind(TextBlock.ForegroundProperty, callCount.GetResourceObservable("LorlatoTextMuted"));
        Grid.SetColumn(callCount, 1);
        root.Children.Add(callCount);

        var outTok = new TextBlock();
        outTok.Bind(TextBlock.TextProperty, new Binding { Path = "OutputTokens", StringFormat = "{0:N0} out" });
        outTok.Bind(TextBlock.FontSizeProperty, outTok.GetResourceObservable("LorlatoFontSize10"));
        // Output tokens use the secondary text colour, while input tokens use the orange accent.
        outTok.Bind(TextBlock.ForegroundProperty, outTok.GetResourceObservable("LorlatoTextSecondary"));
        Grid.SetColumn(outTok, 2);
        root.Children.Add(outTok);

        var cost = new TextBlock();
        cost.FontWeight = FontWeight.SemiBold;
        cost.Bind(TextBlock.TextProperty, new Binding { Path = "CostText" });
        cost.Bind(TextBlock.FontSizeProperty, cost.GetResourceObservable("LorlatoFontSize10"));
        cost.Bind(TextBlock.ForegroundProperty, cost.GetResourceObservable("LorlatoNeonGreen"));
        Grid.SetColumn(cost, 3);
        root.Children.Add(cost);

        return root;
    }
}
