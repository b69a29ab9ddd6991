using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.ComplianceFramework;

/// <summary>
/// Group node of a compliance framework filter tree; Filters holds the child entries, combined by
/// FilterLogicalOperatorName.
/// </summary>
public class ComplianceFrameworkFilterGroup : BlobObject, IFilterGroup
{
    private string eqw;

    private List<ComplianceFrameworkFilterSwitch> eqx = new List<ComplianceFrameworkFilterSwitch>();

    [DatabaseField]
	[JsonProperty]
	public string FilterLogicalOperatorName
    {
        get
        {
            return eqw;
        }
        set
        {
            if (!string.Equals(eqw, value, StringComparison.Ordinal))
            {
                eqw = value;
                NotifyOfPropertyChange("FilterLogicalOperatorName");
            }
        }
    }

    [DatabaseField]
	[JsonProperty]
	public List<ComplianceFrameworkFilterSwitch> Filters
    {
        get
        {
            return eqx;
        }
        set
        {
            // Reference comparison: replacing the list with an equal copy still raises notices,
            // and changing items inside the list raises none.
            if (!object.Equals(eqx, value))
            {
                eqx = value;
                NotifyOfPropertyChange("FiltersToUse");
                NotifyOfPropertyChange("Filters");
            }
        }
    }

    [JsonIgnore]
    public List<object> FiltersToUse => Filters.Select((ComplianceFrameworkFilterSwitch x) => x?.FiltersToUse).ToList();
}
