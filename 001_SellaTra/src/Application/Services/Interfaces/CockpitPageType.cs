/*
 * Lists the cockpit page kinds, from the home page to excavation analysis.
 */
namespace SellaTra.Application.Services.Interfaces
{
    public enum CockpitPageType
    {
        Home,
        DataPage,
        InfoPage,
        Synoptic,
        CustomPage,
        Discs,
        ExcavationAnalysis
    }
}
