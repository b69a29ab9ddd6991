/*
 * Lists the categories under which user settings are grouped, each with default display text.
 * NorrorelUserSettingKey names these values by field name in its attributes and puts the
 * category's Name into every key it generates, so a generated key's name depends on its category.
 * Uncategorized is the fallback when no domain type or category is available.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelUserSettingCategory : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Uncategorized")]
    public static NorrorelUserSettingCategory Uncategorized;
    [DefaultTranslation("General")]
    public static NorrorelUserSettingCategory General;
    [DefaultTranslation("Dashboard")]
    public static NorrorelUserSettingCategory Dashboard;
    [DefaultTranslation("Color settings")]
    public static NorrorelUserSettingCategory ColorSettings;
    [DefaultTranslation("Layout")]
    public static NorrorelUserSettingCategory Layout;
    [DefaultTranslation("Working data set")]
    public static NorrorelUserSettingCategory WorkingDataSet;
    [DefaultTranslation("Local settings")]
    public static NorrorelUserSettingCategory LocalSettings;
    [DefaultTranslation("User")]
    public static NorrorelUserSettingCategory User;
    [DefaultTranslation("Folder")]
    public static NorrorelUserSettingCategory Folder;
    [DefaultTranslation("Data language")]
    public static NorrorelUserSettingCategory DataLanguage;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Returns null when no category has the given name.
    /// </summary>
    public static NorrorelUserSettingCategory? GetByName(string name) => GetByName<NorrorelUserSettingCategory>(name);

    public static List<NorrorelUserSettingCategory> GetAll() => GetAll<NorrorelUserSettingCategory>();
}
