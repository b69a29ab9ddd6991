/*
 * Marks one livestock stage as selected, with an optional priority, keyed by the stage id alone.
 * Security and permission values are read from the list stage looked up by that id. A change of id
 * therefore announces all of them along with the key. Those values cannot be set to anything new.
 */
namespace Bestmix.Domain.Blobs.Customer
{
  using Norrorel.Framework.Attributes;
  using Norrorel.Framework.Attributes.DomainPropertyAttributes;
  using Norrorel.Framework.Blobs;
  using Norrorel.Framework.Core;
  using Norrorel.Framework.DomainObjectInterfaces;
  using Norrorel.Framework.Enums;
  using ListObjects;
  using Newtonsoft.Json;

  public class LivestockStageSelectionValue : BlobValue, ISecurityItem, ICanBeBlockedBySecurity
  {
    private int livestockStageId;
    private int? priority;

    [DatabaseField]
    [JsonProperty("Id")]
    [DomainKeyField(1)]
    public int LivestockStageId
    {
      get
      {
        return livestockStageId;
      }

      set
      {
        if (livestockStageId == value)
        {
          return;
        }

        // Every security member below is read through LivestockStage, so each must be announced
        // when the stage changes.
        livestockStageId = value;
        NotifyOfPropertyChange(() => LivestockStage);
        NotifyOfPropertyChange(() => BlockedBySecurity);
        NotifyOfPropertyChange(() => Permission);
        NotifyOfPropertyChange(() => HasReadPermission);
        NotifyOfPropertyChange(() => HasUpdatePermission);
        NotifyOfPropertyChange(() => HasDeletePermission);
        NotifyOfPropertyChange(() => DomainKey);
        NotifyOfPropertyChange(() => LivestockStageId);
      }
    }

    [JsonIgnore]
    public ListLivestockStage LivestockStage
    {
      // Looked up anew from LivestockStageId on each read.
      get { return GetListObject<ListLivestockStage>(LivestockStageId); }
    }

    [DatabaseField]
    [JsonProperty("P")]
    public int? Priority
    {
      get
      {
        return priority;
      }

      set
      {
        // An unset priority and 0 compare unequal, so moving between them notifies.
        if (priority == value)
        {
          return;
        }

        priority = value;
        NotifyOfPropertyChange(() => Priority);
      }
    }

    public override string DomainKey
    {
      // Built from the stage id alone, matching its single DomainKeyField.
      get { return OverwritableObject.CreateDomainKey(LivestockStageId); }
    }

    [JsonIgnore]
    public bool BlockedBySecurity
    {
      get
      {
        return LivestockStage.BlockedBySecurity;
      }

      set
      {
        if (BlockedBySecurity == value)
        {
          return;
        }

        // Only the current value may be assigned; any other throws NotSupportedException, because
        // the flag comes from the stage.
        throw new System.NotSupportedException();
      }
    }

    [JsonIgnore]
    public EntityPermission Permission
    {
      get
      {
        return LivestockStage.Permission;
      }

      set
      {
        if (Permission == value)
        {
          return;
        }

        throw new System.NotSupportedException();
      }
    }

    [JsonIgnore]
    public bool HasReadPermission
    {
      get
      {
        // Read, update and delete rights all come from the selected stage.
        return LivestockStage.HasReadPermission;
      }
    }

    [JsonIgnore]
    public bool HasUpdatePermission
    {
      get
      {
        return LivestockStage.HasUpdatePermission;
      }
    }

    [JsonIgnore]
    public bool HasDeletePermission
    {
      get
      {
        return LivestockStage.HasDeletePermission;
      }
    }
  }
}
