/*
 * Implements a sidebar button that shows either a vector icon or a text glyph, plus an optional
 * label, a tooltip and an active highlight drawn with the neon brush. When it has child pages,
 * hovering for a short delay or right-clicking opens a popup listing them, and picking a row
 * raises ChildSelected and closes the popup. A static field records the popup currently open
 * across all instances, so opening one button's menu closes another's. Two timers and the hover
 * flags let the pointer travel from the button into the popup without the popup closing.
 */
using System;
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace Lorlato.App.Controls;

public partial class NeonSidebarButton : UserControl
{
    /// <summary>
    /// Delay in milliseconds between the pointer entering the icon button and the children menu
    /// opening.
    /// </summary>
    private const int HoverOpenDelayMs = 450;
    /// <summary>
    /// Shared by every instance; OpenChildrenMenu closes any other popup stored here before storing
    /// its own.
    /// </summary>
    private static Popup? _openPopup;

    /// <summary>
    /// True while the pointer is over IconButton; the close timer closes the menu only when this
    /// and _isOverPopup are both false.
    /// </summary>
    private bool _isHovered;
    /// <summary>
    /// True while the pointer is over a popup row, set and cleared by the row handlers in
    /// OpenChildrenMenu.
    /// </summary>
    private bool _isOverPopup;
    private DispatcherTimer? _hoverTimer;
    private DispatcherTimer? _closeTimer;

    public static readonly StyledProperty<Geometry?> IconGeometryProperty =
        AvaloniaProperty.Register<NeonSidebarButton, Geometry?>(nameof(IconGeometry));

    public static readonly StyledProperty<string> GlyphProperty =
        AvaloniaProperty.Register<NeonSidebarButton, string>(nameof(Glyph), string.Empty);

    public static readonly StyledProperty<IBrush?> NeonColorProperty =
        AvaloniaProperty.Register<NeonSidebarButton, IBrush?>(nameof(NeonColor), Brushes.Cyan);

    public static readonly StyledProperty<bool> IsActiveProperty =
        AvaloniaProperty.Register<NeonSidebarButton, bool>(nameof(IsActive), false);

    public static readonly StyledProperty<string> LabelProperty =
        AvaloniaProperty.Register<NeonSidebarButton, string>(nameof(Label), string.Empty);

    public static readonly StyledProperty<bool> ShowLabelProperty =
        AvaloniaProperty.Register<NeonSidebarButton, bool>(nameof(ShowLabel), true);

    public static readonly StyledProperty<string> TooltipTextProperty =
        AvaloniaProperty.Register<NeonSidebarButton, string>(nameof(TooltipText), string.Empty);

    public static readonly StyledProperty<string> ChildrenTooltipProperty =
        AvaloniaProperty.Register<NeonSidebarButton, string>(nameof(ChildrenTooltip), string.Empty);

    public ObservableCollection<SidebarChildPage> Children { get; } = new();

    public bool HasChildren => Children.Count > 0;

    public Geometry? IconGeometry
    {
        get => GetValue(IconGeometryProperty);
        set => SetValue(IconGeometryProperty, value);
    }

