/*
 * Carries the data for a batch save of product details: five flags chosen at construction, plus a
 * list of per-product values in the nested ProductDetailSaveData. The flags are independent of the
 * values, so each entry still carries every field whatever the flags say. The constructor sets
 * only the flags, so ProcessedProductData stays null until it is assigned.
 */
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;


namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class BatchProcessingProductsDetailSaveDataArg : CustomFunctionArgument
{
   /// <summary>
   /// All five flags must be given together, and they are stored as passed. Each one stays writable
   /// afterwards through its setter.
   /// </summary>
   public BatchProcessingProductsDetailSaveDataArg(bool changeVersionInformation, bool changeProductTags, bool changeValidFromDate, bool changeValidTillDate, bool changeStatus)
   {
      ChangeVersionInformation = changeVersionInformation;
      ChangeProductTags = changeProductTags;
      ChangeValidFromDate = changeValidFromDate;
      ChangeValidTillDate = changeValidTillDate;
      ChangeStatus = changeStatus;
   }
   
   public List<ProductDetailSaveData> ProcessedProductData { get; set; }
   public bool ChangeVersionInformation { get; set; }
   public bool ChangeProductTags { get; set; }
   public bool ChangeValidFromDate { get; set; }
   public bool ChangeValidTillDate { get; set; }
   public bool ChangeStatus { get; set; }
   
   public class ProductDetailSaveData
   {
      /// <summary>
      /// Dates and status are nullable, so an entry can leave any of them empty. The tag list and
      /// text object are stored by reference.
      /// </summary>
      public ProductDetailSaveData(int productId, MultiLanguageText versionInformation, List<ListTag> linkedTags, DateTime? validFromDate, DateTime? validTillDate, int? statusId)
      {
         ProductId = productId;
         VersionInformation = versionInformation;
         LinkedTags = linkedTags;
         ValidFromDate = validFromDate;
         ValidTillDate = validTillDate;
         StatusId = statusId;
      }
      
      public int ProductId { get; set; }
      public MultiLanguageText VersionInformation { get; set; }
      public List<ListTag> LinkedTags { get; set; }
      public DateTime? ValidFromDate { get; set; }
      public DateTime? ValidTillDate { get; set; }
      public int? StatusId { get; set; }
   }
}
