using System;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.FlashReport
{
    /// <summary>
    /// Report line for one material in a recipe composition. Every setter returns early when the
    /// value is unchanged, so listeners only see real changes. A setter also raises change
    /// notifications for the read-only properties computed from it. Properties marked JsonIgnore
    /// are always recomputed from the stored fields, so only the stored fields take part in JSON
    /// serialization.
    /// </summary>
    public class FlashReportCompositionDto : OverwritableObjectWithListObjects, IHasIngredientOverlayDescription, IMetaModelObject
    {
        #region Privates

        private int recipeId;
        private int materialId;
        private string materialTypeName;
        private int? subRecipeId;
        private int? productMasterId;
        private int ingredientId;
        private int? subProductId;
        private int? productIdAtSave;
        private string ingredientOverlayDescription;
        private double? percentage;
        private string compositionDisplayTypeName;
        private double? visualBatch;
        private double? ingoingWeight;
        private double? visualIngoingWeight;
        private string constraintTypeName;
        private bool use;
        private double? minimum;
        private double? visualMinimum;
        private double? maximum;
        private double? visualMaximum;
        private double? lowerLimit;
        private double? visualLowerLimit;
        private double? upperLimit;
        private double? visualUpperLimit;
        private int? limitTypeId;
        private double? rootMinimum;
        private double? visualRootMinimum;
        private double? rootMaximum;
        private double? visualRootMaximum;
        private double? price;
        private double? visualPrice;
        private int? sensitivityCurrencyId;
        private double? costUnit;
        private double? visualCostUnit;
        private double? costFrom;
        private double? visualCostFrom;
        private double? costTill;
        private double? visualCostTill;
        private double? lowerPrice;
        private double? visualLowerPrice;
        private double? upperPrice;
        private double? visualUpperPrice;
        private double? newPercentage;
        private double? visualNewBatch;
        private int sequence;

#endregion

        #region Publics

        #region EntityProperties

        /// <summary>
        /// Gets or set the RecipeId of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public int RecipeId
        {
            get => recipeId;
            set
            {
                // The early return keeps repeated assignments of the same id from raising events.
                if ( recipeId == value ) return;
                recipeId = value;
                NotifyOfPropertyChange(nameof(RecipeId));
            }
        }

        /// <summary>
        /// Gets or set the MaterialId of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public int MaterialId
        {
            get => materialId;
            set
            {
                if ( materialId == value ) return;
                materialId = value;
                // Code, descriptions, customer, site and folder all go through the Material
                // lookup, which uses MaterialId. Each of them must be notified here, because their
                // own getters have no setter to raise the event. "Material" and "MaterialCode" are
                // passed as literal strings rather than nameof, so renaming either property needs
                // these strings updated too.
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("MaterialCode");
                NotifyOfPropertyChange(nameof(Code));
                NotifyOfPropertyChange(nameof(ReportMaterialDescription));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(ReportMaterialExtendedDescription));
                NotifyOfPropertyChange(nameof(ExtendedDescription));
                NotifyOfPropertyChange(nameof(MaterialCustomer));
                NotifyOfPropertyChange(nameof(MaterialSite));
                NotifyOfPropertyChange(nameof(MaterialFolder));
                NotifyOfPropertyChange(nameof(MaterialId));
            }
        }

        /// <summary>
        /// Gets or set the MaterialTypeName of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public string MaterialTypeName
        {
            get => materialTypeName;
            set
            {
                // string.Equals with two strings compares ordinally. Two nulls count as equal, so
                // assigning null twice raises nothing.
                if ( string.Equals( materialTypeName, value ) ) return;
                materialTypeName = value;
                // MaterialTypeName chooses the domain type used in the Material lookup and decides
                // IsIngredient. So it invalidates the same set of lookup-based properties as
                // MaterialId, plus the two type properties.
                NotifyOfPropertyChange(nameof(IsIngredient));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("MaterialCode");
                NotifyOfPropertyChange(nameof(Code));
                NotifyOfPropertyChange(nameof(ReportMaterialDescription));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(ReportMaterialExtendedDescription));
                NotifyOfPropertyChange(nameof(ExtendedDescription));
                NotifyOfPropertyChange(nameof(MaterialCustomer));
                NotifyOfPropertyChange(nameof(MaterialSite));
                NotifyOfPropertyChange(nameof(MaterialFolder));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Gets or set the SubRecipeId of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public int? SubRecipeId
        {
            get => subRecipeId;
            set
            {
                // Nullable.Equals treats two nulls as equal and null as different from 0. Changing
                // from null to 0 therefore still notifies.
                if ( Nullable.Equals( subRecipeId, value ) ) return;
                subRecipeId = value;
                NotifyOfPropertyChange(nameof(SubRecipeId));
            }
        }

        /// <summary>
        /// Gets or set the ProductMasterId of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public int? ProductMasterId
        {
            get => productMasterId;
            set
            {
                if ( Nullable.Equals( productMasterId, value ) ) return;
                productMasterId = value;
                NotifyOfPropertyChange(nameof(ProductMasterId));
            }
        }

        /// <summary>
        /// Gets or set the IngredientId of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public int IngredientId
        {
            get => ingredientId;
            set
            {
                if ( ingredientId == value ) return;
                ingredientId = value;
                NotifyOfPropertyChange(nameof(IngredientId));
            }
        }

        /// <summary>
        /// Gets or set the SubProductId of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public int? SubProductId
        {
            get => subProductId;
            set
            {
                if ( Nullable.Equals( subProductId, value ) ) return;
                subProductId = value;
                NotifyOfPropertyChange(nameof(SubProductId));
            }
        }

        /// <summary>
        /// Gets or set the ProductIdAtSave of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public int? ProductIdAtSave
        {
            get => productIdAtSave;
            set
            {
                if ( Nullable.Equals( productIdAtSave, value ) ) return;
                productIdAtSave = value;
                NotifyOfPropertyChange(nameof(ProductIdAtSave));
            }
        }

#endregion

        #region Properties

        /// <summary>
        /// Gets or set the IsIngredient of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        [JsonIgnore]
        public bool IsIngredient
        {
            // Compares the type name with the ingredient type's name. A null MaterialTypeName
            // gives false.
            get => MaterialTypeName == BestmixDomainType.Ingredient.Name;
        }

        /// <summary>
        /// Gets or set the MaterialType of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType
        {
            // Recomputed from MaterialTypeName on every read. It is notified from that property's
            // setter.
            get => NorrorelDomainType.GetByName(MaterialTypeName);
        }

        /// <summary>
        /// Gets or set the Material of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material
        {
            get
            {
                // The lookup is keyed by both type and id. If the object found does not implement
                // IMaterial, the result is null, and every property built on Material then yields
                // null as well.
                var obj = GetListObject(MaterialType, MaterialId);
                return obj as IMaterial;
            }
        }

        /// <summary>
        /// Gets or set the MaterialCode of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        [JsonIgnore]
        public string MaterialCode
        {
            get => ( Material as IHasCode )?.Code;
        }

        /// <summary>
        /// Gets or set the ReportMaterialDescription of the <see cref="FlashReportCompositionDto"/> object that
        /// represents the current object.
        /// </summary>
        [JsonIgnore]
        public IMultiLanguageTextRead ReportMaterialDescription
        {
            get
            {
                // An overlay text replaces the material's own description only when the line is an
                // ingredient and the overlay is not blank. For example, a non-ingredient with
                // overlay "Salt mix" still shows the material description. An ingredient whose
                // overlay is "   " also falls back to the material description.
                if ( MaterialTypeName != BestmixDomainType.Ingredient.Name ||
                     string.IsNullOrWhiteSpace( IngredientOverlayDescription ) )
                    return ( Material as IHasDescription )?.Description;
                // The overlay is a single plain string, so it is wrapped as language-independent
                // text and shows the same in every data language.
                IMultiLanguageTextRead description =
                    new LanguageIndependentMultiLanguageTextRead( IngredientOverlayDescription );
                return description;
            }
        }

        /// <summary>
        /// Gets or set the IngredientOverlayDescription of the <see cref="FlashReportCompositionDto"/> object that
        /// represents the current object.
        /// </summary>
        public string IngredientOverlayDescription
        {
            get => ingredientOverlayDescription;
            set
            {
                if ( string.Equals( ingredientOverlayDescription, value ) ) return;
                ingredientOverlayDescription = value;
                // The overlay only feeds the description pair. Code and extended description come
                // from the material alone, so they are not notified here.
                NotifyOfPropertyChange(nameof(ReportMaterialDescription));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(IngredientOverlayDescription));
            }
        }

        /// <summary>
        /// Gets or set the ReportMaterialExtendedDescription of the <see cref="FlashReportCompositionDto"/> object that
        /// represents the current object.
        /// </summary>
        [JsonIgnore]
        public IMultiLanguageTextRead ReportMaterialExtendedDescription
        {
            get => ( Material as IHasExtendedDescription )?.ExtendedDescription;
        }

        /// <summary>
        /// Gets or set the MaterialCustomer of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        [JsonIgnore]
        public ListCustomer MaterialCustomer
        {
            // Customer, site and folder depend on the material's ids, not on fields of this line.
            // That is why their change events come from the MaterialId and MaterialTypeName
            // setters. A material lacking the relevant interface passes a null id.
            get => GetListObject<ListCustomer>( ( Material as IHasCustomer )?.CustomerId, true );
        }

        /// <summary>
        /// Gets or set the MaterialSite of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        [JsonIgnore]
        public ListSite MaterialSite
        {
            get => GetListObject<ListSite>( ( Material as IHasSite )?.SiteId, true );
        }

        /// <summary>
        /// Gets or set the MaterialFolder of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        [JsonIgnore]
        public ListFolder MaterialFolder
        {
            get => GetListObject<ListFolder>( ( Material as IHasFolder )?.FolderId, true );
        }

        /// <summary>
        /// Gets or set the Percentage of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public double? Percentage
        {
            get => percentage;
            set
            {
                if ( Nullable.Equals( percentage, value ) ) return;
                percentage = value;
                // VisualPercentage, VisualAmount and Amount are all computed from Percentage, so
                // each is notified when it changes.
                NotifyOfPropertyChange(nameof(VisualPercentage));
                NotifyOfPropertyChange(nameof(VisualAmount));
                NotifyOfPropertyChange(nameof(Amount));
                NotifyOfPropertyChange(nameof(Percentage));
            }
        }

        /// <summary>
        /// Gets or set the VisualPercentage of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        [JsonIgnore]
        public double? VisualPercentage
        {
            get
            {
                // Percentage is held as a fraction and shown multiplied by 100. For example, 0.125
                // shows as 12.5. A null percentage stays null rather than becoming 0.
                if ( Percentage == null )
                    return null;
                {
                    double? x = Percentage;
                    
                    return x != null 
                        ? x.Value * 100 
                        : (double?)null;
                }

            }
        }

        /// <summary>
        /// Gets or set the VisualAmount of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public double? VisualAmount
        {
            // Only the in-percent display type shows the percentage. Any other name, including
            // null, shows the stored VisualBatch instead.
            get => CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name
                ? VisualPercentage
                : VisualBatch;
        }

        /// <summary>
        /// Gets or set the CompositionDisplayTypeName of the <see cref="FlashReportCompositionDto"/> object that
        /// represents the current object.
        /// </summary>
        public string CompositionDisplayTypeName
        {
            get => compositionDisplayTypeName;
            set
            {
                if ( string.Equals( compositionDisplayTypeName, value ) ) return;
                compositionDisplayTypeName = value;
                // Switching the display type flips VisualAmount between the percentage and the
                // batch, so VisualAmount must be re-read.
                NotifyOfPropertyChange(nameof(VisualAmount));
                NotifyOfPropertyChange(nameof(CompositionDisplayTypeName));
            }
        }

        /// <summary>
        /// Gets or set the VisualBatch of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public double? VisualBatch
        {
            get => visualBatch;
            set
            {
                if ( Nullable.Equals( visualBatch, value ) ) return;
                visualBatch = value;
                // VisualAmount returns this batch value whenever the display is not in percent, so
                // it is notified together with the batch.
                NotifyOfPropertyChange(nameof(VisualAmount));
                NotifyOfPropertyChange(nameof(VisualBatch));
            }
        }

        /// <summary>
        /// Gets or set the IngoingWeight of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public double? IngoingWeight
        {
            get => ingoingWeight;
            set
            {
                if ( Nullable.Equals( ingoingWeight, value ) ) return;
                // IngoingWeight and VisualIngoingWeight are independent fields with no conversion
                // between them.
                ingoingWeight = value;
                NotifyOfPropertyChange(nameof(IngoingWeight));
            }
        }

        /// <summary>
        /// Gets or set the VisualIngoingWeight of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public double? VisualIngoingWeight
        {
            get => visualIngoingWeight;
            set
            {
                if ( Nullable.Equals( visualIngoingWeight, value ) ) return;
                visualIngoingWeight = value;
                NotifyOfPropertyChange(nameof(VisualIngoingWeight));
            }
        }

        /// <summary>
        /// Gets or set the ConstraintTypeName of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public string ConstraintTypeName
        {
            get => constraintTypeName;
            set
            {
                if ( string.Equals( constraintTypeName, value ) ) return;
                constraintTypeName = value;
                // ConstraintType is resolved by name on every read, so it must be notified
                // whenever the name changes.
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        /// <summary>
        /// Gets or set the ConstraintType of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType
        {
            // Not stored; reflects the current ConstraintTypeName each time it is read.
            get => BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName);
        }

        /// <summary>
        /// Gets or set the Use of the <see cref="FlashReportCompositionDto"/> object that represents the current object.
        /// </summary>
        public bool Use
        {
            get => use;
            set
            {
                // Use is a plain flag. No computed property here depends on it.
                if ( use == value ) return;
                use = value;
                NotifyOfPropertyChange(nameof(Use));
            }
        }

        /// <summary>
        /// Gets or set the Minimum of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public double? Minimum
        {
            get => minimum;
            set
            {
                if ( Nullable.Equals( minimum, value ) ) return;
                minimum = value;
                NotifyOfPropertyChange(nameof(Minimum));
            }
        }

        /// <summary>
        /// Gets or set the VisualMinimum of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public double? VisualMinimum
        {
            // Each Visual value is a separate stored field. Setting Minimum does not recompute
            // VisualMinimum, and the reverse is also true, so whoever fills the line must set
            // both. The same holds for all the other raw and visual pairs in this class.
            get => visualMinimum;
            set
            {
                if ( Nullable.Equals( visualMinimum, value ) ) return;
                visualMinimum = value;
                NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }

        /// <summary>
        /// Gets or set the Maximum of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public double? Maximum
        {
            get => maximum;
            set
            {
                if ( Nullable.Equals( maximum, value ) ) return;
                maximum = value;
                NotifyOfPropertyChange(nameof(Maximum));
            }
        }

        /// <summary>
        /// Gets or set the VisualMaximum of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public double? VisualMaximum
        {
            get => visualMaximum;
            set
            {
                if ( Nullable.Equals( visualMaximum, value ) ) return;
                visualMaximum = value;
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }

        /// <summary>
        /// Gets or set the LowerLimit of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public double? LowerLimit
        {
            get => lowerLimit;
            set
            {
                if ( Nullable.Equals( lowerLimit, value ) ) return;
                lowerLimit = value;
                NotifyOfPropertyChange(nameof(LowerLimit));
            }
        }

        /// <summary>
        /// Gets or set the VisualLowerLimit of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public double? VisualLowerLimit
        {
            get => visualLowerLimit;
            set
            {
                if ( Nullable.Equals( visualLowerLimit, value ) ) return;
                visualLowerLimit = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimit));
            }
        }

        /// <summary>
        /// Gets or set the UpperLimit of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public double? UpperLimit
        {
            get => upperLimit;
            set
            {
                if ( Nullable.Equals( upperLimit, value ) ) return;
                upperLimit = value;
                NotifyOfPropertyChange(nameof(UpperLimit));
            }
        }

        /// <summary>
        /// Gets or set the VisualUpperLimit of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public double? VisualUpperLimit
        {
            get => visualUpperLimit;
            set
            {
                if ( Nullable.Equals( visualUpperLimit, value ) ) return;
                visualUpperLimit = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimit));
            }
        }

        /// <summary>
        /// Gets or set the LimitTypeId of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public int? LimitTypeId
        {
            get => limitTypeId;
            set
            {
                // LimitTypeId is kept as a raw id. No lookup property here is built on it.
                if ( Nullable.Equals( limitTypeId, value ) ) return;
                limitTypeId = value;
                NotifyOfPropertyChange(nameof(LimitTypeId));
            }
        }

        /// <summary>
        /// Gets or set the RootMinimum of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public double? RootMinimum
        {
            get => rootMinimum;
            set
            {
                if ( Nullable.Equals( rootMinimum, value ) ) return;
                rootMinimum = value;
                NotifyOfPropertyChange(nameof(RootMinimum));
            }
        }

        /// <summary>
        /// Gets or set the VisualRootMinimum of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public double? VisualRootMinimum
        {
            get => visualRootMinimum;
            set
            {
                if ( Nullable.Equals( visualRootMinimum, value ) ) return;
                visualRootMinimum = value;
                NotifyOfPropertyChange(nameof(VisualRootMinimum));
            }
        }

        /// <summary>
        /// Gets or set the RootMaximum of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public double? RootMaximum
        {
            get => rootMaximum;
            set
            {
                if ( Nullable.Equals( rootMaximum, value ) ) return;
                rootMaximum = value;
                NotifyOfPropertyChange(nameof(RootMaximum));
            }
        }

        /// <summary>
        /// Gets or set the VisualRootMaximum of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public double? VisualRootMaximum
        {
            get => visualRootMaximum;
            set
            {
                if ( Nullable.Equals( visualRootMaximum, value ) ) return;
                visualRootMaximum = value;
                NotifyOfPropertyChange(nameof(VisualRootMaximum));
            }
        }

        /// <summary>
        /// Gets or set the Price of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public double? Price
        {
            get => price;
            set
            {
                if ( Nullable.Equals( price, value ) ) return;
                price = value;
                NotifyOfPropertyChange(nameof(Price));
            }
        }

        /// <summary>
        /// Gets or set the VisualPrice of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public double? VisualPrice
        {
            get => visualPrice;
            set
            {
                if ( Nullable.Equals( visualPrice, value ) ) return;
                visualPrice = value;
                NotifyOfPropertyChange(nameof(VisualPrice));
            }
        }

        /// <summary>
        /// Gets or set the SensitivityCurrencyId of the <see cref="FlashReportCompositionDto"/> object that represents
        /// the current object.
        /// </summary>
        public int? SensitivityCurrencyId
        {
            get => sensitivityCurrencyId;
            set
            {
                if ( Nullable.Equals( sensitivityCurrencyId, value ) ) return;
                sensitivityCurrencyId = value;
                // SensitivityCurrency is looked up from this id, so it is notified along with the
                // id.
                NotifyOfPropertyChange(nameof(SensitivityCurrency));
                NotifyOfPropertyChange(nameof(SensitivityCurrencyId));
            }
        }

        /// <summary>
        /// Gets or set the SensitivityCurrency of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        [JsonIgnore]
        public ListUnit SensitivityCurrency
        {
            // The currency is resolved on every read from the current id. A null id is passed
            // straight through to the lookup.
            get => GetListObject<ListUnit>( SensitivityCurrencyId, true );
        }

        /// <summary>
        /// Gets or set the CostUnit of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public double? CostUnit
        {
            get => costUnit;
            set
            {
                if ( Nullable.Equals( costUnit, value ) ) return;
                costUnit = value;
                NotifyOfPropertyChange(nameof(CostUnit));
            }
        }

        /// <summary>
        /// Gets or set the VisualCostUnit of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public double? VisualCostUnit
        {
            get => visualCostUnit;
            set
            {
                if ( Nullable.Equals( visualCostUnit, value ) ) return;
                visualCostUnit = value;
                NotifyOfPropertyChange(nameof(VisualCostUnit));
            }
        }

        /// <summary>
        /// Gets or set the CostFrom of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public double? CostFrom
        {
            get => costFrom;
            set
            {
                if ( Nullable.Equals( costFrom, value ) ) return;
                costFrom = value;
                NotifyOfPropertyChange(nameof(CostFrom));
            }
        }

        /// <summary>
        /// Gets or set the VisualCostFrom of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public double? VisualCostFrom
        {
            get => visualCostFrom;
            set
            {
                if ( Nullable.Equals( visualCostFrom, value ) ) return;
                visualCostFrom = value;
                NotifyOfPropertyChange(nameof(VisualCostFrom));
            }
        }

        /// <summary>
        /// Gets or set the CostTill of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public double? CostTill
        {
            get => costTill;
            set
            {
                if ( Nullable.Equals( costTill, value ) ) return;
                costTill = value;
                NotifyOfPropertyChange(nameof(CostTill));
            }
        }

        /// <summary>
        /// Gets or set the VisualCostTill of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public double? VisualCostTill
        {
            get => visualCostTill;
            set
            {
                if ( Nullable.Equals( visualCostTill, value ) ) return;
                visualCostTill = value;
                NotifyOfPropertyChange(nameof(VisualCostTill));
            }
        }

        /// <summary>
        /// Gets or set the LowerPrice of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public double? LowerPrice
        {
            get => lowerPrice;
            set
            {
                if ( Nullable.Equals( lowerPrice, value ) ) return;
                lowerPrice = value;
                NotifyOfPropertyChange(nameof(LowerPrice));
            }
        }

        /// <summary>
        /// Gets or set the VisualLowerPrice of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public double? VisualLowerPrice
        {
            get => visualLowerPrice;
            set
            {
                if ( Nullable.Equals( visualLowerPrice, value ) ) return;
                visualLowerPrice = value;
                NotifyOfPropertyChange(nameof(VisualLowerPrice));
            }
        }

        /// <summary>
        /// Gets or set the UpperPrice of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public double? UpperPrice
        {
            get => upperPrice;
            set
            {
                if ( Nullable.Equals( upperPrice, value ) ) return;
                upperPrice = value;
                NotifyOfPropertyChange(nameof(UpperPrice));
            }
        }

        /// <summary>
        /// Gets or set the VisualUpperPrice of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public double? VisualUpperPrice
        {
            get => visualUpperPrice;
            set
            {
                if ( Nullable.Equals( visualUpperPrice, value ) ) return;
                visualUpperPrice = value;
                NotifyOfPropertyChange(nameof(VisualUpperPrice));
            }
        }

        /// <summary>
        /// Gets or set the NewPercentage of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public double? NewPercentage
        {
            get => newPercentage;
            set
            {
                if ( Nullable.Equals( newPercentage, value ) ) return;
                newPercentage = value;
                // VisualNewPercentage has no backing field, so this setter is the only place that
                // tells listeners its value changed.
                NotifyOfPropertyChange(nameof(VisualNewPercentage));
                NotifyOfPropertyChange(nameof(NewPercentage));
            }
        }

        /// <summary>
        /// Gets or set the VisualNewPercentage of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        [JsonIgnore]
        public double? VisualNewPercentage
        {
            get
            {
                double? value = NewPercentage;
                const double hundredth = 100;
                // NewPercentage uses the same fraction-to-percent scaling as VisualPercentage. For
                // example, 0.4 shows as 40, and null stays null.
                return value != null
                    ? value.GetValueOrDefault() * hundredth 
                    : (double?)null;
            }
        }

        /// <summary>
        /// Gets or set the VisualNewBatch of the <see cref="FlashReportCompositionDto"/> object that represents the
        /// current object.
        /// </summary>
        public double? VisualNewBatch
        {
            get => visualNewBatch;
            set
            {
                // VisualNewBatch is stored on its own and is not derived from NewPercentage.
                // Setting one never updates the other.
                if ( Nullable.Equals( visualNewBatch, value ) ) return;
                visualNewBatch = value;
                NotifyOfPropertyChange(nameof(VisualNewBatch));
            }
        }

