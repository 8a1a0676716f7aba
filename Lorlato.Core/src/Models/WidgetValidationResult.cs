/*
 * Collects the error and warning messages from validating a widget package and turns them into a
 * summary line and a matching colour. Any error makes the result invalid. Warnings affect the text
 * and colour only when there are no errors.
 */
using System.Collections.Generic;

namespace Lorlato.Core.Models
{
    public class WidgetValidationResult
    {
        public List<string> Errors
        {
            get; set;
        } = new List<string>();

        public List<string> Warnings
        {
            get; set;
        } = new List<string>();

        public bool IsValid
        {
            get { return Errors.Count == 0; }
        }

        /// <summary>
        /// For example, 2 errors give "2 problems found." whatever the warnings. No errors and 1
        /// warning give "Valid, with 1 warning.", and empty lists give "Valid widget package.".
        /// </summary>
        public string Summary
        {
            get
            {
                if (!IsValid)
                {
                    int count = Errors.Count;
                    string noun = count == 1 ? "problem" : "problems";
                    return $"{count} {noun} found.";
                }

                if (Warnings.Count > 0)
                {
                    int count = Warnings.Count;
                    string noun = count == 1 ? "warning" : "warnings";
                    return $"Valid, with {count} {noun}.";
                }

                return "Valid widget package.";
            }
        }

        public string SummaryColor
        {
            get
            {
                if (!IsValid)
                    return "#F85149";

                if (Warnings.Count > 0)
                    return "#F5A524";

                return "#23D18B";
            }
        }
    }
}
