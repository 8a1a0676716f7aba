/*
 * Describes what to compact: a workspace root, chosen files, name patterns to skip and a token
 * target.
 */
namespace Lorlato.Core.Models;

public class CompactorInput
{
    public string WorkspaceRoot { get; set; } = string.Empty;
    public List<string> SelectedFilePaths { get; set; } = new();
    public List<string> ExcludePatterns { get; set; } = new() { "node_modules", "bin", "obj", ".git" };
    public int MaxTokenTarget { get; set; } = 32000;
}
