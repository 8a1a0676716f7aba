namespace Lorlato.App.Views;

public partial class NetworkWorkspaceScreen
{
}
