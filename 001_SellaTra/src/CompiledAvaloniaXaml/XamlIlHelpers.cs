/*
 * Gives Avalonia compiled bindings IPropertyInfo objects for named properties on the dashboard
 * view models and their nested card and user-item models, using direct typed property access. Each
 * property has a getter, and usually a setter, that takes the target as object and casts it to the
 * concrete type. The getter then reads the property. The setter casts the incoming value to the
 * property's type and assigns it. A public factory method wraps these delegates, the property name
 * and the declared type in a ClrPropertyInfo, stores it in a static field on the first call and
 * returns that same instance on every later call. The command properties and SectionsChart2 get no
 * setter, so a binding can only read them. In nested paths such as CardsData.ProductionCard, the
 * outer accessor's result is the target the inner accessor expects.
 */
#nullable enable
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using System.Reflection.Emit;

using System.Reactive;

namespace CompiledAvaloniaXaml
{
    /// <summary>
    /// Property accessors used by the compiled bindings of the dashboard views.
    /// Each property info is created on first use and cached afterwards.
    /// </summary>
    internal partial class XamlIlHelpers
    {
        // Path: ProductionViewModel.ShowRingBuildingSegmentChart2.
        private static IPropertyInfo? productionViewModel_ShowRingBuildingSegmentChart2;
        /// <summary>
        /// Casts the target to ProductionViewModel and reads the flag, which comes back boxed: a
        /// true value is returned as an object wrapping true. A target of any other type throws
        /// InvalidCastException. A null target passes the cast but throws NullReferenceException
        /// when the property is read.
        /// </summary>
        private static object GetProductionViewModel_ShowRingBuildingSegmentChart2(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).ShowRingBuildingSegmentChart2;
        /// <summary>
        /// Unboxes the incoming value as bool before assigning it. A boxed bool works. A null value
        /// throws NullReferenceException, because a value type cannot be unboxed from null. A
        /// string such as "true" throws InvalidCastException, since nothing here parses or converts
        /// values.
        /// </summary>
        private static void SetProductionViewModel_ShowRingBuildingSegmentChart2(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).ShowRingBuildingSegmentChart2 = (bool)b;
        /// <summary>
        /// Returns the property info for ShowRingBuildingSegmentChart2 and builds it only when the
        /// cache field is still empty. After the first completed call, every call returns the same
        /// object, so results can be compared by reference.
        /// </summary>
        public static IPropertyInfo lsz()
        {
            // The static field is both the cache and the marker that the object has been built:
            // null means no call has finished building it yet. There is no lock, so two threads
            // making the first call together can each construct an instance, and the field keeps
            // whichever assignment runs last.
            if (productionViewModel_ShowRingBuildingSegmentChart2 is not null) return productionViewModel_ShowRingBuildingSegmentChart2;
            // The assignment expression is also the return value, so storing and returning happen
            // in one step. typeof(bool) matches the cast in the setter above; if the property's
            // type changes, this type argument and that cast must change together.
            return productionViewModel_ShowRingBuildingSegmentChart2 = new ClrPropertyInfo(
                "ShowRingBuildingSegmentChart2",
                GetProductionViewModel_ShowRingBuildingSegmentChart2,
                SetProductionViewModel_ShowRingBuildingSegmentChart2,
                typeof(bool));
        }

        // Path: ProductionViewModel.ShowMaintenanceSegmentChart2.
        private static IPropertyInfo? productionViewModel_ShowMaintenanceSegmentChart2;
        private static object GetProductionViewModel_ShowMaintenanceSegmentChart2(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).ShowMaintenanceSegmentChart2;
        /// <summary>
        /// Like the other flag setters, it accepts only a boxed bool and writes it straight to
        /// ShowMaintenanceSegmentChart2 on the cast view model, with no further check.
        /// </summary>
        private static void SetProductionViewModel_ShowMaintenanceSegmentChart2(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).ShowMaintenanceSegmentChart2 = (bool)b;
        /// <summary>
        /// ltc uses the same lazy pattern with its own cache field, so building or reusing this
        /// property info never affects any other accessor in the class.
        /// </summary>
        public static IPropertyInfo ltc()
        {
            // A non-null field returns at once, so the ClrPropertyInfo constructor runs only on a
            // call that finds the field empty.
            if (productionViewModel_ShowMaintenanceSegmentChart2 is not null) return productionViewModel_ShowMaintenanceSegmentChart2;
            return productionViewModel_ShowMaintenanceSegmentChart2 = new ClrPropertyInfo(
                "ShowMaintenanceSegmentChart2",
                GetProductionViewModel_ShowMaintenanceSegmentChart2,
                SetProductionViewModel_ShowMaintenanceSegmentChart2,
                typeof(bool));
        }

        // Path: ProductionViewModel.ShowNoDataAnalyzedSegmentChart2.
        private static IPropertyInfo? productionViewModel_ShowNoDataAnalyzedSegmentChart2;
        /// <summary>
        /// Reads ShowNoDataAnalyzedSegmentChart2. This path never unboxes, so it cannot fail
        /// because of the value, only because the target is null or not a ProductionViewModel.
        /// </summary>
        private static object GetProductionViewModel_ShowNoDataAnalyzedSegmentChart2(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).ShowNoDataAnalyzedSegmentChart2;
        private static void SetProductionViewModel_ShowNoDataAnalyzedSegmentChart2(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).ShowNoDataAnalyzedSegmentChart2 = (bool)b;
        /// <summary>
        /// ltf returns the cached info for ShowNoDataAnalyzedSegmentChart2 and creates it with the
        /// getter and setter pair just above on first use.
        /// </summary>
        public static IPropertyInfo ltf()
        {
            if (productionViewModel_ShowNoDataAnalyzedSegmentChart2 is not null) return productionViewModel_ShowNoDataAnalyzedSegmentChart2;
            return productionViewModel_ShowNoDataAnalyzedSegmentChart2 = new ClrPropertyInfo(
                "ShowNoDataAnalyzedSegmentChart2",
                GetProductionViewModel_ShowNoDataAnalyzedSegmentChart2,
                SetProductionViewModel_ShowNoDataAnalyzedSegmentChart2,
                typeof(bool));
        }

