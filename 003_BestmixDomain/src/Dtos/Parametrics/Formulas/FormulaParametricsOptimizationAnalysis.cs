/*
 * Holds one analysis row for the Formula Optimization tab as a blob value, identified by a
 * nutrient id and nutrient type name, plus a collection type for such rows. Every setter returns
 * early when the value is unchanged. Otherwise it stores the value and raises notifications for
 * that property and for the derived properties that read it. The derived properties (DomainKey,
 * Nutrient, NutrientType, Unit) are computed on each read from the stored ids and names. They are
 * marked JsonIgnore, so only the raw ids, names, flags and values are serialized.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using System;
using System.Collections.Generic;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Parametrics.Formulas
{
   /// <summary>
   /// Content row of Analysis section at the Formula Optimization tab.
   /// </summary>
   /// <seealso cref="Norrorel.Framework.Blobs.BlobValue" />
   public class FormulaParametricsOptimizationAnalysisRow : BlobValue
   {
      /// <summary>
      /// Used for JSON deserialization. It creates an empty AnalysisValues list so a freshly built
      /// row never starts with a null list.
      /// </summary>
      [JsonConstructor]
      public FormulaParametricsOptimizationAnalysisRow()
      {
         this.AnalysisValues = new List<FormulaParametricsOptimizationAnalysisValue>();
      }
      /// <summary>
      /// Chains to this() so the list exists before the key fields are assigned. The assignments go
      /// through the setters, so notifications are raised here too.
      /// </summary>
      public FormulaParametricsOptimizationAnalysisRow(int nutrientId, string nutrientTypeName) : this()
      {
         this.NutrientId = nutrientId;
         this.NutrientTypeName = nutrientTypeName;
      }

      /// <summary>
      ///   Gets or sets DomainKey.
      /// </summary>
      [JsonIgnore]
      public override string DomainKey { get { return CreateDomainKey(this.NutrientId, this.NutrientTypeName); } }

      private int _nutrientId;

      /// <summary>
      ///   Gets or sets NutrientId.
      /// </summary>
      [ProtectedField]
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
            // DomainKey and Nutrient are both derived from NutrientId, so bindings need these
            // notifications to re-read them.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Nutrient));
            NotifyOfPropertyChange(nameof(NutrientId));
         }
      }

      /// <summary>
      /// Gets Nutrient.
      /// </summary>
      [JsonIgnore]
      public ListNutrient Nutrient { get { return this.GetListObject<ListNutrient>(this.NutrientId); } }

      private string _nutrientTypeName;

      /// <summary>
      ///   Gets or sets NutrientType.
      /// </summary>
      [DomainKeyField(2)]
      public string NutrientTypeName
      {
         get { return _nutrientTypeName; }
         set
         {
            // The comparison ignores case, so assigning "abc" when "ABC" is stored is ignored. The
            // original casing is kept, and with it the DomainKey built from it.
            if (string.Equals(_nutrientTypeName, value, StringComparison.OrdinalIgnoreCase))
            {
               return;
            }

            _nutrientTypeName = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(NutrientType));
            NotifyOfPropertyChange(nameof(NutrientTypeName));
         }
      }

      /// <summary>
      /// Gets NutrientType
      /// </summary>
      [JsonIgnore]
      public BestmixFormulaNutrientValueType NutrientType { get { return BestmixFormulaNutrientValueType.GetByName(this.NutrientTypeName); } }

      private int _unitId;

      /// <summary>
      ///   Gets or sets UnitId.
      /// </summary>
      public int UnitId
      {
         get { return _unitId; }
         set
         {
            if (_unitId == value)
            {
               return;
            }

            _unitId = value;
            // Unit is looked up from UnitId on every read, so it is notified along with the id.
            NotifyOfPropertyChange(nameof(Unit));
            NotifyOfPropertyChange(nameof(UnitId));
         }
      }

      /// <summary>
      /// Gets Unit.
      /// </summary>
      [JsonIgnore]
      public ListUnit Unit { get { return this.GetListObject<ListUnit>(this.UnitId); } }

      private int? _nrOfDecimals;

      /// <summary>
      ///   Gets or sets NrOfDecimals.
      /// </summary>
      public int? NrOfDecimals
      {
         get { return _nrOfDecimals; }
         set
         {
            // Nullable equality treats null == null as equal and null versus 0 as different, so a
            // change from null to 0 raises a notification.
            if (_nrOfDecimals == value)
            {
               return;
            }

            _nrOfDecimals = value;
            NotifyOfPropertyChange(nameof(NrOfDecimals));
         }
      }

      private bool _hasConstraints;

      /// <summary>
      /// Gets or sets an indicator to determine if the nutrient has constraints
      /// </summary>
      public bool HasConstraints
      {
         get { return this._hasConstraints; }
         set
         {
            if (_hasConstraints == value)
            {
               return;
            }
            this._hasConstraints = value;
            NotifyOfPropertyChange(nameof(HasConstraints));
         }
      }

      private bool _toggleDecoration;

      /// <summary>
      ///   Gets or sets ToggleDecoration.
      /// </summary>
      public bool ToggleDecoration
      {
         get { return _toggleDecoration; }
         set
         {
            if (_toggleDecoration == value)
            {
               return;
            }

            _toggleDecoration = value;
            NotifyOfPropertyChange(nameof(ToggleDecoration));
         }
      }

      private List<FormulaParametricsOptimizationAnalysisValue> _analysisValues;

      /// <summary>
      ///   Gets or sets AnalysisValues.
      /// </summary>
      public List<FormulaParametricsOptimizationAnalysisValue> AnalysisValues
      {
         get { return _analysisValues; }
         set
         {
            // List<T> does not override Equals, so this checks reference equality. A new list with
            // the same items still notifies, while changing the current list in place raises
            // nothing.
            if (Equals(_analysisValues, value))
            {
               return;
            }

            _analysisValues = value;
            NotifyOfPropertyChange(nameof(AnalysisValues));
         }
      }
   }

   /// <summary>
   /// Declares no members of its own and only closes the generic blob collection over this row
   /// type.
   /// </summary>
   public class FormulaParametricsOptimizationAnalysisRowCollection : BlobValueCollection<FormulaParametricsOptimizationAnalysisRow> { }
}
