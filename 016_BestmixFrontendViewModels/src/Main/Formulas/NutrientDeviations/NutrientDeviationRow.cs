/*
 * Holds one nutrient's allowed-deviation settings for display and editing, built from a nutrient,
 * its stored deviation and its analysis constraint. The constructor copies these inputs and fills
 * in defaults where the deviation or constraint is missing. Constraint and deviation types are
 * stored only as names and looked up again on every read. Their descriptions and the sequence id
 * are derived from those names, so changing a name is enough to change them.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.NutrientDeviations
{
    /// <summary>
    /// Display row for one nutrient's allowed deviation; change notifications for settable
    /// properties come from PropertyChanged.Fody weaving, which raises the event declared here.
    /// </summary>
    public class NutrientDeviationRow : ICanBeBlockedBySecurity, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region Constructor

        public NutrientDeviationRow(ListNutrient nutrient, int numberOfDecimals, string unitDescription,
            string constraintTypeName, NutrientDeviation nutrientDeviation, NutrientConstraint analysisConstraint)
        {
            Nutrient = nutrient;
            NumberOfDecimals = numberOfDecimals;
            UnitDescription = unitDescription;
            ConstraintTypeName = constraintTypeName;
            // Without a stored deviation, the type defaults to Absolute and both visual limits
            // stay null.
            DeviationTypeName = nutrientDeviation?.DeviationTypeName ??
                                BestmixNutrientDeviationType.Absolute.Name;
            VisualDeviationMinimum = nutrientDeviation?.VisualDeviationMinimum;
            VisualDeviationMaximum = nutrientDeviation?.VisualDeviationMaximum;
            // A missing analysis constraint is replaced by an empty one, so the row always starts
            // with a non-null constraint.
            AnalysisConstraint = analysisConstraint ?? new NutrientConstraint();
        }

        #endregion

        #region Database Properties

        public NutrientConstraint AnalysisConstraint
        {
            get;
            set;
        }

        public ListNutrient Nutrient { get; }

        public double? VisualDeviationMinimum
        {
            get;
            set;
        }

        public double? VisualDeviationMaximum
        {
            get;
            set;
        }

        #endregion

        #region ConstraintType

        public string ConstraintTypeName { get; }

        /// <summary>
        /// Excluded from Fody notification; it is rebuilt from ConstraintTypeName, which cannot
        /// change after construction.
        /// </summary>
        [DoNotNotify]
        public BestmixFormulaNutrientValueType ConstraintType =>
            BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName);

        public string ConstraintTypeDescription => ConstraintType?.TranslateToken?.TokenTranslatedValue;

        #endregion

        #region DeviationType

        public string DeviationTypeName { get; set; }

        public BestmixNutrientDeviationType DeviationType
        {
            get => BestmixNutrientDeviationType.GetByName(DeviationTypeName);

            set
            {
                // Equals here is the static object.Equals, which compares null on either side
                // without throwing. Assigning the current type leaves DeviationTypeName untouched.
                if (Equals(DeviationType, value))
                    return;

                DeviationTypeName = value.Name;
            }
        }

        public string DeviationTypeDescription => DeviationType?.TranslateToken?.TokenTranslatedValue;

        #endregion

        public string UnitDescription { get; }

        public int NumberOfDecimals { get; }

        public int SequenceId => NutrientSequenceHelper.CalculateSequenceId(Nutrient.Id, ConstraintType);

        [JsonIgnore]
        [DoNotNotify]
        public bool BlockedBySecurity
        {
            // A row counts as blocked exactly when the nutrient lacks read permission.
            get => !Nutrient.HasReadPermission;
            set
            {
                // Assigning the current value does nothing, and any other value throws, because
                // the state follows only the nutrient's permission.
                if (BlockedBySecurity == value)
                    return;

                throw new NotSupportedException();
            }
        }
    }
}
