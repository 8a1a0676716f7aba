using System.Collections.Generic;

namespace Lorlato.Core.Models
{
    public sealed class WorkspaceRestoreReport
    {
        /// <summary>
        /// True when the saved working directory was not used and a fallback
        /// directory was taken instead.
        /// </summary>
        public bool WorkingDirectoryWasFallback { get; set; }

        /// <summary>
        /// The file that had focus when state was saved, or null if there was none.
        /// </summary>
        public string ActiveFile { get; set; }

        public List<string> FilesRestored { get; set; } = new List<string>();
        public List<string> FilesMissing { get; set; } = new List<string>();
        public List<ManifestDesignRef> DesignsRestored { get; set; } = new List<ManifestDesignRef>();
        public List<ManifestDesignRef> DesignsMissing { get; set; } = new List<ManifestDesignRef>();
        public List<ManifestContainerRef> ContainersMissing { get; set; } = new List<ManifestContainerRef>();

        public string WorkingDirectory { get; set; } = string.Empty;

        /// <summary>ActiveFile's saved cursor position; defaults to CursorPosition.Start (Line=1, Column=1).</summary>
        public CursorPosition ActiveFileCursor { get; set; } = CursorPosition.Start;

        public string Summary { get; set; } = string.Empty;

        /// <summary>
        /// Missing entries do not count; a report with only misses is still empty.
        /// </summary>
        public bool IsEmpty => FilesRestored.Count == 0 && DesignsRestored.Count == 0;

        /// <summary>
        /// Missing designs are not counted here, only files and containers.
        /// </summary>
        public bool HasMisses => FilesMissing.Count > 0 || ContainersMissing.Count > 0;
    }

    /// <summary>
    /// Line and Column are 1-based, FirstVisibleLine 0-based, as Start shows: (1, 1, 0).
    /// </summary>
    public readonly record struct CursorPosition(int Line, int Column, int FirstVisibleLine)
    {
        public static CursorPosition Start => new CursorPosition(1, 1, 0);
    }
}
