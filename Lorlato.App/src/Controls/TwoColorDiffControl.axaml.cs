/*
 * Shows the UnifiedDiffChunk bound as its DataContext and lets the user accept, reject or copy it.
 * Accept and reject go through the WorkspaceViewModel when the window's DataContext is one.
 * Otherwise they only set the chunk's IsApplied and IsRejected flags. The matching event is raised
 * afterwards in both cases. Copy rebuilds unified-diff text from the chunk and puts it on the
 * clipboard.
 */
using System;
using System.Text;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Lorlato.Core.Models;
using Lorlato.App.ViewModels;

namespace Lorlato.App.Controls
{
    public partial class TwoColorDiffControl : UserControl
    {
        /// <summary>
        /// Raised only after the view model's apply has finished, or after the flags are set when
        /// there is no view model.
        /// </summary>
        public event Action<UnifiedDiffChunk>? DiffAccepted;
        public event Action<UnifiedDiffChunk>? DiffRejected;

        public TwoColorDiffControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If the DataContext is not a UnifiedDiffChunk, nothing changes and no event is raised.
        /// </summary>
        private async void OnAcceptClicked(object? sender, RoutedEventArgs e)
        {
            if (DataContext is UnifiedDiffChunk chunk)
            {
                var topLevel = TopLevel.GetTopLevel(this);
                if (topLevel?.DataContext is WorkspaceViewModel workspaceVm)
                {
                    await workspaceVm.ApplyDiffChunkAsync(chunk);
                }
                else
                {
                    // Without a workspace view model, setting both flags keeps accepted and
                    // rejected mutually exclusive.
                    chunk.IsApplied = true;
                    chunk.IsRejected = false;
                }
                DiffAccepted?.Invoke(chunk);
            }
        }

        private async void OnRejectClicked(object? sender, RoutedEventArgs e)
        {
            if (DataContext is UnifiedDiffChunk chunk)
            {
                var topLevel = TopLevel.GetTopLevel(this);
                if (topLevel?.DataContext is WorkspaceViewModel workspaceVm)
                {
                    await workspaceVm.RejectDiffChunkAsync(chunk);
                }
                else
                {
                    chunk.IsRejected = true;
                    chunk.IsApplied = false;
                }
                DiffRejected?.Invoke(chunk);
            }
        }

        private async void OnCopyClicked(object? sender, RoutedEventArgs e)
        {
            if (DataContext is UnifiedDiffChunk chunk)
            {
                var topLevel = TopLevel.GetTopLevel(this);
                // If the top level has no clipboard, the copy does nothing.
                if (topLevel?.Clipboard != null)
                {
                    var sb = new StringBuilder();
                    // Both the old-file and new-file header lines use the same target path.
                    sb.AppendLine($"--- {chunk.TargetFilePath}");
                    sb.AppendLine($"+++ {chunk.TargetFilePath}");
                    sb.AppendLine(chunk.Header);
                    foreach (var dl in chunk.Lines)
                    {
                        // Additions get '+', deletions get '-', and any other line type gets a
                        // space, so a deleted line "foo" becomes "-foo".
                        char prefix = dl.Type == DiffLineType.Addition ? '+' : dl.Type == DiffLineType.Deletion ? '-' : ' ';
                        sb.AppendLine($"{prefix}{dl.Content}");
                    }
                    await topLevel.Clipboard.SetTextAsync(sb.ToString());
                }
            }
        }
    }
}
