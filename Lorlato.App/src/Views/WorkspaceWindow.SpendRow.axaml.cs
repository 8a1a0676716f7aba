using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Lorlato.App.ViewModels;
using System;
using System.Threading.Tasks;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
#if WORKSPACE_WINDOW_REPEATS // the window's one constructor is WorkspaceWindow.ConstructorAndWiring.axaml.cs; these constructors and the chrome handlers belong to another product's window (WorkspaceWindow.ForeignLayout.axaml)
    public WorkspaceWindow(WorkspaceWindowViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>
    /// Parameterless form for designer and XAML loaders; it needs App.WorkspaceWindowViewModel
    /// already set, otherwise it throws instead of building a window with no view model.
    /// </summary>
    public WorkspaceWindow() : this(
        (App.WorkspaceWindowViewModel
         ?? throw new InvalidOperationException(
             "App has no WorkspaceWindowViewModel — App.Initialize did not run, or "
             + "the DI provider is missing the VM registration."))
        .CreateIdle())
    {
    }

    private void PointerPressedHandler(object? sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }

    private void OnClose(object? sender, RoutedEventArgs e)
    {
        // With content open, the view model decides whether closing may proceed; with nothing open
        // the window closes at once.
        if (DataContext is WorkspaceWindowViewModel vm && vm.ContentVm is not null)
        {
            // Fire-and-forget so the click handler returns immediately; the window stays open
            // until RequestCloseAsync answers true.
            _ = HandleCloseRequestAsync(vm);
            return;
        }
        Close();
    }

    private async Task HandleCloseRequestAsync(WorkspaceWindowViewModel vm)
    {
        if (await vm.RequestCloseAsync())
            Close();
    }

    private void OnMinimize(object? sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
#endif

    // One row of the spend list: name, credits, cost and balance.
    private static Control BuildSpendRow()
    {
        // Name column takes the remaining width, so it alone shrinks and is ellipsized; the three
        // value columns stay fixed at 90 pixels each.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(1, GridUnitType.Star),
                new ColumnDefinition(90, GridUnitType.Pixel),
                new ColumnDefinition(90, GridUnitType.Pixel),
                new ColumnDefinition(90, GridUnitType.Pixel),
            },
            Margin = new Thickness(0, 0, 0, 3),
        };

        var name = CreateUsageCell(0, new ReflectionBinding("Name"), "LorlatoTextPrimary");
        name.TextTrimming = TextTrimming.CharacterEllipsis;
        grid.Children.Add(name);

        // CreditsUsd is formatted with two decimals and group separators, e.g. 1234.5 shows as
        // $1,234.50.
        var credits = CreateUsageCell(1, new ReflectionBinding("CreditsUsd") { StringFormat = "${0:N2}" }, "LorlatoCyan");
        grid.Children.Add(credits);

        var cost = CreateUsageCell(2, new ReflectionBinding("CostText"), "LorlatoNeonOrange");
        grid.Children.Add(cost);

        var balance = CreateUsageCell(3, new ReflectionBinding("BalanceText"), "LorlatoNeonGreen");
        balance.FontWeight = FontWeight.SemiBold;
        grid.Children.Add(balance);

        return grid;
    }

    private static TextBlock CreateUsageCell(int column, ReflectionBinding text, string foregroundKey)
    {
        var cell = new TextBlock();
        Grid.SetColumn(cell, column);
        cell.Bind(TextBlock.TextProperty, text);
        // Resource observables follow theme changes, so size and colour update when the resource
        // values change.
        cell.Bind(TextBlock.FontSizeProperty, cell.GetResourceObservable("LorlatoFontSize10"));
        cell.Bind(TextBlock.ForegroundProperty, cell.GetResourceObservable(foregroundKey));
        return cell;
    }
}
