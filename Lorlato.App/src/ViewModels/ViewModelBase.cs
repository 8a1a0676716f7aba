/*
 * Common observable base for view models, adding nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.App.ViewModels;

public abstract class ViewModelBase : ObservableObject;
