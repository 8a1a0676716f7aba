using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views {
public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Builds the row for one status item; Label, IsLoading and Error are resolved by name at
    /// runtime, so the data item must expose them or the binding stays empty.
    /// </summary>
    private static Control BuildStatusTemplate()
    {
        var panel = new StackPanel();
        panel.Orientation = Orientation.Horizontal;
        panel.Spacing = 6.0;

        var label = new TextBlock();
        panel.Children.Add(label);
        label.Bind(TextBlock.TextProperty, new ReflectionBinding("Label"));
        BindResource(label, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(label, TextBlock.ForegroundProperty, "LorlatoTextPrimary");

        var loading = new TextBlock();
        panel.Children.Add(loading);
        loading.Text = "…";
        BindResource(loading, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(loading, TextBlock.ForegroundProperty, "LorlatoCyan");
        // The busy marker is shown only while IsLoading is true, so its text never changes.
        loading.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsLoading"));

        var error = new TextBlock();
        panel.Children.Add(error);
        error.Bind(TextBlock.TextProperty, new ReflectionBinding("Error"));
        BindResource(error, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(error, TextBlock.ForegroundProperty, "LorlatoNeonRed");

        return panel;
    }

    private static Control BuildAccountTemplate()
    {
        var panel = new StackPanel();
        panel.Orientation = Orientation.Horizontal;
        panel.Spacing = 6.0;
        panel.Margin = new Thickness(0.0, 1.0, 0.0, 1.0);

        var icon = new TextBlock();
        panel.Children.Add(icon);
        icon.Text = "\ud83d\udc64";
        BindResource(icon, TextBlock.FontSizeProperty, "LorlatoFontSize10");

        var name = new TextBlock();
        panel.Children.Add(name);
        name.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        BindResource(name, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        name.FontWeight = FontWeight.SemiBold;
        BindResource(name, TextBlock.ForegroundProperty, "LorlatoTextPrimary");

        var flags = new TextBlock();
        panel.Children.Add(flags);
        BindResource(flags, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(flags, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        flags.VerticalAlignment = VerticalAlignment.Center;

        var loginRun = new Run();
        // OneWay with StringFormat turns the bool into text such as "login=True"; a Run has no
        // converter of its own.
        loginRun.Bind(Run.TextProperty, new ReflectionBinding("CanLogin")
        {
            Mode = BindingMode.OneWay,
            StringFormat = "login={0}"
        });
        flags.Inlines.Add(loginRun);
        // With the leading space in the next format, the two flags read "login=True  ·
        // super=False", with two spaces before the dot.
        flags.Inlines.Add(" ");

        var superRun = new Run();
        superRun.Bind(Run.TextProperty, new ReflectionBinding("IsSuperuser")
        {
            Mode = BindingMode.OneWay,
            StringFormat = " · super={0}"
        });
        flags.Inlines.Add(superRun);

        return panel;
    }

    private static Control BuildItemsPanel()
    {
        var panel = new StackPanel();
        // Template priority lets a style or local value set later on this panel override the
        // horizontal orientation.
        panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
        return panel;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    /// <summary>
    /// The value follows the resource key, so a theme or resource change updates the control while
    /// it stays bound.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string key)
    {
        control.Bind(property, control.GetResourceObservable(key));
    }
#endif
}
}
