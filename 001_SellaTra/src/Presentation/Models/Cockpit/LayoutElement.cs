/*
 * Declares the string-serialized element and layout kinds and the common Id and Type shape of
 * layout elements.
 */
using System;
using SellaTra.Presentation.ViewModels;

namespace SellaTra.Presentation.Models.Cockpit;

[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
public enum ElementType
{
    Layout,
    Control
}

/// <summary>
/// An interface cannot be deserialized by System.Text.Json on its own, so every ILayoutElement is
/// read and written through LayoutElementJsonConverter.
/// </summary>
[System.Text.Json.Serialization.JsonConverter(typeof(LayoutElementJsonConverter))]
public interface ILayoutElement
{
    string Id { get; set; }
    ElementType Type { get; set; }
}

[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
public enum LayoutType
{
    Vertical,
    Horizontal,
    Grid
}
