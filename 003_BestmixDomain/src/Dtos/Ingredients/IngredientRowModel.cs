using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.Dtos.Ingredients
{
    /// <summary>
    /// The interfaces it implements are satisfied by the Id, domain type and audit columns below;
    /// all columns sit in the IFullRowModel region.
    /// </summary>
    public class IngredientRowModel : IFullRowModel, IHasId, IHasDomainType, IHasAuditFields
    {
        /// <summary>
        /// Builds a new Ingredient on every call and shares no state with the row, so calling it
        /// twice gives two separate objects whose collections are parsed twice.
        /// </summary>
        public Ingredient ToDomainObject()
        {
            // Each JSON column follows one pattern: null gives a fresh empty instance, and any
            // other string, including an empty one, goes to FromJson. For example, a null
            // AnalysisValuesJson yields an empty AnalysisValueCollection, while a stored analysis
            // array is parsed into a filled one. The trailing ! only silences the compiler's
            // nullable warning and checks nothing at run time. DescriptionJson,
            // ExtendedDescriptionJson and GhsDescriptionJson all map to MultiLanguageText.
            // GhsLibrariesJson and PushPullFrameworkIngredientsJson both map to
            // EntityIdBlobCollection. The row's Timestamp is not copied, because Ts is set to
            // null.
            return new Ingredient
            {
                Id = Id,
                Code = Code,
                FolderId = FolderId,
                CustomerId = CustomerId,
                ValidFrom = ValidFrom,
                ValidTill = ValidTill,
                CoefficientSetId = CoefficientSetId,
                EquationId = EquationId,
                AnalysisBaseName = AnalysisBaseName,
                Description = DescriptionJson != null
                        ? DescriptionJson!.FromJson<MultiLanguageText>()!
                        : new MultiLanguageText(),
                ExtendedDescription = ExtendedDescriptionJson != null
                        ? ExtendedDescriptionJson!.FromJson<MultiLanguageText>()!
                        : new MultiLanguageText(),
                Analysis = AnalysisValuesJson != null
                        ? AnalysisValuesJson!.FromJson<AnalysisValueCollection>()!
                        : new AnalysisValueCollection(),
                ParameterValues = ParameterValuesJson != null
                        ? ParameterValuesJson!.FromJson<ParameterValueCollection>()!
                        : new ParameterValueCollection(),
                EnzymeTypeName = EnzymeTypeName,
                EnzymeUseIngredientId = EnzymeUseIngredientId,
                EnzymeModels = EnzymeModelsJson != null
                        ? EnzymeModelsJson!.FromJson<IngredientEnzymeModelCollection>()!
                        : new IngredientEnzymeModelCollection(),
                Ts = null,
                CreatedOn = CreatedOn,
                CreatedBy = CreatedBy,
                ModifiedOn = ModifiedOn,
                ModifiedBy = ModifiedBy,
                PriceBaseName = PriceBaseName,
                DryMatterValue = DryMatterValue,
                EnzymeInclusionRate = EnzymeInclusionRate,
                EnzymeInclusionRateNutritionalRaises = EnzymeInclusionRateNutritionalRaiseJson != null
                        ? EnzymeInclusionRateNutritionalRaiseJson!.FromJson<
                                EnzymeInclusionRateNutritionalRaiseCollection>()!
                        : new EnzymeInclusionRateNutritionalRaiseCollection(),
                Sequence = Sequence,
                SampleSelectionValues = SampleSelectionValuesJson != null
                        ? SampleSelectionValuesJson!.FromJson<IngredientSampleSelectionValueCollection>()!
                        : new IngredientSampleSelectionValueCollection(),
                Memo = Memo,
                ReportCustomerId = ReportCustomerId,
                TemplateId = TemplateId,
                LockSiteAnalysis = LockSiteAnalysis,
                LockCustomerAnalysis = LockCustomerAnalysis,
                Declaration = DeclarationJson != null
                        ? DeclarationJson!.FromJson<IngredientDeclarationCollection>()!
                        : new IngredientDeclarationCollection(),
                FixedDeclaration = FixedDeclarationJson != null
                        ? FixedDeclarationJson!.FromJson<IngredientFixedDeclarationCollection>()!
                        : new IngredientFixedDeclarationCollection(),
                Evaporate = Evaporate,
                Water = Water,
                ProductSources = ProductSourceJson != null
                        ? ProductSourceJson!.FromJson<IngredientProductSourceCollection>()!
                        : new IngredientProductSourceCollection(),
                GhsDescription = GhsDescriptionJson != null
                        ? GhsDescriptionJson!.FromJson<MultiLanguageText>()!
                        : new MultiLanguageText(),
                GhsTypeName = GhsTypeName,
                GhsCasValues = GhsCasValuesJson != null
                        ? GhsCasValuesJson!.FromJson<GhsCasValueCollection>()!
                        : new GhsCasValueCollection(),
                GhsPhysicalStateName = GhsPhysicalStateName,
                GhsEgNumber = GhsEgNumber,
                GhsEuIdNumber = GhsEuIdNumber,
                GhsLibraries = GhsLibrariesJson != null
                        ? GhsLibrariesJson!.FromJson<EntityIdBlobCollection>()!
                        : new EntityIdBlobCollection(),
                ArticleId = ArticleId,
                SplitSource = SplitSource,
                PushPullFrameworkId = PushPullFrameworkId,
                RehydrationFactor = RehydrationFactor,
                RehydrationFactorNA = RehydrationFactorNA,
                ReasonForChange = ReasonForChange,
                PushPullFrameworkIngredients = PushPullFrameworkIngredientsJson != null
                        ? PushPullFrameworkIngredientsJson!.FromJson<EntityIdBlobCollection>()!
                        : new EntityIdBlobCollection(),
                AllergenValues = AllergenValuesJson != null
                        ? AllergenValuesJson!.FromJson<AllergensCollection>()!
                        : new AllergensCollection(),
                ClaimValues = ClaimValuesJson != null
                        ? ClaimValuesJson!.FromJson<ClaimsCollection>()!
                        : new ClaimsCollection(),
                StatusId = StatusId,
                MeasureValues = MeasureValuesJson != null
                        ? MeasureValuesJson!.FromJson<MeasuresCollection>()!
                        : new MeasuresCollection(),
                LinkValues = LinkValuesJson != null
                        ? LinkValuesJson!.FromJson<LinkValueCollection>()!
                        : new LinkValueCollection(),
                Scrap = Scrap
            };
        }

        #region IFullRowModel Members

        /// <summary>
        /// Row key; it is copied unchanged into the domain object.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Computed from the class itself, so it can't be set and does not take part in JSON round
        /// trips.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public NorrorelDomainType DomainType => BestmixDomainType.Ingredient;

        /// <summary>
        /// Derived from DomainType on every read and also kept out of JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string DomainTypeName => DomainType.Name;

        /// <summary>
        /// Nullable, so a row may carry no code at all.
        /// </summary>
        public string? Code { get; set; }

        public int FolderId { get; set; }

        public int CustomerId { get; set; }

        public DateTime? ValidFrom { get; set; }

        public DateTime? ValidTill { get; set; }

        public int? CoefficientSetId { get; set; }

        public int? EquationId { get; set; }

        public string? AnalysisBaseName { get; set; }

        public string? DescriptionJson { get; set; }

        public string? ExtendedDescriptionJson { get; set; }

        public string? AnalysisValuesJson { get; set; }

        public string? ParameterValuesJson { get; set; }

        public string? EnzymeTypeName { get; set; }

        public int? EnzymeUseIngredientId { get; set; }

        public string? EnzymeModelsJson { get; set; }

        public byte[]? Timestamp { get; set; }

        /// <summary>
        /// Not nullable, so an unset value stays DateTime.MinValue and is passed on as is.
        /// </summary>
        public DateTime CreatedOn { get; set; }

        public string? CreatedBy { get; set; }

        public DateTime ModifiedOn { get; set; }

        public string? ModifiedBy { get; set; }

        public string? PriceBaseName { get; set; }

        public double? DryMatterValue { get; set; }

        public double? EnzymeInclusionRate { get; set; }

        /// <summary>
        /// Copied into the domain object as its last assignment, even though it sits here between
        /// the enzyme columns.
        /// </summary>
        public double? Scrap { get; set; }

        /// <summary>
        /// JSON text of an EnzymeInclusionRateNutritionalRaiseCollection, feeding
        /// EnzymeInclusionRateNutritionalRaises.
        /// </summary>
        public string? EnzymeInclusionRateNutritionalRaiseJson { get; set; }

        public int? Sequence { get; set; }

        public string? SampleSelectionValuesJson { get; set; }

        public string? Memo { get; set; }

        public int? ReportCustomerId { get; set; }

        /// <summary>
        /// Not nullable, unlike most other id columns, so a missing value shows up as 0.
        /// </summary>
        public int TemplateId { get; set; }

        public bool LockSiteAnalysis { get; set; }

        public bool LockCustomerAnalysis { get; set; }

        public string? DeclarationJson { get; set; }

        public string? FixedDeclarationJson { get; set; }

        public bool Evaporate { get; set; }

        public bool Water { get; set; }

        /// <summary>
        /// JSON text of an IngredientProductSourceCollection, feeding ProductSources.
        /// </summary>
        public string? ProductSourceJson { get; set; }

        public string? GhsDescriptionJson { get; set; }

        public string? GhsTypeName { get; set; }

        public string? GhsCasValuesJson { get; set; }

        public string? GhsPhysicalStateName { get; set; }

        public string? GhsEgNumber { get; set; }

        public string? GhsEuIdNumber { get; set; }

        /// <summary>
        /// JSON text of an EntityIdBlobCollection, feeding GhsLibraries.
        /// </summary>
        public string? GhsLibrariesJson { get; set; }

        public int? ArticleId { get; set; }

        public bool SplitSource { get; set; }

        public int? PushPullFrameworkId { get; set; }

        public double? RehydrationFactor { get; set; }

        public double? RehydrationFactorNA { get; set; }

        public string? ReasonForChange { get; set; }

        /// <summary>
        /// JSON text of an EntityIdBlobCollection, the same type as GhsLibrariesJson.
        /// </summary>
        public string? PushPullFrameworkIngredientsJson { get; set; }

        public string? AllergenValuesJson { get; set; }

        public string? ClaimValuesJson { get; set; }

        public int? StatusId { get; set; }

        public string? MeasureValuesJson { get; set; }

        /// <summary>
        /// JSON text of a LinkValueCollection, feeding LinkValues.
        /// </summary>
        public string? LinkValuesJson { get; set; }

        #endregion IFullRowModel Members
    }
}
