/*
 * Builds one row of a role-to-model assignment list in code. The row is a six-column grid holding
 * the role's name and description, a model picker, media-input options, a local-only toggle with a
 * warning mark, a reasoning-effort button and an apply-to-all button. Plain bindings resolve
 * against the row's own data context, the role item. WindowBinding instead climbs to the enclosing
 * Window's DataContext for shared lists and commands. Colours and font sizes come from resource
 * observables, so they follow resource changes at runtime rather than being fixed at build time.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Lorlato.App.ViewModels;
using Avalonia.Markup.Xaml.Templates;
using PointerEventArgs = Avalonia.Input.PointerEventArgs;
namespace Lorlato.App.Views;
public partial class WorkspaceWindow : Window
{
    private partial class ItemTemplates
    {
        /// <summary>
        /// Each call creates a brand-new control tree, so one builder can serve any number of rows
        /// without sharing controls between them.
        /// </summary>
        public static object BuildModelAssignmentRow(System.IServiceProvider serviceProvider)
        {
            // Binds to an observable of the resource rather than a one-off lookup, so the property
            // updates whenever the resource under that key is replaced, for example by a theme
            // switch.
            void BindResource(Control control, AvaloniaProperty property, string key) =>
                control.Bind(property, control.GetResourceObservable(key));

            // Prefixes the path with "DataContext." and targets the nearest ancestor Window. For
            // example, WindowBinding("AssignableModels") reads Window.DataContext.AssignableModels
            // instead of a property on the row item. ReflectionBinding resolves names by
            // reflection at runtime, so a misspelled path is not caught at build time.
            ReflectionBinding WindowBinding(string path) => new ReflectionBinding("DataContext." + path)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
            };

            // The role label gets a fixed 190 width so labels line up across rows. The model
            // picker's star column takes the spare width, and the four Auto columns size to their
            // content. The bottom margin spaces consecutive rows 6 apart.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("190,*,Auto,Auto,Auto,Auto"),
                Margin = new Thickness(0, 0, 0, 6)
            };

            var roleInfo = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(roleInfo, 0);
            grid.Children.Add(roleInfo);

            var roleName = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Role name and description bind without a RelativeSource, so they read from this
            // row's item and only flow one way into the text.
            roleName.Bind(TextBlock.TextProperty, new ReflectionBinding("RoleName"));
            BindResource(roleName, TextBlock.FontSizeProperty, "LorlatoFontSize11");
            BindResource(roleName, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
            roleInfo.Children.Add(roleName);

            var roleDescription = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            roleDescription.Bind(TextBlock.TextProperty, new ReflectionBinding("RoleDescription"));
            BindResource(roleDescription, TextBlock.FontSizeProperty, "LorlatoFontSize9");
            BindResource(roleDescription, TextBlock.ForegroundProperty, "LorlatoTextMuted");
            roleInfo.Children.Add(roleDescription);

            var modelBox = new ComboBox
            {
                Padding = new Thickness(6, 3, 6, 3),
                HorizontalAlignment = HorizontalAlignment.Left,
                MinWidth = 220
            };
            Grid.SetColumn(modelBox, 1);
            grid.Children.Add(modelBox);
            // The item list comes from the window view model, so every row offers the same
            // choices. The TwoWay selection writes the chosen entry back to ModelName on this
            // row's item. A ModelName value must match an entry in that list for the box to
            // display it as selected.
            modelBox.Bind(ComboBox.ItemsSourceProperty, WindowBinding("AssignableModels"));
            modelBox.Bind(ComboBox.SelectedItemProperty, new ReflectionBinding("ModelName") { Mode = BindingMode.TwoWay });
            BindResource(modelBox, ComboBox.FontSizeProperty, "LorlatoFontSize11");
            BindResource(modelBox, ComboBox.BackgroundProperty, "LorlatoBgInput");
            ToolTip.SetTip(modelBox, "Model or enabled fallback tier for this execution mode");

            var mediaPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetColumn(mediaPanel, 2);
            grid.Children.Add(mediaPanel);

            var mediaCheck = new CheckBox
            {
                Content = "Media in"
            };
            // TwoWay, so ticking or clearing the box writes NeedsMediaInput on the row item.
            mediaCheck.Bind(CheckBox.IsCheckedProperty, new ReflectionBinding("NeedsMediaInput") { Mode = BindingMode.TwoWay });
            BindResource(mediaCheck, CheckBox.FontSizeProperty, "LorlatoFontSize10");
            BindResource(mediaCheck, CheckBox.ForegroundProperty, "LorlatoTextSecondary");
            ToolTip.SetTip(mediaCheck, "Give this step a model that can read images, audio or video as well as text");
            mediaPanel.Children.Add(mediaCheck);

            var mediaKindsBox = new ComboBox
            {
                Padding = new Thickness(5, 2, 5, 2),
                MinWidth = 110
            };
            mediaKindsBox.Bind(ComboBox.ItemsSourceProperty, WindowBinding("MediaInputKinds"));
            mediaKindsBox.Bind(ComboBox.SelectedItemProperty, new ReflectionBinding("MediaKinds") { Mode = BindingMode.TwoWay });
            // Visibility follows WantsMedia on the row item, which is a different property from
            // the NeedsMediaInput that the checkbox writes. The kinds picker appears only when the
            // item reports WantsMedia as true.
            mediaKindsBox.Bind(Visual.IsVisibleProperty, new ReflectionBinding("WantsMedia"));
            BindResource(mediaKindsBox, ComboBox.FontSizeProperty, "LorlatoFontSize10");
            BindResource(mediaKindsBox, ComboBox.BackgroundProperty, "LorlatoBgInput");
            ToolTip.SetTip(mediaKindsBox, "Which kinds of media this step needs");
            mediaPanel.Children.Add(mediaKindsBox);

            var privacyPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                Margin = new Thickness(10, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(privacyPanel, 3);
            grid.Children.Add(privacyPanel);

            var localOnlyCheck = new CheckBox
            {
                VerticalAlignment = VerticalAlignment.Center,
                Content = "Local only"
            };
            // TwoWay, so toggling writes NeedsPrivateModel on the row item.
            localOnlyCheck.Bind(CheckBox.IsCheckedProperty, new ReflectionBinding("NeedsPrivateModel") { Mode = BindingMode.TwoWay });
            BindResource(localOnlyCheck, CheckBox.FontSizeProperty, "LorlatoFontSize10");
            BindResource(localOnlyCheck, CheckBox.ForegroundProperty, "LorlatoTextSecondary");
            ToolTip.SetTip(localOnlyCheck, "Run this step on a model on your own machine, so nothing is sent to a company or used to train one");
            privacyPanel.Children.Add(localOnlyCheck);

            var conflictMark = new TextBlock
            {
                Text = "!",
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            BindResource(conflictMark, TextBlock.FontSizeProperty, "LorlatoFontSize11");
            BindResource(conflictMark, TextBlock.ForegroundProperty, "LorlatoNeonOrange");
            // The mark's text never changes; only its visibility does, driven by
            // HasPrivacyConflict on the row item.
            conflictMark.Bind(Visual.IsVisibleProperty, new ReflectionBinding("HasPrivacyConflict"));
            ToolTip.SetTip(conflictMark, "This step is marked local-only but the chosen model is a cloud one. Pick a local provider, or add one in the Fallback tiers.");
            privacyPanel.Children.Add(conflictMark);

            var effortButton = new Button
            {
                Padding = new Thickness(6, 3, 6, 3),
                Margin = new Thickness(8, 0, 0, 0),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(effortButton, 4);
            grid.Children.Add(effortButton);
            // TargetNullValue covers a null ReasoningSummary, and FallbackValue covers a path that
            // cannot be resolved, such as before the data context is set. Either way the button
            // shows "Effort: Inherit" rather than going blank.
            effortButton.Bind(Button.ContentProperty, new ReflectionBinding("ReasoningSummary")
            {
                TargetNullValue = "Effort: Inherit",
                FallbackValue = "Effort: Inherit"
            });
            BindResource(effortButton, Button.FontSizeProperty, "LorlatoFontSize9");
            BindResource(effortButton, Button.ForegroundProperty, "LorlatoCyan");
            effortButton.Bind(Button.CommandProperty, WindowBinding("CycleRoleReasoningEffortCommand"));
            // An empty ReflectionBinding binds to the data context itself. The window-level
            // command therefore receives this row's item and knows which role's effort to cycle.
            effortButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
            ToolTip.SetTip(effortButton, "Thinking + Effort for this role. Click to cycle Inherit -> Minimal -> Low -> Medium -> High -> Ultra");

            var applyAllButton = new Button
            {
                Content = "Apply to all",
                Padding = new Thickness(6, 3, 6, 3),
                Margin = new Thickness(8, 0, 0, 0),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(applyAllButton, 5);
            grid.Children.Add(applyAllButton);
            BindResource(applyAllButton, Button.FontSizeProperty, "LorlatoFontSize9");
            BindResource(applyAllButton, Button.ForegroundProperty, "LorlatoCyan");
            applyAllButton.Bind(Button.CommandProperty, WindowBinding("ApplyModelToAllModesCommand"));
            // Passes this row's item in the same way, so the window command knows whose model to
            // copy to every mode.
            applyAllButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
            ToolTip.SetTip(applyAllButton, "Use this role's model for every execution mode");

            // Returned as object for the template machinery to host. All bindings take effect once
            // the grid receives a data context and joins a Window's visual tree.
            return grid;
        }
    }
}
