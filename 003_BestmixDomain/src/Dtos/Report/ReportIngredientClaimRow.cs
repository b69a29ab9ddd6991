/*
 * Holds one report row that pairs an ingredient with a claim and a status name. The two ids form
 * the composite DomainKey. Each id setter notifies the id, its resolved list object and DomainKey,
 * because both derived properties are computed from the id on every read rather than stored.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
   public class ReportIngredientClaimRow : BlobValue
   {
      private int _ingredientId;
      private int _claimId;
      private string _statusName;

      #region Constructors
      public ReportIngredientClaimRow()
      {
      }

      /// <summary>
      /// Assigns through the properties, so the usual change notifications fire. An id of 0 equals
      /// the field default, so it changes nothing and raises no notification.
      /// </summary>
      public ReportIngredientClaimRow(int ingredientId, int claimId)
      {
         IngredientId = ingredientId;
         ClaimId = claimId;
      }
      #endregion

      #region Properties
      [DomainKeyField(1)]
      public int IngredientId
      {
         get => _ingredientId;
         set
         {
            if (_ingredientId != value)
            {
               _ingredientId = value;
               NotifyOfPropertyChange(nameof(Ingredient));
               NotifyOfPropertyChange(nameof(DomainKey));
               NotifyOfPropertyChange(nameof(IngredientId));
            }
         }
      }

      [JsonIgnore]
      public ListIngredient Ingredient
      {
         // Looked up from IngredientId on every read and excluded from JSON, so only the id is
         // serialized.
         get => GetListObject<ListIngredient>(IngredientId);
      }


      [DomainKeyField(2)]
      public int ClaimId
      {
         get => _claimId;
         set
         {
            if (_claimId != value)
            {
               _claimId = value;
               NotifyOfPropertyChange(nameof(Claim));
               NotifyOfPropertyChange(nameof(DomainKey));
               NotifyOfPropertyChange(nameof(ClaimId));
            }
         }
      }
      [JsonIgnore]
      public ListClaim Claim
      {
         get => GetListObject<ListClaim>(ClaimId);
      }

      public string StatusName
      {
         get => _statusName;
         set
         {
            if (_statusName != value)
            {
               _statusName = value;
               NotifyOfPropertyChange(nameof(StatusName));
            }
         }
      }

      /// <summary>
      /// Composed from IngredientId then ClaimId, matching their DomainKeyField order.
      /// </summary>
      public override string DomainKey
          => OverwritableObject.CreateDomainKey(IngredientId, ClaimId);

      #endregion
   }
}
