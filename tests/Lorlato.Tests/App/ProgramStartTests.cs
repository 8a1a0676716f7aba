using Lorlato.App.ViewModels;
using Lorlato.Core.Interfaces;
using Lorlato.Infrastructure.Storage;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>
/// The program's start as App builds it: the production container (its workspace store under a
/// throwaway config folder), the workspace view model and the project-template wizard.
/// </summary>
[Collection(nameof(ProgramStartTests))]
public sealed class ProgramStartTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("lorlato-start-").FullName;
    private readonly string? _savedConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    private readonly IServiceCollection _services = new ServiceCollection();
    private readonly ServiceProvider _provider;

    public ProgramStartTests()
    {
        // The container builds the store as new SqliteEncryptedDatabase(string.Empty), which lives
        // under the user's application data folder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
        Lorlato.App.App.ConfigureServicesForTesting(_services);
        _provider = _services.BuildServiceProvider();
    }

    public void Dispose()
    {
        _provider.DisposeAsync().AsTask().GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _savedConfigHome);
    }

    [Fact]
    public void Container_resolves_every_registration()
    {
        foreach (var descriptor in _services)
        {
            Assert.NotNull(_provider.GetRequiredService(descriptor.ServiceType));
        }
    }

    [Fact]
    public async Task Opened_workspace_becomes_the_most_recent_and_is_reopened_by_the_start_path()
    {
        var folder = Directory.CreateDirectory(Path.Combine(_root, "project")).FullName;
        File.WriteAllText(Path.Combine(folder, "main.c"), "int main(void) { return 0; }\n");

        var viewModel = _provider.GetRequiredService<WorkspaceViewModel>();
        await viewModel.InitializeWorkspaceAsync(folder);

        Assert.Equal("project — Lorlato", viewModel.Title);
        Assert.Contains(viewModel.ProjectRoot!.Children, f => f.Name == "main.c");

        // A second start reads the same file through a new store, as App.OnFrameworkInitializationCompleted does.
        var recent = await new SqliteEncryptedDatabase(string.Empty).GetRecentWorkspacesAsync();
        Assert.Equal(folder, recent[0].RootPath);
    }

    [Fact]
    public void Template_is_scaffolded_into_a_new_folder_and_announced()
    {
        var target = Path.Combine(_root, "NewProject");
        Directory.CreateDirectory(target);
        var wizard = new ProjectTemplateViewModel(target) { SelectedLanguage = "Python" };
        string? created = null;
        wizard.ProjectCreated += folder => created = folder;

        wizard.Create();

        Assert.Equal(target, created);
        Assert.All(wizard.FilesToWrite, file => Assert.True(File.Exists(Path.Combine(target, file)), file));
        Assert.NotEmpty(wizard.FilesToWrite);

        // A second run over the same folder is refused: the files are already there.
        wizard.Create();
        Assert.DoesNotContain("Created", wizard.StatusText);
    }
}
