/*
 * Maps a framework name to a newly built DesignerAdapter. The adapter describes that framework's
 * file type, layout model, toolbox and length units, and the property editor descriptors offered
 * for each control type. For trims the name and switches on it, and each arm calls a private
 * factory. All runs every name in Frameworks through For, and IsKnown only checks For's result for
 * null. Each factory builds its PropertiesFor list from CommonLayout and CommonText, passing its
 * own length unit so that ValidateLength checks sizes against that unit, then appends its own
 * descriptors. Nothing here is cached: each call to For or All constructs new adapters, and each
 * PropertiesFor call builds a new list.
 */
using System.Globalization;

namespace Lorlato.Core.Models;

/// <summary>
/// Looks up the <see cref="DesignerAdapter"/> for a UI framework.
/// </summary>
/// <remarks>
/// A blank framework name resolves to <see cref="DefaultFramework"/>; a name with no adapter resolves to null.
/// </remarks>
public static class DesignerAdapters
{
    /// <summary>
    /// The name For falls back to on blank input. The switch in For also uses this constant as the
    /// Avalonia arm, and the Avalonia factory reports it as its Framework, so changing it changes
    /// which string matches that arm.
    /// </summary>
    public const string DefaultFramework = "Avalonia";

    /// <summary>Frameworks that have an adapter, in the order the UI offers them.</summary>
    public static readonly string[] Frameworks =
    {
        // Desktop
        "Avalonia", "WPF", "Windows Forms", "MAUI", "Slint", "Uno Platform",
        // Web
        "HTML + CSS", "React", "Vue", "Svelte", "Angular", "Blazor",
        // Mobile
        "Flutter", "SwiftUI", "Jetpack Compose",
        // Console
        "Terminal.Gui"
    };

    /// <summary>Returns the adapter for a framework, or null when it has none.</summary>
    public static DesignerAdapter? For(string framework)
    {
        // Null, empty and whitespace-only names all give the default adapter, so IsKnown returns
        // true for them even though none of them appears in Frameworks.
        if (string.IsNullOrWhiteSpace(framework))
        {
            return Avalonia();
        }

        // Matching is exact and case-sensitive after trimming: " WPF " finds the WPF adapter, but
        // "wpf" returns null. "HTML" is an extra alias that is not listed in Frameworks, and the
        // adapter it returns reports its Framework as "HTML + CSS".
        return framework.Trim() switch
        {
            DefaultFramework => Avalonia(),
            "WPF" => Wpf(),
            "Windows Forms" => WinForms(),
            "MAUI" => Maui(),
            "Slint" => Slint(),
            "Uno Platform" => Uno(),
            "HTML" or "HTML + CSS" => Html(),
            "React" => React(),
            "Vue" => Vue(),
            "Svelte" => Svelte(),
            "Angular" => Angular(),
            "Blazor" => Blazor(),
            "Flutter" => Flutter(),
            "SwiftUI" => SwiftUi(),
            "Jetpack Compose" => Compose(),
            "Terminal.Gui" => TerminalGui(),
            _ => null
        };
    }

    /// <summary>Every adapter, in display order.</summary>
    public static IReadOnlyList<DesignerAdapter> All =>
        Frameworks.Select(f => For(f)!).Where(a => a is not null).ToList();

    /// <summary>True when the name maps to an adapter rather than to null.</summary>
    public static bool IsKnown(string framework) => For(framework) is not null;

