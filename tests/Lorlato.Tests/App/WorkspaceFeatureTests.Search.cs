/*
 * Covers two workspace features: git provider accounts that persist across view model instances on
 * one folder, and semantic search over the workspace's sources. Each persistence check initializes
 * a new view model on the same folder, so the values it reads must come from saved state.
 */
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>Git provider accounts and the semantic search of the Source control and Search views.</summary>
public sealed partial class WorkspaceFeatureTests
{
    [Fact]
    public async Task Git_provider_sign_in_is_kept_for_the_next_start_and_sign_out_forgets_it()
    {
        var folder = NewFolder("accounts");
        var vm = NewViewModel();
        await vm.InitializeWorkspaceAsync(folder);
        vm.SelectedGitProvider = "Self-hosted Gitea";
        (vm.NewGitUsername, vm.NewGitToken) = ("dev", "token-1234");
        await vm.SignInGitProviderCommand.ExecuteAsync(null);
        Assert.Empty(vm.GitProviderAccounts); // a self-hosted provider needs its host
        Assert.Equal("Sign-in needs a host, a user name and a token.", vm.GitAccountStatusText);

        // With a host added, the same sign-in succeeds, and the next instance reads back the host,
        // user name and token.
        vm.NewGitProviderHost = "https://git.example.org";
        await vm.SignInGitProviderCommand.ExecuteAsync(null);
        var next = NewViewModel();
        await next.InitializeWorkspaceAsync(folder);
        var account = Assert.Single(next.GitProviderAccounts);
        Assert.Equal(("https://git.example.org", "dev", "token-1234"), (account.HostUrl, account.Username, account.Token));

        await next.SignOutGitProviderCommand.ExecuteAsync(account);
        var third = NewViewModel();
        await third.InitializeWorkspaceAsync(folder);
        Assert.Empty(third.GitProviderAccounts);
    }

    [Fact]
    public async Task A_search_worded_unlike_the_code_ranks_the_function_first_and_opens_it_at_its_line()
    {
        var folder = NewFolder("search");
        // The query "add two numbers" shares no words with sum's source, so ranking sum first
        // depends on matching by meaning rather than by text.
        File.WriteAllText(Path.Combine(folder, "math.js"), "function greet(name) {\n  return 'Hello ' + name;\n}\n\nfunction sum(a, b) {\n  return a + b;\n}\n");
        var vm = NewViewModel();
        await vm.InitializeWorkspaceAsync(folder);

        vm.SearchQuery = "add two numbers";
        await vm.SearchWorkspaceCommand.ExecuteAsync(null);
        var best = vm.SearchResults.First();
        Assert.Equal("sum", best.SymbolName);

        vm.OpenSearchMatchCommand.Execute(best);
        // Counting from 1, the file's fifth line is function sum. Opening the match puts the caret
        // there and switches to the editor-and-chat view.
        Assert.Equal((Path.Combine(folder, "math.js"), 5), (vm.SelectedTab!.FilePath, vm.SelectedTab.CaretLine));
        Assert.True(vm.IsEditorAndChatViewActive);
    }
}
