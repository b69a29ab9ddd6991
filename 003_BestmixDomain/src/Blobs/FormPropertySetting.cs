/*
 * Holds one user-editable form setting for a single property, keyed by that property's name, with
 * flags for visibility in new and edit forms and for user-made mandatory status. Each setter
 * returns early on an unchanged value and otherwise raises a change notification, so repeated
 * assignments stay silent.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs;

public class FormPropertySetting : BlobValue
{
    private string propertyName;
    private bool isVisibleNew;
    private bool isVisibleEdit;
    private bool isUserMandatory;

    /// <summary>
    /// The key uses PropertyName alone, which is what lets FormPropertySettingCollection find a
    /// setting by a form field key's Name.
    /// </summary>
    public override string DomainKey => CreateDomainKey(PropertyName);

    [DomainKeyField(1), DatabaseField, RequiredField, JsonProperty("PN")]
    public string PropertyName
    {
        get => propertyName;
        set
        {
            if (string.Equals(propertyName, value))
                return;
            propertyName = value;

            // DomainKey is derived from the name, so listeners of the key are told as well as
            // listeners of PropertyName.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange();
        }
    }

    [DatabaseField, JsonProperty("IV")]
    public bool IsVisibleNew
    {
        get => isVisibleNew;
        set
        {
            if (isVisibleNew == value)
                return;
            isVisibleNew = value;
            NotifyOfPropertyChange();
        }
    }

    [DatabaseField, JsonProperty("IVE")]
    public bool IsVisibleEdit
    {
        get => isVisibleEdit;
        set
        {
            if (isVisibleEdit == value)
                return;
            isVisibleEdit = value;
            NotifyOfPropertyChange();
        }
    }

    [DatabaseField, JsonProperty("IUM")]
    public bool IsUserMandatory
    {
        get => isUserMandatory;
        set
        {
            if (isUserMandatory == value)
                return;
            isUserMandatory = value;
            NotifyOfPropertyChange();
        }
    }
}