    /// <summary>
    /// Property editor descriptors shared by every adapter: name and size, then either X/Y or
    /// margin and padding, plus child layout for controls that hold children.
    /// Each adapter adds the properties its own markup supports.
    /// </summary>
    private static List<DesignPropertyDescriptor> CommonLayout(string unit, bool positioned, bool hasChildren)
    {
        // Name, Width and Height come first in every list. With unit "px", the width description
        // reads "The control's width in px."; with an empty unit, the " in ..." part is dropped.
        // Width and Height carry Minimum 0 and validate through ValidateLength with the same unit
        // the caller passed.
        var list = new List<DesignPropertyDescriptor>
        {
            new()
            {
                Key = "Name", Label = "Name", Description = "The name this control is known by in code and in the layer tree.",
                Kind = DesignPropertyKind.Text
            },
            new()
            {
                Key = "Width", Label = "Width",
                Description = $"The control's width{(unit.Length > 0 ? " in " + unit : string.Empty)}. Leave blank to size to content.",
                Kind = DesignPropertyKind.Length, IsLength = true, Minimum = 0,
                Validate = v => ValidateLength(v, unit)
            },
            new()
            {
                Key = "Height", Label = "Height",
                Description = $"The control's height{(unit.Length > 0 ? " in " + unit : string.Empty)}. Leave blank to size to content.",
                Kind = DesignPropertyKind.Length, IsLength = true, Minimum = 0,
                Validate = v => ValidateLength(v, unit)
            }
        };

        // The two branches exclude each other. Positioned adapters get X and Y but no Margin or
        // Padding, and flow adapters get Margin and Padding but no X or Y. Each list therefore has
        // five entries, or seven when child layout is added.
        if (positioned)
        {
            // X and Y set no Minimum, but their Validate delegate still rejects negative numbers
            // through ValidateLength.
            list.Add(new DesignPropertyDescriptor
            {
                Key = "X", Label = "X", Description = "Distance from the left edge.",
                Kind = DesignPropertyKind.Length, IsLength = true, Validate = v => ValidateLength(v, unit)
            });
            list.Add(new DesignPropertyDescriptor
            {
                Key = "Y", Label = "Y", Description = "Distance from the top edge.",
                Kind = DesignPropertyKind.Length, IsLength = true, Validate = v => ValidateLength(v, unit)
            });
        }
        else
        {
            // Margin is free text with no Validate delegate. A value such as "8,4" would fail
            // ValidateLength, which parses a single number with no group separators.
            list.Add(new DesignPropertyDescriptor
            {
                Key = "Margin", Label = "Margin", Description = "Space around the control, e.g. \"8\" or \"8,4\".",
                Kind = DesignPropertyKind.Text
            });
            list.Add(new DesignPropertyDescriptor
            {
                Key = "Padding", Label = "Padding", Description = "Space between the control's edge and its contents.",
                Kind = DesignPropertyKind.Text, IsCommon = false
            });
        }

        // hasChildren comes from DesignerToolbox.TakesChildren for the control type, so Gap and
        // Direction appear only on controls that framework treats as containers.
        if (hasChildren)
        {
            list.Add(new DesignPropertyDescriptor
            {
                Key = "Gap", Label = "Gap between children",
                Description = "Space between the controls inside this one.",
                Kind = DesignPropertyKind.Length, IsLength = true, IsCommon = false,
                Validate = v => ValidateLength(v, unit)
            });
            // Direction starts at Vertical and has no Validate delegate; its value is picked from
            // Options.
            list.Add(new DesignPropertyDescriptor
            {
                Key = "Direction", Label = "Direction",
                Description = "Whether this control stacks its children down or across.",
                Kind = DesignPropertyKind.Choice, Options = new[] { "Vertical", "Horizontal" },
                DefaultValue = "Vertical"
            });
        }

        return list;
    }

