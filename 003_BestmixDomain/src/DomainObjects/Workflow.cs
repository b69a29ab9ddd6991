/*
 * Models a workflow made of steps, settings, an active flag and a conditions filter. The filter is
 * stored as JSON, and its meaning depends on the workflow's sub type. It is parsed lazily through
 * a Lazy cache that SetConditionsJson replaces, so the next read of ConditionsFilter parses the
 * new JSON. For reference tracking, the workflow reports the entities named in its conditions, the
 * ordinary references found by BlobReferenceHelper, and its folder. It refuses every request to
 * remove one of these references.
 */
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.QueryDefinitions.Workflow;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Exceptions;
using System;
using System.Collections.Generic;
using Norrorel.Framework.DomainMetaModel;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects;

public class Workflow : DomainObjectWithCodeDescFolder, IHasDomainSubType<BestmixWorkflowType>, IHasCustomBlobReferences
{
    private string _domainSubTypeName;
    private int _folderId;

    private WorkflowSettings _workflowSettings;
    private WorkflowStepCollection _workflowSteps;
    private string _conditionsJson;
    private bool _isActive;

    /// <summary>
    /// Holds the parsed form of ConditionsJson. Assigning ConditionsJson through its property
    /// leaves this cache untouched, so only SetConditionsJson makes ConditionsFilter reflect new
    /// JSON.
    /// </summary>
    private Lazy<IFilter> _conditionsFilterCache;

    public Workflow()
    {
        // Parsing waits until the first read of ConditionsFilter, so it uses whatever
        // DomainSubTypeName holds at that moment.
        _conditionsFilterCache = new(DeserializeFilterBlob);
        WorkflowSteps = new WorkflowStepCollection();
    }

    #region Domain key methods

    [JsonIgnore]
    public override string DomainKey =>
        OverwritableObject.CreateDomainKey(Code);

    [JsonIgnore]
    public override string SecurityKey =>
        OverwritableObject.CreateSecurityKey(FolderId);

    #endregion

    #region Mapped properties

    [ReadOnlyForExistingEntity]
    [AlwaysAvailableField]
    [DatabaseField]
    [Browsable(false)]
    [RefMapId(48)]
    [RequiredField]
    [FieldToken("Field_Folder")]
    public override int FolderId
    {
        // This override keeps its own backing field instead of the base property. It notifies
        // SecurityKey because that key is built from FolderId.
        get => _folderId;
        set
        {
            if (_folderId == value)
                return;
            _folderId = value;
            NotifyOfPropertyChange("SecurityKey");
            NotifyOfPropertyChange("FolderId");
        }
    }

    [DatabaseField]
    [ReadOnlyForExistingEntity]
    [AlwaysAvailableField]
    [ProtectedField]
    [EnumNameField("DomainSubType")]
    [FieldToken("Field_Type")]
    [RequiredField]
    public string DomainSubTypeName
    {
        get => _domainSubTypeName;
        set
        {
            if (string.Equals(_domainSubTypeName, value, StringComparison.Ordinal))
                return;
            _domainSubTypeName = value;
            NotifyOfPropertyChange("DomainSubType");
            NotifyOfPropertyChange("DomainSubTypeName");
        }
    }

    [JsonIgnore]
    [LookupEditField(10)]
    [FieldToken("Field_Type")]
    public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

    [DatabaseField]
    [RefMapId(211)]
    public WorkflowSettings WorkflowSettings
    {
        get => _workflowSettings;
        set
        {
            if (Equals(_workflowSettings, value))
                return;
            _workflowSettings = value;
            NotifyOfPropertyChange("WorkflowSettings");
        }
    }

    [DatabaseField]
    [RefMapId(212)]
    public WorkflowStepCollection WorkflowSteps
    {
        get => _workflowSteps;
        set
        {
            if (Equals(_workflowSteps, value))
                return;
            _workflowSteps = value;
            NotifyOfPropertyChange("IsStepsValid");
            NotifyOfPropertyChange("WorkflowSteps");
        }
    }

    [JsonIgnore]
    public bool IsStepsValid => WorkflowSteps.All(x => x.AreActionsValid);

