using System.Net.NetworkInformation;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using Avalonia.Threading;
using AvaloniaEdit;
using Lorlato.App;
using Lorlato.App.ViewModels;
using Lorlato.Client;
using Lorlato.Core.Models;
using Lorlato.Server.Contracts;
using Lorlato.McpServer;
using Iciclecreek.Avalonia.Terminal;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
#if WORKSPACE_WINDOW_REPEATS // the window's one constructor is WorkspaceWindow.ConstructorAndWiring.axaml.cs
    public WorkspaceWindow()
    {
        InitializeComponent();
    }
#endif

    // Connection row: address, sent/received byte counts and packet count.
    private static Control BuildConnectionRow()
    {
        // Three columns: the address takes the remaining width, traffic is fixed at 90 and packets
        // at 60, so long addresses never push the counts out of line.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,90,60"),
            Margin = new Thickness(0, 1, 0, 1)
        };

        var address = new TextBlock();
        row.Children.Add(address);
        Grid.SetColumn(address, 0);
        // Fonts and colours follow the theme resource through an observable, so a theme switch
        // restyles existing rows without rebuilding them.
        BindResource(address, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(address, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        // The reflection binding resolves "Address" against whatever DataContext the row receives;
        // a missing property leaves the text empty rather than failing at build time.
        address.Bind(TextBlock.TextProperty, new ReflectionBinding("Address"));

        var traffic = new TextBlock();
        row.Children.Add(traffic);
        Grid.SetColumn(traffic, 1);
        BindResource(traffic, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(traffic, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
        var sent = new Run();
        sent.Bind(Run.TextProperty, new ReflectionBinding("BytesSent") { StringFormat = "↑{0}" });
        // A TextBlock created in code is given an Inlines collection, so the null-forgiving access
        // holds here.
        traffic.Inlines!.Add(sent);
        // A literal space Run keeps the sent and received values apart, e.g. 1200 sent and 800
        // received show as "↑1200 ↓800".
        traffic.Inlines.Add(new Run { Text = " " });
        var received = new Run();
        received.Bind(Run.TextProperty, new ReflectionBinding("BytesReceived") { StringFormat = "↓{0}" });
        traffic.Inlines.Add(received);

        var packets = new TextBlock();
        row.Children.Add(packets);
        Grid.SetColumn(packets, 2);
        BindResource(packets, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(packets, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        packets.Bind(TextBlock.TextProperty, new ReflectionBinding("Packets"));

        return row;
    }

    // Protocol row: protocol name, proportional bar and byte total.
    private static Control BuildProtocolRow()
    {
        // The name column is fixed at 60 and the byte total at 50, leaving the middle star column
        // as the track the bar grows along.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("60,*,50"),
            Margin = new Thickness(0, 1, 0, 1)
        };

        var protocol = new TextBlock();
        row.Children.Add(protocol);
        Grid.SetColumn(protocol, 0);
        BindResource(protocol, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(protocol, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        protocol.Bind(TextBlock.TextProperty, new ReflectionBinding("Protocol"));

        // Fixed height and half opacity keep the bar a thin, soft marker; its length comes only
        // from the bound width.
        var bar = new Border
        {
            Height = 8,
            CornerRadius = new CornerRadius(2),
            Margin = new Thickness(6, 0, 6, 0),
            Opacity = 0.5
        };
        row.Children.Add(bar);
        Grid.SetColumn(bar, 1);
        BindResource(bar, Border.BackgroundProperty, "LorlatoCyan");
        // Width is taken as given from the item, so the item must supply it already scaled; the
        // Border is not stretched, and a width wider than the column is clipped by the cell.
        bar.Bind(Layoutable.WidthProperty, new ReflectionBinding("Width"));

        var bytes = new TextBlock();
        row.Children.Add(bytes);
        Grid.SetColumn(bytes, 2);
        BindResource(bytes, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(bytes, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        bytes.Bind(TextBlock.TextProperty, new ReflectionBinding("Bytes"));

        return row;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    /// <summary>
    /// Subscribes the property to the resource looked up from the control's position in the tree,
    /// so the value follows the nearest resource dictionary in scope.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string key)
    {
        control.Bind(property, control.GetResourceObservable(key));
    }
#endif
}
