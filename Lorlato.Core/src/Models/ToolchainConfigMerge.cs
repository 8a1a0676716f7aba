/*
 * Combines toolchain config layers into a new ToolchainConfig, applying them in argument order so
 * a later layer's set values replace earlier ones. Dictionary sections merge per key. Within a
 * matching entry, each field comes from the later entry unless that field is null. An entry seen
 * for the first time is copied. Run and debug settings merge field by field on every layer, and
 * null layers are skipped.
 */
namespace Lorlato.Core.Models;

public static class ToolchainConfigMerge
{
    public static ToolchainConfig Merge(params ToolchainConfig?[] layers)
    {
        var result = new ToolchainConfig();
        foreach (var layer in layers)
        {
            if (layer is null)
            {
                continue;
            }

            // Version keeps the highest value seen, not the last one, so a later layer with a
            // lower version does not lower it.
            if (layer.Version > result.Version)
            {
                result.Version = layer.Version;
            }

            foreach (var (key, value) in layer.Toolchains)
            {
                // For example, user c {command gcc, arguments [-g]} and project c {arguments
                // [-O2]} give command gcc with arguments [-O2]. The first sighting is cloned, so
                // the result never holds a layer's own entry object.
                result.Toolchains[key] = result.Toolchains.TryGetValue(key, out var existing) ? MergeTool(existing, value) : Clone(value);
            }

            foreach (var (key, value) in layer.Lsp)
            {
                result.Lsp[key] = result.Lsp.TryGetValue(key, out var existing) ? MergeTool(existing, value) : Clone(value);
            }

            foreach (var (key, value) in layer.Assemblers)
            {
                result.Assemblers[key] = result.Assemblers.TryGetValue(key, out var existing) ? MergeAssembler(existing, value) : Clone(value);
            }

            // result.Run starts from a fresh config's defaults, and each layer is merged over what
            // has built up so far.
            result.Run = MergeRun(result.Run, layer.Run);
            result.Debug = MergeDebug(result.Debug, layer.Debug);
        }

        return result;
    }

    /// <summary>
    /// Every field but Disabled falls back to the earlier entry when the later one is null.
    /// Disabled is always taken from the later entry.
    /// </summary>
    public static ToolOverride MergeTool(ToolOverride earlier, ToolOverride later) => new()
    {
        Command = later.Command ?? earlier.Command,
        Arguments = later.Arguments ?? earlier.Arguments,
        Extensions = later.Extensions ?? earlier.Extensions,
        Language = later.Language ?? earlier.Language,
        InstallHint = later.InstallHint ?? earlier.InstallHint,
        Environment = later.Environment ?? earlier.Environment,
        Disabled = later.Disabled,
    };

    private static AssemblerSettings MergeAssembler(AssemblerSettings earlier, AssemblerSettings later) => new()
    {
        Syntax = later.Syntax ?? earlier.Syntax,
        Format = later.Format ?? earlier.Format,
        Flags = later.Flags ?? earlier.Flags,
    };

    /// <summary>
    /// Each field is replaced whole: a later Args replaces the earlier Args rather than adding to
    /// it.
    /// </summary>
    private static RunSettings MergeRun(RunSettings earlier, RunSettings later) => new()
    {
        Program = later.Program ?? earlier.Program,
        Args = later.Args ?? earlier.Args,
        Cwd = later.Cwd ?? earlier.Cwd,
        Env = later.Env ?? earlier.Env,
        Stdin = later.Stdin ?? earlier.Stdin,
    };

    /// <summary>
    /// An empty Configurations collection in the later layer keeps the earlier one, so
    /// configurations cannot be cleared by a later layer.
    /// </summary>
    private static DebugSettings MergeDebug(DebugSettings earlier, DebugSettings later) => new()
    {
        Configurations = later.Configurations.Count > 0 ? later.Configurations : earlier.Configurations,
        Default = later.Default ?? earlier.Default,
    };

    private static ToolOverride Clone(ToolOverride source) => new()
    {
        Command = source.Command,
        Arguments = source.Arguments,
        Extensions = source.Extensions,
        Language = source.Language,
        InstallHint = source.InstallHint,
        Environment = source.Environment,
        Disabled = source.Disabled,
    };

    private static AssemblerSettings Clone(AssemblerSettings source) => new()
    {
        Syntax = source.Syntax,
        Format = source.Format,
        Flags = source.Flags,
    };
}
