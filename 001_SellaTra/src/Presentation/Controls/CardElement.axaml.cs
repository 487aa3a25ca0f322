/*
 * Shows one item row of a card as a grid whose columns depend on whether a percentage is shown,
 * and turns a tap into a details-popup request. Setting Data also makes it the DataContext and
 * rebuilds the MainGrid columns. A tap combines this row's name with the enclosing SubCard's data
 * and sends it to a view model found up the parent chain.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;
using System;
using SellaTra.Presentation.Models.Cards;
using SellaTra.Presentation.ViewModels.Dashboard;
using SellaTra.Application.Factories;
using SellaTra.Application.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace SellaTra.Presentation.Controls;

public partial class CardElement : UserControl
{
    public static readonly StyledProperty<CardElementModel?> DataProperty =
    AvaloniaProperty.Register<CardElement, CardElementModel?>(nameof(Data));

    public CardElementModel? Data
    {
        get => GetValue(DataProperty);
        set
        {
            SetValue(DataProperty, value);
            // Replaces the constructor's DataContext = this, so bindings resolve against the model
            // instead of the control.
            DataContext = value;
            UpdateColumnDefinitions();
        }
    }

    // Dynamically adjust Grid column definitions based on Data
    private void UpdateColumnDefinitions()
    {
        // With a percentage this gives seven columns, with 30-wide ones at indices 2, 4 and 6
        // between 5-wide gaps; otherwise five, with 30-wide ones at 2 and 4. A null Data takes the
        // shorter layout.
        var colString = Data?.ShowPercentage == true
              ? "*,5,30,5,30,5,30"
              : "*,5,30,5,30";

        var colDefs = new ColumnDefinitions();
        foreach (var col in colString.Split(','))
        {
            colDefs.Add(new ColumnDefinition { Width = GridLength.Parse(col) });
        }

        // If MainGrid is not found, the built columns are dropped.
        var grid = this.FindControl<Grid>("MainGrid");
        if (grid is not null)
            grid.ColumnDefinitions = colDefs;
    }



    public int HoursColumn => 2;
    /// <summary>
    /// Without a percentage this index lies past the five defined columns, and the started count
    /// moves to column 4.
    /// </summary>
    public int PercentageColumn => Data?.ShowPercentage == true ? 4 : 999999;
    public int NumberOfTimesStartedColumn => Data?.ShowPercentage == true ? 6 : 4;

    public CardElement()
    {
        InitializeComponent();
        DataContext = this;
        UpdateColumnDefinitions();
    }

    private void OnCardElementTapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        // Set before any check, so even an ignored tap does not bubble further.
        e.Handled = true;
        if (Data == null) return;
        // Get parent SubCard and its Data
        var parentSubCard = this.FindAncestorOfType<SubCard>()?.Data;
        if (parentSubCard == null) return;

        // Build request using parent's fields
        var request = new DetailsPopupRequest
        {
            Category = parentSubCard.CommandParameter ?? parentSubCard.Title,
            ItemName = Data.Name
        };

        // Find ProjectOverviewViewModel in DataContext tree
        var projectOverview = FindAncestorDataContext<ProjectOverviewViewModel>(this);
        // A project overview ancestor wins; once found, the downtime view model is never looked
        // up.
        if (projectOverview != null)
        {
            if (parentSubCard.CardType == CardType.Production)
                projectOverview.ShowProductionDetailsPopupCommand.Execute(request);
            else if ((parentSubCard.CommandParameter ?? parentSubCard.Title) == "GroupedTimes")
                projectOverview.ShowGroupedTimesDetailsPopupCommand.Execute(request);
            else
                projectOverview.ShowDowntimeDetailsPopupCommand.Execute(request);
            return;
        }

        // Downtime details
        var downtimeViewModel = FindAncestorDataContext<DowntimeViewModel>(this);
        // Outside a project overview, only downtime cards open a popup.
        if (downtimeViewModel != null && parentSubCard.CardType == CardType.Downtime)
            downtimeViewModel.ShowDowntimeDetailsPopupCommand.Execute(request);

      
    }
    /// <summary>
    /// Starts at the given visual itself and returns null once a parent is missing or not a Visual.
    /// </summary>
    private static T? FindAncestorDataContext<T>(Visual? visual) where T : class
    {
        while (visual != null)
        {
            if (visual.DataContext is T ctx)
                return ctx;
            visual = visual.Parent as Visual;
        }
        return null;
    }

}