    public string Glyph
    {
        get => GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public IBrush? NeonColor
    {
        get => GetValue(NeonColorProperty);
        set => SetValue(NeonColorProperty, value);
    }

    public bool IsActive
    {
        get => GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    public string Label
    {
        get => GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public bool ShowLabel
    {
        get => GetValue(ShowLabelProperty);
        set => SetValue(ShowLabelProperty, value);
    }

    public string TooltipText
    {
        get => GetValue(TooltipTextProperty);
        set => SetValue(TooltipTextProperty, value);
    }

    public string ChildrenTooltip
    {
        get => GetValue(ChildrenTooltipProperty);
        set => SetValue(ChildrenTooltipProperty, value);
    }

    /// <summary>
    /// Exposes HasChildren to the property system; its getter reads Children.Count, and change
    /// notifications are raised by hand from the CollectionChanged handler.
    /// </summary>
    private static readonly DirectProperty<NeonSidebarButton, bool> HasChildrenProperty =
        AvaloniaProperty.RegisterDirect<NeonSidebarButton, bool>(nameof(HasChildren), o => o.HasChildren);

    /// <summary>Fires when the main button (not the children menu) is clicked.</summary>
    public event EventHandler<RoutedEventArgs>? Click;

    /// <summary>Fires when the user picks a child row.</summary>
    public event EventHandler<SidebarChildPage>? ChildSelected;

    public NeonSidebarButton()
    {
        InitializeComponent();

        Children.CollectionChanged += (_, _) =>
        {
            // HasChildren has no setter, so the notification is raised here, and the "more" hint
            // and tooltip are refreshed because both depend on HasChildren.
            RaisePropertyChanged(HasChildrenProperty, !HasChildren, HasChildren);
            ApplyIconState();
        };

        // Hover tracking is attached to IconButton only, so the label area does not start the
        // hover timer.
        if (IconButton != null)
        {
            IconButton.PointerEntered += OnPointerEntered;
            IconButton.PointerExited += OnPointerExited;
        }
    }

    /// <summary>
    /// Sync the vector icon / glyph / label / tooltip with the current
    /// property values.
    /// </summary>
    private void ApplyIconState()
    {
        // Without both parts nothing is updated, including the label, the hint and the tooltip
        // further down.
        if (VectorIcon is null || GlyphText is null)
            return;

        // A non-null IconGeometry wins: the glyph text is shown only when IconGeometry is null.
        var hasGlyph = IconGeometry is not null;

        if (hasGlyph)
            VectorIcon.Data = IconGeometry;

        VectorIcon.IsVisible  = hasGlyph;
        GlyphText.IsVisible   = !hasGlyph;
        GlyphText.Text        = Glyph ?? string.Empty;

        if (LabelText != null)
        {
            LabelText.Text     = Label ?? string.Empty;
            LabelText.IsVisible = ShowLabel;
        }

        // The hint is shown only while the button is hovered and has child pages.
        if (MoreHint != null)
            MoreHint.IsVisible = HasChildren && _isHovered;

        if (IconButton != null)
        {
            var baseTip = TooltipText;

            // Example: TooltipText "Reports" and ChildrenTooltip "pages" give "Reports  -  hover
            // or right-click for pages"; with a blank TooltipText the tip is just "pages".
            if (HasChildren && !string.IsNullOrWhiteSpace(ChildrenTooltip))
            {
                baseTip = string.IsNullOrWhiteSpace(baseTip)
                    ? ChildrenTooltip
                    : $"{baseTip}  -  hover or right-click for {ChildrenTooltip}";
            }

            ToolTip.SetTip(IconButton, baseTip);
        }
    }

    private void OnPointerEntered(object? sender, PointerEventArgs e)
    {
        _isHovered = true;
        ApplyIconState();
        // Stops a pending close, so returning to the button from the popup keeps the menu open.
        _closeTimer?.Stop();

        if (!HasChildren)
            return;

        // Each entry replaces the timer; stopping the old one first keeps a stale tick from
        // opening the menu.
        _hoverTimer?.Stop();
        _hoverTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(HoverOpenDelayMs) };
        _hoverTimer.Tick += (_, _) =>
        {
            // Stopping inside the tick makes the timer fire once, and _isHovered is checked again
            // in case the pointer has left meanwhile.
            _hoverTimer?.Stop();

            if (_isHovered)
                OpenChildrenMenu();
        };
        _hoverTimer.Start();
    }

    private void OnPointerExited(object? sender, PointerEventArgs e)
    {
        _isHovered = false;
        ApplyIconState();
        _hoverTimer?.Stop();

        // Checks the shared field, so no close timer starts while no popup is open in any
        // instance.
        if (_openPopup == null)
            return;

        _closeTimer?.Stop();
        // The 250 ms grace period gives the pointer time to reach a popup row, whose
        // PointerEntered sets _isOverPopup and stops this timer.
        _closeTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        _closeTimer.Tick += (_, _) =>
        {
            _closeTimer?.Stop();

            if (!_isHovered && !_isOverPopup)
                CloseChildrenMenu();
        };
        _closeTimer.Start();
    }

    private void OnEntryPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (!HasChildren)
            return;

        var point = e.GetCurrentPoint(this);

        // Only the right button opens the menu here; other presses fall through, so a normal click
        // still reaches the button.
        if (!point.Properties.IsRightButtonPressed)
            return;

        // Opens at once, skipping the hover delay, and cancels the pending hover open so it does
        // not fire a second time.
        _hoverTimer?.Stop();
        OpenChildrenMenu();
        e.Handled = true;
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // Content and tooltip properties go to ApplyIconState, while IsActive and NeonColor only
        // recolour.
        if (change.Property == IconGeometryProperty)
            ApplyIconState();
        else if (change.Property == GlyphProperty)
            ApplyIconState();
        else if (change.Property == LabelProperty ||
                 change.Property == ShowLabelProperty)
            ApplyIconState();
        else if (change.Property == TooltipTextProperty ||
                 change.Property == ChildrenTooltipProperty)
            ApplyIconState();
        else if (change.Property == IsActiveProperty)
            UpdateActiveVisuals(change.GetNewValue<bool>());
        else if (change.Property == NeonColorProperty)
            UpdateActiveVisuals(IsActive);
    }

    private void UpdateActiveVisuals(bool active)
    {
        // A null NeonColor falls back to the LorlatoCyan resource; the idle and background brushes
        // also fall back when their resources are missing.
        var accent = NeonColor
                     ?? this.FindResource("LorlatoCyan") as IBrush;

        var idle = this.FindResource("LorlatoNavIcon") as IBrush
                   ?? new SolidColorBrush(Color.Parse("#7E8798"));

        var activeBg = this.FindResource("LorlatoNavActive") as IBrush
                       ?? Brushes.Transparent;

        // Inactive buttons get a transparent background; the icon, glyph and label switch between
        // the accent and idle brushes.
        if (IconButton != null)
            IconButton.Background = active ? activeBg : Brushes.Transparent;

        if (VectorIcon != null)
            VectorIcon.Stroke = active ? accent : idle;

        if (GlyphText != null)
            GlyphText.Foreground = active ? accent : idle;

        if (LabelText != null)
            LabelText.Foreground = active ? accent : idle;
    }

    private void OnButtonClicked(object? sender, RoutedEventArgs e)
    {
        // Re-raised with this control as sender, so handlers see the sidebar button rather than
        // the inner button.
        Click?.Invoke(this, e);
    }

    private void OpenChildrenMenu()
    {
        if (Children.Count == 0 || ChildrenPopup == null || ChildrenPanel == null)
            return;

        // Closes the menu of whichever other button opened one last.
        if (_openPopup != null && _openPopup != ChildrenPopup)
            _openPopup.IsOpen = false;

        // Rows are rebuilt on every open, so changes to Children show up the next time the menu
        // opens.
        ChildrenPanel.Children.Clear();

        foreach (var child in Children)
        {
            var text = new TextBlock
            {
                Text = child.Label,
                FontSize = 11,
                Padding = new Thickness(12, 7),
                Foreground = this.FindResource("LorlatoTextPrimary") as IBrush ?? Brushes.White
            };

            var row = new Border
            {
                Background = Brushes.Transparent,
                Cursor = new Cursor(StandardCursorType.Hand),
                Child = text
            };

            // Each row's handler reports the page it was built for.
            var captured = child;

            // Selection happens on press, with any mouse button; marking the event handled stops
            // it from reaching controls further up.
            row.PointerPressed += (_, args) =>
            {
                ChildSelected?.Invoke(this, captured);
                CloseChildrenMenu();
                args.Handled = true;
            };

            row.PointerEntered += (_, _) =>
            {
                _isOverPopup = true;
                _closeTimer?.Stop();
                row.Background = this.FindResource("LorlatoNavHover") as IBrush ?? Brushes.Transparent;
            };

            // Leaving a row reuses OnPointerExited to start the close timer; entering the next row
            // stops it again, so moving between rows keeps the menu open.
            row.PointerExited += (_, args) =>
            {
                _isOverPopup = false;
                row.Background = Brushes.Transparent;
                OnPointerExited(row, args);
            };

            ChildrenPanel.Children.Add(row);
        }

        // The popup is placed relative to the icon button.
        ChildrenPopup.PlacementTarget = IconButton;
        ChildrenPopup.IsOpen = true;
        _openPopup = ChildrenPopup;
    }

    private void CloseChildrenMenu()
    {
        if (ChildrenPopup != null)
            ChildrenPopup.IsOpen = false;

        // Clears the shared field only when it still refers to this button's popup, leaving
        // another instance's record untouched.
        if (_openPopup == ChildrenPopup)
            _openPopup = null;

        // Resets the flag, because a row's PointerExited may not run once the popup has closed.
        _isOverPopup = false;
    }
}
