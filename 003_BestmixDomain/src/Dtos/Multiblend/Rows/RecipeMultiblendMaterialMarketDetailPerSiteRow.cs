/*
 * Holds one material's market constraint figures for one site, and optionally one dimension, in a
 * multiblend recipe view, and raises a property-change notice from every setter so bound views
 * refresh. The constructor fixes site and dimension. SetMaterialMarketConstraint then fills in
 * identity, use flag, consumption, limits and cost figures and classifies the material type, while
 * SetPriceData and SetAvailability add price and availability details. Derived properties such as
 * DomainKey, MaterialTypedId, the availability image, the tooltip and VisualConsumptionDiff are
 * recomputed on every get, so each setter also notifies the derived names that read its value.
 * Setters return early when the value is unchanged, and they compare strings ignoring case.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
   /// <summary>
   /// <see cref="RecipeMultiblendMaterialDetailPerSiteRow"/> A class for the <see cref="RecipeMultiblendMaterialDetailPerSiteRow"/> Material Site Row.
   /// </summary>
   public class RecipeMultiblendMaterialMarketDetailPerSiteRow : OverwritableObjectWithListObjects, IMaterialsDetailPerSiteRow, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor, IMultiblendMaterialRowWithPriceData, IHasMultiblendMaterialPriceDecoration, IHasSiteId
   {
      /// <summary>
      /// Backing fields for the notifying properties below. Assigning one directly skips both its
      /// own change notice and the notices for the derived properties that its setter raises.
      /// </summary>
      private bool materialAvailabilityEnabled;
      private string materialAvailabilityName;
      private bool isFromAvailabilityOverlay;
      private int materialId;
      private string materialTypeName;
      private int siteId;
      private string site;
      private int dimensionId;
      private string dimension;
      /// <summary>
      /// The visual figures are nullable, and null means no value. C# lifted arithmetic turns any
      /// difference that involves a null into null.
      /// </summary>
      private double? visualConsumption;
      private double? visualPurchased;
      private double? visualProductConsumption;
      private double? visualProductConsumptionDiff;
      private double? visualPreviousSolutionConsumption;
      private bool use;
      private double? visualMinimum;
      private double? visualMaximum;
      private double? visualCostPerUnit;
      private double? visualFrom;
      private double? visualTill;
      private double? visualLowerPrice;
      private double? visualUpperPrice;
      private double? visualPrice;
      private bool isPriceOverlay;
      private bool isPriceDefault;
      private bool isPriceReadOnly;
      private int? ingredientPriceSiteId;
      private int? ingredientPriceCustomerId;
      private string ingredientPriceSite;
      private string ingredientPriceCustomer;
      private bool isIngredient;
      private bool isRecipe;
      private bool isRecipeBase;
      private bool isProduct;
      private string error;
      private NorrorelColor rowColor;
      private NorrorelColor alternateRowColor;

      /// <summary>
      /// Default constructor for serialization.
      /// </summary>
      [JsonConstructor]
      public RecipeMultiblendMaterialMarketDetailPerSiteRow()
      {
      }

      /// <summary>
      /// The site must not be null, because its Id and description are read without a check. A null
      /// dimension leaves DimensionId at 0, which DomainKey treats as no dimension, and leaves
      /// Dimension null and DimensionSequence 0.
      /// </summary>
      public RecipeMultiblendMaterialMarketDetailPerSiteRow(ListSite site, ListDimension dimension, int dimensionSequence)
      {
         SiteId = site.Id;
         Site = site.DescriptionOrNoDescription;
         if (dimension == null)
         {
            // On a new instance the field is already 0, so the setter returns early without a
            // notice. The 0 is the marker DomainKey tests.
            DimensionId = 0;
         }
         else
         {
            DimensionId = dimension.Id;
            Dimension = dimension.DescriptionOrNoDescription;
            // DimensionSequence is a get-only auto-property, so it can be set only here. The
            // parameterless constructor leaves it at 0.
            this.DimensionSequence = dimensionSequence;
         }
      }
      #region implemented abstract members of OverwritableObject

      public string DomainKey
      {
         get
         {
            // Picks between two key forms on DimensionId. For example, material 12 at site 5 with
            // DimensionId 0 gives CreateDomainKey(12, typeName, 5), and with DimensionId 3 it
            // gives CreateDomainKey(12, typeName, 5, 3). MaterialTypedId is rebuilt from
            // MaterialTypeName and MaterialId on each access.
            return DimensionId == 0 ? CreateDomainKey(this.MaterialTypedId.Id, this.MaterialTypedId.DomainTypeName, this.SiteId) : CreateDomainKey(this.MaterialTypedId.Id, this.MaterialTypedId.DomainTypeName, this.SiteId, DimensionId);
         }
      }
      #endregion

      /// <summary>
      /// Whether an availability is enabled on the material.
      /// </summary>
      public bool MaterialAvailabilityEnabled
      {
         get { return materialAvailabilityEnabled; }
         set
         {
            // Skipping unchanged values keeps repeated assignments from firing notices and
            // refreshing bound views.
            if (materialAvailabilityEnabled == value)
            {
               return;
            }

            materialAvailabilityEnabled = value;
            // AvailabilityImage and MaterialAvailabilityImage are computed from this flag, so they
            // are notified along with the flag itself.
            NotifyOfPropertyChange(nameof(AvailabilityImage));
            NotifyOfPropertyChange(nameof(MaterialAvailabilityImage));
            NotifyOfPropertyChange(nameof(MaterialAvailabilityEnabled));
         }
      }

      /// <summary>
      /// The Material availability name.
      /// </summary>
      public string MaterialAvailabilityName
      {
         get => materialAvailabilityName;
         set
         {
            // Because the comparison ignores case, a value that differs only in letter case is
            // ignored and the stored casing is kept.
            if (string.Equals(materialAvailabilityName, value, StringComparison.OrdinalIgnoreCase))
            {
               return;
            }

            materialAvailabilityName = value;
            // This name is the only stored availability state. MaterialAvailability, both images
            // and the tooltip all derive from it, so each of them is notified when it changes.
            NotifyOfPropertyChange(nameof(MaterialAvailability));
            NotifyOfPropertyChange(nameof(AvailabilityImage));
            NotifyOfPropertyChange(nameof(MaterialAvailabilityImage));
            NotifyOfPropertyChange(nameof(StatusTooltip));
            NotifyOfPropertyChange(nameof(MaterialAvailabilityName));
         }
      }

      /// <summary>
      /// Whether there is a formula overlay on the material availability.
      /// </summary>
      public bool IsFromAvailabilityOverlay
      {
         get { return isFromAvailabilityOverlay; }
         set
         {
            if (isFromAvailabilityOverlay == value)
            {
               return;
            }

            isFromAvailabilityOverlay = value;
            // The overlay flag feeds the tooltip and the overlay image only. AvailabilityImage
            // depends on the enabled flag and the name, so it is not notified here.
            NotifyOfPropertyChange(nameof(StatusTooltip));
            NotifyOfPropertyChange(nameof(MaterialAvailabilityImage));
            NotifyOfPropertyChange(nameof(IsFromAvailabilityOverlay));
         }
      }

      /// <summary>
      /// Sets the <see cref="MaterialAvailabilityEnabled"/>, <see cref="MaterialAvailability"/> and <see cref="IsFromAvailabilityOverlay"/> property.
      /// </summary>
      public RecipeMultiblendMaterialMarketDetailPerSiteRow SetAvailability(bool availabilityEnabled, BestmixMaterialAvailability availability, bool isfromOverlay)
      {
         // Goes through the three setters so that each raises its own notices. It returns the same
         // instance, so the call can be chained after construction.
         MaterialAvailabilityEnabled = availabilityEnabled;
         MaterialAvailability = availability;
         IsFromAvailabilityOverlay = isfromOverlay;

         return this;
      }


      /// <summary>
      /// The <see cref="BestmixMaterialAvailability"/> for the row.
      /// </summary>
      [JsonIgnore]
      public BestmixMaterialAvailability MaterialAvailability
      {
         // Resolved from MaterialAvailabilityName by a lookup on every get. What an empty or
         // unknown name yields depends on GetByName.
         get { return BestmixMaterialAvailability.GetByName(MaterialAvailabilityName); }
         set
         {
            // Compares the looked-up current instance with the new value using object Equals, so
            // two nulls count as equal.
            if (Equals(this.MaterialAvailability, value))
            {
               return;
            }

            // A null value clears the name. The name setter raises the notices for the image,
            // tooltip and MaterialAvailability.
            MaterialAvailabilityName = value?.Name;
            NotifyOfPropertyChange(nameof(MaterialAvailability));
         }
      }

      /// <summary>
      /// The calculated <see cref="NorrorelImage"/> for the row based on the <see cref="BestmixMaterialAvailability"/>.
      /// </summary>
      [JsonIgnore]
      public NorrorelImage AvailabilityImage
      {
         get
         {
            // Recomputed on every get from the enabled flag and the availability name.
            return MaterialRowAvailabilityHelper.GetMaterialAvailabilityImage(
               MaterialAvailabilityEnabled, MaterialAvailabilityName);
         }
      }

      /// <summary>
      /// The calculated status tooltip for row.
      /// </summary>
      [JsonIgnore]
      public NorrorelTranslateToken StatusTooltip
      {
         get
         {
            return MaterialRowAvailabilityHelper.GetAvailabilityStatusTooltip(MaterialAvailabilityName, IsFromAvailabilityOverlay);
         }
      }

      /// <summary>
      /// The <see cref="NorrorelImage"/> for the material availability converted to a <see cref="ImageWithConditionalOverlay"/>.
      /// </summary>
      [JsonIgnore]
      public IHasBaseImageWithConditionalOverlay MaterialAvailabilityImage
      {
         get
         {
            // Builds a new object on each get. It wraps AvailabilityImage as the base, a yellow
            // circle image, the tooltip text and IsFromAvailabilityOverlay as the last argument.
            // The tooltip token is converted to a string with an explicit cast.
            var baseImage = new ImageWithConditionalOverlay(
               AvailabilityImage,
               NorrorelImage.Circle_Yellow,
               (string)MaterialRowAvailabilityHelper.GetAvailabilityStatusTooltip(MaterialAvailabilityName, this.IsFromAvailabilityOverlay),
               this.IsFromAvailabilityOverlay);

            return baseImage;
         }
      }

      /// <summary>
      /// The material id.
      /// </summary>
      [DomainKeyField(1)]
      public int MaterialId
      {
         // DomainKeyField(1) gives this property's position among the key fields. MaterialTypedId
         // and DomainKey are built from this id, so both are notified when it changes.
         get { return materialId; }
         set
         {
            if (materialId == value)
            {
               return;
            }

            materialId = value;
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(this.DomainKey));
            NotifyOfPropertyChange(nameof(MaterialId));
         }
      }

      /// <summary>
      /// The Material type.
      /// </summary>
      [DomainKeyField(2)]
      public string MaterialTypeName
      {
         get => materialTypeName;
         set
         {
            if (string.Equals(materialTypeName, value, StringComparison.OrdinalIgnoreCase))
            {
               return;
            }

            // MaterialType, MaterialTypedId and DomainKey all derive from this name, so each is
            // notified. The IsIngredient/IsRecipe/IsProduct flags are not recomputed here; only
            // SetMaterialMarketConstraint sets them.
            materialTypeName = value;
            NotifyOfPropertyChange(nameof(MaterialType));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(this.DomainKey));
            NotifyOfPropertyChange(nameof(MaterialTypeName));
         }
      }

      /// <summary>
      /// The <see cref="NorrorelDomainType"/> from <see cref="MaterialTypeName"/>.
      /// </summary>
      [JsonIgnore]
      public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

      /// <summary>
      /// The <see cref="NorrorelTypedId"/> of the material. Based on the <see cref="MaterialTypeName"/> and <see cref="MaterialId"/>
      /// </summary>
      [JsonIgnore]
      public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

      /// <summary>
      /// The site id
      /// </summary>
      [DomainKeyField(3)]
      public int SiteId
      {
         get { return siteId; }
         set
         {
            if (siteId == value)
            {
               return;
            }

            // The site id is part of DomainKey, so the key is notified as well.
            siteId = value;
            NotifyOfPropertyChange(nameof(this.DomainKey));
            NotifyOfPropertyChange(nameof(SiteId));
         }
      }

      /// <summary>
      /// The Site description
      /// </summary>
      public string Site
      {
         get => site;
         set
         {
            if (string.Equals(site, value, StringComparison.OrdinalIgnoreCase))
            {
               return;
            }

            // The site description is display text and not part of DomainKey, so only Site itself
            // is notified.
            site = value;
            NotifyOfPropertyChange(nameof(Site));
         }
      }

      /// <summary>
      /// The dimension id
      /// </summary>
      [DomainKeyField(4)]
      public int DimensionId
      {
         get { return dimensionId; }
         set
         {
            if (dimensionId == value)
            {
               return;
            }

            // Changing the dimension between 0 and non-zero also switches DomainKey between its
            // three-part and four-part forms.
            dimensionId = value;
            NotifyOfPropertyChange(nameof(this.DomainKey));
            NotifyOfPropertyChange(nameof(DimensionId));
         }
      }

      /// <summary>
      /// The Dimension description
      /// </summary>
      public string Dimension
      {
         get => dimension;
         set
         {
            if (string.Equals(dimension, value, StringComparison.OrdinalIgnoreCase))
            {
               return;
            }

            dimension = value;
            NotifyOfPropertyChange(nameof(Dimension));
         }
      }

      /// <summary>
      /// Used to sort the dimension list on order defined in the database dimensions overview.
      /// </summary>
      public int DimensionSequence { get; }

      /// <summary>
      /// Unlike UpdateMaterialMarketConstraint, this throws on null. Identity is set first, then
      /// the use flag, consumption, limits and cost window, then the type flags. It returns the
      /// same instance for chaining.
      /// </summary>
      public RecipeMultiblendMaterialMarketDetailPerSiteRow SetMaterialMarketConstraint(FormulaProjectMaterialMarketConstraint materialConstraint)
      {
         if (materialConstraint == null)
            throw new ArgumentNullException(nameof(materialConstraint));

         MaterialId = materialConstraint.Id;
         MaterialTypeName = materialConstraint.MaterialTypeName;
         Use = materialConstraint.Use;
         // Consumption goes through SetConsumptionValues so that VisualProductConsumptionDiff is
         // computed together with the four figures.
         SetConsumptionValues(materialConstraint.VisualConsumption, materialConstraint.VisualPurchased,
            materialConstraint.VisualProductConsumption, materialConstraint.VisualPreviousSolutionConsumption);
         VisualMinimum = materialConstraint.VisualMinimum;
         VisualMaximum = materialConstraint.VisualMaximum;
         VisualCostPerUnit = materialConstraint.VisualCostUnit;
         VisualFrom = materialConstraint.VisualCostFrom;
         VisualTill = materialConstraint.VisualCostTill;
         VisualLowerPrice = materialConstraint.VisualLowerPrice;
         VisualUpperPrice = materialConstraint.VisualUpperPrice;

         // The four type flags are derived from the constraint's type name, which has just been
         // copied to MaterialTypeName, and each DomainTypeHelper check is evaluated independently.
         IsIngredient = DomainTypeHelper.IsIngredient(materialConstraint.MaterialTypeName);
         IsRecipeBase = DomainTypeHelper.IsRecipeBase(materialConstraint.MaterialTypeName);
         IsRecipe = DomainTypeHelper.IsRecipe(materialConstraint.MaterialTypeName);
         IsProduct = DomainTypeHelper.IsProduct(materialConstraint.MaterialTypeName);

         return this;
      }

      /// <summary>
      /// Assigns the four consumption figures through their setters, then derives
      /// VisualProductConsumptionDiff from the stored values.
      /// </summary>
      private void SetConsumptionValues(double? visualConsumption, double? visualPurchased, double? visualProductConsumption, double? visualPreviousConsumption)
      {
         VisualConsumption = visualConsumption;
         VisualPurchased = visualPurchased;
         VisualProductConsumption = visualProductConsumption;
         VisualPreviousSolutionConsumption = visualPreviousConsumption;

         // When product consumption is null the method returns before touching the diff, so any
         // earlier VisualProductConsumptionDiff is kept.
         if (VisualProductConsumption is null)
         {
            return;
         }

         // Lifted subtraction: consumption 120 and product 100 gives 20, while consumption null
         // and product 100 gives null.
         VisualProductConsumptionDiff = VisualConsumption - VisualProductConsumption;
      }

      /// <summary>
      /// The Material consumption.
      /// </summary>
      public double? VisualConsumption
      {
         get { return visualConsumption; }
         set
         {
            // Static object Equals boxes both nullables. Two nulls are equal, and a null and a
            // number are not. Double.Equals treats NaN as equal to NaN, so re-assigning NaN raises
            // no notice.
            if (double.Equals(visualConsumption, value))
            {
               return;
            }

            visualConsumption = value;
            // VisualConsumptionDiff is computed from this value. VisualProductConsumptionDiff is
            // stored, so setting this property alone leaves it unchanged; only
            // SetConsumptionValues recalculates it.
            NotifyOfPropertyChange(nameof(VisualConsumptionDiff));
            NotifyOfPropertyChange(nameof(VisualConsumption));
         }
      }

      /// <summary>
      /// Visual Purchased quantity.
      /// </summary>
      public double? VisualPurchased
      {
         get { return visualPurchased; }
         set
         {

            if (double.Equals(visualPurchased, value))
            {
               return;
            }

            visualPurchased = value;
            NotifyOfPropertyChange(nameof(VisualPurchased));
         }
      }

      /// <summary>
      /// Visual Product Consumption.
      /// </summary>
      public double? VisualProductConsumption
      {
         get { return visualProductConsumption; }
         set
         {
            if (double.Equals(visualProductConsumption, value))
            {
               return;
            }

            // Setting product consumption directly does not recalculate
            // VisualProductConsumptionDiff; that happens only inside SetConsumptionValues.
            visualProductConsumption = value;
            NotifyOfPropertyChange(nameof(VisualProductConsumption));
         }
      }

      /// <summary>
      /// The Diff between the current consumption and the product consumption.
      /// </summary>
      public double? VisualProductConsumptionDiff
      {
         get { return visualProductConsumptionDiff; }
         set
         {
            if (double.Equals(visualProductConsumptionDiff, value))
            {
               return;
            }

            visualProductConsumptionDiff = value;
            NotifyOfPropertyChange(nameof(VisualProductConsumptionDiff));
         }
      }

      /// <summary>
      /// Visual Consumption of previous solution.
      /// </summary>
      public double? VisualPreviousSolutionConsumption
      {
         get => visualPreviousSolutionConsumption;
         set
         {
            if (double.Equals(visualPreviousSolutionConsumption, value))
            {
               return;
            }

            visualPreviousSolutionConsumption = value;
            // The previous-solution figure is the subtrahend of VisualConsumptionDiff, so the diff
            // is notified as well.
            NotifyOfPropertyChange(nameof(VisualConsumptionDiff));
            NotifyOfPropertyChange(nameof(VisualPreviousSolutionConsumption));
         }
      }

      /// <summary>
      /// The Diff between the current consumption and the previous solution
      /// </summary>
      public double? VisualConsumptionDiff
      {
         // Computed on every get, with no backing field. Current 120 and previous 90 gives 30;
         // either side null gives null.
         get => VisualConsumption - VisualPreviousSolutionConsumption;
      }

      /// <summary>
      /// A null constraint is ignored without error. Only the use flag and the min/max limits are
      /// refreshed, while identity, consumption, cost and price fields keep their values.
      /// </summary>
      public void UpdateMaterialMarketConstraint(FormulaProjectMaterialMarketConstraint materialConstraint)
      {
         if (materialConstraint == null)
         {
            return;
         }

         Use = materialConstraint.Use;
         VisualMinimum = materialConstraint.VisualMinimum;
         VisualMaximum = materialConstraint.VisualMaximum;

      }

      /// <summary>
      /// Use if set in this solution in visual.
      /// </summary>
      public bool Use
      {
         get { return use; }
         set
         {
            if (use == value)
            {
               return;
            }

            use = value;
            NotifyOfPropertyChange(nameof(Use));
         }
      }

      /// <summary>
      /// The material minimum constraint in visual.
      /// </summary>
      public double? VisualMinimum
      {
         get { return visualMinimum; }
         set
         {
            if (double.Equals(visualMinimum, value))
            {
               return;
            }

            visualMinimum = value;
            NotifyOfPropertyChange(nameof(VisualMinimum));
         }
      }

      /// <summary>
      /// The material maximum constraint in visual.
      /// </summary>
      public double? VisualMaximum
      {
         get { return visualMaximum; }
         set
         {
            if (double.Equals(visualMaximum, value))
            {
               return;
            }

            visualMaximum = value;
            NotifyOfPropertyChange(nameof(VisualMaximum));
         }
      }

      /// <summary>
      /// The material cost per unit in visual.
      /// </summary>
      public double? VisualCostPerUnit
      {
         get { return visualCostPerUnit; }
         set
         {
            if (double.Equals(visualCostPerUnit, value))
            {
               return;
            }

            visualCostPerUnit = value;
            NotifyOfPropertyChange(nameof(VisualCostPerUnit));
         }
      }

      /// <summary>
      /// Visual Cost from
      /// </summary>
      public double? VisualFrom
      {
         get { return visualFrom; }
         set
         {
            if (double.Equals(visualFrom, value))
            {
               return;
            }

            visualFrom = value;
            NotifyOfPropertyChange(nameof(VisualFrom));
         }
      }

      /// <summary>
      /// Visual Cost till
      /// </summary>
      public double? VisualTill
      {
         get { return visualTill; }
         set
         {
            if (double.Equals(visualTill, value))
            {
               return;
            }

            visualTill = value;
            NotifyOfPropertyChange(nameof(VisualTill));
         }
      }

      /// <summary>
      /// The Material lower price
      /// </summary>
      public double? VisualLowerPrice
      {
         get { return visualLowerPrice; }
         set
         {
            if (double.Equals(visualLowerPrice, value))
            {
               return;
            }

            visualLowerPrice = value;
            NotifyOfPropertyChange(nameof(VisualLowerPrice));
         }
      }

      /// <summary>
      /// The Material upper price
      /// </summary>
      public double? VisualUpperPrice
      {
         get { return visualUpperPrice; }
         set
         {
            if (double.Equals(visualUpperPrice, value))
            {
               return;
            }

            visualUpperPrice = value;
            NotifyOfPropertyChange(nameof(VisualUpperPrice));
         }
      }

      /// <summary>
      /// projectMaterial is dereferenced without a null check. The price site and customer
      /// descriptions become null when the referenced site or customer is null, while their ids are
      /// copied exactly as given.
      /// </summary>
      public void SetPriceData(FormulaProjectMaterial projectMaterial)
      {
         VisualPrice = projectMaterial.VisualPrice;
         IsPriceOverlay = projectMaterial.IsPriceOverlay;
         IsPriceDefault = projectMaterial.IsPriceDefault;
         IsPriceReadOnly = projectMaterial.IsPriceReadOnly;
         IngredientPriceSiteId = projectMaterial.IngredientPriceSiteId;
         IngredientPriceCustomerId = projectMaterial.IngredientPriceCustomerId;
         // The null-conditional operator yields null here instead of throwing when no price site
         // is set.
         IngredientPriceSite = projectMaterial.IngredientPriceSite?.DescriptionOrNoDescription;
         IngredientPriceCustomer = projectMaterial.IngredientPriceCustomer?.DescriptionOrNoDescription;
      }

      /// <summary>
      /// The calculated price.
      /// </summary>
      public double? VisualPrice
      {
         get => visualPrice;
         set
         {
            if (double.Equals(visualPrice, value))
            {
               return;
            }

            visualPrice = value;
            NotifyOfPropertyChange(nameof(VisualPrice));
         }
      }

      /// <summary>
      /// <see cref="VisualPrice"/> was entered manually.
      /// </summary>
      public bool IsPriceOverlay
      {
         get => isPriceOverlay;
         set
         {
            if (isPriceOverlay == value)
            {
               return;
            }

            isPriceOverlay = value;
            NotifyOfPropertyChange(nameof(IsPriceOverlay));
         }
      }

      /// <summary>
      /// <see cref="VisualPrice"/> was taken from the default formula customer and site.
      /// </summary>
      public bool IsPriceDefault
      {
         get => isPriceDefault;
         set
         {
            if (isPriceDefault == value)
            {
               return;
            }

            isPriceDefault = value;
            NotifyOfPropertyChange(nameof(IsPriceDefault));
         }
      }

      /// <summary>
      /// <see cref="VisualPrice"/> cannot be changed.
      /// </summary>
      public bool IsPriceReadOnly
      {
         get => isPriceReadOnly;
         set
         {
            if (isPriceReadOnly == value)
            {
               return;
            }

            isPriceReadOnly = value;
            NotifyOfPropertyChange(nameof(IsPriceReadOnly));
         }
      }

      /// <summary>
      /// Site Id that can modify <see cref="VisualPrice"/>.
      /// </summary>
      public int? IngredientPriceSiteId
      {
         get => ingredientPriceSiteId;
         set
         {
            // Object Equals on boxed nullable ints treats two nulls as equal and a null and a
            // number as different.
            if (Equals(ingredientPriceSiteId, value))
            {
               return;
            }

            ingredientPriceSiteId = value;
            NotifyOfPropertyChange(nameof(IngredientPriceSiteId));
         }
      }

      /// <summary>
      /// Customer Id that can modify <see cref="VisualPrice"/>.
      /// </summary>
      public int? IngredientPriceCustomerId
      {
         get => ingredientPriceCustomerId;
         set
         {
            if (Equals(ingredientPriceCustomerId, value))
            {
               return;
            }

            ingredientPriceCustomerId = value;
            NotifyOfPropertyChange(nameof(IngredientPriceCustomerId));
         }
      }

      /// <summary>
      /// Site description that can modify <see cref="VisualPrice"/>.
      /// </summary>
      public string IngredientPriceSite
      {
         get => ingredientPriceSite;
         set
         {
            if (string.Equals(ingredientPriceSite, value, StringComparison.OrdinalIgnoreCase))
            {
               return;
            }

            ingredientPriceSite = value;
            NotifyOfPropertyChange(nameof(IngredientPriceSite));
         }
      }

      /// <summary>
      /// Customer description that can modify <see cref="VisualPrice"/>.
      /// </summary>
      public string IngredientPriceCustomer
      {
         get => ingredientPriceCustomer;
         set
         {
            if (string.Equals(ingredientPriceCustomer, value, StringComparison.OrdinalIgnoreCase))
            {
               return;
            }

            ingredientPriceCustomer = value;
            NotifyOfPropertyChange(nameof(IngredientPriceCustomer));
         }
      }

      /// <summary>
      /// Whether <see cref="MaterialTypeName"/> is <see cref="NorrorelDomainType.Ingredient"/>
      /// </summary>
      public bool IsIngredient
      {
         get { return isIngredient; }
         set
         {
            if (isIngredient == value)
            {
               return;
            }

            isIngredient = value;
            NotifyOfPropertyChange(nameof(IsIngredient));
         }
      }

      /// <summary>
      /// Whether <see cref="MaterialTypeName"/> is <see cref="NorrorelDomainType.Recipe"/>
      /// </summary>
      public bool IsRecipe
      {
         get { return isRecipe; }
         set
         {
            if (isRecipe == value)
            {
               return;
            }

            isRecipe = value;
            NotifyOfPropertyChange(nameof(IsRecipe));
         }
      }

      /// <summary>
      /// Whether <see cref="MaterialTypeName"/> is <see cref="NorrorelDomainType.RecipeBase"/>
      /// </summary>
      public bool IsRecipeBase
      {
         get { return isRecipeBase; }
         set
         {
            if (isRecipeBase == value)
            {
               return;
            }

            isRecipeBase = value;
            NotifyOfPropertyChange(nameof(IsRecipeBase));
         }
      }

      /// <summary>
      /// Whether <see cref="MaterialTypeName"/> is <see cref="NorrorelDomainType.Product"/>
      /// </summary>
      public bool IsProduct
      {
         get { return isProduct; }
         set
         {
            if (isProduct == value)
            {
               return;
            }

            isProduct = value;
            NotifyOfPropertyChange(nameof(IsProduct));
         }
      }

      /// <summary>
      /// Row-level error text, excluded from JSON. SetEntityError fills it from a translation
      /// token.
      /// </summary>
      [JsonIgnore]
      public string Error
      {
         get => error;
         set
         {
            if (string.Equals(error, value, StringComparison.OrdinalIgnoreCase))
            {
               return;
            }

            error = value;
            this.NotifyOfPropertyChange(nameof(Error));
         }
      }

      #region Implementation of IDataErrorInfo

      [JsonIgnore]
      public string this[string columnName]
      {
         // The per-column indexer returns null for every column, so validation shows only the
         // row-level Error.
         get { return null; }
      }
      #endregion

      public void SetEntityError(NorrorelTranslateToken message)
      {
         // Stores the token's translated text, not the token. Setting text that differs only in
         // case raises no notice.
         Error = message.TokenTranslatedValue;
      }

      #region Implementation of IHasCustomRowColor

      [JsonIgnore]
      public NorrorelColor RowColor
      {
         get { return rowColor; }
         set
         {
            // Colors are compared with object Equals, so two nulls count as equal and raise no
            // notice.
            if (Equals(rowColor, value))
            {
               return;
            }

            rowColor = value;
            NotifyOfPropertyChange(nameof(RowColor));
         }
      }

      /// <summary>
      /// The color to use as an alternate on <see cref="RowColor"/>.
      /// </summary>
      [JsonIgnore]
      public NorrorelColor AlternateRowColor
      {
         get { return alternateRowColor; }
         set
         {
            if (Equals(alternateRowColor, value))
            {
               return;
            }

            alternateRowColor = value;
            NotifyOfPropertyChange(nameof(AlternateRowColor));
         }
      }

      #endregion

      public override string ToString()
      {
         // Combines the typed id's string form and the site description, for example "typedId -
         // siteDescription"; the typed id part depends on NorrorelTypedId's ToString.
         return $"{this.MaterialTypedId} - {Site}";
      }
   }
}
