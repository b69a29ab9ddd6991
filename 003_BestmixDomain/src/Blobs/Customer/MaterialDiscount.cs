/*
 * Stores an optional discount and a currency id for one ingredient, identified by the ingredient
 * id alone. The parameterised constructor goes through the IngredientId setter, so the ingredient
 * lookup and key notifications fire at construction. MaterialDiscountsCollection uses that
 * constructor to compute lookup keys.
 */
namespace Bestmix.Domain.Blobs.Customer
{
  using global::Norrorel.Framework.Attributes;
  using global::Norrorel.Framework.Attributes.DomainPropertyAttributes;
  using global::Norrorel.Framework.Blobs;
  using global::Norrorel.Framework.Core;
  using global::Bestmix.Domain.ListObjects;
  using Newtonsoft.Json;

  public class MaterialDiscount : BlobValue
  {
    private int ingredientId;
    private double? discount;
    private int? currencyId;

    public MaterialDiscount()
    {
    }

    public MaterialDiscount(int ingredientId)
    {
      IngredientId = ingredientId;
    }

    [DomainKeyField(1)]
    [DatabaseField]
    [JsonProperty("I")]
    public int IngredientId
    {
      get
      {
        return ingredientId;
      }

      set
      {
        if (ingredientId == value)
        {
          return;
        }

        ingredientId = value;
        // The ingredient lookup and the domain key both derive from this id, so both are
        // announced.
        NotifyOfPropertyChange(() => Ingredient);
        NotifyOfPropertyChange(() => DomainKey);
        NotifyOfPropertyChange(() => IngredientId);
      }
    }

    [JsonIgnore]
    public ListIngredient Ingredient
    {
      // Resolved from IngredientId on each read.
      get { return GetListObject<ListIngredient>(IngredientId); }
    }

    [DatabaseField]
    [JsonProperty("D")]
    public double? Discount
    {
      get
      {
        return discount;
      }

      set
      {
        // Two nulls compare equal, so clearing an absent discount is a no-op.
        if (System.Nullable.Equals(discount, value))
        {
          return;
        }

        discount = value;
        NotifyOfPropertyChange(() => Discount);
      }
    }

    [DatabaseField]
    [JsonProperty("C")]
    public int? CurrencyId
    {
      get
      {
        return currencyId;
      }

      set
      {
        if (currencyId == value)
        {
          return;
        }

        currencyId = value;
        NotifyOfPropertyChange(() => CurrencyId);
      }
    }

    [JsonIgnore]
    public override string DomainKey
    {
      // Key built from the ingredient id only; it is excluded from JSON since it is derived.
      get { return OverwritableObject.CreateDomainKey(IngredientId); }
    }
  }
}
