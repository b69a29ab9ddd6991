/*
 * Preview settings holding a declaration set, an optional alternative set and a chosen list of
 * parameters. The parameter ids live in an EntityIdBlobCollection that the constructor creates.
 * Parameters reads the resolved list objects from that collection on each access. SetParameters
 * edits the collection in place instead of replacing it, so it raises the Parameters notice
 * itself.
 */
#nullable enable
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs.Labels;

public class PreviewSettingsComposition : PreviewSettingsBase
{
    private int _declarationSetId;
    private int? _alternativeSetId;
    private EntityIdBlobCollection _parameterIds;

    public PreviewSettingsComposition()
    {
        // Created empty up front, so on a newly constructed instance ParameterIds is not null for
        // Parameters or SetParameters.
        ParameterIds = new(Bestmix.Domain.DomainTypes.BestmixDomainType.Parameter, Array.Empty<int>());
    }

    [DatabaseField]
    [JsonProperty("DeclarationSetId")]
    public int DeclarationSetId
    {
        get => _declarationSetId;
        set
        {
            if (_declarationSetId == value)
            {
                return;
            }

            _declarationSetId = value;
            NotifyOfPropertyChange(nameof(DeclarationSet));
            NotifyOfPropertyChange(nameof(Declaration));
            NotifyOfPropertyChange(nameof(DeclarationSetId));
        }
    }

    [JsonIgnore]
    [FieldToken("Field_DeclarationSet")]
    public ListDeclarationSet DeclarationSet => GetListObject<ListDeclarationSet>(DeclarationSetId);

    [DatabaseField]
    [JsonProperty("AlternativeSetId")]
    public int? AlternativeSetId
    {
        get => _alternativeSetId;
        set
        {
            if (_alternativeSetId == value)
            {
                return;
            }

            _alternativeSetId = value;
            NotifyOfPropertyChange(nameof(AlternativeSet));
            NotifyOfPropertyChange(nameof(Declaration));
            NotifyOfPropertyChange(nameof(AlternativeSetId));
        }
    }

    [JsonIgnore]
    [FieldToken("Field_AlternativeSet")]
    public ListAlternativeSet? AlternativeSet => GetListObject<ListAlternativeSet>(AlternativeSetId);

    [JsonIgnore]
    public LabelDeclaration Declaration => new(DeclarationSetId, AlternativeSetId);

    [DatabaseField]
    [JsonProperty("PIds")]
    public EntityIdBlobCollection ParameterIds
    {
        get => _parameterIds;
        set
        {
            // Reference comparison: only assigning a different collection instance raises notices.
            if (_parameterIds == value)
            {
                return;
            }

            _parameterIds = value;
            NotifyOfPropertyChange(nameof(Parameters));
            NotifyOfPropertyChange(nameof(ParameterIds));
        }
    }

    [JsonIgnore]
    public List<ListParameter> Parameters => new(ParameterIds.ListObjects?.Cast<ListParameter>() ?? Enumerable.Empty<ListParameter>());

    public void SetParameters(IEnumerable<int> parameterIds)
    {
        // Input that the IsNullOrEmpty check catches is replaced by an empty sequence, which
        // clears the selection.
        if (parameterIds.IsNullOrEmpty())
        {
            parameterIds = Enumerable.Empty<int>();
        }

        // Duplicates are dropped in order of first appearance, e.g. {3, 5, 3} stores {3, 5}.
        // Because this bypasses the ParameterIds setter, the notice below is needed.
        ParameterIds.EntityIds = new(parameterIds.Distinct());
        NotifyOfPropertyChange(nameof(Parameters));
    }
}