        // Path: ProductionViewModel.XAxis2DisplayMode.
        private static IPropertyInfo? productionViewModel_XAxis2DisplayMode;
        /// <summary>
        /// Reads the XAxisDisplayMode enum property. The result is boxed as that enum type, so
        /// callers that unbox it must use XAxisDisplayMode as the target type.
        /// </summary>
        private static object GetProductionViewModel_XAxis2DisplayMode(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).XAxis2DisplayMode;
        /// <summary>
        /// Unboxes the value as XAxisDisplayMode before assigning it. A null value throws
        /// NullReferenceException, and a string naming an enum member throws InvalidCastException,
        /// because no parsing happens here.
        /// </summary>
        private static void SetProductionViewModel_XAxis2DisplayMode(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).XAxis2DisplayMode = (global::SellaTra.Presentation.Models.Dashboard.XAxisDisplayMode)b;
        public static IPropertyInfo lti()
        {
            if (productionViewModel_XAxis2DisplayMode is not null) return productionViewModel_XAxis2DisplayMode;
            // The declared type is the enum itself, not an integer type, which keeps it in step
            // with the unboxing cast in the setter.
            return productionViewModel_XAxis2DisplayMode = new ClrPropertyInfo(
                "XAxis2DisplayMode",
                GetProductionViewModel_XAxis2DisplayMode,
                SetProductionViewModel_XAxis2DisplayMode,
                typeof(global::SellaTra.Presentation.Models.Dashboard.XAxisDisplayMode));
        }

        // Path: ProductionViewModel.SelectedGraphAggregationModeChart2.
        private static IPropertyInfo? productionViewModel_SelectedGraphAggregationModeChart2;
        /// <summary>
        /// Reads SelectedGraphAggregationModeChart2 and boxes the GraphAggregationMode enum value
        /// it holds.
        /// </summary>
        private static object GetProductionViewModel_SelectedGraphAggregationModeChart2(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).SelectedGraphAggregationModeChart2;
        /// <summary>
        /// Unboxes the value as GraphAggregationMode. As with the other enum setter, a null value
        /// throws NullReferenceException instead of leaving the property unchanged.
        /// </summary>
        private static void SetProductionViewModel_SelectedGraphAggregationModeChart2(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).SelectedGraphAggregationModeChart2 = (global::SellaTra.Presentation.Models.Dashboard.GraphAggregationMode)b;
        /// <summary>
        /// ltl caches the info for the aggregation-mode property of the second chart.
        /// </summary>
        public static IPropertyInfo ltl()
        {
            if (productionViewModel_SelectedGraphAggregationModeChart2 is not null) return productionViewModel_SelectedGraphAggregationModeChart2;
            return productionViewModel_SelectedGraphAggregationModeChart2 = new ClrPropertyInfo(
                "SelectedGraphAggregationModeChart2",
                GetProductionViewModel_SelectedGraphAggregationModeChart2,
                SetProductionViewModel_SelectedGraphAggregationModeChart2,
                typeof(global::SellaTra.Presentation.Models.Dashboard.GraphAggregationMode));
        }

        // Path: ProductionViewModel.GraphAggregationTimeChart2.
        private static IPropertyInfo? productionViewModel_GraphAggregationTimeChart2;
        /// <summary>
        /// Reads GraphAggregationTimeChart2 and boxes the int: a value of 15 is returned as an
        /// object holding int 15.
        /// </summary>
        private static object GetProductionViewModel_GraphAggregationTimeChart2(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).GraphAggregationTimeChart2;
        /// <summary>
        /// Unboxing needs exactly a boxed int. A boxed int 15 assigns 15, but a boxed long 15L or a
        /// boxed double 15.0 throws InvalidCastException even though the number fits, because
        /// unboxing does no numeric conversion. A null value throws NullReferenceException.
        /// </summary>
        private static void SetProductionViewModel_GraphAggregationTimeChart2(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).GraphAggregationTimeChart2 = (int)b;
        /// <summary>
        /// lto publishes the int-typed property info; typeof(int) in its constructor call matches
        /// the setter's unboxing cast.
        /// </summary>
        public static IPropertyInfo lto()
        {
            if (productionViewModel_GraphAggregationTimeChart2 is not null) return productionViewModel_GraphAggregationTimeChart2;
            return productionViewModel_GraphAggregationTimeChart2 = new ClrPropertyInfo(
                "GraphAggregationTimeChart2",
                GetProductionViewModel_GraphAggregationTimeChart2,
                SetProductionViewModel_GraphAggregationTimeChart2,
                typeof(int));
        }

        // Path: ProductionViewModel.PenetrationRotationTorqueSeries.
        private static IPropertyInfo? productionViewModel_PenetrationRotationTorqueSeries;
        /// <summary>
        /// Returns the series collection object itself, so changes made to the returned collection
        /// are changes to the view model's collection.
        /// </summary>
        private static object GetProductionViewModel_PenetrationRotationTorqueSeries(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).PenetrationRotationTorqueSeries;
        /// <summary>
        /// The cast accepts an ObservableCollection of ISeries or a subclass of it. A List of
        /// ISeries, or an ObservableCollection of a concrete series type, throws
        /// InvalidCastException, because generic classes are invariant. A null value passes the
        /// cast and is assigned as null.
        /// </summary>
        private static void SetProductionViewModel_PenetrationRotationTorqueSeries(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).PenetrationRotationTorqueSeries = (global::System.Collections.ObjectModel.ObservableCollection<global::LiveChartsCore.ISeries>)b;
        public static IPropertyInfo ltr()
        {
            if (productionViewModel_PenetrationRotationTorqueSeries is not null) return productionViewModel_PenetrationRotationTorqueSeries;
            // The declared type argument is the full generic collection type, the same one the
            // setter casts to.
            return productionViewModel_PenetrationRotationTorqueSeries = new ClrPropertyInfo(
                "PenetrationRotationTorqueSeries",
                GetProductionViewModel_PenetrationRotationTorqueSeries,
                SetProductionViewModel_PenetrationRotationTorqueSeries,
                typeof(global::System.Collections.ObjectModel.ObservableCollection<global::LiveChartsCore.ISeries>));
        }

