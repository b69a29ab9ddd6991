/*
 * Holds one link between a dimension and a recipe as a list row. Only the two ids are stored, and
 * both sides are looked up through GetListObject each time a derived property is read. The pair of
 * ids forms the domain key, so each id setter reports every derived property that reads it.
 * Derived members carry JsonIgnore, so Json.NET writes only the stored ids of this class.
 */
using System.ComponentModel.DataAnnotations;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects.Formulas
{
    public sealed class ListRecipeDimension : ListObject<RecipeDimension>, IListFormulaDimension
    {
        private int _formulaId;

        public int FormulaId
        {
            get => _formulaId;
            set
            {
                // Assigning the same id again returns before any notification, so an unchanged
                // value triggers nothing downstream.
                if (_formulaId == value) return;
                _formulaId = value;
                NotifyOfPropertyChange(nameof(Recipe));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(DisplayValueAsRelation));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(FormulaId));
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

        [JsonIgnore] public override string SecurityKey => Constants.SECURITYKEYNONE;
        [JsonIgnore] public ListRecipe Recipe => GetListObject<ListRecipe>(FormulaId);

        /// <summary>
        /// Built from the current lookups on each read. With a dimension of code A1 and description
        /// Salt, it reads "A1 - Salt - ", then the translated recipe label and the recipe
        /// description. The recipe part is left blank when Recipe is null.
        /// </summary>
        [JsonIgnore] public override string DisplayValue => $"{Dimension.Code} - {Dimension.DescriptionOrNoDescription} - {BestmixToken.Field_Recipe.TokenTranslatedValue} {Recipe?.DescriptionOrNoDescription}";

        [JsonIgnore] public override string DomainKey => CreateDomainKey(DimensionId, FormulaId);

        /// <summary>
        /// When BlockedBySecurity is set, the dimension type label is paired with the blocked token
        /// instead of DisplayValue, so neither dimension nor recipe text is shown.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValueAsRelation =>
            BlockedBySecurity
                ? $"{BestmixDomainType.Dimension.DisplayValue} - {NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue}"
                : $"{BestmixDomainType.Dimension.DisplayValue} - {DisplayValue}";

        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;
    }
}
