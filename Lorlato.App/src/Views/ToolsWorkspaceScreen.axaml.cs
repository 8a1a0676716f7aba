/*
 * Code-behind for the tools screen. The constructor only loads the paired markup, so any data
 * context must be supplied from outside.
 */
using System.Text.Json;
using AvaloniaEdit;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using Avalonia.Media;
using Avalonia.Threading;
using Lorlato.App;
using Lorlato.App.Services;
using Lorlato.App.ViewModels;
using Lorlato.Core.Models;
using Lorlato.Server.Contracts;
using Lorlato.McpServer;
using Lorlato.Client;
using Iciclecreek.Avalonia.Terminal;

namespace Lorlato.App.Views;

public partial class ToolsWorkspaceScreen : UserControl

{
    public ToolsWorkspaceScreen()
    {
        // Building the markup's control tree has to happen before any code touches controls it
        // names.
        InitializeComponent();
    }
}
