using System;

namespace Lorlato.Core.Models
{
    /// <summary>
    /// Tiny, UI-toolkit-free helper that keeps the model-selector code from scattering the same
    /// local/accelerator checks (and the " · RX 9060 XT" token) across several call sites.
    /// </summary>
    public static class LocalAccelerator
    {
        /// <summary>
        /// Empty for cloud. '· &lt;accelerator&gt;' for a local model that does not already name an accelerator.
        /// </summary>
        public static string SuffixFor(string provider, string model, string accelerator = "RX 9060 XT")
        {
            if (string.IsNullOrWhiteSpace(provider) && string.IsNullOrWhiteSpace(model))
            {
                return string.Empty;
            }

            if (!IsLocal(provider, model))
            {
                return string.Empty;
            }

            // A catalog entry can already brand itself (e.g. "Local GPU (qwen25-coder…)");
            // running the hardcoded accelerator name beside it would be redundant.
            if (NamesAccelerator(provider) || NamesAccelerator(model))
            {
                return string.Empty;
            }

            return " · " + accelerator;
        }

        /// <summary>True when either the provider or the model id carries a local/on-device marker.</summary>
        public static bool IsLocal(string provider, string model)
            => ContainsLocalMarker(provider) || ContainsLocalMarker(model);

        public static bool ContainsLocalMarker(string value)
            => !string.IsNullOrWhiteSpace(value)
               && (value.Contains("local", StringComparison.OrdinalIgnoreCase)
                   || value.Contains("directml", StringComparison.OrdinalIgnoreCase)
                   || value.Contains("ollama", StringComparison.OrdinalIgnoreCase)
                   || value.Contains("lm studio", StringComparison.OrdinalIgnoreCase)
                   || value.Contains("on-device", StringComparison.OrdinalIgnoreCase));

        public static bool NamesAccelerator(string value)
            => !string.IsNullOrWhiteSpace(value)
               && (value.Contains("RX 9060", StringComparison.OrdinalIgnoreCase)
                   || value.Contains("Radeon", StringComparison.OrdinalIgnoreCase)
                   || value.Contains("GPU (", StringComparison.OrdinalIgnoreCase));
    }
}
