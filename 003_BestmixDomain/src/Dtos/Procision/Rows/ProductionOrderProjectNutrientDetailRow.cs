namespace Bestmix.Domain.Dtos.Procision.Rows
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.DomainPropertyAttributes;
  using Norrorel.Framework.Blobs;
  using Norrorel.Framework.Core;
  using Norrorel.Framework.DomainObjectInterfaces;
  using Bestmix.Domain.NorrorelEnums;
  using Bestmix.Domain.Blobs;
  using Bestmix.Domain.DomainObjectInterfaces;
  using Bestmix.Domain.DomainObjects.Procision;
  using Bestmix.Domain.DomainTypes;
  using Bestmix.Domain.Helpers;
  using Bestmix.Domain.ListObjects;
  using Newtonsoft.Json;

  public class ProductionOrderProjectNutrientDetailRow
    : BlobValue,
  IHasNutrientConstraintsDecoration,
  INorrorelErrorInfo,
  IDataErrorInfo,
  IHasCustomRowColor
  {
    int nutrientId;
    string nutrientValueTypeName;
    string formulaTypeName;
    int formulaId;
    string code;
    string description;
    string extendedDescription;
    string productCode;
    string productSite;
    string productCustomer;
    string productDescription;
    bool isAnyProductionOrderApprovedOrArchived;
    int numberOfDecimals;
    ListUnit unit;
    AnalysisDisplayValue displayValueOnType;
    double? productDisplayValueOnType;
    bool? productCalculatedDisplayValueOnType;
    bool use;
    bool? minimumFromEquation;
    double? visualMinimum;
    bool? maximumFromEquation;
    double? visualMaximum;
    bool? lowerLimitFromEquation;
    double? visualLowerLimit;
    bool? upperLimitFromEquation;
    double? visualUpperLimit;
    bool? targetFromEquation;
    double? visualTarget;
    bool? supplyFromEquation;
    double? visualSupply;
    bool subOptimal;
    bool isNotEmptyOrDefault;
    string error;
    bool nutrientIsBlockedBySecurity;
    NorrorelColor rowColor;
    NorrorelColor alternateRowColor;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectNutrientDetailRow"/> class.
    /// </summary>
    [JsonConstructor]
    public ProductionOrderProjectNutrientDetailRow()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectNutrientDetailRow"/> class.
    /// </summary>
    /// <param name="nutrientId">The nutrient id.</param>
    /// <param name="constraintTypeName">Name of the constraint type.</param>
    /// <param name="productionOrder">The production order.</param>
    /// <param name="isAnyProductionOrderApprovedOrArchived">A value indicating whether any production order approved or archived.</param>
    /// <param name="nutrientIsBlockedBySecurity">A value indicating whether [nutrient is blocked by security]</param>
    public ProductionOrderProjectNutrientDetailRow(
      int nutrientId,
      string constraintTypeName,
      ProductionOrder productionOrder,
      bool isAnyProductionOrderApprovedOrArchived,
      bool nutrientIsBlockedBySecurity)
    {
      // The key fields are set first, so SetProductionOrder, called next, also sets the formula
      // type and id, which complete the domain key.
      this.NutrientId = nutrientId;
      this.NutrientValueTypeName = constraintTypeName;
      this.SetProductionOrder(productionOrder);
      this.IsAnyProductionOrderApprovedOrArchived = isAnyProductionOrderApprovedOrArchived;
      // This must come after nothing else, since the blocked state also depends on
      // IsNotEmptyOrDefault, which only SetNutrientConstraint fills in.
      this.NutrientIsNutrientIsBlockedBySecurity = nutrientIsBlockedBySecurity;
    }

    /// <inheritdoc />
    public override string DomainKey =>
      OverwritableObject.CreateDomainKey(
        this.NutrientId,
        this.NutrientValueTypeName,
        this.FormulaTypeName,
        this.FormulaId);

    //---------------------------------------------------------------------------------------------
    // KEY FIELDS
    //---------------------------------------------------------------------------------------------
    /// <summary>
    /// Gets or sets the nutrient id.
    /// </summary>
    /// <value>The nutrient id.</value>
    [ProtectedField]
    [DomainKeyField(1)]
    [JsonProperty("NutId")]
    [RequiredField]
    public int NutrientId
    {
      get
      {
        return this.nutrientId;
      }

      set
      {
        // Skips the notices when the value is unchanged. A change must announce DomainKey and
        // SequenceId too, because both are computed from this id.
        if (this.nutrientId == value)
        {
          return;
        }

        this.nutrientId = value;
        this.NotifyOfPropertyChange(nameof(this.DomainKey));
        this.NotifyOfPropertyChange(nameof(this.SequenceId));
        this.NotifyOfPropertyChange(nameof(this.NutrientId));
      }
    }

    /// <summary>
    /// Gets or sets the nutrient constraint value type.
    /// </summary>
    /// <value>The nutrient constraint value type.</value>
    [RequiredField]
    [DomainKeyField(2)]
    [JsonProperty("ValType")]
    [ProtectedField]
    public string NutrientValueTypeName
    {
      get
      {
        return this.nutrientValueTypeName;
      }

      set
      {
        // Ordinal comparison, so a change in case counts as a new value type. The parsed value
        // type and the sequence id are derived from this name, so their notices are raised as
        // well.
        if (string.Equals(this.nutrientValueTypeName, value, StringComparison.Ordinal))
        {
          return;
        }

        this.nutrientValueTypeName = value;
        this.NotifyOfPropertyChange(nameof(this.DomainKey));
        this.NotifyOfPropertyChange(nameof(this.NutrientValueType));
        this.NotifyOfPropertyChange(nameof(this.SequenceId));
        this.NotifyOfPropertyChange(nameof(this.NutrientValueTypeName));
      }
    }

    /// <summary>
    /// Gets the nutrient constraint value type.
    /// </summary>
    /// <value>The nutrient constraint value type.</value>
    [JsonIgnore]
    public BestmixFormulaNutrientValueType NutrientValueType => BestmixFormulaNutrientValueType.GetByName(this.NutrientValueTypeName);

    /// <summary>
    /// Gets the sequence id.
    /// </summary>
    /// <value>The sequence id.</value>
    [JsonIgnore]
    public int SequenceId => NutrientSequenceHelper.CalculateSequenceId(this.NutrientId, this.NutrientValueType);

    /// <summary>
    /// Sets the production order.
    /// </summary>
    /// <param name="productionOrder">The production order.</param>
    void SetProductionOrder(ProductionOrder productionOrder)
    {
      // Fills the third and fourth domain key fields; the formula type is always the production
      // order domain type for rows built this way.
      this.FormulaId = productionOrder.Id;
      this.FormulaTypeName = BestmixDomainType.ProductionOrder.Name;
      this.Code = productionOrder.Code;
      this.Description = productionOrder.DescriptionText;
      this.ExtendedDescription = productionOrder.ExtendedDescriptionText;
      this.ProductCode = productionOrder.ProductCode;
      this.ProductSite = productionOrder.SiteDescription;
      this.ProductCustomer = productionOrder.CustomerDescription;
      // Left null when the order has no product master.
      this.ProductDescription = productionOrder.ProductMaster?.DescriptionOrNoDescription;
    }

    //---------------------------------------------------------------------------------------------
    // KEY OBJECT PROPERTIES
    //---------------------------------------------------------------------------------------------
    /// <summary>
    /// Gets or sets the type of the formula.
    /// </summary>
    /// <value>The type of the formula.</value>
    [RequiredField]
    [DomainKeyField(3)]
    [JsonProperty("FTN")]
    [ProtectedField]
    public string FormulaTypeName
    {
      get
      {
        return this.formulaTypeName;
      }

      set
      {
        // Part of the domain key and of the typed formula id, so both are announced as well.
        if (string.Equals(this.formulaTypeName, value, StringComparison.Ordinal))
        {
          return;
        }

        this.formulaTypeName = value;
        this.NotifyOfPropertyChange(nameof(this.DomainKey));
        this.NotifyOfPropertyChange(nameof(this.FormulaTypedId));
        this.NotifyOfPropertyChange(nameof(this.FormulaTypeName));
      }
    }

    /// <summary>
    /// Gets or sets the formula id.
    /// </summary>
    /// <value>The formula id.</value>
    [DomainKeyField(4)]
    [JsonProperty("FID")]
    public int FormulaId
    {
      get
      {
        return this.formulaId;
      }

      set
      {
        // Part of the domain key and of the typed formula id, so both are announced as well.
        if (this.formulaId == value)
        {
          return;
        }

        this.formulaId = value;
        this.NotifyOfPropertyChange(nameof(this.DomainKey));
        this.NotifyOfPropertyChange(nameof(this.FormulaTypedId));
        this.NotifyOfPropertyChange(nameof(this.FormulaId));
      }
    }

    /// <summary>
    /// Gets the formula typed id.
    /// </summary>
    /// <value>The formula typed id.</value>
    [JsonIgnore]
    public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(this.FormulaTypeName, this.FormulaId);

    /// <summary>
    /// Gets or sets the code.
    /// </summary>
    /// <value>The code.</value>
    public string Code
    {
      get
      {
        return this.code;
      }

      set
      {
        if (string.Equals(this.code, value, StringComparison.Ordinal))
        {
          return;
        }

        this.code = value;
        this.NotifyOfPropertyChange(nameof(this.Code));
      }
    }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>The description.</value>
    public string Description
    {
      get
      {
        return this.description;
      }

      set
      {
        if (string.Equals(this.description, value, StringComparison.Ordinal))
        {
          return;
        }

        this.description = value;
        this.NotifyOfPropertyChange(nameof(this.Description));
      }
    }

    /// <summary>
    /// Gets or sets the extended description.
    /// </summary>
    /// <value>The extended description.</value>
    public string ExtendedDescription
    {
      get
      {
        return this.extendedDescription;
      }

      set
      {
        if (string.Equals(this.extendedDescription, value, StringComparison.Ordinal))
        {
          return;
        }

        this.extendedDescription = value;
        this.NotifyOfPropertyChange(nameof(this.ExtendedDescription));
      }
    }

    /// <summary>
    /// Gets or sets the product code.
    /// </summary>
    /// <value>The product code.</value>
    public string ProductCode
    {
      get
      {
        return this.productCode;
      }

      set
      {
        if (string.Equals(this.productCode, value, StringComparison.Ordinal))
        {
          return;
        }

        this.productCode = value;
        this.NotifyOfPropertyChange(nameof(this.ProductCode));
      }
    }

    /// <summary>
    /// Gets or sets the product site.
    /// </summary>
    /// <value>The product site.</value>
    public string ProductSite
    {
      get
      {
        return this.productSite;
      }

      set
      {
        if (string.Equals(this.productSite, value, StringComparison.Ordinal))
        {
          return;
        }

        this.productSite = value;
        this.NotifyOfPropertyChange(nameof(this.ProductSite));
      }
    }

    /// <summary>
    /// Gets or sets the product customer.
    /// </summary>
    /// <value>The product customer.</value>
    public string ProductCustomer
    {
      get
      {
        return this.productCustomer;
      }

      set
      {
        if (string.Equals(this.productCustomer, value, StringComparison.Ordinal))
        {
          return;
        }

        this.productCustomer = value;
        this.NotifyOfPropertyChange(nameof(this.ProductCustomer));
      }
    }

    /// <summary>
    /// Gets or sets the product description.
    /// </summary>
    /// <value>The product description.</value>
    public string ProductDescription
    {
      get
      {
        return this.productDescription;
      }

      set
      {
        if (string.Equals(this.productDescription, value, StringComparison.Ordinal))
        {
          return;
        }

        this.productDescription = value;
        this.NotifyOfPropertyChange(nameof(this.ProductDescription));
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether any production order is approved or archived.
    /// </summary>
    /// <value><c>true</c> if any production order is approved or archived; otherwise, <c>false</c>.</value>
    public bool IsAnyProductionOrderApprovedOrArchived
    {
      get
      {
        return this.isAnyProductionOrderApprovedOrArchived;
      }

      set
      {
        if (this.isAnyProductionOrderApprovedOrArchived == value)
        {
          return;
        }

        this.isAnyProductionOrderApprovedOrArchived = value;
        this.NotifyOfPropertyChange(nameof(this.IsAnyProductionOrderApprovedOrArchived));
      }
    }

    /// <summary>
    /// Gets or sets the number of decimals.
    /// </summary>
    /// <value>The number of decimals.</value>
    public int NumberOfDecimals
    {
      get
      {
        return this.numberOfDecimals;
      }

      set
      {
        if (this.numberOfDecimals == value)
        {
          return;
        }

        this.numberOfDecimals = value;
        this.NotifyOfPropertyChange(nameof(this.NumberOfDecimals));
      }
    }

    /// <summary>
    /// Gets or sets the unit.
    /// </summary>
    /// <value>The unit.</value>
    public ListUnit Unit
    {
      get
      {
        return this.unit;
      }

      set
      {
        // Static object.Equals is used so that a null on either side compares without throwing.
        if (Equals(this.unit, value))
        {
          return;
        }

        this.unit = value;
        this.NotifyOfPropertyChange(nameof(this.Unit));
      }
    }

    /// <summary>
    /// Sets the analysis value.
    /// </summary>
    /// <param name="analysisValue">The analysis value.</param>
    /// <returns>ProductionOrderProjectNutrientDetailRow.</returns>
    public ProductionOrderProjectNutrientDetailRow SetAnalysisValue(AnalysisValue analysisValue)
    {
      // Every conversion uses NutrientValueType, which is parsed from NutrientValueTypeName, so
      // the value type has to be set before this call, as the constructor does.
      this.DisplayValueOnType = FormulaNutrientConstraintHelper.GetDisplayValueOnType(analysisValue, this.NutrientValueType);
      this.SupplyFromEquation = analysisValue.SupplyFromEquation;
      this.VisualSupply = FormulaNutrientConstraintHelper.GetDisplaySupplyValueOnType(analysisValue, this.NutrientValueType);
      // Decimals and unit come from the analysis formatter for this value type and are replaced on
      // every call.
      this.NumberOfDecimals = FormulaNutrientConstraintHelper.GetNumberOfDecimals(this.NutrientValueType, analysisValue.NutrientDisplayFormatter);
      this.Unit = FormulaNutrientConstraintHelper.GetUnit(this.NutrientValueType, analysisValue.NutrientDisplayFormatter);

      return this;
    }

    /// <summary>
    /// Sets the product analysis value.
    /// </summary>
    /// <param name="productAnalysisValue">The -value.</param>
    /// <returns>ProductionOrderProjectNutrientDetailRow.</returns>
    public ProductionOrderProjectNutrientDetailRow SetProductAnalysisValue(AnalysisValue productAnalysisValue)
    {
      // The supply value for the type is preferred; the plain display value is used only when
      // there is no supply value. The ?. guards show that a missing display value leaves the
      // product value null instead of failing.
      this.ProductDisplayValueOnType = FormulaNutrientConstraintHelper.GetDisplaySupplyValueOnType(productAnalysisValue, this.NutrientValueType) ??
                                       FormulaNutrientConstraintHelper.GetDisplayValueOnType(productAnalysisValue, this.NutrientValueType)?.Value;
      // A null product analysis leaves this flag null; the helper calls above are handed the same
      // null.
      this.ProductCalculatedDisplayValueOnType = productAnalysisValue?.SupplyFromEquation;

      return this;
    }

    /// <summary>
    /// Gets or sets the value of the display.
    /// </summary>
    /// <value>The value of the display.</value>
    public AnalysisDisplayValue DisplayValueOnType
    {
      get
      {
        return this.displayValueOnType;
      }

      set
      {
        // Static object.Equals is used, so reference or value equality depends on how
        // AnalysisDisplayValue overrides Equals. A change updates HasValue, the compared value and
        // both differences.
        if (Equals(this.displayValueOnType, value))
        {
          return;
        }

        this.displayValueOnType = value;
        this.NotifyOfPropertyChange(nameof(this.HasValue));
        this.NotifyOfPropertyChange(nameof(this.CalculatedDisplayValueOnType));
        this.NotifyOfPropertyChange(nameof(this.VisualDifferenceAbsolute));
        this.NotifyOfPropertyChange(nameof(this.VisualDifferencePercentage));
        this.NotifyOfPropertyChange(nameof(this.DisplayValueOnType));
      }
    }

    /// <summary>
    /// Gets or sets the product value of the display.
    /// </summary>
    /// <value>The product value of the display.</value>
    public double? ProductDisplayValueOnType
    {
      get
      {
        return this.productDisplayValueOnType;
      }

      set
      {
        // Nullable.Equals treats two nulls as equal, so clearing a value that is already null
        // raises no notice.
        if (Nullable.Equals(this.productDisplayValueOnType, value))
        {
          return;
        }

        this.productDisplayValueOnType = value;
        this.NotifyOfPropertyChange(nameof(this.ProductDisplayValueOnType));
      }
    }

    /// <summary>
    /// Gets or sets the product related value of the display.
    /// </summary>
    /// <value>The product related value of the display.</value>
    public bool? ProductCalculatedDisplayValueOnType
    {
      get
      {
        return this.productCalculatedDisplayValueOnType;
      }

      set
      {
        if (Nullable.Equals(this.productCalculatedDisplayValueOnType, value))
        {
          return;
        }

        this.productCalculatedDisplayValueOnType = value;
        this.NotifyOfPropertyChange(nameof(this.ProductCalculatedDisplayValueOnType));
      }
    }

    /// <summary>
    /// Gets the has value.
    /// </summary>
    /// <value>The has value.</value>
    [JsonIgnore]
    public bool HasValue => this.DisplayValueOnType?.Value.HasValue == true;

    //---------------------------------------------------------------------------------------------
    // CONSTRAINT PROPERTIES
    //---------------------------------------------------------------------------------------------
    /// <summary>
    /// Sets the nutrient constraint.
    /// </summary>
    /// <param name="nutrientConstraint">The equation constraint.</param>
    /// <returns>ProductionOrderProjectNutrientDetailRow.</returns>
    public ProductionOrderProjectNutrientDetailRow SetNutrientConstraint(NutrientConstraint nutrientConstraint)
    {
      // Takes a copy of every limit and flag from the constraint, one at a time. Each setter
      // raises its own notices, so HasConstraint and the differences are re-announced after each
      // assignment. Supply is not copied here; it comes from SetAnalysisValue.
      this.Use = nutrientConstraint.Use;
      this.MinimumFromEquation = nutrientConstraint.MinimumFromEquation;
      this.VisualMinimum = nutrientConstraint.VisualMinimum;
      this.MaximumFromEquation = nutrientConstraint.MaximumFromEquation;
      this.VisualMaximum = nutrientConstraint.VisualMaximum;
      this.LowerLimitFromEquation = nutrientConstraint.LowerLimitFromEquation;
      this.VisualLowerLimit = nutrientConstraint.VisualLowerLimit;
      this.UpperLimitFromEquation = nutrientConstraint.UpperLimitFromEquation;
      this.VisualUpperLimit = nutrientConstraint.VisualUpperLimit;
      this.TargetFromEquation = nutrientConstraint.TargetFromEquation;
      this.VisualTarget = nutrientConstraint.VisualTarget;
      this.SubOptimal = nutrientConstraint.SubOptimal;
      this.IsNotEmptyOrDefault = nutrientConstraint.IsNotEmptyOrDefault;

      return this;
    }

    /// <summary>
    /// Gets or sets a value indicating whether the constraint is used.
    /// </summary>
    /// <value><c>true</c> if the constraint is used; otherwise, <c>false</c>.</value>
    public bool Use
    {
      get
      {
        return this.use;
      }

      set
      {
        if (this.use == value)
        {
          return;
        }

        this.use = value;
        this.NotifyOfPropertyChange(nameof(this.Use));
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [minimum is from equation].
    /// </summary>
    /// <value>The minimum is from equation.</value>
    public bool? MinimumFromEquation
    {
      get
      {
        return this.minimumFromEquation;
      }

      set
      {
        if (Nullable.Equals(this.minimumFromEquation, value))
        {
          return;
        }

        this.minimumFromEquation = value;
        this.NotifyOfPropertyChange(nameof(this.MinimumFromEquation));
      }
    }

    /// <summary>
    /// Gets or sets the visual minimum.
    /// </summary>
    /// <value>The visual minimum.</value>
    public double? VisualMinimum
    {
      get
      {
        return this.visualMinimum;
      }

      set
      {
        if (Nullable.Equals(this.visualMinimum, value))
        {
          return;
        }

        this.visualMinimum = value;
        // Any of the five visual bounds, minimum, maximum, lower limit, upper limit or target, can
        // switch HasConstraint, so each of their setters announces it.
        this.NotifyOfPropertyChange(nameof(this.HasConstraint));
        this.NotifyOfPropertyChange(nameof(this.VisualMinimum));
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [maximum is from equation].
    /// </summary>
    /// <value>The maximum is from equation.</value>
    public bool? MaximumFromEquation
    {
      get
      {
        return this.maximumFromEquation;
      }

      set
      {
        if (Nullable.Equals(this.maximumFromEquation, value))
        {
          return;
        }

        this.maximumFromEquation = value;
        this.NotifyOfPropertyChange(nameof(this.MaximumFromEquation));
      }
    }

    /// <summary>
    /// Gets or sets the visual maximum.
    /// </summary>
    /// <value>The visual maximum.</value>
    public double? VisualMaximum
    {
      get
      {
        return this.visualMaximum;
      }

      set
      {
        if (Nullable.Equals(this.visualMaximum, value))
        {
          return;
        }

        this.visualMaximum = value;
        this.NotifyOfPropertyChange(nameof(this.HasConstraint));
        this.NotifyOfPropertyChange(nameof(this.VisualMaximum));
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [lower limit is from equation].
    /// </summary>
    /// <value>The lower limit is from equation.</value>
    public bool? LowerLimitFromEquation
    {
      get
      {
        return this.lowerLimitFromEquation;
      }

      set
      {
        if (Nullable.Equals(this.lowerLimitFromEquation, value))
        {
          return;
        }

        this.lowerLimitFromEquation = value;
        this.NotifyOfPropertyChange(nameof(this.LowerLimitFromEquation));
      }
    }

    /// <summary>
    /// Gets or sets the visual lower limit.
    /// </summary>
    /// <value>The visual lower limit.</value>
    public double? VisualLowerLimit
    {
      get
      {
        return this.visualLowerLimit;
      }

      set
      {
        if (Nullable.Equals(this.visualLowerLimit, value))
        {
          return;
        }

        this.visualLowerLimit = value;
        this.NotifyOfPropertyChange(nameof(this.HasConstraint));
        this.NotifyOfPropertyChange(nameof(this.VisualLowerLimit));
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [upper limit is from equation].
    /// </summary>
    /// <value>The upper limit is from equation.</value>
    public bool? UpperLimitFromEquation
    {
      get
      {
        return this.upperLimitFromEquation;
      }

      set
      {
        if (Nullable.Equals(this.upperLimitFromEquation, value))
        {
          return;
        }

        this.upperLimitFromEquation = value;
        this.NotifyOfPropertyChange(nameof(this.UpperLimitFromEquation));
      }
    }

    /// <summary>
    /// Gets or sets the visual upper limit.
    /// </summary>
    /// <value>The visual upper limit.</value>
    public double? VisualUpperLimit
    {
      get
      {
        return this.visualUpperLimit;
      }

      set
      {
        if (Nullable.Equals(this.visualUpperLimit, value))
        {
          return;
        }

        this.visualUpperLimit = value;
        this.NotifyOfPropertyChange(nameof(this.HasConstraint));
        this.NotifyOfPropertyChange(nameof(this.VisualUpperLimit));
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [target is from equation].
    /// </summary>
    /// <value>The target is from equation.</value>
    public bool? TargetFromEquation
    {
      get
      {
        return this.targetFromEquation;
      }

      set
      {
        if (Nullable.Equals(this.targetFromEquation, value))
        {
          return;
        }

        this.targetFromEquation = value;
        this.NotifyOfPropertyChange(nameof(this.TargetFromEquation));
      }
    }

    /// <summary>
    /// Gets or sets the visual target.
    /// </summary>
    /// <value>The visual target.</value>
    public double? VisualTarget
    {
      get
      {
        return this.visualTarget;
      }

      set
      {
        if (Nullable.Equals(this.visualTarget, value))
        {
          return;
        }

        // The target is the base for both differences, so they are announced as well as
        // HasConstraint.
        this.visualTarget = value;
        this.NotifyOfPropertyChange(nameof(this.HasConstraint));
        this.NotifyOfPropertyChange(nameof(this.VisualDifferenceAbsolute));
        this.NotifyOfPropertyChange(nameof(this.VisualDifferencePercentage));
        this.NotifyOfPropertyChange(nameof(this.VisualTarget));
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [supply is from equation].
    /// </summary>
    /// <value>The supply is from equation.</value>
    public bool? SupplyFromEquation
    {
      get
      {
        return this.supplyFromEquation;
      }

      set
      {
        if (Nullable.Equals(this.supplyFromEquation, value))
        {
          return;
        }

        this.supplyFromEquation = value;
        this.NotifyOfPropertyChange(nameof(this.CalculatedDisplayValueOnType));
        this.NotifyOfPropertyChange(nameof(this.VisualDifferenceAbsolute));
        this.NotifyOfPropertyChange(nameof(this.VisualDifferencePercentage));
        this.NotifyOfPropertyChange(nameof(this.SupplyFromEquation));
      }
    }

    /// <summary>
    /// Gets or sets the visual supply.
    /// </summary>
    /// <value>The visual supply.</value>
    public double? VisualSupply
    {
      get
      {
        return this.visualSupply;
      }

      set
      {
        if (Nullable.Equals(this.visualSupply, value))
        {
          return;
        }

        this.visualSupply = value;
        this.NotifyOfPropertyChange(nameof(this.CalculatedDisplayValueOnType));
        this.NotifyOfPropertyChange(nameof(this.VisualDifferenceAbsolute));
        this.NotifyOfPropertyChange(nameof(this.VisualDifferencePercentage));
        this.NotifyOfPropertyChange(nameof(this.VisualSupply));
      }
    }

    /// <summary>
    /// Gets the has constraint.
    /// </summary>
    /// <value>The has constraint.</value>
    [JsonIgnore]
    public bool HasConstraint => this.VisualMinimum.HasValue
                                   || this.VisualMaximum.HasValue
                                   || this.VisualLowerLimit.HasValue
                                   || this.VisualUpperLimit.HasValue
                                   || this.VisualTarget.HasValue;

    /// <summary>
    /// Gets or sets a value indicating whether [sub optimal].
    /// </summary>
    /// <value><c>true</c> if [sub optimal]; otherwise, <c>false</c>.</value>
    public bool SubOptimal
    {
      get
      {
        return this.subOptimal;
      }

      set
      {
        if (this.subOptimal == value)
        {
          return;
        }

        this.subOptimal = value;
        this.NotifyOfPropertyChange(nameof(this.SubOptimal));
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is constraint not empty or default.
    /// </summary>
    /// <value><c>true</c> if this instance is constraint not empty or default; otherwise, <c>false</c>.</value>
    public bool IsNotEmptyOrDefault
    {
      get
      {
        return this.isNotEmptyOrDefault;
      }

      set
      {
        if (this.isNotEmptyOrDefault == value)
        {
          return;
        }

        this.isNotEmptyOrDefault = value;
        this.NotifyOfPropertyChange(nameof(this.BlockedBySecurity));
        this.NotifyOfPropertyChange(nameof(this.IsNotEmptyOrDefault));
      }
    }

    /// <summary>
    /// Gets the calculated display value of the display value on.
    /// </summary>
    /// <value>The calculated display value of the display value on.</value>
    [JsonIgnore]
    public double? CalculatedDisplayValueOnType => this.SupplyFromEquation == true ? this.VisualSupply : this.DisplayValueOnType?.Value;

    /// <summary>
    /// Gets the visual difference absolute.
    /// </summary>
    /// <value>The visual difference absolute.</value>
    [JsonIgnore]
    public double? VisualDifferenceAbsolute => this.CalculatedDisplayValueOnType - this.VisualTarget;

    /// <summary>
    /// Gets the visual difference percentage.
    /// </summary>
    /// <value>The visual difference percentage.</value>
    [JsonIgnore]
    public double? VisualDifferencePercentage => this.VisualDifferenceAbsolute / this.VisualTarget * 100;

    /// <inheritdoc />
    public override string ToString() => $"NutrientId: {this.NutrientId} - NutrientValueType: {this.NutrientValueTypeName}";

    /// <inheritdoc />
    [JsonIgnore]
    public string Error
    {
      get
      {
        return this.error;
      }

      set
      {
        if (string.Equals(this.error, value, StringComparison.Ordinal))
        {
          return;
        }

        this.error = value;
        this.NotifyOfPropertyChange(nameof(this.Error));
      }
    }

    /// <inheritdoc />
    [JsonIgnore]
    public string this[string columnName] => null;

    /// <summary>
    /// Sets the entity error.
    /// </summary>
    /// <param name="message">The message.</param>
    public void SetEntityError(NorrorelTranslateToken message)
    {
      // The translated text of the token is stored; an unchanged text raises no notice.
      this.Error = message.TokenTranslatedValue;
    }

    /// <summary>
    /// Gets or sets a value indicating whether [nutrient is blocked by security].
    /// </summary>
    /// <value><c>true</c> if [nutrient is blocked by security]; otherwise, <c>false</c>.</value>
    public bool NutrientIsNutrientIsBlockedBySecurity
    {
      get
      {
        return this.nutrientIsBlockedBySecurity;
      }

      set
      {
        if (this.nutrientIsBlockedBySecurity == value)
        {
          return;
        }

        this.nutrientIsBlockedBySecurity = value;
        this.NotifyOfPropertyChange(nameof(this.BlockedBySecurity));
        this.NotifyOfPropertyChange(nameof(this.NutrientIsNutrientIsBlockedBySecurity));
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is blocked by security.
    /// </summary>
    /// <value><c>true</c> if this instance is blocked by security; otherwise, <c>false</c>.</value>
    public bool BlockedBySecurity
    {
      get
      {
        // A nutrient that security blocks still shows as unblocked while its constraint is not
        // empty or default, so a filled-in constraint stays visible. Both inputs raise a change
        // notice for this property.
        return this.NutrientIsNutrientIsBlockedBySecurity && !this.IsNotEmptyOrDefault;
      }

      set
      {
        // Only its own current value can be assigned, which lets a binding or serializer write
        // back the computed result; any other value throws, because the result can only be changed
        // through its two inputs.
        if (this.BlockedBySecurity == value)
        {
          return;
        }

        throw new NotSupportedException();
      }
    }

    //---------------------------------------------------------------------------------------------
    // IHasCustomRowColor
    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Gets or sets the color of the row.
    /// </summary>
    /// <value>The color of the row.</value>
    [JsonIgnore]
    public NorrorelColor RowColor
    {
      get
      {
        return this.rowColor;
      }

      set
      {
        if (Equals(this.rowColor, value))
        {
          return;
        }

        this.rowColor = value;
        this.NotifyOfPropertyChange(nameof(this.RowColor));
      }
    }

    /// <summary>
    /// Gets or sets the color of the alternate row.
    /// </summary>
    /// <value>The color of the alternate row.</value>
    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
      get
      {
        return this.alternateRowColor;
      }

      set
      {
        if (Equals(this.alternateRowColor, value))
        {
          return;
        }

        this.alternateRowColor = value;
        this.NotifyOfPropertyChange(nameof(this.AlternateRowColor));
      }
    }
  }

  /// <summary>
  /// Defines a collection of <see cref="ProductionOrderProjectNutrientDetailRow"/> objects.
  /// </summary>
  public class ProductionOrderProjectNutrientDetailRowCollection : NorrorelObservableCollection<ProductionOrderProjectNutrientDetailRow>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectNutrientDetailRowCollection"/> class.
    /// </summary>
    public ProductionOrderProjectNutrientDetailRowCollection()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectNutrientDetailRowCollection"/> class.
    /// </summary>
    /// <param name="items">The items.</param>
    public ProductionOrderProjectNutrientDetailRowCollection(IEnumerable<ProductionOrderProjectNutrientDetailRow> items)
    {
      // Items are added in the order they are enumerated.
      this.AddRange(items);
    }
  }
}
