/*
 * Holds one livestock criteria entry keyed by a parameter id and a livestock stage id. The entry
 * carries a minimum, a maximum, optional visual bounds, a priority and two row colours. Each
 * setter ignores an unchanged value; otherwise it raises change notifications for itself and for
 * every property computed from it. The security and permission members are read from the list
 * parameter looked up by ParameterId, so they cannot be given new values here. The colour objects
 * are derived from the stored colour names.
 */
namespace Bestmix.Domain.Blobs.Customer
{
  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes;
  using Norrorel.Framework.Attributes.DomainPropertyAttributes;
  using Norrorel.Framework.Blobs;
  using Norrorel.Framework.Core;
  using Norrorel.Framework.DomainObjectInterfaces;
  using Norrorel.Framework.Enums;
  using ListObjects;
  using Newtonsoft.Json;

  public class LivestockCriteriaParameterValue : BlobValue, IHasCustomRowColor, ISecurityItem, ICanBeBlockedBySecurity
  {
    private int parameterId;
    private int livestockStageId;
    private double? minimum;
    private double? maximum;
    private double? visualMinimum;
    private double? visualMaximum;
    private int? priority;
    private string rowColorName;
    private string alternateRowColorName;

    /// <summary>
    /// First part of the composite key; DomainKey combines it with LivestockStageId.
    /// </summary>
    [DatabaseField]
    [DomainKeyField(1)]
    [JsonProperty("PId")]
    public int ParameterId
    {
      get
      {
        return parameterId;
      }

      set
      {
        if (parameterId == value)
        {
          return;
        }

        // The parameter lookup, every security and permission value, and the domain key all depend
        // on this id, so each is announced as changed before the id itself.
        parameterId = value;
        NotifyOfPropertyChange(() => Parameter);
        NotifyOfPropertyChange(() => BlockedBySecurity);
        NotifyOfPropertyChange(() => Permission);
        NotifyOfPropertyChange(() => HasReadPermission);
        NotifyOfPropertyChange(() => HasUpdatePermission);
        NotifyOfPropertyChange(() => HasDeletePermission);
        NotifyOfPropertyChange(() => DomainKey);
        NotifyOfPropertyChange(() => ParameterId);
      }
    }

    [JsonIgnore]
    public ListParameter Parameter
    {
      // Resolved from ParameterId through GetListObject on every read; nothing is cached in this
      // class.
      get { return GetListObject<ListParameter>(ParameterId); }
    }

    [DatabaseField]
    [JsonProperty("LId")]
    [DomainKeyField(2)]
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

        // Only the stage lookup and the key depend on the stage, so no permission notifications
        // are raised here.
        livestockStageId = value;
        NotifyOfPropertyChange(() => LivestockStage);
        NotifyOfPropertyChange(() => DomainKey);
        NotifyOfPropertyChange(() => LivestockStageId);
      }
    }

    [JsonIgnore]
    public ListLivestockStage LivestockStage
    {
      get { return GetListObject<ListLivestockStage>(LivestockStageId); }
    }

    [DatabaseField]
    [JsonProperty("Min")]
    public double? Minimum
    {
      get
      {
        return minimum;
      }

      set
      {
        // Nullable.Equals treats two nulls as equal and a null against a number as different, so
        // clearing an already empty bound raises nothing.
        if (System.Nullable.Equals(minimum, value))
        {
          return;
        }

        minimum = value;
        NotifyOfPropertyChange(() => Minimum);
      }
    }

    [DatabaseField]
    [JsonProperty("Max")]
    public double? Maximum
    {
      get
      {
        return maximum;
      }

      set
      {
        if (System.Nullable.Equals(maximum, value))
        {
          return;
        }

        maximum = value;
        NotifyOfPropertyChange(() => Maximum);
      }
    }

    /// <summary>
    /// Carries a JsonProperty name but no DatabaseField attribute, unlike Minimum and Maximum.
    /// </summary>
    [JsonProperty("VMin")]
    public double? VisualMinimum
    {
      get
      {
        return visualMinimum;
      }

      set
      {
        if (System.Nullable.Equals(visualMinimum, value))
        {
          return;
        }

        visualMinimum = value;
        NotifyOfPropertyChange(() => VisualMinimum);
      }
    }

    [JsonProperty("VMax")]
    public double? VisualMaximum
    {
      get
      {
        return visualMaximum;
      }

      set
      {
        if (System.Nullable.Equals(visualMaximum, value))
        {
          return;
        }

        visualMaximum = value;
        NotifyOfPropertyChange(() => VisualMaximum);
      }
    }

    [DatabaseField]
    [JsonProperty("PR")]
    public int? Priority
    {
      get
      {
        return priority;
      }

      set
      {
        // Comparing int? with == is false between null and 0, so setting 0 on an unset priority
        // does notify.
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
      // Built from both key fields, matching the DomainKeyField order of 1 then 2; this is why
      // both id setters announce DomainKey.
      get { return CreateDomainKey(ParameterId, LivestockStageId); }
    }

    [JsonIgnore]
    public string RowColorName
    {
      get
      {
        return rowColorName;
      }

      set
      {
        // The static string.Equals is ordinal and counts two nulls as equal.
        if (string.Equals(rowColorName, value))
        {
          return;
        }

        rowColorName = value;
        // RowColor is derived from this name, so it is announced too.
        NotifyOfPropertyChange(() => RowColor);
        NotifyOfPropertyChange(() => RowColorName);
      }
    }

    [JsonIgnore]
    public string AlternateRowColorName
    {
      get
      {
        return alternateRowColorName;
      }

      set
      {
        if (string.Equals(alternateRowColorName, value))
        {
          return;
        }

        alternateRowColorName = value;
        NotifyOfPropertyChange(() => AlternateRowColor);
        NotifyOfPropertyChange(() => AlternateRowColorName);
      }
    }

    [JsonIgnore]
    public NorrorelColor RowColor
    {
      get
      {
        // Looks the colour up by its stored name on each read.
        return NorrorelColor.GetByName(RowColorName);
      }

      set
      {
        // Compares against the colour resolved from the current name, so assigning the colour
        // already shown does nothing.
        if (Equals(RowColor, value))
        {
          return;
        }

        // A null colour stores a null name. The name setter already notifies RowColor, and the
        // next line announces it once more.
        RowColorName = value?.Name;
        NotifyOfPropertyChange(() => RowColor);
      }
    }

    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
      get
      {
        return NorrorelColor.GetByName(AlternateRowColorName);
      }

      set
      {
        if (Equals(AlternateRowColor, value))
        {
          return;
        }

        AlternateRowColorName = value?.Name;
        NotifyOfPropertyChange(() => AlternateRowColor);
      }
    }

    [JsonIgnore]
    public bool BlockedBySecurity
    {
      get
      {
        // Delegates to the parameter looked up by ParameterId; the livestock stage plays no part
        // in security.
        return Parameter.BlockedBySecurity;
      }
      set
      {
        if (BlockedBySecurity == value)
        {
          return;
        }

        // Assigning the current value is accepted as a no-op; any different value throws, because
        // the flag is taken from the parameter.
        throw new System.NotSupportedException();
      }
    }

    [JsonIgnore]
    public EntityPermission Permission
    {
      get
      {
        return Parameter.Permission;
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
        return Parameter.HasReadPermission;
      }
    }

    [JsonIgnore]
    public bool HasUpdatePermission
    {
      get
      {
        return Parameter.HasUpdatePermission;
      }
    }

    [JsonIgnore]
    public bool HasDeletePermission
    {
      get
      {
        return Parameter.HasDeletePermission;
      }
    }
  }
}
