/*
 * Represents an ingredient site overlay row: all of its columns come from
 * IngredientOverlayRowModel, and this class only adds its own domain type, which is kept out of
 * JSON.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.Dtos.Ingredients
{
    public class IngredientSiteOverlayRowModel : IngredientOverlayRowModel, IFullRowModel, IHasId, IHasDomainType, IHasAuditFields
    {
        #region IFullRowModel Members

        /// <summary>
        /// Overrides nothing; it gives this row the site-overlay type in place of a plain overlay
        /// identity.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public NorrorelDomainType DomainType => BestmixDomainType.IngredientSiteOverlay;

        [Newtonsoft.Json.JsonIgnore]
        public string DomainTypeName => DomainType.Name;

        #endregion IFullRowModel Members
    }
}
