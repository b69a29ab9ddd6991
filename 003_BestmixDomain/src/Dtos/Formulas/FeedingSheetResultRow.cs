/*
 * Holds one feeding sheet result for a step value, together with the nutrient rows computed for
 * that step, and turns stored ids and numbers into list objects and formatted report text. Each
 * stored property's setter returns early when the value is unchanged. Otherwise it stores the
 * value and raises change notifications for itself and for every computed property that reads it,
 * so bound views and reports refresh. Nutrient rows look up their nutrient and unit system by id,
 * choose weight-based or absolute units and decimals from the unit system's formatter, and format
 * value and target with those decimals. The parent row exposes the first five shown nutrient rows
 * as fixed report slots.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Formulas
{
    /// <summary>
    /// Result row whose domain key comes from StepValue alone, so two rows with the same step value
    /// share a key; the nutrient rows and material values are not part of it.
    /// </summary>
    public class FeedingSheetResultRow : BlobValue
    {
        #region Public Classes

        /// <summary>
        /// One nutrient line of a result row, keyed by nutrient id and constraint name together, so
        /// the same nutrient can appear once per constraint.
        /// </summary>
        public class FeedingSheetResultNutrientRow : BlobValue
        {
            #region Private Fields

            private int _nutrientId;
            private string _bestmixFeedingSheetNutrientConstraintName;
            private bool _show;
            private double? _target;
            private double? _minimum;
            private double? _maximum;
            private double? _value;
            private bool _absolute;
            private int? _unitSystemId;

            #endregion

            #region Public Properties

            /// <summary>
            /// Excluded from JSON because it is rebuilt from the two DomainKeyField properties,
            /// whose setters raise its change notification.
            /// </summary>
            [JsonIgnore]
            public override string DomainKey
                => CreateDomainKey(NutrientId, BestmixFeedingSheetNutrientConstraintName);

            [DomainKeyField(1)]
            public int NutrientId
            {
                get => _nutrientId;
                set
                {
                    // Assigning the current id returns here, so no notifications are raised.
                    if (_nutrientId == value)
                    {
                        return;
                    }

                    _nutrientId = value;
                    // The nutrient, the formatter chosen by nutrient id, and everything derived
                    // from that formatter depend on this id, so each is notified.
                    NotifyOfPropertyChange(() => DomainKey);
                    NotifyOfPropertyChange(() => ReportNutrient);
                    NotifyOfPropertyChange(() => FeedingSheetNutrientDisplayFormatter);
                    NotifyOfPropertyChange(() => NutrientUnit);
                    NotifyOfPropertyChange(() => NutrientDecimals);
                    NotifyOfPropertyChange(() => NutrientValueFormatted);
                    NotifyOfPropertyChange(() => NutrientTargetFormatted);
                    NotifyOfPropertyChange(() => NutrientId);
                }
            }

            [DomainKeyField(2)]
            public string BestmixFeedingSheetNutrientConstraintName
            {
                get => _bestmixFeedingSheetNutrientConstraintName;
                set
                {
                    // Ordinal comparison, so names that differ only in case count as a change.
                    if (String.Equals(_bestmixFeedingSheetNutrientConstraintName, value, StringComparison.Ordinal))
                    {
                        return;
                    }

                    _bestmixFeedingSheetNutrientConstraintName = value;
                    NotifyOfPropertyChange(() => DomainKey);
                    NotifyOfPropertyChange(() => BestmixFeedingSheetNutrientConstraint);
                    NotifyOfPropertyChange(() => ReportBestmixFeedingSheetNutrientConstraint);
                    NotifyOfPropertyChange(() => BestmixFeedingSheetNutrientConstraintName);
                }
            }

            [JsonIgnore]
            public BestmixFeedingSheetNutrientConstraint BestmixFeedingSheetNutrientConstraint
            {
                // A null name falls back to TargetPriority1, so a row without a stored name still
                // reports a constraint. Only the name is stored and serialized; this object is
                // looked up by name on each read.
                get => BestmixFeedingSheetNutrientConstraintName != null ? BestmixFeedingSheetNutrientConstraint.GetByName(BestmixFeedingSheetNutrientConstraintName) : BestmixFeedingSheetNutrientConstraint.TargetPriority1;
                set
                {
                    // Compared against the effective value, so assigning TargetPriority1 while the
                    // name is null returns here and leaves the name null; the getter still yields
                    // TargetPriority1.
                    if (Equals(BestmixFeedingSheetNutrientConstraint, value))
                    {
                        return;
                    }

                    // Assigning null stores a null name, which the getter then reads back as
                    // TargetPriority1.
                    BestmixFeedingSheetNutrientConstraintName = value?.Name;
                    NotifyOfPropertyChange(() => ReportBestmixFeedingSheetNutrientConstraint);
                    NotifyOfPropertyChange(() => BestmixFeedingSheetNutrientConstraint);
                }
            }

            public bool Show
            {
                get => _show;
                set
                {
                    if (_show == value)
                    {
                        return;
                    }

                    _show = value;
                    NotifyOfPropertyChange(() => Show);
                }
            }

            public double? Target
            {
                get => _target;
                set
                {
                    // Static object Equals on the nullable value, so null to null is no change,
                    // while null to 0 is a change.
                    if (Equals(_target, value))
                    {
                        return;
                    }

                    _target = value;
                    // The formatted target reads this value, so it is notified as well.
                    NotifyOfPropertyChange(() => NutrientTargetFormatted);
                    NotifyOfPropertyChange(() => Target);
                }
            }

            public double? Minimum
            {
                get => _minimum;
                set
                {
                    if (Equals(_minimum, value))
                    {
                        return;
                    }

                    _minimum = value;
                    NotifyOfPropertyChange(() => Minimum);
                }
            }

            public double? Maximum
            {
                get => _maximum;
                set
                {
                    if (Equals(_maximum, value))
                    {
                        return;
                    }

                    _maximum = value;
                    NotifyOfPropertyChange(() => Maximum);
                }
            }

            public double? Value
            {
                get => _value;
                set
                {
                    if (Equals(_value, value))
                    {
                        return;
                    }

                    _value = value;
                    NotifyOfPropertyChange(() => NutrientValueFormatted);
                    NotifyOfPropertyChange(() => Value);
                }
            }

            public bool Absolute
            {
                get => _absolute;
                set
                {
                    // Absolute switches between the formatter's weight-based and absolute unit and
                    // decimals, so the unit, the decimals and both formatted strings are notified.
                    if (_absolute == value)
                    {
                        return;
                    }

                    _absolute = value;
                    NotifyOfPropertyChange(() => NutrientUnit);
                    NotifyOfPropertyChange(() => NutrientDecimals);
                    NotifyOfPropertyChange(() => NutrientValueFormatted);
                    NotifyOfPropertyChange(() => NutrientTargetFormatted);
                    NotifyOfPropertyChange(() => Absolute);
                }
            }

            public int? UnitSystemId
            {
                get => _unitSystemId;
                set
                {
                    if (Equals(_unitSystemId, value))
                    {
                        return;
                    }

                    // The unit system drives the formatter lookup, so every property derived from
                    // the formatter is notified.
                    _unitSystemId = value;
                    NotifyOfPropertyChange(() => FeedingSheetNutrientDisplayFormatter);
                    NotifyOfPropertyChange(() => NutrientUnit);
                    NotifyOfPropertyChange(() => NutrientDecimals);
                    NotifyOfPropertyChange(() => NutrientValueFormatted);
                    NotifyOfPropertyChange(() => NutrientTargetFormatted);
                    NotifyOfPropertyChange(() => UnitSystemId);
                }
            }

            /// <summary>
            /// Looked up by NutrientId on each read rather than stored.
            /// </summary>
            [JsonIgnore]
            public ListNutrient ReportNutrient => GetListObject<ListNutrient>(NutrientId);

            /// <summary>
            /// Null whenever the unit system lookup yields null. Otherwise the unit system supplies
            /// the formatter that matches this row's nutrient id.
            /// </summary>
            [JsonIgnore]
            public NutrientDisplayFormatter FeedingSheetNutrientDisplayFormatter
                => GetListObject<ListUnitSystem>(UnitSystemId)?.GetFormatter(NutrientId);

            /// <summary>
            /// With Absolute false the weight-based unit is used, and with Absolute true the
            /// absolute unit; with no formatter, both branches give null.
            /// </summary>
            [JsonIgnore]
            public ListUnit NutrientUnit => !Absolute
                ? FeedingSheetNutrientDisplayFormatter?.WeightBaseUnit
                : FeedingSheetNutrientDisplayFormatter?.AbsoluteUnit;

            /// <summary>
            /// Same switch as NutrientUnit; a null result is passed on as is to the formatting
            /// extension.
            /// </summary>
            [JsonIgnore]
            public int? NutrientDecimals => !Absolute
                ? FeedingSheetNutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport
                : FeedingSheetNutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport;

            /// <summary>
            /// Value and target both use NutrientDecimals, so the two columns of one line share the
            /// same precision.
            /// </summary>
            [JsonIgnore]
            public string NutrientValueFormatted => Value.FormatWithNumberOfDecimals(NutrientDecimals);

            [JsonIgnore]
            public string NutrientTargetFormatted => Target.FormatWithNumberOfDecimals(NutrientDecimals);

            /// <summary>
            /// Reads the translated token of the effective constraint, so a null name reports the
            /// translation of TargetPriority1.
            /// </summary>
            [JsonIgnore]
            public string ReportBestmixFeedingSheetNutrientConstraint => BestmixFeedingSheetNutrientConstraint.TranslateToken.TokenTranslatedValue;

            #endregion
        }

        #endregion

        #region Private Fields

        private int? _parameterId;
        private int? _unitSystemId;
        /// <summary>
        /// Replacing this list raises notifications for the five report slots, but adding, removing
        /// or changing rows inside it does not.
        /// </summary>
        private List<FeedingSheetResultNutrientRow> _feedingSheetResultNutrientRows;

        /// <summary>
        /// Step value of this result and the row's only domain key field.
        /// </summary>
        private double? _stepValue;
        private double? _totalWeightBasis;
        private double? _Material1Value;
        private double? _Material2Value;
        private double? _Material3Value;

        #endregion

        #region Construction

        /// <summary>
        /// Leaves every field at its default, including a null nutrient row list, whereas the other
        /// constructor creates an empty list.
        /// </summary>
        public FeedingSheetResultRow()
        {

        }

        public FeedingSheetResultRow(int? parameterId, int? unitSystemId)
        {
            // Assigned through the setters, so these already raise change notifications during
            // construction.
            ParameterId = parameterId;
            UnitSystemId = unitSystemId;

            FeedingSheetResultNutrientRows = new List<FeedingSheetResultNutrientRow>();
        }

        #endregion

        #region Public Properties

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(StepValue);

        public int? ParameterId
        {
            get => _parameterId;
            set
            {
                if (Equals(_parameterId, value))
                {
                    return;
                }

                _parameterId = value;
                // StepValueFormatted takes its decimals from Parameter, so a new parameter id also
                // changes the formatted step value.
                NotifyOfPropertyChange(() => Parameter);
                NotifyOfPropertyChange(() => StepValueFormatted);
                NotifyOfPropertyChange(() => ParameterId);
            }
        }

        public int? UnitSystemId
        {
            get => _unitSystemId;
            set
            {
                if (Equals(_unitSystemId, value))
                {
                    return;
                }

                _unitSystemId = value;
                // Only this property is notified; the shown code does not pass the value on to the
                // nutrient rows, which each keep their own UnitSystemId.
                NotifyOfPropertyChange(() => UnitSystemId);
            }
        }

        [JsonIgnore]
        public ListParameter Parameter
            => GetListObject<ListParameter>(ParameterId);

        public List<FeedingSheetResultNutrientRow> FeedingSheetResultNutrientRows
        {
            get => _feedingSheetResultNutrientRows;
            set
            {
                // Equals compares List references, so assigning the same instance after changing
                // its contents returns here and raises nothing.
                if (Equals(_feedingSheetResultNutrientRows, value))
                {
                    return;
                }

                _feedingSheetResultNutrientRows = value;
                NotifyOfPropertyChange(() => ReportFeedingSheetResultNutrientRow1);
                NotifyOfPropertyChange(() => ReportFeedingSheetResultNutrientRow2);
                NotifyOfPropertyChange(() => ReportFeedingSheetResultNutrientRow3);
                NotifyOfPropertyChange(() => ReportFeedingSheetResultNutrientRow4);
                NotifyOfPropertyChange(() => ReportFeedingSheetResultNutrientRow5);
                NotifyOfPropertyChange(() => FeedingSheetResultNutrientRows);
            }
        }

        [DomainKeyField(1)]
        public double? StepValue
        {
            get => _stepValue;
            set
            {
                if (Equals(_stepValue, value))
                {
                    return;
                }

                _stepValue = value;
                // StepValue is the only key field, so the domain key changes with it.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => StepValueFormatted);
                NotifyOfPropertyChange(() => StepValue);
            }
        }

        /// <summary>
        /// Reads NumberOfDecimalsOnReport from Parameter. When ParameterId is null or has no
        /// list object, no number of decimals is passed.
        /// </summary>
        [JsonIgnore]
        public string StepValueFormatted
            => StepValue.FormatWithNumberOfDecimals(Parameter?.NumberOfDecimalsOnReport);

        public double? TotalWeightBasis
        {
            get => _totalWeightBasis;
            set
            {
                if (Equals(_totalWeightBasis, value))
                {
                    return;
                }

                _totalWeightBasis = value;
                NotifyOfPropertyChange(() => TotalWeightBasis);
            }
        }

        public double? Material1Value
        {
            get => _Material1Value;
            set
            {
                if (Equals(_Material1Value, value))
                {
                    return;
                }

                _Material1Value = value;
                NotifyOfPropertyChange(() => Material1Value);
            }
        }

        public double? Material2Value
        {
            get => _Material2Value;
            set
            {
                if (Equals(_Material2Value, value))
                {
                    return;
                }

                _Material2Value = value;
                NotifyOfPropertyChange(() => Material2Value);
            }
        }

        public double? Material3Value
        {
            get => _Material3Value;
            set
            {
                if (Equals(_Material3Value, value))
                {
                    return;
                }

                _Material3Value = value;
                NotifyOfPropertyChange(() => Material3Value);
            }
        }

        /// <summary>
        /// Filters to rows with Show true and takes the first one. An empty slot yields a new empty
        /// row instead of null, so report fields bind to blank values. Example: with Show flags
        /// true, false, true, slot 1 gets the first row, slot 2 the third row, and slots 3 to 5 new
        /// empty rows.
        /// </summary>
        [JsonIgnore]
        public FeedingSheetResultNutrientRow ReportFeedingSheetResultNutrientRow1 => FeedingSheetResultNutrientRows.Where(x => x.Show).ElementAtOrDefault(0) ?? new FeedingSheetResultNutrientRow();

        /// <summary>
        /// Re-filters the whole list on every read and counts only shown rows, so index 1 is the
        /// second shown row, not the second row in the list.
        /// </summary>
        [JsonIgnore]
        public FeedingSheetResultNutrientRow ReportFeedingSheetResultNutrientRow2 => FeedingSheetResultNutrientRows.Where(x => x.Show).ElementAtOrDefault(1) ?? new FeedingSheetResultNutrientRow();

        [JsonIgnore]
        public FeedingSheetResultNutrientRow ReportFeedingSheetResultNutrientRow3 => FeedingSheetResultNutrientRows.Where(x => x.Show).ElementAtOrDefault(2) ?? new FeedingSheetResultNutrientRow();

        [JsonIgnore]
        public FeedingSheetResultNutrientRow ReportFeedingSheetResultNutrientRow4 => FeedingSheetResultNutrientRows.Where(x => x.Show).ElementAtOrDefault(3) ?? new FeedingSheetResultNutrientRow();

        /// <summary>
        /// Shown rows beyond the fifth have no report slot. When this slot is empty, each read
        /// creates a fresh empty row.
        /// </summary>
        [JsonIgnore]
        public FeedingSheetResultNutrientRow ReportFeedingSheetResultNutrientRow5 => FeedingSheetResultNutrientRows.Where(x => x.Show).ElementAtOrDefault(4) ?? new FeedingSheetResultNutrientRow();

        #endregion
    }
}
