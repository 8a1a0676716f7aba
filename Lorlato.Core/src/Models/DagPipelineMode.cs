/*
 * Pipeline modes chosen when planning agent tasks, plus a Custom mode.
 */
namespace Lorlato.Core.Models;

public enum DagPipelineMode
{
    FullAutonomous,
    StandardEngineering,
    FastPatch,
    SecurityAndCompliance,
    DocumentationAndTests,
    Debugger,
    Custom
}
