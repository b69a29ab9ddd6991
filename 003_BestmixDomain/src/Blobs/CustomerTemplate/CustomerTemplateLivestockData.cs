/*
 * Groups a customer template's livestock parameter selection and its per-stage livestock values
 * into one blob object. The constructor fills both with empty collections, so readers see non-null
 * collections unless a null is assigned later. Each setter skips the notification when Equals
 * reports the same collection.
 */
namespace Bestmix.Domain.Blobs.CustomerTemplate
{
  using global::Norrorel.Framework.Attributes;
  using global::Norrorel.Framework.Blobs;
  using global::Bestmix.Domain.Blobs.Customer;
  using Newtonsoft.Json;

  public  class CustomerTemplateLivestockData : BlobObject
  {
    private LivestockParameterSelectionValueCollection parameterSelection;
    private LivestockStageValueCollection parameterLivestockValues;

    public CustomerTemplateLivestockData()
    {
      ParameterSelection = new LivestockParameterSelectionValueCollection();
      ParameterLivestockValues = new LivestockStageValueCollection();
    }

    [DatabaseField]
    [JsonProperty("PS")]
    public LivestockParameterSelectionValueCollection ParameterSelection
    { get=> parameterSelection;
      set
      {
        // Equals(object, object) is true for the same reference or for two nulls; otherwise it
        // defers to the collection's own Equals.
        if (Equals(parameterSelection, value))
          return;

        parameterSelection = value;
        NotifyOfPropertyChange(()=>ParameterSelection);
      }
    }

    [DatabaseField]
    [JsonProperty("PLV")]
    public LivestockStageValueCollection ParameterLivestockValues
    {
      get => parameterLivestockValues;
      set
      {
        if (Equals(parameterLivestockValues, value))
          return;

        parameterLivestockValues = value;
        NotifyOfPropertyChange(() => ParameterLivestockValues);
      }
    }
  }
}
