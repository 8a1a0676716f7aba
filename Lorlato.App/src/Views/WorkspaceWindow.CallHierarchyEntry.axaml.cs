/*
 * Builds the visual for one call-hierarchy row in code: a borderless, stretched button holding a
 * three-column grid with the entry's kind, name and location. Text comes from reflection bindings
 * on the row's data context via its Item property. Clicking runs a command taken from the
 * enclosing window's data context.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using System;

namespace Lorlato.App.Views
{
    public partial class WorkspaceWindow
    {
        private static class CallHierarchyEntryTemplate
        {
            public static object Build(IServiceProvider serviceProvider)
            {
                Button button = new Button
                {
                    Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                    BorderThickness = new Avalonia.Thickness(0, 0, 0, 0),
                    Padding = new Avalonia.Thickness(6, 4, 6, 4),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Left
                };
                button.Bind(ToolTip.TipProperty, new ReflectionBinding("Item.FilePath"));
                // The command is read from the DataContext of the nearest Window ancestor rather
                // than from the row.
                button.Bind(Button.CommandProperty,
                    new ReflectionBinding("DataContext.GoToCallHierarchyEntryCommand")
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                        {
                            AncestorType = typeof(Window)
                        }
                    });
                // An empty path binds the parameter to the row's whole data context, so the
                // command receives that object, not Item.
                button.Bind(Button.CommandParameterProperty, new ReflectionBinding());

                // Kind and location take their natural widths at the edges, and the name fills the
                // remaining width.
                Grid grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
                };
                button.Content = grid;

                TextBlock kind = new TextBlock();
                grid.Children.Add(kind);
                Grid.SetColumn(kind, 0);
                kind.Bind(TextBlock.TextProperty, new ReflectionBinding("Item.Kind"));
                // The resource observable resolves the key once the block is in a tree that holds
                // it, and follows later changes to that resource.
                kind.Bind(TextBlock.FontSizeProperty, kind.GetResourceObservable("LorlatoFontSize9"));
                kind.Bind(TextBlock.ForegroundProperty, kind.GetResourceObservable("LorlatoCyan"));
                kind.Margin = new Avalonia.Thickness(0, 0, 8, 0);
                kind.VerticalAlignment = VerticalAlignment.Center;
                // Kind labels no wider than this keep the name column aligned across rows.
                kind.MinWidth = 58;

                TextBlock name = new TextBlock();
                grid.Children.Add(name);
                Grid.SetColumn(name, 1);
                name.Bind(TextBlock.TextProperty, new ReflectionBinding("Item.Name"));
                name.Bind(TextBlock.FontSizeProperty, name.GetResourceObservable("LorlatoFontSize11"));
                name.Bind(TextBlock.ForegroundProperty, name.GetResourceObservable("LorlatoTextPrimary"));
                name.VerticalAlignment = VerticalAlignment.Center;

                TextBlock location = new TextBlock();
                grid.Children.Add(location);
                Grid.SetColumn(location, 2);
                location.Bind(TextBlock.TextProperty, new ReflectionBinding("Item.LocationText"));
                location.Bind(TextBlock.FontSizeProperty, location.GetResourceObservable("LorlatoFontSize9"));
                location.Bind(TextBlock.ForegroundProperty, location.GetResourceObservable("LorlatoTextMuted"));
                location.VerticalAlignment = VerticalAlignment.Center;

                return button;
            }
        }
    }
}