        // Path: ProductionViewModel.XAxesChart2.
        private static IPropertyInfo? productionViewModel_XAxesChart2;
        /// <summary>
        /// Reads the XAxesChart2 array reference; no copy is made, so the returned array is the one
        /// the view model holds.
        /// </summary>
        private static object GetProductionViewModel_XAxesChart2(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).XAxesChart2;
        /// <summary>
        /// The cast accepts an Axis array and, through array covariance, an array of any type
        /// derived from Axis. A null value is assigned as null, and any other object throws
        /// InvalidCastException.
        /// </summary>
        private static void SetProductionViewModel_XAxesChart2(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).XAxesChart2 = (global::LiveChartsCore.SkiaSharpView.Axis[])b;
        /// <summary>
        /// ltu caches the info for the second chart's X axes, typed as an Axis array.
        /// </summary>
        public static IPropertyInfo ltu()
        {
            if (productionViewModel_XAxesChart2 is not null) return productionViewModel_XAxesChart2;
            return productionViewModel_XAxesChart2 = new ClrPropertyInfo(
                "XAxesChart2",
                GetProductionViewModel_XAxesChart2,
                SetProductionViewModel_XAxesChart2,
                typeof(global::LiveChartsCore.SkiaSharpView.Axis[]));
        }

        // Path: ProductionViewModel.YAxes2.
        private static IPropertyInfo? productionViewModel_YAxes2;
        private static object GetProductionViewModel_YAxes2(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).YAxes2;
        private static void SetProductionViewModel_YAxes2(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).YAxes2 = (global::LiveChartsCore.SkiaSharpView.Axis[])b;
        /// <summary>
        /// ltx covers YAxes2. It has the same array type as XAxesChart2 but its own delegates and
        /// cache field, so the two property infos are separate objects.
        /// </summary>
        public static IPropertyInfo ltx()
        {
            if (productionViewModel_YAxes2 is not null) return productionViewModel_YAxes2;
            return productionViewModel_YAxes2 = new ClrPropertyInfo(
                "YAxes2",
                GetProductionViewModel_YAxes2,
                SetProductionViewModel_YAxes2,
                typeof(global::LiveChartsCore.SkiaSharpView.Axis[]));
        }

        // Path: ProductionViewModel.SectionsChart2.
        private static IPropertyInfo? productionViewModel_SectionsChart2;
        /// <summary>
        /// Reads SectionsChart2, an ObservableCollection of RectangularSection. This is the only
        /// ProductionViewModel property in the class with no matching setter.
        /// </summary>
        private static object GetProductionViewModel_SectionsChart2(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).SectionsChart2;
        public static IPropertyInfo ltz()
        {
            if (productionViewModel_SectionsChart2 is not null) return productionViewModel_SectionsChart2;
            // The setter argument is null, so this property info carries no way to assign
            // SectionsChart2. The binding can read the collection and see its contents change, but
            // cannot replace it.
            return productionViewModel_SectionsChart2 = new ClrPropertyInfo(
                "SectionsChart2",
                GetProductionViewModel_SectionsChart2,
                null,
                typeof(global::System.Collections.ObjectModel.ObservableCollection<global::LiveChartsCore.SkiaSharpView.RectangularSection>));
        }

        // Path: ProductionViewModel.IsHoverPopup2Open.
        private static IPropertyInfo? productionViewModel_IsHoverPopup2Open;
        private static object GetProductionViewModel_IsHoverPopup2Open(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).IsHoverPopup2Open;
        /// <summary>
        /// Unboxes the popup flag as bool. A null value throws NullReferenceException, as in the
        /// other bool setters.
        /// </summary>
        private static void SetProductionViewModel_IsHoverPopup2Open(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).IsHoverPopup2Open = (bool)b;
        /// <summary>
        /// luc caches the info for IsHoverPopup2Open with both delegates, so this flag can be read
        /// and written.
        /// </summary>
        public static IPropertyInfo luc()
        {
            if (productionViewModel_IsHoverPopup2Open is not null) return productionViewModel_IsHoverPopup2Open;
            return productionViewModel_IsHoverPopup2Open = new ClrPropertyInfo(
                "IsHoverPopup2Open",
                GetProductionViewModel_IsHoverPopup2Open,
                SetProductionViewModel_IsHoverPopup2Open,
                typeof(bool));
        }

        // Path: ProductionViewModel.HoverText2.
        private static IPropertyInfo? productionViewModel_HoverText2;
        /// <summary>
        /// Reads HoverText2 without boxing, since string is a reference type; a null property value
        /// comes back as null.
        /// </summary>
        private static object GetProductionViewModel_HoverText2(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).HoverText2;
        /// <summary>
        /// Casting null to string yields null, so the text can be cleared through this setter. A
        /// boxed int or other non-string value throws InvalidCastException rather than being turned
        /// into text.
        /// </summary>
        private static void SetProductionViewModel_HoverText2(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).HoverText2 = (string)b;
        /// <summary>
        /// luf caches the string-typed info for HoverText2.
        /// </summary>
        public static IPropertyInfo luf()
        {
            if (productionViewModel_HoverText2 is not null) return productionViewModel_HoverText2;
            return productionViewModel_HoverText2 = new ClrPropertyInfo(
                "HoverText2",
                GetProductionViewModel_HoverText2,
                SetProductionViewModel_HoverText2,
                typeof(string));
        }

