/*
 * Holds one parameter's value inside a price calculation row, keyed by the parameter id. Each
 * setter raises change notifications only when the value really changes, and includes the
 * properties derived from the id.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing
{
  using Norrorel.Framework.Attributes.DomainPropertyAttributes;
  using Norrorel.Framework.Blobs;
  using Norrorel.Framework.Core;
  using Bestmix.Domain.Blobs;
  using Bestmix.Domain.ListObjects;
  using Newtonsoft.Json;

  public class BatchProcessingCalculatePricesParameterValue : BlobValue
  {
    private int parameterId;
    private ParameterValue value;
    public override string DomainKey
    {
      get
      {
        // The key comes from ParameterId alone, so two entries with the same parameter id share
        // one key.
        return OverwritableObject.CreateDomainKey(this.ParameterId);
      }
    }
    [DomainKeyField(1)]
    public int ParameterId
    {
      get
      {
        return this.parameterId;
      }
      set
      {
        if (this.parameterId == value)
        {
          return;
        }

        this.parameterId = value;
        // DomainKey and Parameter are both computed from the id, so listeners must hear that they
        // changed too.
        this.NotifyOfPropertyChange("DomainKey");
        this.NotifyOfPropertyChange("Parameter");
        this.NotifyOfPropertyChange("ParameterId");
      }
    }
    [JsonIgnore]
    public ListParameter Parameter
    {
      get
      {
        // The parameter is looked up on every read instead of being stored, which is why it is
        // left out of the JSON.
        return this.GetListObject<ListParameter>(this.ParameterId);
      }
    }
    public ParameterValue Value
    {
      get
      {
        return this.value;
      }
      set
      {
        // The static object.Equals treats two nulls as equal, so assigning null over null raises
        // no notification.
        if (object.Equals(this.value, value))
        {
          return;
        }

        this.value = value;
        this.NotifyOfPropertyChange("Value");
      }
    }
  }
}
