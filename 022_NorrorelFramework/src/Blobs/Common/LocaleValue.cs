/*
 * Holds one text for one language id and raises change notifications when either changes. A text
 * change also invokes the NotifyParent callback, so an owning object can react to edits. The
 * language id alone makes up the domain key and resolves the Language lookup.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Newtonsoft.Json;

namespace Norrorel.Framework.Blobs.Common;

[Serializable]
public class LocaleValue : BlobValue, IHasLanguageId, ICloneable
{
    private int _languageId;

    [Browsable(false)]
    [JsonProperty("Id")]
    [DomainKeyField(1)]
    [RequiredField]
    [DatabaseField]
    public int LanguageId
    {
        get => _languageId;
        // Notifications are raised only on a real change. Language and DomainKey are both derived
        // from the id, so they are notified along with it.
        set
        {
            if (_languageId == value)
            {
                return;
            }

            _languageId = value;
            NotifyOfPropertyChange("Language");
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("LanguageId");
        }
    }

    [JsonIgnore]
    public IDataLanguage Language => GetListObject(NorrorelDomainType.GetByName(Constants.DATALANGUAGEDOMAINTYPENAME).ListObjectType, LanguageId) as IDataLanguage;
    private string _text;
    [JsonProperty("T")]
    [DatabaseField]
    public string Text
    {
        get => _text;
        set
        {
            // The comparison is ordinal and case-sensitive, so a change in casing still counts as
            // an edit and notifies.
            if (string.Equals(_text, value, StringComparison.Ordinal))
            {
                return;
            }

            _text = value;
            NotifyOfPropertyChange("Text");
            // The callback defaults to a no-op, so the constructors can set Text before any owner
            // attaches.
            NotifyParent();
        }
    }

    private Action _notifyParent = () => { };

    [JsonIgnore]
    public Action NotifyParent
    {
        get => _notifyParent;
        set
        {
            if (Equals(_notifyParent, value))
            {
                return;
            }

            _notifyParent = value;
            NotifyOfPropertyChange("NotifyParent");
        }
    }

    /// <summary>
    /// A language id of -1 marks the empty value, apart from the default constructor's 0.
    /// </summary>
    public static LocaleValue Empty = new LocaleValue(-1, string.Empty);

    public LocaleValue() : this(0, "")
    {
    }

    public LocaleValue(int id, string text = "")
    {
        LanguageId = id;
        Text = text;
    }

    public LocaleValue(LocaleValue l)
        : this(l.LanguageId, l.Text)
    {
    }

    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(LanguageId);

    /// <summary>
    /// Only the id and text are copied. The copy gets the default no-op NotifyParent, so edits to
    /// it do not reach the original's owner.
    /// </summary>
    public LocaleValue Clone()
    {
        return new LocaleValue { LanguageId = LanguageId, Text = Text };
    }

    object ICloneable.Clone()
    {
        return Clone();
    }

    /// <summary>
    /// For example, (2, "a") and (2, "b") hash from both fields, while DomainKey would treat them
    /// alike.
    /// </summary>
    public override int GetHashCode()
    {
        return (LanguageId, Text).GetHashCode();
    }
}
