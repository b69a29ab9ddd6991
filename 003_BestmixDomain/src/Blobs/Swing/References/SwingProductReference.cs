using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Swing.References
{
    /// <summary>
    /// A sub-product reference. GetMaterialReference matches it on RecipeId for Recipe ids and on
    /// ProductMasterId for ProductMaster ids.
    /// </summary>
    public class SwingProductReference
    {
        /// <summary>
        /// Gets or sets the product masterId. Cannot use the 'Domain.Id' because this object is used in the SwingDeviations of ProductMasters.
        /// </summary>
        public int ProductMasterId { get; set; }

        public int RecipeId { get; set; }

        public SwingReference SwingReference { get; set; }
    }
}
