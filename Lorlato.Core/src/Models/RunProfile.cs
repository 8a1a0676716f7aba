/*
 * Picks the program to launch after a build and wraps it with its arguments and working directory.
 * Detect gives null for a null build profile, for a non-runnable project, or for a profile whose
 * name starts with "AVR". Otherwise it removes blank entries from the candidate outputs and asks
 * FindProgram for a match. FindProgram tries each stem from ExpectedStems in turn, then falls back
 * to the only runnable output. The result always uses the project root as working directory and
 * copies the build profile's caveat.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lorlato.Core.Models
{
    public sealed class RunProfile
    {
        public string Program { get; init; } = string.Empty;
        public List<string> Arguments { get; init; } = new();
        public string WorkingDirectory { get; init; } = string.Empty;
        public bool UsesProjectRootAsWorkingDirectory { get; init; }
        /// <summary>
        /// No initializer, so this stays null unless set; Detect copies it from the build profile.
        /// </summary>
        public string Caveat { get; init; }

        /// <summary>
        /// For display only: arguments are joined with single spaces and no quoting, so Program
        /// "a.exe" with ["-v", "x"] shows as "a.exe -v x".
        /// </summary>
        public string DisplayCommand => Arguments.Count == 0 ? Program : $"{Program} {string.Join(' ', Arguments)}";
    }

    public static class RunProfileDetector
    {
        public static RunProfile Detect(BuildProfile buildProfile, string projectRoot,
            IEnumerable<string> candidateOutputs, IEnumerable<string> arguments = null, bool isNonRunnableProject = false)
        {
            if (buildProfile == null) return null;
            if (isNonRunnableProject) return null;
            if (buildProfile.Name.StartsWith("AVR", System.StringComparison.OrdinalIgnoreCase))
                return null;

            // A null sequence becomes empty, and blank entries are removed so they cannot match a
            // stem or count toward the single-runnable fallback.
            System.Collections.Generic.List<string> outputs = (candidateOutputs ?? Enumerable.Empty<string>())
                .Where(o => !string.IsNullOrWhiteSpace(o))
                .ToList();

            System.Collections.Generic.List<string> runArgs = (arguments ?? Enumerable.Empty<string>()).ToList();
            string program = FindProgram(buildProfile, outputs);
            // Null here means no stem matched and there was not exactly one runnable output.
            if (program == null) return null;

            return new RunProfile
            {
                Program = program,
                Arguments = runArgs,
                WorkingDirectory = projectRoot,
                UsesProjectRootAsWorkingDirectory = true,
                Caveat = buildProfile.Caveat
            };
        }

        private static string FindProgram(BuildProfile profile, System.Collections.Generic.List<string> outputs)
        {
            // Stem order sets priority: the "-o" name beats "main", then "app", then "program".
            // Within one stem, the earliest matching output in the list wins.
            foreach (string stem in ExpectedStems(profile).ToList())
            {
                string match = outputs.FirstOrDefault(o => MatchesStem(o, stem) && IsRunnableExtension(o));
                if (match != null) return match;
            }

            // Fallback only when the choice is unambiguous: on non-Windows, ["bin/tool",
            // "bin/tool.pdb"] gives "bin/tool", because an empty extension counts as runnable and
            // .pdb does not. Zero or several runnable outputs give null.
            var runnable = outputs.Where(IsRunnableExtension).ToList();
            return runnable.Count == 1 ? runnable[0] : null;
        }

        private static System.Collections.Generic.IEnumerable<string> ExpectedStems(BuildProfile profile)
        {
            // Assembly profiles yield only the "-o" stem, so without "-o" they depend entirely on
            // the single-runnable fallback.
            if (profile.Name.StartsWith("Assembly", System.StringComparison.OrdinalIgnoreCase))
            {
                string explicitOutput = ArgumentAfter(profile.Arguments, "-o");
                if (explicitOutput != null) yield return System.IO.Path.GetFileNameWithoutExtension(explicitOutput);
                yield break;
            }

            string output = ArgumentAfter(profile.Arguments, "-o");
            if (output != null) yield return System.IO.Path.GetFileNameWithoutExtension(output);
            yield return "main";
            yield return "app";
            yield return "program";
        }

        /// <summary>
        /// Takes the first exact, case-sensitive token equal to the flag. A flag in last position
        /// with no following value gives null, and a joined form such as "-ofoo" is not recognised.
        /// </summary>
        private static string ArgumentAfter(System.Collections.Generic.List<string> arguments, string flag)
        {
            int idx = arguments.IndexOf(flag);
            return idx >= 0 && idx + 1 < arguments.Count ? arguments[idx + 1] : null;
        }

        /// <summary>
        /// The stem test ignores case, so "out/Main.EXE" matches "main". Only the last extension is
        /// dropped, so "app.tar.gz" compares as "app.tar".
        /// </summary>
        private static bool MatchesStem(string path, string stem) =>
            string.Equals(System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileName(path)), stem,
                System.StringComparison.OrdinalIgnoreCase);

        private static bool IsRunnableExtension(string path)
        {
            string ext = System.IO.Path.GetExtension(path);
            // On Windows only .exe, .cmd and .bat count. Elsewhere, any extension outside the
            // exclusion list counts, including none. That list comparison is case-sensitive.
            if (System.OperatingSystem.IsWindows())
                return string.Equals(ext, ".exe", System.StringComparison.OrdinalIgnoreCase)
                    || string.Equals(ext, ".cmd", System.StringComparison.OrdinalIgnoreCase)
                    || string.Equals(ext, ".bat", System.StringComparison.OrdinalIgnoreCase);

            return ext is not (".dll" or ".pdb" or ".obj" or ".lib" or ".o" or ".a" or ".so" or ".dylib");
        }
    }
}
