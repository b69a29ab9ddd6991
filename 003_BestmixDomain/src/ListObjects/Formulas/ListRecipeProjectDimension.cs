/*
 * Links a dimension to a recipe project as a list row. Only the two ids are held, and the
 * dimension and project are resolved through GetListObject whenever a derived property is read.
 * Together the ids make up the domain key, and each id setter reports the lookup, both display
 * texts and the key that depend on it. The security key is the shared SECURITYKEYNONE constant
 * rather than one built from ids, so no setter reports it.
 */
using System.ComponentModel.DataAnnotations;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects.Formulas
{
    public sealed class ListRecipeProjectDimension : ListObject<RecipeProjectDimension>, IListFormulaProjectDimension
    {
        private int _formulaProjectId;

        public int FormulaProjectId
        {
            get => _formulaProjectId;
            set
            {
                // Returns before notifying when the id is unchanged; otherwise it reports
                // RecipeProject, both display texts and the key.
                if (_formulaProjectId == value) return;
                _formulaProjectId = value;
                NotifyOfPropertyChange(nameof(RecipeProject));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(DisplayValueAsRelation));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(FormulaProjectId));
            }
        }

        private int _dimensionId;

        public int DimensionId
        {
            get => _dimensionId;
            set
            {
                if (_dimensionId == value) return;
                _dimensionId = value;
                NotifyOfPropertyChange(nameof(Dimension));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(DisplayValueAsRelation));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DimensionId));
            }
        }

        [JsonIgnore]
        public ListDimension Dimension => GetListObject<ListDimension>(DimensionId);

        [JsonIgnore] public ListRecipeProject RecipeProject => GetListObject<ListRecipeProject>(FormulaProjectId);

        /// <summary>
        /// Dimension and RecipeProject use ?. and leave their parts empty
        /// when they cannot be resolved.
        /// </summary>
        [JsonIgnore] public override string DisplayValue => $"{Dimension?.Code} - {Dimension?.DescriptionOrNoDescription} - {BestmixToken.Field_RecipeProject.TokenTranslatedValue} {RecipeProject?.DescriptionOrNoDescription}";

        /// <summary>
        /// The dimension id comes first, then the project id. Both setters notify DomainKey because
        /// either change alters it.
        /// </summary>
        [JsonIgnore] public override string DomainKey => CreateDomainKey(DimensionId, FormulaProjectId);

        [JsonIgnore] public override string SecurityKey => Constants.SECURITYKEYNONE;

        /// <summary>
        /// Under BlockedBySecurity, the dimension type label is followed by the blocked token,
        /// which hides the dimension and project texts.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValueAsRelation =>
            BlockedBySecurity
                ? $"{BestmixDomainType.Dimension.DisplayValue} - {NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue}"
                : $"{BestmixDomainType.Dimension.DisplayValue} - {DisplayValue}";

        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

        /// <summary>
        /// Uses the user's name when a user list object matches the key built from ModifiedBy, and
        /// the raw ModifiedBy text otherwise.
        /// </summary>
        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;
    }
}
