namespace Lorlato.Core.Models;

/// <summary>
/// Designer settings for one UI framework: its markup file, layout model, toolbox and the
/// property rows the inspector shows per widget type. Built by <see cref="DesignerAdapters"/>.
/// </summary>
public sealed class DesignerAdapter
{
    public string Framework { get; init; } = string.Empty;
    public string FileExtension { get; init; } = string.Empty;
    public string LanguageId { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public bool UsesAbsolutePositioning { get; init; }
    public bool UsesFlowLayout { get; init; }
    public bool IsTerminal { get; init; }

    /// <summary>Unit appended to lengths ("px", "dp" …); null for unitless frameworks.</summary>
    public string? UnitSuffix { get; init; }

    public double DefaultWidth { get; init; } = 120;
    public double DefaultHeight { get; init; } = 32;
    public double SnapThreshold { get; init; } = DesignEditing.DefaultSnapThreshold;
    public IReadOnlyList<WidgetDefinition> Toolbox { get; init; } = [];
    public Func<string, List<DesignPropertyDescriptor>> PropertiesFor { get; init; } = _ => [];

    /// <summary>Formats a length value with the given unit as the framework's markup writes it.</summary>
    public Func<string, string, string> FormatLength { get; init; } = (value, _) => value;
}

/// <summary>One row of the designer's property inspector.</summary>
public sealed class DesignPropertyDescriptor
{
    public string Key { get; init; } = string.Empty;
    public string Label { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public DesignPropertyKind Kind { get; init; }
    public bool IsLength { get; init; }
    public double? Minimum { get; init; }

    /// <summary>Returns an error text, or null when the value is valid.</summary>
    public Func<string, string?>? Validate { get; init; }
    public IReadOnlyList<string> Options { get; init; } = [];
    public string? DefaultValue { get; init; }

    /// <summary>True for rows every widget shows; framework-specific extras set it false.</summary>
    public bool IsCommon { get; init; } = true;
}

/// <summary>A point on the design canvas, in document coordinates.</summary>
public readonly record struct DesignPoint(double X, double Y);

/// <summary>A width and height on the design canvas.</summary>
public readonly record struct DesignSize(double Width, double Height);

/// <summary>One swatch of a generated palette.</summary>
public sealed class PaletteColour
{
    public string Hex { get; set; } = "#000000";
    public string Role { get; set; } = string.Empty;
}
