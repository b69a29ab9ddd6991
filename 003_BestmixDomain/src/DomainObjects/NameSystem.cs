/*
 * A coded, foldered name system that holds two collections of ingredient overlay values.
 * IngredientOverlays is marked as a database field, while VisualIngredientOverlays carries no such
 * attribute. The constructor creates both collections empty.
 */
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.DomainObjects
{
    public class NameSystem : DomainObjectWithCodeDescFolder
    {
        #region Properties

        /// <summary>
        /// Keyed by code only, with security following the folder, as Measure does.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => OverwritableObject.CreateSecurityKey(FolderId);

        private NameSystemIngredientOverlayValueCollection visualIngredientOverlays;

        public NameSystemIngredientOverlayValueCollection VisualIngredientOverlays
        {
            get => visualIngredientOverlays;
            set
            {
                // Both setters skip the assignment and the notice when Equals reports the new
                // collection equal to the current one.
                if (Equals(visualIngredientOverlays, value))
                {
                    return;
                }

                visualIngredientOverlays = value;
                NotifyOfPropertyChange(nameof(VisualIngredientOverlays));
            }
        }

        private NameSystemIngredientOverlayValueCollection ingredientOverlays;

        [DatabaseField]
        [RefMapId(15)]
        public NameSystemIngredientOverlayValueCollection IngredientOverlays
        {
            get => ingredientOverlays;
            set
            {
                if (Equals(ingredientOverlays, value))
                {
                    return;
                }

                ingredientOverlays = value;
                NotifyOfPropertyChange(nameof(IngredientOverlays));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Assigning through the setters raises change notices; each new instance starts with two
        /// separate empty collections rather than one shared collection.
        /// </summary>
        public NameSystem()
        {
            VisualIngredientOverlays = new NameSystemIngredientOverlayValueCollection();
            IngredientOverlays = new NameSystemIngredientOverlayValueCollection();
        }

        #endregion
    }
}
