using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel : ViewModelBase
{
    partial void OnSelectedFallbackPresetChanged(FallbackProviderPreset? value)
    {
        // A preset picked with no tier selected changes nothing; it overwrites the tier's
        // provider, URL and model.
        if (value is not null && SelectedFallbackTier is not null)
        {
            SelectedFallbackTier.ProviderName = value.Name;
            SelectedFallbackTier.BaseUrl = value.BaseUrl;
            SelectedFallbackTier.Model = value.DefaultModel;
        }

        OnPropertyChanged(nameof(ProviderModels));
    }

#if WORKSPACE_VM_REPEATS // these three hooks repeat WorkspaceViewModel.ChangeHooks.cs, whose copies are built
    partial void OnMcpMarketSearchChanged(string value) => ApplyMcpMarketFilter();

    partial void OnModelPickerSearchChanged(string value) => RebuildFilteredModelPicker();

    /// <summary>
    /// Clears the previous workflow's flag before setting the new one, so at most one workflow
    /// shows as selected; a null on either side just skips that half.
    /// </summary>
    partial void OnSelectedWorkflowChanged(WorkflowDefinition? oldValue, WorkflowDefinition? newValue)
    {
        if (oldValue is not null)
            oldValue.IsSelected = false;
        if (newValue is not null)
            newValue.IsSelected = true;
    }
#endif
}
