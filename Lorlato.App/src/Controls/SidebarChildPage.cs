using System;

namespace Lorlato.App.Controls;

/// <summary>A sub-page entry in the sidebar: its caption and the action that opens it.</summary>
public class SidebarChildPage
{
    public string Label { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to a no-op so an entry with no action can be invoked without a null check.
    /// </summary>
    public Action Open { get; init; } = () => { };
}
