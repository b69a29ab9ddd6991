/*
 * Holds a single blob of workflow settings: a workflow step name, a set of approval role ids, two
 * flags and an optional final status id, each serialized under a short JSON key. The stored name
 * and ids are resolved into enum and list objects by read-only properties on every get. Setters
 * return early on equal values and otherwise notify the stored property together with the derived
 * properties that read it. SetApprovalRoles swaps the id set inside the existing role collection
 * instead of replacing the collection.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
  public class WorkflowSettings : Norrorel.Framework.Blobs.BlobObject
  {
    #region Fields

    private string _emailWorkflowStepName;
    /// <summary>
    /// EmailNotificationRoles casts this collection's list objects to ListApprovalRole, so the
    /// domain type given here has to match that cast.
    /// </summary>
    private BlockingEntityIdBlobCollection _emailNotificationRoleIds = new BlockingEntityIdBlobCollection(BestmixDomainType.ApprovalRole);
    private bool _askReasonForChange;
    private bool _changeSubRecipeStatus;
    private int? _finalStepStatusId;

    #endregion

    #region Properties

    /// <summary>
    /// Always 1, so every instance of this class has the same domain key.
    /// </summary>
    [JsonIgnore]
    [DomainKeyField(1)]
    public int DomainKey
    {
      get { return 1; }
    }

    [JsonProperty("EWS")]
    [Norrorel.Framework.Attributes.DatabaseField]
    [Norrorel.Framework.Attributes.FieldToken("Field_SendEmailToRoleUsersOf")]
    [EnumNameField("EmailWorkFlowStep")]
    public string EmailWorkflowStepName
    {
      get { return _emailWorkflowStepName; }
      set
      {
        if (string.Equals(_emailWorkflowStepName, value)) return;
        _emailWorkflowStepName = value;
        // EmailWorkFlowStep is looked up from this name on every read, so it is notified too.
        NotifyOfPropertyChange("EmailWorkFlowStep");
        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public BestmixWorkflowStep EmailWorkFlowStep
    {
      get { return BestmixWorkflowStep.GetByName(EmailWorkflowStepName); }
    }

    [JsonProperty("ARFC")]
    [Norrorel.Framework.Attributes.FieldToken("Field_AuditTrailAskReasonForChange")]
    [Norrorel.Framework.Attributes.DatabaseField]
    public bool AskReasonForChange
    {
      get { return _askReasonForChange; }
      set
      {
        if (_askReasonForChange == value) return;
        _askReasonForChange = value;
        NotifyOfPropertyChange();
      }
    }

    [JsonProperty("CSRS")]
    [Norrorel.Framework.Attributes.FieldToken("Field_ChangeStatusSubRecipesWithoutWorkflow")]
    [Norrorel.Framework.Attributes.DatabaseField]
    public bool ChangeSubRecipeStatus
    {
      get { return _changeSubRecipeStatus; }
      set
      {
        if (_changeSubRecipeStatus == value) return;
        _changeSubRecipeStatus = value;
        NotifyOfPropertyChange();
      }
    }

    [JsonProperty("FSS")]
    [Norrorel.Framework.Attributes.FieldToken("Field_FinalStep")]
    [Norrorel.Framework.Attributes.DatabaseField]
    public int? FinalStepStatusId
    {
      get { return _finalStepStatusId; }
      set
      {
        if (_finalStepStatusId == value) return;
        _finalStepStatusId = value;
        // FinalStepStatus is resolved from this id on each read and needs its own notification.
        NotifyOfPropertyChange("FinalStepStatus");
        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public ListStatus FinalStepStatus
    {
      get { return GetListObject<ListStatus>(FinalStepStatusId, true); }
    }

    [JsonProperty("ENRI")]
    [Norrorel.Framework.Attributes.FieldToken("Field_RolesForEmailNotification")]
    [Norrorel.Framework.Attributes.DatabaseField]
    public BlockingEntityIdBlobCollection EmailNotificationRoleIds
    {
      get { return _emailNotificationRoleIds; }
      set
      {
        // This compares references, so assigning another collection with the same ids still counts
        // as a change.
        if (Equals(_emailNotificationRoleIds, value)) return;
        _emailNotificationRoleIds = value;
        NotifyOfPropertyChange("EmailNotificationRoles");
        NotifyOfPropertyChange("EmailNotificationRoleDisplayValue");
        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public System.Collections.Generic.List<ListApprovalRole> EmailNotificationRoles
    {
      // Builds a new list on each read, so adding to the returned list leaves the stored ids
      // unchanged.
      get { return new System.Collections.Generic.List<ListApprovalRole>(((System.Collections.IEnumerable)EmailNotificationRoleIds.ListObjects).Cast<ListApprovalRole>()); }
    }

    [JsonIgnore]
    public string EmailNotificationRoleDisplayValue
    {
      // For example, roles described "A" and "B" give "A, B"; with no roles the result is an empty
      // string.
      get { return string.Join(", ", EmailNotificationRoles.Select(x => x.DescriptionOrNoDescription)); }
    }

    public void SetApprovalRoles(IEnumerable<int> approvalRoleIds)
    {
      // When IsNullOrEmpty holds, an empty array is used instead, so Distinct never runs on null
      // and the role set is cleared.
      if (approvalRoleIds.IsNullOrEmpty()) approvalRoleIds = new int[0];

      // Drops duplicates, so {3, 3, 5} is stored as {3, 5}. Because the ids are set on the
      // existing collection, the EmailNotificationRoleIds setter does not run, and this method
      // notifies only EmailNotificationRoles.
      EmailNotificationRoleIds.EntityIds = new Norrorel.Framework.Core.NorrorelObservableCollection<int>(approvalRoleIds.Distinct());
      NotifyOfPropertyChange("EmailNotificationRoles");
    }

    #endregion
  }
}
