/*
 * List object with a code, a multi-language description and an extended description. DisplayValue
 * is built as the code, then " - ", then the description text, so the code and description setters
 * also notify DisplayValue and the text views derived from them. After deserialization, a null or
 * empty description is replaced by MultiLanguageTextDto.Empty so that the text properties have a
 * value to read. The explicit interface members expose the same two values through their read-only
 * interfaces.
 */
using System;
using System.Runtime.Serialization;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Utilities;
using Newtonsoft.Json;

namespace Norrorel.Framework.ListObjects;

public abstract class ListObjectWithCodeDesc<T> : ListObject<T>, IHasCode, IListObjectWithCodeDesc, IHasDescription, IHasExtendedDescription
{
    private string _code;
    private MultiLanguageTextDto _description;
    private MultiLanguageTextDto _extendedDescription;

    public virtual string Code
    {
        get => _code;
        set
        {
            if (string.Equals(_code, value, StringComparison.Ordinal))
            {
                return;
            }

            _code = value;
            // DisplayValue begins with Code, so it changes with it.
            NotifyOfPropertyChange(nameof(DisplayValue));
            NotifyOfPropertyChange(nameof(Code));
        }
    }

    public virtual MultiLanguageTextDto Description
    {
        get => _description;
        set
        {
            if (Equals(_description, value))
            {
                return;
            }

            _description = value;
            NotifyOfPropertyChange(nameof(DescriptionText));
            NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
            NotifyOfPropertyChange(nameof(DescriptionOrNoDescriptionWithoutWhitespaces));
            NotifyOfPropertyChange(nameof(DisplayValue));
            // The explicit IHasDescription.Description below returns this same value, so its fully
            // qualified name is notified too.
            NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDescription.Description");
            NotifyOfPropertyChange(nameof(Description));
        }
    }

    public virtual MultiLanguageTextDto ExtendedDescription
    {
        get => _extendedDescription;
        set
        {
            if (Equals(_extendedDescription, value))
            {
                return;
            }

            _extendedDescription = value;
            NotifyOfPropertyChange(nameof(ExtendedDescriptionText));
            // The explicit IHasExtendedDescription implementation shares this value, so it is
            // notified under its qualified name.
            NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasExtendedDescription.ExtendedDescription");
            NotifyOfPropertyChange(nameof(ExtendedDescription));
        }
    }

    [OnDeserialized]
    internal void OnDeserializedMethod(StreamingContext context)
    {
        if (Description == null || Description.IsEmpty())
        {
            Description = MultiLanguageTextDto.Empty;
        }

        if (ExtendedDescription == null || ExtendedDescription.IsEmpty())
        {
            ExtendedDescription = MultiLanguageTextDto.Empty;
        }
    }

    [JsonIgnore]
    public string DescriptionText => Description.GetCurrentDataLanguageText();

    [JsonIgnore]
    public string ExtendedDescriptionText => ExtendedDescription.GetCurrentDataLanguageText();

    public void SetCachedDescriptions(string description)
    {
        // Both fields get the same text, each in its own new instance.
        Description = new MultiLanguageTextDto(description);
        ExtendedDescription = new MultiLanguageTextDto(description);
    }

    [JsonIgnore]
    public virtual string DescriptionOrNoDescription
        => DescriptionText.DescriptionOrNoDescription();

    /// <summary>
    /// Return the description of a listobject with all the rich text tags removed. Usefull for displaying description where all the whitespaces are removed,
    /// e.g. a datagrid
    /// </summary>
    [JsonIgnore]
    public virtual string DescriptionOrNoDescriptionWithoutWhitespaces
        => DescriptionText.DescriptionOrNoDescriptionWithoutWhiteSpaces();

    [JsonIgnore]
    public override string DisplayValue => Code + " - " + RichTextParser.WithoutCustomFormatTags(DescriptionText.DescriptionOrNoDescription());

    #region Interface Implementations

    /// <summary>Returns the description of current language (of the user). Might throw nullref exception. Will try english if current language is empty.</summary>
    [JsonIgnore]
    IMultiLanguageTextRead IHasDescription.Description => Description;

    /// <summary>Returns the extended description of current language (of the user). Might throw nullref exception. Will try english if current language is empty.</summary>
    [JsonIgnore]
    IMultiLanguageTextRead IHasExtendedDescription.ExtendedDescription => ExtendedDescription;

    #endregion
}
