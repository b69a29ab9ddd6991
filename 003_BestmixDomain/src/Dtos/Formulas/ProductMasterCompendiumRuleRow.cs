/*
 * Links a product master to a compendium rule, optionally narrowed to one product, with a Use
 * flag. Each setter returns early when the value is unchanged. Otherwise it raises change
 * notifications for itself and for the computed keys and list lookups that depend on it. DomainKey
 * is built from the master and rule ids, and DomainKeyByProduct also uses ProductId, so changing
 * ProductId refreshes only the latter.
 */
namespace Bestmix.Domain.Dtos.Formulas
{
  using Norrorel.Framework.Core;
  using Bestmix.Domain.ListObjects;
  using Newtonsoft.Json;

  public class ProductMasterCompendiumRuleRow : OverwritableObjectWithListObjects
  {
    #region Construction

    /// <summary>
    /// Leaves ProductId null, so DomainKeyByProduct is built with a null product id until one is
    /// assigned.
    /// </summary>
    public ProductMasterCompendiumRuleRow(int productMasterId, int compendiumRuleId, bool use)
    {
      ProductMasterId = productMasterId;
      CompendiumRuleId = compendiumRuleId;
      Use = use;
    }

    public ProductMasterCompendiumRuleRow(int productMasterId, int compendiumRuleId, int productId, bool use)
    {
      ProductMasterId = productMasterId;
      CompendiumRuleId = compendiumRuleId;
      ProductId = productId;
      Use = use;
    }
    public ProductMasterCompendiumRuleRow()
    {
      
    }

    #endregion Construction

    #region Properties

    #region Domain Key

    /// <summary>
    /// Recomputed on each read from the current ids and not serialized, so it can never be stale
    /// against the id fields.
    /// </summary>
    [JsonIgnore]
    public string DomainKey
    {
      get { return CreateDomainKey(ProductMasterId, CompendiumRuleId); }
    }
    [JsonIgnore]
    public string DomainKeyByProduct
    {
      get { return CreateDomainKey(ProductMasterId, CompendiumRuleId,ProductId); }
    }

    #endregion Domain Key

    public int ProductMasterId
    {
      get
      {
        return this.productMasterId;
      }
      set
      {
        // An equal value returns here with no notification, so assigning the same id again does
        // not refresh anything bound to the key or the lookup.
        if (this.productMasterId == value)
        {
          return;
        }
        this.productMasterId = value;
        this.NotifyOfPropertyChange(() => this.DomainKey);
        this.NotifyOfPropertyChange(() => this.DomainKeyByProduct);
        this.NotifyOfPropertyChange(() => this.ProductMaster);
        this.NotifyOfPropertyChange(() => this.ProductMasterId);
      }
    }

    /// <summary>
    /// Looked up by id through GetListObject on every read and excluded from JSON, so only
    /// ProductMasterId is stored.
    /// </summary>
    [JsonIgnore]
    public ListProductMaster ProductMaster
    {
      get { return this.GetListObject<ListProductMaster>(ProductMasterId); }
    }

    /// <summary>
    /// max 10 digits
    /// </summary>
    public int CompendiumRuleId
    {
      get
      {
        return this.compendiumRuleId;
      }
      set
      {
        if (this.compendiumRuleId == value)
        {
          return;
        }
        this.compendiumRuleId = value;
        this.NotifyOfPropertyChange(() => this.DomainKey);
        this.NotifyOfPropertyChange(() => this.DomainKeyByProduct);
        this.NotifyOfPropertyChange(() => this.CompendiumRule);
        this.NotifyOfPropertyChange(() => this.CompendiumRuleId);
      }
    }
    [JsonIgnore]
    public ListCompendiumRule CompendiumRule
    {
      get { return this.GetListObject<ListCompendiumRule>(CompendiumRuleId); }
    }

    #endregion Properties

    

    public bool Use
    {
      get
      {
        return this.use;
      }
      set
      {
        if (this.use == value)
        {
          return;
        }
        this.use = value;
        this.NotifyOfPropertyChange(() => this.Use);
      }
    }
    /// <summary>
    /// Serialized under the short name PID, and FromProductMaster under FPM, so renaming either
    /// property leaves the JSON shape unchanged.
    /// </summary>
    [JsonProperty("PID")]
    public int? ProductId
    {
      get
      {
        return this.productId;
      }
      set
      {
        if (this.productId == value)
        {
          return;
        }
        this.productId = value;
        this.NotifyOfPropertyChange(()=>this.DomainKeyByProduct);
        this.NotifyOfPropertyChange(() => this.ProductId);
      }
    }
    [JsonProperty("FPM")]
    public bool FromProductMaster
    {
      get
      {
        return this.fromProductMaster;
      }
      set
      {
        if (this.fromProductMaster == value)
        {
          return;
        }
        this.fromProductMaster = value;
        this.NotifyOfPropertyChange(() => this.FromProductMaster);
      }
    }

    #region Fields

    private int productMasterId;
    private int compendiumRuleId;
    private bool use;
    private int? productId;
    private bool fromProductMaster;

    #endregion Fields
  }
}
