/*
 * Adds a nullable ParameterPosition to a layout column order and makes it the domain key. Changing
 * the position notifies both the position and DomainKey.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels;

public class ParameterLayoutComponentColumnOrder : LayoutComponentColumnOrder, IHasDomainKey
{
    private int? _parameterPosition;

    /// <summary>
    /// Derived from ParameterPosition, so it is left out of JSON and is rebuilt from the position
    /// after loading.
    /// </summary>
    [JsonIgnore]
    public string DomainKey => CreateDomainKey(ParameterPosition);

    [DatabaseField]
    [DomainKeyField(1)]
    public int? ParameterPosition
    {
        get => _parameterPosition;
        set
        {
            if (_parameterPosition == value)
            {
                return;
            }

            _parameterPosition = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(ParameterPosition));
        }
    }
}
