using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Builds one account row in code; every text binds by name through reflection to the row's
    /// DataContext, so renaming Username, Provider, DisplayToken or ConnectedAt breaks the row
    /// silently.
    /// </summary>
    private static Control BuildGitProviderAccountItem()
    {
        // Star column takes the account details, Auto column keeps the button at its natural width
        // on the right.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 4)
        };

        var info = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(info, 0);
        grid.Children.Add(info);

        var status = new Ellipse
        {
            Width = 7,
            Height = 7,
            VerticalAlignment = VerticalAlignment.Center
        };
        BindResource(status, Shape.FillProperty, "LorlatoNeonGreen");
        info.Children.Add(status);

        var username = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        username.Bind(TextBlock.TextProperty, new ReflectionBinding("Username"));
        BindResource(username, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(username, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        info.Children.Add(username);

        var provider = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        provider.Bind(TextBlock.TextProperty, new ReflectionBinding("Provider"));
        BindResource(provider, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(provider, TextBlock.ForegroundProperty, "LorlatoCyan");
        info.Children.Add(provider);

        var token = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        token.Bind(TextBlock.TextProperty, new ReflectionBinding("DisplayToken"));
        BindResource(token, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
        BindResource(token, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(token, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        info.Children.Add(token);

        var connectedAt = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        // The format shows, for example, "connected Mar 4 09:15"; it expects ConnectedAt to be a
        // date value.
        connectedAt.Bind(TextBlock.TextProperty, new ReflectionBinding("ConnectedAt")
        {
            StringFormat = "connected {0:MMM d HH:mm}"
        });
        BindResource(connectedAt, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(connectedAt, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        info.Children.Add(connectedAt);

        var signOut = new Button
        {
            Content = "Sign out",
            Padding = new Thickness(7, 3, 7, 3),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4)
        };
        Grid.SetColumn(signOut, 1);
        BindResource(signOut, Button.FontSizeProperty, "LorlatoFontSize9");
        BindResource(signOut, Button.ForegroundProperty, "LorlatoNeonRed");
        BindResource(signOut, Button.BorderBrushProperty, "LorlatoBorder");
        // The command lives on the window's view model, not on the row's account item, so the
        // binding climbs to the enclosing Window and reads its DataContext; moving this template
        // outside a Window leaves the button without a command.
        signOut.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.SignOutGitProviderCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(Window)
            }
        });
        // An empty binding passes the row's own DataContext, so the command learns which account
        // to sign out.
        signOut.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        grid.Children.Add(signOut);

        return grid;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    private static void BindResource(Control target, AvaloniaProperty property, string key)
    {
        // Resource lookups stay live through an observable, so theme or resource changes restyle
        // existing rows; the key is resolved from the control's position in the tree, so values
        // appear only once the row is attached.
        target.Bind(property, target.GetResourceObservable(key));
    }
#endif
}
