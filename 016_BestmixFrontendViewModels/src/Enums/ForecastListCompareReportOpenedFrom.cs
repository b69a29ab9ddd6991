/*
 * Byte-sized marker of which of four screens opened the forecast compare report.
 */
namespace Bestmix.Frontend.ViewModels.Enums;

public enum ForecastListCompareReportOpenedFrom : byte
{
    Configuration,
    ForecastListOverview,
    RecipeOverview,
    RationOverview
}
