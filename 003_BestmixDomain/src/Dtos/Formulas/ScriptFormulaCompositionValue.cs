/*
 * Represents one material row of a formula composition exposed to scripts, wrapping an Ingredient
 * and its CompositionValue. Amounts are read from the composition value, and the relative amounts
 * are divided by totals passed in at construction. Coefficient, parameter, origin and analysis
 * data are built lazily by delegates given to the constructor, run on first read and cached in
 * private fields. Ingredient and CompositionValue must be assigned before any derived property is
 * read.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas;

[ScriptTypeName("Material")]
public class ScriptFormulaCompositionValue : IMetaModelObject
{
    /// <summary>
    /// Caches filled by the matching builder delegate on first access; a null cache means the value
    /// has not been built.
    /// </summary>
    private CoefficientValueCollection? _coefficientValues;
    private ParameterValueCollection? _parameterValues;
    private Func<Ingredient, CoefficientValueCollection>? _buildCoefficientValues;
    private Func<Ingredient, ParameterValueCollection>? _buildParameterValues;
    private double _totalAmountDM;
    /// <summary>
    /// Divisors for Amount, AmountDM and AmountRef. When one is 0, the matching property reports 0.
    /// </summary>
    private double _totalAmount;
    private double _totalAmountRef;
    private Func<Ingredient, int, int, double, ScriptFormulaIngredientOverlayCollection>? _buildAnalysis;
    private OriginValueCollection? _originValues;
    private Func<ScriptFormulaCompositionValue, OriginValueCollection>? _buildOriginValues;
    private ScriptFormulaIngredientOverlayCollection? _scriptRecipeIngredientOverlayCollection;

    /// <summary>
    /// Leaves every builder null and every total at 0, so the lazy collections stay null and the
    /// relative amounts are 0.
    /// </summary>
    public ScriptFormulaCompositionValue()
    {
    }

    /// <summary>
    /// Stores the totals and builder delegates. Any builder may be null, in which case its property
    /// returns null.
    /// </summary>
    public ScriptFormulaCompositionValue(double totalAmount, double totalAmountDM, double totalAmountRef,
        Func<Ingredient, CoefficientValueCollection>? buildCoefficientValues,
        Func<Ingredient, ParameterValueCollection>? buildParameterValues,
        Func<Ingredient, int, int, double, ScriptFormulaIngredientOverlayCollection>? buildAnalysis,
        Func<ScriptFormulaCompositionValue, OriginValueCollection>? buildOriginValues
    )
    {
        _totalAmount = totalAmount;
        _totalAmountDM = totalAmountDM;
        _totalAmountRef = totalAmountRef;
        _buildCoefficientValues = buildCoefficientValues;
        _buildParameterValues = buildParameterValues;
        _buildAnalysis = buildAnalysis;
        _buildOriginValues = buildOriginValues;
    }

    [DomainKeyField(1)] public int Id { get; set; }

    /// <summary>
    /// Initialized with null!, so reading any Ingredient-based member before assignment throws
    /// NullReferenceException.
    /// </summary>
    public Ingredient Ingredient { get; set; } = null!;

    public CompositionValue CompositionValue { get; set; } = null!;

    public int CustomerId { get; set; }
    public int SiteId { get; set; }
    public double EvaporationFactor { get; set; }

    public bool Concentrate { get; set; }

    
    [JsonIgnore] public int IngredientCustomer => (Ingredient.CustomerId);

    [JsonIgnore] public string IngredientCode => (Ingredient.Code);
    [JsonIgnore] public string IngredientDescription => (Ingredient.Description?.ToString() ?? string.Empty);

    public int? FormulaSite { get; set; }

    public int? FormulaCustomer { get; set; }
    public int? FormulaVersion { get; set; }
    public string? FormulaCode { get; set; }

    public string? FormulaDescription { get; set; }

    /// <summary>
    /// SafePrice substitutes 0 for a missing price, while HasPrice tells a real 0 apart from no
    /// price.
    /// </summary>
    public double? SafePrice => Price ?? 0;
    public bool HasPrice => Price != null;

    public double? Price { get; set; }
    
    public double? OverlayPrice { get; set; }

    /// <summary>
    /// HasAmount tells a missing absolute amount apart from a real 0, since Absolute reports 0 in
    /// both cases.
    /// </summary>
    [JsonIgnore] public bool HasAmount => CompositionValue.VisualAmountAbsoluteMain != null;
    [JsonIgnore] public double? Absolute => CompositionValue.VisualAmountAbsoluteMain ?? 0;

    [JsonIgnore] public double? OnDM => CompositionValue.VisualAmountAbsoluteDMMain ?? 0;

    [JsonIgnore] public double? OnRef => CompositionValue.VisualAmountAbsoluteRefMain ?? 0;

    /// <summary>
    /// Divides the main visual percentage by the total amount; for example, 25 over a total of 50
    /// gives 0.5. A zero total or a missing percentage returns 0 instead of dividing.
    /// </summary>
    [JsonIgnore] public double? Amount => _totalAmount != 0 && (CompositionValue.VisualAmountPercentageMain != null)
        ? (double?) ((CompositionValue.VisualAmountPercentageMain ?? 0) / _totalAmount)
        : 0;

    [JsonIgnore] public double? AmountDM =>
        _totalAmountDM != 0 && (CompositionValue.VisualAmountPercentageDMMain != null)
            ? (double?) ((CompositionValue.VisualAmountPercentageDMMain ?? 0) / _totalAmountDM)
            : 0;

    [JsonIgnore] public double? AmountRef =>
        _totalAmountRef != 0 && (CompositionValue.VisualAmountPercentageRefMain != null)
            ? (double?) ((CompositionValue.VisualAmountPercentageRefMain ?? 0) / _totalAmountRef)
            : 0;

    /// <summary>
    /// Unlike the other Amount properties, the concentrate percentage is returned undivided, with 0
    /// when missing.
    /// </summary>
    [JsonIgnore] public double? AmountConcentrate => (CompositionValue.VisualAmountPercentageConcentrate ?? 0);

    [JsonIgnore] public double? ReferenceOnDM => CompositionValue.ReferenceVisualAmountAbsoluteDMMain ?? 0;

    [JsonIgnore]
    public CoefficientValueCollection? CoefficientValues
    {
        get
        {
            // If the builder returns null, the cache stays empty and the builder runs again on the
            // next read.
            if (_coefficientValues == null && _buildCoefficientValues != null)
                _coefficientValues = _buildCoefficientValues(Ingredient);
            return _coefficientValues;
        }
    }

    [JsonIgnore]
    public ParameterValueCollection? ParameterValues
    {
        get
        {
            if (_parameterValues == null && _buildParameterValues is not null)
            {
                _parameterValues = _buildParameterValues(Ingredient);
            }

            return _parameterValues;
        }
    }

    [JsonIgnore]
    public OriginValueCollection? OriginValues
    {
        get
        {
            // The origin builder receives this whole object rather than only the ingredient.
            if (_originValues == null && _buildOriginValues != null)
                _originValues = _buildOriginValues(this);
            return _originValues;
        }
    }

    [JsonIgnore]
    public ScriptFormulaIngredientOverlayCollection? Analysis
    {
        get
        {
            // CustomerId, SiteId and EvaporationFactor are captured at the first non-null build;
            // changing them later does not rebuild the cached analysis.
            if (_scriptRecipeIngredientOverlayCollection == null && _buildAnalysis != null)
                _scriptRecipeIngredientOverlayCollection = _buildAnalysis(Ingredient, CustomerId, SiteId, EvaporationFactor);
            return _scriptRecipeIngredientOverlayCollection;
        }
    }
    
    /// <summary>
    /// A read-only mirror of Sequence, excluded from JSON so that only Sequence is serialized.
    /// </summary>
    [JsonIgnore]
    public double? DisplaySequence => Sequence;
    public double? Sequence { get; set; }
    public bool IsOwnMaterial { get; set; }
}
