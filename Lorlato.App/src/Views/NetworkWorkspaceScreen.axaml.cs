/*
 * Code-behind for the network capture screen. It loads the markup, then takes the screen's data
 * context from the application's service container, so the markup's bindings resolve against that
 * model.
 */
using System.Net.NetworkInformation;
using System.Text.Json;
using Lorlato.Core.Models;
using Lorlato.App;
using Lorlato.Client;
using Lorlato.Server.Contracts;
using Lorlato.McpServer;
using Lorlato.App.ViewModels;
using AvaloniaEdit;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Iciclecreek.Avalonia.Terminal;

namespace Lorlato.App.Views;

public partial class NetworkWorkspaceScreen : UserControl
{
    public NetworkWorkspaceScreen()
    {
        // The markup loads before DataContext is set. If App.Services is null or has no such model
        // registered, DataContext stays null and the bindings have no source.
        InitializeComponent();
        // The capture page's model comes from the program's container, with its live source.
        DataContext = App.Services?.GetService(typeof(NetworkViewModel));
    }
}
