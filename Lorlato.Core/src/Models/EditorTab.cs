/*
 * Holds the state of one open editor tab: its identity, workspace and file, caret and scroll
 * position, text content, and dirty and selected flags. Fields marked ObservableProperty get
 * generated properties that raise change notifications for binding.
 */
using System;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Lorlato.Core.Models
{
    public partial class EditorTab : ObservableObject
    {
public string Id { get; set; } = Guid.NewGuid().ToString("N");

        public string WorkspaceId { get; set; } = string.Empty;
        public string FilePath { get; set; } = string.Empty;

        [ObservableProperty]
        private int _firstVisibleLine;
        public string Title => Path.GetFileName(FilePath);

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CursorPositionText))]
        private int _caretLine = 1;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CursorPositionText))]
        private int _caretColumn = 1;

        [ObservableProperty]
        private bool _isDirty;

        [ObservableProperty]
        private string _content;

        [ObservableProperty]
        private bool _isSelected;

        public string CursorPositionText => $"Ln {CaretLine}, Col {CaretColumn}";

        public int TabOrder { get; set; }
    }
}
