/*
 * Holds one row of a batch operation that changes a nutrient constraint on a recipe, keyed by
 * recipe, nutrient and constraint type name. The row owns a nested constraint object carrying the
 * numeric bounds, their visual counterparts, command ids and per-bound flags, and that object is
 * written to JSON under the name "Values". Assigning a constraint copies its constraint type onto
 * the row, which changes the row's key and Id. Every setter returns early on an unchanged value
 * and otherwise raises notifications for itself and for the computed properties that read it, so
 * bound views refresh together. Change detection compares a stored JSON snapshot with the current
 * JSON, and an error text plus a result name record how processing went.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Dtos.BatchProcessing;

/// <summary>
/// Batch row whose Id is its DomainKey, so any change to the recipe, nutrient or constraint type
/// also raises a notification for Id.
/// </summary>
public class BatchProcessingChangeNutrientConstraintsRow : BatchProcessingRowBase, INorrorelErrorInfo
{
    /// <summary>
    /// Constraint values for one nutrient and constraint type. Its key leaves out the recipe, which
    /// only the outer row adds. Properties marked JsonIgnore, such as Use, Nutrient and
    /// ConstraintType, are left out of its JSON form; Id, ConstraintTypeName, the bounds, command
    /// ids and flags are not marked.
    /// </summary>
    public class ChangeNutrientMaterialConstraint : BlobValue, IHasNutrientConstraintsDecoration, IHasPushPullFrameworkNutrientConstraintValue
    {
        /// <summary>
        /// Built from the type name and the nutrient id, so both the Id and ConstraintTypeName
        /// setters raise a DomainKey notification.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ConstraintTypeName, NutrientId);

        /// <summary>
        /// Leaves Id at 0 and ConstraintTypeName null, which the ConstraintType getter reads as
        /// OnProduct; this lets the object be created empty, for example when JSON deserialization
        /// fills its properties afterwards.
        /// </summary>
        public ChangeNutrientMaterialConstraint()
        {
        }

        /// <summary>
        /// Goes through SetNutrient, so the normal property notifications fire even while the
        /// object is being built.
        /// </summary>
        public ChangeNutrientMaterialConstraint(string constraintTypeName, int id)
        {
            SetNutrient(id, constraintTypeName);
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType => BestmixDomainType.Nutrient;

        /// <summary>
        /// Sets the id before the type name; each setter raises its own notifications, so DomainKey
        /// and NutrientTypedId are raised twice when both values change.
        /// </summary>
        public void SetNutrient(int id, string constraintTypeName)
        {
            Id = id;
            ConstraintTypeName = constraintTypeName;
        }

        private int _id;

        /// <summary>
        /// First domain key field; NutrientId below is a read-only alias of this same value.
        /// </summary>
        [DomainKeyField(1)]
        public int Id
        {
            get { return _id; }
            set
            {
                // Returning early on an equal value keeps the property from raising notifications
                // when nothing changed; every setter in this file guards the same way.
                if (_id == value)
                {
                    return;
                }

                _id = value;
                // Raises every property computed from the id: the alias, the key, the looked-up
                // nutrient, its code and the typed id.
                NotifyOfPropertyChange(nameof(NutrientId));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Nutrient));
                NotifyOfPropertyChange(nameof(Code));
                NotifyOfPropertyChange(nameof(NutrientTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        [JsonIgnore]
        public int NutrientId => Id;

        /// <summary>
        /// Looked up through GetListObject on each read, so it always follows the current Id
        /// without storing the nutrient.
        /// </summary>
        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

        /// <summary>
        /// Dereferences Nutrient, so reading Code needs the lookup for the current Id to return an
        /// object.
        /// </summary>
        [JsonIgnore]
        public string Code => Nutrient.Code;

        /// <summary>
        /// Creates a new NutrientTypedId on every read, pairing the id with the raw type name,
        /// which may be null.
        /// </summary>
        [JsonIgnore]
        public NutrientTypedId NutrientTypedId => new NutrientTypedId(NutrientId, ConstraintTypeName);

        private bool _calculate;

        /// <summary>
        /// Excluded from JSON, so this flag is not carried in the serialized constraint values.
        /// </summary>
        [JsonIgnore]
        public bool Use
        {
            get { return _calculate; }
            set
            {
                if (_calculate == value)
                {
                    return;
                }

                _calculate = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Each bound is nullable, so null is a valid state; a bound and its visual counterpart are
        /// stored independently and nothing in this class keeps them in step.
        /// </summary>
        private double? _minimum;

        public double? Minimum
        {
            get { return _minimum; }
            set
            {
                if (_minimum == value)
                {
                    return;
                }

                _minimum = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _visualMinimum;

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
                NotifyOfPropertyChange();
            }
        }

        private double? _maximum;

        public double? Maximum
        {
            get { return _maximum; }
            set
            {
                if (_maximum == value)
                {
                    return;
                }

                _maximum = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _visualMaximum;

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
                NotifyOfPropertyChange();
            }
        }

        private double? _lowerLimit;

        public double? LowerLimit
        {
            get { return _lowerLimit; }
            set
            {
                if (_lowerLimit == value)
                {
                    return;
                }

                _lowerLimit = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _visualLowerLimit;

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
                NotifyOfPropertyChange();
            }
        }

        private double? _upperLimit;

        public double? UpperLimit
        {
            get { return _upperLimit; }
            set
            {
                if (_upperLimit == value)
                {
                    return;
                }

                _upperLimit = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _visualUpperLimit;

        public double? VisualUpperLimit
        {
            get { return _visualUpperLimit; }
            set
            {
                if (_visualUpperLimit == value)
                {
                    return;
                }

                _visualUpperLimit = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Always null and excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public int? LimitTypeId => null;

        /// <summary>
        /// The root bounds have no visual counterpart and no command id in this class; they are
        /// stored as given.
        /// </summary>
        private double? _rootMinimum;

        public double? RootMinimum
        {
            get { return _rootMinimum; }
            set
            {
                if (_rootMinimum == value)
                {
                    return;
                }

                _rootMinimum = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _rootMaximum;

        public double? RootMaximum
        {
            get { return _rootMaximum; }
            set
            {
                if (_rootMaximum == value)
                {
                    return;
                }

                _rootMaximum = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _target;

        public double? Target
        {
            get { return _target; }
            set
            {
                if (_target == value)
                {
                    return;
                }

                _target = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _visualTarget;

        public double? VisualTarget
        {
            get { return _visualTarget; }
            set
            {
                if (_visualTarget == value)
                {
                    return;
                }

                _visualTarget = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Guaranteed bounds follow the same pattern as the others: a nullable value plus a
        /// separate visual value.
        /// </summary>
        private double? _minimumGuaranteed;

        public double? MinimumGuaranteed
        {
            get { return _minimumGuaranteed; }
            set
            {
                if (_minimumGuaranteed == value)
                {
                    return;
                }

                _minimumGuaranteed = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _visualMinimumGuaranteed;

        public double? VisualMinimumGuaranteed
        {
            get { return _visualMinimumGuaranteed; }
            set
            {
                if (_visualMinimumGuaranteed == value)
                {
                    return;
                }

                _visualMinimumGuaranteed = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _maximumGuaranteed;

        public double? MaximumGuaranteed
        {
            get { return _maximumGuaranteed; }
            set
            {
                if (_maximumGuaranteed == value)
                {
                    return;
                }

                _maximumGuaranteed = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _visualMaximumGuaranteed;

        public double? VisualMaximumGuaranteed
        {
            get { return _visualMaximumGuaranteed; }
            set
            {
                if (_visualMaximumGuaranteed == value)
                {
                    return;
                }

                _visualMaximumGuaranteed = value;
                NotifyOfPropertyChange();
            }
        }

        private string _constraintTypeName;

        public string ConstraintTypeName
        {
            get { return _constraintTypeName; }
            set
            {
                // string.Equals with two strings compares ordinally and treats two nulls as equal,
                // so assigning null over null raises nothing.
                if (string.Equals(_constraintTypeName, value))
                {
                    return;
                }

                // A new type name alters the key, the typed id and the parsed ConstraintType, so
                // all of them are raised.
                _constraintTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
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
                // A null name falls back to OnProduct; any other name is resolved with GetByName
                // on every read.
                return ConstraintTypeName == null
                           ? BestmixFormulaNutrientValueType.OnProduct
                           : BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName);
            }
            set
            {
                // Compares with the parsed current type rather than the stored name, so assigning
                // the type the getter already returns is a no-op even while the name is null.
                if (Equals(ConstraintType, value))
                {
                    return;
                }

                // Stores only the name. Assigning null sets the name to null, which the getter
                // then reads back as OnProduct.
                ConstraintTypeName = value?.Name;
                NotifyOfPropertyChange();
            }
        }

        private int? _minMaxCommandId;

        /// <summary>
        /// The three command ids are nullable and are set independently of each other and of the
        /// bound values they sit beside.
        /// </summary>
        public int? MinMaxCommandId
        {
            get { return _minMaxCommandId; }
            set
            {
                if (_minMaxCommandId == value)
                {
                    return;
                }

                _minMaxCommandId = value;
                NotifyOfPropertyChange();
            }
        }

        private int? _limitsCommandId;

        public int? LimitsCommandId
        {
            get { return _limitsCommandId; }
            set
            {
                if (_limitsCommandId == value)
                {
                    return;
                }

                _limitsCommandId = value;
                NotifyOfPropertyChange();
            }
        }


        private int? _minMaxGuaranteedCommandId;

        public int? MinMaxGuaranteedCommandId
        {
            get { return _minMaxGuaranteedCommandId; }
            set
            {
                if (_minMaxGuaranteedCommandId == value)
                {
                    return;
                }

                _minMaxGuaranteedCommandId = value;
                NotifyOfPropertyChange();
            }
        }

        private bool _isMinMaxFrameworkValueOverwritten;

        public bool IsMinMaxFrameworkValueOverwritten
        {
            get { return _isMinMaxFrameworkValueOverwritten; }
            set
            {
                if (_isMinMaxFrameworkValueOverwritten == value)
                {
                    return;
                }

                _isMinMaxFrameworkValueOverwritten = value;
                NotifyOfPropertyChange();
            }
        }

        private bool _isLimitsFrameworkValueOverwritten;

        public bool IsLimitsFrameworkValueOverwritten
        {
            get { return _isLimitsFrameworkValueOverwritten; }
            set
            {
                if (_isLimitsFrameworkValueOverwritten == value)
                {
                    return;
                }

                _isLimitsFrameworkValueOverwritten = value;
                NotifyOfPropertyChange();
            }
        }

        private bool _isMinMaxGuaranteedFrameworkValueOverwritten;

        public bool IsMinMaxGuaranteedFrameworkValueOverwritten
        {
            get { return _isMinMaxGuaranteedFrameworkValueOverwritten; }
            set
            {
                if (_isMinMaxGuaranteedFrameworkValueOverwritten == value)
                {
                    return;
                }

                _isMinMaxGuaranteedFrameworkValueOverwritten = value;
                NotifyOfPropertyChange();
            }
        }

        private bool? _isMinimumFromEquation;

        /// <summary>
        /// The FromEquation flags are nullable, so each has an unset state besides true and false;
        /// this class only stores them.
        /// </summary>
        public bool? MinimumFromEquation
        {
            get { return _isMinimumFromEquation; }
            set
            {
                if (_isMinimumFromEquation == value)
                {
                    return;
                }

                _isMinimumFromEquation = value;
                NotifyOfPropertyChange();
            }
        }

        private bool? _isMaximumFromEquation;

        public bool? MaximumFromEquation
        {
            get { return _isMaximumFromEquation; }
            set
            {
                if (_isMaximumFromEquation == value)
                {
                    return;
                }

                _isMaximumFromEquation = value;
                NotifyOfPropertyChange();
            }
        }

        private bool? _isLowerLimitFromEquation;

        public bool? LowerLimitFromEquation
        {
            get { return _isLowerLimitFromEquation; }
            set
            {
                if (_isLowerLimitFromEquation == value)
                {
                    return;
                }

                _isLowerLimitFromEquation = value;
                NotifyOfPropertyChange();
            }
        }

        private bool? _isUpperLimitFromEquation;

        public bool? UpperLimitFromEquation
        {
            get { return _isUpperLimitFromEquation; }
            set
            {
                if (_isUpperLimitFromEquation == value)
                {
                    return;
                }

                _isUpperLimitFromEquation = value;
                NotifyOfPropertyChange();
            }
        }

        private bool? _isTargetFromEquation;

        public bool? TargetFromEquation
        {
            get { return _isTargetFromEquation; }
            set
            {
                if (_isTargetFromEquation == value)
                {
                    return;
                }

                _isTargetFromEquation = value;
                NotifyOfPropertyChange();
            }
        }

        private bool? _isSupplyFromEquation;

        public bool? SupplyFromEquation
        {
            get { return _isSupplyFromEquation; }
            set
            {
                if (_isSupplyFromEquation == value)
                {
                    return;
                }

                _isSupplyFromEquation = value;
                NotifyOfPropertyChange();
            }
        }
    }

    /// <summary>
    /// Reads and writes the _isChanged flag; HasChanges reports true whenever it is set, whatever
    /// the JSON snapshot holds.
    /// </summary>
    public bool IsRowChanged
    {
        get { return _isChanged; }
        set
        {
            if (IsRowChanged == value)
            {
                return;
            }

            _isChanged = value;
            NotifyOfPropertyChange(nameof(IsRowChanged));
        }
    }

    private int _recipeId;

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this reads as: the flag is set, or a snapshot exists
    /// and differs from the current JSON. With no snapshot and the flag clear the row reports no
    /// changes; once a snapshot exists, any difference in the serialized text counts.
    /// </summary>
    [JsonIgnore]
    public override bool HasChanges => _isChanged || _originalSnapshot != null && _originalSnapshot != this.ToJson();

    /// <summary>
    /// The row id is the domain key, so it changes whenever the recipe, nutrient or constraint type
    /// changes.
    /// </summary>
    [JsonIgnore]
    public override string Id => DomainKey;

    /// <summary>
    /// Adds the recipe id to the parts the nested constraint uses, so the same nutrient and type on
    /// two recipes give two distinct keys.
    /// </summary>
    [JsonIgnore]
    public string DomainKey => CreateDomainKey(ConstraintTypeName, NutrientId, RecipeId);

    public int RecipeId
    {
        get { return _recipeId; }
        set
        {
            if (_recipeId == value)
            {
                return;
            }

            // Raises the key and Id, the recipe lookup and the recipe text built from that lookup.
            _recipeId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Id));
            NotifyOfPropertyChange(nameof(Recipe));
            NotifyOfPropertyChange(nameof(RecipeInformation));
            NotifyOfPropertyChange(nameof(RecipeId));
        }
    }

    /// <summary>
    /// Looked up by id on each read; RecipeInformation reads it several times per call.
    /// </summary>
    [JsonIgnore]
    public ListRecipe Recipe => GetListObject<ListRecipe>(RecipeId);

    private int _nutrientId;

    /// <summary>
    /// Unlike RecipeId, this id carries the DomainKeyField attribute. Its setter raises every
    /// property that reads it, including the formatter, unit and decimals, because the formatter is
    /// chosen per nutrient.
    /// </summary>
    [DomainKeyField(1)]
    public int NutrientId
    {
        get { return _nutrientId; }
        set
        {
            if (_nutrientId == value)
            {
                return;
            }

            _nutrientId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Id));
            NotifyOfPropertyChange(nameof(Nutrient));
            // The filter depends on whether the nutrient is a ratio, so it is raised whenever the
            // nutrient changes.
            NotifyOfPropertyChange(nameof(ConstraintTypeNameFilter));
            NotifyOfPropertyChange(nameof(DisplayFormatter));
            NotifyOfPropertyChange(nameof(NutrientUnit));
            NotifyOfPropertyChange(nameof(NumberOfDecimals));
            NotifyOfPropertyChange(nameof(NutrientTypedId));
            NotifyOfPropertyChange(nameof(NutrientId));
        }
    }

    [JsonIgnore]
    public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

    private bool _useVersions;

    [JsonIgnore]
    public bool UseVersions
    {
        get { return _useVersions; }
        set
        {
            if (_useVersions == value)
            {
                return;
            }

            _useVersions = value;
            NotifyOfPropertyChange(nameof(RecipeInformation));
            NotifyOfPropertyChange(nameof(UseVersions));
        }
    }

    /// <summary>
    /// Built on each read from the recipe: code, description, the version when UseVersions is set,
    /// the site, and the customer unless CustomerId is -1. Example: code R1, description Mix,
    /// versions off and customer -1 give "R1 - Mix -  " followed by the translated site field token
    /// and the site description.
    /// </summary>
    [JsonIgnore]
    public string RecipeInformation => Recipe.Code + 
        " - " + Recipe.DescriptionOrNoDescription +
        (UseVersions ? " " + Recipe.VersionDisplayValue : "") +
        " -  " + BestmixToken.Field_Site.TokenTranslatedValue + " " + Recipe.Site.DescriptionOrNoDescription +
        (Recipe.CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Recipe.Customer.DescriptionOrNoDescription);

    private bool _perBaseForAnalysisUnit;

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
            NotifyOfPropertyChange();
        }
    }

    private string _constraintTypeName;

    public string ConstraintTypeName
    {
        get { return _constraintTypeName; }
        set
        {
            // Compared ordinally, so names that differ only in letter case count as a change.
            if (string.Equals(_constraintTypeName, value, System.StringComparison.Ordinal))
            {
                return;
            }

            // Unit and number of decimals depend on the parsed constraint type, so they are raised
            // together with the key, Id and typed id.
            _constraintTypeName = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Id));
            NotifyOfPropertyChange(nameof(ConstraintType));
            NotifyOfPropertyChange(nameof(NutrientUnit));
            NotifyOfPropertyChange(nameof(NumberOfDecimals));
            NotifyOfPropertyChange(nameof(NutrientTypedId));
            NotifyOfPropertyChange(nameof(ConstraintTypeName));
        }
    }

    [JsonIgnore]
    public BestmixFormulaNutrientValueType ConstraintType
    {
        get
        {
            // Same rule as the nested constraint: a null name reads as OnProduct, anything else
            // goes through GetByName.
            return ConstraintTypeName == null
                       ? BestmixFormulaNutrientValueType.OnProduct
                       : BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName);
        }
        set
        {
            if (Equals(ConstraintType, value))
            {
                return;
            }

            // The name setter raises the key, Id and typed id; unit, decimals and ConstraintType
            // are raised here as well.
            ConstraintTypeName = value?.Name;
            NotifyOfPropertyChange(nameof(NutrientUnit));
            NotifyOfPropertyChange(nameof(NumberOfDecimals));
            NotifyOfPropertyChange(nameof(ConstraintType));
        }
    }

    private int? _unitSystemId;

    /// <summary>
    /// Selects the unit system whose formatter drives the display unit and the number of decimals.
    /// </summary>
    public int? UnitSystemId
    {
        get { return _unitSystemId; }
        set
        {
            if (_unitSystemId == value)
            {
                return;
            }

            _unitSystemId = value;
            NotifyOfPropertyChange(nameof(DisplayFormatter));
            NotifyOfPropertyChange(nameof(NutrientUnit));
            NotifyOfPropertyChange(nameof(NumberOfDecimals));
            NotifyOfPropertyChange(nameof(UnitSystemId));
        }
    }
    
    [JsonIgnore]
    public NutrientDisplayFormatter DisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId)?.GetFormatter(NutrientId);

    [JsonIgnore]
    public ListUnit NutrientUnit => FormulaNutrientConstraintHelper.GetUnit(ConstraintType, DisplayFormatter);

    [JsonIgnore]
    public int NumberOfDecimals => FormulaNutrientConstraintHelper.GetNumberOfDecimals(ConstraintType, DisplayFormatter);
    
    [JsonIgnore]
    public NutrientTypedId NutrientTypedId => new NutrientTypedId(NutrientId, ConstraintTypeName);

    [JsonIgnore]
    public string ConstraintTypeNameFilter => Nutrient != null && Nutrient.IsRatio
                                               ? FormulaNutrientConstraintHelper.GenerateTokenForFilter(
                                                                                                        false)
                                               : FormulaNutrientConstraintHelper.GenerateTokenForFilter(true);

    private string _possibleConstraintTypesFilterValue;

    /// <summary>
    /// Stored as given; nothing in this class derives it from ConstraintTypeNameFilter.
    /// </summary>
    public string PossibleConstraintTypesFilterValue
    {
        get { return _possibleConstraintTypesFilterValue; }
        set
        {
            if (string.Equals(_possibleConstraintTypesFilterValue, value))
            {
                return;
            }

            _possibleConstraintTypesFilterValue = value;
            NotifyOfPropertyChange();
        }
    }


    /// <summary>
    /// This private field is what carries the constraint values into JSON, under the name "Values".
    /// </summary>
    [JsonProperty("Values")]
    private ChangeNutrientMaterialConstraint _nutrientConstraint;

    public ChangeNutrientMaterialConstraint NutrientConstraint
    {
        get { return _nutrientConstraint; }
        set
        {
            // Equals decides whether anything changes; when it reports equal, the stored
            // constraint is kept and nothing is raised.
            if (Equals(_nutrientConstraint, value))
            {
                return;
            }

            _nutrientConstraint = value;
            NotifyOfPropertyChange();
            // A non-null constraint pushes its constraint type onto the row, which can change
            // ConstraintTypeName and with it DomainKey and Id; assigning null leaves the row's
            // type as it was. Example: a row with a null name given a constraint of another type
            // takes that type's name and a new key.
            if (_nutrientConstraint != null)
            {
                ConstraintType = _nutrientConstraint.ConstraintType;
            }
        }
    }
    
    private string _error;

    [JsonIgnore]
    public string Error
    {
        get { return _error; }
        set
        {
            if (string.Equals(_error, value))
            {
                return;
            }

            _error = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public string this[string columnName] => null;

    /// <summary>
    /// Keeps only the translated text of the token, so the message must be non-null.
    /// </summary>
    public void SetEntityError(NorrorelTranslateToken message)
    {
        Error = message.TokenTranslatedValue;
    }


    private string _changeNutrientConstraintResult;

    /// <summary>
    /// The result is stored by name, and the typed ChangeNutrientConstraintResult is parsed from it
    /// on each read.
    /// </summary>
    public string ChangeNutrientConstraintResultName
    {
        get
        {
           return _changeNutrientConstraintResult;
        }
        set
        {
            if (string.Equals(_changeNutrientConstraintResult, value))
            {
                return;
            }
            _changeNutrientConstraintResult = value;
            // The parsed result reads this name, so it is raised along with the name itself.
            NotifyOfPropertyChange(nameof(ChangeNutrientConstraintResult));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public BestmixChangeCompositionResult ChangeNutrientConstraintResult
    {
        get
        {
            return NorrorelEnum.GetByName<BestmixChangeCompositionResult>(ChangeNutrientConstraintResultName);
        }
    }
}
