using System;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

//Date of formatting: 08-12-2017
namespace Bestmix.Domain.ListObjects.Formulas
{
    // ## User Template Instructions:
    // All unreserved text within methods and constructors can be replaced with custom business logic.  All reserved comments are used to programmatically
    // generate Jaldatia Opti object references.  The following are commonly used replacement identifiers:
    //  -Obj-: Current object class name
    //  -name-: Class variables names or object property value
    //  -comment-: Class variable comments and documentation
    //  -type-: Class type names for initializing HasMany and BelongsTo relationships
    //  -package-: Namespace of current object being generated; this can be optionally used in place of -type- definitions.
    public sealed class ListRationDimension : ListObject<RationDimension>, IListFormulaDimension
    {
        public ListRationDimension()
        {

        }


        private int _formulaId;

        // ## Foreign Key (BelongsTo)
        // Attribute has the ID number of the formula
        public int FormulaId
        {
            get => _formulaId;
            set
            {
                if (_formulaId == value) return;
                _formulaId = value;

                // Ration, the display texts and the domain key all derive from FormulaId, so each
                // is re-announced here or bound views would keep showing the old formula.
                this.NotifyOfPropertyChange(nameof(Ration));
                this.NotifyOfPropertyChange(nameof(DisplayValue));
                this.NotifyOfPropertyChange(nameof(DisplayValueAsRelation));
                this.NotifyOfPropertyChange(nameof(DomainKey));
                // FormulaId itself is announced last, after every value derived from it.
                this.NotifyOfPropertyChange(nameof(FormulaId));
            }
        }

        private int _dimensionId;
        // ## Foreign Key (BelongsTo)
        // Attribute has the ID number of the dimension
        public int DimensionId
        {
            get => _dimensionId;
            set
            {
                if (_dimensionId == value) return;
                _dimensionId = value;

                // Changing the dimension changes the related Dimension lookup, both display texts
                // and the domain key, so all of them are re-announced.
                this.NotifyOfPropertyChange(nameof(Dimension));
                this.NotifyOfPropertyChange(nameof(DisplayValue));
                this.NotifyOfPropertyChange(nameof(DisplayValueAsRelation));
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(DimensionId));
            }
        }

        #region BelongsTo Relationships
        // ## Relationship Get-Only Attribute
        // Retreives the container associated with the Obj object and is not persistent
        [JsonIgnore]
        public ListDimension Dimension => GetListObject<ListDimension>(DimensionId, true);

        // ## Relationship Get-Only Attribute
        // Retreives the Ration as Ingredient Decomposition Formula object
        [JsonIgnore]
        public ListRation Ration => GetListObject<ListRation>(FormulaId, true);
        #endregion

        #region IHasDisplayValue




        /// <summary>
        /// Dimension is dereferenced without a null check, so this text needs the dimension to
        /// resolve; Ration may be missing and then leaves only an empty trailing part.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => $"{Dimension.Code} - {Dimension.DescriptionOrNoDescription} - {BestmixToken.Field_Ration.TokenTranslatedValue} {Ration?.DescriptionOrNoDescription}";

        #endregion

        #region IHasDomainKey




        /// <summary>
        /// The key pairs dimension and formula, so one dimension can be linked to a given ration
        /// only once.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(DimensionId, FormulaId);

        #endregion


        [JsonIgnore]
        public override string SecurityKey => Constants.SECURITYKEYNONE;


        #region IHasListViewDisplayValue


        /// <summary>
        /// When security blocks the row, the blocked token replaces the full display text so
        /// nothing of the linked objects is shown.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValueAsRelation =>
            BlockedBySecurity
                ? $"{BestmixDomainType.Dimension.DisplayValue} - {NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue}"
                : $"{BestmixDomainType.Dimension.DisplayValue} - {DisplayValue}";

        #endregion


        #region IHasAuditInfo


        /// <summary>
        /// Falls back to the raw CreatedBy value when no user list object matches its domain key.
        /// </summary>
        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;



        /// <summary>
        /// Falls back to the raw ModifiedBy value when no user list object matches its domain key.
        /// </summary>
        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;


        #endregion


    }
}
