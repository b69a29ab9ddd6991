using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    /// <summary>
    /// Een <see cref="CompareRecipeAnalysisRow"/> bevat de benodigde attributen met betrekking tot een nutrient.
    /// </summary>
    public class CompareRecipeAnalysisRow : OverwritableObject
    {
        /// <summary>
        /// Declared but not read anywhere in this class; equality checks below use exact
        /// comparison, not this tolerance.
        /// </summary>
        private const double _tol = 0.000001;

        #region Fields

        private int _nutrientId;

        private string _nutrientValueTypeName;

        private string _nutrientCode;

        private string _nutrientDescription;

        private string _nutrientExtendedDescription;

        private string _constraintTypeDisplayValue;

        private string _nutrientUnitName;

        private int _numberOfDecimals;

        private double? _sourceConstraintValue;

        private double? _targetConstraintValue;

        private double? _sourceConstraintTarget;

        private double? _targetConstraintTarget;

        private double? _sourceConstraintMinimum;

        private double? _targetConstraintMinimum;

        private double? _sourceConstraintMaximum;

        private double? _targetConstraintMaximum;

        private double? _sourceConstraintLowerLimit;

        private double? _targetConstraintLowerLimit;

        private double? _sourceConstraintUpperLimit;

        private double? _targetConstraintUpperLimit;

        private double? _sourceConstraintSwingMinimum;

        private double? _targetConstraintSwingMinimum;

        private double? _sourceConstraintSwingMaximum;

        private double? _targetConstraintSwingMaximum;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Parameterless constructor used by Json.NET; properties are then filled through their
        /// setters, so change notifications fire during deserialisation.
        /// </summary>
        [JsonConstructor]
        public CompareRecipeAnalysisRow()
        {
        }

        /// <summary>
        /// Copies identity and display text from the nutrient and value type; all numeric values
        /// stay null until SetSourceAnalysisValues or SetTargetAnalysisValues is called.
        /// </summary>
        public CompareRecipeAnalysisRow(ListNutrient nutrient, BestmixFormulaNutrientValueType nutrientValueType)
        {
            // NutrientId and NutrientValueTypeName together form DomainKey, so both must be set
            // before the row is keyed or sorted.
            NutrientId = nutrient.Id;
            NutrientCode = nutrient.Code;
            NutrientDescription = nutrient.DescriptionText;
            NutrientExtendedDescription = nutrient.ExtendedDescriptionText;
            // Setting the value type name raises notifications for every difference property,
            // because the min/max style differences depend on it being non-null.
            NutrientValueTypeName = nutrientValueType.Name;
            ConstraintTypeDisplayValue = nutrientValueType.DisplayValue;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Geeft een type <see cref="string"/> door waarbij de twee domein velden samen gevoegd worden.
        /// </summary>
        [JsonIgnore]
        public string DomainKey => CreateDomainKey(NutrientId, NutrientValueTypeName);

        /// <summary>
        /// Geeft een type <see cref="int"/> door waarmee de eigenschap uit de klasse <see cref="NorrorelEnums.BestmixFormulaNutrientValueType"/> gebruikt wordt voor het sorteren van een collectie.
        /// </summary>
        public int SequenceId => NutrientSequenceHelper.CalculateSequenceId(NutrientId, NutrientValueType);

        /// <summary>
        /// Geeft een type <see cref="int"/> door wat gebruikt wordt als domein key Id voor het <see cref="ListObjects.ListNutrient"/> waar deze
        /// <see cref="CompareRecipeAnalysisRow"/> aan gekoppeld is.
        /// </summary>
        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        public int NutrientId
        {
            get => _nutrientId;

            set
            {
                // Skipping equal values avoids raising DomainKey and SequenceId notifications when
                // nothing changed.
                if (_nutrientId == value)
                {
                    return;
                }

                _nutrientId = value;
                // DomainKey and SequenceId are computed from NutrientId, so listeners bound to
                // them must be told explicitly.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SequenceId));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft een type <see cref="BestmixFormulaNutrientValueType"/> door wat gegenereerd wordt op basis van <see cref="NutrientValueTypeName"/>.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaNutrientValueType NutrientValueType => BestmixFormulaNutrientValueType.GetByName(NutrientValueTypeName);

        /// <summary>
        /// Geeft een type <see cref="string"/> door wat verwijst naar <see cref="NorrorelEnums.BestmixFormulaNutrientValueType.Name"/>.
        /// </summary>
        [ProtectedField]
        [DomainKeyField(2)]
        [JsonProperty("NVT")]
        public string NutrientValueTypeName
        {
            get => _nutrientValueTypeName;

            set
            {
                // Ordinal, case-sensitive comparison; null equals null, so assigning null twice
                // raises nothing.
                if (string.Equals(_nutrientValueTypeName, value))
                {
                    return;
                }

                _nutrientValueTypeName = value;
                // NutrientValueType is resolved by name on every read; a name that GetByName does
                // not know affects NutrientValueType and SequenceId.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(NutrientValueType));
                NotifyOfPropertyChange(nameof(SequenceId));
                // All difference properties except ValueDifference and TargetDifference return
                // null while the name is null, so each one must be re-announced when it changes;
                // ValueDifference and TargetDifference are raised too even though they do not read
                // it.
                NotifyOfPropertyChange(nameof(ValueDifference));
                NotifyOfPropertyChange(nameof(ValueDifferencePerc));
                NotifyOfPropertyChange(nameof(TargetDifference));
                NotifyOfPropertyChange(nameof(TargetDifferencePerc));
                NotifyOfPropertyChange(nameof(MinimumDifference));
                NotifyOfPropertyChange(nameof(MinimumDifferencePerc));
                NotifyOfPropertyChange(nameof(MaximumDifference));
                NotifyOfPropertyChange(nameof(MaximumDifferencePerc));
                NotifyOfPropertyChange(nameof(LowerLimitDifference));
                NotifyOfPropertyChange(nameof(LowerLimitDifferencePerc));
                NotifyOfPropertyChange(nameof(UpperLimitDifference));
                NotifyOfPropertyChange(nameof(UpperLimitDifferencePerc));
                NotifyOfPropertyChange(nameof(SwingMinimumDifference));
                NotifyOfPropertyChange(nameof(SwingMinimumDifferencePerc));
                NotifyOfPropertyChange(nameof(SwingMaximumDifference));
                NotifyOfPropertyChange(nameof(SwingMaximumDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft een type <see cref="string"/> door die gebruikt wordt om de <see cref="ListObjects.ListNutrient"/> code te bewaren.
        /// </summary>
        public string NutrientCode
        {
            get => _nutrientCode;

            set
            {
                if (string.Equals(_nutrientCode, value))
                {
                    return;
                }

                _nutrientCode = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft een type <see cref="string"/> door die gebruikt wordt om de <see cref="ListObjects.ListNutrient"/> description te bewaren.
        /// </summary>
        public string NutrientDescription
        {
            get => _nutrientDescription;

            set
            {
                if (string.Equals(_nutrientDescription, value))
                {
                    return;
                }

                _nutrientDescription = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft een type <see cref="string"/> door die gebruikt wordt om de <see cref="ListObjects.ListNutrient"/> extended description te bewaren.
        /// </summary>
        public string NutrientExtendedDescription
        {
            get => _nutrientExtendedDescription;

            set
            {
                if (string.Equals(_nutrientExtendedDescription, value))
                {
                    return;
                }

                _nutrientExtendedDescription = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft een type <see cref="string"/> door die gebruikt wordt om de displayvalue van <see cref="NutrientValueTypeName"/> te bewaren.
        /// </summary>
        public string ConstraintTypeDisplayValue
        {
            get => _constraintTypeDisplayValue;

            set
            {
                if (string.Equals(_constraintTypeDisplayValue, value))
                {
                    return;
                }

                _constraintTypeDisplayValue = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft een type <see cref="string"/> door die gebruikt wordt om de eenheid van de opgevraagde property te bewaren.
        /// </summary>
        public string NutrientUnitName
        {
            get => _nutrientUnitName;

            set
            {
                if (string.Equals(_nutrientUnitName, value))
                {
                    return;
                }

                _nutrientUnitName = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft een type <see cref="int"/> door die gebruikt wordt om het aantal decimalen door te geven dat van toepassing is op de opgevraagde waarde.
        /// </summary>
        public int NumberOfDecimals
        {
            get => _numberOfDecimals;

            set
            {
                if (_numberOfDecimals == value)
                {
                    return;
                }

                _numberOfDecimals = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft een type <see cref="double"/> door die gebruikt wordt om de value van de bron recept te bewaren.
        /// </summary>
        public double? SourceConstraintValue
        {
            get => _sourceConstraintValue;

            set
            {
                // Nullable.Equals treats two nulls as equal and compares doubles exactly, so a
                // tiny rounding change still counts as a change.
                if (Nullable.Equals(_sourceConstraintValue, value))
                {
                    return;
                }

                _sourceConstraintValue = value;
                // Both derived differences read this value, so both are raised before the property
                // itself.
                NotifyOfPropertyChange(nameof(ValueDifference));
                NotifyOfPropertyChange(nameof(ValueDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft een type <see cref="double"/> door die gebruikt wordt om de value van het doel recept te bewaren.
        /// </summary>
        public double? TargetConstraintValue
        {
            get => _targetConstraintValue;

            set
            {
                if (Nullable.Equals(_targetConstraintValue, value))
                {
                    return;
                }

                _targetConstraintValue = value;
                NotifyOfPropertyChange(nameof(ValueDifference));
                NotifyOfPropertyChange(nameof(ValueDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft het verschil van <see cref="SourceConstraintValue"/> en <see cref="TargetConstraintValue"/> door.
        /// </summary>
        public double? ValueDifference => CalculateDifference(SourceConstraintValue, TargetConstraintValue);

        /// <summary>
        /// Geeft het verschil in percentage tussen <see cref="ValueDifference"/>.
        /// </summary>
        public double? ValueDifferencePerc => CalculateDifferencePerc(SourceConstraintValue, TargetConstraintValue);

        /// <summary>
        /// Geeft een type <see cref="double"/> door die gebruikt wordt om de doelstelling van de bron recept te bewaren.
        /// </summary>
        public double? SourceConstraintTarget
        {
            get => _sourceConstraintTarget;

            set
            {
                if (Nullable.Equals(_sourceConstraintTarget, value))
                {
                    return;
                }

                _sourceConstraintTarget = value;
                NotifyOfPropertyChange(nameof(TargetDifference));
                NotifyOfPropertyChange(nameof(TargetDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft een type <see cref="double"/> door die gebruikt wordt om de doelstelling van het doel recept te bewaren.
        /// </summary>
        public double? TargetConstraintTarget
        {
            get => _targetConstraintTarget;

            set
            {
                if (Nullable.Equals(_targetConstraintTarget, value))
                {
                    return;
                }

                _targetConstraintTarget = value;
                NotifyOfPropertyChange(nameof(TargetDifference));
                NotifyOfPropertyChange(nameof(TargetDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft het het verschil van <see cref="SourceConstraintTarget"/> en <see cref="TargetConstraintTarget"/> door.
        /// </summary>
        public double? TargetDifference => CalculateDifference(SourceConstraintTarget, TargetConstraintTarget);

        /// <summary>
        /// Geeft het verschil in percentage tussen <see cref="TargetDifference"/>.
        /// </summary>
        public double? TargetDifferencePerc => CalculateDifferencePerc(SourceConstraintTarget, TargetConstraintTarget);

        /// <summary>
        /// Geeft een type <see cref="double"/> door die gebruikt wordt om het minimum van de bron recept te bewaren.
        /// </summary>
        public double? SourceConstraintMinimum
        {
            get => _sourceConstraintMinimum;

            set
            {
                if (Nullable.Equals(_sourceConstraintMinimum, value))
                {
                    return;
                }

                _sourceConstraintMinimum = value;
                NotifyOfPropertyChange(nameof(MinimumDifference));
                NotifyOfPropertyChange(nameof(MinimumDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft een type <see cref="double"/> door die gebruikt wordt om het minimum van het doel recept te bewaren.
        /// </summary>
        public double? TargetConstraintMinimum
        {
            get => _targetConstraintMinimum;

            set
            {
                if (Nullable.Equals(_targetConstraintMinimum, value))
                {
                    return;
                }

                _targetConstraintMinimum = value;
                NotifyOfPropertyChange(nameof(MinimumDifference));
                NotifyOfPropertyChange(nameof(MinimumDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft het het verschil van <see cref="SourceConstraintMinimum"/> en <see cref="TargetConstraintMinimum"/> door.
        /// </summary>
        public double? MinimumDifference => CalculateDifference(SourceConstraintMinimum, TargetConstraintMinimum, true);

        /// <summary>
        /// Geeft het verschil in percentage tussen <see cref="MinimumDifference"/>.
        /// </summary>
        public double? MinimumDifferencePerc => CalculateDifferencePerc(SourceConstraintMinimum, TargetConstraintMinimum, true);

        /// <summary>
        /// Geeft een type <see cref="double"/> door die gebruikt wordt om het Maximum van de bron recept te bewaren.
        /// </summary>
        public double? SourceConstraintMaximum
        {
            get => _sourceConstraintMaximum;

            set
            {
                if (Nullable.Equals(_sourceConstraintMaximum, value))
                {
                    return;
                }

                _sourceConstraintMaximum = value;
                NotifyOfPropertyChange(nameof(MaximumDifference));
                NotifyOfPropertyChange(nameof(MaximumDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft een type <see cref="double"/> door die gebruikt wordt om het Maximum van het doel recept te bewaren.
        /// </summary>
        public double? TargetConstraintMaximum
        {
            get => _targetConstraintMaximum;

            set
            {
                if (Nullable.Equals(_targetConstraintMaximum, value))
                {
                    return;
                }

                _targetConstraintMaximum = value;
                NotifyOfPropertyChange(nameof(MaximumDifference));
                NotifyOfPropertyChange(nameof(MaximumDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft het het verschil van <see cref="SourceConstraintMaximum"/> en <see cref="TargetConstraintMaximum"/> door.
        /// </summary>
        public double? MaximumDifference => CalculateDifference(SourceConstraintMaximum, TargetConstraintMaximum, true);

        /// <summary>
        /// Geeft het verschil in percentage tussen <see cref="MaximumDifference"/>.
        /// </summary>
        public double? MaximumDifferencePerc => CalculateDifferencePerc(SourceConstraintMaximum, TargetConstraintMaximum, true);

        /// <summary>
        /// Geeft een type <see cref="double"/> door die gebruikt wordt om het InferiorTenu van de bron recept te bewaren.
        /// </summary>
        public double? SourceConstraintLowerLimit
        {
            get => _sourceConstraintLowerLimit;

            set
            {
                if (Nullable.Equals(_sourceConstraintLowerLimit, value))
                {
                    return;
                }

                _sourceConstraintLowerLimit = value;
                NotifyOfPropertyChange(nameof(LowerLimitDifference));
                NotifyOfPropertyChange(nameof(LowerLimitDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft een type <see cref="double"/> door die gebruikt wordt om het InferiorTenu van het doel recept te bewaren.
        /// </summary>
        public double? TargetConstraintLowerLimit
        {
            get => _targetConstraintLowerLimit;

            set
            {
                if (Nullable.Equals(_targetConstraintLowerLimit, value))
                {
                    return;
                }

                _targetConstraintLowerLimit = value;
                NotifyOfPropertyChange(nameof(LowerLimitDifference));
                NotifyOfPropertyChange(nameof(LowerLimitDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft het het verschil van <see cref="SourceConstraintLowerLimit"/> en <see cref="TargetConstraintLowerLimit"/> door.
        /// </summary>
        public double? LowerLimitDifference => CalculateDifference(SourceConstraintLowerLimit, TargetConstraintLowerLimit, true);

        /// <summary>
        /// Geeft het verschil in percentage tussen <see cref="LowerLimitDifference"/>.
        /// </summary>
        public double? LowerLimitDifferencePerc => CalculateDifferencePerc(SourceConstraintLowerLimit, TargetConstraintLowerLimit, true);

        /// <summary>
        /// Geeft een type <see cref="double"/> door die gebruikt wordt om het SuperiorTenu van de bron recept te bewaren.
        /// </summary>
        public double? SourceConstraintUpperLimit
        {
            get => _sourceConstraintUpperLimit;

            set
            {
                if (Nullable.Equals(_sourceConstraintUpperLimit, value))
                {
                    return;
                }

                _sourceConstraintUpperLimit = value;
                NotifyOfPropertyChange(nameof(UpperLimitDifference));
                NotifyOfPropertyChange(nameof(UpperLimitDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft een type <see cref="double"/> door die gebruikt wordt om het SuperiorTenu van het doel recept te bewaren.
        /// </summary>
        public double? TargetConstraintUpperLimit
        {
            get => _targetConstraintUpperLimit;

            set
            {
                if (Nullable.Equals(_targetConstraintUpperLimit, value))
                {
                    return;
                }

                _targetConstraintUpperLimit = value;
                NotifyOfPropertyChange(nameof(UpperLimitDifference));
                NotifyOfPropertyChange(nameof(UpperLimitDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft het het verschil van <see cref="SourceConstraintUpperLimit"/> en <see cref="TargetConstraintUpperLimit"/> door.
        /// </summary>
        public double? UpperLimitDifference => CalculateDifference(SourceConstraintUpperLimit, TargetConstraintUpperLimit, true);

        /// <summary>
        /// Geeft het verschil in percentage tussen <see cref="UpperLimitDifference"/>.
        /// </summary>
        public double? UpperLimitDifferencePerc => CalculateDifferencePerc(SourceConstraintUpperLimit, TargetConstraintUpperLimit, true);

        /// <summary>
        /// Geeft een type <see cref="double"/> door die gebruikt wordt om het SwingMinimum van de bron recept te bewaren.
        /// </summary>
        public double? SourceConstraintSwingMinimum
        {
            get => _sourceConstraintSwingMinimum;

            set
            {
                if (Nullable.Equals(_sourceConstraintSwingMinimum, value))
                {
                    return;
                }

                _sourceConstraintSwingMinimum = value;
                NotifyOfPropertyChange(nameof(SwingMinimumDifference));
                NotifyOfPropertyChange(nameof(SwingMinimumDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft een type <see cref="double"/> door die gebruikt wordt om het SwingMinimum van het doel recept te bewaren.
        /// </summary>
        public double? TargetConstraintSwingMinimum
        {
            get => _targetConstraintSwingMinimum;

            set
            {
                if (Nullable.Equals(_targetConstraintSwingMinimum, value))
                {
                    return;
                }

                _targetConstraintSwingMinimum = value;
                NotifyOfPropertyChange(nameof(SwingMinimumDifference));
                NotifyOfPropertyChange(nameof(SwingMinimumDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft het het verschil van <see cref="SourceConstraintSwingMinimum"/> en <see cref="TargetConstraintSwingMinimum"/> door.
        /// </summary>
        public double? SwingMinimumDifference => CalculateDifference(SourceConstraintSwingMinimum, TargetConstraintSwingMinimum, true);

        /// <summary>
        /// Geeft het verschil in percentage tussen <see cref="SwingMinimumDifference"/>.
        /// </summary>
        public double? SwingMinimumDifferencePerc => CalculateDifferencePerc(SourceConstraintSwingMinimum, TargetConstraintSwingMinimum, true);

        /// <summary>
        /// Geeft een type <see cref="double"/> door die gebruikt wordt om het SwingMaximum van de bron recept te bewaren.
        /// </summary>
        public double? SourceConstraintSwingMaximum
        {
            get => _sourceConstraintSwingMaximum;

            set
            {
                if (Nullable.Equals(_sourceConstraintSwingMaximum, value))
                {
                    return;
                }

                _sourceConstraintSwingMaximum = value;
                NotifyOfPropertyChange(nameof(SwingMaximumDifference));
                NotifyOfPropertyChange(nameof(SwingMaximumDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft een type <see cref="double"/> door die gebruikt wordt om het SwingMaximum van het doel recept te bewaren.
        /// </summary>
        public double? TargetConstraintSwingMaximum
        {
            get => _targetConstraintSwingMaximum;

            set
            {
                if (Nullable.Equals(_targetConstraintSwingMaximum, value))
                {
                    return;
                }

                _targetConstraintSwingMaximum = value;
                NotifyOfPropertyChange(nameof(SwingMaximumDifference));
                NotifyOfPropertyChange(nameof(SwingMaximumDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Geeft het het verschil van <see cref="SourceConstraintSwingMaximum"/> en <see cref="TargetConstraintSwingMaximum"/> door.
        /// </summary>
        public double? SwingMaximumDifference => CalculateDifference(SourceConstraintSwingMaximum, TargetConstraintSwingMaximum, true);

        /// <summary>
        /// Geeft het verschil in percentage tussen <see cref="SwingMaximumDifference"/>.
        /// </summary>
        public double? SwingMaximumDifferencePerc => CalculateDifferencePerc(SourceConstraintSwingMaximum, TargetConstraintSwingMaximum, true);

        #endregion Properties

        #region Methods

        /// <summary>
        /// Stelt de waarden in voor de properties vanuit het perspectief van de bron recept.
        /// </summary>
        /// <param name="analysisValue">Bevat een type <see cref="AnalysisValue"/> waaruit waarden gelezen moeten worden.</param>
        /// <param name="nutrientConstraint">Bevat een type <see cref="NutrientConstraint"/> waaruit waarden gelezen moeten worden.</param>
        /// <param name="swingConstraint">Bevat een type <see cref="SwingNutrientConstraint"/> waaruit waarden gelezen moeten worden.</param>
        /// <returns>Het huidige object.</returns>
        public CompareRecipeAnalysisRow SetSourceAnalysisValues(AnalysisValue analysisValue, NutrientConstraint nutrientConstraint, SwingNutrientConstraint swingConstraint)
        {
            // Decimals and unit follow the source recipe only; SetTargetAnalysisValues does not
            // touch them, so the source side decides how both columns are shown.
            NumberOfDecimals = FormulaNutrientConstraintHelper.GetNumberOfDecimals(nutrientConstraint.ConstraintType, analysisValue.NutrientDisplayFormatter);
            NutrientUnitName = FormulaNutrientConstraintHelper.GetUnit(nutrientConstraint.ConstraintType, analysisValue.NutrientDisplayFormatter).DescriptionOrNoDescription;
            // The supply value is preferred; only when it is null is the plain display value used,
            // and its .Value requires that fallback to be non-null.
            SourceConstraintValue = FormulaNutrientConstraintHelper.GetDisplaySupplyValueOnType(analysisValue, nutrientConstraint.ConstraintType) ?? FormulaNutrientConstraintHelper.GetDisplayValueOnType(analysisValue, nutrientConstraint.ConstraintType).Value;
            // Visual values are copied as given, so a null limit in one recipe makes the matching
            // difference depend on how the helper handles null.
            SourceConstraintTarget = nutrientConstraint.VisualTarget;
            SourceConstraintMinimum = nutrientConstraint.VisualMinimum;
            SourceConstraintMaximum = nutrientConstraint.VisualMaximum;
            SourceConstraintLowerLimit = nutrientConstraint.VisualLowerLimit;
            SourceConstraintUpperLimit = nutrientConstraint.VisualUpperLimit;

            // Swing limits are only taken for the OnProduct value type; for any other type the
            // swing fields keep whatever they held before.
            if (swingConstraint != null)
            {
                // Types are compared by Name rather than by instance.
                if (nutrientConstraint?.ConstraintType.Name == BestmixFormulaNutrientValueType.OnProduct.Name)
                {
                    SourceConstraintSwingMinimum = swingConstraint.Minimum;
                    SourceConstraintSwingMaximum = swingConstraint.Maximum;
                }
            }

            // Returns this so the source and target setters can be chained on a new row.
            return this;
        }

        /// <summary>
        /// Stelt de waarden in voor de properties vanuit het perspectief van het doel recept. 
        /// </summary>
        /// <param name="analysisValue">Bevat een type <see cref="AnalysisValue"/> waaruit waarden gelezen moeten worden.</param>
        /// <param name="nutrientConstraint">Bevat een type <see cref="NutrientConstraint"/> waaruit waarden gelezen moeten worden.</param>
        /// <param name="swingConstraint">Bevat een type <see cref="SwingNutrientConstraint"/> waaruit waarden gelezen moeten worden.</param>
        /// <returns>Het huidige object.</returns>
        public CompareRecipeAnalysisRow SetTargetAnalysisValues(AnalysisValue analysisValue, NutrientConstraint nutrientConstraint, SwingNutrientConstraint swingConstraint)
        {
            // Same fallback as on the source side: supply value first, otherwise the display
            // value, which must then be non-null.
            TargetConstraintValue = FormulaNutrientConstraintHelper.GetDisplaySupplyValueOnType(analysisValue, nutrientConstraint.ConstraintType) ?? FormulaNutrientConstraintHelper.GetDisplayValueOnType(analysisValue, nutrientConstraint.ConstraintType).Value;
            TargetConstraintTarget = nutrientConstraint.VisualTarget;
            TargetConstraintMinimum = nutrientConstraint.VisualMinimum;
            TargetConstraintMaximum = nutrientConstraint.VisualMaximum;
            TargetConstraintLowerLimit = nutrientConstraint.VisualLowerLimit;
            TargetConstraintUpperLimit = nutrientConstraint.VisualUpperLimit;

            // Like the source side, swing values are only copied for OnProduct; otherwise earlier
            // values stay.
            if (swingConstraint != null)
            {
                if (nutrientConstraint?.ConstraintType.Name == BestmixFormulaNutrientValueType.OnProduct.Name)
                {
                    TargetConstraintSwingMinimum = swingConstraint?.Minimum;
                    TargetConstraintSwingMaximum = swingConstraint?.Maximum;
                }
            }

            // Returns this for chaining after SetSourceAnalysisValues.
            return this;
        }

        /// <summary>
        /// Bereken het verschil op basis van de parameter gegeven waarden.
        /// </summary>
        /// <param name="valueSource">Bevat een type <see cref="double"/> waarbij het huidige geselecteerde recept de bron vormt voor de gemeten waarde.</param>
        /// <param name="valueTarget">Bevat een type <see cref="double"/> waarbij het target recept de beoogde term vormt voor de gemeten waarde.</param>
        /// <param name="isMinMaxValue">Geeft indien waar aan dat het om een min/max waarde gaat.</param>
        /// <returns><see cref="double"/></returns>
        /// <remarks>Voor value zelf wordt gekeken of de <see cref="NutrientValueTypeName"/> leeg is, indien dit het geval is dan wordt er een null waarde terug geven. Dit zorgt ervoor dat er niet getotaliseerd kan worden.</remarks>
        private double? CalculateDifference(double? valueSource, double? valueTarget, bool isMinMaxValue = false)
        {
            // Only the min/max style comparisons (minimum, maximum, limits and swing) are
            // suppressed when no value type name is set; Value and Target differences are always
            // computed.
            if (isMinMaxValue && NutrientValueTypeName == null)
            {
                return null;
            }
            // Null handling and the sign of the result are left to CompareDifferenceHelper.
            return CompareDifferenceHelper.CalculateDifference(valueSource, valueTarget);
        }

        /// <summary>
        /// Berekeent het procentuele verschil tussen de opgegeven waardes.
        /// </summary>
        /// <param name="valueSource">Bevat een type <see cref="double"/> waarbij het huidige geselecteerde recept de bron vormt voor de gemeten waarde.</param>
        /// <param name="valueTarget">Bevat een type <see cref="double"/> waarbij het target recept de beoogde term vormt voor de gemeten waarde.</param>
        /// <param name="isMinMaxValue">Geeft indien waar aan dat het om een min/max waarde gaat.</param>
        /// <returns><see cref="double"/></returns>
        private double? CalculateDifferencePerc(double? valueSource, double? valueTarget, bool isMinMaxValue = false)
        {
            // Uses the same null rule as the absolute difference, so a suppressed difference is
            // passed on as null to the percentage calculation.
            var calculateDifference = CalculateDifference(valueSource, valueTarget, isMinMaxValue);
            // Both raw values and the difference are passed so the helper can pick its own base
            // for the percentage.
            return CompareDifferenceHelper.CalculateNumericDifferencePercentage(valueSource, valueTarget, calculateDifference);
        }

        #endregion Methods
    }
}