    /// <summary>
    /// Checks that a size string is valid for a framework's unit. Empty, "Auto" and "*" always pass,
    /// and negative sizes are rejected.
    /// </summary>
    public static string? ValidateLength(string value, string unit)
    {
        // Returns null for a valid size and an error message otherwise. The Auto and "*" checks
        // run on the untrimmed value, so " Auto" or " * " fall through to number parsing and are
        // reported as not a size. Auto matches in any letter case; "*" matches only exactly.
        if (string.IsNullOrWhiteSpace(value)
            || value.Equals("Auto", StringComparison.OrdinalIgnoreCase)
            || value.Equals("*", StringComparison.Ordinal))
        {
            return null;
        }

        var raw = value.Trim();

        // Pixel-based frameworks also accept percentages and font-relative units.
        if (unit == "px")
        {
            // Only the px unit takes these suffixes. If a suffix matches but leaves text that will
            // not parse, such as "abc%", the loop moves on to the next suffix and then to the
            // plain-number path, which rejects it. "2rem" also ends with "em", but the loop
            // returns on "rem" first.
            foreach (var foreign in new[] { "%", "rem", "em" })
            {
                // The numeric part is parsed after its suffix is removed and trimmed, so "50 %"
                // passes. The decimal separator is always ".", as the canvas reads sizes back.
                if (raw.EndsWith(foreign, StringComparison.OrdinalIgnoreCase)
                    && double.TryParse(raw[..^foreign.Length].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var fnum))
                {
                    // For example, "-5%" parses to -5 and gets the negative-size message, while
                    // "1.5em" parses to 1.5 and passes.
                    return fnum >= 0 ? null : "A size cannot be negative.";
                }
            }
        }

        // The framework's own suffix is stripped case-insensitively. With unit ".dp", both "16.dp"
        // and "16.DP" parse as 16, while "16dp" keeps its letters and fails. With an empty unit
        // nothing is stripped, so "12px" is rejected.
        if (unit.Length > 0 && raw.EndsWith(unit, StringComparison.OrdinalIgnoreCase))
        {
            raw = raw[..^unit.Length].Trim();
        }

        // NumberStyles.Float allows surrounding spaces, a leading sign, a decimal point and an
        // exponent, but no group separators. "1e2" reads as 100 and passes, while "1,000" fails to
        // parse.
        if (double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
        {
            return number >= 0 ? null : "A size cannot be negative.";
        }

        // The hint names the unit only when there is one. For px it reads "Use a number,
        // optionally with px, or Auto."; for an empty unit it reads "Use a number, or Auto."
        return $"\"{value}\" is not a size. Use a number{(unit.Length > 0 ? ", optionally with " + unit : string.Empty)}, or Auto.";
    }

    /// <summary>
    /// Text and font descriptors shared by the text-bearing adapters. The font size uses the adapter's
    /// own unit, which is what lets this live here rather than being duplicated per framework.
    /// </summary>
    private static List<DesignPropertyDescriptor> CommonText(string unit) =>
    [
        new()
        {
            // Every factory in this file appends these three entries after its layout entries.
            // FontSize is a Number editor, but it is flagged IsLength and checked by
            // ValidateLength with the adapter's unit, so under px it also accepts "1.2em" or
            // "120%".
            Key = "Text", Label = "Text", Description = "The words shown on the control.",
            Kind = DesignPropertyKind.Text
        },
        new()
        {
            Key = "FontSize", Label = "Font size", Description = "The size of the text.",
            Kind = DesignPropertyKind.Number, IsLength = true, IsCommon = false,
            Validate = v => ValidateLength(v, unit)
        },
        new()
        {
            Key = "Foreground", Label = "Text colour", Description = "The colour of the text, e.g. #FFFFFF or red.",
            Kind = DesignPropertyKind.Color, IsCommon = false
        }
    ];

    /// <summary>
    /// Reached both by the "Avalonia" name and by blank input. Lengths are unitless here:
    /// CommonLayout gets an empty unit, so sizes must be plain numbers. FormatLength returns its
    /// first argument unchanged and ignores the second.
    /// </summary>
    private static DesignerAdapter Avalonia() => new()
    {
        Framework = DefaultFramework,
        FileExtension = ".axaml",
        LanguageId = "xml",
        Description = "Cross-platform .NET UI. The framework Lorlato itself is built with.",
        UsesAbsolutePositioning = true,
        UsesFlowLayout = true,
        UnitSuffix = null,
        Toolbox = DesignerToolbox.For(DefaultFramework),
        PropertiesFor = type =>
        {
            // The control type passed to PropertiesFor decides, through TakesChildren for this
            // framework, whether Gap and Direction are included. Each call returns a new list, so
            // changes made to one list do not carry over to the next call.
            var list = CommonLayout(string.Empty, positioned: true, hasChildren: DesignerToolbox.TakesChildren(type, DefaultFramework));
            list.AddRange(CommonText(string.Empty));
            list.Add(new DesignPropertyDescriptor
            {
                Key = "Background", Label = "Background", Description = "The control's fill colour, e.g. #1E1E1E.",
                Kind = DesignPropertyKind.Color, IsCommon = false
            });
            // Alignment is offered only by this adapter in this file, and its start value is
            // Stretch.
            list.Add(new DesignPropertyDescriptor
            {
                Key = "Alignment", Label = "Alignment",
                Description = "Where the control sits in the space it is given.",
                Kind = DesignPropertyKind.Choice,
                Options = new[] { "Stretch", "Left", "Center", "Right" },
                DefaultValue = "Stretch", IsCommon = false
            });
            return list;
        },
        FormatLength = (value, _) => value
    };

    /// <summary>
    /// Same layout shape as Avalonia, with X/Y positioning and plain-number lengths, but with no
    /// Alignment entry.
    /// </summary>
    private static DesignerAdapter Wpf() => new()
    {
        Framework = "WPF",
        FileExtension = ".xaml",
        LanguageId = "xml",
        Description = "Windows-only .NET UI. Same shape as Avalonia, different namespace.",
        UsesAbsolutePositioning = true,
        UsesFlowLayout = true,
        Toolbox = DesignerToolbox.For("WPF"),
        PropertiesFor = type =>
        {
            var list = CommonLayout(string.Empty, positioned: true, hasChildren: DesignerToolbox.TakesChildren(type, "WPF"));
            list.AddRange(CommonText(string.Empty));
            list.Add(new DesignPropertyDescriptor
            {
                Key = "Background", Label = "Background", Description = "The control's fill colour.",
                Kind = DesignPropertyKind.Color, IsCommon = false
            });
            return list;
        },
        FormatLength = (value, _) => value
    };

    /// <summary>
    /// Apart from Terminal.Gui, this is the only adapter here with UsesFlowLayout false. Its fill
    /// colour uses the key BackColor rather than Background, so a lookup by the key Background
    /// finds nothing for this adapter.
    /// </summary>
    private static DesignerAdapter WinForms() => new()
    {
        Framework = "Windows Forms",
        FileExtension = ".Designer.cs",
        LanguageId = "csharp",
        Description = "Classic Windows desktop UI, designed by placing controls at X/Y.",
        UsesAbsolutePositioning = true,
        UsesFlowLayout = false,
        Toolbox = DesignerToolbox.For("Windows Forms"),
        PropertiesFor = type =>
        {
            var list = CommonLayout(string.Empty, positioned: true, hasChildren: DesignerToolbox.TakesChildren(type, "Windows Forms"));
            list.AddRange(CommonText(string.Empty));
            list.Add(new DesignPropertyDescriptor
            {
                Key = "BackColor", Label = "Background", Description = "The control's fill colour.",
                Kind = DesignPropertyKind.Color, IsCommon = false
            });
            // Anchor values are comma-joined edge names picked from a fixed list, starting at
            // Top,Left. Dock below is a separate choice that starts at None.
            list.Add(new DesignPropertyDescriptor
            {
                Key = "Anchor", Label = "Anchoring",
                Description = "Which edges stay put when the window is resized.",
                Kind = DesignPropertyKind.Choice,
                Options = new[] { "Top,Left", "Top,Right", "Bottom,Left", "Top,Left,Right", "Top,Bottom,Left,Right" },
                DefaultValue = "Top,Left", IsCommon = false
            });
            list.Add(new DesignPropertyDescriptor
            {
                Key = "Dock", Label = "Docking", Description = "Which edge the control fills.",
                Kind = DesignPropertyKind.Choice,
                Options = new[] { "None", "Top", "Bottom", "Left", "Right", "Fill" },
                DefaultValue = "None", IsCommon = false
            });
            return list;
        },
        FormatLength = (value, _) => value
    };

    /// <summary>
    /// Adds nothing beyond the shared layout and text entries; Uno Platform and Svelte below do the
    /// same.
    /// </summary>
    private static DesignerAdapter Maui() => new()
    {
        Framework = "MAUI",
        FileExtension = ".xaml",
        LanguageId = "xml",
        Description = "Cross-platform .NET for mobile and desktop, from one XAML tree.",
        UsesAbsolutePositioning = true,
        UsesFlowLayout = true,
        Toolbox = DesignerToolbox.For("MAUI"),
        PropertiesFor = type =>
        {
            var list = CommonLayout(string.Empty, positioned: true, hasChildren: DesignerToolbox.TakesChildren(type, "MAUI"));
            list.AddRange(CommonText(string.Empty));
            return list;
        },
        FormatLength = (value, _) => value
    };

    /// <summary>
    /// Sets UnitSuffix to px, as HTML + CSS does. FormatLength turns a bare number such as "12"
    /// into "12px" and keeps values that already end in px, % or em; "2rem" is kept because it ends
    /// with "em". The px and % checks are case-sensitive, and the em check is not.
    /// </summary>
    private static DesignerAdapter Slint() => new()
    {
        Framework = "Slint",
        FileExtension = ".slint",
        LanguageId = "rust",
        Description = "A lightweight declarative UI toolkit for embedded and desktop, with a small runtime.",
        UsesAbsolutePositioning = false,
        UsesFlowLayout = true,
        UnitSuffix = "px",
        Toolbox = DesignerToolbox.For("Slint"),
        PropertiesFor = type =>
        {
            // positioned: false, so Slint controls get Margin and Padding instead of X and Y, and
            // every length is validated against px.
            var list = CommonLayout("px", positioned: false, hasChildren: DesignerToolbox.TakesChildren(type, "Slint"));
            list.AddRange(CommonText("px"));
            return list;
        },
        FormatLength = (value, _) => value.EndsWith("px") || value.EndsWith("%") || value.EndsWith("em", StringComparison.OrdinalIgnoreCase) ? value : $"{value}px"
    };

    private static DesignerAdapter Uno() => new()
    {
        Framework = "Uno Platform",
        FileExtension = ".xaml",
        LanguageId = "xml",
        Description = "WinUI-style XAML that also runs in the browser and on mobile.",
        UsesAbsolutePositioning = true,
        UsesFlowLayout = true,
        Toolbox = DesignerToolbox.For("Uno Platform"),
        PropertiesFor = type =>
        {
            var list = CommonLayout(string.Empty, positioned: true, hasChildren: DesignerToolbox.TakesChildren(type, "Uno Platform"));
            list.AddRange(CommonText(string.Empty));
            return list;
        },
        FormatLength = (value, _) => value
    };

    /// <summary>
    /// Reached by both "HTML" and "HTML + CSS" in For, and uses the same px validation and
    /// formatting as Slint.
    /// </summary>
    private static DesignerAdapter Html() => new()
    {
        Framework = "HTML + CSS",
        FileExtension = ".html",
        LanguageId = "html",
        Description = "Plain web markup and CSS. The output runs in any browser.",
        UsesAbsolutePositioning = false,
        UsesFlowLayout = true,
        UnitSuffix = "px",
        Toolbox = DesignerToolbox.For("HTML + CSS"),
        PropertiesFor = type =>
        {
            var list = CommonLayout("px", positioned: false, hasChildren: DesignerToolbox.TakesChildren(type, "HTML + CSS"));
            list.AddRange(CommonText("px"));
            list.Add(new DesignPropertyDescriptor
            {
                Key = "Background", Label = "Background", Description = "The CSS background, e.g. #1E1E1E or a gradient.",
                Kind = DesignPropertyKind.Color, IsCommon = false
            });
            list.Add(new DesignPropertyDescriptor
            {
                Key = "Class", Label = "CSS classes", Description = "Space-separated class names, for styling the output with your own CSS.",
                Kind = DesignPropertyKind.Text, IsCommon = false
            });
            // BorderRadius is validated against "px" directly, so it accepts the same forms as
            // Width, including percentages and em or rem values.
            list.Add(new DesignPropertyDescriptor
            {
                Key = "BorderRadius", Label = "Corner radius", Description = "How rounded the corners are.",
                Kind = DesignPropertyKind.Length, IsLength = true, IsCommon = false,
                Validate = v => ValidateLength(v, "px")
            });
            return list;
        },
        FormatLength = (value, _) => value.EndsWith("px") || value.EndsWith("%") || value.EndsWith("em", StringComparison.OrdinalIgnoreCase) ? value : $"{value}px"
    };

    /// <summary>
    /// Validates and formats lengths as px, like HTML + CSS, but leaves UnitSuffix unset; Vue,
    /// Svelte, Angular and Blazor below do the same.
    /// </summary>
    private static DesignerAdapter React() => new()
    {
        Framework = "React",
        FileExtension = ".jsx",
        LanguageId = "javascript",
        Description = "A React component. Emits JSX with className and inline styles.",
        UsesAbsolutePositioning = false,
        UsesFlowLayout = true,
        Toolbox = DesignerToolbox.For("React"),
        PropertiesFor = type =>
        {
            var list = CommonLayout("px", positioned: false, hasChildren: DesignerToolbox.TakesChildren(type, "React"));
            list.AddRange(CommonText("px"));
            // The key here is ClassName, while HTML + CSS, Vue and Blazor use Class under the same
            // label.
            list.Add(new DesignPropertyDescriptor
            {
                Key = "ClassName", Label = "CSS classes",
                Description = "The className attribute. In React this is the prop name, not \"class\".",
                Kind = DesignPropertyKind.Text, IsCommon = false
            });
            // OnClick is an Expression editor that holds a handler name. It has no Validate
            // delegate, so any text is accepted.
            list.Add(new DesignPropertyDescriptor
            {
                Key = "OnClick", Label = "Click handler", Description = "The name of a handler function in your component.",
                Kind = DesignPropertyKind.Expression, IsCommon = false
            });
            return list;
        },
        FormatLength = (value, _) => value.EndsWith("px") || value.EndsWith("%") || value.EndsWith("em", StringComparison.OrdinalIgnoreCase) ? value : $"{value}px"
    };

    private static DesignerAdapter Vue() => new()
    {
        Framework = "Vue",
        FileExtension = ".vue",
        LanguageId = "html",
        Description = "A Vue single-file component: template, script and style in one file.",
        UsesAbsolutePositioning = false,
        UsesFlowLayout = true,
        Toolbox = DesignerToolbox.For("Vue"),
        PropertiesFor = type =>
        {
            var list = CommonLayout("px", positioned: false, hasChildren: DesignerToolbox.TakesChildren(type, "Vue"));
            list.AddRange(CommonText("px"));
            list.Add(new DesignPropertyDescriptor
            {
                Key = "Class", Label = "CSS classes", Description = "Class names for styling the template.",
                Kind = DesignPropertyKind.Text, IsCommon = false
            });
            // VIf is an Expression editor with no Validate delegate; its text is taken as entered.
            list.Add(new DesignPropertyDescriptor
            {
                Key = "VIf", Label = "v-if condition", Description = "A condition that decides whether this element renders at all.",
                Kind = DesignPropertyKind.Expression, IsCommon = false
            });
            return list;
        },
        FormatLength = (value, _) => value.EndsWith("px") || value.EndsWith("%") || value.EndsWith("em", StringComparison.OrdinalIgnoreCase) ? value : $"{value}px"
    };

    private static DesignerAdapter Svelte() => new()
    {
        Framework = "Svelte",
        FileExtension = ".svelte",
        LanguageId = "html",
        Description = "A Svelte component, compiled to plain JavaScript with no runtime overhead.",
        UsesAbsolutePositioning = false,
        UsesFlowLayout = true,
        Toolbox = DesignerToolbox.For("Svelte"),
        PropertiesFor = type =>
        {
            var list = CommonLayout("px", positioned: false, hasChildren: DesignerToolbox.TakesChildren(type, "Svelte"));
            list.AddRange(CommonText("px"));
            return list;
        },
        FormatLength = (value, _) => value.EndsWith("px") || value.EndsWith("%") || value.EndsWith("em", StringComparison.OrdinalIgnoreCase) ? value : $"{value}px"
    };

    /// <summary>
    /// Angular adds only NgIf on top of the shared px-based entries; like VIf, it is an unvalidated
    /// Expression.
    /// </summary>
    private static DesignerAdapter Angular() => new()
    {
        Framework = "Angular",
        FileExtension = ".component.html",
        LanguageId = "html",
        Description = "An Angular component template, with its directive syntax available.",
        UsesAbsolutePositioning = false,
        UsesFlowLayout = true,
        Toolbox = DesignerToolbox.For("Angular"),
        PropertiesFor = type =>
        {
            var list = CommonLayout("px", positioned: false, hasChildren: DesignerToolbox.TakesChildren(type, "Angular"));
            list.AddRange(CommonText("px"));
            list.Add(new DesignPropertyDescriptor
            {
                Key = "NgIf", Label = "*ngIf condition", Description = "A condition that decides whether this element renders.",
                Kind = DesignPropertyKind.Expression, IsCommon = false
            });
            return list;
        },
        FormatLength = (value, _) => value.EndsWith("px") || value.EndsWith("%") || value.EndsWith("em", StringComparison.OrdinalIgnoreCase) ? value : $"{value}px"
    };

    private static DesignerAdapter Blazor() => new()
    {
        Framework = "Blazor",
        FileExtension = ".razor",
        LanguageId = "html",
        Description = "A Razor component: .NET on the web, with C# instead of JavaScript.",
        UsesAbsolutePositioning = false,
        UsesFlowLayout = true,
        Toolbox = DesignerToolbox.For("Blazor"),
        PropertiesFor = type =>
        {
            // Blazor adds only Class on top of the shared px-based layout and text entries.
            var list = CommonLayout("px", positioned: false, hasChildren: DesignerToolbox.TakesChildren(type, "Blazor"));
            list.AddRange(CommonText("px"));
            list.Add(new DesignPropertyDescriptor
            {
                Key = "Class", Label = "CSS classes", Description = "The class attribute for styling.",
                Kind = DesignPropertyKind.Text, IsCommon = false
            });
            return list;
        },
        FormatLength = (value, _) => value.EndsWith("px") || value.EndsWith("%") || value.EndsWith("em", StringComparison.OrdinalIgnoreCase) ? value : $"{value}px"
    };

    /// <summary>
    /// Flow layout with unitless lengths: CommonLayout gets an empty unit and positioned: false.
    /// The list therefore has Margin and Padding instead of X and Y, sizes must be plain numbers,
    /// and FormatLength returns values unchanged.
    /// </summary>
    private static DesignerAdapter Flutter() => new()
    {
        Framework = "Flutter",
        FileExtension = ".dart",
        LanguageId = "dart",
        Description = "Google's cross-platform toolkit: one Dart codebase for mobile, web and desktop.",
        UsesAbsolutePositioning = false,
        UsesFlowLayout = true,
        UnitSuffix = null,
        Toolbox = DesignerToolbox.For("Flutter"),
        PropertiesFor = type =>
        {
            var list = CommonLayout(string.Empty, positioned: false, hasChildren: DesignerToolbox.TakesChildren(type, "Flutter"));
            list.AddRange(CommonText(string.Empty));
            list.Add(new DesignPropertyDescriptor
            {
                Key = "MainAxisAlignment", Label = "Main-axis alignment",
                Description = "How children are spread along the row or column.",
                Kind = DesignPropertyKind.Choice,
                Options = new[] { "start", "center", "end", "spaceBetween", "spaceAround", "spaceEvenly" },
                DefaultValue = "start", IsCommon = false
            });
            // Options use lower-camel spelling, as MainAxisAlignment above does. The start value
            // is center, which is not the first option.
            list.Add(new DesignPropertyDescriptor
            {
                Key = "CrossAxisAlignment", Label = "Cross-axis alignment",
                Description = "How children line up across the row or column.",
                Kind = DesignPropertyKind.Choice, Options = new[] { "start", "center", "end", "stretch" },
                DefaultValue = "center", IsCommon = false
            });
            return list;
        },
        FormatLength = (value, _) => value
    };

    private static DesignerAdapter SwiftUi() => new()
    {
        Framework = "SwiftUI",
        FileExtension = ".swift",
        LanguageId = "swift",
        Description = "Apple's declarative UI for iOS and macOS.",
        UsesAbsolutePositioning = false,
        UsesFlowLayout = true,
        Toolbox = DesignerToolbox.For("SwiftUI"),
        PropertiesFor = type =>
        {
            var list = CommonLayout(string.Empty, positioned: false, hasChildren: DesignerToolbox.TakesChildren(type, "SwiftUI"));
            list.AddRange(CommonText(string.Empty));
            // Spacing is a Number editor validated with an empty unit, so only blank, Auto, "*" or
            // a plain non-negative number pass. Unlike Gap, it is added for every control type,
            // not just those that take children.
            list.Add(new DesignPropertyDescriptor
            {
                Key = "Spacing", Label = "Spacing", Description = "Space between children in a stack.",
                Kind = DesignPropertyKind.Number, IsCommon = false, Validate = v => ValidateLength(v, string.Empty)
            });
            return list;
        },
        FormatLength = (value, _) => value
    };

    /// <summary>
    /// The only unit here that begins with a dot. FormatLength turns "16" into "16.dp" and keeps
    /// "16.dp" as it is. ValidateLength accepts "16" and "16.dp" but rejects "16dp" and
    /// percentages, because the percentage and em branch runs only for px.
    /// </summary>
    private static DesignerAdapter Compose() => new()
    {
        Framework = "Jetpack Compose",
        FileExtension = ".kt",
        LanguageId = "kotlin",
        Description = "Android's declarative UI toolkit, written in Kotlin.",
        UsesAbsolutePositioning = false,
        UsesFlowLayout = true,
        UnitSuffix = ".dp",
        Toolbox = DesignerToolbox.For("Jetpack Compose"),
        PropertiesFor = type =>
        {
            // CommonLayout and CommonText both receive ".dp", so Width, Height, Gap and FontSize
            // all follow the same suffix rules.
            var list = CommonLayout(".dp", positioned: false, hasChildren: DesignerToolbox.TakesChildren(type, "Jetpack Compose"));
            list.AddRange(CommonText(".dp"));
            list.Add(new DesignPropertyDescriptor
            {
                Key = "Arrangement", Label = "Arrangement",
                Description = "How children are spread along the main axis.",
                Kind = DesignPropertyKind.Choice,
                Options = new[] { "Start", "Center", "End", "SpaceBetween", "SpaceEvenly" },
                DefaultValue = "Start", IsCommon = false
            });
            return list;
        },
        FormatLength = (value, _) => value.EndsWith(".dp") ? value : $"{value}.dp"
    };

    /// <summary>
    /// The only adapter here that sets IsTerminal, DefaultWidth, DefaultHeight and SnapThreshold;
    /// the other factories leave these at DesignerAdapter's defaults. Lengths are plain numbers,
    /// and FormatLength returns them unchanged.
    /// </summary>
    private static DesignerAdapter TerminalGui() => new()
    {
        Framework = "Terminal.Gui",
        FileExtension = ".cs",
        LanguageId = "csharp",
        Description = "Console/TUI apps. Views are placed in character cells, and colour comes from the terminal's palette.",
        UsesAbsolutePositioning = true,
        UsesFlowLayout = false,
        UnitSuffix = null,
        IsTerminal = true,
        DefaultWidth = 20,
        DefaultHeight = 1,
        SnapThreshold = 1,
        Toolbox = DesignerToolbox.For("Terminal.Gui"),
        PropertiesFor = type =>
        {
            // positioned: true, so terminal views get X and Y, like the desktop XAML adapters,
            // rather than Margin and Padding.
            var list = CommonLayout(string.Empty, positioned: true, hasChildren: DesignerToolbox.TakesChildren(type, "Terminal.Gui"));
            list.AddRange(CommonText(string.Empty));
            // Colour is chosen from a fixed list of scheme names rather than a Color editor, and
            // the Foreground entry from CommonText is still present alongside it.
            list.Add(new DesignPropertyDescriptor
            {
                Key = "ColorScheme", Label = "Colour scheme",
                Description = "Which of the terminal's colour schemes the view draws with.",
                Kind = DesignPropertyKind.Choice,
                Options = new[] { "Base", "Dialog", "Menu", "Error", "TopLevel", "Runnable" },
                DefaultValue = "Base", IsCommon = false
            });
            return list;
        },
        FormatLength = (value, _) => value
    };
}
