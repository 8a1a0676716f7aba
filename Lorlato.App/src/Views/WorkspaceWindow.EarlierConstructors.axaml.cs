/*
 * Builds the workspace window: sets its data context before loading markup, then sets up focus
 * handling and popups.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Lorlato.App.ViewModels;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Passes a null view model, so the window starts with no data context.
    /// </summary>
    public WorkspaceWindow()
        : this(null)
    {
    }

    public WorkspaceWindow(WorkspaceViewModel? viewModel)
    {
        DataContext = viewModel;
        InitializeComponent();
        KeepRefreshInteractionSurfacesFocused();
        ConfigureDefaultLoadBalancersPopup();
        ConfigureEffectBalancerPopup();
    }
}
