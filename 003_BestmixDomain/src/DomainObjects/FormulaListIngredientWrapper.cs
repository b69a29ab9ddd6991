/*
 * Wraps an ingredient with a customer overlay for display in lists and lookups, and adds an
 * Availability value of its own. Sequence, article code and description, status and the automation
 * id are all read through the inherited Ingredient, so they change along with it.
 */
namespace Bestmix.Domain.DomainObjects
{
  using Norrorel.Framework.Attributes;
  using Norrorel.Framework.Attributes.DomainPropertyAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;
  using Norrorel.Framework.Helpers;
  using Bestmix.Domain.DomainTypes;
  using Newtonsoft.Json;
  using System;

  public class FormulaListIngredientWrapper : IngredientWithCustomerOverlay, IHasAutomationId, ICanHaveOverviewObject, ISupportPreviousSelection
  {
    private string _availability;

    public FormulaListIngredientWrapper()
    {
    }

    /// <summary>
    /// The wrapper's Id is set to the ingredient id, and the overlay description and availability
    /// are stored alongside it.
    /// </summary>
    public FormulaListIngredientWrapper(int ingredientId, string overlayDescription, string availability)
    {
      this.Id = ingredientId;
      this.IngredientOverlayDescription = overlayDescription;
      this.Availability = availability;
    }

    [JsonIgnore]
    [FieldToken("Field_Sequence")]
    [LookupEditField(12.0)]
    [OverviewField(12.0)]
    public int? Sequence
    {
      get
      {
        return this.Ingredient.Sequence;
      }
    }

    [LookupEditField(13.0)]
    [OverviewField(13.0)]
    [JsonIgnore]
    [FieldToken("Field_ArticleCode")]
    public string ArticleCode
    {
      get
      {
        // This lookup and the other null-conditional ones return null when Ingredient is null.
        return this.Ingredient?.ArticleCode;
      }
    }

    [OverviewField(14.0)]
    [LookupEditField(14.0)]
    [FieldToken("Field_ArticleDescription")]
    [JsonIgnore]
    public string ArticleDescription
    {
      get
      {
        return this.Ingredient?.ArticleDescription;
      }
    }

    [JsonIgnore]
    public string Availability
    {
      get
      {
        return this._availability;
      }
      set
      {
        // Setting a string that is equal under ordinal comparison raises no change notification.
        if (string.Equals(this._availability, value, StringComparison.Ordinal))
          return;
        this._availability = value;
        this.NotifyOfPropertyChange(nameof (Availability));
      }
    }

    [JsonIgnore]
    public string StatusDescriptionOrNoDescription
    {
      get
      {
        return this.Ingredient?.StatusDescriptionOrNoDescription;
      }
    }

    [JsonIgnore]
    public string DebugValue
    {
      get
      {
        return this.Ingredient.DebugValue;
      }
    }

    [JsonIgnore]
    public string AutomationId
    {
      get
      {
        // Built from the ingredient domain type name and the ingredient's own DomainKey, so each
        // row is identified by its ingredient.
        return AutomationIdHelper.GetAutomationIdForDataRow(BestmixDomainType.Ingredient.Name, this.Ingredient.DomainKey);
      }
    }
  }
}
