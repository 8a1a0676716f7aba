using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// The design canvas: selection, property edits (through IDesignTreeEditor, so each can be
/// undone), the colour palette, dropped widgets, the widget palette, the layers, the code
/// preview, and saving the design into its project.
/// </summary>
public partial class WorkspaceViewModel
{
    /// <summary>Every node selected on the canvas; SelectedDesignNode is the one the property panel shows.</summary>
    public ObservableCollection<DesignNode> SelectedDesignNodes { get; } = [];

    /// <summary>The palette opened from a colour row's swatch.</summary>
    public DesignPalettePanel DesignPalette { get; } = new();

    /// <summary>Shows one node alone as the selection.</summary>
    public void SelectDesignNode(DesignNode? node)
    {
        SelectedDesignNodes.Clear();
        if (node is not null)
        {
            SelectedDesignNodes.Add(node);
        }
        SelectedDesignNode = node;
        RebuildDesignPanels();
    }

    /// <summary>A Ctrl click: adds the node to the selection or takes it out.</summary>
    [RelayCommand]
    private void ToggleDesignNodeSelection(DesignNode? node)
    {
        if (node is null)
        {
            return;
        }
        if (!SelectedDesignNodes.Remove(node))
        {
            SelectedDesignNodes.Add(node);
        }
        SelectedDesignNode = SelectedDesignNodes.Contains(node) ? node : SelectedDesignNodes.LastOrDefault();
        RebuildDesignPanels();
    }

    /// <summary>A layer row clicked: its node becomes the selection.</summary>
    [RelayCommand]
    private void SelectDesignLayer(DesignLayerRow? row) => SelectDesignNode(row?.Node);

    /// <summary>A palette widget added with its "+": under the selected node when that takes children, else under the root.</summary>
    [RelayCommand]
    private void AddWidgetToDesign(WidgetDefinition? widget)
    {
        if (widget is not null)
        {
            HandleWidgetDrop(widget.Type, SelectedDesignNode);
        }
    }

    [RelayCommand]
    private void UndoDesignEdit() => OnDesignUndoneOrRedone(_designTreeEditor.Undo(CurrentDesign), "Undone");

    [RelayCommand]
    private void RedoDesignEdit() => OnDesignUndoneOrRedone(_designTreeEditor.Redo(CurrentDesign), "Redone");

    private void OnDesignUndoneOrRedone(bool changed, string status)
    {
        if (!changed)
        {
            return;
        }

        DesignStatusText = status;

        // An undone add takes its node out of the tree, and so out of the selection.
        var tree = CurrentDesign.Root.Flatten().ToList();
        SelectDesignGroup(SelectedDesignNodes.Where(tree.Contains).ToList());
        OnPropertyChanged(nameof(DesignWidgetCountText));
        RefreshDesignPreview();
    }

    /// <summary>The frameworks a design can target; each has its designer adapter.</summary>
    public IReadOnlyList<string> DesignFrameworks => DesignerAdapters.Frameworks;

    /// <summary>The designs saved in the open project.</summary>
    [ObservableProperty] public partial IReadOnlyList<ManifestDesignRef> SavedDesigns { get; set; } = [];

    /// <summary>Saves the design as designs/&lt;id&gt;/design.json in the project and records it as the active one.</summary>
    [RelayCommand]
    private async Task SaveDesignAsync()
    {
        if (Workspace is null)
        {
            return;
        }

        CurrentDesign.TargetFramework = DesignTargetFramework;
        var saved = _designLibrary.Save(Workspace.RootPath, CurrentDesign);
        var manifest = await _projectStore.LoadWorkspaceManifestAsync(Workspace.RootPath);
        manifest.OpenDesigns.RemoveAll(d => d.Id == saved.Id);
        manifest.OpenDesigns.Add(saved);
        manifest.ActiveDesignId = saved.Id;
        await _projectStore.SaveWorkspaceManifestAsync(Workspace.RootPath, manifest);
        SavedDesigns = _designLibrary.List(Workspace.RootPath);
        DesignStatusText = $"Saved {saved.Path}";
    }

    [RelayCommand]
    private void OpenDesign(ManifestDesignRef? reference)
    {
        if (Workspace is null || reference is null || _designLibrary.Load(Workspace.RootPath, reference.Id) is not { } design)
        {
            return;
        }

        ShowDesign(design, $"Opened {design.Name}");
    }

    private void ShowDesign(DesignDocument design, string status)
    {
        CurrentDesign = design;
        DesignTargetFramework = design.TargetFramework;
        SelectDesignNode(null);
        RefreshDesignPreview();
        DesignStatusText = status;
    }

