/*
 * A notifying row for one ingoing nutrient analysis, keyed by NutrientId, which drives the
 * Nutrient lookup and, with the constraint type, the SequenceId. Setting NutrientConstraint or
 * DisplayValueOnType hooks a ParentNotifier callback on the new object, so later changes inside it
 * re-raise this row's derived properties through Notify. VisualDifferenceAbsolute and
 * VisualDifferencePercentage compare the displayed value with the constraint's visual target.
 * Replacing the display value also invokes the NotifyChange callback supplied from outside.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

// ReSharper disable once CheckNamespace
namespace Bestmix.Frontend.ViewModels.Dtos.Formulas
{
    public class IngoingAnalysisRow : OverwritableObjectWithListObjects
    {
        #region NutrientId

        private int _nutrientId;

        /// <summary>   Gets or sets the nutrient id. </summary>
        ///
        /// <value> The nutrient id. </value>
        [DomainKeyField(1)]
        [ProtectedField]
        [JsonProperty("NutId")]
        [ForeignKeyId(nameof(Nutrient), NorrorelForeignKeyDeleteAction.SetToNull)]
        [RequiredField]
        public int NutrientId
        {
            get => _nutrientId;
            set
            {
                // An unchanged id returns before any notification, so reassigning the same value
                // raises no events.
                if (_nutrientId == value)
                {
                    return;
                }

                _nutrientId = value; //set new value
                // SequenceId and Nutrient are computed from NutrientId on every read, so they must
                // be announced here or bound views keep stale values.
                NotifyOfPropertyChange(nameof(SequenceId));
                NotifyOfPropertyChange(nameof(Nutrient));
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }
        #endregion NutrientId

        /// <summary>
        /// Passes the id and the constraint's type to NutrientSequenceHelper; with no constraint
        /// the type passed is null.
        /// </summary>
        public int SequenceId => NutrientSequenceHelper.CalculateSequenceId(NutrientId, NutrientConstraint?.ConstraintType);

        #region Nutrient
        /// <summary>   Gets the nutrient. </summary>
        ///
        /// <value> The nutrient. </value>
        [JsonIgnore]
        [ReportProperty(nameof(Nutrient), ReportPropertyAttribute.ShowReportProperty.Custom)]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);
        #endregion Nutrient

        #region NutrientValueType

        private BestmixFormulaNutrientValueType _nutrientValueType;

        /// <summary>   Gets or sets the nutrient value type. </summary>
        ///
        /// <value> The nutrient value type. </value>
        public BestmixFormulaNutrientValueType NutrientValueType
        {
            get => _nutrientValueType;
            set
            {
                if (Equals(_nutrientValueType, value))
                {
                    return;
                }

                _nutrientValueType = value; //set new value
                NotifyOfPropertyChange(nameof(NutrientValueType));
            }
        }

        #endregion NutrientValueType

        #region NutrientConstraint

        private IngoingNutrientConstraint _nutrientConstraint;

        /// <summary>   Gets or sets the nutrient constraint. </summary>
        ///
        /// <value> The nutrient constraint. </value>
        public IngoingNutrientConstraint NutrientConstraint
        {
            get => _nutrientConstraint;
            set
            {
                if (Equals(_nutrientConstraint, value))
                {
                    return;
                }

                _nutrientConstraint = value; //set new value
                // SequenceId reads the constraint type and both differences read its visual
                // target, hence these three extra notifications.
                NotifyOfPropertyChange(nameof(SequenceId));
                NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
                NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
                NotifyOfPropertyChange(nameof(NutrientConstraint));

                // The callback captures this row, so edits made inside the constraint later
                // re-raise the derived properties; a null constraint is stored without a hook.
                if (_nutrientConstraint != null) _nutrientConstraint.ParentNotifier = () => Notify();
            }
        }

        /// <summary>
        /// Runs when the constraint or display value reports an inner change through
        /// ParentNotifier; such changes happen without this row's setters, so the dependent
        /// properties are re-announced here.
        /// </summary>
        private void Notify()
        {
            NotifyOfPropertyChange(nameof(HasValue));
            NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
            NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
            NotifyOfPropertyChange(nameof(DisplayValueOnType));
        }
        #endregion NutrientConstraint

        #region AnalysisValue

        private AnalysisValue _analysisValue;

        /// <summary>   Gets or sets the analysis value. </summary>
        ///
        /// <value> The analysis value. </value>
        public AnalysisValue AnalysisValue
        {
            get => _analysisValue;
            set
            {
                if (Equals(_analysisValue, value))
                {
                    return;
                }

                _analysisValue = value; //set new value
                NotifyOfPropertyChange(nameof(AnalysisValue));
            }
        }
        #endregion AnalysisValue

        /// <summary>
        /// Reads DisplayValueOnType.Value without a null check on DisplayValueOnType, so a display
        /// value must be assigned before this or either difference is read.
        /// </summary>
        public bool HasValue => DisplayValueOnType.Value != null;

        #region NotifyChange

        /// <summary>
        /// Invoked only at the end of the DisplayValueOnType setter, not from Notify, so changes
        /// inside an existing display value do not reach it.
        /// </summary>
        private Action _notifyChange;

        /// <summary>   Gets or sets the notify change. </summary>
        ///
        /// <value> The notify change. </value>
        [JsonIgnore]
        public Action NotifyChange
        {
            get => _notifyChange;
            set
            {
                if (Equals(_notifyChange, value))
                {
                    return;
                }

                _notifyChange = value; //set new value
                NotifyOfPropertyChange(nameof(NotifyChange));
            }
        }
        #endregion NotifyChange

        #region DisplayValueOnType

        /// <summary>
        /// Public field; assigning it directly skips the notifications, the ParentNotifier hook and
        /// the NotifyChange call that the setter performs.
        /// </summary>
        public AnalysisDisplayValue _displayValueOnType;

        /// <summary>   Gets or sets the display value on type. </summary>
        ///
        /// <value> The display value on type. </value>
        public AnalysisDisplayValue DisplayValueOnType
        {
            get => _displayValueOnType;
            set
            {
                if (Equals(_displayValueOnType, value))
                {
                    return;
                }

                _displayValueOnType = value; //set new value
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
                NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
                NotifyOfPropertyChange(nameof(DisplayValueOnType));

                // Notifications go out first, then the hook is attached, then NotifyChange runs,
                // so the owner's callback already sees the new value in place.
                if (_displayValueOnType != null) _displayValueOnType.ParentNotifier = () => Notify();

                NotifyChange?.Invoke();
            }
        }
        #endregion DisplayValueOnType

        #region VisualDifferenceAbsolute
        /// <summary>
        /// Example: display value 12.5 and visual target 10 give 2.5, while a value of 8 gives -2,
        /// meaning below target; null if either side is null.
        /// </summary>
        public double? VisualDifferenceAbsolute => DisplayValueOnType.Value != null && NutrientConstraint?.VisualTarget != null
            ? DisplayValueOnType.Value.Value - NutrientConstraint.VisualTarget.Value
            : (double?) null;

        #endregion VisualDifferenceAbsolute
        #region VisualDifferencePercentage
        /// <summary>
        /// Scales the absolute difference by the target: 2.5 against a target of 10 gives 25. With
        /// a target of 0 the double division yields infinity, or NaN when the difference is also 0.
        /// </summary>
        public double? VisualDifferencePercentage => VisualDifferenceAbsolute != null && NutrientConstraint?.VisualTarget != null
            ? (VisualDifferenceAbsolute.Value / NutrientConstraint.VisualTarget.Value) * 100
            : (double?) null;
        #endregion VisualDifferencePercentage

        /// <summary>
        /// Constants for binding: the value column is always read-only and the target column always
        /// editable for these rows.
        /// </summary>
        public bool IsValueReadOnly => true;
        public bool IsTargetReadOnly => false;

        private int _NumberOfDecimals;

        /// <summary>
        /// NumberOfDecimals, Unit and AllowManualAnalysis only raise their own change; nothing else
        /// in this class reads them.
        /// </summary>
        public int NumberOfDecimals
        {
            get => _NumberOfDecimals;
            set
            {
                if (_NumberOfDecimals == value)
                {
                    return;
                }

                _NumberOfDecimals = value; //set new value
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
            }
        }

        private ListUnit _unit;

        public ListUnit Unit
        {
            get => _unit;
            set
            {
                if (Equals(_unit, value))
                {
                    return;
                }

                _unit = value; //set new value
                NotifyOfPropertyChange(nameof(Unit));
            }
        }

        private bool _AllowManualAnalysis;

        /// <summary>
        /// if manual analysis is allowed in this tab.
        /// </summary>
        public bool AllowManualAnalysis
        {
            get => _AllowManualAnalysis;
            set
            {
                if (_AllowManualAnalysis == value)
                {
                    return;
                }

                _AllowManualAnalysis = value; //set new value
                NotifyOfPropertyChange(nameof(AllowManualAnalysis));
            }
        }
    }

    /// <summary>
    /// Observable collection of these rows; the second constructor fills it through AddRange.
    /// </summary>
    public class IngoingAnalysisRowCollection : NorrorelObservableCollection<IngoingAnalysisRow>
    {
        public IngoingAnalysisRowCollection()
        {

        }

        public IngoingAnalysisRowCollection(IEnumerable<IngoingAnalysisRow> items)
        {
            this.AddRange(items);
        }
    }
}
