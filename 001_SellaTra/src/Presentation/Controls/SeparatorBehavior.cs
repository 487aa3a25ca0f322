using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace SellaTra.Presentation.Controls;

/// <summary>
/// Attached behaviour for an ItemsControl: draws a separator line under every n-th item (n =
/// SeparatorInterval), except under the last one. With 9 items and interval 3 the lines fall
/// under items 3 and 6. An interval of 0 or less draws none.
/// </summary>
public static class SeparatorBehavior
{
    private static readonly IBrush SeparatorBrush = new ImmutableSolidColorBrush(0xFF777777);

    public static readonly AttachedProperty<int> SeparatorIntervalProperty =
        AvaloniaProperty.RegisterAttached<ItemsControl, int>("SeparatorInterval", typeof(SeparatorBehavior));

    static SeparatorBehavior()
    {
        SeparatorIntervalProperty.Changed.AddClassHandler<ItemsControl>(OnSeparatorIntervalChanged);
    }

    public static int GetSeparatorInterval(ItemsControl element) => element.GetValue(SeparatorIntervalProperty);

    public static void SetSeparatorInterval(ItemsControl element, int value) => element.SetValue(SeparatorIntervalProperty, value);

    private static void OnSeparatorIntervalChanged(ItemsControl itemsControl, AvaloniaPropertyChangedEventArgs e)
    {
        itemsControl.ContainerPrepared -= OnContainerPrepared;
        itemsControl.ContainerIndexChanged -= OnContainerIndexChanged;
        itemsControl.ContainerPrepared += OnContainerPrepared;
        itemsControl.ContainerIndexChanged += OnContainerIndexChanged;
    }

    private static void OnContainerPrepared(object? sender, ContainerPreparedEventArgs e)
    {
        if (sender is ItemsControl itemsControl)
            ApplySeparator(itemsControl, e.Container, e.Index);
    }

    private static void OnContainerIndexChanged(object? sender, ContainerIndexChangedEventArgs e)
    {
        if (sender is ItemsControl itemsControl)
            ApplySeparator(itemsControl, e.Container, e.NewIndex);
    }

    private static void ApplySeparator(ItemsControl itemsControl, Control container, int index)
    {
        if (container is not ContentPresenter presenter) return;

        var interval = GetSeparatorInterval(itemsControl);
        var isLast = index >= itemsControl.ItemCount - 1;
        if (interval > 0 && (index + 1) % interval == 0 && !isLast)
        {
            presenter.BorderBrush = SeparatorBrush;
            presenter.BorderThickness = new Thickness(0, 0, 0, 1);
            presenter.Padding = new Thickness(0, 0, 0, 8);
            presenter.Margin = new Thickness(0, 0, 0, 8);
        }
        else
        {
            presenter.ClearValue(ContentPresenter.BorderBrushProperty);
            presenter.ClearValue(ContentPresenter.BorderThicknessProperty);
            presenter.ClearValue(ContentPresenter.PaddingProperty);
            presenter.ClearValue(Layoutable.MarginProperty);
        }
    }
}
