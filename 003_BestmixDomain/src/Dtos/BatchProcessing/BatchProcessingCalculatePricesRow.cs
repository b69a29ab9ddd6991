/*
 * Describes one row of a batch price calculation: a product master paired with a recipe pricelist,
 * an optional price, a change flag and a list of per-parameter values. The two ids together form
 * the domain key. ProductMaster and RecipePricelist are looked up from those ids on each read
 * rather than stored, so they are excluded from JSON. Each setter returns early when the value is
 * unchanged; otherwise it notifies the property and any property derived from it.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing
{
  using System;
  using System.Collections.Generic;
  using Norrorel.Framework.Attributes.DomainPropertyAttributes;
  using Norrorel.Framework.Blobs;
  using Norrorel.Framework.Core;
  using Bestmix.Domain.ListObjects;
  using Newtonsoft.Json;

  public class BatchProcessingCalculatePricesRow : BlobValue
  {
    private int productMasterId;
    private int recipePricelistId;
    private double? productMasterPrice;
    private bool hasValueChangedForRecipePricelist;
    private List<BatchProcessingCalculatePricesParameterValue> parameterValues;

    /// <summary>
    /// Starting with an empty list keeps ParameterValues non-null unless a caller later assigns
    /// null.
    /// </summary>
    public BatchProcessingCalculatePricesRow()
    {
      this.ParameterValues = new List<BatchProcessingCalculatePricesParameterValue>();
    }
    /// <summary>
    /// The key is built from ProductMasterId then RecipePricelistId, matching DomainKeyField order
    /// 1 and 2. It is recomputed from those ids, so it is not serialized.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey
    {
      get
      {
        return OverwritableObject.CreateDomainKey(this.ProductMasterId, this.RecipePricelistId);
      }
    }
    [DomainKeyField(1)]
    public int ProductMasterId
    {
      get
      {
        return productMasterId;
      }

      set
      {
        if (productMasterId == value)
        {
          return;
        }

        productMasterId = value;
        // Both the key and the looked-up ProductMaster depend on this id, so they are announced as
        // changed too.
        this.NotifyOfPropertyChange("DomainKey");
        this.NotifyOfPropertyChange("ProductMaster");
        this.NotifyOfPropertyChange("ProductMasterId");
      }
    }
    [JsonIgnore]
    public ListProductMaster ProductMaster
    {
      get
      {
        return this.GetListObject<ListProductMaster>(this.ProductMasterId);
      }
    }
    [DomainKeyField(2)]
    public int RecipePricelistId
    {
      get
      {
        return recipePricelistId;
      }

      set
      {
        if (recipePricelistId == value)
        {
          return;
        }

        recipePricelistId = value;
        // The same as ProductMasterId: the key and RecipePricelist are derived from this id.
        this.NotifyOfPropertyChange("DomainKey");
        this.NotifyOfPropertyChange("RecipePricelist");
        this.NotifyOfPropertyChange("RecipePricelistId");
      }
    }
    [JsonIgnore]
    public ListRecipePricelist RecipePricelist
    {
      get
      {
        return this.GetListObject<ListRecipePricelist>(this.RecipePricelistId);
      }
    }
    public double? ProductMasterPrice
    {
      get
      {
        return productMasterPrice;
      }

      set
      {
        // Nullable.Equals treats null and null as equal, and null and any number as unequal.
        // Clearing an already-empty price is therefore silent.
        if (Nullable.Equals(productMasterPrice, value))
        {
          return;
        }

        productMasterPrice = value;
        this.NotifyOfPropertyChange("ProductMasterPrice");
      }
    }
    public bool HasValueChangedForRecipePricelist
    {
      get
      {
        return hasValueChangedForRecipePricelist;
      }

      set
      {
        if (hasValueChangedForRecipePricelist == value)
        {
          return;
        }

        hasValueChangedForRecipePricelist = value;
        this.NotifyOfPropertyChange("HasValueChangedForRecipePricelist");
      }
    }
    public List<BatchProcessingCalculatePricesParameterValue> ParameterValues
    {
      get
      {
        return parameterValues;
      }

      set
      {
        // This is a reference comparison. Assigning a different list with the same items still
        // notifies, while adding or removing items in the current list raises nothing.
        if (parameterValues == value)
        {
          return;
        }

        parameterValues = value;
        this.NotifyOfPropertyChange("ParameterValues");
      }
    }
  }
}
