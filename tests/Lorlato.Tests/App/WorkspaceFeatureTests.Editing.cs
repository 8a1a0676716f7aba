using Lorlato.App.ViewModels;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>
/// The editing, chat and tool jobs of WorkspaceViewModel.11, on the workspace feature tests' fixture.
/// </summary>
public sealed partial class WorkspaceFeatureTests
{
    /// <summary>Waits until the condition holds, checking every 200 ms; fails after the timeout.</summary>
    private static async Task UntilAsync(Func<Task<bool>> condition, int seconds = 60)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));
        while (!await condition())
        {
            await Task.Delay(200, timeout.Token);
        }
    }
}
