/*
 * Rescans the repository for action plans and action documents, restores the earlier selection or
 * picks a default, and loads the chosen document's text and parsed plan into the shared view
 * model. Only after that refresh is the plan verification window built over the same view model.
 * Any exception from the refresh or the window setup is shown in the Executions tab along with the
 * plan path.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Lorlato.Core.Models.Plans;
using Lorlato.Core.Models.Evidence;
using Lorlato.Core.Services.Plans;
using Lorlato.Core.Services.Execution;
using Lorlato.App.Services;
using Lorlato.App.ViewModels;
using Lorlato.Client.Models;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow
{
    private void OpenPlanVerificationButton_Click(object? sender, RoutedEventArgs e)
    {
        if (PlanVerificationView is not null)
        {
            return;
        }

        try
        {
            // Runs first so the new window starts from freshly scanned lists and the loaded
            // document.
            RefreshPlanActions();
            var window = new PlanVerificationView(ViewModel!);
            // Opens modal over the owner when one exists, otherwise as a free-standing window.
            if (Owner is Window owner)
            {
                window.ShowDialog(owner);
            }
            else
            {
                window.Show();
            }
        }
        catch (Exception exception)
        {
            ViewModel!.SelectedBottomTab = "Executions";
            ViewModel.ExecutionResult =
                "Plan verification failed.\n\n" +
                $"Plan path: {ViewModel.SelectedActionPlanPath}\n\n" +
                $"{exception.Message}";
        }
    }

    private void RefreshPlanActions()
    {
        // Held before both lists are cleared, so the earlier choice can be matched by DisplayLabel
        // in the rebuilt lists.
        var selectedFile = ViewModel!.SelectedActionPlanFile;

        ViewModel.ActionPlanFiles.Clear();
        foreach (var file in ActionPlanImportService.FindActionPlanFiles(ViewModel.RepositoryPath))
        {
            ViewModel.ActionPlanFiles.Add(file);
        }
        ViewModel.ActionDocumentFiles.Clear();
        foreach (var file in ActionPlanImportService.FindActionDocumentFiles(ViewModel.RepositoryPath))
        {
            ViewModel.ActionDocumentFiles.Add(file);
        }

        foreach (var file in ViewModel.ActionPlanFiles)
        {
            // && binds tighter than ||, so with no earlier choice every Import-lane plan is
            // marked; otherwise only plans whose label equals the earlier one are marked.
            file.IsSelected =
                selectedFile is null &&
                file.Lane == ActionPlanLaneKind.Import ||
                selectedFile?.DisplayLabel == file.DisplayLabel;
        }
        foreach (var file in ViewModel.ActionDocumentFiles)
        {
            // With no earlier choice, marks Governance-lane documents whose path contains
            // ACTIONS_AND_RISKS, ignoring case; otherwise it matches the label.
            file.IsSelected =
                selectedFile is null &&
                file.Lane == ActionPlanLaneKind.Governance &&
                file.ArtifactEntry?.FilePath?.Contains("ACTIONS_AND_RISKS", StringComparison.OrdinalIgnoreCase) == true ||
                selectedFile?.DisplayLabel == file.DisplayLabel;
        }

        // Only plan files are searched: the first marked one wins, then the first in the list,
        // then null if the list is empty.
        ViewModel.SelectedActionPlanFile =
            ViewModel.ActionPlanFiles.FirstOrDefault(file => file.IsSelected) ??
            ViewModel.ActionPlanFiles.FirstOrDefault();

        RefreshActionPlanDocument();
    }

    private void RefreshActionPlanDocument()
    {
        if (ViewModel!.SelectedActionPlanFile is null)
        {
            ViewModel.SelectedActionPlanPath = null;
            ViewModel.LoadActionContent("No action plan selected");
            return;
        }

        ViewModel.SelectedActionPlanPath = ViewModel.SelectedActionPlanFile.FullPath;
        if (!File.Exists(ViewModel.SelectedActionPlanPath))
        {
            ViewModel.LoadActionContent($"Action document not found: {ViewModel.SelectedActionPlanPath}");
            ViewModel.ActionActivityStatus = "Missing";
            return;
        }

        // The parser gets the raw text, while the display gets the text with authored paths
        // normalized against the document's folder; a null parse becomes an empty plan.
        var content = File.ReadAllText(ViewModel.SelectedActionPlanPath);
        var documentDirectory = Path.GetDirectoryName(ViewModel.SelectedActionPlanPath);
        var planBundle = ActionPlanParser.Parse(content) ?? new ActionPlan();
        ViewModel.LoadActionContent(
            new ActionDocumentService().NormalizeAuthoredPaths(content, documentDirectory).NormalizedMarkdown,
            planBundle);
    }

}
