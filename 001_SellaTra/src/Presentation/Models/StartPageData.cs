/*
 * Immutable record of the figures shown on the start page.
 */
namespace SellaTra.Presentation.Models;

public record StartPageData(int ActualRing, int ActualChainage, int TotalRings, double TotalChainage, string TbmType, string MachineName, string ProjectName);
