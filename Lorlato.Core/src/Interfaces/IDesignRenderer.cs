using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Writes a <see cref="DesignDocument"/> out as one framework's markup (.axaml, .html, .jsx or
/// Terminal.Gui C#). The matching parser reads that markup back into the same document.
/// </summary>
public interface IDesignRenderer
{
    /// <summary>The framework name as <see cref="DesignerAdapters"/> knows it, e.g. "Avalonia".</summary>
    string Framework { get; }

    /// <summary>Extension of the file the markup is saved in, with the leading dot.</summary>
    string FileExtension { get; }

    string Render(DesignDocument document);
}
