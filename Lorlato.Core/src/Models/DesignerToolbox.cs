/*
 * Catalogues the controls a visual designer can place and answers framework questions about them.
 * Specs builds a fresh list of ControlSpec records on every call, each holding toolbox text,
 * default properties and a target name per framework. BuildAll copies each spec into a
 * WidgetDefinition, For filters that list by framework family using the static name sets, and
 * HintFor picks one framework's name for a type through a fallback chain. The static sets are
 * filled once at type initialisation and only read afterwards, so the methods need no call order.
 * Framework names are trimmed and then matched mostly by exact case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorlato.Core.Models;

/// <summary>
/// The controls Lorlato's designer offers, and which of them belong to which
/// framework.
///
/// <para><see cref="Specs"/> is the one source of truth and every <see cref="WidgetDefinition"/> in
/// <see cref="BuildAll"/> is derived from it.</para>
///
/// <para>Framework rules: web-only widgets (HTML/CSS, React) are elements rather than
/// controls, so only web frameworks are offered them. A terminal design gets only its
/// own terminal controls.</para>
/// </summary>
public static class DesignerToolbox
{
    /// <summary>
    /// Types offered only to web frameworks. For drops them whenever IsWeb is false, so a desktop,
    /// mobile, terminal or unrecognised framework never sees them. Like every set here it compares
    /// with OrdinalIgnoreCase, so a lookup of "div" matches "Div", although the types For checks
    /// come from Specs with their declared casing anyway. A type may sit in more than one set, and
    /// each set applies its exclusion on its own, so such a type survives only when every matching
    /// family flag is set. A name here that no spec carries excludes nothing, since For only checks
    /// types produced by BuildAll.
    /// </summary>
    private static readonly HashSet<string> WebOnly = new(StringComparer.OrdinalIgnoreCase) { "Div", "Span", "Section", "Nav", "Anchor", "UnorderedList", "OrderedList", "ListItem", "Form", "Header", "Footer", "Main", "Article", "Aside" };
    /// <summary>
    /// Types kept only when IsDesktop is true, which covers Avalonia, WPF, Windows Forms, MAUI,
    /// Slint and Uno Platform. A web or mobile-only framework loses them: For("React") keeps Div
    /// but drops ToolBar, MenuBar, StatusBar and SplitView. Because MAUI also counts as mobile, it
    /// keeps both these types and the MobileOnly ones. SplitView is also in Containers, but that
    /// has no bearing on this filter, because For reads only the four family sets.
    /// </summary>
    private static readonly HashSet<string> DesktopOnly = new(StringComparer.OrdinalIgnoreCase) { "SplitView", "ToolBar", "MenuBar", "StatusBar", "Ribbon", "DockingPane", "ToolWindow" };
    /// <summary>
    /// Types kept only when IsMobile is true, which covers Flutter, SwiftUI, Jetpack Compose and
    /// MAUI. For("WPF") therefore drops BottomNavigationBar, TabBar, NavigationDrawer, SafeArea,
    /// GestureDetector, PullToRefresh, ActionSheet and FloatingActionButton. For("Flutter") keeps
    /// them but loses the DesktopOnly and WebOnly types. No name here is also in DesktopOnly, so a
    /// framework that is mobile but not desktop, such as SwiftUI, gets exactly this mobile chrome
    /// plus the shared widgets.
    /// </summary>
    private static readonly HashSet<string> MobileOnly = new(StringComparer.OrdinalIgnoreCase) { "BottomNavigationBar", "TabBar", "NavigationDrawer", "SafeArea", "GestureDetector", "PullToRefresh", "ActionSheet", "FloatingActionButton" };
    /// <summary>
    /// The terminal palette, which For uses both ways. A Terminal.Gui design keeps only the types
    /// in this set, and every other framework, recognised or not, drops them. Each name here
    /// matches a Tui-prefixed spec in Specs whose TerminalGui column is filled, and that is the
    /// column HintFor("Terminal.Gui", ...) reads first. Adding a terminal control therefore takes
    /// both a spec and an entry here. A spec without an entry would appear in GUI palettes instead,
    /// and an entry without a spec shows nowhere.
    /// </summary>
    private static readonly HashSet<string> TuiOnly = new(StringComparer.OrdinalIgnoreCase) { "TuiWindow", "TuiFrame", "TuiLabel", "TuiButton", "TuiTextField", "TuiCheckBox", "TuiRadioGroup", "TuiListView", "TuiTableView", "TuiTreeView", "TuiMenuBar", "TuiStatusBar", "TuiProgressBar", "TuiSlider", "TuiTabView", "TuiDialog", "TuiTextArea", "TuiDateField", "TuiColorPicker", "TuiHexView", "TuiGraphView" };
    /// <summary>
    /// Widgets that only exist as drawn pixels and have no terminal
    /// equivalent.
    /// </summary>
    private static readonly HashSet<string> GuiOnly = new(StringComparer.OrdinalIgnoreCase) { "Image", "Avatar", "Card", "Chip", "Badge", "Popover", "Tooltip", "SplitView", "DockingPane", "ToolWindow", "Ribbon", "KanbanBoard", "Timeline", "Toast", "FloatingActionButton", "BottomNavigationBar", "TabBar", "NavigationDrawer", "SafeArea", "GestureDetector", "PullToRefresh", "ActionSheet", "Map", "Chart", "Video", "Sparkline", "Skeleton", "CarouselSlider", "RichTextEditor", "ColorPickerDialog", "FilePicker" };
    /// <summary>
    /// Types that TakesChildren reports as able to hold children. This set is kept apart from each
    /// spec's Contains flag, which BuildAll copies into CanContainChildren, so the two answers come
    /// from different data and changing one leaves the other as it was. The set mixes layout
    /// panels, HTML regions, data and chrome widgets, and terminal containers. It also holds names
    /// that are not spec types, such as VStack, Row or SizedBox, and TakesChildren answers true for
    /// those as well.
    /// </summary>
    private static readonly HashSet<string> Containers = new(StringComparer.OrdinalIgnoreCase) { "StackPanel", "Grid", "Border", "Canvas", "ScrollViewer", "Expander", "SplitView", "WrapPanel", "DockPanel", "UniformGrid", "RelativePanel", "FlexPanel", "Div", "Span", "Section", "Nav", "Header", "Footer", "Main", "Article", "Aside", "Form", "ListView", "TreeView", "Tabs", "Accordion", "Card", "Panel", "GroupBox", "TabControl", "Stack", "Row", "Column", "Container", "VStack", "HStack", "ZStack", "Wrap", "SizedBox", "DataGrid", "Table", "KanbanBoard", "Timeline", "ToolBar", "CommandBar", "StatusBar", "ModalDialog", "Toast", "SplitPane", "DockingPane", "ToolWindow", "NavigationDrawer", "BottomNavigationBar", "TabBar", "ActionSheet", "FilePicker", "TuiWindow", "TuiFrame", "TuiDialog", "TuiTabView" };

    /// <summary>Whether <paramref name="type"/> is a container, accepting the built-in vocabulary.</summary>
    public static bool TakesChildren(string type, string framework)
        => !string.IsNullOrWhiteSpace(type) && Containers.Contains(type);

    /// <summary>The palette for <paramref name="framework"/>: its controls plus the shapes every framework offers.</summary>
    public static IReadOnlyList<WidgetDefinition> For(string framework)
    {
        // The four family flags are worked out once here, outside the Where lambda, rather than
        // once per widget. They are not mutually exclusive: MAUI sets both isDesktop and isMobile,
        // so For("MAUI") keeps DesktopOnly and MobileOnly types alike while still dropping the
        // WebOnly and TuiOnly ones. A null, blank or unlisted framework sets none of the flags, so
        // its palette is every widget outside the four exclusive sets. Each family test trims its
        // argument, so " WPF " counts as desktop.
        var isWeb = IsWeb(framework);
        // isDesktop comes from an exact, case-sensitive match after trimming, so "wpf" or
        // "WinForms" is not desktop. With every flag false, such a name is treated like any
        // unknown framework: the filter drops web elements, desktop chrome, mobile chrome and
        // terminal controls, and only the shared set that every non-terminal framework gets
        // remains. Spelling therefore decides the palette, and the accepted spellings are those
        // listed in IsDesktop and in HintFor's switch arms.
        var isDesktop = IsDesktop(framework);
        // isMobile also covers MAUI, which IsDesktop lists too. MAUI is the only framework named
        // in more than one family check, so it alone is offered desktop and mobile chrome
        // together. Every other recognised framework sets exactly one of the four flags, and an
        // unrecognised one sets none.
        var isMobile = IsMobile(framework);
        // isTui is the only family test that ignores case, because it uses string.Equals with
        // OrdinalIgnoreCase, so "terminal.gui" still switches For into the terminal branch.
        // HintFor's switch matches "Terminal.Gui" exactly, so that lower-case spelling gets a
        // terminal palette from For but a name from HintFor's default arm, which reads the
        // Avalonia column.
        var isTui = IsTui(framework);
        // BuildAll builds a fresh WidgetDefinition list on each call, and Where keeps its order,
        // so the palette comes back in the toolbox order of Specs with excluded entries removed.
        // ToList materialises the result, so enumerating the returned list again neither re-runs
        // the filter nor rebuilds the specs, and each caller gets a separate list. For example,
        // For("HTML") keeps Div, Span and the other HTML regions, drops ToolBar, TabBar and
        // TuiWindow, and keeps Button, Grid and every other shared widget.
        return BuildAll().Where(w =>
        {
            // A terminal design is decided first, and by inclusion: only widgets whose type is in
            // TuiOnly pass. So Button, Grid or Div never appear in a Terminal.Gui palette, even
            // though no exclusive set names them. Trace For("Terminal.Gui"): TuiButton makes the
            // lambda return true at once, and Button makes it return false at once, before any of
            // the web, desktop or mobile checks below.
            if (isTui) return TuiOnly.Contains(w.Type);
            // A GUI design never offers a TUI control, which only means
            // something in a terminal design.
            if (!isTui && TuiOnly.Contains(w.Type)) return false;
            // For a non-web framework, the HTML-element shapes go. Trace For("Flutter"): the TUI
            // checks let Div through, then isWeb is false and Div is in WebOnly, so it returns
            // false here. Span, Anchor, Form, ListItem and the other element shapes go the same
            // way. Link is not in WebOnly, so it stays as the shared hyperlink and a non-web
            // palette still has one. For a web framework this check is skipped, and the element
            // shapes reach the desktop and mobile checks, which list none of them.
            if (!isWeb && WebOnly.Contains(w.Type)) return false;
            // Desktop chrome goes unless the framework is a desktop one. Trace For("SwiftUI") with
            // ToolBar: it is not in TuiOnly or WebOnly, then isDesktop is false and ToolBar is in
            // DesktopOnly, so it is dropped here. CommandBar also renders a bar of commands but
            // has no set entry, so it passes every check and stays. For("Slint") keeps ToolBar
            // because isDesktop is true, and then drops the mobile chrome on the next line.
            if (!isDesktop && DesktopOnly.Contains(w.Type)) return false;
            // Mobile chrome goes unless the framework is a mobile one. For("Avalonia") reaches
            // this line with FloatingActionButton, finds isMobile false and drops it, whereas
            // For("MAUI") keeps it because MAUI is mobile as well as desktop. Each of the three
            // checks can only return false, and a widget survives only when all three let it
            // through, so their order does not change the outcome.
            if (!isMobile && MobileOnly.Contains(w.Type)) return false;
            // A widget that reaches here is named in none of the exclusive sets, or only in sets
            // whose family flag is set. Shared controls such as Button, Text, Grid or LineChart
            // are therefore offered to every non-terminal framework, including unrecognised, blank
            // or null ones. Category, defaults and the per-framework mappings play no part in the
            // filter; only the Type string and the four sets decide membership.
            return true;
        }).ToList();
    }

    /// <summary>Whether a framework belongs to the terminal family, which has its
    /// own palette of controls rather than the shared widget set.</summary>
    public static bool IsTui(string? framework)
        => string.Equals(framework?.Trim(), "Terminal.Gui", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Web frameworks, matched by pattern after trimming, so the comparison is ordinal and
    /// case-sensitive: "react", or "HTML+CSS" without spaces, does not count as web. A null
    /// argument makes the trimmed value null, which matches no pattern, so the result is false
    /// rather than an exception. The same names, spelt the same way, are the web arms of HintFor's
    /// switch.
    /// </summary>
    private static bool IsWeb(string? framework) => framework?.Trim() is "HTML + CSS" or "HTML" or "React" or "Vue" or "Svelte" or "Blazor" or "Angular";
    /// <summary>
    /// Desktop frameworks, matched in the same exact way after trimming, so surrounding spaces are
    /// accepted but a different spelling, such as "WindowsForms" without the space, is not. MAUI is
    /// listed here and in IsMobile, which is how it gets both kinds of chrome in For. HintFor has
    /// an arm for each of these names, and its Uno Platform arm reads the Wpf column before falling
    /// back to Avalonia.
    /// </summary>
    private static bool IsDesktop(string? framework) => framework?.Trim() is "Avalonia" or "WPF" or "Windows Forms" or "MAUI" or "Slint" or "Uno Platform";
    /// <summary>
    /// Mobile frameworks. Flutter, SwiftUI and Jetpack Compose appear in no other family test, so
    /// For gives them the mobile set on top of the shared widgets. HintFor falls back from each of
    /// their own columns to the HTML tag rather than to Avalonia. MAUI is listed here as well as in
    /// IsDesktop, and any name added to both lists would likewise get both kinds of chrome.
    /// </summary>
    private static bool IsMobile(string? framework) => framework?.Trim() is "Flutter" or "SwiftUI" or "Jetpack Compose" or "MAUI";

    /// <summary>Every offered widget as a palette entry, derived from <see cref="Specs"/>.</summary>
    public static IReadOnlyList<WidgetDefinition> BuildAll()
        => Specs().Select(spec => new WidgetDefinition
        {
            Type = spec.Type,
            DisplayName = spec.Display,
            Category = spec.Category,
            Description = spec.Description,
            CanContainChildren = spec.Contains,
            DefaultProperties = spec.Defaults,
            AvaloniaControl = spec.Avalonia,
            HtmlTag = spec.Html,
            ReactComponent = spec.React,
        }).ToList();

    // ------------------------------------------------------------------
    // THE LIST
    // ------------------------------------------------------------------
    /// <summary>
    /// A control as the designer offers it: identity, toolbox presentation, default
    /// properties, and what it maps to in each framework it knows about.
    ///
    /// <para>A framework that has no equivalent gets an empty mapping.</para>
    /// </summary>
    public sealed record ControlSpec(
        string Type,
        string Display,
        string Category,
        string Description,
        bool Contains,
        Dictionary<string, string> Defaults,
        string Avalonia,
        string Html,
        string React,
        string Wpf = "",
        string WinForms = "",
        string Maui = "",
        string Flutter = "",
        string SwiftUi = "",
        string Compose = "",
        string Slint = "",
        string TerminalGui = "");

    /// <summary>Every control, in toolbox order.</summary>
    public static IReadOnlyList<ControlSpec> Specs() => new List<ControlSpec>
    {
        // ---------------- Containers ----------------
        new("StackPanel", "Stack panel", "Layout", "Stacks its children down or across.", Contains: true,
            Defaults: new() { ["Direction"] = "Vertical", ["Gap"] = "8" },
            Avalonia: "StackPanel", Html: "div", React: "Stack", Wpf: "StackPanel", WinForms: "FlowLayoutPanel", Maui: "VerticalStackLayout", Flutter: "Column", SwiftUi: "VStack", Compose: "Column", Slint: "VerticalLayout"),
        new("Grid", "Grid", "Layout", "Lays its children out in rows and columns.", Contains: true,
            Defaults: new() { ["Columns"] = "2", ["Rows"] = "2", ["Gap"] = "8" },
            Avalonia: "Grid", Html: "div", React: "Grid", Wpf: "Grid", WinForms: "TableLayoutPanel", Maui: "Grid", Flutter: "GridView", SwiftUi: "Grid", Compose: "Row", Slint: "Grid"),
        new("FlexPanel", "Flex panel", "Layout", "A flexible row or column, as CSS flexbox does.", Contains: true,
            Defaults: new() { ["Direction"] = "Row", ["Wrap"] = "Wrap", ["Gap"] = "12" },
            Avalonia: "WrapPanel", Html: "div", React: "Flex", Wpf: "WrapPanel", WinForms: "FlowLayoutPanel", Maui: "HorizontalStackLayout", Flutter: "Row", SwiftUi: "HStack", Compose: "Row", Slint: "HorizontalLayout"),
        new("Border", "Border", "Layout", "A frame with an optional background and rounded corners.", Contains: true,
            Defaults: new() { ["BorderThickness"] = "1", ["CornerRadius"] = "4" },
            Avalonia: "Border", Html: "div", React: "Box", Wpf: "Border", WinForms: "Panel", Maui: "Border", Flutter: "DecoratedBox", SwiftUi: "Container", Compose: "Box", Slint: "Rectangle"),
        new("Canvas", "Canvas", "Layout", "A surface where children sit at exact X/Y positions.", Contains: true,
            Defaults: new() { ["Width"] = "400", ["Height"] = "300" },
            Avalonia: "Canvas", Html: "div", React: "Canvas", Wpf: "Canvas", WinForms: "Panel", Maui: "AbsoluteLayout", Flutter: "Stack", SwiftUi: "ZStack", Compose: "Box", Slint: "Rectangle"),
        new("ScrollViewer", "Scroll area", "Layout", "Scrolls its content when there is too much to fit.", Contains: true,
            Defaults: new() { ["VerticalScroll"] = "Auto", ["HorizontalScroll"] = "Disabled" },
            Avalonia: "ScrollViewer", Html: "div", React: "ScrollView", Wpf: "ScrollViewer", WinForms: "Panel", Maui: "ScrollView", Flutter: "SingleChildScrollView", SwiftUi: "ScrollView", Compose: "Scroll", Slint: "ScrollView"),
        new("Expander", "Expander", "Layout", "A section that opens and closes.", Contains: true,
            Defaults: new() { ["Header"] = "Details", ["IsExpanded"] = "False" },
            Avalonia: "Expander", Html: "details", React: "Collapsible", Wpf: "Expander", WinForms: "Panel", Maui: "Expander", Flutter: "ExpansionTile", SwiftUi: "DisclosureGroup", Compose: "Collapsible", Slint: "Expander"),
        new("SplitView", "Split view", "Layout", "A resizable divider between two panes.", Contains: true,
            Defaults: new() { ["Orientation"] = "Vertical", ["OpenPaneLength"] = "240" },
            Avalonia: "SplitView", Html: "div", React: "SplitPane", Wpf: "GridSplitter", WinForms: "SplitContainer", Maui: "Grid", Flutter: "Row", SwiftUi: "HSplitView", Compose: "Row", Slint: "SplitPane"),
        new("Spacer", "Spacer", "Layout", "Empty space that pushes things apart.", Contains: false,
            Defaults: new() { ["Size"] = "16" },
            Avalonia: "Border", Html: "div", React: "Spacer", Wpf: "Border", WinForms: "Panel", Maui: "BoxView", Flutter: "SizedBox", SwiftUi: "Spacer", Compose: "Spacer", Slint: "Rectangle"),
        new("Separator", "Separator", "Layout", "A thin dividing line.", Contains: false,
            Defaults: new() { ["Orientation"] = "Horizontal" },
            Avalonia: "Separator", Html: "hr", React: "Divider", Wpf: "Separator", WinForms: "Panel", Maui: "BoxView", Flutter: "Divider", SwiftUi: "Divider", Compose: "Divider", Slint: "Rectangle"),

        // ---------------- Content ----------------
        new("Text", "Text", "Text", "A piece of text.", Contains: false,
            Defaults: new() { ["Text"] = "Text", ["FontSize"] = "14" },
            Avalonia: "TextBlock", Html: "span", React: "span", Wpf: "TextBlock", WinForms: "Label", Maui: "Label", Flutter: "Text", SwiftUi: "Text", Compose: "Text", Slint: "Text"),
        new("Heading", "Heading", "Text", "A title, sized by level.", Contains: false,
            Defaults: new() { ["Text"] = "Heading", ["Level"] = "1" },
            Avalonia: "TextBlock", Html: "h1", React: "h1", Wpf: "TextBlock", WinForms: "Label", Maui: "Label", Flutter: "Text", SwiftUi: "Text", Compose: "Text", Slint: "Text"),
        new("Paragraph", "Paragraph", "Text", "A block of running text.", Contains: false,
            Defaults: new() { ["Text"] = "A paragraph of text." },
            Avalonia: "TextBlock", Html: "p", React: "p", Wpf: "TextBlock", WinForms: "Label", Maui: "Label", Flutter: "Text", SwiftUi: "Text", Compose: "Text", Slint: "Text"),
        new("Label", "Label", "Text", "A short caption for another control.", Contains: false,
            Defaults: new() { ["Text"] = "Label" },
            Avalonia: "TextBlock", Html: "label", React: "label", Wpf: "TextBlock", WinForms: "Label", Maui: "Label", Flutter: "Text", SwiftUi: "Text", Compose: "Text", Slint: "Text"),
        new("Link", "Link", "Text", "Text that opens a URL when clicked.", Contains: false,
            Defaults: new() { ["Text"] = "Link", ["Href"] = "https://example.com" },
            Avalonia: "Button", Html: "a", React: "a", Wpf: "Button", WinForms: "LinkLabel", Maui: "Label", Flutter: "Text", SwiftUi: "Link", Compose: "Text", Slint: "Text"),
        new("CodeSnippet", "Code snippet", "Text", "A block of monospace code.", Contains: false,
            Defaults: new() { ["Text"] = "code", ["Language"] = "csharp" },
            Avalonia: "TextBlock", Html: "pre", React: "pre", Wpf: "TextBlock", WinForms: "Label", Maui: "Label", Flutter: "Text", SwiftUi: "Text", Compose: "Text", Slint: "Text"),
        new("MarkdownPreview", "Markdown preview", "Text", "Renders Markdown as formatted text.", Contains: false,
            Defaults: new() { ["Text"] = "# Heading" },
            Avalonia: "TextBlock", Html: "div", React: "Markdown", Wpf: "TextBlock", WinForms: "Label", Maui: "Label", Flutter: "Text", SwiftUi: "Text", Compose: "Text", Slint: "Text"),
        new("Blockquote", "Quote", "Text", "An indented quotation.", Contains: false,
            Defaults: new() { ["Text"] = "A quotation." },
            Avalonia: "Border", Html: "blockquote", React: "blockquote", Wpf: "Border", WinForms: "Panel", Maui: "Border", Flutter: "DecoratedBox", SwiftUi: "Container", Compose: "Box", Slint: "Rectangle"),

        // ---------------- Inputs ----------------
        new("Button", "Button", "Inputs", "A clickable button.", Contains: false,
            Defaults: new() { ["Text"] = "Button" },
            Avalonia: "Button", Html: "button", React: "Button", Wpf: "Button", WinForms: "Button", Maui: "Button", Flutter: "ElevatedButton", SwiftUi: "Button", Compose: "Button", Slint: "Button"),
        new("TextBox", "Text box", "Inputs", "A single-line field the user can type into.", Contains: false,
            Defaults: new() { ["Text"] = "", ["Placeholder"] = "Type here" },
            Avalonia: "TextBox", Html: "input", React: "input", Wpf: "TextBox", WinForms: "TextBox", Maui: "Entry", Flutter: "TextField", SwiftUi: "TextField", Compose: "TextField", Slint: "LineEdit"),
        new("PasswordBox", "Password box", "Inputs", "A field that hides what is typed.", Contains: false,
            Defaults: new() { ["Placeholder"] = "Password" },
            Avalonia: "TextBox", Html: "input", React: "input", Wpf: "PasswordBox", WinForms: "TextBox", Maui: "Entry", Flutter: "TextField", SwiftUi: "SecureField", Compose: "TextField", Slint: "LineEdit"),
        new("TextArea", "Multi-line text", "Inputs", "A field for several lines of text.", Contains: false,
            Defaults: new() { ["Text"] = "", ["Rows"] = "4" },
            Avalonia: "TextBox", Html: "textarea", React: "textarea", Wpf: "TextBox", WinForms: "TextBox", Maui: "Editor", Flutter: "TextField", SwiftUi: "TextEditor", Compose: "TextField", Slint: "TextEdit"),
        new("CheckBox", "Checkbox", "Inputs", "A box that is either ticked or not.", Contains: false,
            Defaults: new() { ["Text"] = "Checkbox", ["IsChecked"] = "False" },
            Avalonia: "CheckBox", Html: "input", React: "input", Wpf: "CheckBox", WinForms: "CheckBox", Maui: "CheckBox", Flutter: "Checkbox", SwiftUi: "Toggle", Compose: "Checkbox", Slint: "CheckBox"),
        new("RadioGroup", "Radio buttons", "Inputs", "One choice from a small set.", Contains: false,
            Defaults: new() { ["Options"] = "One,Two,Three" },
            Avalonia: "RadioButton", Html: "div", React: "div", Wpf: "RadioButton", WinForms: "RadioButton", Maui: "RadioButton", Flutter: "Radio", SwiftUi: "Picker", Compose: "RadioButton", Slint: "RadioButton"),
        new("ToggleSwitch", "Toggle switch", "Inputs", "A sliding on/off control.", Contains: false,
            Defaults: new() { ["IsOn"] = "False" },
            Avalonia: "ToggleSwitch", Html: "input", React: "input", Wpf: "CheckBox", WinForms: "CheckBox", Maui: "Switch", Flutter: "Switch", SwiftUi: "Toggle", Compose: "Switch", Slint: "Switch"),
        new("Slider", "Slider", "Inputs", "A value chosen by dragging.", Contains: false,
            Defaults: new() { ["Minimum"] = "0", ["Maximum"] = "100", ["Value"] = "50" },
            Avalonia: "Slider", Html: "input", React: "input", Wpf: "Slider", WinForms: "TrackBar", Maui: "Slider", Flutter: "Slider", SwiftUi: "Slider", Compose: "Slider", Slint: "Slider"),
        new("Dropdown", "Dropdown", "Inputs", "One choice from a list that opens.", Contains: false,
            Defaults: new() { ["Options"] = "One,Two,Three" },
            Avalonia: "ComboBox", Html: "select", React: "select", Wpf: "ComboBox", WinForms: "ComboBox", Maui: "Picker", Flutter: "DropdownButton", SwiftUi: "Picker", Compose: "DropdownMenu", Slint: "ComboBox"),
        new("DatePicker", "Date picker", "Inputs", "A calendar for choosing a date.", Contains: false,
            Defaults: new() { ["Value"] = "2026-01-01" },
            Avalonia: "DatePicker", Html: "input", React: "input", Wpf: "DatePicker", WinForms: "DateTimePicker", Maui: "DatePicker", Flutter: "CalendarDatePicker", SwiftUi: "DatePicker", Compose: "DatePicker", Slint: "DatePicker"),
        new("TimePicker", "Time picker", "Inputs", "A control for choosing a time.", Contains: false,
            Defaults: new() { ["Value"] = "12:00" },
            Avalonia: "TimePicker", Html: "input", React: "input", Wpf: "DatePicker", WinForms: "DateTimePicker", Maui: "TimePicker", Flutter: "TimePicker", SwiftUi: "DatePicker", Compose: "TimePicker", Slint: "TimePicker"),
        new("ColorPicker", "Colour picker", "Inputs", "A control for choosing a colour.", Contains: false,
            Defaults: new() { ["Value"] = "#FF5500" },
            Avalonia: "ColorPicker", Html: "input", React: "input", Wpf: "ColorPicker", WinForms: "ColorDialog", Maui: "Picker", Flutter: "ColorPicker", SwiftUi: "ColorPicker", Compose: "ColorPicker", Slint: "ColorButton"),
        new("FilePicker", "File picker", "Inputs", "Choosing a file from disk.", Contains: true,
            Defaults: new() { ["Filter"] = "*.*" },
            Avalonia: "Button", Html: "input", React: "input", Wpf: "Button", WinForms: "OpenFileDialog", Maui: "Button", Flutter: "Text", SwiftUi: "Button", Compose: "Button", Slint: "Button"),
        new("Rating", "Star rating", "Inputs", "A star rating out of five.", Contains: false,
            Defaults: new() { ["Value"] = "3" },
            Avalonia: "Slider", Html: "div", React: "Rating", Wpf: "Slider", WinForms: "TrackBar", Maui: "Slider", Flutter: "Row", SwiftUi: "HStack", Compose: "Row", Slint: "Row"),
        new("SearchBox", "Search box", "Inputs", "A text field for searching.", Contains: false,
            Defaults: new() { ["Placeholder"] = "Search…" },
            Avalonia: "TextBox", Html: "input", React: "input", Wpf: "TextBox", WinForms: "TextBox", Maui: "SearchBar", Flutter: "TextField", SwiftUi: "TextField", Compose: "TextField", Slint: "LineEdit"),

        // ---------------- Display ----------------
        new("Image", "Image", "Display", "A picture.", Contains: false,
            Defaults: new() { ["Source"] = "", ["Stretch"] = "Uniform" },
            Avalonia: "Image", Html: "img", React: "img", Wpf: "Image", WinForms: "PictureBox", Maui: "Image", Flutter: "Image", SwiftUi: "Image", Compose: "Image", Slint: "Image"),
        new("Icon", "Icon", "Display", "A small symbolic graphic.", Contains: false,
            Defaults: new() { ["Glyph"] = "★" },
            Avalonia: "TextBlock", Html: "span", React: "span", Wpf: "TextBlock", WinForms: "Label", Maui: "Label", Flutter: "Icon", SwiftUi: "Image", Compose: "Icon", Slint: "Text"),
        new("Avatar", "Avatar", "Display", "A circular picture, usually of a person.", Contains: false,
            Defaults: new() { ["Initials"] = "AB" },
            Avalonia: "Border", Html: "div", React: "Avatar", Wpf: "Border", WinForms: "Panel", Maui: "Border", Flutter: "CircleAvatar", SwiftUi: "Container", Compose: "Box", Slint: "Circle"),
        new("ProgressBar", "Progress bar", "Display", "Shows how far along something is.", Contains: false,
            Defaults: new() { ["Value"] = "40", ["Maximum"] = "100" },
            Avalonia: "ProgressBar", Html: "progress", React: "progress", Wpf: "ProgressBar", WinForms: "ProgressBar", Maui: "ProgressBar", Flutter: "LinearProgressIndicator", SwiftUi: "ProgressView", Compose: "LinearProgressIndicator", Slint: "ProgressIndicator"),
        new("LoadingSpinner", "Spinner", "Display", "Shows that something is loading.", Contains: false,
            Defaults: new() { ["Size"] = "24" },
            Avalonia: "ProgressBar", Html: "div", React: "Spinner", Wpf: "ProgressBar", WinForms: "ProgressBar", Maui: "ActivityIndicator", Flutter: "CircularProgressIndicator", SwiftUi: "ProgressView", Compose: "CircularProgressIndicator", Slint: "Spinner"),
        new("Badge", "Badge", "Display", "A small count or status label.", Contains: false,
            Defaults: new() { ["Text"] = "New" },
            Avalonia: "Border", Html: "span", React: "Badge", Wpf: "Border", WinForms: "Label", Maui: "Border", Flutter: "Chip", SwiftUi: "Text", Compose: "Box", Slint: "Rectangle"),
        new("Tooltip", "Tooltip", "Display", "Text that appears on hover.", Contains: false,
            Defaults: new() { ["Text"] = "More information" },
            Avalonia: "ToolTip", Html: "div", React: "Tooltip", Wpf: "ToolTip", WinForms: "ToolTip", Maui: "ToolTip", Flutter: "Tooltip", SwiftUi: "Help", Compose: "Tooltip", Slint: "Tooltip"),
        new("ModalDialog", "Modal dialog", "Display", "A window that blocks until dismissed.", Contains: true,
            Defaults: new() { ["Title"] = "Confirm" },
            Avalonia: "Border", Html: "div", React: "Modal", Wpf: "Window", WinForms: "Form", Maui: "Border", Flutter: "Dialog", SwiftUi: "Sheet", Compose: "Dialog", Slint: "Window"),
        new("Toast", "Toast", "Display", "A brief message that fades away.", Contains: true,
            Defaults: new() { ["Text"] = "Saved" },
            Avalonia: "Border", Html: "div", React: "Toast", Wpf: "Border", WinForms: "Panel", Maui: "Border", Flutter: "SnackBar", SwiftUi: "Text", Compose: "Box", Slint: "Rectangle"),

        // ---------------- Data ----------------
        new("ListView", "List", "Data", "A scrolling list of items.", Contains: true,
            Defaults: new() { ["Items"] = "One,Two,Three" },
            Avalonia: "ListBox", Html: "ul", React: "ul", Wpf: "ListBox", WinForms: "ListBox", Maui: "CollectionView", Flutter: "ListView", SwiftUi: "List", Compose: "LazyColumn", Slint: "ListView"),
        new("TreeView", "Tree", "Data", "A list where items can hold other items.", Contains: true,
            Defaults: new() { ["Items"] = "Root" },
            Avalonia: "TreeView", Html: "ul", React: "ul", Wpf: "TreeView", WinForms: "TreeView", Maui: "TreeView", Flutter: "TreeView", SwiftUi: "OutlineGroup", Compose: "Row", Slint: "TreeView"),
        new("DataGrid", "Data grid", "Data", "Rows and columns of data, sortable.", Contains: true,
            Defaults: new() { ["Columns"] = "Name,Value" },
            Avalonia: "DataGrid", Html: "table", React: "table", Wpf: "DataGrid", WinForms: "DataGridView", Maui: "CollectionView", Flutter: "DataTable", SwiftUi: "Table", Compose: "Row", Slint: "Grid"),
        new("Table", "Table", "Data", "A plain table of rows and columns.", Contains: true,
            Defaults: new() { ["Columns"] = "Name,Value", ["Rows"] = "2" },
            Avalonia: "Grid", Html: "table", React: "table", Wpf: "Grid", WinForms: "DataGridView", Maui: "Grid", Flutter: "Table", SwiftUi: "Grid", Compose: "Row", Slint: "Grid"),
        new("Timeline", "Timeline", "Data", "Events in chronological order.", Contains: false,
            Defaults: new() { ["Items"] = "First,Second" },
            Avalonia: "StackPanel", Html: "ul", React: "ul", Wpf: "StackPanel", WinForms: "FlowLayoutPanel", Maui: "VerticalStackLayout", Flutter: "Column", SwiftUi: "VStack", Compose: "Column", Slint: "VerticalLayout"),
        new("KanbanBoard", "Kanban board", "Data", "Columns of cards that move between stages.", Contains: true,
            Defaults: new() { ["Columns"] = "To do,Doing,Done" },
            Avalonia: "StackPanel", Html: "div", React: "div", Wpf: "StackPanel", WinForms: "FlowLayoutPanel", Maui: "HorizontalStackLayout", Flutter: "Row", SwiftUi: "HStack", Compose: "Row", Slint: "HorizontalLayout"),
        new("Calendar", "Calendar", "Data", "A month view of dates.", Contains: false,
            Defaults: new() { ["Month"] = "2026-01" },
            Avalonia: "CalendarDatePicker", Html: "div", React: "Calendar", Wpf: "Calendar", WinForms: "MonthCalendar", Maui: "DatePicker", Flutter: "CalendarDatePicker", SwiftUi: "DatePicker", Compose: "DatePicker", Slint: "DatePicker"),
        new("Pagination", "Pagination", "Data", "Page controls for a long list.", Contains: false,
            Defaults: new() { ["Pages"] = "5" },
            Avalonia: "StackPanel", Html: "nav", React: "nav", Wpf: "StackPanel", WinForms: "FlowLayoutPanel", Maui: "HorizontalStackLayout", Flutter: "Row", SwiftUi: "HStack", Compose: "Row", Slint: "HorizontalLayout"),
        new("Breadcrumb", "Breadcrumb", "Data", "The path back to where you came from.", Contains: false,
            Defaults: new() { ["Items"] = "Home,Section,Page" },
            Avalonia: "StackPanel", Html: "nav", React: "nav", Wpf: "StackPanel", WinForms: "FlowLayoutPanel", Maui: "HorizontalStackLayout", Flutter: "Row", SwiftUi: "HStack", Compose: "Row", Slint: "HorizontalLayout"),

        // ---------------- Charts ----------------
        new("LineChart", "Line chart", "Charts", "A line of values over time.", Contains: false,
            Defaults: new() { ["Series"] = "1,3,2,5,4" },
            Avalonia: "Border", Html: "canvas", React: "LineChart", Wpf: "Border", WinForms: "Panel", Maui: "Border", Flutter: "CustomPaint", SwiftUi: "Canvas", Compose: "Canvas", Slint: "Rectangle"),
        new("BarChart", "Bar chart", "Charts", "Values as vertical bars.", Contains: false,
            Defaults: new() { ["Series"] = "4,7,3,9" },
            Avalonia: "Border", Html: "canvas", React: "BarChart", Wpf: "Border", WinForms: "Panel", Maui: "Border", Flutter: "CustomPaint", SwiftUi: "Canvas", Compose: "Canvas", Slint: "Rectangle"),
        new("PieChart", "Pie chart", "Charts", "A circle split into proportional slices.", Contains: false,
            Defaults: new() { ["Series"] = "30,20,50" },
            Avalonia: "Border", Html: "canvas", React: "PieChart", Wpf: "Border", WinForms: "Panel", Maui: "Border", Flutter: "CustomPaint", SwiftUi: "Canvas", Compose: "Canvas", Slint: "Rectangle"),
        new("Sparkline", "Sparkline", "Charts", "A tiny trend line, for inside a card.", Contains: false,
            Defaults: new() { ["Series"] = "1,2,1,4,3" },
            Avalonia: "Border", Html: "canvas", React: "Sparkline", Wpf: "Border", WinForms: "Panel", Maui: "Border", Flutter: "CustomPaint", SwiftUi: "Canvas", Compose: "Canvas", Slint: "Rectangle"),
        new("StatCard", "Stat card", "Charts", "A headline number with a label.", Contains: false,
            Defaults: new() { ["Label"] = "Revenue", ["Value"] = "£12,400", ["Trend"] = "+8%" },
            Avalonia: "Border", Html: "div", React: "StatCard", Wpf: "Border", WinForms: "GroupBox", Maui: "Border", Flutter: "Card", SwiftUi: "GroupBox", Compose: "Card", Slint: "Rectangle"),
        new("Gauge", "Gauge", "Charts", "A dial showing a value within a range.", Contains: false,
            Defaults: new() { ["Value"] = "65", ["Maximum"] = "100" },
            Avalonia: "Border", Html: "canvas", React: "Gauge", Wpf: "Border", WinForms: "Panel", Maui: "Border", Flutter: "CustomPaint", SwiftUi: "Canvas", Compose: "Canvas", Slint: "Rectangle"),

        // ---------------- Chrome ----------------
        new("Tabs", "Tabs", "Chrome", "Switch between panels of content.", Contains: true,
            Defaults: new() { ["Tabs"] = "First,Second" },
            Avalonia: "TabControl", Html: "div", React: "Tabs", Wpf: "TabControl", WinForms: "TabControl", Maui: "TabbedPage", Flutter: "TabBar", SwiftUi: "TabView", Compose: "Row", Slint: "TabWidget"),
        new("Accordion", "Accordion", "Chrome", "Stacked sections that each open and close.", Contains: true,
            Defaults: new() { ["Sections"] = "Section one,Section two" },
            Avalonia: "StackPanel", Html: "div", React: "Accordion", Wpf: "StackPanel", WinForms: "FlowLayoutPanel", Maui: "VerticalStackLayout", Flutter: "ExpansionPanelList", SwiftUi: "VStack", Compose: "Column", Slint: "VerticalLayout"),
        new("ToolBar", "Toolbar", "Chrome", "A strip of buttons along an edge.", Contains: true,
            Defaults: new() { ["Position"] = "Top" },
            Avalonia: "StackPanel", Html: "div", React: "Toolbar", Wpf: "ToolBar", WinForms: "ToolStrip", Maui: "HorizontalStackLayout", Flutter: "AppBar", SwiftUi: "Toolbar", Compose: "TopAppBar", Slint: "HorizontalLayout"),
        new("CommandBar", "Command bar", "Chrome", "A bar of commands with labels and icons.", Contains: true,
            Defaults: new() { ["Items"] = "Save,Cancel" },
            Avalonia: "StackPanel", Html: "div", React: "CommandBar", Wpf: "ToolBar", WinForms: "ToolStrip", Maui: "HorizontalStackLayout", Flutter: "AppBar", SwiftUi: "Toolbar", Compose: "TopAppBar", Slint: "HorizontalLayout"),
        new("MenuBar", "Menu bar", "Chrome", "A row of drop-down menus.", Contains: true,
            Defaults: new() { ["Items"] = "File,Edit,View" },
            Avalonia: "Menu", Html: "nav", React: "MenuBar", Wpf: "Menu", WinForms: "MenuStrip", Maui: "HorizontalStackLayout", Flutter: "Row", SwiftUi: "Menu", Compose: "Row", Slint: "HorizontalLayout"),
        new("StatusBar", "Status bar", "Chrome", "A strip of status information along the bottom.", Contains: true,
            Defaults: new() { ["Text"] = "Ready" },
            Avalonia: "Border", Html: "footer", React: "StatusBar", Wpf: "StatusBar", WinForms: "StatusStrip", Maui: "HorizontalStackLayout", Flutter: "BottomAppBar", SwiftUi: "HStack", Compose: "BottomAppBar", Slint: "HorizontalLayout"),
        new("NavigationDrawer", "Navigation drawer", "Navigation", "A slide-out panel of destinations.", Contains: true,
            Defaults: new() { ["Items"] = "Home,Settings" },
            Avalonia: "SplitView", Html: "nav", React: "Drawer", Wpf: "Grid", WinForms: "Panel", Maui: "Flyout", Flutter: "Drawer", SwiftUi: "NavigationSplitView", Compose: "ModalDrawerSheet", Slint: "Rectangle"),
        new("BottomNavigationBar", "Bottom navigation", "Navigation", "A row of destinations along the bottom.", Contains: true,
            Defaults: new() { ["Items"] = "Home,Search,Profile" },
            Avalonia: "StackPanel", Html: "nav", React: "BottomNavigation", Wpf: "StackPanel", WinForms: "Panel", Maui: "TabbedPage", Flutter: "BottomNavigationBar", SwiftUi: "TabView", Compose: "NavigationBar", Slint: "HorizontalLayout"),
        new("TabBar", "Tab bar", "Navigation", "Compact tabs, usually at the bottom on mobile.", Contains: true,
            Defaults: new() { ["Items"] = "Home,Search" },
            Avalonia: "TabControl", Html: "div", React: "TabBar", Wpf: "TabControl", WinForms: "TabControl", Maui: "TabbedPage", Flutter: "TabBar", SwiftUi: "TabView", Compose: "TabRow", Slint: "TabWidget"),
        new("FloatingActionButton", "Floating action button", "Navigation", "A round button that floats above the content.", Contains: false,
            Defaults: new() { ["Text"] = "+" },
            Avalonia: "Button", Html: "button", React: "button", Wpf: "Button", WinForms: "Button", Maui: "ImageButton", Flutter: "FloatingActionButton", SwiftUi: "Button", Compose: "FloatingActionButton", Slint: "Button"),
        new("PullToRefresh", "Pull to refresh", "Navigation", "A list you drag down to reload.", Contains: true,
            Defaults: new() { ["Threshold"] = "80" },
            Avalonia: "ScrollViewer", Html: "div", React: "div", Wpf: "ScrollViewer", WinForms: "Panel", Maui: "RefreshView", Flutter: "RefreshIndicator", SwiftUi: "ScrollView", Compose: "Box", Slint: "ScrollView"),
        new("SafeArea", "Safe area", "Navigation", "Keeps content clear of notches and rounded corners.", Contains: true,
            Defaults: new() { ["Edges"] = "All" },
            Avalonia: "Border", Html: "div", React: "div", Wpf: "Border", WinForms: "Panel", Maui: "Grid", Flutter: "SafeArea", SwiftUi: "SafeAreaView", Compose: "Box", Slint: "Rectangle"),
        new("GestureDetector", "Gesture area", "Navigation", "An invisible region that reacts to taps and swipes.", Contains: true,
            Defaults: new() { ["OnTap"] = "" },
            Avalonia: "Border", Html: "div", React: "div", Wpf: "Border", WinForms: "Panel", Maui: "Grid", Flutter: "GestureDetector", SwiftUi: "Text", Compose: "Box", Slint: "Rectangle"),
        new("ActionSheet", "Action sheet", "Navigation", "A list of choices that slides up from the bottom.", Contains: true,
            Defaults: new() { ["Actions"] = "Delete,Cancel" },
            Avalonia: "Border", Html: "div", React: "div", Wpf: "Border", WinForms: "Panel", Maui: "Grid", Flutter: "Column", SwiftUi: "VStack", Compose: "Column", Slint: "VerticalLayout"),

        // ---------------- HTML elements (web shapes) ----------------
        // A web-hosted design speaks in elements rather than widgets; these
        // are offered only to web frameworks.
        new("Div", "Container (div)", "Layout", "A plain block container with no styling of its own.", Contains: true,
            Defaults: new() { ["Class"] = "" },
            Avalonia: "Border", Html: "div", React: "div"),
        new("Span", "Inline container", "Layout", "An inline container for a run of content.", Contains: true,
            Defaults: new() { ["Class"] = "" },
            Avalonia: "Border", Html: "span", React: "span"),
        new("Section", "Section", "Layout", "A themed section of a page.", Contains: true,
            Defaults: new() { ["Class"] = "" },
            Avalonia: "Border", Html: "section", React: "section"),
        new("Header", "Header", "Layout", "The page's header region.", Contains: true,
            Defaults: new() { ["Class"] = "" },
            Avalonia: "Border", Html: "header", React: "header"),
        new("Footer", "Footer", "Layout", "The page's footer region.", Contains: true,
            Defaults: new() { ["Class"] = "" },
            Avalonia: "Border", Html: "footer", React: "footer"),
        new("Main", "Main content", "Layout", "The main content region of a page.", Contains: true,
            Defaults: new() { ["Class"] = "" },
            Avalonia: "Border", Html: "main", React: "main"),
        new("Article", "Article", "Layout", "A self-contained piece of content.", Contains: true,
            Defaults: new() { ["Class"] = "" },
            Avalonia: "Border", Html: "article", React: "article"),
        new("Aside", "Sidebar region", "Layout", "Content set beside the main content.", Contains: true,
            Defaults: new() { ["Class"] = "" },
            Avalonia: "Border", Html: "aside", React: "aside"),
        new("Nav", "Navigation region", "Layout", "A region of navigation links.", Contains: true,
            Defaults: new() { ["Class"] = "" },
            Avalonia: "Border", Html: "nav", React: "nav"),
        new("Anchor", "Link (anchor)", "Text", "A hyperlink to another page or section.", Contains: false,
            Defaults: new() { ["Text"] = "Link", ["Href"] = "#" },
            Avalonia: "Button", Html: "a", React: "a"),
        new("UnorderedList", "Bulleted list", "Data", "A list with bullets.", Contains: true,
            Defaults: new() { ["Items"] = "One,Two,Three" },
            Avalonia: "ListBox", Html: "ul", React: "ul"),
        new("OrderedList", "Numbered list", "Data", "A list with numbers.", Contains: true,
            Defaults: new() { ["Items"] = "One,Two,Three" },
            Avalonia: "ListBox", Html: "ol", React: "ol"),
        new("ListItem", "List item", "Data", "One item inside a list.", Contains: true,
            Defaults: new() { ["Text"] = "Item" },
            Avalonia: "ListBoxItem", Html: "li", React: "li"),
        new("Form", "Form", "Inputs", "A group of inputs that submit together.", Contains: true,
            Defaults: new() { ["Action"] = "" },
            Avalonia: "StackPanel", Html: "form", React: "form"),

        // ---------------- TUI (Terminal.Gui) ----------------
        new("TuiWindow", "Window", "TUI", "A bordered window with a title bar and a close button.", Contains: true,
            Defaults: new() { ["Title"] = "Window", ["Width"] = "40", ["Height"] = "12" },
            Avalonia: "Border", Html: "div", React: "div", TerminalGui: "Window"),
        new("TuiFrame", "Frame", "TUI", "A bordered box grouping related controls.", Contains: true,
            Defaults: new() { ["Title"] = "Group", ["Width"] = "30", ["Height"] = "8" },
            Avalonia: "Border", Html: "div", React: "div", TerminalGui: "FrameView"),
        new("TuiLabel", "Label", "TUI", "Static text on one line.", Contains: false,
            Defaults: new() { ["Text"] = "Label", ["Width"] = "20" },
            Avalonia: "TextBlock", Html: "span", React: "span", TerminalGui: "Label"),
        new("TuiButton", "Button", "TUI", "A pressable button.", Contains: false,
            Defaults: new() { ["Text"] = "Button", ["IsDefault"] = "False" },
            Avalonia: "Button", Html: "button", React: "button", TerminalGui: "Button"),
        new("TuiTextField", "Text field", "TUI", "A single-line text input.", Contains: false,
            Defaults: new() { ["Text"] = "", ["Width"] = "20" },
            Avalonia: "TextBox", Html: "input", React: "input", TerminalGui: "TextField"),
        new("TuiTextArea", "Text area", "TUI", "A multi-line text input.", Contains: false,
            Defaults: new() { ["Text"] = "", ["Width"] = "40", ["Height"] = "8" },
            Avalonia: "TextBox", Html: "textarea", React: "textarea", TerminalGui: "TextView"),
        new("TuiCheckBox", "Check box", "TUI", "A labelled on/off toggle.", Contains: false,
            Defaults: new() { ["Text"] = "Option", ["Checked"] = "False" },
            Avalonia: "CheckBox", Html: "input", React: "input", TerminalGui: "CheckBox"),
        new("TuiRadioGroup", "Radio group", "TUI", "A set of mutually exclusive choices.", Contains: false,
            Defaults: new() { ["Options"] = "One,Two,Three", ["SelectedIndex"] = "0" },
            Avalonia: "StackPanel", Html: "div", React: "div", TerminalGui: "RadioGroup"),
        new("TuiListView", "List", "TUI", "A scrollable list of items.", Contains: false,
            Defaults: new() { ["Items"] = "One,Two,Three", ["Width"] = "30", ["Height"] = "10" },
            Avalonia: "ListBox", Html: "ul", React: "ul", TerminalGui: "ListView"),
        new("TuiTableView", "Table", "TUI", "A grid of rows and columns.", Contains: false,
            Defaults: new() { ["Columns"] = "A,B,C", ["Width"] = "40", ["Height"] = "10" },
            Avalonia: "DataGrid", Html: "table", React: "table", TerminalGui: "TableView"),
        new("TuiTreeView", "Tree", "TUI", "A collapsible tree of items.", Contains: false,
            Defaults: new() { ["Width"] = "30", ["Height"] = "12" },
            Avalonia: "TreeView", Html: "ul", React: "ul", TerminalGui: "TreeView"),
        new("TuiMenuBar", "Menu bar", "TUI", "A top strip of menus.", Contains: false,
            Defaults: new() { ["Menus"] = "File,Edit,View" },
            Avalonia: "StackPanel", Html: "nav", React: "nav", TerminalGui: "MenuBar"),
        new("TuiStatusBar", "Status bar", "TUI", "A bottom strip showing status and hotkeys.", Contains: false,
            Defaults: new() { ["Items"] = "Ready,F10 Quit" },
            Avalonia: "StackPanel", Html: "footer", React: "footer", TerminalGui: "StatusBar"),
        new("TuiProgressBar", "Progress bar", "TUI", "Shows progress toward completion.", Contains: false,
            Defaults: new() { ["Fraction"] = "0.5", ["Width"] = "30" },
            Avalonia: "ProgressBar", Html: "progress", React: "progress", TerminalGui: "ProgressBar"),
        new("TuiSlider", "Slider", "TUI", "A draggable value selector.", Contains: false,
            Defaults: new() { ["Min"] = "0", ["Max"] = "100", ["Value"] = "50" },
            Avalonia: "Slider", Html: "input", React: "input", TerminalGui: "Slider"),
        new("TuiTabView", "Tabs", "TUI", "A set of switchable pages.", Contains: true,
            Defaults: new() { ["Tabs"] = "Tab 1,Tab 2" },
            Avalonia: "TabControl", Html: "div", React: "div", TerminalGui: "TabView"),
        new("TuiDialog", "Dialog", "TUI", "A modal box with buttons.", Contains: true,
            Defaults: new() { ["Title"] = "Dialog", ["Buttons"] = "OK,Cancel" },
            Avalonia: "Border", Html: "div", React: "div", TerminalGui: "Dialog"),
        new("TuiDateField", "Date field", "TUI", "A date entry.", Contains: false,
            Defaults: new() { ["Date"] = "2026-01-01", ["Format"] = "yyyy-MM-dd" },
            Avalonia: "TextBox", Html: "input", React: "input", TerminalGui: "DateField"),
        new("TuiColorPicker", "Colour picker", "TUI", "Picks one of the terminal's colours.", Contains: false,
            Defaults: new() { ["SelectedColor"] = "Black" },
            Avalonia: "Border", Html: "div", React: "div", TerminalGui: "ColorPicker"),
        new("TuiHexView", "Hex view", "TUI", "Views a file as hexadecimal.", Contains: false,
            Defaults: new() { ["Width"] = "40", ["Height"] = "12" },
            Avalonia: "TextBox", Html: "pre", React: "pre", TerminalGui: "HexView"),
        new("TuiGraphView", "Graph", "TUI", "Draws a simple scatter/line graph in text.", Contains: false,
            Defaults: new() { ["Width"] = "40", ["Height"] = "12" },
            Avalonia: "Border", Html: "pre", React: "pre", TerminalGui: "GraphView"),
    };

    /// <summary>
    /// The name <paramref name="type"/> goes by in <paramref name="framework"/>,
    /// falling back to a related mapping where the framework has none of its own.
    /// An empty string means the type is unknown.
    /// </summary>
    public static string HintFor(string? framework, string type)
    {
        // The spec list is rebuilt on every call and scanned from the start, and the first spec
        // whose Type equals type, ignoring case, wins, so "textbox" finds TextBox. A null or
        // unmatched type leaves spec null, because the instance Equals returns false for a null
        // argument. The method then returns an empty string without looking at the framework at
        // all.
        var spec = Specs().FirstOrDefault(h => h.Type.Equals(type, StringComparison.OrdinalIgnoreCase));
        // An empty string is the only signal of an unknown type. Every known spec reaches the
        // switch, and each arm's chain ends either in a non-empty literal or in the Avalonia
        // column, which every spec in Specs fills. So a known type always maps to a non-empty
        // name, and an empty result can only mean the type lookup failed.
        if (spec is null) return string.Empty;
        // The framework is trimmed and then matched exactly, and case-sensitively, against the arm
        // labels, so " WPF " reaches the WPF arm but "wpf" and null fall to the default. Desktop
        // and terminal arms fall back to the Avalonia name, while web and mobile arms fall back to
        // the HTML tag and then to "div". Vue, Svelte, Blazor and Angular read only the Html
        // column, never React. Traces: HintFor("WPF", "Div") finds an empty Wpf column and returns
        // "Border", and HintFor("Terminal.Gui", "Button") finds no TerminalGui entry and returns
        // "Button".
        return (framework?.Trim()) switch
        {
            "Avalonia" => spec.Avalonia,
            "WPF" => Fallback(spec.Wpf, spec.Avalonia),
            "Windows Forms" => Fallback(spec.WinForms, spec.Avalonia),
            "MAUI" => Fallback(spec.Maui, spec.Avalonia),
            "Slint" => Fallback(spec.Slint, spec.Avalonia),
            "Uno Platform" => Fallback(spec.Wpf, spec.Avalonia),
            "Terminal.Gui" => Fallback(spec.TerminalGui, spec.Avalonia),
            // A web design speaks in elements, so "div" is the safe backup
            // where a shape has nothing better to say.
            "HTML" or "HTML + CSS" => Fallback(spec.Html, "div"),
            "React" => Fallback(spec.React, Fallback(spec.Html, "div")),
            "Vue" or "Svelte" or "Blazor" or "Angular" => Fallback(spec.Html, "div"),
            "Flutter" => Fallback(spec.Flutter, Fallback(spec.Html, "div")),
            "SwiftUI" => Fallback(spec.SwiftUi, Fallback(spec.Html, "div")),
            "Jetpack Compose" => Fallback(spec.Compose, Fallback(spec.Html, "div")),
            // Any other framework gets the shared widget shape rather than a blank.
            _ => Fallback(spec.Avalonia, "Border"),
        };
    }

    /// <summary>
    /// Treats a null, empty or whitespace-only preferred name as missing and returns backup
    /// instead; otherwise it returns preferred unchanged and untrimmed. Nesting calls builds a
    /// chain. For React, the inner call yields the Html tag or "div", and the outer call uses that
    /// only when the React column is blank. A spec with React "" and Html "ul" would therefore give
    /// "ul", and one with both blank would give "div".
    /// </summary>
    private static string Fallback(string preferred, string backup)
        => string.IsNullOrWhiteSpace(preferred) ? backup : preferred;
}