    /// <summary>
    /// Reads the first selected file of the project tree into the Design view with the parser of its
    /// format (.axaml, .html, .jsx, or a Terminal.Gui .cs); markup that does not parse is reported there.
    /// </summary>
    [RelayCommand]
    private void OpenSelectedInDesignView()
    {
        if (ProjectSelection.FilesToOpen(SelectedProjectItems).FirstOrDefault() is not { } file) return;
        Func<string, DesignDocument>? parse = Path.GetExtension(file.FullPath).ToLowerInvariant() switch
        {
            ".axaml" => _xamlParser.Parse,
            ".html" => _htmlParser.Parse,
            ".jsx" => _reactParser.Parse,
            ".cs" => _terminalGuiParser.Parse,
            _ => null,
        };
        ActiveMainView = MainViewMode.Design;
        try
        {
            if (parse is null) throw new FormatException("no designer reads this kind of file.");
            ShowDesign(parse(File.ReadAllText(file.FullPath)), $"Opened {file.Name}");
        }
        catch (Exception ex) when (ex is System.Xml.XmlException or FormatException)
        {
            DesignStatusText = $"{file.Name} holds no design: {ex.Message}";
        }
    }

    /// <summary>
    /// Lists the project's designs and opens the one that was active, or an empty one; the widget packages installed
    /// on an earlier run, the folders of "widgets" beside "pkgs", are back in the palette.
    /// </summary>
    private async Task RestoreDesignAsync()
    {
        _widgetSdk.LoadFromFolder(Path.Combine(Path.GetDirectoryName(WidgetRegistryDirectory)!, "widgets"));
        SavedDesigns = _designLibrary.List(Workspace!.RootPath);
        var manifest = await _projectStore.LoadWorkspaceManifestAsync(Workspace.RootPath);
        ShowDesign(new DesignDocument(), string.Empty);
        OpenDesign(SavedDesigns.FirstOrDefault(d => d.Id == manifest.ActiveDesignId));
        RefreshWidgetPalette();
    }

    /// <summary>A marquee selection replaces the selection with the nodes inside it.</summary>
    public void SelectDesignGroup(IEnumerable<DesignNode> nodes)
    {
        SelectedDesignNodes.Clear();
        foreach (var node in nodes)
        {
            SelectedDesignNodes.Add(node);
        }
        SelectedDesignNode = SelectedDesignNodes.FirstOrDefault();
        RebuildDesignPanels();
    }

    /// <summary>Writes a property of the selected node as one undoable edit and redraws.</summary>
    public void ApplyDesignProperty(string key, string? value)
    {
        if (SelectedDesignNode is not { } node || string.IsNullOrEmpty(key))
        {
            return;
        }
        var validate = DesignerAdapters.For(DesignTargetFramework)?.PropertiesFor(node.Type)
            .FirstOrDefault(p => p.Key == key)?.Validate;
        if (validate?.Invoke(value ?? string.Empty) is { } problem)
        {
            DesignStatusText = problem;
            return;
        }
        if (node.GetProperty(key) == (value ?? string.Empty))
        {
            return;
        }
        _designTreeEditor.SetProperty(CurrentDesign, node, key, value);
        DesignStatusText = $"{node.Name}.{key} = {value}";
        OnDesignEditedOnCanvas(node);
    }

    /// <summary>Opens the palette seeded with the row's colour; later palette clicks go to that row.</summary>
    public void ShowPaletteFor(DesignPropertyRow row)
    {
        SelectedDesignColourRow = row;
        DesignPalette.Open(row.Value);
        OnPropertyChanged(nameof(DesignPalette));
    }

    /// <summary>The palette closes with the selection, so its chips never write to another node.</summary>
    partial void OnSelectedDesignNodeChanged(DesignNode? value) => SelectedDesignColourRow = null;

    /// <summary>Applies a palette chip's colour to the row's property.</summary>
    public void ApplyDesignPaletteColour(PaletteColour colour, DesignPropertyRow target)
    {
        target.Value = colour.Hex;
        ApplyDesignProperty(target.Key, colour.Hex);
    }

    /// <summary>Applies the palette's blend of the row's colour with the blend target.</summary>
    public void ApplyDesignBlend(DesignPropertyRow row)
    {
        DesignPalette.Refresh(row.Value);
        if (string.IsNullOrEmpty(DesignPalette.BlendResult))
        {
            return;
        }
        row.Value = DesignPalette.BlendResult;
        ApplyDesignProperty(row.Key, row.Value);
    }

    /// <summary>
    /// A widget dropped from the palette: created from the catalog and added under the node it
    /// landed on when that node takes children, else under the root.
    /// </summary>
    public void HandleWidgetDrop(string widgetType, DesignNode? targetNode)
    {
        if (_widgetCatalog.Find(widgetType) is null)
        {
            DesignStatusText = $"Unknown widget: {widgetType}";
            return;
        }
        var parent = targetNode is not null && _widgetCatalog.Find(targetNode.Type)?.CanContainChildren == true
            ? targetNode
            : CurrentDesign.Root;
        var node = _widgetCatalog.CreateNode(widgetType);
        _designTreeEditor.Add(CurrentDesign, parent, node);
        OnPropertyChanged(nameof(DesignWidgetCountText));
        SelectDesignNode(node);
        RefreshDesignPreview();
        DesignStatusText = $"Added {node.Name}";
    }

