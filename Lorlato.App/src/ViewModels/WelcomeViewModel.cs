using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;

namespace Lorlato.App.ViewModels
{
    /// <summary>
    /// ViewModel for the Welcome page shown when no workspace is open.
    /// Handles opening a folder and recent workspaces.
    /// </summary>
    public partial class WelcomeViewModel : ViewModelBase
    {
        private readonly IWorkspaceService _workspaceService;

        /// <summary>
        /// Raised when the user requests to open a workspace folder.
        /// </summary>
        public event Action<string>? OpenWorkspaceRequested;

        [ObservableProperty]
        private ObservableCollection<Workspace> _recentWorkspaces = [];

        [ObservableProperty]
        private Workspace? _selectedWorkspace;

        public WelcomeViewModel(IWorkspaceService workspaceService)
        {
            _workspaceService = workspaceService;
            LoadRecentWorkspaces();
        }

        /// <summary>
        /// async void: the constructor cannot await this, so the list fills after construction, and
        /// an exception from the service is not returned to any caller.
        /// </summary>
        public async void LoadRecentWorkspaces()
        {
            var recent = await _workspaceService.GetRecentWorkspacesAsync();
            // Clearing before refilling keeps repeated loads from duplicating entries.
            RecentWorkspaces.Clear();
            foreach (var ws in recent)
            {
                RecentWorkspaces.Add(ws);
            }
        }

        [RelayCommand]
        public void OpenFolder(string? folderPath)
        {
            // Null, empty or whitespace-only paths are ignored, so subscribers never receive them.
            if (string.IsNullOrWhiteSpace(folderPath)) return;
            OpenWorkspaceRequested?.Invoke(folderPath);
        }

        [RelayCommand]
        public void SelectRecentWorkspace(Workspace? workspace)
        {
            if (workspace is null) return;
            // Only the root path is passed on, so both commands raise the same event with a
            // string.
            OpenWorkspaceRequested?.Invoke(workspace.RootPath);
        }

    }
}
