/*
 * Blob value describing one workflow step: its status and sequence, approval settings, a status
 * and option name for rejection, an optional compliance framework id, and two WorkflowStepAction
 * collections named for proceed and reject. Ids and names are what is stored and serialized; the
 * matching ListStatus, enum and ListComplianceFramework objects are resolved on each read. Setters
 * return early on unchanged values and notify the derived properties that depend on them. Validity
 * comes from the step's own FieldErrors and, through AreActionsValid, from every action in both
 * collections.
 */
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
  public class WorkflowStepValue : Norrorel.Framework.Blobs.BlobValue, IHasSequence, IHasFieldErrors
  {
    #region Fields

    /// <summary>
    /// These start non-null, so a new step is valid, and AreActionsValid can read Count on both
    /// collections without null checks.
    /// </summary>
    private Norrorel.Framework.DomainObjects.NorrorelFieldErrors _fieldErrors = new Norrorel.Framework.DomainObjects.NorrorelFieldErrors();
    private WorkflowApprovalSettings _approvalSettings = new WorkflowApprovalSettings();
    private WorkflowStepActionCollection _actionsAfterProceed = new WorkflowStepActionCollection();
    private WorkflowStepActionCollection _actionsAfterReject = new WorkflowStepActionCollection();
    /// <summary>
    /// Backing field of StatusId.
    /// </summary>
    private int? _statusTypeId;
    private int? _statusAfterRejectId;
    private string _afterRejectOptionName;
    private int _sequence;
    private int? _proceedComplianceFrameworkId;

    #endregion

    #region Properties

    [JsonIgnore]
    public override string DomainKey
    {
      // The key combines StatusId and Sequence, so both setters notify DomainKey. The same status
      // at a different sequence therefore gets a different key.
      get { return CreateDomainKey(StatusId, Sequence); }
    }

    [DatabaseField]
    [ProtectedField]
    [DomainKeyField(1)]
    [JsonProperty("StatusId")]
    [Norrorel.Framework.Attributes.FieldToken("Field_Status")]
    public int? StatusId
    {
      get { return _statusTypeId; }
      set
      {
        if (_statusTypeId == value) return;
        _statusTypeId = value;
        NotifyOfPropertyChange("DomainKey");
        NotifyOfPropertyChange("Status");
        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public ListStatus Status
    {
      get { return GetListObject<ListStatus>(StatusId, true); }
    }

    [DatabaseField]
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

    [JsonIgnore]
    public virtual bool AreActionsValid
    {
      get
      {
        // True only when the step and every action in both collections have no field errors, and
        // empty collections pass. For example, one proceed action with an error makes this false
        // even when the step itself has none.
        return IsValid && (ActionsAfterProceed.Count == 0 || ActionsAfterProceed.All(x => x.IsValid)) && (ActionsAfterReject.Count == 0 || ActionsAfterReject.All(x => x.IsValid));
      }
    }

    [JsonIgnore]
    public virtual bool IsValid
    {
      // A null FieldErrors counts as zero errors.
      get { return (FieldErrors?.Count ?? 0) == 0; }
    }

    [JsonIgnore]
    public Norrorel.Framework.DomainObjects.NorrorelFieldErrors FieldErrors
    {
      get { return _fieldErrors; }
      set
      {
        if (Equals(_fieldErrors, value)) return;
        _fieldErrors = value;
        NotifyOfPropertyChange("IsValid");
        // AreActionsValid reads IsValid, so both are notified when the errors object changes.
        NotifyOfPropertyChange("AreActionsValid");
        NotifyOfPropertyChange();
      }
    }

    [JsonProperty("Approval")]
    [DatabaseField]
    public WorkflowApprovalSettings ApprovalSettings
    {
      get { return _approvalSettings; }
      set
      {
        if (Equals(_approvalSettings, value)) return;
        _approvalSettings = value;
        NotifyOfPropertyChange();
      }
    }
    
    [JsonProperty("ActionsAfterProceed")]
    [DatabaseField]
    public WorkflowStepActionCollection ActionsAfterProceed
    {
      get { return _actionsAfterProceed; }
      set
      {
        // Only replacing the whole collection notifies AreActionsValid. Changes to actions inside
        // the existing collection go through no setter in this class.
        if (Equals(_actionsAfterProceed, value)) return;
        _actionsAfterProceed = value;
        NotifyOfPropertyChange("AreActionsValid");
        NotifyOfPropertyChange();
      }
    }

    [JsonProperty("ActionsAfterReject")]
    [DatabaseField]
    public WorkflowStepActionCollection ActionsAfterReject
    {
      get { return _actionsAfterReject; }
      set
      {
        // This follows the same rule as ActionsAfterProceed: replacing the collection notifies
        // AreActionsValid, while editing its contents does not pass through here.
        if (Equals(_actionsAfterReject, value)) return;
        _actionsAfterReject = value;
        NotifyOfPropertyChange("AreActionsValid");
        NotifyOfPropertyChange();
      }
    }

    [DatabaseField]
    [JsonProperty("StatusRejectId")]
    [Norrorel.Framework.Attributes.FieldToken("Field_Status")]
    public int? StatusAfterRejectId
    {
      get { return _statusAfterRejectId; }
      set
      {
        if (_statusAfterRejectId == value) return;
        _statusAfterRejectId = value;
        NotifyOfPropertyChange("StatusAfterReject");
        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public ListStatus StatusAfterReject
    {
      // Resolved from StatusAfterRejectId on every read, so the id setter notifies this property
      // by name.
      get { return GetListObject<ListStatus>(StatusAfterRejectId, true); }
    }

    [DatabaseField]
    [JsonProperty("AfterRejectOption")]
    [EnumNameField("AfterRejectOption")]
    public string AfterRejectOptionName
    {
      get { return _afterRejectOptionName; }
      set
      {
        if (string.Equals(_afterRejectOptionName, value)) return;
        _afterRejectOptionName = value;
        // AfterRejectOption is looked up from this name on each read, so it is notified together
        // with the name.
        NotifyOfPropertyChange("AfterRejectOption");
        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public WorkflowChangeStatusToOption AfterRejectOption
    {
      get { return WorkflowChangeStatusToOption.GetByName(AfterRejectOptionName); }
    }
    
    [DatabaseField]
    [JsonProperty("ComplianceFramework")]
    [Norrorel.Framework.Attributes.FieldToken("Field_ComplianceFramework")]
    public int? ProceedComplianceFrameworkId
    {
      get { return _proceedComplianceFrameworkId; }
      set
      {
        if (_proceedComplianceFrameworkId == value) return;
        _proceedComplianceFrameworkId = value;
        NotifyOfPropertyChange("ProceedComplianceFramework");
        NotifyOfPropertyChange();
      }
    }
    
    [JsonIgnore]
    public ListComplianceFramework ProceedComplianceFramework
    {
      // Resolved from ProceedComplianceFrameworkId on every read; the id setter notifies it.
      get { return GetListObject<ListComplianceFramework>(ProceedComplianceFrameworkId, true); }
    }
    #endregion
  }
}
