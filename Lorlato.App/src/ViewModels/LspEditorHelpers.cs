/*
 * Editor folding helpers: detect foldable ranges, test whether a line sits inside a collapsed
 * fold, and clamp foldable ranges to the document's line count.
 */
using System.Collections.Generic;
using System.Linq;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels
{
    public static class LspEditorHelpers
    {
        public static bool HasFoldableBlocks(IEnumerable<LspFoldingRange> ranges)
        {
            return ranges.Any(r => r.IsFoldable);
        }

        public static bool IsLineHidden(int line, IEnumerable<int> collapsedStartLines, IEnumerable<LspFoldingRange> ranges)
        {
            // Collapsed start lines with no matching range are skipped; the start line stays
            // visible, hiding only lines after it through EndLine.
            foreach (var startLine in collapsedStartLines)
            {
                var fold = ranges.FirstOrDefault(r => r.StartLine == startLine);
                if (fold != null && line > fold.StartLine && line <= fold.EndLine)
                    return true;
            }

            return false;
        }

        public static IReadOnlyList<(int StartLine, int EndLine, string KindText)> ResolveFoldBlocks(
            IEnumerable<LspFoldingRange> ranges,
            int documentLineCount)
        {
            var result = new List<(int, int, string)>();
            foreach (var r in ranges)
            {
                if (!r.IsFoldable)
                    continue;

                // Start becomes at least 1 and end at least start+1; e.g. StartLine 5, EndLine 3
                // in 8 lines gives block 5–6, while StartLine 8 clamps end to 8 and is dropped.
                var start = System.Math.Max(1, r.StartLine);
                var end = System.Math.Max(start + 1, r.EndLine);
                if (start > documentLineCount)
                    continue;

                if (end > documentLineCount)
                    end = documentLineCount;

                if (end <= start)
                    continue;

                result.Add((start, end, r.KindText));
            }

            return result;
        }
    }
}
