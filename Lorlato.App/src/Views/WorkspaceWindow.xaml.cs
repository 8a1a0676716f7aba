using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using AvaloniaEdit.Editing;
using AvaloniaEdit.TextMate;
using Lorlato.App.ViewModels;
using System.ComponentModel;
using Lorlato.App.Converters;
using Lorlato.Core.Models;
using ShapePath = Avalonia.Controls.Shapes.Path;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Bridges view model events back to the window; Window and ViewModel must be set before any
    /// handler is attached.
    /// </summary>
    private sealed class ViewModelObserver
    {
        public WorkspaceWindow Window = null!;
        public WorkspaceViewModel ViewModel = null!;

        internal void OnTaskUpdated(AgentTask task) { Window.MainVisualDagControl?.UpdateRoleStatus(task.AssignedRole, task.Status); }

        /// <summary>
        /// Work is posted to the UI thread because property changes may be raised from background
        /// threads.
        /// </summary>
        internal void OnViewModelPropertyChanged(object? s, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsRightSidebarVisible")
            {
                // Reads the flag again when the post runs, so several quick toggles apply the
                // latest value.
                Dispatcher.UIThread.Post(ApplyRightSidebarVisibility);
            }
            // Any change to design state, selection, grid visibility, cell size or the markup an
            // edit rewrites redraws the whole canvas.
            if (args.PropertyName is "CurrentDesign" or "SelectedDesignNode" or "IsDesignViewActive" or "IsDesignGridVisible" or "DesignGridCellSize" or "DesignPreviewCode")
            {
                Dispatcher.UIThread.Post(Window.RefreshDesignCanvas);
            }
            if (args.PropertyName == nameof(WorkspaceViewModel.Problems))
            {
                OnDiagnosticsChanged();
            }
        }

        internal void ApplyRightSidebarVisibility() { Window.SetRightSidebarVisible(ViewModel.IsRightSidebarVisible); }

        internal void OnDiagnosticsChanged() { Dispatcher.UIThread.Post(Window.RefreshDiagnosticSquiggles); }
    }

    private WidthThresholdConverter CreateProviderChipConverter()
    {
        return new WidthThresholdConverter(() => (DataContext as WorkspaceViewModel)?.ActiveProviderName is { Length: > 0 } name ? name : null);
    }

    private static ITemplate<Panel?> CreateFileTabsPanelTemplate()
    {
        return new FuncTemplate<Panel?>(() =>
        {
            var panel = new StackPanel();
            // Template priority lets styles and local values set on the panel override this
            // orientation and spacing.
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            panel.SetValue(StackPanel.SpacingProperty, 2d, BindingPriority.Template);
            return panel;
        });
    }

    private IDataTemplate CreateFileTabTemplate()
    {
        return new FuncDataTemplate<object>((_, _) =>
        {
            var chip = new Border();
            chip.Classes.Add("tab-chip");
            // The "active" class follows the item's IsSelected, so the selected tab is styled
            // without code.
            chip.BindClass("active", new ReflectionBinding("IsSelected"), null);
            // Direct plus Bubble routing means a press on the title or icon also reaches the tab
            // handler, not only a press on the chip itself.
            chip.AddHandler(InputElement.PointerPressedEvent, OnFileTabHeaderClicked, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8d,
            };
            chip.Child = content;

            var icon = new ShapePath
            {
                Width = 11d,
                Height = 11d,
                Stretch = Stretch.Uniform,
                StrokeThickness = 1.4d,
                Data = Geometry.Parse("M3 1h6l4 4v10H3z M9 1v4h4"),
                VerticalAlignment = VerticalAlignment.Center,
            };
            BindResource(icon, Shape.StrokeProperty, "LorlatoTextMuted");
            content.Children.Add(icon);

            var title = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
            };
            title.Bind(TextBlock.TextProperty, new ReflectionBinding("Title"));
            BindResource(title, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
            BindResource(title, TextBlock.FontSizeProperty, "LorlatoFontSize11");
            content.Children.Add(title);

            var dirtyMarker = new TextBlock
            {
                Text = "*",
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center,
            };
            BindResource(dirtyMarker, TextBlock.ForegroundProperty, "LorlatoNeonOrange");
            BindResource(dirtyMarker, TextBlock.FontSizeProperty, "LorlatoFontSize11");
            // The asterisk is only visible while the file item reports IsDirty.
            dirtyMarker.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsDirty"));
            ToolTip.SetTip(dirtyMarker, "Unsaved changes (auto-saves every 30s / after 10 edits)");
            content.Children.Add(dirtyMarker);

            // The fill is white at zero alpha, so the button shows no background of its own over
            // the chip.
            var closeButton = new Button
            {
                Content = "x",
                Background = new ImmutableSolidColorBrush(16777215u),
                BorderThickness = new Thickness(0d, 0d, 0d, 0d),
                Padding = new Thickness(3d, 0d, 3d, 0d),
            };
            BindResource(closeButton, Avalonia.Controls.Primitives.TemplatedControl.FontSizeProperty, "LorlatoFontSize10");
            BindResource(closeButton, Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty, "LorlatoTextMuted");
            // The tab's DataContext is the file item, so the command is resolved from the window's
            // view model through an ancestor binding.
            closeButton.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.CloseTabCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) },
            });
            // An empty binding passes the tab's own item as the parameter, telling the command
            // which file to close.
            closeButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
            ToolTip.SetTip(closeButton, "Close file");
            content.Children.Add(closeButton);

            return chip;
        });
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    /// <summary>
    /// Binding to the resource observable keeps values current when resources or the theme change
    /// later.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string key)
    {
        control.Bind(property, control.GetResourceObservable(key));
    }
#endif
}
