namespace Lorlato.Core.Models;

/// <summary>
/// A user-defined custom execution pipeline (a DAG of agent steps).
/// </summary>
public class CustomPipelineDefinition
{
    /// <summary>
    /// A new Guid in "N" format is 32 hex digits with no hyphens. Each new instance gets its own
    /// id, and a deserialized value replaces it.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "Custom Execution Pipeline";
    public string Description { get; set; } = "Custom autonomous multi-agent DAG workflow";
    public List<CustomPipelineNodeDefinition> Nodes { get; set; } = [];

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}

/// <summary>A single step in a custom pipeline, assigned to a specific sub-agent role.</summary>
public class CustomPipelineNodeDefinition
{
    public string NodeId { get; set; } = Guid.NewGuid().ToString("N");
    public string Title { get; set; } = "Step";
    public string RoleName { get; set; } = "Coder";
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// Holds NodeId values from the same pipeline. The type does not check that these ids exist or
    /// that the graph has no cycles.
    /// </summary>
    public List<string> DependsOnNodeIds { get; set; } = [];
}
