namespace Lorlato.Core.Models;

/// <summary>
/// A container's visual extent on the canvas, in document coordinates — width/height
/// are LAYOUT intent (how big the container is declared to be), not a runtime-measured
/// size, which doesn't exist anywhere in this design-time model.
/// </summary>
public record DesignRect(double X, double Y, double Width, double Height)
{
    /// <summary>
    /// Convenience split of the rectangle into its origin and its size.
    /// </summary>
    public DesignPoint Position => new(X, Y);
    public DesignSize Size => new(Width, Height);
}

/// <summary>
/// A guideline's rotation off horizontal/vertical and its orientation. Persisted
/// alongside a grid node's child layout so reopening a canvas edits the same guide
/// state, not just its geometry.
/// </summary>
public record DesignGuideState(double AngleDegrees = 0, DesignGuideOrientation Orientation = DesignGuideOrientation.Vertical);
