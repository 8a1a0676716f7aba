using Avalonia.Controls;
using Lorlato.App.ViewModels;

namespace Lorlato.App.Views;

public partial class ProjectTemplateWindow : Window
{
    public ProjectTemplateWindow()
    {
        InitializeComponent();
    }

    /// <summary>Creates the project into the given folder, reports it and closes.</summary>
    public ProjectTemplateWindow(string targetDirectory, System.Action<string> onCreated) : this()
    {
        // The chained parameterless constructor has already loaded the XAML, so the controls exist
        // before this view model is built.
        var vm = new ProjectTemplateViewModel(targetDirectory);
        vm.ProjectCreated += folder =>
        {
            // The caller's callback gets the folder before Close runs.
            onCreated(folder);
            Close();
        };

        // The DataContext is set only after the event handler is attached.
        DataContext = vm;
    }
}
