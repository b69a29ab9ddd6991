/*
 * Represents one editable nutrient cost constraint of a recipe, wrapping a NutrientCostConstraint
 * that holds the bounds and the Use flag. The visual bounds and Use read and write straight
 * through to CostConstraint. Each such write converts the shown value into its stored counterpart
 * using the row's factor properties, then marks the row for update through FlagAsChanged. The
 * factors and CurrencyId are read at the moment of that write, so they should hold their intended
 * values before bounds are edited. Each setter returns early on an unchanged value; otherwise it
 * notifies for itself and for every computed property derived from it.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing.FormulaCostConstraints;

public class BatchProcessingRecipeNutrientCostConstraintRow : OverwritableObjectWithListObjects
{
    private int _nutrientId;
    private string _unitDescription;
    private int _numberOfDecimals;
    private string _constraintTypeName;
    private string _changeCostConstraintResultName;
    private int _recipeId;
    private int? _currencyId;
    private bool _useVersions;
    private NutrientConstraint _nutrientConstraint;
    private double? _deviationFactor;
    private double? _maxCostFactor;
    private double? _priceWeightUnitFactor;
    /// <summary>
    /// Null after the parameterless constructor until CostConstraint is assigned, and the visual
    /// properties and Use dereference it.
    /// </summary>
    private NutrientCostConstraint _costConstraint;

    public BatchProcessingRecipeNutrientCostConstraintRow()
    {
    }

    /// <summary>
    /// Use is set last because its setter writes into CostConstraint, so a new CostConstraint for
    /// the same nutrient and constraint type is assigned first, and the row starts flagged as changed.
    /// </summary>
    public BatchProcessingRecipeNutrientCostConstraintRow(int nutrientId, string constraintTypeName)
    {
        NutrientId = nutrientId;
        ConstraintTypeName = constraintTypeName;
        CostConstraint = new NutrientCostConstraint { NutrientId = nutrientId, ConstraintTypeName = constraintTypeName };
        Use = true;
    }

    /// <summary>
    /// Combines recipe, constraint type and nutrient. DomainKeyForSelection drops the recipe, so
    /// rows for the same nutrient and constraint type in different recipes share that key.
    /// </summary>
    [JsonIgnore]
    public string DomainKey => CreateDomainKey(RecipeId, ConstraintTypeName, NutrientId);

    [JsonIgnore]
    public string DomainKeyForSelection => CreateDomainKey(NutrientId, ConstraintTypeName);

    /// <summary>
    /// Serialized under the JSON name Id.
    /// </summary>
    [DomainKeyField(2)]
    [JsonProperty("Id")]
    public int NutrientId
    {
        get => _nutrientId;
        set
        {
            if (_nutrientId == value)
                return;

            _nutrientId = value;
            // Nutrient and PossibleConstraintTypesFilterValue are both computed from this id, so
            // they are announced along with both keys.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(DomainKeyForSelection));
            NotifyOfPropertyChange(nameof(Nutrient));
            NotifyOfPropertyChange(nameof(PossibleConstraintTypesFilterValue));
            NotifyOfPropertyChange(nameof(NutrientId));

        }
    }

    [JsonIgnore]
    public ListNutrient Nutrient =>
        GetListObject<ListNutrient>(NutrientId, true);

    [JsonIgnore]
    public string UnitDescription
    {
        get => _unitDescription;
        set
        {
            // The comparison ignores case, so changing only the letter case of the text counts as
            // no change and raises no notification.
            if (string.Equals(_unitDescription, value, StringComparison.OrdinalIgnoreCase))
                return;

            _unitDescription = value;
            NotifyOfPropertyChange(nameof(UnitDescription));
        }
    }

    [JsonIgnore]
    public int NumberOfDecimals
    {
        get => _numberOfDecimals;
        set
        {
            if (_numberOfDecimals == value)
                return;

            _numberOfDecimals = value;
            NotifyOfPropertyChange(nameof(NumberOfDecimals));
        }
    }

    /// <summary>
    /// Serialized under the JSON name CT.
    /// </summary>
    [JsonProperty("CT")]
    [DomainKeyField(1)]
    public string ConstraintTypeName
    {
        get => _constraintTypeName;
        set
        {
            // A case-only change is ignored, so the stored casing, and with it DomainKey, stays as
            // it was.
            if (string.Equals(_constraintTypeName, value, StringComparison.OrdinalIgnoreCase))
                return;

            _constraintTypeName = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(DomainKeyForSelection));
            NotifyOfPropertyChange(nameof(ConstraintType));
            NotifyOfPropertyChange(nameof(ConstraintTypeName));
        }
    }

    [JsonIgnore]
    public BestmixFormulaNutrientValueType ConstraintType
    {
        // A null name reads as OnProduct; any other name is resolved through GetByName.
        get => ConstraintTypeName is null ? BestmixFormulaNutrientValueType.OnProduct : BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName);
        set
        {
            // Compares derived values, so assigning OnProduct while the name is null changes
            // nothing and raises no notification.
            if (Equals(ConstraintType, value))
                return;

            // Assigning null stores a null name, which the getter then reports as OnProduct.
            ConstraintTypeName = value?.Name;
            NotifyOfPropertyChange(nameof(ConstraintType));
        }
    }

    /// <summary>
    /// Passes true to the filter helper for non-ratio nutrients and false for ratio nutrients.
    /// </summary>
    [JsonIgnore]
    public string PossibleConstraintTypesFilterValue =>
        FormulaNutrientConstraintHelper.GenerateTokenForFilter(!Nutrient.IsRatio);

    public string ChangeCostConstraintResultName
    {
        get => _changeCostConstraintResultName;
        set
        {
            if (string.Equals(_changeCostConstraintResultName, value, StringComparison.OrdinalIgnoreCase))
                return;

            _changeCostConstraintResultName = value;
            NotifyOfPropertyChange(nameof(ChangeCostConstraintResult));
            // HasChanges is derived from this name, so it is re-announced here.
            NotifyOfPropertyChange(nameof(HasChanges));
            NotifyOfPropertyChange(nameof(ChangeCostConstraintResultName));
        }
    }

    [JsonIgnore]
    public BestmixChangeCompositionResult ChangeCostConstraintResult =>
        NorrorelEnum.GetByName<BestmixChangeCompositionResult>(ChangeCostConstraintResultName);

    /// <summary>
    /// Uses ordinal, case-sensitive string equality against the name of Update.
    /// </summary>
    [JsonIgnore]
    public bool HasChanges => ChangeCostConstraintResultName == BestmixChangeCompositionResult.Update.Name;

    /// <summary>
    /// Called by every visual bound setter and by Use after writing into CostConstraint.
    /// </summary>
    public void FlagAsChanged()
    {
        ChangeCostConstraintResultName = BestmixChangeCompositionResult.Update.Name;
    }

    public int RecipeId
    {
        get => _recipeId;
        set
        {
            if (_recipeId == value)
                return;

            _recipeId = value;

            // RecipeInformation reads the recipe, so it is refreshed along with Recipe and
            // DomainKey.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Recipe));
            NotifyOfPropertyChange(nameof(RecipeInformation));
            NotifyOfPropertyChange(nameof(RecipeId));
        }
    }

    /// <summary>
    /// Copied into CostConstraint only when a visual cost bound is set.
    /// </summary>
    public int? CurrencyId
    {
        get => _currencyId;
        set
        {
            if (Nullable.Equals(_currencyId, value))
                return;

            _currencyId = value;
            NotifyOfPropertyChange(nameof(CurrencyId));
        }
    }

    /// <summary>
    /// Resolved from RecipeId on every read through the base class's list-object lookup.
    /// </summary>
    [JsonIgnore]
    public ListRecipe Recipe =>
        GetListObject<ListRecipe>(RecipeId, true);

    public bool UseVersions
    {
        get => _useVersions;
        set
        {
            if (_useVersions == value)
                return;

            _useVersions = value;

            // Toggling this adds or removes the version text in RecipeInformation.
            NotifyOfPropertyChange(nameof(RecipeInformation));
            NotifyOfPropertyChange(nameof(UseVersions));
        }
    }

    /// <summary>
    /// Builds code, description, optional version, site and optional customer. For example, with
    /// UseVersions false and CustomerId -1, only code, description and site appear.
    /// </summary>
    [JsonIgnore]
    public string RecipeInformation =>
      $"{Recipe.Code} - {Recipe.DescriptionOrNoDescription}{(UseVersions ? $" {Recipe.VersionDisplayValue}" : string.Empty)}" +
      $" -  {BestmixToken.Field_Site.TokenTranslatedValue} {Recipe.Site.DescriptionOrNoDescription}" +
      $"{(Recipe.CustomerId == -1 ? string.Empty : $" - {BestmixToken.Field_Customer.TokenTranslatedValue} {Recipe.Customer.DescriptionOrNoDescription}")}";

    public NutrientConstraint NutrientConstraint
    {
        get => _nutrientConstraint;
        set
        {
            if (Equals(_nutrientConstraint, value))
                return;

            _nutrientConstraint = value;
            NotifyOfPropertyChange(nameof(NutrientConstraint));
        }
    }

    /// <summary>
    /// Read only when a visual deviation bound is set; changing it later does not reconvert bounds
    /// that are already stored.
    /// </summary>
    public double? DeviationFactor
    {
        get => _deviationFactor;
        set
        {
            if (Nullable.Equals(_deviationFactor, value))
                return;

            _deviationFactor = value;
            NotifyOfPropertyChange(nameof(DeviationFactor));
        }
    }

    /// <summary>
    /// As with DeviationFactor, changing this or PriceWeightUnitFactor later leaves already stored
    /// cost bounds unchanged.
    /// </summary>
    public double? MaxCostFactor
    {
        get => _maxCostFactor;
        set
        {
            if (Nullable.Equals(_maxCostFactor, value))
                return;

            _maxCostFactor = value;
            NotifyOfPropertyChange(nameof(MaxCostFactor));
        }
    }

    public double? PriceWeightUnitFactor
    {
        get => _priceWeightUnitFactor;
        set
        {
            if (Nullable.Equals(_priceWeightUnitFactor, value))
                return;

            _priceWeightUnitFactor = value;
            NotifyOfPropertyChange(nameof(PriceWeightUnitFactor));
        }
    }

    [JsonIgnore]
    public double? VisualDeviationMinimum
    {
        get => CostConstraint.VisualDeviationMinimum;
        set
        {
            // Compares against the current shown value, which is read from CostConstraint.
            if (Nullable.Equals(VisualDeviationMinimum, value))
                return;

            CostConstraint.VisualDeviationMinimum = value;
            // Stores the shown value divided by DeviationFactor: shown 5 with a factor of 100
            // stores 0.05. If either operand is null, the lifted division stores null.
            CostConstraint.DeviationMinimum = value / DeviationFactor;
            FlagAsChanged();

            NotifyOfPropertyChange(nameof(VisualDeviationMinimum));
        }
    }

    [JsonIgnore]
    public double? VisualDeviationMaximum
    {
        get => CostConstraint.VisualDeviationMaximum;
        set
        {
            if (Nullable.Equals(VisualDeviationMaximum, value))
                return;

            CostConstraint.VisualDeviationMaximum = value;
            // Same conversion as the minimum: the shown value over DeviationFactor, or null if
            // either is null.
            CostConstraint.DeviationMaximum = value / DeviationFactor;
            FlagAsChanged();

            NotifyOfPropertyChange(nameof(VisualDeviationMaximum));
        }
    }

    [JsonIgnore]
    public double? VisualMaximalCostMinimum
    {
        get => CostConstraint.VisualMaximalCostMinimum;
        set
        {
            if (Nullable.Equals(VisualMaximalCostMinimum, value))
                return;

            // Computed before CurrencyId is copied below. In the reverse order it would always be
            // false, and the other bound would never be reconverted.
            var currencyChanged = !Equals(CostConstraint.CurrencyId, CurrencyId);

            CostConstraint.CurrencyId = CurrencyId;
            CostConstraint.VisualMaximalCostMinimum = value;
            // The stored bound is the shown value times MaxCostFactor over PriceWeightUnitFactor:
            // shown 20 with factors 2 and 1000 stores 0.04. Any null operand gives null.
            CostConstraint.MaximalCostMinimum = value * MaxCostFactor / PriceWeightUnitFactor;
            FlagAsChanged();

            // After a currency switch, the other bound is recomputed from its own shown value so
            // that both stored bounds use the new currency. This recomputation does not re-enter
            // either setter.
            if (currencyChanged && CostConstraint.MaximalCostMaximum is not null)
                CostConstraint.MaximalCostMaximum = CostConstraint.VisualMaximalCostMaximum * MaxCostFactor / PriceWeightUnitFactor;

            NotifyOfPropertyChange(nameof(VisualMaximalCostMinimum));

        }
    }

    [JsonIgnore]
    public double? VisualMaximalCostMaximum
    {
        get => CostConstraint.VisualMaximalCostMaximum;
        set
        {
            if (Nullable.Equals(VisualMaximalCostMaximum, value))
                return;

            var currencyChanged = !Equals(CostConstraint.CurrencyId, CurrencyId);

            CostConstraint.CurrencyId = CurrencyId;
            CostConstraint.VisualMaximalCostMaximum = value;
            // Uses the same conversion as the minimum bound, so both stored bounds are built from
            // the same factors.
            CostConstraint.MaximalCostMaximum = value * MaxCostFactor / PriceWeightUnitFactor;
            FlagAsChanged();

            // Mirrors the minimum setter: the other bound is reconverted once, without re-entering
            // a setter.
            if (currencyChanged && CostConstraint.MaximalCostMinimum is not null)
                CostConstraint.MaximalCostMinimum = CostConstraint.VisualMaximalCostMinimum * MaxCostFactor / PriceWeightUnitFactor;

            NotifyOfPropertyChange(nameof(VisualMaximalCostMaximum));

        }
    }

    [JsonIgnore]
    public bool Use
    {
        get => CostConstraint.Use;
        set
        {
            if (Use == value)
                return;

            // The row keeps no copy of its own; the flag lives only in CostConstraint.
            CostConstraint.Use = value;
            FlagAsChanged();

            NotifyOfPropertyChange(nameof(Use));
        }
    }

    public NutrientCostConstraint CostConstraint
    {
        get => _costConstraint;
        set
        {
            if (Equals(_costConstraint, value))
                return;

            _costConstraint = value;

            // The visual properties and Use read through the wrapped object, so all of them are
            // re-announced when it is replaced. Replacing it does not call FlagAsChanged.
            NotifyOfPropertyChange(nameof(VisualDeviationMinimum));
            NotifyOfPropertyChange(nameof(VisualDeviationMaximum));
            NotifyOfPropertyChange(nameof(VisualMaximalCostMinimum));
            NotifyOfPropertyChange(nameof(VisualMaximalCostMaximum));
            NotifyOfPropertyChange(nameof(Use));
            NotifyOfPropertyChange(nameof(CostConstraint));
        }
    }
}
