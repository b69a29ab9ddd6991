/*
 * Describes one parameter row of a snapshot comparison grid, stored as a blob value keyed by its
 * parameter id. The parameter itself is looked up from ParameterId on each read. The row's caption
 * comes from that lookup unless the row is flagged as the optimization status row. The
 * per-snapshot cells live in ParameterValues.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.HasSnapshots
{
   public class SnapshotParameterRow : BlobValue
   {
      public SnapshotParameterRow()
      {
      }

      /// <summary>
      /// Sets the key field through its setter, which also notifies the key, the parameter and the
      /// description.
      /// </summary>
      public SnapshotParameterRow(int parameterId)
      {
         ParameterId = parameterId;
      }

      #region Properties

      /// <summary>
      /// Built from ParameterId, so the ParameterId setter notifies this key too.
      /// </summary>
      [JsonIgnore]
      public override string DomainKey => CreateDomainKey(ParameterId);

      [ProtectedField]
      [DomainKeyField(1)]
      public int ParameterId
      {
         get => _parameterId;
         set
         {
            if (_parameterId == value)
            {
               return;
            }

            _parameterId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Parameter));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange();
         }
      }

      /// <summary>
      /// Not cached: each read looks the parameter up again for the current id.
      /// </summary>
      [JsonIgnore]
      public ListParameter Parameter => GetListObject<ListParameter>(ParameterId);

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

      public bool ToggleDecoration
      {
         get => _toggleDecoration;
         set
         {
            if (_toggleDecoration == value)
            {
               return;
            }

            _toggleDecoration = value;
            NotifyOfPropertyChange();
         }
      }

      /// <summary>
      /// Starts as an empty list; the setter compares by reference, so only assigning a different
      /// list instance notifies.
      /// </summary>
      public List<SnapshotParameterValue> ParameterValues
      {
         get => _parameterValues;
         set
         {
            if (Equals(_parameterValues, value))
            {
               return;
            }

            _parameterValues = value;
            NotifyOfPropertyChange();
         }
      }

      public bool IsOptimizationStatusRow
      {
         get => _isOptimizationStatusRow;
         set
         {
            if (_isOptimizationStatusRow == value)
            {
               return;
            }

            _isOptimizationStatusRow = value;
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange();
         }
      }

      /// <summary>
      /// The status flag wins; otherwise the caption is the description text of the looked-up
      /// parameter, which changes whenever ParameterId changes.
      /// </summary>
      [JsonIgnore]
      public string Description => IsOptimizationStatusRow ? BestmixToken.Field_OptimizationStatus : Parameter.DescriptionText;

      #endregion

      #region Fields

      private int _parameterId;

      private int? _nrOfDecimals;

      private bool _toggleDecoration;

      private List<SnapshotParameterValue> _parameterValues = new List<SnapshotParameterValue>();

      private bool _isOptimizationStatusRow;

      #endregion
   }
}
