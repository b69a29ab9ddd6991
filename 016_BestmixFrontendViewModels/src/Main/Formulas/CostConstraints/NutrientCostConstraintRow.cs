/*
 * Holds one nutrient's cost-constraint settings as a bindable row, keyed by a nutrient and a
 * constraint-value type resolved from its name. The constructor fixes the nutrient, the display
 * metadata and the type. It copies the four visual bounds and the Use flag from an optional
 * NutrientCostConstraint, and substitutes an empty NutrientConstraint when no analysis constraint
 * is given. The mutable properties ignore equal values and otherwise raise PropertyChanged.
 * SequenceId and BlockedBySecurity are computed from the nutrient on every read.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CostConstraints;

public class NutrientCostConstraintRow : ICanBeBlockedBySecurity, INotifyPropertyChanged
{
      private NutrientConstraint _AnalysisConstraint;
      private double? _VisualDeviationMinimum;
      private double? _VisualDeviationMaximum;
      private double? _VisualMaximalCostMinimum;
      private double? _VisualMaximalCostMaximum;
      private bool _Use;

      public event PropertyChangedEventHandler PropertyChanged;

      public NutrientConstraint AnalysisConstraint
      {
            get => _AnalysisConstraint;
            set
            {
                  // The static object.Equals handles null on either side and uses the constraint's
                  // own equality, so replacing it with an equal instance raises nothing.
                  if (Equals(_AnalysisConstraint, value))
                  {
                        return;
                  }
                  _AnalysisConstraint = value;
                  OnPropertyChanged(nameof(AnalysisConstraint));
            }
      }

      public ListNutrient Nutrient { get; }

      public double? VisualDeviationMinimum
      {
            get => _VisualDeviationMinimum;
            set
            {
                  // Null and null count as equal, but null and 0 do not, so only a real change is
                  // announced.
                  if (Nullable.Equals(_VisualDeviationMinimum, value))
                  {
                        return;
                  }
                  _VisualDeviationMinimum = value;
                  OnPropertyChanged(nameof(VisualDeviationMinimum));
            }
      }

      public double? VisualDeviationMaximum
      {
            get => _VisualDeviationMaximum;
            set
            {
                  if (Nullable.Equals(_VisualDeviationMaximum, value))
                  {
                        return;
                  }
                  _VisualDeviationMaximum = value;
                  OnPropertyChanged(nameof(VisualDeviationMaximum));
            }
      }

      public double? VisualMaximalCostMinimum
      {
            get => _VisualMaximalCostMinimum;
            set
            {
                  if (Nullable.Equals(_VisualMaximalCostMinimum, value))
                  {
                        return;
                  }
                  _VisualMaximalCostMinimum = value;
                  OnPropertyChanged(nameof(VisualMaximalCostMinimum));
            }
      }

      public double? VisualMaximalCostMaximum
      {
            get => _VisualMaximalCostMaximum;
            set
            {
                  if (Nullable.Equals(_VisualMaximalCostMaximum, value))
                  {
                        return;
                  }
                  _VisualMaximalCostMaximum = value;
                  OnPropertyChanged(nameof(VisualMaximalCostMaximum));
            }
      }

      public bool Use
      {
            get => _Use;
            set
            {
                  if (_Use == value)
                  {
                        return;
                  }
                  _Use = value;
                  OnPropertyChanged(nameof(Use));
            }
      }

      public string ConstraintTypeName { get; }

      public BestmixFormulaNutrientValueType ConstraintType { get; }

      public string ConstraintTypeDescription { get; }

      public string UnitDescription { get; }

      public int NumberOfDecimals { get; }

      /// <summary>
      /// Recomputed on each read from Nutrient.Id and ConstraintType; both are fixed after
      /// construction, so the value stays the same for a row.
      /// </summary>
      public int SequenceId => NutrientSequenceHelper.CalculateSequenceId(Nutrient.Id, ConstraintType);

      /// <summary>
      /// Derived from the nutrient's read permission and therefore kept out of JSON; a nutrient
      /// without read permission yields true.
      /// </summary>
      [JsonIgnore]
      public bool BlockedBySecurity
      {
            get => Nutrient.HasReadPermission == false;
            set
            {
                  // The interface requires a setter, but the state comes only from the nutrient.
                  // Assigning the current value is ignored, and any other value throws
                  // NotSupportedException.
                  if (BlockedBySecurity == value)
                  {
                        return;
                  }
                  throw new NotSupportedException();
            }
      }

      /// <summary>
      /// nutrient must be non-null for SequenceId and BlockedBySecurity to work. A null
      /// costConstraint leaves all bounds null and sets Use to true.
      /// </summary>
      public NutrientCostConstraintRow(ListNutrient nutrient, int numberOfDecimals, string unitDescription, string constraintTypeName, NutrientCostConstraint costConstraint, NutrientConstraint analysisConstraint)
      {
            this.Nutrient = nutrient;
            this.NumberOfDecimals = numberOfDecimals;
            this.UnitDescription = unitDescription;
            this.ConstraintTypeName = constraintTypeName;
            // ConstraintType must be resolved before the next line, which reads its translate
            // token for the description.
            this.ConstraintType = BestmixFormulaNutrientValueType.GetByName(constraintTypeName);
            this.ConstraintTypeDescription = this.ConstraintType.TranslateToken.TokenTranslatedValue;
            this.VisualDeviationMinimum = costConstraint?.VisualDeviationMinimum;
            this.VisualDeviationMaximum = costConstraint?.VisualDeviationMaximum;
            this.VisualMaximalCostMinimum = costConstraint?.VisualMaximalCostMinimum;
            this.VisualMaximalCostMaximum = costConstraint?.VisualMaximalCostMaximum;
            this.Use = costConstraint?.Use ?? true;
            // Assigned last. After construction the row holds a NutrientConstraint even when none
            // was passed, until a caller assigns null through the public setter.
            this.AnalysisConstraint = analysisConstraint ?? new NutrientConstraint();
      }

      /// <summary>
      /// Shared by all setters and raised only after the backing field holds the new value.
      /// </summary>
      protected void OnPropertyChanged(string propertyName)
      {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
}
