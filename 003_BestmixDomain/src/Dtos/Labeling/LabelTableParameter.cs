/*
 * Describes one table parameter of a label: its id, code, localized description, its parameter
 * definitions and the cells of the table. Setters store and notify only on a changed value, and a
 * change of ParameterId also signals DomainKey.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Labeling;

/// <summary>
/// Its properties carry no JsonProperty attributes, so Newtonsoft.Json uses the full property
/// names, unlike the other labeling types here.
/// </summary>
public class LabelTableParameter : OverwritableObject, IHasDomainKey, IMetaModelObject
{
    public LabelTableParameter()
    {

    }

    [DomainKeyField(1)]
    public int ParameterId
    {
        get => _parameterId;
        set
        {
            if (_parameterId == value)
                return;

            _parameterId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange();
        }
    }

    public string ParameterCode
    {
        get => _parameterCode;
        set
        {
            if (Equals(_parameterCode, value))
                return;

            _parameterCode = value;
            NotifyOfPropertyChange();
        }
    }

    public LabelLocaleValues? ParameterDescription
    {
        get => _parameterDescription;
        set
        {
            if (Equals(_parameterDescription, value))
                return;

            _parameterDescription = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Assigning the same collection instance again raises nothing, and items added to the current
    /// collection never pass through this setter. Both collections stay null until assigned,
    /// because the constructor sets nothing.
    /// </summary>
    public LabelTableParameterParameterCollection Parameters
    {
        get => _parameters;
        set
        {
            if (Equals(_parameters, value))
                return;

            _parameters = value;
            NotifyOfPropertyChange();
        }
    }

    public LabelTableParameterCellCollection Cells
    {
        get => _cells;
        set
        {
            if (Equals(_cells, value))
                return;

            _cells = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Built from ParameterId only, matching its DomainKeyField(1).
    /// </summary>
    [JsonIgnore] public string DomainKey => CreateDomainKey(ParameterId);

    private int _parameterId;
    private string _parameterCode;
    private LabelLocaleValues? _parameterDescription;
    private LabelTableParameterParameterCollection _parameters;
    private LabelTableParameterCellCollection _cells;
}
