using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

/// <summary>
///     Row class of a material stock that will reflect on a postion of the Bestmix system
/// </summary>
public class RecipeMultiblendMaterialStockDetailPerSiteRow : OverwritableObjectWithListObjects,
                                                             IMaterialsDetailPerSiteRow,
                                                             INorrorelErrorInfo,
                                                             IHasCustomRowColor,
                                                             IMultiblendMaterialRowWithPriceData
{
    /// <summary>
    /// Backing fields; every setter below compares against these first and raises change
    /// notification only when the value really changes, so repeated assignment from the same source
    /// produces no grid refresh.
    /// </summary>
    int _materialId;
    string? _materialTypeName;

    int _siteId;
    string? _site;

    int _dimensionId;
    string? _dimension;

    double? _visualConsumption;
    double? _visualProductConsumption;
    double? _visualProductConsumptionDiff;
    double? _visualPreviousSolutionConsumption;

    bool _use;
    double? _visualMinimum;
    double? _visualMaximum;
    double? _visualCostPerUnit;
    double? _visualFrom;
    double? _visualTill;
    double? _visualLowerPrice;
    double? _visualUpperPrice;

    double? _visualPrice;
    bool _isPriceOverlay;
    bool _isPriceDefault;
    bool _isPriceReadOnly;
    int? _ingredientPriceSiteId;
    int? _ingredientPriceCustomerId;
    string? _ingredientPriceSite;
    string? _ingredientPriceCustomer;

    bool _isIngredient;
    bool _isRecipe;
    bool _isRecipeBase;
    bool _isProduct;

    string? _error;

    NorrorelColor _rowColor;
    NorrorelColor _alternateRowColor;

    /// <summary>
    ///     Initializes a new instance of the <see cref="RecipeMultiblendMaterialStockDetailPerSiteRow" /> class.
    /// </summary>
    [JsonConstructor]
    public RecipeMultiblendMaterialStockDetailPerSiteRow()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="RecipeMultiblendMaterialStockDetailPerSiteRow" /> class.
    /// </summary>
    /// <param name="site">The row site.</param>
    /// <param name="dimension">The row dimension.</param>
    /// <param name="dimensionSequence">The sequence number of the dimension.</param>
    public RecipeMultiblendMaterialStockDetailPerSiteRow(ListSite site, ListDimension? dimension, int dimensionSequence)
    {
        // Site identity is always taken from the list object; the description falls back through
        // DescriptionOrNoDescription, so Site is not left null for a described site.
        SiteId = site.Id;
        Site = site.DescriptionOrNoDescription;

        // A row without a dimension keeps DimensionId at zero, which makes DomainKey use the
        // three-part form; Dimension stays null and DimensionSequence stays at its default of
        // zero.
        if (dimension is null)
        {
            // Zero is the marker for "no dimension" in DomainKey, so a real dimension with id zero
            // would produce the same key as a row without one.
            DimensionId = 0;
            return;
        }

        // DimensionSequence is get-only and can only be set here, so a row created through the
        // JSON constructor always has sequence zero.
        DimensionId = dimension.Id;
        Dimension = dimension.DescriptionOrNoDescription;
        DimensionSequence = dimensionSequence;
    }

    /// <summary>
    ///     Get the domain key of this instance.
    /// </summary>
    /// <value>The domain key.</value>
    public string DomainKey => DimensionId != 0
                             ? OverwritableObject.CreateDomainKey(MaterialTypedId.Id, MaterialTypedId.DomainTypeName, SiteId, DimensionId)
                             : OverwritableObject.CreateDomainKey(MaterialTypedId.Id, MaterialTypedId.DomainTypeName, SiteId);

    /// <summary>
    ///     Material id to use in domain key.
    /// </summary>
    /// <value>The material identifier.</value>
    [DomainKeyField(1)]
    public int MaterialId
    {
        // MaterialId is one half of MaterialTypedId and part of DomainKey, so both derived
        // properties are notified as well; a collection keyed on DomainKey relies on these
        // notifications to see the key change.
        get => _materialId;
        set
        {
            if (_materialId == value)
            {
                return;
            }

            _materialId = value;
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(MaterialId));
        }
    }

    /// <summary>
    ///     Material type name to use in the domain key.
    /// </summary>
    /// <value>The name of the material type.</value>
    [DomainKeyField(2)]
    public string? MaterialTypeName
    {
        // Changing the type name changes MaterialType, MaterialTypedId and DomainKey at once, so
        // all three are notified before the property itself.
        get => _materialTypeName;
        set
        {
            // Ordinal comparison: names differing only in case count as a change and trigger a key
            // change.
            if (string.Equals(_materialTypeName, value, StringComparison.Ordinal))
            {
                return;
            }

            _materialTypeName = value;
            NotifyOfPropertyChange(nameof(MaterialType));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(MaterialTypeName));
        }
    }

    /// <summary>
    ///     Gets the type of the material.
    /// </summary>
    /// <value>The type of the material.</value>
    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

    /// <summary>
    ///     Gets the material typed identifier.
    /// </summary>
    /// <value>The material typed identifier.</value>
    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId)!;

    /// <summary>
    ///     Gets or sets the site identifier.
    /// </summary>
    /// <value>The site identifier.</value>
    [DomainKeyField(3)]
    public int SiteId
    {
        // SiteId feeds DomainKey in both its forms, so the key is notified whenever the site
        // changes.
        get => _siteId;
        set
        {
            if (_siteId == value)
            {
                return;
            }

            _siteId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(SiteId));
        }
    }

    /// <summary>
    /// Gets or sets the site.
    /// </summary>
    /// <value>The site.</value>
    public string? Site
    {
        get => _site;
        set
        {
            if (string.Equals(_site, value, StringComparison.Ordinal))
            {
                return;
            }

            _site = value;
            NotifyOfPropertyChange(nameof(Site));
        }
    }

    /// <summary>
    /// Gets or sets the dimension identifier.
    /// </summary>
    /// <value>The dimension identifier.</value>
    [DomainKeyField(4)]
    public int DimensionId
    {
        // Moving DimensionId to or from zero also switches DomainKey between its four-part and
        // three-part forms.
        get => _dimensionId;
        set
        {
            if (_dimensionId == value)
            {
                return;
            }

            _dimensionId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(DimensionId));
        }
    }

    /// <summary>
    /// Gets or sets the dimension.
    /// </summary>
    /// <value>The dimension.</value>
    public string? Dimension
    {
        get => _dimension;
        set
        {
            if (string.Equals(_dimension, value, StringComparison.Ordinal))
            {
                return;
            }

            _dimension = value;
            NotifyOfPropertyChange(nameof(Dimension));
        }
    }

    /// <summary>
    ///     Gets the dimension sequence.
    /// </summary>
    /// <value>The dimension sequence.</value>
    public int DimensionSequence { get; }

    /// <summary>
    ///     Sets the material stock constraint details.
    /// </summary>
    /// <param name="materialConstraint">The material constraint.</param>
    /// <returns>RecipeMultiblendMaterialStockDetailPerSiteRow.</returns>
    public RecipeMultiblendMaterialStockDetailPerSiteRow SetMaterialStockConstraint(FormulaProjectMaterialStockConstraint materialConstraint)
    {
        // Unlike UpdateMaterialStockConstraint, which silently ignores null, this method treats a
        // null constraint as a caller error.
        _ = materialConstraint ?? throw new ArgumentNullException(nameof(materialConstraint));

        // Identity is assigned before the rest, so DomainKey and MaterialTypedId reflect the new
        // material before any value notifications reach listeners.
        MaterialId = materialConstraint.Id;
        MaterialTypeName = materialConstraint.MaterialTypeName;
        Use = materialConstraint.Use;
        // Consumption values go through one helper so the product difference is computed from the
        // freshly assigned values, not from those of a previous constraint.
        SetConsumptionValues(materialConstraint.VisualConsumption, materialConstraint.VisualProductConsumption, materialConstraint.VisualPreviousSolutionConsumption);
        VisualMinimum = materialConstraint.VisualMinimum;
        VisualMaximum = materialConstraint.VisualMaximum;
        VisualCostPerUnit = materialConstraint.VisualCostUnit;
        VisualFrom = materialConstraint.VisualCostFrom;
        VisualTill = materialConstraint.VisualCostTill;
        VisualLowerPrice = materialConstraint.VisualLowerPrice;
        VisualUpperPrice = materialConstraint.VisualUpperPrice;
        // The four type flags are derived from the type name alone; they are independent setters,
        // so more than one may be true if the helper methods overlap.
        IsIngredient = DomainTypeHelper.IsIngredient(materialConstraint.MaterialTypeName);
        IsRecipeBase = DomainTypeHelper.IsRecipeBase(materialConstraint.MaterialTypeName);
        IsRecipe = DomainTypeHelper.IsRecipe(materialConstraint.MaterialTypeName);
        IsProduct = DomainTypeHelper.IsProduct(materialConstraint.MaterialTypeName);
        // Returns this so construction and population can be chained in one expression.
        return this;
    }

    /// <summary>
    /// Sets all three consumption figures, then derives the product difference.
    /// </summary>
    void SetConsumptionValues(double? visualConsumption, double? visualProductConsumption, double? visualPreviousConsumption)
    {
        VisualConsumption = visualConsumption;
        VisualProductConsumption = visualProductConsumption;
        VisualPreviousSolutionConsumption = visualPreviousConsumption;

        // When product consumption is null the previous difference is kept, not cleared, so a row
        // reused for another constraint can show a stale difference. Example: consumption 120 and
        // product consumption 100 give a difference of 20.
        if (VisualProductConsumption is not null)
        {
            // Lifted subtraction: a null VisualConsumption yields a null difference even though
            // product consumption is set.
            VisualProductConsumptionDiff = VisualConsumption - VisualProductConsumption;
        }
    }

    /// <summary>
    /// Gets or sets the visual consumption.
    /// </summary>
    /// <value>The visual consumption.</value>
    public double? VisualConsumption
    {
        get => _visualConsumption;
        set
        {
            // Equals on boxed nullable doubles: null equals null, and a value equals the same
            // value, so unchanged assignments are skipped.
            if (Equals(_visualConsumption, value))
            {
                return;
            }

            _visualConsumption = value;
            // VisualConsumptionDiff is computed, not stored, so the consumption setters must
            // notify it for the grid to refresh.
            NotifyOfPropertyChange(nameof(VisualConsumptionDiff));
            NotifyOfPropertyChange(nameof(VisualConsumption));
        }
    }

    /// <summary>
    /// Gets or sets the visual product consumption.
    /// </summary>
    /// <value>The visual product consumption.</value>
    public double? VisualProductConsumption
    {
        get => _visualProductConsumption;
        set
        {
            if (Equals(_visualProductConsumption, value))
            {
                return;
            }

            _visualProductConsumption = value;
            NotifyOfPropertyChange(nameof(VisualProductConsumption));
        }
    }

    /// <summary>
    /// Gets or sets the visual product consumption diff.
    /// </summary>
    /// <value>The visual product consumption diff.</value>
    public double? VisualProductConsumptionDiff
    {
        get => _visualProductConsumptionDiff;
        set
        {
            if (Equals(_visualProductConsumptionDiff, value))
            {
                return;
            }

            _visualProductConsumptionDiff = value;
            NotifyOfPropertyChange(nameof(VisualProductConsumptionDiff));
        }
    }

    /// <summary>
    /// Gets or sets the visual previous consumption.
    /// </summary>
    /// <value>The visual previous consumption.</value>
    public double? VisualPreviousSolutionConsumption
    {
        get => _visualPreviousSolutionConsumption;
        set
        {
            if (Equals(_visualPreviousSolutionConsumption, value))
            {
                return;
            }

            _visualPreviousSolutionConsumption = value;
            // The previous solution value is the other operand of VisualConsumptionDiff, hence the
            // extra notification.
            NotifyOfPropertyChange(nameof(VisualConsumptionDiff));
            NotifyOfPropertyChange(nameof(VisualPreviousSolutionConsumption));
        }
    }

    /// <summary>
    /// Gets the visual consumption diff.
    /// </summary>
    /// <value>The visual consumption diff.</value>
    public double? VisualConsumptionDiff
    {
        get
        {
            // Null when either operand is null. Example: consumption 80 against a previous
            // solution of 95 gives -15.
            return VisualConsumption - VisualPreviousSolutionConsumption;
        }
    }

    /// <summary>
    /// Updates the constraint with the values from the fixed constraint.
    /// </summary>
    /// <param name="materialConstraint">The material constraint.</param>
    public void UpdateMaterialStockConstraint(FormulaProjectMaterialStockConstraint materialConstraint)
    {
        // A null constraint leaves the row unchanged; only Use, minimum and maximum are refreshed,
        // while identity, consumption and cost stay as first set.
        if (materialConstraint is null)
        {
            return;
        }

        Use = materialConstraint.Use;
        VisualMinimum = materialConstraint.VisualMinimum;
        VisualMaximum = materialConstraint.VisualMaximum;
    }

    /// <summary>
    /// Gets or sets the use.
    /// </summary>
    /// <value>The use value.</value>
    public bool Use
    {
        get => _use;
        set
        {
            if (_use == value)
            {
                return;
            }

            _use = value;
            NotifyOfPropertyChange(nameof(Use));
        }
    }

    /// <summary>
    ///     Gets or sets the visual minimum.
    /// </summary>
    /// <value>The visual minimum.</value>
    public double? VisualMinimum
    {
        get => _visualMinimum;
        set
        {
            if (Equals(_visualMinimum, value))
            {
                return;
            }

            _visualMinimum = value;
            NotifyOfPropertyChange(nameof(VisualMinimum));
        }
    }

    /// <summary>
    ///     Gets or sets the visual maximum.
    /// </summary>
    /// <value>The visual maximum.</value>
    public double? VisualMaximum
    {
        get => _visualMaximum;
        set
        {
            if (Equals(_visualMaximum, value))
            {
                return;
            }

            _visualMaximum = value;
            NotifyOfPropertyChange(nameof(VisualMaximum));
        }
    }

    /// <summary>
    /// Gets or sets the cost per unit.
    /// </summary>
    /// <value>The cost per unit.</value>
    public double? VisualCostPerUnit
    {
        get => _visualCostPerUnit;
        set
        {
            if (Equals(_visualCostPerUnit, value))
            {
                return;
            }

            _visualCostPerUnit = value;
            NotifyOfPropertyChange(nameof(VisualCostPerUnit));
        }
    }

    /// <summary>
    /// Gets or sets the cost from value.
    /// </summary>
    /// <value>The cost from value.</value>
    public double? VisualFrom
    {
        get => _visualFrom;
        set
        {
            if (Equals(_visualFrom, value))
            {
                return;
            }

            _visualFrom = value;
            NotifyOfPropertyChange(nameof(VisualFrom));
        }
    }

    /// <summary>
    /// Gets or sets the cost till value.
    /// </summary>
    /// <value>The cost till value.</value>
    public double? VisualTill
    {
        get => _visualTill;
        set
        {
            if (Equals(_visualTill, value))
            {
                return;
            }

            _visualTill = value;
            NotifyOfPropertyChange(nameof(VisualTill));
        }
    }

    /// <summary>
    /// Gets or sets the lower price.
    /// </summary>
    /// <value>The lower price.</value>
    public double? VisualLowerPrice
    {
        get => _visualLowerPrice;
        set
        {
            if (Equals(_visualLowerPrice, value))
            {
                return;
            }

            _visualLowerPrice = value;
            NotifyOfPropertyChange(nameof(VisualLowerPrice));
        }
    }

    /// <summary>
    /// Gets or sets the upper price.
    /// </summary>
    /// <value>The upper price.</value>
    public double? VisualUpperPrice
    {
        get => _visualUpperPrice;
        set
        {
            if (Equals(_visualUpperPrice, value))
            {
                return;
            }

            _visualUpperPrice = value;
            NotifyOfPropertyChange(nameof(VisualUpperPrice));
        }
    }

    /// <summary>
    /// Sets the price data.
    /// </summary>
    /// <param name="projectMaterial">The project material.</param>
    public void SetPriceData(FormulaProjectMaterial projectMaterial)
    {
        // Copies the material's price state wholesale; a missing price site or customer is written
        // as null, clearing any earlier description.
        VisualPrice = projectMaterial.VisualPrice;
        IsPriceOverlay = projectMaterial.IsPriceOverlay;
        IsPriceDefault = projectMaterial.IsPriceDefault;
        IsPriceReadOnly = projectMaterial.IsPriceReadOnly;
        IngredientPriceSiteId = projectMaterial.IngredientPriceSiteId;
        IngredientPriceCustomerId = projectMaterial.IngredientPriceCustomerId;
        IngredientPriceSite = projectMaterial.IngredientPriceSite?.DescriptionOrNoDescription;
        IngredientPriceCustomer = projectMaterial.IngredientPriceCustomer?.DescriptionOrNoDescription;
    }

    /// <summary>
    /// Gets or sets the visual price.
    /// </summary>
    /// <value>
    /// The visual price.
    /// </value>
    public double? VisualPrice
    {
        get => _visualPrice;
        set
        {
            if (Equals(_visualPrice, value))
            {
                return;
            }

            _visualPrice = value;
            NotifyOfPropertyChange(nameof(VisualPrice));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is price overlay.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is price overlay; otherwise, <c>false</c>.
    /// </value>
    public bool IsPriceOverlay
    {
        get => _isPriceOverlay;
        set
        {
            if (_isPriceOverlay == value)
            {
                return;
            }

            _isPriceOverlay = value;
            NotifyOfPropertyChange(nameof(IsPriceOverlay));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is price default.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is price default; otherwise, <c>false</c>.
    /// </value>
    public bool IsPriceDefault
    {
        get => _isPriceDefault;
        set
        {
            if (_isPriceDefault == value)
            {
                return;
            }

            _isPriceDefault = value;
            NotifyOfPropertyChange(nameof(IsPriceDefault));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is price read only.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is price read only; otherwise, <c>false</c>.
    /// </value>
    public bool IsPriceReadOnly
    {
        get => _isPriceReadOnly;
        set
        {
            if (_isPriceReadOnly == value)
            {
                return;
            }

            _isPriceReadOnly = value;
            NotifyOfPropertyChange(nameof(IsPriceReadOnly));
        }
    }

    /// <summary>
    /// Gets or sets the ingredient price site id.
    /// </summary>
    /// <value>
    /// The ingredient price site id.
    /// </value>
    public int? IngredientPriceSiteId
    {
        get => _ingredientPriceSiteId;
        set
        {
            if (Equals(_ingredientPriceSiteId, value))
            {
                return;
            }

            _ingredientPriceSiteId = value;
            NotifyOfPropertyChange(nameof(IngredientPriceSiteId));
        }
    }

    /// <summary>
    /// Gets or sets the ingredient price customer id.
    /// </summary>
    /// <value>
    /// The ingredient price customer id.
    /// </value>
    public int? IngredientPriceCustomerId
    {
        get => _ingredientPriceCustomerId;
        set
        {
            if (Equals(_ingredientPriceCustomerId, value))
            {
                return;
            }

            _ingredientPriceCustomerId = value;
            NotifyOfPropertyChange(nameof(IngredientPriceCustomerId));
        }
    }

    /// <summary>
    /// Gets or sets the ingredient price site.
    /// </summary>
    /// <value>The ingredient price site.</value>
    public string? IngredientPriceSite
    {
        get => _ingredientPriceSite;
        set
        {
            if (string.Equals(_ingredientPriceSite, value, StringComparison.Ordinal))
            {
                return;
            }

            _ingredientPriceSite = value;
            NotifyOfPropertyChange(nameof(IngredientPriceSite));
        }
    }

    /// <summary>
    /// Gets or sets the ingredient price customer.
    /// </summary>
    /// <value>The ingredient price customer.</value>
    public string? IngredientPriceCustomer
    {
        get => _ingredientPriceCustomer;
        set
        {
            if (string.Equals(_ingredientPriceCustomer, value, StringComparison.Ordinal))
            {
                return;
            }

            _ingredientPriceCustomer = value;
            NotifyOfPropertyChange(nameof(IngredientPriceCustomer));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is ingredient.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is ingredient; otherwise, <c>false</c>.
    /// </value>
    public bool IsIngredient
    {
        get => _isIngredient;
        set
        {
            if (_isIngredient == value)
            {
                return;
            }

            _isIngredient = value;
            NotifyOfPropertyChange(nameof(IsIngredient));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is recipe.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is recipe; otherwise, <c>false</c>.
    /// </value>
    public bool IsRecipe
    {
        get => _isRecipe;
        set
        {
            if (_isRecipe == value)
            {
                return;
            }

            _isRecipe = value;
            NotifyOfPropertyChange(nameof(IsRecipe));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is recipe base.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is recipe base; otherwise, <c>false</c>.
    /// </value>
    public bool IsRecipeBase
    {
        get => _isRecipeBase;
        set
        {
            if (_isRecipeBase == value)
            {
                return;
            }

            _isRecipeBase = value;
            NotifyOfPropertyChange(nameof(IsRecipeBase));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is product.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is product; otherwise, <c>false</c>.
    /// </value>
    public bool IsProduct
    {
        get => _isProduct;
        set
        {
            if (_isProduct == value)
            {
                return;
            }

            _isProduct = value;
            NotifyOfPropertyChange(nameof(IsProduct));
        }
    }

    /// <summary>
    /// Gets or sets the error.
    /// </summary>
    /// <value>The error.</value>
    [JsonIgnore]
    public string? Error
    {
        get => _error;
        set
        {
            // Reference-style string comparison through the operator, which for strings compares
            // content ordinally.
            if (_error == value)
            {
                return;
            }

            _error = value;
            NotifyOfPropertyChange(nameof(Error));
        }
    }

    /// <summary>
    /// Gets the column validation error for the specified column name.
    /// </summary>
    /// <param name="columnName">Name of the column.</param>
    /// <returns>
    /// The validation error message for the specified column.
    /// </returns>
    [JsonIgnore]
    public string? this[string columnName] => null;

    /// <summary>
    /// Sets the entity error.
    /// </summary>
    /// <param name="message">The message.</param>
    public void SetEntityError(NorrorelTranslateToken message)
    {
        // The translated text is stored, not the token, so the shown message does not follow a
        // later language change.
        Error = message.TokenTranslatedValue;
    }

    /// <summary>
    ///     Gets or sets the color of the row.
    /// </summary>
    /// <value>The color of the row.</value>
    [JsonIgnore]
    public NorrorelColor RowColor
    {
        get => _rowColor;
        set
        {
            // Equals is used so value-type colours compare by content and assigning the same
            // colour raises no notification.
            if (Equals(_rowColor, value))
            {
                return;
            }

            _rowColor = value;
            NotifyOfPropertyChange(nameof(RowColor));
        }
    }

    /// <summary>
    ///     Gets or sets the color of the alternate row.
    /// </summary>
    /// <value>The color of the alternate row.</value>
    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
        get => _alternateRowColor;
        set
        {
            if (Equals(_alternateRowColor, value))
            {
                return;
            }

            _alternateRowColor = value;
            NotifyOfPropertyChange(nameof(AlternateRowColor));
        }
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString() => $"{MaterialTypedId} - {Site}";
}
