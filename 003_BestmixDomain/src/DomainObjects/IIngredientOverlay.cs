/*
 * Ingredient overlay contract adding a settable merged AnalysisValueCollection and ingredient id
 * to analysis, overlay, customer and site interfaces.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// Lists both IHasSite and IHasSiteId, but IHasSite already derives from IHasSiteId, so SiteId
    /// is implemented once.
    /// </summary>
    public interface IIngredientOverlay :
        IHasAnalysisOverlay,
        IHasAnalysis,
        IHasReferenceNutrient,
        IHasDensity,
        IHasEquation,
        IOverlay,
        IHasCustomer,
        IHasCustomerId,
        IHasSite,
        IHasSiteId,
        IOverwritable,
        IHasReasonForChange
    {
        AnalysisValueCollection MergedAnalysis { get; set; }

        int IngredientId { get; set; }
    }
}
