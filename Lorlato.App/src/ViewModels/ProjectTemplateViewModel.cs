/*
 * Choosing a language refills Platforms and selects the first one, which refills Kinds and selects
 * the first kind, which in turn refreshes FilesToWrite from the resolved template.
 * SelectedTemplate is worked out again on every read from the three selections, and the
 * NotifyPropertyChangedFor attributes make bindings on SummaryText and HasSelection follow it.
 * CheckTarget and Create each build a plan from the template, the files already under
 * TargetDirectory and ProjectName. Only Create writes to disk, and only when the plan can apply;
 * it then raises ProjectCreated with the directory.
 */
using System.Collections.ObjectModel;
using Lorlato.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Lorlato.App.ViewModels;

// <summary>
// Drives the Create dialog — pick a language, a platform and a kind, name the
// project, and lay down a working skeleton in an empty directory.
// </summary>
public partial class ProjectTemplateViewModel : ObservableObject
{
    [ObservableProperty]
    private ObservableCollection<string> _languages = new();

    /// <summary>
    /// Platforms and Kinds are cleared and filled in place, and the change handlers also raise
    /// PropertyChanged for them by name.
    /// </summary>
    public ObservableCollection<string> Platforms { get; private set; } = new();
    public ObservableCollection<string> Kinds { get; private set; } = new();
    public ObservableCollection<string> FilesToWrite { get; } = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Platforms))]
    [NotifyPropertyChangedFor(nameof(Kinds))]
    [NotifyPropertyChangedFor(nameof(SelectedTemplate))]
    [NotifyPropertyChangedFor(nameof(SummaryText))]
    [NotifyPropertyChangedFor(nameof(HasSelection))]
    private string? _selectedLanguage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Kinds))]
    [NotifyPropertyChangedFor(nameof(SelectedTemplate))]
    [NotifyPropertyChangedFor(nameof(SummaryText))]
    [NotifyPropertyChangedFor(nameof(HasSelection))]
    private string? _selectedPlatform;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedTemplate))]
    [NotifyPropertyChangedFor(nameof(SummaryText))]
    [NotifyPropertyChangedFor(nameof(HasSelection))]
    private string? _selectedKind;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SummaryText))]
    private string _projectName = string.Empty;

    [ObservableProperty]
    private string _statusText = string.Empty;

    public ProjectTemplateViewModel(string targetDirectory)
    {
        TargetDirectory = targetDirectory;
        // Trailing separators are trimmed first, because Path.GetFileName on "C:\Work\Demo\"
        // returns an empty string, while on "C:\Work\Demo" it returns "Demo". Assigning the field
        // directly skips the generated setter and its notification.
        _projectName = Path.GetFileName(targetDirectory.TrimEnd('\\', '/'));

        Languages = new ObservableCollection<string>(ProjectTemplateCatalog.Languages());
        // This setter starts the whole cascade. If the catalog has no languages, the value stays
        // null, no change handler runs and every list stays empty.
        SelectedLanguage = Languages.FirstOrDefault();
    }

    public string TargetDirectory { get; }

    // <summary>The template the current selection resolves to, if there is one.</summary>
    public ProjectTemplate? SelectedTemplate
    {
        get
        {
            // Returns null whenever any one of the three choices is missing. Otherwise the catalog
            // lookup decides, and its result is itself nullable.
            if (SelectedLanguage is null || SelectedPlatform is null || SelectedKind is null)
            {
                return null;
            }

            return ProjectTemplateCatalog.Find(SelectedLanguage, SelectedPlatform, SelectedKind);
        }
    }

    public bool HasSelection => SelectedTemplate is not null;

    public string SummaryText
    {
        get
        {
            var template = SelectedTemplate;
            if (template is null)
            {
                return "Choose a language, a platform and a kind.";
            }

            var summary = $"{template.DisplayName} → {TargetDirectory}";
            // The prerequisite and the no-Run note are each added as a separate paragraph after
            // the first line.
            if (!string.IsNullOrWhiteSpace(template.Prerequisite))
            {
                summary += $"\n\nBefore you build: {template.Prerequisite}";
            }
            if (template.HasNoRunTarget)
            {
                summary += "\n\nThere is no Run for this template — it produces "
                         + "something that cannot execute on this computer.";
            }
            return summary;
        }
    }

    // <summary>
    // Raised once every file is on disk, carrying the directory so the window can
    // expand it in the tree.
    // </summary>
    public event Action<string>? ProjectCreated;

    partial void OnSelectedLanguageChanged(string? value)
    {
        Platforms.Clear();
        foreach (var platform in ProjectTemplateCatalog.PlatformsFor(value ?? string.Empty))
        {
            Platforms.Add(platform);
        }

        // Cleared first: a new language whose first platform has the same name would otherwise
        // raise no change, and the kinds and file list would stay those of the old language.
        SelectedPlatform = null;
        SelectedPlatform = Platforms.FirstOrDefault();
        // Raised by hand because the collection instance itself never changes.
        OnPropertyChanged(nameof(Platforms));
    }

    partial void OnSelectedPlatformChanged(string? value)
    {
        Kinds.Clear();
        // With no language or no platform, Kinds stays empty and SelectedKind becomes null.
        if (SelectedLanguage is not null && value is not null)
        {
            // A kind is listed when a template of the language names this platform; platform names
            // are compared ignoring case.
            foreach (var kind in ProjectTemplateCatalog.ForLanguage(SelectedLanguage)
                .Where(t => t.Platforms.Contains(value, StringComparer.OrdinalIgnoreCase))
                .Select(t => t.Kind))
            {
                Kinds.Add(kind);
            }
        }

        SelectedKind = Kinds.FirstOrDefault();
        OnPropertyChanged(nameof(Kinds));
        // Called explicitly because SelectedKind may keep the same name under a new platform. In
        // that case OnSelectedKindChanged does not run, yet the template may differ.
        RefreshFiles();
    }

    partial void OnSelectedKindChanged(string? value) => RefreshFiles();

    private void RefreshFiles()
    {
        FilesToWrite.Clear();

        var template = SelectedTemplate;
        if (template is null)
        {
            return;
        }

        // An ordinal sort keeps the listing order independent of how the template's dictionary
        // enumerates its keys.
        foreach (var path in template.Files.Keys.OrderBy(f => f, StringComparer.Ordinal))
        {
            FilesToWrite.Add(path);
        }
    }

    [RelayCommand]
    public void CheckTarget()
    {
        var template = SelectedTemplate;
        if (template is null)
        {
            StatusText = "Choose a template first.";
            return;
        }

        // Only reports the outcome; nothing is written.
        var plan = ProjectScaffolder.BuildPlan(
            template, ListExistingFiles(), ProjectName);

        StatusText = plan.CanApply
            ? $"{plan.ToCreate.Count} file(s) will be created."
            : plan.RefusalReason;
    }

    [RelayCommand]
    public void Create()
    {
        var template = SelectedTemplate;
        if (template is null)
        {
            StatusText = "Choose a template first.";
            return;
        }

        // Any exception from planning or writing ends up in StatusText, and ProjectCreated is then
        // not raised.
        try
        {
            var plan = ProjectScaffolder.BuildPlan(
                template, ListExistingFiles(), ProjectName);

            if (!plan.CanApply)
            {
                StatusText = plan.RefusalReason;
                return;
            }

            var written = ProjectScaffolder.Apply(plan, TargetDirectory);
            StatusText = $"Created {written.Count} file(s).";
            ProjectCreated?.Invoke(TargetDirectory);
        }
        catch (Exception ex)
        {
            StatusText = $"Could not create the project: {ex.Message}";
        }
    }

    private List<string> ListExistingFiles()
    {
        // A directory that does not exist yet counts as having no existing files.
        if (!Directory.Exists(TargetDirectory))
        {
            return new List<string>();
        }

        try
        {
            // Searches recursively and makes each path relative to the target, so
            // "C:\Work\Demo\src\main.c" becomes "src\main.c".
            return Directory
                .EnumerateFiles(TargetDirectory, "*", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(TargetDirectory, f))
                .ToList();
        }
        catch
        {
            // Any enumeration failure is treated the same as an empty directory.
            return new List<string>();
        }
    }
}
