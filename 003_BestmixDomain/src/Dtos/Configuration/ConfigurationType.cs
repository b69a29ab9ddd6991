/*
 * Holds a configuration type's composed name, type name and main name, up to four further type
 * names, a custom name and a livestock-feeding flag. Each is exposed as a property whose setter
 * stores the value and raises a change notification through the base class only when the value
 * actually changes.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Configuration;

/// <summary>
/// Sealed, so these setters cannot be overridden and the notify-on-change pattern stays as written.
/// </summary>
public sealed class ConfigurationType : OverwritableObject
{
    /// <summary>
    /// Fields start as null despite the null! marker, and Type2Name through CustomTypeName can stay
    /// null because their constructor parameters default to null.
    /// </summary>
    private string configurationComposedTypeName = null!;
    private string configurationTypeName = null!;
    private string mainTypeName = null!;
    private string type2Name = null!;
    private string type3Name = null!;
    private string type4Name = null!;
    private string type5Name = null!;
    private string customTypeName = null!;
    private bool isTypeFeedingLivestock;

    /// <summary>
    /// Assigns through the property setters rather than the fields, so each argument that differs
    /// from the initial null raises NotifyOfPropertyChange during construction, while null
    /// arguments return early and raise nothing.
    /// </summary>
    public ConfigurationType(
        string configurationComposedTypeName,
        string configurationTypeName,
        string mainTypeName,
        string type2Name = null,
        string type3Name = null,
        string type4Name = null,
        string type5Name = null,
        string customName = null,
        bool isTypeFeedingLivestock = false)
    {
        ConfigurationComposedTypeName = configurationComposedTypeName;
        ConfigurationTypeName = configurationTypeName;
        MainTypeName = mainTypeName;
        Type2Name = type2Name;
        Type3Name = type3Name;
        Type4Name = type4Name;
        Type5Name = type5Name;
        CustomTypeName = customName;
        IsTypeFeedingLivestock = isTypeFeedingLivestock;
    }

    public string ConfigurationComposedTypeName
    {
        get => configurationComposedTypeName;
        set
        {
            // Ordinal comparison treats strings that differ only in case as different, so changing
            // "Feed" to "feed" still stores and notifies; equal values, including two nulls, skip
            // both.
            if (string.Equals(configurationComposedTypeName, value, StringComparison.Ordinal)) return;
            configurationComposedTypeName = value;
            // The field is updated before the notification, so handlers that read the property see
            // the new value.
            NotifyOfPropertyChange(nameof(ConfigurationComposedTypeName));
        }
    }

    public string ConfigurationTypeName
    {
        get => configurationTypeName;
        set
        {
            if (string.Equals(configurationTypeName, value, StringComparison.Ordinal)) return;
            configurationTypeName = value;
            NotifyOfPropertyChange(nameof(ConfigurationTypeName));
        }
    }

    public string MainTypeName
    {
        get => mainTypeName;
        set
        {
            if (string.Equals(mainTypeName, value, StringComparison.Ordinal)) return;
            mainTypeName = value;
            NotifyOfPropertyChange(nameof(MainTypeName));
        }
    }

    public string Type2Name
    {
        get => type2Name;
        set
        {
            if (string.Equals(type2Name, value, StringComparison.Ordinal)) return;
            type2Name = value;
            NotifyOfPropertyChange(nameof(Type2Name));
        }
    }

    public string Type3Name
    {
        get => type3Name;
        set
        {
            if (string.Equals(type3Name, value, StringComparison.Ordinal)) return;
            type3Name = value;
            NotifyOfPropertyChange(nameof(Type3Name));
        }
    }

    public string Type4Name
    {
        get => type4Name;
        set
        {
            if (string.Equals(type4Name, value, StringComparison.Ordinal)) return;
            type4Name = value;
            NotifyOfPropertyChange(nameof(Type4Name));
        }
    }

    public string Type5Name
    {
        get => type5Name;
        set
        {
            if (string.Equals(type5Name, value, StringComparison.Ordinal)) return;
            type5Name = value;
            NotifyOfPropertyChange(nameof(Type5Name));
        }
    }

    public string CustomTypeName
    {
        get => customTypeName;
        set
        {
            if (string.Equals(customTypeName, value, StringComparison.Ordinal)) return;
            customTypeName = value;
            NotifyOfPropertyChange(nameof(CustomTypeName));
        }
    }

    public bool IsTypeFeedingLivestock
    {
        get => isTypeFeedingLivestock;
        set
        {
            // Setting false on an instance built with the default false returns here and raises no
            // notification.
            if (isTypeFeedingLivestock == value) return;
            isTypeFeedingLivestock = value;
            NotifyOfPropertyChange(nameof(IsTypeFeedingLivestock));
        }
    }
}
