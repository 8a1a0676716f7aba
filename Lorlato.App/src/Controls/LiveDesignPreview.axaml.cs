/*
 * Displays a design tree as rendered widgets, replacing the preview on each Show call.
 */
using Avalonia.Controls;
using Lorlato.Core.Models;
namespace Lorlato.App.Controls;
public partial class LiveDesignPreview : UserControl
{
    public LiveDesignPreview()
    {
        InitializeComponent();
    }
    public void Show(DesignNode? root)
    {
        // A null root clears the preview.
        PreviewHost.Content = root == null ? null : DesignWidgetRenderer.Build(root);
    }
}
