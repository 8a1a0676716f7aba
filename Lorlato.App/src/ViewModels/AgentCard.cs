using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// View-model for the "Agents info and download" catalogue — a thin, observable wrapper around a
/// <see cref="ExternalAgentDefinition"/> that also carries whether the agent is currently installed
/// on this machine and whether it's the active agent.
/// </summary>
public partial class AgentCard : ObservableObject
{
    public ExternalAgentDefinition Definition { get; }

    public AgentCard(ExternalAgentDefinition definition)
    {
        Definition = definition;
    }

    public string Id => Definition.Id;
    public string Name => Definition.Name;
    public string Author => Definition.Author;
    public string Description => Definition.Description;
    public string License => Definition.License;
    public string LicenseBadge => Definition.LicenseBadge;
    public bool IsOpenSource => Definition.IsOpenSource;
    public string Homepage => Definition.Homepage;
    public string SetupNote => Definition.SetupNote;
    public string RecommendedModel => Definition.RecommendedModel;
    public bool HasIdeAccess => Definition.HasIdeAccess;
    public AgentKind Kind => Definition.Kind;
    public List<string> Tags => Definition.Tags;

    /// <summary>Display avatar initial.</summary>
    public string Monogram => !string.IsNullOrWhiteSpace(Name) ? Name.Trim()[0].ToString().ToUpperInvariant() : "?";

    /// <summary>Human label for the <see cref="Kind"/> badge on the card.</summary>
    public string KindLabel => Kind switch
    {
        AgentKind.Native => "Bundled in the IDE",
        AgentKind.Subprocess => "Local CLI agent",
        AgentKind.Api => "Hosted API agent",
        AgentKind.Remote => "Remote / MCP agent",
        _ => "Agent"
    };

    /// <summary>True when the agent is currently available to use (installed if it needs an install).</summary>
    public bool IsUsable => AgentSelectionPolicy.IsUsable(Definition, IsInstalled);

    /// <summary>
    /// The "Available" label covers both cases: not installed yet, and not usable for any other
    /// reason AgentSelectionPolicy applies.
    /// </summary>
    public string StatusText => !IsUsable
        ? "Available"
        : (Definition.NeedsInstall ? "Installed" : "Ready");

    /// <summary>What the card's action button says (depends on <see cref="IsPrimary"/>/<see cref="IsInstalled"/>).</summary>
    public string ActionText
    {
        get
        {
            // Agents with no install step go straight to the use/in-use choice. Installed agents
            // get the same labels on the next line, even if IsUsable is false.
            if (IsUsable && !Definition.NeedsInstall) return IsPrimary ? "In use" : "Use this agent";
            if (IsInstalled) return IsPrimary ? "In use" : "Use this agent";
            // The fallback label names the toolchain the install method needs, so the button says
            // what will be run.
            return $"Install ({AgentSelectionPolicy.RequiredToolchain(Definition.InstallMethod)})";
        }
    }

    /// <summary>
    /// Changing IsInstalled raises change notifications for IsUsable, StatusText and ActionText, so
    /// bindings refresh. Any new property derived from it has to be added to this list.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsUsable), nameof(StatusText), nameof(ActionText))]
    private bool _isInstalled;

    /// <summary>
    /// Changing IsPrimary raises a change notification for ActionText too, so the button's label follows it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ActionText))]
    private bool _isPrimary;
}
