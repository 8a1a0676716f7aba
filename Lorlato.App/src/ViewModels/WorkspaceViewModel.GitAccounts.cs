using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// The git provider accounts of the Source control view. Signing in keeps the provider, host,
/// user name and token as an app setting (the encrypted store); signing out forgets them.
/// </summary>
public partial class WorkspaceViewModel
{
    private const string GitProviderAccountsSettingKey = "git-provider-accounts";

    public ObservableCollection<GitProviderAccount> GitProviderAccounts { get; } = [];

    /// <summary>What the last sign-in or sign-out did, a refusal included, shown under the account rows.</summary>
    [ObservableProperty] public partial string GitAccountStatusText { get; set; } = string.Empty;

    /// <summary>Adds the account the sign-in fields name, replacing one of the same host and user.</summary>
    [RelayCommand]
    private async Task SignInGitProviderAsync()
    {
        var host = WorkspaceHelpers.ResolveGitHost(SelectedGitProvider, NewGitProviderHost);
        if (string.IsNullOrWhiteSpace(host) || string.IsNullOrWhiteSpace(NewGitUsername) || string.IsNullOrWhiteSpace(NewGitToken))
        {
            LogGitAccount("Sign-in needs a host, a user name and a token.");
            return;
        }

        var account = new GitProviderAccount { Provider = SelectedGitProvider, HostUrl = host, Username = NewGitUsername.Trim(), Token = NewGitToken.Trim() };
        foreach (var same in GitProviderAccounts.Where(a => a.HostUrl == host && a.Username == account.Username).ToList())
        {
            GitProviderAccounts.Remove(same);
        }

        GitProviderAccounts.Add(account);
        NewGitToken = string.Empty;
        await SaveGitProviderAccountsAsync();
        LogGitAccount($"Signed in to {host} as {account.Username}.");
    }

    [RelayCommand]
    private async Task SignOutGitProviderAsync(GitProviderAccount? account)
    {
        if (account is null || !GitProviderAccounts.Remove(account)) return;
        await SaveGitProviderAccountsAsync();
        LogGitAccount($"Signed out of {account.HostUrl} ({account.Username}).");
    }

    private void LogGitAccount(string message)
    {
        GitAccountStatusText = message;
        SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [GIT] {message}\n";
    }

    private Task SaveGitProviderAccountsAsync() =>
        _workspaceService.SaveAppSettingAsync(GitProviderAccountsSettingKey, JsonSerializer.Serialize(GitProviderAccounts));

    private async Task LoadGitProviderAccountsAsync()
    {
        GitProviderAccounts.Clear();
        if (await _workspaceService.LoadAppSettingAsync(GitProviderAccountsSettingKey) is not { } json) return;
        foreach (var account in JsonSerializer.Deserialize<List<GitProviderAccount>>(json) ?? [])
        {
            GitProviderAccounts.Add(account);
        }
    }
}
