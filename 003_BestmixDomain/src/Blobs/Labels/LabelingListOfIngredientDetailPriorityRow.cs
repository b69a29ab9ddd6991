/*
 * Holds one priority row whose domain key is built from Id, with an optional Priority. Each setter
 * skips an unchanged value and otherwise notifies; a change of Id also notifies DomainKey.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels;

public class LabelingListOfIngredientDetailPriorityRow : OverwritableObjectWithListObjects, IMetaModelObject, IHasDomainKey
{
    private int _id;
    private int? _priority;

    public string DomainKey => CreateDomainKey(Id);

    [DomainKeyField(1)]
    [DatabaseField]
    [JsonProperty("Id")]
    public int Id
    {
        get => _id;
        set
        {
            if (_id == value)
            {
                return;
            }

            _id = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Id));
        }
    }

    [DatabaseField]
    [JsonProperty("Prio")]
    public int? Priority
    {
        get => _priority;
        set
        {
            // Null and a number compare unequal, so clearing Priority still raises the notice.
            if (_priority == value)
            {
                return;
            }

            _priority = value;
            NotifyOfPropertyChange(nameof(Priority));
        }
    }
}
