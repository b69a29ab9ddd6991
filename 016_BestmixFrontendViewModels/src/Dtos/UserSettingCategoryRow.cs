/*
 * A selectable row wrapping a user setting category. Name and token are read from the wrapped
 * category, and only IsSelected can change.
 */
using Norrorel.Framework.NorrorelEnums;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Dtos;

[AddINotifyPropertyChangedInterface]
public class UserSettingCategoryRow(NorrorelUserSettingCategory category)
{
    private readonly NorrorelUserSettingCategory _category = category;

    public bool IsSelected { get; set; }
    public string Category => _category.Name;
    public NorrorelTranslateToken DisplayToken => _category.TranslateToken;
}
