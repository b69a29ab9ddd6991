/*
 * Holds one editable row of nutrient deviation settings for a formula in batch processing, keyed
 * by a nutrient id and a constraint-type name. Enum-like values are stored as name strings, which
 * are the serialized state, while the typed properties marked JsonIgnore convert those names on
 * each read. Nutrient and formula objects are looked up by id through GetListObject whenever they
 * are read. Deviation bounds are stored in base units and shown through VisualValueFactor, and
 * edits in visual units are converted back with BaseValueFactor. Each setter returns early when
 * the value is unchanged; otherwise it stores the value and raises change notifications for itself
 * and for every property derived from it.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientDeviation;

/// <summary>
/// TListObject is the list type that Formula resolves to, so callers choose which kind of formula
/// list object a row points at.
/// </summary>
public class BatchProcessingFormulaNutrientDeviationRow<TDomainObject, TListObject>
    : OverwritableObjectWithListObjects
    where TDomainObject : class, IDomainObject
    where TListObject : ListObjectWithCodeDesc<TDomainObject>, IHasSite, IHasCustomer
{
    #region Constructors

    /// <summary>
    /// Json.NET builds rows through this empty constructor and then assigns the non-ignored
    /// properties through their setters, so change notifications also fire during deserialization.
    /// </summary>
    [JsonConstructor]
    public BatchProcessingFormulaNutrientDeviationRow() { }

    /// <summary>
    /// Chains to the two-argument constructor and then sets the formula; rows built with only two
    /// arguments keep FormulaId at 0.
    /// </summary>
    public BatchProcessingFormulaNutrientDeviationRow(int nutrientId, string constraintTypeName, int formulaId) :
        this (nutrientId, constraintTypeName)
    {
        FormulaId = formulaId;
    }
    public BatchProcessingFormulaNutrientDeviationRow(int nutrientId, string constraintTypeName)
    {
        NutrientId = nutrientId;
        ConstraintTypeName = constraintTypeName;
    }

    #endregion

    #region Public Methods
    /// <summary>
    /// Recomputed on every read from NutrientId and the raw ConstraintTypeName, which may be null;
    /// both of those setters raise a notification for this key.
    /// </summary>
    [JsonIgnore]
    public string DomainKeyForSelection => CreateDomainKey(NutrientId, ConstraintTypeName);

    #region NutrientData

    int _nutrientId;
    public int NutrientId
    {
        get { return _nutrientId; }
        set
        {
            // The early return keeps a repeated assignment from raising a cascade of
            // notifications.
            if (_nutrientId == value)
            {
                return;
            }

            _nutrientId = value;
            // Every property derived from the nutrient id is notified here: the selection key, the
            // looked-up Nutrient, the filter token and the typed id.
            NotifyOfPropertyChange(nameof(DomainKeyForSelection));
            NotifyOfPropertyChange(nameof(Nutrient));
            NotifyOfPropertyChange(nameof(PossibleConstraintTypesFilterValue));
            NotifyOfPropertyChange(nameof(NutrientTypedId));
            NotifyOfPropertyChange(nameof(NutrientId));
        }
    }
    [JsonIgnore]
    public ListNutrient Nutrient
    {
        get { return GetListObject<ListNutrient>(NutrientId, true); }
    }

    [JsonIgnore]
    public NutrientTypedId NutrientTypedId
    {
        get { return new NutrientTypedId(NutrientId, ConstraintTypeName); }
    }
    #endregion

    #region ConstraintType

    string _constraintTypeName;
    public string ConstraintTypeName
    {
        get { return _constraintTypeName; }
        set
        {
            // Ordinal comparison, so names that differ only in case count as a change, and two
            // null names count as equal.
            if (string.Equals(_constraintTypeName, value, StringComparison.Ordinal))
            {
                return;
            }

            _constraintTypeName = value;
            NotifyOfPropertyChange(nameof(DomainKeyForSelection));
            NotifyOfPropertyChange(nameof(NutrientTypedId));
            NotifyOfPropertyChange(nameof(ConstraintType));
            NotifyOfPropertyChange(nameof(ConstraintTypeName));
        }
    }
    [JsonIgnore]
    public BestmixFormulaNutrientValueType ConstraintType
    {
        get
        {
            // A row with no constraint-type name reads as OnProduct, even though
            // DomainKeyForSelection and NutrientTypedId still see the null name.
            if (ConstraintTypeName is null)
            {
                return BestmixFormulaNutrientValueType.OnProduct;
            }
            return BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName);
        }
        set
        {
            // The comparison is made against the derived value. Example: with the name null and
            // OnProduct assigned, the getter already returns OnProduct, so the method returns
            // early and the name stays null.
            if (Equals(ConstraintType, value))
            {
                return;
            }
            // Assigning the name already raises the ConstraintType notification, so the call below
            // raises it a second time.
            ConstraintTypeName = value?.Name;
            NotifyOfPropertyChange(nameof(ConstraintType));
        }
    }
    #endregion

    #region Formula

    int _formulaId;
    public int FormulaId
    {
        get { return _formulaId; }
        set
        {
            if (_formulaId == value)
            {
                return;
            }

            _formulaId = value;
            NotifyOfPropertyChange(nameof(Formula));
            NotifyOfPropertyChange(nameof(FormulaId));
        }
    }
    [JsonIgnore]
    public TListObject Formula
    {
        // Resolved by FormulaId on every read, so a change to FormulaId is visible at once; the
        // setter above notifies Formula for bindings.
        get { return GetListObject<TListObject>(FormulaId, true); }
    }
    #endregion

    /// <summary>
    /// The helper is called with true when the looked-up nutrient is not a ratio, so the token
    /// follows NutrientId and is notified from that setter.
    /// </summary>
    [JsonIgnore]
    /// <summary>
    /// For filtering the results for combo boxes.
    /// </summary>
    public string PossibleConstraintTypesFilterValue =>
        FormulaNutrientConstraintHelper.GenerateTokenForFilter(Nutrient.IsRatio == false);

    #region ChangeNutrientDeviationResult

    string _changeNutrientDeviationResultName;
    public string ChangeNutrientDeviationResultName
    {
        get { return _changeNutrientDeviationResultName; }
        set
        {
            if (string.Equals(_changeNutrientDeviationResultName, value, StringComparison.Ordinal))
            {
                return;
            }

            // HasChanges is derived from this name, which is why it is notified together with the
            // typed result.
            _changeNutrientDeviationResultName = value;
            NotifyOfPropertyChange(nameof(ChangeNutrientDeviationResult));
            NotifyOfPropertyChange(nameof(HasChanges));
            NotifyOfPropertyChange(nameof(ChangeNutrientDeviationResultName));
        }
    }
    /// <summary>
    /// Parsed from the stored name on each read, with no cached enum value to keep in sync.
    /// </summary>
    [JsonIgnore]
    public BestmixChangeCompositionResult ChangeNutrientDeviationResult =>
        NorrorelEnum.GetByName<BestmixChangeCompositionResult>(ChangeNutrientDeviationResultName);

    /// <summary>
    /// Sets the result to Update, which is the only value that makes HasChanges true.
    /// </summary>
    public void FlagAsChanged()
    {
        ChangeNutrientDeviationResultName = BestmixChangeCompositionResult.Update.Name;
    }
    #endregion

    #region NumberOfDecimals

    int _numberOfDecimals;
    public int NumberOfDecimals
    {
        get { return _numberOfDecimals; }
        set
        {
            if (_numberOfDecimals == value)
            {
                return;
            }

            _numberOfDecimals = value;
            NotifyOfPropertyChange(nameof(NumberOfDecimals));
        }
    }
    #endregion

    #region VisualValueFactor

    /// <summary>
    /// Multiplies the stored base-unit deviations for display, so both visual deviation properties
    /// are notified when it changes.
    /// </summary>
    double? _visualValueFactor;
    public double? VisualValueFactor
    {
        get { return _visualValueFactor; }
        set
        {
            if (_visualValueFactor == value)
            {
                return;
            }

            _visualValueFactor = value;
            NotifyOfPropertyChange(nameof(VisualDeviationMinimum));
            NotifyOfPropertyChange(nameof(VisualDeviationMaximum));
            NotifyOfPropertyChange(nameof(VisualValueFactor));
        }
    }
    #endregion

    #region BaseValueFactor

    /// <summary>
    /// Used only when a visual deviation is written back. It does not notify the visual properties
    /// because their getters read VisualValueFactor, not this factor.
    /// </summary>
    double? _baseValueFactor;
    public double? BaseValueFactor
    {
        get { return _baseValueFactor; }
        set
        {
            if (_baseValueFactor == value)
            {
                return;
            }

            _baseValueFactor = value;
            NotifyOfPropertyChange(nameof(BaseValueFactor));
        }
    }
    #endregion

    #region PerBaseForAnalysisUnit

    bool _perBaseForAnalysisUnit;
    public bool PerBaseForAnalysisUnit
    {
        get { return _perBaseForAnalysisUnit; }
        set
        {
            if (_perBaseForAnalysisUnit == value)
            {
                return;
            }

            _perBaseForAnalysisUnit = value;
            NotifyOfPropertyChange(nameof(PerBaseForAnalysisUnit));
        }
    }
    #endregion

    #region DeviationType

    string _deviationTypeName;
    public string DeviationTypeName
    {
        get { return _deviationTypeName; }
        set
        {
            if (string.Equals(_deviationTypeName, value, StringComparison.Ordinal))
            {
                return;
            }

            _deviationTypeName = value;
            NotifyOfPropertyChange(nameof(DeviationType));
            NotifyOfPropertyChange(nameof(DeviationTypeName));
        }
    }
    [JsonIgnore]
    public BestmixNutrientDeviationType DeviationType
    {
        // Unlike ConstraintType, there is no null fallback here; the stored name is passed
        // straight to GetByName.
        get => BestmixNutrientDeviationType.GetByName(DeviationTypeName);
        set
        {
            if (Equals(DeviationType, value))
            {
                return;
            }
            DeviationTypeName = value?.Name;
            NotifyOfPropertyChange(nameof(DeviationType));
        }
    }
    #endregion

    #region DeviationMinimum

    double? _deviationMinimum;
    public double? DeviationMinimum
    {
        get { return _deviationMinimum; }
        set
        {
            if (_deviationMinimum == value)
            {
                return;
            }

            _deviationMinimum = value;
            NotifyOfPropertyChange(nameof(VisualDeviationMinimum));
            NotifyOfPropertyChange(nameof(DeviationMinimum));
        }
    }
    public double? VisualDeviationMinimum
    {
        // Lifted nullable arithmetic gives null if either operand is null. Example:
        // DeviationMinimum 0.5 with VisualValueFactor 100 reads as 50.
        get => DeviationMinimum * VisualValueFactor;
        set
        {
            // Compared against the computed visual value, so assigning null while
            // VisualValueFactor is null returns early without touching DeviationMinimum.
            if (VisualDeviationMinimum == value)
            {
                return;
            }
            // An entered value round-trips only when the two factors are reciprocal. Example: with
            // BaseValueFactor 0.01, entering 50 stores 0.5, which reads back as 50 when
            // VisualValueFactor is 100. A null BaseValueFactor stores null.
            DeviationMinimum = value * BaseValueFactor;
            // Notified even when the product leaves DeviationMinimum unchanged, in which case that
            // setter raises nothing.
            NotifyOfPropertyChange(nameof(VisualDeviationMinimum));
        }
    }
    #endregion

    #region DeviationMaximum

    double? _deviationMaximum;
    public double? DeviationMaximum
    {
        get { return _deviationMaximum; }
        set
        {
            if (_deviationMaximum == value)
            {
                return;
            }

            _deviationMaximum = value;
            NotifyOfPropertyChange(nameof(VisualDeviationMaximum));
            NotifyOfPropertyChange(nameof(DeviationMaximum));
        }
    }
    public double? VisualDeviationMaximum
    {
        // Same scaling as VisualDeviationMinimum, applied to the stored maximum.
        get => DeviationMaximum * VisualValueFactor;
        set
        {
            if (VisualDeviationMaximum == value)
            {
                return;
            }
            // Converted with BaseValueFactor exactly as for the minimum; a null factor clears the
            // stored maximum.
            DeviationMaximum = value * BaseValueFactor;
            NotifyOfPropertyChange(nameof(VisualDeviationMaximum));
        }
    }
    #endregion

    #region VisualMinimum

    double? _visualMinimum;
    /// <summary>
    /// Stored directly and not derived from either factor, unlike the visual deviation properties
    /// above.
    /// </summary>
    public double? VisualMinimum
    {
        get { return _visualMinimum; }
        set
        {
            if (_visualMinimum == value)
            {
                return;
            }

            _visualMinimum = value;
            NotifyOfPropertyChange(nameof(VisualMinimum));
        }
    }
    #endregion

    #region VisualMaximum

    double? _visualMaximum;
    public double? VisualMaximum
    {
        get { return _visualMaximum; }
        set
        {
            if (_visualMaximum == value)
            {
                return;
            }

            _visualMaximum = value;
            NotifyOfPropertyChange(nameof(VisualMaximum));
        }
    }
    #endregion

    #region VisualLowerLimit

    double? _visualLowerLimit;
    /// <summary>
    /// A plain stored value, like VisualUpperLimit; nothing in this row computes it or validates it
    /// against the deviation bounds.
    /// </summary>
    public double? VisualLowerLimit
    {
        get { return _visualLowerLimit; }
        set
        {
            if (_visualLowerLimit == value)
            {
                return;
            }

            _visualLowerLimit = value;
            NotifyOfPropertyChange(nameof(VisualLowerLimit));
        }
    }
    #endregion

    #region VisualUpperLimit

    double? _visualUpperLimit;
    public double? VisualUpperLimit
    {
        get => _visualUpperLimit;
        set
        {
            if (_visualUpperLimit == value)
            {
                return;
            }

            _visualUpperLimit = value;
            NotifyOfPropertyChange(nameof(VisualUpperLimit));
        }
    }
    #endregion

    #region HasChanges

    [JsonIgnore]
    public bool HasChanges => ChangeNutrientDeviationResultName == BestmixChangeCompositionResult.Update.Name;

    #endregion

    #region IsNew

    private bool _isNew;
    /// <summary>
    /// Serialized together with the other stored values, because it has no JsonIgnore attribute.
    /// </summary>
    public bool IsNew
    {
        get { return _isNew; }
        set
        {
            if (_isNew == value)
            {
                return;
            }

            _isNew = value;
            NotifyOfPropertyChange(nameof(IsNew));
        }
    }
    #endregion

    #endregion
}
