/*
 * Holds the enumerations shared across the core models, covering navigation sections and server
 * sub-tabs, reasoning settings, palette kinds, permission and test states, and a combinable set of
 * TCP flag bits.
 */
using System;

namespace Lorlato.Core.Models
{
    public enum NavSection
    {
        Create,
        Search,
        Context,
        Agents,
        Routing,
        Activity,
        Tools,
        Run,
        Containers,
        Server,
        Workflows,
        Terminal,
        Extensions,
        Git,
        Databases,
        Settings,
        Profile,
    }

    public enum ReasoningFamily
    {
        Unknown,
        OpenAi,
        Anthropic,
        Google,
        Local,
    }

    public enum ReasoningEffort
    {
        Minimal,
        Low,
        Medium,
        High,
        Ultra,
    }

    public enum ThinkingMode
    {
        Off,
        Auto,
        On,
    }

    public enum PaletteKind
    {
        Monochromatic,
        Analogous,
        Complementary,
        Triadic,
        Tints,
        Shades,
    }

    public enum ServerSubTab
    {
        Containers,
        Databases,
        Workflows,
        Terminal,
        Network,
    }

    /// <summary>
    /// With no explicit values the first member is zero, so a default PermissionMode is
    /// ManualApproval.
    /// </summary>
    public enum PermissionMode
    {
        ManualApproval,
        AutoApply,
    }

    public enum TestOutcome
    {
        NotRun,
        Running,
        Passed,
        Failed,
        Skipped,
    }

    /// <summary>
    /// Each member has its own bit, so values combine with bitwise OR; for example, Syn | Ack is 2
    /// + 16 = 18, which the Flags attribute makes ToString print as "Syn, Ack".
    /// </summary>
    [Flags]
    public enum TcpFlags : byte
    {
        None = 0,
        Fin = 1 << 0,
        Syn = 1 << 1,
        Rst = 1 << 2,
        Push = 1 << 3,
        Ack = 1 << 4,
    }
}