    [DatabaseField]
    [RefMapId(213)]
    public string ConditionsJson
    {
        get => _conditionsJson;
        set
        {
            if (string.Equals(_conditionsJson, value, StringComparison.Ordinal))
                return;
            _conditionsJson = value;
            NotifyOfPropertyChange("ConditionsJson");
        }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    public bool IsActive
    {
        get => _isActive;
        set
        {
            if (_isActive == value)
                return;
            _isActive = value;
            NotifyOfPropertyChange("IsActive");
        }
    }

    [JsonIgnore]
    public IFilter ConditionsFilter => _conditionsFilterCache.Value;

    public void SetConditionsJson(IFilter value)
    {
        // A filter that is not a BlobObject makes this cast throw. A null filter passes null JSON
        // on, which for a recipe workflow later parses to a new empty filter.
        SetConditionsJson(((BlobObject)value)?.ToDbJson());
    }

    //  Resets the cache, so it'll trigger a re-deserialization of the blob, when it's used next
    public void SetConditionsJson(string json)
    {
        ConditionsJson = json;
        // A fresh Lazy is needed because a Lazy keeps its first computed value. Reusing the old
        // one would keep returning the filter parsed from earlier JSON.
        _conditionsFilterCache = new(DeserializeFilterBlob);
    }

    private IFilter DeserializeFilterBlob() //  Custom deserialization based on workflow type, since we allow more than 1 berepresentation per blob type
    {
        // Only the RecipeWorkflow sub type has a filter form. Null JSON, or JSON that parses to
        // null, yields a new empty RecipeWorkflowFilter, so this branch does not return null.
        if(DomainSubTypeName == "RecipeWorkflow")
        {
            return ConditionsJson?.FromJson<RecipeWorkflowFilter>() ?? new();
        }

        return null;    //  Null is returned, if no condition filter is applicable for the workflow type
    }

    public void SetDefaultFilter() //  Should be called when creating the workflow, to initialize the ConditionsJson blob to an actual filter definition
    {
        if (DomainSubTypeName == "RecipeWorkflow")
        {
            // Goes through the IFilter overload, so the default filter is serialized with ToDbJson
            // and the cache is reset. Other sub types leave ConditionsJson as it is.
            SetConditionsJson(new RecipeWorkflowFilter(new(), RecipeCustomerSpecificFilter.All));
        }
    }

    /// <summary>
    /// Not mapped to the database; GetCustomBlobReferences refills it on each call.
    /// </summary>
    public NorrorelObservableCollection<Dtos.UsedEntity> UsedEntities
    {
        get => _usedEntities;
        set
        {
            if (Equals(_usedEntities, value))
                return;
            _usedEntities = value;
            NotifyOfPropertyChange("UsedEntities");
        }
    }

    public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
    {
        // Recomputed from the current ConditionsJson on every call, so the references match the
        // stored conditions.
        UsedEntities = FilterReferenceHelper.GetUsedEntities(this.ConditionsJson, BestmixQueryDefinitionType.RecipeWorkflowQueryDefintion.Name);

        EntityBlobReferenceCollection blobReferences = new();
        var nonBlobReferences = BlobReferenceHelper.GetBlobReferences(new List<Workflow>() { this }
            , BestmixDomainType.Workflow, null);

        // The helper gets a one-item list holding this workflow, and the first entry of its result
        // is merged.
        blobReferences.Merge(nonBlobReferences.First().Value);

        // Each domain type gets one merge, under the ConditionsJson field name. For example, type
        // A with ids 5 and 7 and type B with id 3 give two collections: A {5, 7} and B {3}.
        foreach (var grouped in UsedEntities.GroupBy(x => x.DomainTypeName))
        {
            blobReferences.Merge(new EntityBlobReferenceCollection(nameof(ConditionsJson), NorrorelDomainType.GetByName(grouped.Key), grouped.Select(x => x.Id), NorrorelForeignKeyDeleteAction.NoAction));
        }

        // Add a blocked blob reference to the FolderId
        blobReferences.Merge(new EntityBlobReferenceCollection(nameof(ConditionsJson), BestmixDomainType.Folder, [FolderId], NorrorelForeignKeyDeleteAction.NoAction));

        return blobReferences;
    }

    public int RemoveCustomBlobReference(NorrorelDomainType domainType,  int id)
    {
        // Every call throws, so none of the references reported above can be dropped through this
        // method.
        throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on Workflow");
    }

    #endregion

    private NorrorelObservableCollection<Dtos.UsedEntity> _usedEntities;
}
