/*
 * Pairs a table design with observable X and Y values. Name, Columns and ForeignKeys read straight
 * through to the design, so they raise no change notifications of their own.
 */
using Lorlato.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.App.ViewModels;

public partial class ErTableViewModel : ObservableObject
{
    [ObservableProperty]
    private double _x;

    [ObservableProperty]
    private double _y;

    public DatabaseTableDesign Design { get; }

    public ErTableViewModel(DatabaseTableDesign design)
    {
        Design = design;
    }

    public string Name => Design.Name;
    public IReadOnlyList<DatabaseColumnDesign> Columns => Design.Columns;
    public IReadOnlyList<DatabaseForeignKeyDesign> ForeignKeys => Design.ForeignKeys;
}