        // Path: ProductionViewModel.PenetrationRotationTorqueLegend.
        private static IPropertyInfo? productionViewModel_PenetrationRotationTorqueLegend;
        /// <summary>
        /// Returns the legend collection of SeriesViewModel items that the view model currently
        /// holds.
        /// </summary>
        private static object GetProductionViewModel_PenetrationRotationTorqueLegend(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).PenetrationRotationTorqueLegend;
        /// <summary>
        /// The cast needs an ObservableCollection of SeriesViewModel or a subclass of it. A
        /// collection of a different element type throws InvalidCastException, even when its items
        /// are compatible.
        /// </summary>
        private static void SetProductionViewModel_PenetrationRotationTorqueLegend(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProductionViewModel)a).PenetrationRotationTorqueLegend = (global::System.Collections.ObjectModel.ObservableCollection<global::SellaTra.Presentation.ViewModels.Dashboard.SeriesViewModel>)b;
        public static IPropertyInfo lui()
        {
            if (productionViewModel_PenetrationRotationTorqueLegend is not null) return productionViewModel_PenetrationRotationTorqueLegend;
            return productionViewModel_PenetrationRotationTorqueLegend = new ClrPropertyInfo(
                "PenetrationRotationTorqueLegend",
                GetProductionViewModel_PenetrationRotationTorqueLegend,
                SetProductionViewModel_PenetrationRotationTorqueLegend,
                typeof(global::System.Collections.ObjectModel.ObservableCollection<global::SellaTra.Presentation.ViewModels.Dashboard.SeriesViewModel>));
        }

