/*
 * Holds the formula's site, customer, version and subtype fields, and the related data, database
 * id and analysis base value that build on them. Each setter returns early when the value is
 * unchanged, then raises change notifications for the property and for the other properties it
 * lists. The getter and setter of FormulaRelatedData work through the base RelatedData member.
 * CloneWithoutRelatedData detaches related data from this formula and its included sub-formulas
 * around the clone call and then restores it. AnalysisBaseValue picks absolute composition,
 * feeding rate or null, and uses the recursive Total for the feeding-rate case.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Validation;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public abstract partial class Formula 
    {
        #region InitializeInternalLists

        /// <summary>
        /// Resets the formula's working state. The included sub-recipe and sub-product collections
        /// are replaced only when the formula is not opened as an included sub-formula. Then the
        /// related data and the report, snapshot and analysis lists are replaced, and the recorded
        /// sub-formula changes are cleared last.
        /// </summary>
        public void InitializeInternalLists()
        {
            // A formula opened as an included sub-formula keeps its existing IncludedSubRecipes
            // and IncludedSubProducts collections.
            if (!IsOpenedAsIncludedSubFormula)
            {
                IncludedSubRecipes = new OverwritableCollection<Recipe>();
                IncludedSubProducts = new OverwritableCollection<Product>();
            }
            // Goes through the FormulaRelatedData setter, so every property that setter lists is
            // notified.
            FormulaRelatedData = new FormulaRelatedData();
            InitializeInternalListsAfterInitialize();
            // Runs after all lists are replaced, so the formula leaves this method with no pending
            // sub-formula changes.
            SubFormulaChanges.RemoveAllChanges();
        }

        /// <summary>
        /// Replaces the report parameter id lists, snapshots, both analysis collections, loading
        /// sheet composition and report data with new empty instances. It can be called on its own;
        /// InitializeInternalLists calls it after setting new related data.
        /// </summary>
        public void InitializeInternalListsAfterInitialize()
        {
            ReportParameterIds = new List<int>();
            ReportInputParameterIds = new List<int>();
            ReportResultParameterIds = new List<int>();
            ReportParameterOnTopIds = new List<int>();
            SnapshotTimes = new List<DateTime?>();
            Snapshots = new List<SnapshotData>();
            BasisAnalysis = new AnalysisValueCollection();
            ConcentrateAnalysis = new AnalysisValueCollection();
            LoadingSheetComposition = new LoadingSheetCompositionRowCollection();
            ReportData = new ReportFormulaData();
        }

        #endregion

        #region CloneFromId

        /// <summary>
        /// DatabaseId reads this value when Id is not positive, so the setter also notifies
        /// DatabaseId.
        /// </summary>
        public int CloneFromId
        {
            get => cloneFromId;
            set
            {
                if (cloneFromId == value)
                {
                    return;
                }

                cloneFromId = value;
                NotifyOfPropertyChange(nameof(DatabaseId));
                NotifyOfPropertyChange(nameof(CloneFromId));
            }
        }

        /// <summary>
        /// Returns Id when it is positive, otherwise CloneFromId. Example: Id 0 and CloneFromId 17
        /// gives 17; Id 5 gives 5 whatever CloneFromId holds; Id 0 and CloneFromId 0 gives 0.
        /// </summary>
        [JsonIgnore]
        public int DatabaseId
        {
            get
            {
                if (Id <= 0)
                {
                    if (CloneFromId == 0)
                    {
                        return 0;
                    }

                    return CloneFromId;
                }

                return Id;
            }
        }

        /// <summary>
        /// Pairs the mapped domain type with DatabaseId, so a formula with no positive Id yields
        /// the CloneFromId value here.
        /// </summary>
        public NorrorelTypedId GetTypedDatabaseId()
        {
            return NorrorelTypedId.Create(GetMappedDomainType(), DatabaseId);
        }

        #endregion

        #region ReportDisplayDomainTypeName

        public string CompositionDisplayTypeNameOverride
        {
            get => compositionDisplayTypeNameOverride;
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so setting null
                // over null raises no notification.
                if (string.Equals(compositionDisplayTypeNameOverride, value))
                {
                    return;
                }

                compositionDisplayTypeNameOverride = value;
                NotifyOfPropertyChange(nameof(CompositionDisplayTypeNameOverride));
            }
        }

        #endregion

        #region HasRemovedMaterials

        public bool HasRemovedMaterials
        {
            get => hasRemovedMaterials;
            set
            {
                if (hasRemovedMaterials == value)
                {
                    return;
                }

                hasRemovedMaterials = value;
                NotifyOfPropertyChange(nameof(HasRemovedMaterials));
            }
        }

        #endregion





        #region FormulaRelatedData

        /// <summary>
        /// Hides the base member with a typed view: the value is stored in RelatedData and cast
        /// back on read. The explicit cast throws if RelatedData holds some other type.
        /// </summary>
        [IgnoreWhenDiffPatching]
        public new FormulaRelatedData FormulaRelatedData
        {
            get => (FormulaRelatedData)RelatedData;
            set
            {
                // The static Equals treats two nulls as equal and otherwise uses the type's own
                // equality.
                if (Equals(FormulaRelatedData, value))
                {
                    return;
                }

                RelatedData = value;
                // The properties notified here read FormulaRelatedData directly or read values
                // that depend on it, such as the template or the site production properties.
                NotifyOfPropertyChange(nameof(ParameterSelectionValues));
                NotifyOfPropertyChange("HasFeedingRate");
                NotifyOfPropertyChange(nameof(PerBaseForAnalysisUnit));
                NotifyOfPropertyChange(nameof(AnalysisBaseValue));
                NotifyOfPropertyChange(nameof(IngredientProductionPropertiesForFormulaSite));
                NotifyOfPropertyChange(nameof(RecipeProductionPropertiesForFormulaSite));
                NotifyOfPropertyChange(nameof(ProductProductionPropertiesForFormulaSite));
                NotifyOfPropertyChange(nameof(CustomerProductionProperties));
                NotifyOfPropertyChange(nameof(FormulaRelatedData));
            }
        }

        #region CloneWithoutRelatedData

        /// <summary>
        /// Clones the formula without the related data of the formula itself or of its included
        /// sub-formulas. It records each reference, sets them to null, clones, and then puts the
        /// same references back, so the caller's instance ends unchanged and the clone carries none
        /// of them.
        /// </summary>
        public override T CloneWithoutRelatedData<T>()
        {
            var oldRelatedData = FormulaRelatedData;
            // ToList materialises the pairs before any value is nulled, so the restore step gets
            // the original references.
            var oldSubFormulaRelatedData = IncludedSubFormulas
                .Select(x => new { RecipeBase = x, RelatedData = x.FormulaRelatedData })
                .ToList();

            FormulaRelatedData = null;
            oldSubFormulaRelatedData.ForEach(x => x.RecipeBase.FormulaRelatedData = null);

            // The cast goes through object because a generic T cannot be cast directly from
            // Formula.
            var result = NorrorelCloner.Clone((T)(object)this, false);

            FormulaRelatedData = oldRelatedData;
            oldSubFormulaRelatedData.ForEach(x => x.RecipeBase.FormulaRelatedData = x.RelatedData);
            return result;
        }

        #endregion

        #region CloneMainFormulaRelatedData

        /// <summary>
        /// Builds related data for this formula from the main formula's related data. It makes a
        /// shallow copy and replaces its three site production property sets with this formula's
        /// own. The result is not assigned here. Both formulas must already have related data.
        /// </summary>
        public FormulaRelatedData CloneMainFormulaRelatedData(Formula mainFormula)
        {
            var clonedRelatedData = mainFormula.FormulaRelatedData.ShallowCopy();
            clonedRelatedData.IngredientProductionPropertiesForFormulaSite = FormulaRelatedData.IngredientProductionPropertiesForFormulaSite;
            clonedRelatedData.RecipeProductionPropertiesForFormulaSite = FormulaRelatedData.RecipeProductionPropertiesForFormulaSite;
            clonedRelatedData.ProductProductionPropertiesForFormulaSite = FormulaRelatedData.ProductProductionPropertiesForFormulaSite;
            return clonedRelatedData;
        }

        #endregion
        #endregion

        #region CanUseProduct
        /// <summary>
        /// True only when the formula is not a product, its template allows products and the
        /// permission set has the products feature. Evaluation stops early, so the template is not
        /// read for a product.
        /// </summary>
        public bool CanUseProduct(IPermissionSet permissionSet)
        {
            return !IsProduct
                && FormulaRelatedData.Template.UseProduct 
                && permissionSet.HasFeature(BestmixFeature.UseProducts);
        }
        #endregion

        #region SetDimension
        /// <summary>
        /// A null dimension requires a null formula dimension; it then clears the dimension and
        /// turns off all three dimension flags. Otherwise it creates a formula dimension when none
        /// is given, checks that the ids match, and copies the three flags from the dimension.
        /// </summary>
        public void SetDimension(FormulaDimension formulaDimension, Dimension dimension)
        {
            if (dimension is null)
            {
                Ensure.That(formulaDimension is null);

                // Calls the one-argument overload with null to detach the current formula
                // dimension.
                SetDimension(null);
                UseDimensionMaterialConstraints = false;
                UseDimensionNutrientConstraints = false;
                UseDimensionParameters = false;
                return;
            }

            // A new formula dimension is created only when the caller passed none, so a given one
            // is reused as it is.
            formulaDimension ??= CreateNewFormulaDimension(dimension.Id);
            Ensure.That(formulaDimension.DimensionId == dimension.Id, "Formula dimension should have correct dimension id.");

            SetDimension(formulaDimension);
            UseDimensionMaterialConstraints = dimension.UseDimensionCompositionConstraints;
            UseDimensionNutrientConstraints = dimension.UseDimensionAnalysisConstraints;
            UseDimensionParameters = dimension.UseDimensionParameters;
        }
        #endregion

        #region ParameterSelectionValues
        /// <summary>
        /// Read from the related template, so it changes whenever FormulaRelatedData is replaced;
        /// that setter notifies it.
        /// </summary>
        [JsonIgnore]
        public IHasParameterSelectionValues ParameterSelectionValues => FormulaRelatedData.FormulaRelatedTemplate;
        #endregion

        #region FeedingRate

        public double? FeedingRate
        {
            get => feedingRate;
            set
            {
                // Nullable.Equals treats null and null as equal and null and a value as different,
                // so clearing a set rate does notify.
                if (Nullable.Equals(feedingRate, value))
                {
                    return;
                }

                feedingRate = value;
                NotifyOfPropertyChange("HasFeedingRate");
                NotifyOfPropertyChange(nameof(PerBaseForAnalysisUnit));
                NotifyOfPropertyChange(nameof(AnalysisBaseValue));
                NotifyOfPropertyChange(nameof(FeedingRate));
            }
        }

        #endregion

        /// <summary>
        /// A feeding rate applies when one is set and the analysis is not entered by hand.
        /// </summary>
        [JsonIgnore]
        public bool HasFeedingRate => FeedingRate.HasValue && !AllowManualAnalysis;

        /// <summary>
        /// True exactly in the case where AnalysisBaseValue returns null: no absolute composition
        /// and no usable feeding rate.
        /// </summary>
        [JsonIgnore]
        public bool PerBaseForAnalysisUnit => !HasAbsoluteComposition && !HasFeedingRate;

        /// <summary>
        /// Absolute composition is checked before the feeding rate. With amounts 60 and 40 and an
        /// evaporation factor of 0.8, the result is 100 / 0.8 = 125. With a feeding rate of 2 and a
        /// Total of 100, the result is 0.02. A Total of zero gives infinity or NaN, not an
        /// exception.
        /// </summary>
        [JsonIgnore]
        public double? AnalysisBaseValue
        {
            get
            {
                double? result;
                if (HasAbsoluteComposition)
                {
                    // Sum over nullable doubles skips null amounts and returns 0 when there are no
                    // rows.
                    result = Composition.Sum(x => x.AmountAbsolute);
                    var denominator = EvaporationFactor;
                    return result / denominator;
                }
                else if (HasFeedingRate)
                {
                    result = FeedingRate;
                    var denominator = Total(this);
                    return result / denominator;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Sums the positive absolute amounts and weights each sub-recipe row by that sub-formula's
        /// own Total, recursively. Example: a plain row of 50 plus a sub-recipe row of 2, whose
        /// sub-formula has rows 30 and 20, gives 50 + 2 × 50 = 150. Rows with null, zero or
        /// negative amounts are skipped.
        /// </summary>
        private double Total(Formula formula)
        {
            double result = 0;

            foreach (var composition in formula.Composition.Where(x => x.AmountAbsolute > 0))
            {
                // Plain materials count at face value.
                double factor = 1;
                if (composition.IsRecipeBase)
                {
                    // The sub-formula is looked up through this instance's GetSubFormula at every
                    // depth of the recursion, not through the formula being totalled.
                    var subFormula = GetSubFormula(composition.MaterialTypedId);
                    factor = Total(subFormula);
                }
                // Value cannot be null here because the filter above keeps only amounts greater
                // than zero.
                result += composition.AmountAbsolute.Value * factor;
            }

            return result;
        }

        /// <summary>
        /// Returns ReferenceNutrientValue unchanged, under a name that matches the other base
        /// properties.
        /// </summary>
        [JsonIgnore]
        public double? ReferenceNutrientBase => ReferenceNutrientValue;

        #region SiteId
        /// <summary>
        /// Third key field, after the two declared elsewhere. The setter notifies every site-based
        /// value shown here, plus DisplayValue and SiteCode.
        /// </summary>
        [ReadOnlyForExistingEntity]
        [DomainKeyField(2)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        public int SiteId
        {
            get => siteId;
            set
            {
                if (siteId == value)
                {
                    return;
                }

                siteId = value;
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(SiteDescription));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(SiteCode));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }
        #endregion


        #region Site
        /// <summary>
        /// Looked up by SiteId on every read and not cached here, so a SiteId change must notify
        /// it.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        [OverviewField(10, new[] { nameof(ListSite.DescriptionOrNoDescription) })]
        [LookupEditField(10, new[] { nameof(ListSite.DescriptionOrNoDescription) })]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        #endregion


        #region SiteDescription
        /// <summary>
        /// Null when no site is found for the current SiteId.
        /// </summary>
        [JsonIgnore]
        [ListviewField(11, ListViewFormatSetting.ToStringOrHtmlRender)]
        public string SiteDescription => Site?.DescriptionOrNoDescription;
        #endregion

        #region CustomerId
        /// <summary>
        /// Key field after SiteId. Many display, report and permission-version properties depend on
        /// the customer, so the setter notifies all of them.
        /// </summary>
        [ReadOnlyForExistingEntity]
        [DomainKeyField(3)]
        [RequiredField]
        [ExcludeForPermissionVersion("General")]
        [AuthorizeValueForVersionExclude(-1, "General")]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        public int CustomerId
        {
            get => customerId;
            set
            {
                if (customerId == value)
                {
                    return;
                }

                customerId = value;
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(Location));
                NotifyOfPropertyChange(nameof(AnimalGroup));
                NotifyOfPropertyChange(nameof(CustomerForReport));
                NotifyOfPropertyChange(nameof(CustomerCode));
                NotifyOfPropertyChange(nameof(HasCustomer));
                NotifyOfPropertyChange(nameof(CustomerPermissionVersionName));
                NotifyOfPropertyChange(nameof(CustomerPermissionVersion));
                NotifyOfPropertyChange(nameof(PermissionVersionName));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }
        #endregion

        #region Customer
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        [LookupEditField(12, new[] { nameof(ListCustomer.DescriptionOrNoDescription) })]
        [OverviewField(12, new[] { nameof(ListCustomer.DescriptionOrNoDescription) })]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

        #endregion


        #region HasCustomer
        /// <summary>
        /// Any id of zero or below counts as no customer.
        /// </summary>
        [JsonIgnore]
        public bool HasCustomer => CustomerId > 0;

        #endregion


        #region Version
        /// <summary>
        /// Last key field. The setter notifies the display, abbreviation and report forms of the
        /// version.
        /// </summary>
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [DomainKeyField(4)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [OverviewField(13)]
        [LookupEditField(12)]
        [FieldToken(nameof(BestmixToken.Field_Version))]
        public int Version
        {
            get => version;
            set
            {
                if (version == value)
                {
                    return;
                }

                version = value;
                NotifyOfPropertyChange(nameof(DisplayVersion));
                NotifyOfPropertyChange(nameof(VersionAbbreviation));
                NotifyOfPropertyChange(nameof(VersionDisplayValue));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(ReportVersion));
                NotifyOfPropertyChange(nameof(ReportVersionValue));
                NotifyOfPropertyChange(nameof(Version));
            }
        }
        #endregion


        #region DisplayVersion
        /// <summary>
        /// Virtual and nullable, so an override can return null; VersionAbbreviation then returns
        /// an empty string.
        /// </summary>
        [JsonIgnore]
        public virtual int? DisplayVersion => Version;

        #endregion


        #region VersionAbbreviation
        /// <summary>
        /// With DisplayVersion 3, the result is the translated abbreviation token followed directly
        /// by 3, with no separator. A null DisplayVersion gives an empty string.
        /// </summary>
        [JsonIgnore]
        public string VersionAbbreviation
        {
            get
            {
                if (!DisplayVersion.HasValue)
                {
                    return string.Empty;
                }
                return $"{BestmixToken.Field_VersionAbbreviation.TokenTranslatedValue}{DisplayVersion}";
            }
        }
        #endregion

        #region ActiveVersion
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_ActiveVersion))]
        public virtual bool ActiveVersion
        {
            get => activeVersion;
            set
            {
                if (activeVersion == value)
                {
                    return;
                }

                activeVersion = value;
                NotifyOfPropertyChange(nameof(ActiveVersion));
            }
        }

        #endregion



        #region VersionInformation
        [DatabaseField]
        [MaxLength(200)]
        [AlwaysAvailableField]
        [RefMapIgnore]
        public virtual MultiLanguageText VersionInformation
        {
            get => versionInformation;
            set
            {
                if (versionInformation == value)
                {
                    return;
                }

                versionInformation = value;
                NotifyOfPropertyChange(nameof(VersionInformationText));
                NotifyOfPropertyChange(nameof(VersionInformation));
            }
        }
        #endregion

        #region VersionInformationText

        /// <summary>
        /// Null when VersionInformation is null; otherwise the text in the current data language.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_VersionInformation))]
        public virtual string VersionInformationText => VersionInformation?.GetCurrentDataLanguageText();

        #endregion

        #region DomainSubTypeName
        /// <summary>
        /// HasAbsoluteComposition, IsPercentual and the analysis base values compare against this
        /// name, so the setter notifies each of them along with the subtype and report type.
        /// </summary>
        public virtual string DomainSubTypeName
        {
            get => domainSubTypeName;
            set
            {
                if (string.Equals(domainSubTypeName, value))
                {
                    return;
                }

                domainSubTypeName = value;
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(ReportFormulaType));
                NotifyOfPropertyChange(nameof(HasAbsoluteComposition));
                NotifyOfPropertyChange(nameof(PerBaseForAnalysisUnit));
                NotifyOfPropertyChange(nameof(AnalysisBaseValue));
                NotifyOfPropertyChange(nameof(IsPercentual));
                NotifyOfPropertyChange(nameof(RecalculateTotalTo100Percent));
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }
        #endregion

        #region DomainSubType
        /// <summary>
        /// Resolved from the name on every read, so it stays in step with DomainSubTypeName.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Type))]
        [OverviewField(12)]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        #endregion

        #region DomainSubTypeShort
        [JsonIgnore]
        public virtual string DomainSubTypeShort { get; }

        #endregion

        #region MaterialTypeName

        /// <summary>
        /// Taken from the typed id's domain type name, not from the subtype.
        /// </summary>
        [JsonIgnore]
        public string MaterialTypeName => GetTypedId().DomainTypeName;

        #endregion


        #region ReportFormulaType
        /// <summary>
        /// Reads the subtype's translate token with no null check on DomainSubType.
        /// </summary>
        [JsonIgnore]
        public string ReportFormulaType => DomainSubType.TranslateToken.TokenTranslatedValue;

        #endregion



        #region TemplateConstrainedFormulaId

        public int? TemplateConstrainedFormulaId
        {
            get => templateConstrainedFormulaId;
            set
            {
                // Lifted comparison on int? treats two nulls as equal and null and a number as
                // different.
                if (templateConstrainedFormulaId == value)
                {
                    return;
                }

                templateConstrainedFormulaId = value;
                NotifyOfPropertyChange(nameof(TemplateConstrainedFormulaId));
            }
        }
        #endregion



        #region HasAbsoluteComposition
        /// <summary>
        /// A percentual ration counts as absolute when TotalWeight has a value, so it can be both
        /// percentual and absolute. Absolute rations and absolute recipes always count as absolute.
        /// </summary>
        [JsonIgnore]
        public bool HasAbsoluteComposition => DomainSubTypeName == BestmixRationSubType.AbsoluteRation.Name
                                           || DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name
                                           || (DomainSubTypeName == BestmixRationSubType.PercentualRation.Name && TotalWeight.HasValue);
        #endregion

        #region IsPercentual
        /// <summary>
        /// True for both the percentual recipe and the percentual ration; it overlaps with
        /// HasAbsoluteComposition as described there.
        /// </summary>
        [JsonIgnore]
        public bool IsPercentual => DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name
                                  || DomainSubTypeName == BestmixRationSubType.PercentualRation.Name;

        #endregion


        #region LocationCode
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Location))]
        public string LocationCode
        {
            get => locationCode;
            set
            {
                if (string.Equals(locationCode, value))
                {
                    return;
                }

                locationCode = value;
                // Location is derived from this code and from the customer, so both setters notify
                // it.
                NotifyOfPropertyChange(nameof(Location));
                NotifyOfPropertyChange(nameof(LocationCode));
            }
        }
        #endregion

        #region AnimalGroupCode
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_AnimalGroup))]
        public string AnimalGroupCode
        {
            get => animalGroupCode;
            set
            {
                if (string.Equals(animalGroupCode, value))
                {
                    return;
                }

                animalGroupCode = value;
                // AnimalGroup is also notified from CustomerId, because it depends on both values.
                NotifyOfPropertyChange(nameof(AnimalGroup));
                NotifyOfPropertyChange(nameof(AnimalGroupCode));
            }
        }
        #endregion

        #region AnimalTypeId
        [DatabaseField]
        [RequiredField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_AnimalType))]
        public int AnimalTypeId
        {
            get => animalTypeId;
            set
            {
                if (animalTypeId == value)
                {
                    return;
                }

                animalTypeId = value;
                // AnimalType and AnimalTypeCode are resolved from this id, so they are notified
                // before the id itself.
                NotifyOfPropertyChange(nameof(AnimalType));
                NotifyOfPropertyChange(nameof(AnimalTypeCode));
                NotifyOfPropertyChange(nameof(AnimalTypeId));
            }
        }
        #endregion
    }
}
