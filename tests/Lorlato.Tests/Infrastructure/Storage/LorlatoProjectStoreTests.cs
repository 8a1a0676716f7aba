using System.Text.Json.Nodes;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Storage;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Storage;

public sealed class LorlatoProjectStoreTests : IDisposable
{
    private readonly TempFolder _temp = new();

    public void Dispose() => _temp.Dispose();

    private string Lorlato(string file) => Path.Combine(Directory.CreateDirectory(_temp.File(".lorlato")).FullName, file);

    [Fact]
    public async Task Project_settings_keep_unknown_keys_through_load_and_save()
    {
        File.WriteAllText(Lorlato("project.json"), """{"formatVersion":1,"name":"Shop","future":{"mode":[1,2]},"note":"x"}""");
        var store = new LorlatoProjectStore(_temp.File("lorlato.json"));

        var settings = await store.LoadProjectSettingsAsync(_temp.Path);
        Assert.Equal("Shop", settings.Name);
        Assert.Equal("""{"mode":[1,2]}""", settings.Extras["future"]);
        settings.Description = "changed";
        await store.SaveProjectSettingsAsync(_temp.Path, settings);

        var written = JsonNode.Parse(File.ReadAllText(Lorlato("project.json")))!;
        Assert.Equal(2, written["future"]!["mode"]![1]!.GetValue<int>());
        Assert.Equal("x", written["note"]!.GetValue<string>());
        Assert.Null(written["extras"]);
        var reloaded = await store.LoadProjectSettingsAsync(_temp.Path);
        Assert.Equal(("changed", 2), (reloaded.Description, reloaded.Extras.Count));
    }

    [Fact]
    public async Task A_file_from_a_newer_format_is_refused()
    {
        File.WriteAllText(Lorlato("workspace.json"), """{"formatVersion":2}""");

        await Assert.ThrowsAsync<InvalidDataException>(() => new LorlatoProjectStore(_temp.File("lorlato.json")).LoadWorkspaceManifestAsync(_temp.Path));
    }

    [Fact]
    public async Task Legacy_manifest_json_is_read_and_workspace_designs_keep_their_file_name()
    {
        File.WriteAllText(Lorlato("manifest.json"), """{"name":"Old"}""");
        var store = new LorlatoProjectStore(_temp.File("lorlato.json"));
        var legacy = await store.LoadProjectSettingsAsync(_temp.Path);
        Assert.Equal(("Old", 1), (legacy.Name, legacy.FormatVersion));

        await store.SaveWorkspaceManifestAsync(_temp.Path, new WorkspaceManifest { OpenDesigns = [new ManifestDesignRef { Id = "d1" }], ActiveFile = "a.cs" });
        Assert.Equal("d1", JsonNode.Parse(File.ReadAllText(Lorlato("workspace.json")))!["designs"]![0]!["id"]!.GetValue<string>());
        Assert.Equal("d1", Assert.Single((await store.LoadWorkspaceManifestAsync(_temp.Path)).OpenDesigns).Id);
    }
}
