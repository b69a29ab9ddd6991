using System;
using Norrorel.Framework;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects.Formulas;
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
    public sealed class ListRationProjectDimension : ListObject<RationProjectDimension>, IListFormulaProjectDimension
    {
        public ListRationProjectDimension()
        {

        }


        private int _formulaProjectId;
        // ## Foreign Key (BelongsTo)
        // Attribute has the ID number of the formula project
        public int FormulaProjectId
        {
            get => _formulaProjectId;
            set
            {
                if (_formulaProjectId == value) return;
                _formulaProjectId = value;

                // RationProject, the display texts and the domain key all derive from
                // FormulaProjectId, so each is re-announced.
                this.NotifyOfPropertyChange(nameof(RationProject));
                this.NotifyOfPropertyChange(nameof(DisplayValue));
                this.NotifyOfPropertyChange(nameof(DisplayValueAsRelation));
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(FormulaProjectId));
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
                // and the domain key.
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
        // Retreives the container associated with the Obj object and is not persistent
        [JsonIgnore]
        public ListRationProject RationProject => GetListObject<ListRationProject>(FormulaProjectId, true);
        #endregion

        #region IHasDisplayValue




        /// <summary>
        /// Dimension is dereferenced without a null check, so it has to resolve; a missing project
        /// leaves only an empty trailing part.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => $"{Dimension.Code} - {Dimension.DescriptionOrNoDescription} - {BestmixToken.Field_RationProject.TokenTranslatedValue} {RationProject?.DescriptionOrNoDescription}";

        #endregion

        #region IHasDomainKey




        /// <summary>
        /// The key pairs dimension and project, so one dimension can be linked to a given project
        /// only once.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(DimensionId, FormulaProjectId);
        #endregion


        [JsonIgnore]
        public override string SecurityKey => Constants.SECURITYKEYNONE;


        #region IHasListViewDisplayValue


        /// <summary>
        /// When security blocks the row, the blocked token replaces the display text.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValueAsRelation =>
            BlockedBySecurity
                ? $"{Bestmix.Domain.DomainTypes.BestmixDomainType.Dimension.DisplayValue} - {Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue}"
                : $"{Bestmix.Domain.DomainTypes.BestmixDomainType.Dimension.DisplayValue} - {DisplayValue}";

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
