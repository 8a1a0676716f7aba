/*
 * Code-behind for the preferences screen, whose layout and behaviour come from the paired markup.
 */
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Lorlato.Core.Models;
using Lorlato.Client;
using Lorlato.App;
using Lorlato.App.Services;
using Lorlato.App.ViewModels;
using Iciclecreek.Avalonia.Terminal;

namespace Lorlato.App.Views;

public partial class PreferencesWorkspaceScreen : UserControl

{
    public PreferencesWorkspaceScreen()
    {
        // Nothing the markup declares is reachable until this call returns.
        InitializeComponent();
    }
}
