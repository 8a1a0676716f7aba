/*
 * Opens the prompt-artifact execution window for this workspace's view model, modal over the owner
 * window when one is set and free-standing otherwise.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Lorlato.App.Helpers;
using Lorlato.App.Services;
using Lorlato.App.ViewModels;
using Lorlato.Core.Models.Automation;
using Lorlato.Core.Models.Evidence;
using Lorlato.Core.Models.Execution;
using Lorlato.Core.Models.Plans;
using Lorlato.Core.Services.Plans;
using Lorlato.Infrastructure.Diagnostics;
using RemoteCommand = Lorlato.Client.Models.RemoteCommand;
using CoreExecution = Lorlato.Core.Services.Execution;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    private void ExecutePromptArtifactButton_Click(object? sender, RoutedEventArgs e)
    {
        // The window gets the same view model instance this workspace uses.
        var window = new ExecutePromptArtifactWindow(ViewModel);
        if (Owner is Window parent)
        {
            window.ShowDialog(parent);
        }
        else
        {
            window.Show();
        }
    }

}
