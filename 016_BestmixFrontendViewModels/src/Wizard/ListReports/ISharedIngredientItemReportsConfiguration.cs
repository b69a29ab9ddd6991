/*
 * Configuration-based report state exposing an overlay type name and read-only nullable overlay,
 * site and customer ids.
 */
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports
{
    public interface ISharedIngredientItemReportsConfiguration : ISharedConfiguration
    {
        string OverlayTypeName { get;  }
        int? OverlayObjectId { get; }

        int? WdsSiteId { get; }
        int? WdsCustomerId { get; }
    }
}