    /// <summary>The canvas moved, resized or otherwise changed a node: the panels and preview follow.</summary>
    public void OnDesignEditedOnCanvas(DesignNode node)
    {
        CurrentDesign.LastModifiedAt = DateTime.UtcNow;
        if (ReferenceEquals(node, SelectedDesignNode))
        {
            RebuildDesignPanels();
        }
        RefreshDesignPreview();
    }

    /// <summary>A drag on the canvas starts on a node that is not selected: it becomes the selection.</summary>
    public void OnCanvasDragBegan(DesignNode node)
    {
        if (!SelectedDesignNodes.Contains(node))
        {
            SelectDesignNode(node);
        }
    }

    /// <summary>Loads a widget package file, installs it into the widget catalog and refreshes the palette.</summary>
    public void LoadWidgetPackageFromFile(string path)
    {
        var package = _widgetSdk.LoadPackage(path);
        WidgetValidation = _widgetSdk.Install(package);
        if (WidgetValidation.IsValid)
        {
            WidgetPackages = new ObservableCollection<WidgetPackage>(_widgetSdk.Packages);
            RefreshWidgetPalette();
        }
        WidgetSdkStatusText = WidgetValidation.IsValid
            ? $"Installed {package.DisplayName}"
            : $"{package.DisplayName} was not installed: {string.Join("; ", WidgetValidation.Errors)}";
        SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [SDK] {WidgetSdkStatusText}\n";
    }

    /// <summary>The widget palette: the framework's toolbox (or the whole catalog) narrowed by WidgetSearchQuery.</summary>
    private void RefreshWidgetPalette()
    {
        var toolbox = DesignerAdapters.For(DesignTargetFramework)?.Toolbox is { Count: > 0 } own
            ? own.Concat(_widgetCatalog.All.Where(w => own.All(o => o.Type != w.Type) && _widgetSdk.Packages.Any(p => p.Type == w.Type)))
            : _widgetCatalog.All;
        var query = WidgetSearchQuery?.Trim() ?? string.Empty;
        var widgets = toolbox.Where(w => WorkspaceHelpers.MatchesSearch(query, w.DisplayName, w.Type, w.Category)).ToList();
        FilteredWidgets = new ObservableCollection<WidgetDefinition>(widgets);
        WidgetGroups = new ObservableCollection<WidgetCategoryGroup>(widgets
            .GroupBy(w => w.Category)
            .Select(g => new WidgetCategoryGroup { Category = g.Key, Widgets = g.ToList() }));
    }

    /// <summary>Renders the design as code of the target framework; frameworks without a renderer get the XAML form.</summary>
    private void RefreshDesignPreview()
    {
        var renderer = new[] { _xamlRenderer, _htmlRenderer, _reactRenderer, _terminalRenderer }
            .FirstOrDefault(r => r.Framework == DesignTargetFramework) ?? _xamlRenderer;
        DesignPreviewCode = renderer.Render(CurrentDesign);
    }

    /// <summary>The property rows of the selected node and the layer list, with the selection marked.</summary>
    private void RebuildDesignPanels()
    {
        var rows = new ObservableCollection<DesignPropertyRow>();
        if (SelectedDesignNode is { } node)
        {
            var descriptors = DesignerAdapters.For(DesignTargetFramework)?.PropertiesFor(node.Type) ?? [];
            foreach (var d in descriptors)
            {
                rows.Add(new DesignPropertyRow { Key = d.Key, Role = d.Label, IsColor = d.Kind == DesignPropertyKind.Color, Value = node.GetProperty(d.Key, d.DefaultValue ?? string.Empty) });
            }
            foreach (var (key, value) in node.Properties.Where(p => descriptors.All(d => d.Key != p.Key)))
            {
                rows.Add(new DesignPropertyRow { Key = key, Role = key, IsColor = PaletteGenerator.TryParse(value) is not null && value.StartsWith('#'), Value = value });
            }
        }
        DesignPropertyRows = rows;
        foreach (var n in CurrentDesign.Root.Flatten())
        {
            n.IsSelected = SelectedDesignNodes.Contains(n);
        }
        DesignLayers = new ObservableCollection<DesignLayerRow>(CurrentDesign.Root.Flatten().Select(n => new DesignLayerRow(
            n, Depth(CurrentDesign.Root, n), n.Name, n.Type, SelectedDesignNodes.Contains(n), _widgetCatalog.Find(n.Type)?.CanContainChildren ?? ReferenceEquals(n, CurrentDesign.Root))));
    }

    private static int Depth(DesignNode root, DesignNode target, int depth = 0)
    {
        if (ReferenceEquals(root, target))
        {
            return depth;
        }
        foreach (var child in root.Children)
        {
            if (Depth(child, target, depth + 1) is >= 0 and var found)
            {
                return found;
            }
        }
        return -1;
    }
}
