/*
 * Holds one formula row of a project's nutrient detail grid: which formula it is, its nutrient
 * constraint, and the analysis values shown for it. It also computes how far the shown value lies
 * from the constraint's visual target. The formula is identified by type name plus Id, and the
 * formula object and its image are looked up from those two on each read. Each setter raises
 * change notifications for itself and for every calculated property built on it. Nested constraint
 * and display values are given a callback, so that changes inside them also refresh the calculated
 * columns.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Bestmix.Domain.Dtos.Projects
{
    public class FormulaProjectNutrientsDetailRow
        : OverwritableObjectWithListObjects,
          INorrorelErrorInfo,
          IDataErrorInfo,
          IHasCustomRowColor
    {
        public FormulaProjectNutrientsDetailRow()
        {
        }

        /// <summary>
        /// Builds a row for an existing formula by copying the type name and Id out of the typed
        /// id, which makes the formula lookups usable straight away.
        /// </summary>
        public FormulaProjectNutrientsDetailRow(NorrorelTypedId formulaTypedId)
        {
            FormulaTypeName = formulaTypedId.DomainTypeName;
            Id = formulaTypedId.Id;
        }

        /// <summary>
        /// Called through the ParentNotifier callbacks set on nested values. It re-raises the
        /// calculated columns, because a change inside a child object does not go through this
        /// row's setters.
        /// </summary>
        private void Notify()
        {
            NotifyOfPropertyChange(nameof(CalculatedDisplayValueOnType));
            NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
            NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
        }

        #region Dto Properties

        private int _id;

        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get { return _id; }
            set
            {
                // The equality guard stops redundant notifications when the same value is assigned
                // again.
                if (_id == value)
                    return;
                _id = value;
                // These derived properties are all computed from Id, so bindings on them must
                // refresh when it changes.
                NotifyOfPropertyChange(nameof(FormulaTypedId));
                NotifyOfPropertyChange(nameof(Formula));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        private string _formulaTypeName;

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        [EnumNameField(nameof(FormulaType))]
        public string FormulaTypeName
        {
            get { return _formulaTypeName; }
            set
            {
                // The comparison is ordinal and case-sensitive, so a value that differs only in
                // casing counts as a change.
                if (
                    string.Equals(_formulaTypeName, value, StringComparison.Ordinal)
                )
                    return;
                _formulaTypeName = value;
                NotifyOfPropertyChange(nameof(FormulaType));
                NotifyOfPropertyChange(nameof(Formula));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(FormulaTypedId));
                NotifyOfPropertyChange(nameof(FormulaTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainType FormulaType => NorrorelDomainType.GetByName(FormulaTypeName);

        [JsonIgnore]
        public NorrorelTypedId FormulaTypedId =>
            NorrorelTypedId.Create(FormulaTypeName, Id);

        /// <summary>
        /// Looked up by the domain type's list-object type and Id. The `as` cast gives null when
        /// the object found is not an IListFormula.
        /// </summary>
        [JsonIgnore]
        public IListFormula Formula =>
            GetListObject(FormulaType.ListObjectType, Id) as IListFormula;

        /// <summary>
        /// For a ListRecipe the icon is chosen in priority order: blocked, then fixed, then manual,
        /// then the formula's own image. For example, a recipe that is both fixed and manual shows
        /// the fixed-recipe image.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image =>
            Formula is ListRecipe recipe
                ? recipe.BlockedRecipe
                    ? BestmixImage.BlockedRecipe
                    : recipe.IsFixed
                        ? BestmixImage.FixedRecipe
                        : recipe.IsManual
                            ? BestmixImage.RecipeManual
                            : Formula.Image
                : Formula.Image;

        private bool _isReadonly;

        public bool IsReadonly
        {
            get { return _isReadonly; }
            set
            {
                if (_isReadonly == value)
                    return;
                _isReadonly = value;
                NotifyOfPropertyChange(nameof(IsReadonly));
            }
        }

        private int _numberOfDecimals;

        public int NumberOfDecimals
        {
            get { return _numberOfDecimals; }
            set
            {
                if (_numberOfDecimals == value)
                    return;
                _numberOfDecimals = value;
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
            }
        }

        private NutrientConstraint _nutrientConstraint;

        public NutrientConstraint NutrientConstraint
        {
            get { return _nutrientConstraint; }
            set
            {
                if (Equals(_nutrientConstraint, value))
                    return;
                _nutrientConstraint = value;
                NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
                NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
                NotifyOfPropertyChange(nameof(NutrientConstraint));

                // The callback is hooked onto the new instance so that edits inside the
                // constraint, such as to its visual target, reach the difference columns.
                if (_nutrientConstraint != null)
                    _nutrientConstraint.ParentNotifier = () => { Notify(); };
            }
        }

        private AnalysisDisplayValue _displayValueOnType;

        public AnalysisDisplayValue DisplayValueOnType
        {
            get { return _displayValueOnType; }
            set
            {
                if (Equals(_displayValueOnType, value))
                    return;
                _displayValueOnType = value;
                NotifyOfPropertyChange(nameof(CalculatedDisplayValueOnType));
                NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
                NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
                NotifyOfPropertyChange(nameof(DisplayValueOnType));

                // Same hook as for the constraint, so that edits to the nested value update the
                // calculated display value and both differences.
                if (_displayValueOnType != null)
                    _displayValueOnType.ParentNotifier = () => { Notify(); };
            }
        }

        public AnalysisDisplayValue _displaySupplyValueOnType;

        public AnalysisDisplayValue DisplaySupplyValueOnType
        {
            get { return _displaySupplyValueOnType; }
            set
            {
                if (Equals(_displaySupplyValueOnType, value))
                    return;
                _displaySupplyValueOnType = value;
                NotifyOfPropertyChange(nameof(CalculatedDisplayValueOnType));
                NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
                NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
                NotifyOfPropertyChange(nameof(DisplaySupplyValueOnType));

                if (_displaySupplyValueOnType != null)
                    _displaySupplyValueOnType.ParentNotifier = () => { Notify(); };
            }
        }

        private bool _supplyFromEquation;

        public bool SupplyFromEquation
        {
            get { return _supplyFromEquation; }
            set
            {
                if (_supplyFromEquation == value)
                    return;
                _supplyFromEquation = value;
                NotifyOfPropertyChange(nameof(SupplyFromEquation));
            }
        }

        #endregion

        #region Calculated Properties

        /// <summary>
        /// The supply value wins whenever it is present. For example, supply null and display 5
        /// gives 5, while supply 7 and display 5 gives 7.
        /// </summary>
        [JsonIgnore]
        public double? CalculatedDisplayValueOnType =>
            DisplaySupplyValueOnType?.Value == null
                ? DisplayValueOnType.Value
                : DisplaySupplyValueOnType?.Value;

        [JsonIgnore]
        public double? VisualDifferenceAbsolute
        {
            get
            {
                // The actual value comes from the calculated display value and the expected value
                // from the constraint's visual target.
                double? actual = CalculatedDisplayValueOnType;
                double? expected = NutrientConstraint?.VisualTarget;

                // The result is null unless both sides are known. For example, an actual value of
                // 12 against a target of 10 gives 2.
                return actual.HasValue && expected.HasValue
                    ? actual - expected
                    : null;
            }
        }

        [JsonIgnore]
        public double? VisualDifferencePercentage
        {
            get
            {
                // Nullable arithmetic turns a missing difference or a missing constraint into
                // null. For example, a difference of 2 over a target of 10 gives 0.2, which
                // becomes 20 below.
                double? actual = VisualDifferenceAbsolute / NutrientConstraint?.VisualTarget;

                const int percent = 100;

                return actual * percent;
            }
        }

        #endregion

        public override string ToString()
        {
            // When no formula is found, both parts concatenate as empty, leaving just the
            // separator.
            return Formula?.Code + " - " + Formula?.DescriptionOrNoDescription;
        }

        #region Validation

        private string _error;

        [JsonIgnore]
        public string Error
        {
            get { return _error; }
            set
            {
                if (string.Equals(_error, value, StringComparison.Ordinal))
                    return;
                _error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary>
        /// Per-column validation reports no errors; only the row-level Error is used.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>
        /// Stores the translated text of the token, so the row shows the message in the current
        /// language.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }

        #endregion

        #region Colors

        private NorrorelColor _rowColor;

        /// <inheritdoc />
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get { return _rowColor; }
            set
            {
                // The equality guard keeps a repeated colour assignment from triggering a redraw
                // notification.
                if (Equals(_rowColor, value))
                    return;
                _rowColor = value;
                NotifyOfPropertyChange(nameof(RowColor));
            }
        }

        private NorrorelColor _alternateRowColor;

        /// <inheritdoc />
        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get { return _alternateRowColor; }
            set
            {
                if (Equals(_alternateRowColor, value))
                    return;
                _alternateRowColor = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }

        #endregion
    }
}
