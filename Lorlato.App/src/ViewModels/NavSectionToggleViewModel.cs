using Lorlato.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.App.ViewModels;

/// <summary>
/// One row in the "Manage navigation" panel: one page (or tab) of the app, with
/// a switch to show or hide it from the sidebar.
///
/// Flipping a switch goes through <see cref="WorkspaceViewModel.ToggleNavSection"/>,
/// and the row then re-reads the resulting state from the workspace, so this view model
/// never shows a state the workspace disagrees with.
///
/// Sections that can't be hidden (<see cref="NavVisibility.CanHide"/> is false) are
/// reported as locked.
/// </summary>
public class NavSectionToggleViewModel : ObservableObject
{
    // The owning workspace - we read Section-enabled state off it and ask it to flip
    // switches, so there is a single place (the workspace) that owns navigation
    // visibility at runtime.
    private readonly WorkspaceViewModel _owner;

    // Backing for IsVisible. Written when the user flips the switch (after the
    // workspace confirms the new state) and when Refresh is called.
    private bool _isVisible;

    /// <summary>Which nav section this row controls.</summary>
    public NavSection Section { get; }

    /// <summary>Creates a row for <paramref name="section"/>, reading the initial
    /// visible/hidden state off the owning workspace.</summary>
    public NavSectionToggleViewModel(NavSection section, WorkspaceViewModel owner)
    {
        Section = section;
        _owner = owner;
        CanHide = NavVisibility.CanHide(section);

        _isVisible = owner.IsNavSectionEnabled(section);
    }

    /// <summary>Display name of this section.</summary>
    public string DisplayName => NavVisibility.DisplayName(Section);

    /// <summary>One-line description of what the section is for, shown under the name.</summary>
    public string Description => NavVisibility.Description(Section);

    /// <summary>False for sections the app can't do without. Drives the lock indicator.</summary>
    public bool CanHide { get; }

    /// <summary>True when <see cref="CanHide"/> is false.</summary>
    public bool IsLocked => !CanHide;

    /// <summary>Whether the section currently shows in the sidebar. Flipping this routes
    /// the change through the workspace and then takes the workspace's resulting state.</summary>
    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (_isVisible == value)
            {
                return;
            }

            _owner.ToggleNavSection(Section);
            SetProperty(ref _isVisible, _owner.IsNavSectionEnabled(Section));
            OnPropertyChanged(nameof(StateLabel));
        }
    }

    /// <summary>Label shown next to the switch - "Showing" or "Hidden" - so the row's
    /// state is legible even without looking at the switch's position.</summary>
    public string StateLabel => IsVisible ? "Showing" : "Hidden";

    /// <summary>Re-reads this row's state off the workspace without writing it back.
    /// No-op when the value already matches, so it's safe to call liberally.</summary>
    public void Refresh()
    {
        var enabled = _owner.IsNavSectionEnabled(Section);
        if (_isVisible == enabled)
        {
            return;
        }

        _isVisible = enabled;
        OnPropertyChanged(nameof(IsVisible));
        OnPropertyChanged(nameof(StateLabel));
    }
}
