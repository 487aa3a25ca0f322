/*
 * An observable view model class that declares no members of its own.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Material.Icons;

namespace SellaTra.Presentation.ViewModels.Diagnosis;

public class LogicDataViewModel : ObservableObject { }