#endregion

        #region ReadonlyProperties

        /// <summary>
        /// Gets or set the Code of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        [JsonIgnore]
        public string Code
        {
            // Same value as MaterialCode; exposed under a shorter name for the report.
            get => MaterialCode;
        }

        /// <summary>
        /// Gets or set the Description of the <see cref="FlashReportCompositionDto"/> object that
        /// represents the current object.
        /// </summary>
        [JsonIgnore]
        public string Description
        {
            // Follows ReportMaterialDescription. It is notified from the setters of MaterialId,
            // MaterialTypeName and IngredientOverlayDescription.
            get => ReportMaterialDescription.GetCurrentDataLanguageText();
        }

        /// <summary>
        /// Gets or set the ExtendedDescription of the <see cref="FlashReportCompositionDto"/> object that
        /// represents the current object.
        /// </summary>
        [JsonIgnore]
        public string ExtendedDescription
        {
            // Follows the material's extended description. The overlay never affects it.
            get => ReportMaterialExtendedDescription.GetCurrentDataLanguageText();
        }

        /// <summary>
        /// Gets or set the Amount of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        [JsonIgnore]
        public double? Amount
        {
            // Amount is the raw fractional percentage, not the visual value. It is never scaled by
            // 100 and does not depend on the display type. For example, 0.125 stays 0.125.
            get => Percentage;
        }

#endregion

        /// <summary>
        /// Gets or set the Sequence of the <see cref="FlashReportCompositionDto"/> object that represents the current
        /// object.
        /// </summary>
        public int Sequence
        {
            get => sequence;
            set
            {
                // Sequence only fixes the line's position. Changing it affects no other property.
                if ( sequence == value ) return;
                sequence = value;
                NotifyOfPropertyChange(nameof(Sequence));
            }
        }

#endregion
    }
}
