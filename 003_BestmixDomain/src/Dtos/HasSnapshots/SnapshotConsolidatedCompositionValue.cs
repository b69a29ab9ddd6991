/*
 * Holds one snapshot's value for a single cell of a consolidated composition row, along with its
 * comparison to the previous snapshot. It is filled by one of three constructors, each matching a
 * row kind: a ConsolidatedCompositionRow plus decimals, a price, or an optimization status name.
 * SetVisualValue then selects the number to show from that source by row kind and type name. It
 * sets Value, VisualValue and the difference fields from one comparison against the previous
 * value. Setters return early on unchanged values, so notifications are raised only for real
 * changes.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.HasSnapshots
{
   public class SnapshotConsolidatedCompositionValue : OverwritableObject
   {
      #region Properties

      public DateTime CreatedOn
      {
         get => _createdOn;
         set
         {
            if (DateTime.Equals(_createdOn, value))
            {
               return;
            }

            _createdOn = value;
            NotifyOfPropertyChange();
         }
      }

      /// <summary>
      /// Despite its name this holds a whole ConsolidatedCompositionRow; SetVisualValue reads one
      /// of its unsuffixed visual amount properties, and a null row gives a null value.
      /// </summary>
      public ConsolidatedCompositionRow ConsolidatedCompositionValue
      {
         get => _consolidatedCompositionValue;
         set
         {
            if (Equals(_consolidatedCompositionValue, value))
            {
               return;
            }

            _consolidatedCompositionValue = value;
            NotifyOfPropertyChange();
         }
      }

      public int? NrOfDecimals
      {
         get => _nrOfDecimals;
         set
         {
            if (Equals(_nrOfDecimals, value))
            {
               return;
            }

            _nrOfDecimals = value;
            NotifyOfPropertyChange();
         }
      }

      /// <summary>
      /// Holds the status string for the status row, otherwise the chosen number boxed; a null
      /// double? boxes to null.
      /// </summary>
      public object VisualValue
      {
         get => _visualValue;
         set
         {
            if (Equals(_visualValue, value))
            {
               return;
            }

            _visualValue = value;
            NotifyOfPropertyChange();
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
            NotifyOfPropertyChange();
         }
      }

      /// <summary>
      /// Written only by SetVisualValue, alongside DifferencePercentage and IsDifferent, so the
      /// three describe the same comparison.
      /// </summary>
      public double? Difference
      {
         get => _difference;
         private set
         {
            if (Equals(_difference, value))
            {
               return;
            }

            _difference = value;
            NotifyOfPropertyChange();
         }
      }

      public double? DifferencePercentage
      {
         get => _differencePercentage;
         private set
         {
            if (Equals(_differencePercentage, value))
            {
               return;
            }

            _differencePercentage = value;
            NotifyOfPropertyChange();
         }
      }

      public bool IsDifferent
      {
         get => _isDifferent;
         set
         {
            if (_isDifferent == value)
            {
               return;
            }

            _isDifferent = value;
            NotifyOfPropertyChange();
         }
      }

      public double? Price
      {
         get => _price;
         set
         {
            if (Equals(_price, value))
            {
               return;
            }

            _price = value;
            NotifyOfPropertyChange();
         }
      }

      public string OptimizationStatus
      {
         get => _optimizationStatus;
         set
         {
            if (string.Equals(_optimizationStatus, value, StringComparison.Ordinal))
            {
               return;
            }

            _optimizationStatus = value;
            NotifyOfPropertyChange();
         }
      }

      #endregion

      #region Fields

      private DateTime _createdOn;

      private ConsolidatedCompositionRow _consolidatedCompositionValue;

      private int? _nrOfDecimals;

      private object _visualValue;

      private double? _value;

      private double? _difference;

      private double? _differencePercentage;

      private bool _isDifferent;

      private double? _price;

      private string _optimizationStatus;

      #endregion

      public SnapshotConsolidatedCompositionValue()
      {
      }

      /// <summary>
      /// Assignment goes through the setters, so each one raises its notification while the object
      /// is being built.
      /// </summary>
      public SnapshotConsolidatedCompositionValue(DateTime createdOn, ConsolidatedCompositionRow consolidatedCompositionValue, int? decimals)
      {
         CreatedOn = createdOn;
         ConsolidatedCompositionValue = consolidatedCompositionValue;
         NrOfDecimals = decimals;
      }

      /// <summary>
      /// Price rows carry only the price; ConsolidatedCompositionValue stays null, and the price
      /// branch of SetVisualValue never reads it.
      /// </summary>
      public SnapshotConsolidatedCompositionValue(DateTime createdOn, double? price)
      {
         CreatedOn = createdOn;
         Price = price;
      }

      public SnapshotConsolidatedCompositionValue(DateTime createdOn, string optimizationStatusName)
      {
         CreatedOn = createdOn;
         OptimizationStatus = optimizationStatusName;
      }

      /// <summary>
      /// The status branch sets only VisualValue and returns, so NrOfDecimals, Value and the
      /// comparison fields stay as they were. Otherwise isPrice is tested before typeName: with
      /// isPrice true, Price is used and typeName is never inspected. A typeName is matched by
      /// case-sensitive string == against six constraint type names, each picking one visual
      /// amount. An unmatched name, for example a differently cased one, throws a NorrorelException
      /// with the Enums code, and only NrOfDecimals has changed by then.
      /// </summary>
      public void SetVisualValue(string typeName, double? previousValue, bool isPrice, bool isOptimizationStatusNameRow, int? decimals)
      {
         if (isOptimizationStatusNameRow)
         {
            VisualValue = OptimizationStatus;
            return;
         }

         // Decimals are recorded before the branch, so they stay set even if the type name then
         // throws.
         NrOfDecimals = decimals;
         var value = default(double?);

         if (isPrice)
         {
            value = Price;
         }
         else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name)
         {
            value = ConsolidatedCompositionValue?.VisualAmountAbsolute;
         }
         else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM.Name)
         {
            value = ConsolidatedCompositionValue?.VisualAmountAbsoluteDM;
         }
         else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef.Name)
         {
            value = ConsolidatedCompositionValue?.VisualAmountAbsoluteRef;
         }
         else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name)
         {
            value = ConsolidatedCompositionValue?.VisualAmountPercentage;
         }
         else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountDMMain.Name)
         {
            value = ConsolidatedCompositionValue?.VisualAmountPercentageDM;
         }
         else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountRefMain.Name)
         {
            value = ConsolidatedCompositionValue?.VisualAmountPercentageRef;
         }
         else
         {
            throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid type name provided");
         }

         // CalculateIsDifferent needs the difference as input, so it is computed first; the shown
         // value is assigned only after all comparison fields.
         var difference = ValueComparisonHelper.CalculateDifference(previousValue, value);
         IsDifferent = ValueComparisonHelper.CalculateIsDifferent(previousValue, value, difference);
         Difference = difference;
         DifferencePercentage = ValueComparisonHelper.CalculateDifferencePercentage(previousValue, value);
         Value = value;
         VisualValue = value;
      }
   }
}
