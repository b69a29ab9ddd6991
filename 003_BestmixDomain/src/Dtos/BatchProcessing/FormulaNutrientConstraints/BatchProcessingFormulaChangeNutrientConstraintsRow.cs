/*
 * Holds one editable row in a batch change of formula nutrient constraints, keyed by formula,
 * nutrient, constraint type and analysis set. Raw constraint values sit in base units, and the
 * Visual properties scale them by VisualValueFactor for display. Writing a Visual value converts
 * it back with BaseValueFactor, stores it and marks the row for update unless the row is
 * read-only. Each setter returns early on an unchanged value and raises change notifications for
 * itself and for the computed properties that read it. GetNutrientConstraint copies the base
 * values out into a NutrientConstraint.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientConstraints
{
    /// <summary>
    /// TListObject is the list type the formula resolves to through the inherited GetListObject
    /// lookup; the read-only rule only applies when that object is a ListRecipe.
    /// </summary>
    public class BatchProcessingFormulaChangeNutrientConstraintsRow<TDomainObject, TListObject> : OverwritableObjectWithListObjects,
        INorrorelErrorInfo, IDataErrorInfo,
        IHasNutrientConstraintsDecoration, IHasPushPullFrameworkNutrientConstraintValue, IHasPushPullFrameworkNutrientValue,
        IHasPushPullFrameworkValue, IHasPushPullFrameworkConstraint, IHasMinMaxLowerUpperLimit, IHasMinMax, IHasPushPullFrameworkVisualNutrientConstraint, IHasPushPullFrameworkVisualMinMaxLowerUpperLimit
        where TDomainObject : class, IDomainObject
        where TListObject : ListObjectWithCodeDesc<TDomainObject>, IHasSite, IHasCustomer
    {
        /// <summary>
        /// Backing field for Use; GetNutrientConstraint does not read it.
        /// </summary>
        private bool _use;

        /// <summary>
        /// Combines all four identity parts, and each of their setters (FormulaId, NutrientId,
        /// ConstraintTypeName, BestmixAnalysisSetName) raises a DomainKey notification so bound
        /// keys stay current.
        /// </summary>
        [JsonIgnore]
        public string DomainKey => CreateDomainKey(FormulaId, NutrientId, ConstraintTypeName, BestmixAnalysisSetName);

        /// <summary>
        /// Built from nutrient and constraint type only, so formula and analysis set play no part
        /// in this key.
        /// </summary>
        [JsonIgnore]
        public string DomainKeyForSelection => CreateDomainKey(NutrientId, ConstraintTypeName);

        /// <summary>
        /// Fixed to Nutrient whatever the generic arguments are.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType => BestmixDomainType.Nutrient;

        public bool Use
        {
            get => _use;
            set
            {
                if (_use == value)
                    return;
                _use = value;
                NotifyOfPropertyChange(nameof(Use));
            }
        }

        private string _BestmixAnalysisSetName;

        /// <summary>
        /// Looked up by name on every read rather than cached, so it always follows
        /// BestmixAnalysisSetName.
        /// </summary>
        [JsonIgnore]
        public BestmixAnalysisSet BestmixAnalysisSet => BestmixAnalysisSet.GetByName(BestmixAnalysisSetName);

        public string BestmixAnalysisSetName
        {
            get { return _BestmixAnalysisSetName; }
            set
            {
                // Ordinal comparison, so a change in letter case counts as a new value and raises
                // notifications.
                if (string.Equals(_BestmixAnalysisSetName, value, StringComparison.Ordinal))
                    return;
                _BestmixAnalysisSetName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(BestmixAnalysisSet));
                NotifyOfPropertyChange(nameof(BestmixAnalysisSetName));
            }
        }

        private int _NutrientId;

        /// <summary>
        /// Row identity is the nutrient, not the formula.
        /// </summary>
        public int Id => NutrientId;

        public int NutrientId
        {
            get { return _NutrientId; }
            set
            {
                if (_NutrientId == value)
                    return;
                _NutrientId = value;
                // Every property derived from the nutrient is notified here, including the
                // formatter and decimals that also depend on UnitSystemId.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DomainKeyForSelection));
                NotifyOfPropertyChange(nameof(Id));

                NotifyOfPropertyChange(nameof(Nutrient));

                NotifyOfPropertyChange(nameof(PossibleConstraintTypesFilterValue));
                NotifyOfPropertyChange(nameof(NutrientTypedId));

                NotifyOfPropertyChange(nameof(DisplayFormatter));
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

        [JsonIgnore]
        public NutrientTypedId NutrientTypedId => new NutrientTypedId(NutrientId, ConstraintTypeName);

        private int _FormulaId;

        public int FormulaId
        {
            get { return _FormulaId; }
            set
            {
                if (_FormulaId == value)
                    return;
                _FormulaId = value;
                NotifyOfPropertyChange(nameof(DomainKey));

                NotifyOfPropertyChange(nameof(Formula));
                // The read-only state and HasChanges depend on Formula being a non-liquid
                // ListRecipe, so a different formula can flip them.
                NotifyOfPropertyChange(nameof(IsRowReadOnly));
                NotifyOfPropertyChange(nameof(HasChanges));
                NotifyOfPropertyChange(nameof(IsOnVolumeReadOnly));



                NotifyOfPropertyChange(nameof(FormulaId));
            }
        }

        [JsonIgnore]
        public TListObject Formula => GetListObject<TListObject>(FormulaId);

        private string _ConstraintTypeName;

        public string ConstraintTypeName
        {
            get { return _ConstraintTypeName; }
            set
            {
                if (string.Equals(_ConstraintTypeName, value, StringComparison.Ordinal))
                    return;
                _ConstraintTypeName = value;
                // The constraint type feeds the keys, the typed id, the decimals and the read-only
                // rules, so all of them are notified.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DomainKeyForSelection));
                NotifyOfPropertyChange(nameof(NutrientTypedId));

                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
                NotifyOfPropertyChange(nameof(IsRowReadOnly));
                NotifyOfPropertyChange(nameof(HasChanges));
                NotifyOfPropertyChange(nameof(IsOnVolumeReadOnly));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        /// <summary>
        /// A null name reads as OnProduct. For example, with ConstraintTypeName null, setting
        /// OnProduct matches the getter and returns early, so the name stays null. Setting null
        /// stores a null name, which reads back as OnProduct.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaNutrientValueType ConstraintType
        {
            get
            {
                return ConstraintTypeName is null
                    ? BestmixFormulaNutrientValueType.OnProduct
                    : BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName);
            }
            set
            {
                if (Equals(ConstraintType, value))
                    return;
                // The write goes through ConstraintTypeName so that its dependent notifications
                // are raised.
                ConstraintTypeName = value?.Name;
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
                NotifyOfPropertyChange(nameof(ConstraintType));
            }
        }

        private int? _UnitSystemId;
        /// <summary>
        /// The unit system selects the formatter, which in turn affects the number of decimals.
        /// </summary>
        public int? UnitSystemId {
            get { return _UnitSystemId; }
            set
            {
                if (_UnitSystemId == value)
                    return;
                _UnitSystemId = value;
                NotifyOfPropertyChange(nameof(DisplayFormatter));
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
                NotifyOfPropertyChange(nameof(UnitSystemId));
            }
        }

        [JsonIgnore]
        public NutrientDisplayFormatter DisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId)
            ?.GetFormatter(NutrientId);

        [JsonIgnore]
        public int NumberOfDecimals => FormulaNutrientConstraintHelper.GetNumberOfDecimals(ConstraintType, DisplayFormatter);

        [JsonIgnore]
        public string PossibleConstraintTypesFilterValue => FormulaNutrientConstraintHelper
            .GenerateTokenForFilter(!Nutrient.IsRatio);

        /// <summary>
        /// Stores the result enum by name; HasChanges compares against this name.
        /// </summary>
        private string _ChangeNutrientConstraintResultName;

        public string ChangeNutrientConstraintResultName
        {

            get { return _ChangeNutrientConstraintResultName; }
            set
            {
                if (string.Equals(_ChangeNutrientConstraintResultName, value, StringComparison.Ordinal))
                    return;
                _ChangeNutrientConstraintResultName = value;

                NotifyOfPropertyChange(nameof(ChangeNutrientConstraintResult));

                NotifyOfPropertyChange(nameof(HasChanges));
                NotifyOfPropertyChange(nameof(ChangeNutrientConstraintResultName));
            }
        }

        [JsonIgnore]
        public BestmixChangeCompositionResult ChangeNutrientConstraintResult => NorrorelEnum.GetByName<BestmixChangeCompositionResult>(ChangeNutrientConstraintResultName);

        [JsonIgnore]
        public bool HasChanges => !IsRowReadOnly && ChangeNutrientConstraintResultName == BestmixChangeCompositionResult.Update.Name;

        /// <summary>
        /// Called by every Visual setter after it writes the base value; read-only rows get
        /// NoAction instead of Update.
        /// </summary>
        public void FlagAsChanged()
        {
            ChangeNutrientConstraintResultName = IsRowReadOnly
                ? BestmixChangeCompositionResult.NoAction.Name
                : BestmixChangeCompositionResult.Update.Name;
        }

        [JsonIgnore]
        public double? VisualMinimum
        {
            get => Minimum * VisualValueFactor;
            set
            {
                // Compares against the displayed value, so re-entering the same number neither
                // writes nor flags the row.
                if (VisualMinimum == value)
                    return;
                // Converts back to base units. For example, with VisualValueFactor 100 and
                // BaseValueFactor 0.01, a Minimum of 0.05 shows as 5, and entering 6 stores 0.06.
                // The round trip only returns the same value when the two factors are reciprocals.
                // A null BaseValueFactor stores null.
                Minimum = value * BaseValueFactor;
                FlagAsChanged();
                NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }

        [JsonIgnore]
        public double? VisualMaximum
        {
            get => Maximum * VisualValueFactor;
            set
            {
                if (VisualMaximum == value)
                    return;
                Maximum = value * BaseValueFactor;
                FlagAsChanged();
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }

        [JsonIgnore]
        public double? VisualLowerLimit
        {
            get => LowerLimit * VisualValueFactor;
            set
            {
                if (VisualLowerLimit == value)
                    return;
                LowerLimit = value * BaseValueFactor;
                FlagAsChanged();
                NotifyOfPropertyChange(nameof(VisualLowerLimit));
            }
        }

        [JsonIgnore]
        public double? VisualUpperLimit
        {
            get => UpperLimit * VisualValueFactor;
            set
            {
                if (VisualUpperLimit == value)
                    return;
                UpperLimit = value * BaseValueFactor;
                FlagAsChanged();
                NotifyOfPropertyChange(nameof(VisualUpperLimit));
            }
        }

        [JsonIgnore]
        public int? LimitTypeId => null;

        [JsonIgnore]
        public double? VisualTarget
        {
            get => Target * VisualValueFactor;
            set
            {
                if (VisualTarget == value)
                    return;
                Target = value * BaseValueFactor;
                FlagAsChanged();
                NotifyOfPropertyChange(nameof(VisualTarget));
            }
        }

        [JsonIgnore]
        public double? VisualMinimumGuaranteed
        {
            get => MinimumGuaranteed * VisualValueFactor;
            set
            {
                if (VisualMinimumGuaranteed == value)
                    return;
                MinimumGuaranteed = value * BaseValueFactor;
                FlagAsChanged();
                NotifyOfPropertyChange(nameof(VisualMinimumGuaranteed));
            }
        }

        [JsonIgnore]
        public double? VisualMaximumGuaranteed
        {
            get => MaximumGuaranteed * VisualValueFactor;
            set
            {
                if (VisualMaximumGuaranteed == value)
                    return;
                MaximumGuaranteed = value * BaseValueFactor;
                FlagAsChanged();
                NotifyOfPropertyChange(nameof(VisualMaximumGuaranteed));
            }
        }

        /// <summary>
        /// Base-unit values. Writing these directly does not call FlagAsChanged; only the Visual
        /// setters do.
        /// </summary>
        private double? _Minimum;
        public double? Minimum
        {
            get { return _Minimum; }
            set
            {
                if (_Minimum == value)
                    return;
                _Minimum = value;
                // The Visual counterpart reads this field, so it is notified as well.
                NotifyOfPropertyChange(nameof(VisualMinimum));
                NotifyOfPropertyChange(nameof(Minimum));
            }
        }

        private double? _Maximum;
        public double? Maximum
        {
            get { return _Maximum; }
            set
            {
                if (_Maximum == value)
                    return;
                _Maximum = value;
                NotifyOfPropertyChange(nameof(VisualMaximum));
                NotifyOfPropertyChange(nameof(Maximum));
            }
        }

        private double? _LowerLimit;
        public double? LowerLimit
        {
            get { return _LowerLimit; }
            set
            {
                if (_LowerLimit == value)
                    return;
                _LowerLimit = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimit));
                NotifyOfPropertyChange(nameof(LowerLimit));
            }
        }

        private double? _UpperLimit;
        public double? UpperLimit
        {
            get { return _UpperLimit; }
            set
            {
                if (_UpperLimit == value)
                    return;
                _UpperLimit = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimit));
                NotifyOfPropertyChange(nameof(UpperLimit));
            }
        }

        private double? _Target;
        public double? Target
        {
            get { return _Target; }
            set
            {
                if (_Target == value)
                    return;
                _Target = value;
                NotifyOfPropertyChange(nameof(VisualTarget));
                NotifyOfPropertyChange(nameof(Target));
            }
        }

        private double? _MinimumGuaranteed;
        public double? MinimumGuaranteed
        {
            get { return _MinimumGuaranteed; }
            set
            {
                if (_MinimumGuaranteed == value)
                    return;
                _MinimumGuaranteed = value;
                NotifyOfPropertyChange(nameof(VisualMinimumGuaranteed));
                NotifyOfPropertyChange(nameof(MinimumGuaranteed));
            }
        }

        private double? _MaximumGuaranteed;
        public double? MaximumGuaranteed
        {
            get { return _MaximumGuaranteed; }
            set
            {
                if (_MaximumGuaranteed == value)
                    return;
                _MaximumGuaranteed = value;
                NotifyOfPropertyChange(nameof(VisualMaximumGuaranteed));
                NotifyOfPropertyChange(nameof(MaximumGuaranteed));
            }
        }

        /// <summary>
        /// Neither RootMinimum nor RootMaximum has a scaled counterpart, and GetNutrientConstraint
        /// does not copy them.
        /// </summary>
        private double? _RootMinimum;
        public double? RootMinimum
        {
            get { return _RootMinimum; }
            set
            {
                if (_RootMinimum == value)
                    return;
                _RootMinimum = value;
                NotifyOfPropertyChange(nameof(RootMinimum));
            }
        }

        private double? _RootMaximum;
        public double? RootMaximum
        {
            get { return _RootMaximum; }
            set
            {
                if (_RootMaximum == value)
                    return;
                _RootMaximum = value;
                NotifyOfPropertyChange(nameof(RootMaximum));
            }
        }

        private bool _IsNew;
        public bool IsNew
        {
            get { return _IsNew; }
            set
            {
                if (_IsNew == value)
                    return;
                _IsNew = value;
                NotifyOfPropertyChange(nameof(IsNew));
            }
        }

        /// <summary>
        /// Every Visual getter multiplies by this factor, so all seven are notified when it
        /// changes.
        /// </summary>
        private double? _VisualValueFactor;
        public double? VisualValueFactor
        {
            get { return _VisualValueFactor; }
            set
            {
                if (_VisualValueFactor == value)
                    return;
                _VisualValueFactor = value;
                NotifyOfPropertyChange(nameof(VisualMinimum));
                NotifyOfPropertyChange(nameof(VisualMaximum));
                NotifyOfPropertyChange(nameof(VisualLowerLimit));
                NotifyOfPropertyChange(nameof(VisualUpperLimit));
                NotifyOfPropertyChange(nameof(VisualTarget));
                NotifyOfPropertyChange(nameof(VisualMinimumGuaranteed));
                NotifyOfPropertyChange(nameof(VisualMaximumGuaranteed));
                NotifyOfPropertyChange(nameof(VisualValueFactor));
            }
        }
        /// <summary>
        /// Only used when a Visual value is written, so changing it leaves the displayed values
        /// alone and notifies only itself.
        /// </summary>
        private double? _BaseValueFactor;
        public double? BaseValueFactor
        {
            get { return _BaseValueFactor; }
            set
            {
                if (_BaseValueFactor == value)
                    return;
                _BaseValueFactor = value;
                NotifyOfPropertyChange(nameof(BaseValueFactor));
            }
        }

        private bool _PerBaseForAnalysisUnit;
        public bool PerBaseForAnalysisUnit
        {
            get { return _PerBaseForAnalysisUnit; }
            set
            {
                if (_PerBaseForAnalysisUnit == value)
                    return;
                _PerBaseForAnalysisUnit = value;
                NotifyOfPropertyChange(nameof(PerBaseForAnalysisUnit));
            }
        }

        /// <summary>
        /// Row-level error text, filled by SetEntityError.
        /// </summary>
        private string _Error;
        public string Error
        {
            get { return _Error; }
            set
            {
                if (string.Equals(_Error, value, StringComparison.Ordinal))
                    return;
                _Error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary>
        /// Returns null for every column, so per-column data-error queries report nothing and only
        /// Error carries a message.
        /// </summary>
        public string this[string columnName] => null;

        public void SetEntityError(NorrorelTranslateToken message)
        {
            // Stores the translated text of the token, not the token itself.
            Error = message.TokenTranslatedValue;
        }

        private bool _HasPushPullData;

        public bool HasPushPullData
        {
            get { return _HasPushPullData; }
            set
            {
                if (_HasPushPullData == value)
                    return;
                _HasPushPullData = value;
                NotifyOfPropertyChange(nameof(HasPushPullData));
            }
        }

        /// <summary>
        /// MinMaxCommandId and LimitsCommandId are copied into the NutrientConstraint;
        /// MinMaxGuaranteedCommandId is not part of that copy.
        /// </summary>
        private int? _MinMaxCommandId;

        public int? MinMaxCommandId
        {
            get { return _MinMaxCommandId; }
            set
            {
                if (_MinMaxCommandId == value)
                    return;
                _MinMaxCommandId = value;
                NotifyOfPropertyChange(nameof(MinMaxCommandId));
            }
        }

        private int? _LimitsCommandId;

        public int? LimitsCommandId
        {
            get { return _LimitsCommandId; }
            set
            {
                if (_LimitsCommandId == value)
                    return;
                _LimitsCommandId = value;
                NotifyOfPropertyChange(nameof(LimitsCommandId));
            }
        }

        private int? _MinMaxGuaranteedCommandId;

        public int? MinMaxGuaranteedCommandId
        {
            get { return _MinMaxGuaranteedCommandId; }
            set
            {
                if (_MinMaxGuaranteedCommandId == value)
                    return;
                _MinMaxGuaranteedCommandId = value;
                NotifyOfPropertyChange(nameof(MinMaxGuaranteedCommandId));
            }
        }

        /// <summary>
        /// Of the three overwritten flags, the min/max and limits flags go into
        /// GetNutrientConstraint; the guaranteed one stays on the row.
        /// </summary>
        private bool _IsMinMaxFrameworkValueOverwritten;

        public bool IsMinMaxFrameworkValueOverwritten
        {
            get { return _IsMinMaxFrameworkValueOverwritten; }
            set
            {
                if (_IsMinMaxFrameworkValueOverwritten == value)
                    return;
                _IsMinMaxFrameworkValueOverwritten = value;
                NotifyOfPropertyChange(nameof(IsMinMaxFrameworkValueOverwritten));
            }
        }

        private bool _IsLimitsFrameworkValueOverwritten;

        public bool IsLimitsFrameworkValueOverwritten
        {
            get { return _IsLimitsFrameworkValueOverwritten; }
            set
            {
                if (_IsLimitsFrameworkValueOverwritten == value)
                    return;
                _IsLimitsFrameworkValueOverwritten = value;
                NotifyOfPropertyChange(nameof(IsLimitsFrameworkValueOverwritten));
            }
        }

        private bool _IsMinMaxGuaranteedFrameworkValueOverwritten;

        public bool IsMinMaxGuaranteedFrameworkValueOverwritten
        {
            get { return _IsMinMaxGuaranteedFrameworkValueOverwritten; }
            set
            {
                if (_IsMinMaxGuaranteedFrameworkValueOverwritten == value)
                    return;
                _IsMinMaxGuaranteedFrameworkValueOverwritten = value;
                NotifyOfPropertyChange(nameof(IsMinMaxGuaranteedFrameworkValueOverwritten));
            }
        }

        /// <summary>
        /// The FromEquation flags are nullable, so null, true and false are distinct stored states;
        /// in this class they are only stored and notified.
        /// </summary>
        private bool? _MinimumFromEquation;
        public bool? MinimumFromEquation
        {
            get { return _MinimumFromEquation; }
            set
            {
                if (_MinimumFromEquation == value)
                    return;
                _MinimumFromEquation = value;
                NotifyOfPropertyChange(nameof(MinimumFromEquation));
            }
        }

        private bool? _MaximumFromEquation;
        public bool? MaximumFromEquation
        {
            get { return _MaximumFromEquation; }
            set
            {
                if (_MaximumFromEquation == value)
                    return;
                _MaximumFromEquation = value;
                NotifyOfPropertyChange(nameof(MaximumFromEquation));
            }
        }

        private bool? _LowerLimitFromEquation;
        public bool? LowerLimitFromEquation
        {
            get { return _LowerLimitFromEquation; }
            set
            {
                if (_LowerLimitFromEquation == value)
                    return;
                _LowerLimitFromEquation = value;
                NotifyOfPropertyChange(nameof(LowerLimitFromEquation));
            }
        }

        private bool? _UpperLimitFromEquation;
        public bool? UpperLimitFromEquation
        {
            get { return _UpperLimitFromEquation; }
            set
            {
                if (_UpperLimitFromEquation == value)
                    return;
                _UpperLimitFromEquation = value;
                NotifyOfPropertyChange(nameof(UpperLimitFromEquation));
            }
        }

        private bool? _TargetFromEquation;
        public bool? TargetFromEquation
        {
            get { return _TargetFromEquation; }
            set
            {
                if (_TargetFromEquation == value)
                    return;
                _TargetFromEquation = value;
                NotifyOfPropertyChange(nameof(TargetFromEquation));
            }
        }

        private bool? _SupplyFromEquation;
        public bool? SupplyFromEquation
        {
            get { return _SupplyFromEquation; }
            set
            {
                if (_SupplyFromEquation == value)
                    return;
                _SupplyFromEquation = value;
                NotifyOfPropertyChange(nameof(SupplyFromEquation));
            }
        }

        [JsonIgnore]
        public bool IsRowReadOnly => ConstraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name
                                     && Formula is ListRecipe recipe
                                     && !recipe.LiquidRecipe;

        [JsonIgnore]
        public bool IsOnVolumeReadOnly => IsRowReadOnly
                                          || ConstraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name;

        /// <summary>
        /// Copies the base-unit values, not the Visual ones, and always sets Use to true whatever
        /// the row's Use is. Root values, FromEquation flags, formula and analysis set are not
        /// included.
        /// </summary>
        public NutrientConstraint GetNutrientConstraint()
        {
            return new NutrientConstraint
            {
                NutrientId = NutrientId,
                Minimum = Minimum,
                Maximum = Maximum,
                LowerLimit = LowerLimit,
                UpperLimit = UpperLimit,
                Target = Target,
                MinimumGuaranteed = MinimumGuaranteed,
                MaximumGuaranteed = MaximumGuaranteed,
                ConstraintTypeName = ConstraintTypeName,
                Use = true,
                MinMaxCommandId = MinMaxCommandId,
                LimitsCommandId = LimitsCommandId,
                IsMinMaxFrameworkValueOverwritten = IsMinMaxFrameworkValueOverwritten,
                IsLimitsFrameworkValueOverwritten = IsLimitsFrameworkValueOverwritten
            };
        }
    }
}
