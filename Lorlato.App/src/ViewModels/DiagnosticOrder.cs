/*
 * Orders diagnostics for display by severity rank, then file path ignoring case, then line,
 * returning a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels
{
    public static class DiagnosticOrder
    {
        /// <summary>
        /// Error ranks 0 through Hint 3; any other value gets 4, so unknown severities sort last.
        /// </summary>
        public static int Rank(DiagnosticSeverity severity)
        {
            return severity switch
            {
                DiagnosticSeverity.Error => 0,
                DiagnosticSeverity.Warning => 1,
                DiagnosticSeverity.Information => 2,
                DiagnosticSeverity.Hint => 3,
                _ => 4,
            };
        }

        public static IReadOnlyList<LspDiagnostic> Sort(IEnumerable<LspDiagnostic> problems)
        {
            // Null input yields an empty list instead of throwing.
            if (problems == null)
                return Array.Empty<LspDiagnostic>();

            return problems
                .OrderBy(p => Rank(p.Severity))
                .ThenBy(p => p.FilePath, StringComparer.OrdinalIgnoreCase)
                .ThenBy(p => p.Line)
                .ToList();
        }
    }
}
