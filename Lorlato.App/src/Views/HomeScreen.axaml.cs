/*
 * Code-behind for the home screen; its whole layout comes from the paired markup, and the
 * constructor only loads it.
 */
using System.Net.NetworkInformation;
using System.Text.Json;
using Lorlato.Core.Models;
using Lorlato.App.ViewModels;
using Lorlato.App.Services;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Lorlato.App;
using Lorlato.Client;
using Iciclecreek.Avalonia.Terminal;

namespace Lorlato.App.Views;

public partial class HomeScreen : UserControl
{
    public HomeScreen()
    {
        // Named controls and styles from the markup exist only after this call, so it must come
        // first in the constructor.
        InitializeComponent();
    }
}
