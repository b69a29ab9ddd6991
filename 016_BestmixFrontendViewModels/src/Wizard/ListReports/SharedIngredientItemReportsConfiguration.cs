/*
 * Shared configuration for ingredient item reports, adding an overlay type name and object id and
 * a site and customer id, all fixed at construction.
 */
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports;

public class SharedIngredientItemReportsConfiguration : SharedConfiguration, ISharedIngredientItemReportsConfiguration
{
    #region Properties

    public string OverlayTypeName { get; }

    public int? OverlayObjectId { get; }

    public int? WdsSiteId { get; }

    public int? WdsCustomerId { get; }

    #endregion

    /// <summary>
    /// Site and customer ids arrive as plain ints, so after construction they always hold a value;
    /// only the overlay id can be null.
    /// </summary>
    public SharedIngredientItemReportsConfiguration(string overlayTypeName, int? overlayObjectId, int wdsSiteId, int wdsCustomerId)
    {
        OverlayTypeName = overlayTypeName;
        OverlayObjectId = overlayObjectId;
        WdsSiteId = wdsSiteId;
        WdsCustomerId = wdsCustomerId;
    }
}