        // Path: ProjectOverviewViewModel.IsPageLoading.
        private static IPropertyInfo? projectOverviewViewModel_IsPageLoading;
        /// <summary>
        /// Casts to ProjectOverviewViewModel instead of ProductionViewModel. Each accessor is tied
        /// to one target type, so passing a ProductionViewModel here throws InvalidCastException.
        /// </summary>
        private static object GetProjectOverviewViewModel_IsPageLoading(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProjectOverviewViewModel)a).IsPageLoading;
        /// <summary>
        /// Unboxes the loading flag as bool. Only a boxed bool is accepted.
        /// </summary>
        private static void SetProjectOverviewViewModel_IsPageLoading(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProjectOverviewViewModel)a).IsPageLoading = (bool)b;
        public static IPropertyInfo lul()
        {
            if (projectOverviewViewModel_IsPageLoading is not null) return projectOverviewViewModel_IsPageLoading;
            return projectOverviewViewModel_IsPageLoading = new ClrPropertyInfo(
                "IsPageLoading",
                GetProjectOverviewViewModel_IsPageLoading,
                SetProjectOverviewViewModel_IsPageLoading,
                typeof(bool));
        }

        // Path: ProjectOverviewViewModel.ProjectTitle.
        private static IPropertyInfo? projectOverviewViewModel_ProjectTitle;
        /// <summary>
        /// Reads ProjectTitle from the project overview view model.
        /// </summary>
        private static object GetProjectOverviewViewModel_ProjectTitle(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProjectOverviewViewModel)a).ProjectTitle;
        /// <summary>
        /// Assigns the title after a reference cast. A null value is stored as null.
        /// </summary>
        private static void SetProjectOverviewViewModel_ProjectTitle(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProjectOverviewViewModel)a).ProjectTitle = (string)b;
        public static IPropertyInfo luo()
        {
            if (projectOverviewViewModel_ProjectTitle is not null) return projectOverviewViewModel_ProjectTitle;
            return projectOverviewViewModel_ProjectTitle = new ClrPropertyInfo(
                "ProjectTitle",
                GetProjectOverviewViewModel_ProjectTitle,
                SetProjectOverviewViewModel_ProjectTitle,
                typeof(string));
        }

        // Path: ProjectOverviewViewModel.ProjectOverviewData.
        private static IPropertyInfo? projectOverviewViewModel_ProjectOverviewData;
        /// <summary>
        /// Returns the PercentageBarData object as held by the view model.
        /// </summary>
        private static object GetProjectOverviewViewModel_ProjectOverviewData(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProjectOverviewViewModel)a).ProjectOverviewData;
        /// <summary>
        /// The value must be a PercentageBarData or a subclass of it, or null; any other type
        /// throws InvalidCastException.
        /// </summary>
        private static void SetProjectOverviewViewModel_ProjectOverviewData(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProjectOverviewViewModel)a).ProjectOverviewData = (global::SellaTra.Presentation.Models.Charts.PercentageBarData)b;
        public static IPropertyInfo lur()
        {
            if (projectOverviewViewModel_ProjectOverviewData is not null) return projectOverviewViewModel_ProjectOverviewData;
            return projectOverviewViewModel_ProjectOverviewData = new ClrPropertyInfo(
                "ProjectOverviewData",
                GetProjectOverviewViewModel_ProjectOverviewData,
                SetProjectOverviewViewModel_ProjectOverviewData,
                typeof(global::SellaTra.Presentation.Models.Charts.PercentageBarData));
        }

        // Path: ProjectOverviewViewModel.CardsData.
        private static IPropertyInfo? projectOverviewViewModel_CardsData;
        /// <summary>
        /// Returns the CardsData object. Its result is the target object that the four card
        /// accessors below expect.
        /// </summary>
        private static object GetProjectOverviewViewModel_CardsData(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProjectOverviewViewModel)a).CardsData;
        private static void SetProjectOverviewViewModel_CardsData(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ProjectOverviewViewModel)a).CardsData = (global::SellaTra.Presentation.Models.Cards.CardsData)b;
        /// <summary>
        /// luu caches the info for the CardsData step of the nested card paths. The value it reads
        /// is what lux, lva, lvd and lvg later cast to CardsData.
        /// </summary>
        public static IPropertyInfo luu()
        {
            if (projectOverviewViewModel_CardsData is not null) return projectOverviewViewModel_CardsData;
            return projectOverviewViewModel_CardsData = new ClrPropertyInfo(
                "CardsData",
                GetProjectOverviewViewModel_CardsData,
                SetProjectOverviewViewModel_CardsData,
                typeof(global::SellaTra.Presentation.Models.Cards.CardsData));
        }

        // Path: ProjectOverviewViewModel.CardsData.ProductionCard.
        private static IPropertyInfo? cardsData_ProductionCard;
        /// <summary>
        /// The target here is a CardsData object, not the view model. Passing the
        /// ProjectOverviewViewModel itself throws InvalidCastException, so the CardsData step must
        /// be resolved first. A null CardsData passes the cast and then throws
        /// NullReferenceException when the property is read.
        /// </summary>
        private static object GetCardsData_ProductionCard(object a) => ((global::SellaTra.Presentation.Models.Cards.CardsData)a).ProductionCard;
        /// <summary>
        /// Writes ProductionCard on the CardsData object passed as the target. The view model's
        /// CardsData reference itself is not replaced.
        /// </summary>
        private static void SetCardsData_ProductionCard(object a, object b) => ((global::SellaTra.Presentation.Models.Cards.CardsData)a).ProductionCard = (global::SellaTra.Presentation.Models.Cards.SummaryCardData)b;
        /// <summary>
        /// lux caches the info for ProductionCard, typed as SummaryCardData.
        /// </summary>
        public static IPropertyInfo lux()
        {
            if (cardsData_ProductionCard is not null) return cardsData_ProductionCard;
            return cardsData_ProductionCard = new ClrPropertyInfo(
                "ProductionCard",
                GetCardsData_ProductionCard,
                SetCardsData_ProductionCard,
                typeof(global::SellaTra.Presentation.Models.Cards.SummaryCardData));
        }

        // Path: ProjectOverviewViewModel.CardsData.MaintenanceCard.
        private static IPropertyInfo? cardsData_MaintenanceCard;
        private static object GetCardsData_MaintenanceCard(object a) => ((global::SellaTra.Presentation.Models.Cards.CardsData)a).MaintenanceCard;
        private static void SetCardsData_MaintenanceCard(object a, object b) => ((global::SellaTra.Presentation.Models.Cards.CardsData)a).MaintenanceCard = (global::SellaTra.Presentation.Models.Cards.SummaryCardData)b;
        /// <summary>
        /// lva covers MaintenanceCard. It has the same SummaryCardData type as the other cards but
        /// its own cache field.
        /// </summary>
        public static IPropertyInfo lva()
        {
            if (cardsData_MaintenanceCard is not null) return cardsData_MaintenanceCard;
            return cardsData_MaintenanceCard = new ClrPropertyInfo(
                "MaintenanceCard",
                GetCardsData_MaintenanceCard,
                SetCardsData_MaintenanceCard,
                typeof(global::SellaTra.Presentation.Models.Cards.SummaryCardData));
        }

        // Path: ProjectOverviewViewModel.CardsData.NoDataCard.
        private static IPropertyInfo? cardsData_NoDataCard;
        private static object GetCardsData_NoDataCard(object a) => ((global::SellaTra.Presentation.Models.Cards.CardsData)a).NoDataCard;
        private static void SetCardsData_NoDataCard(object a, object b) => ((global::SellaTra.Presentation.Models.Cards.CardsData)a).NoDataCard = (global::SellaTra.Presentation.Models.Cards.SummaryCardData)b;
        /// <summary>
        /// lvd caches the NoDataCard info.
        /// </summary>
        public static IPropertyInfo lvd()
        {
            if (cardsData_NoDataCard is not null) return cardsData_NoDataCard;
            return cardsData_NoDataCard = new ClrPropertyInfo(
                "NoDataCard",
                GetCardsData_NoDataCard,
                SetCardsData_NoDataCard,
                typeof(global::SellaTra.Presentation.Models.Cards.SummaryCardData));
        }

        // Path: ProjectOverviewViewModel.CardsData.DowntimeCard.
        private static IPropertyInfo? cardsData_DowntimeCard;
        private static object GetCardsData_DowntimeCard(object a) => ((global::SellaTra.Presentation.Models.Cards.CardsData)a).DowntimeCard;
        private static void SetCardsData_DowntimeCard(object a, object b) => ((global::SellaTra.Presentation.Models.Cards.CardsData)a).DowntimeCard = (global::SellaTra.Presentation.Models.Cards.SummaryCardData)b;
        /// <summary>
        /// lvg caches the DowntimeCard info, the last of the four card properties that go through
        /// CardsData.
        /// </summary>
        public static IPropertyInfo lvg()
        {
            if (cardsData_DowntimeCard is not null) return cardsData_DowntimeCard;
            return cardsData_DowntimeCard = new ClrPropertyInfo(
                "DowntimeCard",
                GetCardsData_DowntimeCard,
                SetCardsData_DowntimeCard,
                typeof(global::SellaTra.Presentation.Models.Cards.SummaryCardData));
        }

        // Path: ShareGraphDialogViewModel.DialogTitle.
        private static IPropertyInfo? shareGraphDialogViewModel_DialogTitle;
        /// <summary>
        /// Casts to ShareGraphDialogViewModel; the accessors from here to the end of the class
        /// target that view model or its user items.
        /// </summary>
        private static object GetShareGraphDialogViewModel_DialogTitle(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).DialogTitle;
        private static void SetShareGraphDialogViewModel_DialogTitle(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).DialogTitle = (string)b;
        /// <summary>
        /// lvj caches the string-typed info for DialogTitle.
        /// </summary>
        public static IPropertyInfo lvj()
        {
            if (shareGraphDialogViewModel_DialogTitle is not null) return shareGraphDialogViewModel_DialogTitle;
            return shareGraphDialogViewModel_DialogTitle = new ClrPropertyInfo(
                "DialogTitle",
                GetShareGraphDialogViewModel_DialogTitle,
                SetShareGraphDialogViewModel_DialogTitle,
                typeof(string));
        }

        // Path: ShareGraphDialogViewModel.GraphPageText.
        private static IPropertyInfo? shareGraphDialogViewModel_GraphPageText;
        private static object GetShareGraphDialogViewModel_GraphPageText(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).GraphPageText;
        private static void SetShareGraphDialogViewModel_GraphPageText(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).GraphPageText = (string)b;
        /// <summary>
        /// lvm caches the info for GraphPageText, with both a getter and a setter.
        /// </summary>
        public static IPropertyInfo lvm()
        {
            if (shareGraphDialogViewModel_GraphPageText is not null) return shareGraphDialogViewModel_GraphPageText;
            return shareGraphDialogViewModel_GraphPageText = new ClrPropertyInfo(
                "GraphPageText",
                GetShareGraphDialogViewModel_GraphPageText,
                SetShareGraphDialogViewModel_GraphPageText,
                typeof(string));
        }

        // Path: ShareGraphDialogViewModel.TabTitle.
        private static IPropertyInfo? shareGraphDialogViewModel_TabTitle;
        /// <summary>
        /// Reads TabTitle as a string reference, with no boxing.
        /// </summary>
        private static object GetShareGraphDialogViewModel_TabTitle(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).TabTitle;
        private static void SetShareGraphDialogViewModel_TabTitle(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).TabTitle = (string)b;
        public static IPropertyInfo lvp()
        {
            if (shareGraphDialogViewModel_TabTitle is not null) return shareGraphDialogViewModel_TabTitle;
            return shareGraphDialogViewModel_TabTitle = new ClrPropertyInfo(
                "TabTitle",
                GetShareGraphDialogViewModel_TabTitle,
                SetShareGraphDialogViewModel_TabTitle,
                typeof(string));
        }

        // Path: ShareGraphDialogViewModel.SearchText.
        private static IPropertyInfo? shareGraphDialogViewModel_SearchText;
        private static object GetShareGraphDialogViewModel_SearchText(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).SearchText;
        /// <summary>
        /// A null search text is assigned as null, not as an empty string, because the cast leaves
        /// null unchanged.
        /// </summary>
        private static void SetShareGraphDialogViewModel_SearchText(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).SearchText = (string)b;
        /// <summary>
        /// lvs caches the info for SearchText, built from the getter and setter just above.
        /// </summary>
        public static IPropertyInfo lvs()
        {
            if (shareGraphDialogViewModel_SearchText is not null) return shareGraphDialogViewModel_SearchText;
            return shareGraphDialogViewModel_SearchText = new ClrPropertyInfo(
                "SearchText",
                GetShareGraphDialogViewModel_SearchText,
                SetShareGraphDialogViewModel_SearchText,
                typeof(string));
        }

        // Path: ShareGraphDialogViewModel.SearchWatermark.
        private static IPropertyInfo? shareGraphDialogViewModel_SearchWatermark;
        /// <summary>
        /// Reads the SearchWatermark string.
        /// </summary>
        private static object GetShareGraphDialogViewModel_SearchWatermark(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).SearchWatermark;
        private static void SetShareGraphDialogViewModel_SearchWatermark(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).SearchWatermark = (string)b;
        public static IPropertyInfo lvv()
        {
            if (shareGraphDialogViewModel_SearchWatermark is not null) return shareGraphDialogViewModel_SearchWatermark;
            return shareGraphDialogViewModel_SearchWatermark = new ClrPropertyInfo(
                "SearchWatermark",
                GetShareGraphDialogViewModel_SearchWatermark,
                SetShareGraphDialogViewModel_SearchWatermark,
                typeof(string));
        }

        // Path: ShareGraphDialogViewModel.SelectAllCommand.
        private static IPropertyInfo? shareGraphDialogViewModel_SelectAllCommand;
        /// <summary>
        /// Returns the select-all command object. No setter exists for it, so the binding only
        /// reads the command.
        /// </summary>
        private static object GetShareGraphDialogViewModel_SelectAllCommand(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).SelectAllCommand;
        public static IPropertyInfo lvx()
        {
            if (shareGraphDialogViewModel_SelectAllCommand is not null) return shareGraphDialogViewModel_SelectAllCommand;
            // The setter argument is null, which makes SelectAllCommand read-only for the binding;
            // its declared type is IRelayCommand, not the concrete command class.
            return shareGraphDialogViewModel_SelectAllCommand = new ClrPropertyInfo(
                "SelectAllCommand",
                GetShareGraphDialogViewModel_SelectAllCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
        }

        // Path: ShareGraphDialogViewModel.SelectAllText.
        private static IPropertyInfo? shareGraphDialogViewModel_SelectAllText;
        /// <summary>
        /// Reads the label text paired with the select-all command.
        /// </summary>
        private static object GetShareGraphDialogViewModel_SelectAllText(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).SelectAllText;
        private static void SetShareGraphDialogViewModel_SelectAllText(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).SelectAllText = (string)b;
        public static IPropertyInfo lwa()
        {
            if (shareGraphDialogViewModel_SelectAllText is not null) return shareGraphDialogViewModel_SelectAllText;
            return shareGraphDialogViewModel_SelectAllText = new ClrPropertyInfo(
                "SelectAllText",
                GetShareGraphDialogViewModel_SelectAllText,
                SetShareGraphDialogViewModel_SelectAllText,
                typeof(string));
        }

        // Path: ShareGraphDialogViewModel.DeselectAllCommand.
        private static IPropertyInfo? shareGraphDialogViewModel_DeselectAllCommand;
        private static object GetShareGraphDialogViewModel_DeselectAllCommand(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).DeselectAllCommand;
        /// <summary>
        /// lwc builds the read-only info for DeselectAllCommand in the same way as the select-all
        /// command.
        /// </summary>
        public static IPropertyInfo lwc()
        {
            if (shareGraphDialogViewModel_DeselectAllCommand is not null) return shareGraphDialogViewModel_DeselectAllCommand;
            // No setter is supplied for DeselectAllCommand either.
            return shareGraphDialogViewModel_DeselectAllCommand = new ClrPropertyInfo(
                "DeselectAllCommand",
                GetShareGraphDialogViewModel_DeselectAllCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
        }

        // Path: ShareGraphDialogViewModel.DeselectAllText.
        private static IPropertyInfo? shareGraphDialogViewModel_DeselectAllText;
        /// <summary>
        /// Reads DeselectAllText.
        /// </summary>
        private static object GetShareGraphDialogViewModel_DeselectAllText(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).DeselectAllText;
        private static void SetShareGraphDialogViewModel_DeselectAllText(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).DeselectAllText = (string)b;
        public static IPropertyInfo lwf()
        {
            if (shareGraphDialogViewModel_DeselectAllText is not null) return shareGraphDialogViewModel_DeselectAllText;
            return shareGraphDialogViewModel_DeselectAllText = new ClrPropertyInfo(
                "DeselectAllText",
                GetShareGraphDialogViewModel_DeselectAllText,
                SetShareGraphDialogViewModel_DeselectAllText,
                typeof(string));
        }

        // Path: ShareGraphDialogViewModel.NameColumnText.
        private static IPropertyInfo? shareGraphDialogViewModel_NameColumnText;
        private static object GetShareGraphDialogViewModel_NameColumnText(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).NameColumnText;
        private static void SetShareGraphDialogViewModel_NameColumnText(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).NameColumnText = (string)b;
        /// <summary>
        /// lwi caches the info for NameColumnText.
        /// </summary>
        public static IPropertyInfo lwi()
        {
            if (shareGraphDialogViewModel_NameColumnText is not null) return shareGraphDialogViewModel_NameColumnText;
            return shareGraphDialogViewModel_NameColumnText = new ClrPropertyInfo(
                "NameColumnText",
                GetShareGraphDialogViewModel_NameColumnText,
                SetShareGraphDialogViewModel_NameColumnText,
                typeof(string));
        }

        // Path: ShareGraphDialogViewModel.CompanyColumnText.
        private static IPropertyInfo? shareGraphDialogViewModel_CompanyColumnText;
        /// <summary>
        /// Reads CompanyColumnText from the dialog view model.
        /// </summary>
        private static object GetShareGraphDialogViewModel_CompanyColumnText(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).CompanyColumnText;
        private static void SetShareGraphDialogViewModel_CompanyColumnText(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).CompanyColumnText = (string)b;
        public static IPropertyInfo lwl()
        {
            if (shareGraphDialogViewModel_CompanyColumnText is not null) return shareGraphDialogViewModel_CompanyColumnText;
            return shareGraphDialogViewModel_CompanyColumnText = new ClrPropertyInfo(
                "CompanyColumnText",
                GetShareGraphDialogViewModel_CompanyColumnText,
                SetShareGraphDialogViewModel_CompanyColumnText,
                typeof(string));
        }

        // Path: ShareGraphDialogViewModel.IsLoading.
        private static IPropertyInfo? shareGraphDialogViewModel_IsLoading;
        private static object GetShareGraphDialogViewModel_IsLoading(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).IsLoading;
        /// <summary>
        /// Unboxes IsLoading as bool; a null value throws NullReferenceException.
        /// </summary>
        private static void SetShareGraphDialogViewModel_IsLoading(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).IsLoading = (bool)b;
        public static IPropertyInfo lwo()
        {
            if (shareGraphDialogViewModel_IsLoading is not null) return shareGraphDialogViewModel_IsLoading;
            return shareGraphDialogViewModel_IsLoading = new ClrPropertyInfo(
                "IsLoading",
                GetShareGraphDialogViewModel_IsLoading,
                SetShareGraphDialogViewModel_IsLoading,
                typeof(bool));
        }

        // Path: ShareGraphDialogViewModel.Users.
        private static IPropertyInfo? shareGraphDialogViewModel_Users;
        /// <summary>
        /// Returns the Users collection. Its items are the targets of the ShareDialogUserItem
        /// accessors below.
        /// </summary>
        private static object GetShareGraphDialogViewModel_Users(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).Users;
        /// <summary>
        /// The value must be an ObservableCollection of ShareDialogUserItem, a subclass of it, or
        /// null. A plain list of those items throws InvalidCastException.
        /// </summary>
        private static void SetShareGraphDialogViewModel_Users(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).Users = (global::System.Collections.ObjectModel.ObservableCollection<global::SellaTra.Presentation.ViewModels.Dashboard.ShareDialogUserItem>)b;
        /// <summary>
        /// lwr caches the info for Users, declared with the full generic collection type.
        /// </summary>
        public static IPropertyInfo lwr()
        {
            if (shareGraphDialogViewModel_Users is not null) return shareGraphDialogViewModel_Users;
            return shareGraphDialogViewModel_Users = new ClrPropertyInfo(
                "Users",
                GetShareGraphDialogViewModel_Users,
                SetShareGraphDialogViewModel_Users,
                typeof(global::System.Collections.ObjectModel.ObservableCollection<global::SellaTra.Presentation.ViewModels.Dashboard.ShareDialogUserItem>));
        }

        // Path: ShareDialogUserItem.IsSelected.
        private static IPropertyInfo? shareDialogUserItem_IsSelected;
        /// <summary>
        /// The target is a single ShareDialogUserItem from the Users collection, not the dialog
        /// view model. Passing the dialog view model here throws InvalidCastException.
        /// </summary>
        private static object GetShareDialogUserItem_IsSelected(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareDialogUserItem)a).IsSelected;
        /// <summary>
        /// Writes IsSelected on the one item passed as the target; other items in the collection
        /// are untouched.
        /// </summary>
        private static void SetShareDialogUserItem_IsSelected(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareDialogUserItem)a).IsSelected = (bool)b;
        public static IPropertyInfo lwu()
        {
            if (shareDialogUserItem_IsSelected is not null) return shareDialogUserItem_IsSelected;
            return shareDialogUserItem_IsSelected = new ClrPropertyInfo(
                "IsSelected",
                GetShareDialogUserItem_IsSelected,
                SetShareDialogUserItem_IsSelected,
                typeof(bool));
        }

        // Path: ShareDialogUserItem.DisplayName.
        private static IPropertyInfo? shareDialogUserItem_DisplayName;
        private static object GetShareDialogUserItem_DisplayName(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareDialogUserItem)a).DisplayName;
        private static void SetShareDialogUserItem_DisplayName(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareDialogUserItem)a).DisplayName = (string)b;
        /// <summary>
        /// lwx caches the DisplayName info for a user item.
        /// </summary>
        public static IPropertyInfo lwx()
        {
            if (shareDialogUserItem_DisplayName is not null) return shareDialogUserItem_DisplayName;
            return shareDialogUserItem_DisplayName = new ClrPropertyInfo(
                "DisplayName",
                GetShareDialogUserItem_DisplayName,
                SetShareDialogUserItem_DisplayName,
                typeof(string));
        }

        // Path: ShareDialogUserItem.CompanyName.
        private static IPropertyInfo? shareDialogUserItem_CompanyName;
        /// <summary>
        /// Reads CompanyName from a user item.
        /// </summary>
        private static object GetShareDialogUserItem_CompanyName(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareDialogUserItem)a).CompanyName;
        private static void SetShareDialogUserItem_CompanyName(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareDialogUserItem)a).CompanyName = (string)b;
        public static IPropertyInfo lxa()
        {
            if (shareDialogUserItem_CompanyName is not null) return shareDialogUserItem_CompanyName;
            return shareDialogUserItem_CompanyName = new ClrPropertyInfo(
                "CompanyName",
                GetShareDialogUserItem_CompanyName,
                SetShareDialogUserItem_CompanyName,
                typeof(string));
        }

        // Path: ShareGraphDialogViewModel.HasError.
        private static IPropertyInfo? shareGraphDialogViewModel_HasError;
        /// <summary>
        /// Reads the HasError flag, boxed as bool.
        /// </summary>
        private static object GetShareGraphDialogViewModel_HasError(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).HasError;
        /// <summary>
        /// Unboxes HasError as bool; only a boxed bool is accepted.
        /// </summary>
        private static void SetShareGraphDialogViewModel_HasError(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).HasError = (bool)b;
        public static IPropertyInfo lxd()
        {
            if (shareGraphDialogViewModel_HasError is not null) return shareGraphDialogViewModel_HasError;
            return shareGraphDialogViewModel_HasError = new ClrPropertyInfo(
                "HasError",
                GetShareGraphDialogViewModel_HasError,
                SetShareGraphDialogViewModel_HasError,
                typeof(bool));
        }

        // Path: ShareGraphDialogViewModel.ErrorMessage.
        private static IPropertyInfo? shareGraphDialogViewModel_ErrorMessage;
        private static object GetShareGraphDialogViewModel_ErrorMessage(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).ErrorMessage;
        private static void SetShareGraphDialogViewModel_ErrorMessage(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).ErrorMessage = (string)b;
        /// <summary>
        /// lxg caches the info for ErrorMessage, typed as string.
        /// </summary>
        public static IPropertyInfo lxg()
        {
            if (shareGraphDialogViewModel_ErrorMessage is not null) return shareGraphDialogViewModel_ErrorMessage;
            return shareGraphDialogViewModel_ErrorMessage = new ClrPropertyInfo(
                "ErrorMessage",
                GetShareGraphDialogViewModel_ErrorMessage,
                SetShareGraphDialogViewModel_ErrorMessage,
                typeof(string));
        }

        // Path: ShareGraphDialogViewModel.CancelButtonText.
        private static IPropertyInfo? shareGraphDialogViewModel_CancelButtonText;
        private static object GetShareGraphDialogViewModel_CancelButtonText(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).CancelButtonText;
        private static void SetShareGraphDialogViewModel_CancelButtonText(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).CancelButtonText = (string)b;
        /// <summary>
        /// lxj caches the info for CancelButtonText.
        /// </summary>
        public static IPropertyInfo lxj()
        {
            if (shareGraphDialogViewModel_CancelButtonText is not null) return shareGraphDialogViewModel_CancelButtonText;
            return shareGraphDialogViewModel_CancelButtonText = new ClrPropertyInfo(
                "CancelButtonText",
                GetShareGraphDialogViewModel_CancelButtonText,
                SetShareGraphDialogViewModel_CancelButtonText,
                typeof(string));
        }

        // Path: ShareGraphDialogViewModel.CancelCommand.
        private static IPropertyInfo? shareGraphDialogViewModel_CancelCommand;
        private static object GetShareGraphDialogViewModel_CancelCommand(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).CancelCommand;
        /// <summary>
        /// lxl builds the info for CancelCommand with no setter, so the binding can only read the
        /// command.
        /// </summary>
        public static IPropertyInfo lxl()
        {
            if (shareGraphDialogViewModel_CancelCommand is not null) return shareGraphDialogViewModel_CancelCommand;
            // The declared type is IRelayCommand, the same interface used for the select-all and
            // deselect-all commands.
            return shareGraphDialogViewModel_CancelCommand = new ClrPropertyInfo(
                "CancelCommand",
                GetShareGraphDialogViewModel_CancelCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
        }

        // Path: ShareGraphDialogViewModel.ShareButtonText.
        private static IPropertyInfo? shareGraphDialogViewModel_ShareButtonText;
        private static object GetShareGraphDialogViewModel_ShareButtonText(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).ShareButtonText;
        private static void SetShareGraphDialogViewModel_ShareButtonText(object a, object b) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).ShareButtonText = (string)b;
        /// <summary>
        /// lxo caches the info for ShareButtonText.
        /// </summary>
        public static IPropertyInfo lxo()
        {
            if (shareGraphDialogViewModel_ShareButtonText is not null) return shareGraphDialogViewModel_ShareButtonText;
            return shareGraphDialogViewModel_ShareButtonText = new ClrPropertyInfo(
                "ShareButtonText",
                GetShareGraphDialogViewModel_ShareButtonText,
                SetShareGraphDialogViewModel_ShareButtonText,
                typeof(string));
        }

        // Path: ShareGraphDialogViewModel.ShareCommand.
        private static IPropertyInfo? shareGraphDialogViewModel_ShareCommand;
        /// <summary>
        /// Returns the share command object. Like the other commands, it has no setter delegate.
        /// </summary>
        private static object GetShareGraphDialogViewModel_ShareCommand(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).ShareCommand;
        public static IPropertyInfo lxq()
        {
            if (shareGraphDialogViewModel_ShareCommand is not null) return shareGraphDialogViewModel_ShareCommand;
            // Unlike the other commands, ShareCommand is declared as IAsyncRelayCommand, and the
            // setter argument is null, so the binding reads the command but cannot replace it.
            return shareGraphDialogViewModel_ShareCommand = new ClrPropertyInfo(
                "ShareCommand",
                GetShareGraphDialogViewModel_ShareCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand));
        }

        // Path: ShareGraphDialogViewModel.CanShare.
        private static object GetShareGraphDialogViewModel_CanShare(object a) => ((global::SellaTra.Presentation.ViewModels.Dashboard.ShareGraphDialogViewModel)a).CanShare;
    }
}
