/*
 * Blob value for one action within a workflow step, keyed by its Sequence. It stores an action
 * name and optional from and to status ids, and resolves them into a WorkflowAction and ListStatus
 * objects on each read. Setters return early on unchanged values and notify the derived property
 * along with their own; Sequence also notifies DomainKey. Field errors are kept out of JSON, and
 * IsValid reports whether there are any.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
  public class WorkflowStepAction : Norrorel.Framework.Blobs.BlobValue, IHasSequence, IHasFieldErrors
  {
    #region Fields

    private int _sequence;
    private string _actionName;
    private int? _statusFromId;
    private int? _statusToId;
    /// <summary>
    /// Starts as an empty errors object, so a newly created action is valid.
    /// </summary>
    private Norrorel.Framework.DomainObjects.NorrorelFieldErrors _fieldErrors = new Norrorel.Framework.DomainObjects.NorrorelFieldErrors();

    #endregion

    #region Properties

    [JsonIgnore]
    public override string DomainKey
    {
      // The key is built from Sequence alone, so two actions with the same sequence share one key.
      get { return CreateDomainKey(Sequence); }
    }

    [DatabaseField]
    [DomainKeyField(1)]
    [JsonProperty("Seq")]
    public int Sequence
    {
      get { return _sequence; }
      set
      {
        if (_sequence == value) return;
        _sequence = value;
        NotifyOfPropertyChange("DomainKey");
        NotifyOfPropertyChange();
      }
    }

    [DatabaseField]
    [JsonProperty("ActionName")]
    [EnumNameField("Action")]
    public string ActionName
    {
      get { return _actionName; }
      set
      {
        if (string.Equals(_actionName, value)) return;
        _actionName = value;
        NotifyOfPropertyChange("Action");
        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public WorkflowAction Action
    {
      // Resolved from ActionName on every read, which is why the ActionName setter notifies
      // Action.
      get { return WorkflowAction.GetByName(ActionName); }
    }

    [DatabaseField]
    [JsonProperty("StatusFrom")]
    public int? StatusFromId
    {
      get { return _statusFromId; }
      set
      {
        if (_statusFromId == value) return;
        _statusFromId = value;
        NotifyOfPropertyChange("StatusFrom");
        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public ListStatus StatusFrom
    {
      get { return GetListObject<ListStatus>(StatusFromId, true); }
    }

    [DatabaseField]
    [JsonProperty("StatusTo")]
    public int? StatusToId
    {
      get { return _statusToId; }
      set
      {
        if (_statusToId == value) return;
        _statusToId = value;
        NotifyOfPropertyChange("StatusTo");
        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public ListStatus StatusTo
    {
      get { return GetListObject<ListStatus>(StatusToId, true); }
    }

    [JsonIgnore]
    public Norrorel.Framework.DomainObjects.NorrorelFieldErrors FieldErrors
    {
      get { return _fieldErrors; }
      set
      {
        // This is a reference comparison, so assigning a different errors instance always
        // notifies, even when the two hold the same errors.
        if (Equals(_fieldErrors, value)) return;
        _fieldErrors = value;
        NotifyOfPropertyChange("IsValid");
        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public virtual bool IsValid
    {
      // A null FieldErrors counts as zero errors, so IsValid returns true instead of throwing.
      get { return (FieldErrors?.Count ?? 0) == 0; }
    }

    #endregion
  }
}
