using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Parametrics.Multiblend
{
   /// <summary>
   /// Content row of Consumption section at the Multiblend Optimization tab.
   /// </summary>
   /// <seealso cref="Norrorel.Framework.Core.OverwritableObjectWithListObjects" />
   /// <seealso cref="Bestmix.Domain.DomainObjectInterfaces.IHasIngredientOverlayDescription" />
   public class MultiblendOptimizationParametricsConsumptionRow : OverwritableObjectWithListObjects, IHasIngredientOverlayDescription
   {
      #region DomainKey Fields
      /// <summary>
      /// MaterialId, MaterialTypeName, DimensionId and SiteId are the domain key fields, in that
      /// order; together they identify a consumption row.
      /// </summary>
      private int _materialId;

      /// <summary>
      ///   Gets or sets MaterialId used within <see cref="MaterialTypedId" />
      /// </summary>
      [ProtectedField]
      [DomainKeyField(1)]
      public int MaterialId
      {
         get { return _materialId; }
         set
         {
            // Returning early on an equal value avoids a cascade of change notifications when the
            // same id is set again.
            if (_materialId == value)
            {
               return;
            }

            _materialId = value;
            // Every property derived from the material lookup is raised here, because changing the
            // id points the row at a different list object.
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(IsEnzyme));
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(IsActiveProduct));
            NotifyOfPropertyChange(nameof(IsFixed));
            NotifyOfPropertyChange(nameof(IsManual));
            NotifyOfPropertyChange(nameof(Code));
            NotifyOfPropertyChange(nameof(ExtendedDescription));
            NotifyOfPropertyChange(nameof(CustomerDescription));
            NotifyOfPropertyChange(nameof(SiteDescription));
            NotifyOfPropertyChange(nameof(Version));
            NotifyOfPropertyChange(nameof(MaterialDescription));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(IngredientId));
            NotifyOfPropertyChange(nameof(MaterialId));
         }
      }

      private string _materialTypeName;

      /// <summary>
      ///   Gets or sets MaterialTypeName used within <see cref="MaterialTypedId" />
      /// </summary>
      [DomainKeyField(2)]
      [EnumNameField(nameof(MaterialType))]
      public string MaterialTypeName
      {
         get { return _materialTypeName; }
         set
         {
            // The type name is compared without regard to case, so setting the same name in
            // another casing raises no notifications.
            if (string.Equals(_materialTypeName, value, StringComparison.OrdinalIgnoreCase))
            {
               return;
            }

            _materialTypeName = value;
            // Changing the type changes which list the material is looked up in and which type
            // tests hold, so the type flags are raised as well as the material-derived properties.
            NotifyOfPropertyChange(nameof(MaterialType));
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(IsEnzyme));
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(IsActiveProduct));
            NotifyOfPropertyChange(nameof(IsFixed));
            NotifyOfPropertyChange(nameof(IsManual));
            NotifyOfPropertyChange(nameof(Code));
            NotifyOfPropertyChange(nameof(ExtendedDescription));
            NotifyOfPropertyChange(nameof(CustomerDescription));
            NotifyOfPropertyChange(nameof(SiteDescription));
            NotifyOfPropertyChange(nameof(Version));
            NotifyOfPropertyChange(nameof(MaterialDescription));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(IsIngredient));
            NotifyOfPropertyChange(nameof(IngredientId));
            NotifyOfPropertyChange(nameof(IsRecipe));
            NotifyOfPropertyChange(nameof(IsProduct));
            NotifyOfPropertyChange(nameof(MaterialTypeName));
         }
      }

      private int _dimensionId;

      /// <summary>
      ///   Gets or sets DimensionId used within <see cref="MaterialTypedId" />
      /// </summary>
      [ProtectedField]
      [DomainKeyField(3)]
      public int DimensionId
      {
         get { return _dimensionId; }
         set
         {
            if (_dimensionId == value)
            {
               return;
            }

            _dimensionId = value;
            NotifyOfPropertyChange(nameof(DimensionId));
         }
      }

      private int _siteId;

      /// <summary>
      ///   Gets or sets SiteId used within <see cref="MaterialTypedId" />
      /// </summary>
      [ProtectedField]
      [DomainKeyField(4)]
      public int SiteId
      {
         get { return _siteId; }
         set
         {
            if (_siteId == value)
            {
               return;
            }

            _siteId = value;
            NotifyOfPropertyChange(nameof(SiteId));
         }
      }

      private NorrorelTypedId _materialTypedId;

      /// <summary>
      ///   Gets or sets MaterialTypedId.
      /// </summary>
      public NorrorelTypedId MaterialTypedId
      {
         get { return _materialTypedId; }
         set
         {
            // This compares with the == operator, so whether two typed ids count as equal depends
            // on how NorrorelTypedId defines equality.
            if (_materialTypedId == value)
            {
               return;
            }

            _materialTypedId = value;
            NotifyOfPropertyChange(nameof(MaterialTypedId));
         }
      }

      #endregion DomainKey Fields
      [JsonConstructor]
      public MultiblendOptimizationParametricsConsumptionRow()
      {
         // The list starts empty so callers can add step values without a null check;
         // deserialization may replace it with the stored list.
         this.ConsumptionValues = new List<MultiblendOptimizationParametricsValue>();
      }

      /// <summary>
      /// The dimension and site default to 0 when only the material is known.
      /// </summary>
      public MultiblendOptimizationParametricsConsumptionRow(NorrorelTypedId materialTypedId) : this(materialTypedId, 0, 0) { }

      public MultiblendOptimizationParametricsConsumptionRow(NorrorelTypedId materialTypedId, int dimensionId, int siteId) : this()
      {
         // The id and type name are copied out of the typed id before the typed id itself is
         // stored, so the key fields and MaterialTypedId agree from the start.
         this.MaterialId = materialTypedId.Id;
         this.MaterialTypeName = materialTypedId.DomainTypeName;
         this.MaterialTypedId = materialTypedId;
         this.DimensionId = dimensionId;
         this.SiteId = siteId;
      }

      /// <summary>
      ///   Gets or sets MaterialType.
      /// </summary>
      [JsonIgnore]
      public NorrorelDomainType MaterialType { get { return NorrorelDomainType.GetByName(this.MaterialTypeName); } }

      /// <summary>
      /// Gets an indication whether it is an ingredient or not. Based on the <see cref="MaterialTypedId" /> property.
      /// </summary>
      [JsonIgnore]
      public bool IsIngredient
      {
         get { return DomainTypeHelper.IsIngredient(this.MaterialTypeName); }
      }

      /// <summary>
      /// Gets an indication whether is an enzyme. It may not be an info row neither an ingredient.
      /// Based on the MaterialTypeName property and <see cref="Bestmix.Domain.NorrorelEnums.EnzymeType" /> if it is an ingredient
      /// </summary>
      [JsonIgnore]
      public bool IsEnzyme
      {
         // IsIngredient and !IsInfoRow are checked first so the cast to ListIngredient only runs
         // for real ingredient rows. A material that is null or of another type would throw at
         // this point.
         get { return IsIngredient && !IsInfoRow && Bestmix.Domain.NorrorelEnums.EnzymeType.IsEnzyme(Bestmix.Domain.NorrorelEnums.EnzymeType.EnzymeTypeFromBestmixEnzymeType(((ListIngredient)Material).EnzymeType)); }
      }

      /// <summary>
      /// Gets an indication whether it is a recipe or not. Based on the <see cref="MaterialTypedId" /> property.
      /// </summary>
      [JsonIgnore]
      public bool IsRecipe
      {
         get { return DomainTypeHelper.IsRecipe(this.MaterialTypeName); }
      }

      /// <summary>
      /// Gets an indication whether it is a product or not. Based on the <see cref="MaterialTypedId" /> property.
      /// </summary>
      [JsonIgnore]
      public bool IsProduct
      {
         get { return DomainTypeHelper.IsProduct(this.MaterialTypeName); }
      }

      /// <summary>
      /// Gets an element - an ingredient, a recipe or a product - based on <see cref="MaterialId" /> and <see cref="MaterialType" />.
      /// </summary>
      [JsonIgnore]
      public IMaterial Material
      {
         get
         {
            // Without a type name there is no list to look in, so the material is null rather than
            // a failed lookup.
            if (this.MaterialTypeName != null)
            {
               return (GetListObject(MaterialType, this.MaterialId) as IMaterial);
            }
            return null;
         }
      }

      public int IngredientId
      { get { return IsIngredient ? this.MaterialId : int.MinValue; } }

      /// <summary>
      /// Gets an indication whether the product is an active version. Returns false if it not a product. It uses <see cref="Material" /> and <see cref="IsProduct" />
      /// </summary>
      public bool IsActiveProduct
      {
         // The null-conditional operator together with == true makes a product whose material
         // cannot be found count as not active.
         get { return IsProduct && ((ListProduct)this.Material)?.ActiveVersion == true; }
      }

      /// <summary>
      /// Gets an <see cref="Norrorel.Framework.NorrorelEnums.NorrorelImage"/>.
      /// Based on MaterialType, IsActiveProduct and <see cref="IHasImage" /> interface
      /// </summary>
      [JsonIgnore]
      public NorrorelImage Image
      {
         get
         {
            // The order of these checks sets which icon wins. Enzyme comes first, then product,
            // then fixed recipe, then manual recipe. The info-row check comes last, so only the
            // fallback to the material's own image is skipped for info rows.
            if (IsEnzyme)
            {
               return BestmixImage.Enzyme;
            }

            if (IsProduct)
            {
               return IsActiveProduct ? BestmixImage.ActiveProduct : BestmixImage.Product;
            }

            if (IsFixed)
            {
               return BestmixImage.FixedRecipe;
            }

            if (IsManual)
            {
               return BestmixImage.RecipeManual;
            }
            // To avoid accessing an inexistent material
            if (IsInfoRow)
            {
               return null;
            }
            return ((IHasImage)this.Material)?.Image;
         }
      }

      /// <summary>
      /// Gets an indication whether the material is a fixed row or not.
      /// It uses the <see cref="IsRecipe" /> and the <see cref="Bestmix.Domain.ListObjects.Formulas.ListRecipe" />  CompositionStateIncName
      /// </summary>
      [JsonIgnore]
      private bool IsFixed
      {
         // The ListRecipe cast runs only when IsRecipe holds. A recipe row whose material is
         // missing counts as not fixed, because the null-conditional operator yields null for it.
         get { return IsRecipe && ((ListRecipe)this.Material)?.CompositionStateIncName == Bestmix.Domain.NorrorelEnums.BestmixFormulaCompositionState.Fixed.Name; }
      }

      /// <summary>
      /// Gets an indication whether the material is a manual row or not.
      /// It uses the <see cref="IsRecipe" /> and the <see cref="Bestmix.Domain.ListObjects.Formulas.ListRecipe" /> CompositionStateIncName
      /// </summary>
      [JsonIgnore]
      private bool IsManual
      {
         get { return IsRecipe && ((ListRecipe)this.Material)?.CompositionStateIncName == Bestmix.Domain.NorrorelEnums.BestmixFormulaCompositionState.Manual.Name; }
      }

      /// <summary>
      /// Gets the code of the material or null if it is an info row. It uses <see cref="IHasCode" />
      /// </summary>
      [JsonIgnore]
      public string Code { get { return !IsInfoRow ? ((IHasCode)this.Material)?.Code : null; } }

      /// <summary>
      /// Gets the description of the material or null if it is an info row. It uses <see cref="IHasDescription" />
      /// </summary>
      [JsonIgnore]
      public string Description
      {
         get
         {
            // A price row takes priority over a steps row when both flags are set.
            if (IsPriceRow)
            {
               return BestmixToken.Field_TotalPrice.TokenTranslatedValue;
            }
            else if (IsStepsRow)
            {
               // A steps row shows the material description inside a translated label, so it keeps
               // the material's text with extra wording around it.
               return (string)BestmixToken.UiLabel_ReplacePriceValue.WithParams(this.MaterialDescription);
            }
            else
            {
               return this.MaterialDescription;
            }
         }
      }

      /// <summary>
      /// Gets the extended description of the material or null if it is an info row. It uses <see cref="IHasExtendedDescription" />
      /// </summary>
      [JsonIgnore]
      public string ExtendedDescription
      {
         get { return !IsInfoRow ? ((IHasExtendedDescription)this.Material)?.ExtendedDescriptionText : null; }
      }

      /// <summary>
      /// Gets the customer description of the material or null if it is an info row. It uses <see cref="IHasCustomer" />
      /// </summary>
      [JsonIgnore]
      public string CustomerDescription
      {
         // Using as instead of a direct cast gives null for a material that has no customer,
         // instead of throwing.
         get { return !IsInfoRow ? ((this.Material as IHasCustomer)?.Customer?.DescriptionOrNoDescription) : null; }
      }

      /// <summary>
      /// Gets the site description of the material or null if it is an info row. It uses <see cref="IHasSite" />
      /// </summary>
      [JsonIgnore]
      public string SiteDescription
      {
         get { return !IsInfoRow ? ((this.Material as IHasSite)?.Site?.DescriptionOrNoDescription) : null; }
      }

      /// <summary>
      /// Gets the version of the material or null if it is an info row. It uses <see cref="IHasVersion" />
      /// </summary>
      [JsonIgnore]
      public int? Version
      {
         get { return !IsInfoRow ? ((this.Material as IHasVersion)?.DisplayVersion) : null; }
      }

      private int? _nrOfDecimals;

      /// <summary>
      ///   Gets or sets NrOfDecimals.
      /// </summary>
      public int? NrOfDecimals
      {
         get { return _nrOfDecimals; }
         set
         {
            if (_nrOfDecimals == value)
            {
               return;
            }

            _nrOfDecimals = value;
            NotifyOfPropertyChange(nameof(NrOfDecimals));
         }
      }

      private bool _toggleDecoration;

      /// <summary>
      ///   Gets or sets ToggleDecoration.
      /// </summary>
      public bool ToggleDecoration
      {
         get { return _toggleDecoration; }
         set
         {
            if (_toggleDecoration == value)
            {
               return;
            }

            _toggleDecoration = value;
            NotifyOfPropertyChange(nameof(ToggleDecoration));
         }
      }

      private bool _isPriceRow;

      /// <summary>
      ///   Gets or sets IsPriceRow.
      /// </summary>
      public bool IsPriceRow
      {
         get { return _isPriceRow; }
         set
         {
            if (_isPriceRow == value)
            {
               return;
            }

            _isPriceRow = value;
            // The price flag changes IsInfoRow, and every property that hides material data for
            // info rows depends on IsInfoRow, so all of them are raised.
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(IsInfoRow));
            NotifyOfPropertyChange(nameof(IsEnzyme));
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(Code));
            NotifyOfPropertyChange(nameof(ExtendedDescription));
            NotifyOfPropertyChange(nameof(CustomerDescription));
            NotifyOfPropertyChange(nameof(SiteDescription));
            NotifyOfPropertyChange(nameof(Version));
            NotifyOfPropertyChange(nameof(IsPriceRow));
         }
      }

      private bool _isStepsRow1;

      /// <summary>
      ///   Gets or sets IsStepsRow1.
      /// </summary>
      public bool IsStepsRow1
      {
         get { return _isStepsRow1; }
         set
         {
            if (_isStepsRow1 == value)
            {
               return;
            }

            _isStepsRow1 = value;
            // IsStepsRow is computed from both step flags, so changing either one must also raise
            // IsStepsRow and everything that depends on IsInfoRow.
            NotifyOfPropertyChange(nameof(IsStepsRow));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(IsInfoRow));
            NotifyOfPropertyChange(nameof(IsEnzyme));
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(Code));
            NotifyOfPropertyChange(nameof(ExtendedDescription));
            NotifyOfPropertyChange(nameof(CustomerDescription));
            NotifyOfPropertyChange(nameof(SiteDescription));
            NotifyOfPropertyChange(nameof(Version));
            NotifyOfPropertyChange(nameof(IsStepsRow1));
         }
      }

      private bool _isStepsRow2;

      /// <summary>
      ///   Gets or sets IsStepsRow2.
      /// </summary>
      public bool IsStepsRow2
      {
         get { return _isStepsRow2; }
         set
         {
            if (_isStepsRow2 == value)
            {
               return;
            }

            _isStepsRow2 = value;
            NotifyOfPropertyChange(nameof(IsStepsRow));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(IsInfoRow));
            NotifyOfPropertyChange(nameof(IsEnzyme));
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(Code));
            NotifyOfPropertyChange(nameof(ExtendedDescription));
            NotifyOfPropertyChange(nameof(CustomerDescription));
            NotifyOfPropertyChange(nameof(SiteDescription));
            NotifyOfPropertyChange(nameof(Version));
            NotifyOfPropertyChange(nameof(IsStepsRow2));
         }
      }

      /// <summary>
      /// Gets an indication whether it is a steps row or not. Based on its value
      /// </summary>
      [JsonIgnore]
      public bool IsStepsRow { get { return IsStepsRow1 || IsStepsRow2; } }
      /// <summary>
      /// Gets an indication whether it is infor row or not. Based on its value
      /// </summary>
      [JsonIgnore]
      public bool IsInfoRow { get { return IsPriceRow || IsStepsRow; } }

      private List<MultiblendOptimizationParametricsValue> _consumptionValues;

      /// <summary>
      ///   Gets or sets list of consumption optimization values for this row.
      /// </summary>
      public List<MultiblendOptimizationParametricsValue> ConsumptionValues
      {
         get { return _consumptionValues; }
         set
         {
            // This is a reference comparison. Assigning a different list with the same content
            // still raises a notification, while changing the current list in place raises
            // nothing.
            if (Equals(_consumptionValues, value))
            {
               return;
            }

            _consumptionValues = value;
            NotifyOfPropertyChange(nameof(ConsumptionValues));
         }
      }

      private string _ingredientOverlayDescription;

      /// <summary>
      /// Gets or sets the Ingredient Overlay Description
      /// </summary>
      public string IngredientOverlayDescription
      {
         get { return _ingredientOverlayDescription; }
         set
         {
            // The overlay replaces the material's own description wherever one is shown, so
            // MaterialDescription and Description are raised with it.
            if (string.Equals(_ingredientOverlayDescription, value, StringComparison.OrdinalIgnoreCase))
            {
               return;
            }

            _ingredientOverlayDescription = value;
            NotifyOfPropertyChange(nameof(MaterialDescription));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(IngredientOverlayDescription));
         }
      }

      /// <summary>
      /// Gets the MaterialDescription or the IngredientOverlayDescription
      /// </summary>
      [JsonIgnore]
      public string MaterialDescription
      {
         // An overlay that is null, empty or only whitespace falls back to the material's own
         // description text. That text is null when the material cannot be found.
         get { return string.IsNullOrWhiteSpace(this.IngredientOverlayDescription) ? ((IHasDescription)this.Material)?.DescriptionText : this.IngredientOverlayDescription; }
      }
   }

   public class MultiblendOptimizationParametricsConsumptionRowCollection : NorrorelObservableCollection<MultiblendOptimizationParametricsConsumptionRow> { }

   /// <summary>
   /// Value of Consumption section at the Multiblend Optimization tab.
   /// </summary>
   /// <seealso cref="Norrorel.Framework.Core.OverwritableObject" />
   public class MultiblendOptimizationParametricsValue : OverwritableObject
   {
      [JsonConstructor]
      public MultiblendOptimizationParametricsValue() { }

      /// <summary>
      /// StepValue is the position of the value in the optimization sequence, and Value is the
      /// consumption at that step. Either can be null.
      /// </summary>
      public MultiblendOptimizationParametricsValue(double? stepValue, double? value)
      {
         this.StepValue = stepValue;
         this.Value = value;
      }

      private double? _stepValue;

      /// <summary>
      ///   Gets or sets StepValue.
      /// </summary>
      public double? StepValue
      {
         get { return _stepValue; }
         set
         {
            // Nullable.Equals treats two nulls as equal, so clearing an already null value raises
            // nothing.
            if (Nullable.Equals(_stepValue, value))
            {
               return;
            }

            _stepValue = value;
            NotifyOfPropertyChange(nameof(StepValue));
         }
      }

      private double? _value;

      /// <summary>
      ///   Gets or sets Value.
      /// </summary>
      public double? Value
      {
         get { return _value; }
         set
         {
            if (Nullable.Equals(_value, value))
            {
               return;
            }

            _value = value;
            NotifyOfPropertyChange(nameof(Value));
         }
      }


      private string _visualValue;

      /// <summary>
      /// Gets or sets a visual value to display
      /// </summary>
      public string VisualValue
      {
         get { return this._visualValue; }
         set
         {
            // Comparing without regard to case means formatted text that differs only in case is
            // not reassigned.
            if (string.Equals(_visualValue, value, StringComparison.OrdinalIgnoreCase))
            {
               return;
            }
            this._visualValue = value;
            NotifyOfPropertyChange(nameof(VisualValue));
         }
      }

      private double? _difference;

      /// <summary>
      /// Gets or sets the difference with the previous value
      /// </summary>
      public double? Difference
      {
         get { return _difference; }
         set
         {
            if (Nullable.Equals(_difference, value))
            {
               return;
            }

            _difference = value;
            NotifyOfPropertyChange(nameof(Difference));
         }
      }

      private double? _differencePercentage;

      /// <summary>
      /// Gets or sets the percentage of difference
      /// </summary>
      public double? DifferencePercentage
      {
         get { return _differencePercentage; }
         set
         {
            if (Nullable.Equals(_differencePercentage, value))
            {
               return;
            }

            _differencePercentage = value;
            NotifyOfPropertyChange(nameof(DifferencePercentage));
         }
      }

      private bool _isDifferent;

      /// <summary>
      /// Gets or sets an indication if the value curretly is displayed is different
      /// </summary>
      public bool IsDifferent
      {
         get { return _isDifferent; }
         set
         {
            if (_isDifferent == value)
            {
               return;
            }

            _isDifferent = value;
            NotifyOfPropertyChange(nameof(IsDifferent));
         }
      }
      private int? _nrOfDecimals;

      /// <summary>
      ///   Gets or sets the numbers of decimals to display.
      /// </summary>
      public int? NrOfDecimals
      {
         get { return this._nrOfDecimals; }
         set
         {
            if (_nrOfDecimals == value)
            {
               return;
            }

            _nrOfDecimals = value;
            NotifyOfPropertyChange(nameof(NrOfDecimals));
         }
      }

      /// <summary>
      ///   Sets VisualValue.
      /// </summary>
      public void SetVisualValue(double? previousValue, string valueOptionName, int? decimals, bool signDifference, bool showDifference)
      {
         // The difference and percentage are stored whatever the display option is, so Difference
         // and DifferencePercentage always reflect the latest previous value.
         double? difference = ValueComparisonHelper.CalculateDifference(previousValue, this.Value);
         // IsDifferent stays false whenever differences are not shown, even if the values differ.
         this.IsDifferent = showDifference && ValueComparisonHelper.CalculateIsDifferent(previousValue, this.Value, difference);
         this.Difference = difference;
         this.DifferencePercentage = ValueComparisonHelper.CalculateDifferencePercentage(previousValue, Value);
         this.NrOfDecimals = decimals;
         // This builds a standard numeric format, for example "N2" for 2 decimals, which formats
         // 1234.5 as 1,234.50 under an invariant-style culture. A null decimals value gives "N",
         // which uses the culture's default number of decimals.
         string formatter = "N" + NrOfDecimals;
         // When differences are hidden, the plain value is shown whatever option is chosen.
         if (valueOptionName == BestmixSequenceComparisonValue.Value.Name || !showDifference)
         {
            // A null Value leaves VisualValue null.
            VisualValue = Value?.ToString(formatter);
         }
         else if (valueOptionName == BestmixSequenceComparisonValue.Difference.Name)
         {
            VisualValue = ValueComparisonHelper.SetSignDifferenceValue(signDifference, Difference, formatter);
         }
         else if (valueOptionName == BestmixSequenceComparisonValue.DifferencePercentage.Name)
         {
            VisualValue = ValueComparisonHelper.SetSignDifferencePercentageValue(signDifference, DifferencePercentage, Difference, formatter);
         }
         else
         {
            // An option name that matches none of the known comparison values fails loudly instead
            // of leaving a stale display value. This is only reached when showDifference is true.
            throw new NotImplementedException("BestmixSequenceComparisonValue " + valueOptionName);
         }
      }
   }
}
