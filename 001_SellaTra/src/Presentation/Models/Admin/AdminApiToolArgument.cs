using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// One parameter of the selected admin API tool with the value typed for it.
/// </summary>
public partial class AdminApiToolArgument : ObservableObject
{
    [ObservableProperty]
    private string _value = string.Empty;

    public AdminApiToolArgument(string name) => Name = name;

    public string Name { get; }
}
