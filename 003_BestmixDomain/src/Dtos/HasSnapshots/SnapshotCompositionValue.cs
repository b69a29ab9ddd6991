/*
 * Holds one snapshot's value for a single composition cell and works out how it compares with the
 * previous snapshot's value. Each of the three non-default constructors fills the source for one
 * kind of row: a composition value with its decimals, a price, or an optimization status name. A
 * caller then runs SetVisualValue with the prior snapshot's number. It picks the number to show
 * from that source by row kind and type name, and fills Value, VisualValue, Difference,
 * DifferencePercentage and IsDifferent in one pass. Every setter returns early on an unchanged
 * value, so a notification goes out only on a real change.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.HasSnapshots
{
   public class SnapshotCompositionValue : OverwritableObject
   {
      #region Properties

      /// <summary>
      /// Time stamp of the snapshot this value belongs to; each non-default constructor sets it.
      /// </summary>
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
      /// Source for rows driven by type name; SetVisualValue reads one of its visual amount
      /// properties, and a null here yields a null value rather than an exception.
      /// </summary>
      public CompositionValue CompositionValue
      {
         get => _compositionValue;
         set
         {
            if (Equals(_compositionValue, value))
            {
               return;
            }

            _compositionValue = value;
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
      /// Holds the status text for the status row, or else the chosen number boxed; boxing a null
      /// double? gives a null reference, so an empty cell shows as null.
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
      /// Private setter: only SetVisualValue writes this, which keeps it in step with Value and
      /// IsDifferent.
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

      private CompositionValue _compositionValue;

      private int? _nrOfDecimals;

      private object _visualValue;

      private double? _value;

      private double? _difference;

      private double? _differencePercentage;

      private bool _isDifferent;

      private double? _price;

      private string _optimizationStatus;

      #endregion

      public SnapshotCompositionValue()
      {
      }

      /// <summary>
      /// Assignment goes through the setters, so notifications are raised during construction as
      /// well.
      /// </summary>
      public SnapshotCompositionValue(DateTime createdOn, CompositionValue compositionValue, int? decimals)
      {
         CreatedOn = createdOn;
         CompositionValue = compositionValue;
         NrOfDecimals = decimals;
      }

      public SnapshotCompositionValue(DateTime createdOn, double? price)
      {
         CreatedOn = createdOn;
         Price = price;
      }

      public SnapshotCompositionValue(DateTime createdOn, string optimizationStatusName)
      {
         CreatedOn = createdOn;
         OptimizationStatus = optimizationStatusName;
      }

      /// <summary>
      /// The optimization status path is taken first and returns before NrOfDecimals, Value or the
      /// difference fields are touched, so those keep whatever they held. For other rows the price
      /// flag wins over typeName, so with isPrice true any typeName, even one that matches nothing,
      /// picks Price. Otherwise typeName must equal one of the six constraint type names by
      /// case-sensitive string ==. Any other value throws a NorrorelException with the Enums code.
      /// </summary>
      public void SetVisualValue(string typeName, double? previousValue, bool isPrice, bool isOptimizationStatusNameRow, int? decimals)
      {
         if (isOptimizationStatusNameRow)
         {
            VisualValue = OptimizationStatus;
            return;
         }

         // Decimals are recorded before the branch, so they stay set even when the type name then
         // throws.
         NrOfDecimals = decimals;
         var value = default(double?);

         if (isPrice)
         {
            value = Price;
         }
         else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name)
         {
            value = CompositionValue?.VisualAmountAbsoluteMainFE;
         }
         else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM.Name)
         {
            value = CompositionValue?.VisualAmountAbsoluteDMMainFE;
         }
         else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef.Name)
         {
            value = CompositionValue?.VisualAmountAbsoluteRefMainFE;
         }
         else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name)
         {
            value = CompositionValue?.VisualAmountPercentageMainFE;
         }
         else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountDMMain.Name)
         {
            value = CompositionValue?.VisualAmountPercentageDMMainFE;
         }
         else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountRefMain.Name)
         {
            value = CompositionValue?.VisualAmountPercentageRefMainFE;
         }
         else
         {
            throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid type name provided");
         }

         // The difference is worked out first because CalculateIsDifferent takes it as an input;
         // Value and VisualValue are set last, after all comparison fields.
         var difference = ValueComparisonHelper.CalculateDifference(previousValue, value);
         IsDifferent = ValueComparisonHelper.CalculateIsDifferent(previousValue, value, difference);
         Difference = difference;
         DifferencePercentage = ValueComparisonHelper.CalculateDifferencePercentage(previousValue, value);
         Value = value;
         VisualValue = value;
      }
   }
}
