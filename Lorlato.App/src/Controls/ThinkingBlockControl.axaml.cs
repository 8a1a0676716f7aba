/*
 * Avalonia collapsible block: clicking the header shows or hides the body and swaps the chevron,
 * while SetDuration writes elapsed seconds into a badge.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Lorlato.App.Controls;

public partial class ThinkingBlockControl : UserControl
{
    /// <summary>
    /// Starts false, so the first click shows the body.
    /// </summary>
    private bool _isExpanded = false;

    public ThinkingBlockControl()
    {
        InitializeComponent();
    }

    private void OnToggleHeaderClicked(object? sender, RoutedEventArgs e)
    {
        _isExpanded = !_isExpanded;
        ThinkingBody.IsVisible = _isExpanded;
        ChevronText.Text = _isExpanded ? "▼" : "▶";
    }

    public void SetDuration(double seconds)
    {
        // F1 keeps one decimal, so 12 gives "Thought for 12.0s".
        ElapsedBadgeText.Text = $"Thought for {seconds:F1}s";
    }
}
