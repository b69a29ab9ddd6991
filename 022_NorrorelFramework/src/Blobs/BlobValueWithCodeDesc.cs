/*
 * Blob entry identified by a code that carries a multilingual description and an extended
 * description. Its display text joins the code and the description, and its domain key is built
 * from the code. Each description text keeps a NotifyParent callback to this object. Edits inside
 * a text object are therefore reported as changes of the owning property and of the values derived
 * from it.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Norrorel.Framework.Blobs;

public class BlobValueWithCodeDesc : BlobValue
{
    public BlobValueWithCodeDesc()
    {
        //default constructor
    }
    public BlobValueWithCodeDesc(string code, string? defaultDescription = null, string? defaultExtendedDescription = null)
    {
        // Both texts are created even when the defaults are null, so entries built with this
        // constructor never start with a null description. The parameterless constructor leaves
        // both texts null.
        Code = code;
        Description = new MultiLanguageText(defaultDescription);
        ExtendedDescription = new MultiLanguageText(defaultExtendedDescription);
    }
    
    private MultiLanguageText? _description;
    private MultiLanguageText? _extendedDescription;
    private string _code;

    [DomainKeyField(1)]
    [JsonProperty(PropertyName ="C")]
    [ReportProperty(nameof(Code), ReportPropertyAttribute.ShowReportProperty.AllAreas)]
    [DatabaseField]
    public string? Code
    {
        get => _code;
        set
        {
            // The comparison is ordinal, so codes that differ only in case count as a change and
            // raise notifications.
            if (string.Equals(_code, value, StringComparison.Ordinal)) return;
            _code = value;
            NotifyOfPropertyChange(nameof(DisplayValue));
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Code));
        }
    }
   
    [JsonProperty(PropertyName = "D")]
    [ReportProperty("Descripton", ReportPropertyAttribute.ShowReportProperty.AllAreas)]
    [MaxLength(100)]
    [DatabaseField]
    public MultiLanguageText Description
    {
        get
        {
            var result = _description;
            if (result != null)
            {
                // The callback is attached again on every read, so the text object reports to
                // whichever owner read it last.
                result.NotifyParent = NotifyDescriptionChanged;
            }
            return result;
        }
        set
        {
            // Uses the != operator, so assigning the same instance again raises nothing. After a
            // change, the new text is hooked up and NotifyDescriptionChanged raises the derived
            // properties, including DisplayToken.
            if (_description != value)
            {
                _description = value;
                NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(Description));
                if (value != null)
                {
                    value.NotifyParent = NotifyDescriptionChanged;
                }
                NotifyDescriptionChanged();
            }
        }              
    }

    [JsonProperty(PropertyName = "ExtD")]
    [ReportProperty("Extended descripton", ReportPropertyAttribute.ShowReportProperty.AllAreas)]
    [MaxLength(200)]
    [DatabaseField]
    public MultiLanguageText ExtendedDescription
    {
        get
        {
            var result = _extendedDescription;
            if (result != null)
            {
                result.NotifyParent = NotifyExtendedDescriptionChanged;
            }
            return result;
        }
        set
        {
            // Only ExtendedDescription is raised, because no derived property here reads the
            // extended text.
            if (_extendedDescription != value)
            {
                _extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
                if (value != null)
                {
                    value.NotifyParent = NotifyExtendedDescriptionChanged;
                }
            }
        }
    }

    [JsonIgnore]
    public string? DescriptionOrNoDescription => (Description?.Text).DescriptionOrNoDescription();

    /// <summary>
    /// Runs both from the Description setter and from the text object's NotifyParent callback.
    /// Edits made inside the text therefore refresh DisplayValue, DisplayToken and
    /// DescriptionOrNoDescription.
    /// </summary>
    protected virtual void NotifyDescriptionChanged()
    {
        NotifyOfPropertyChange(nameof(Description));
        NotifyOfPropertyChange(nameof(DisplayValue));
        NotifyOfPropertyChange(nameof(DisplayToken));
        NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
    }
    protected virtual void NotifyExtendedDescriptionChanged()
    {
        NotifyOfPropertyChange(nameof(ExtendedDescription));
    }

    /// <summary>
    /// Example: Code "A1" with description text "Red" gives "A1 - Red".
    /// </summary>
    [JsonIgnore]
    public override string DisplayValue => Code + " - " + DescriptionOrNoDescription;
    
    [JsonIgnore]
    public override string? DomainKey
    {
        get { return CreateDomainKey(Code); }
    }
}
