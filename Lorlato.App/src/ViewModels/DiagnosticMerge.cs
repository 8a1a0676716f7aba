/*
 * Swaps one file's diagnostics in a combined list, keeping other files' entries in their order and
 * appending the new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels
{
    public static class DiagnosticMerge
    {
        public static IReadOnlyList<LspDiagnostic> ReplaceFile(IEnumerable<LspDiagnostic> existing, string filePath, IReadOnlyList<LspDiagnostic> fresh)
        {
            var result = new List<LspDiagnostic>();
            // Paths match ignoring case, so "Src/A.cs" and "src/a.cs" are one file; a null fresh
            // list just drops that file.
            if (existing != null)
                result.AddRange(existing.Where(p => !string.Equals(p.FilePath, filePath, StringComparison.OrdinalIgnoreCase)));
            if (fresh != null)
                result.AddRange(fresh);
            return result;
        }
    }
}
