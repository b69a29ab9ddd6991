namespace Bestmix.Domain.Dtos.Formulas
{
  using Norrorel.Framework.DomainObjectInterfaces;
  using Newtonsoft.Json;
  /// <summary>
  /// Per-ingredient production settings. The same object can be filled at several levels, and the
  /// most left level that is filled prevails.
  /// </summary>
  public class ProductionProperties:IMetaModelObject
  {
    /// <summary>
    /// This property is in use on RelFormulaMaterial and RelProductMaterial.
    /// This property is NOT in use on ListIngredients.
    /// It can be true on different levels, but the most left level (ProductMaster, Product or formula) will prevail.
    /// </summary>
    public bool Available
    {
      get;set;
    }

    /// <summary>
    /// Is in use on 3 levels:
    /// ListIngredient and RelProductMaterial and RelFormulaMaterial.
    /// It can be filled on different levels, but the most left level (ListIngredient, ProductMaster, Product or Formula) will prevail.
    /// Value don't use anymore, but refer to RoundingDecimals
    /// </summary>
    public string RoundingFactor
    {
      get;set;
    }
    /// <summary>
    /// Minimum amount for Material in Recipe. When lower then amount Material is NOT USED, when HIGHER, Material is used.
    /// Is in use on 3 levels: ListIngredient and RelProductMaterial and RelFormulaMaterial.
    /// It can be filled on different levels, but the most left level (ListIngredient, ProductMaster, Product or Formula) will prevail.
    /// Value don't use anymore, but refer to MinDoses
    /// </summary>
    public double? Threshold
    {
      get;set;
    }
    /// <summary>
    /// This property is in use on RelFormulaMaterial and RelProductMaterial.
    /// This property is NOT in use on ListIngredients.
    /// It can be true on different levels, but the most left level (ProductMaster, Product or formula) will prevail.
    /// Value don't use anymore, but refer to MaxDoses
    /// </summary>
    public double? Capacity
    {
      get; set;
    }

    public int? DosingPlaceId
    {
      get;
      set;
    }

    /// <summary>
    /// Parameterless constructor: Available starts false here, unlike the three-argument overload.
    /// </summary>
    public ProductionProperties()
    {

    }

    /// <summary>
    /// Defaults Available to true and DosingPlaceId to null.
    /// </summary>
    public ProductionProperties(string roundingFactor, double? threshold, double? capacity):
      this(roundingFactor,threshold,capacity,true)
    {
    }
    public ProductionProperties(string roundingFactor, double? threshold, double? capacity, bool available, int? dosingPlaceId = null)
    {
      RoundingFactor = roundingFactor;
      Threshold = threshold;
      Capacity = capacity;
      Available = available;
      DosingPlaceId = dosingPlaceId;
    }
  }

}
