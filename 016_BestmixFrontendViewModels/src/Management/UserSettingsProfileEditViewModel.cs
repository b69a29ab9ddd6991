/*
 * Edits a user settings profile. The header form gets a Public checkbox. After the entity opens,
 * its control and data setting lists are each wrapped in UserSettingRow objects and shown in a
 * separate grid. Each grid's context menu removes the selected rows from both the grid's row
 * collection and the profile's setting collection. Tab validation reports fields only for the
 * general tab, taken from the header form.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;

namespace Bestmix.Frontend.ViewModels.Management;

/// <summary>
/// Grid row that wraps a UserSettingValue. Key and Value read and write straight through to the
/// wrapped setting, so grid edits change the profile entity. Category is computed once from the key
/// in the constructor and is not recomputed if Key is edited later.
/// </summary>
public class UserSettingRow
{
    public UserSettingRow(UserSettingValue userSetting)
    {
        UserSetting = userSetting;
        Category = UserSettingsProfileHelper.GetCategory(UserSetting.Key).DisplayValue;
    }

    public UserSettingValue UserSetting { get; }

    public string Category { get; }

    public string Key
    {
        get { return UserSetting.Key; }
        set { UserSetting.Key = value; }
    }

    public string Value
    {
        get { return UserSetting.Value; }
        set { UserSetting.Value = value; }
    }
}

public class UserSettingsProfileEditViewModel : EditViewModelBase<UserSettingsProfile>, IHasTabIndexValidation
{
    /// <summary>
    /// Ten error flags, indexed by tab. GetFieldsOnTab reports fields only for index 0.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];
    private INorrorelGridContext<UserSettingRow> _controlGridContext;

    public INorrorelGridContext<UserSettingRow> ControlGridContext
    {
        get { return _controlGridContext; }
        set
        {
            // The equality guard skips PropertyChanged when the same context is assigned again.
            // The DataGridContext setter follows the same pattern.
            if (Equals(_controlGridContext, value)) return;
            
            _controlGridContext = value;
            OnPropertyChanged(nameof(ControlGridContext));
        }
    }

    private INorrorelGridContext<UserSettingRow> _dataGridContext;

    public INorrorelGridContext<UserSettingRow> DataGridContext
    {
        get { return _dataGridContext; }
        set
        {
            if (Equals(_dataGridContext, value)) return;
            
            _dataGridContext = value;
            OnPropertyChanged(nameof(DataGridContext));
        }
    }

    #region TabIndexes

    private const int TabIndexGeneral = 0;

    private int _selectedTabIndex;

    public int SelectedTabIndex
    {
        get { return _selectedTabIndex; }
        set
        {
            if (_selectedTabIndex == value) return;
            
            _selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    /// <summary>
    /// This is re-evaluated on each read, and it raises no PropertyChanged of its own.
    /// </summary>
    public bool IsUserSettingsTabVisible =>
        Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission
            .UserSettingsProfile_TabUserSettings);

    #endregion


    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<UserSettingsProfile> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);

        formContext.AddFieldCheckBox(NorrorelTranslateToken.Field_Public, x => x.Public);
    }

    /// <summary>
    /// The grids are built only after the base open completes, because they read the setting
    /// collections of Entity. Each opening replaces both contexts with new ones.
    /// </summary>
    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();
        ControlGridContext = CreateUserSettingGridContext(Entity.ControlUserSettings);
        DataGridContext = CreateUserSettingGridContext(Entity.DataUserSettings);
    }


    #region Custom grid

    /// <summary>
    /// Columns use star widths 1:2:5, so Category, Key and Value get 1/8, 2/8 and 5/8 of the width.
    /// The rows are copied from userSettings once, so items added to userSettings later are not
    /// mirrored into the grid.
    /// </summary>
    private INorrorelGridContext<UserSettingRow> CreateUserSettingGridContext(NorrorelObservableCollection<UserSettingValue> userSettings)
    {
        var gridContext = new NorrorelGridContext<UserSettingRow>();
        gridContext.AddFieldLabel(BestmixToken.Uilabel_Category, x => x.Category)
            .WithWidthInStars(1);
            
        gridContext.AddFieldText(BestmixToken.Uilabel_Key, x => x.Key)
            .WithWidthInStars(2);
            
        gridContext.AddFieldText(BestmixToken.Uilabel_Value, x => x.Value)
            .WithWidthInStars(5);

        var userSettingRows = new NorrorelObservableCollection<UserSettingRow>();
        userSettingRows.AddRange(userSettings.Select(x => new UserSettingRow(x)));
            
        gridContext.Items = userSettingRows;
            
        // The command closes over this grid's own settings collection, rows and context. As a
        // result, the control grid and the data grid each delete only from their own lists.
        gridContext.ContextMenuItems = new NorrorelMenuItemCollection(
            new NorrorelMenuButton(BestmixToken.Button_RemoveSetting, NorrorelImage.Delete,
                    CommandBuilder.Create(() =>
                        RemoveSelectedSettings(userSettings, userSettingRows, gridContext)), () => true, false)
        );

        return gridContext;
    }

    /// <summary>
    /// Removal follows the grid's current selection. The backing settings are removed first, found
    /// through each row's wrapped UserSetting, and then the rows themselves, which keeps both
    /// collections in step.
    /// </summary>
    private void RemoveSelectedSettings(NorrorelObservableCollection<UserSettingValue> userSettings,
        NorrorelObservableCollection<UserSettingRow> boundItems, NorrorelGridContext<UserSettingRow> gridContext)
    {
        userSettings.RemoveRange(gridContext.SelectedItems.Select(x => x.UserSetting));
        boundItems.RemoveRange(gridContext.SelectedItems);
    }

    #endregion

    /// <summary>
    /// Tab 0 returns the fields bound in the header form. Every other index returns an empty list.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        return tabIndex switch
        {
            TabIndexGeneral => TabValidator.GetBoundFields(HeaderFormContext),
            _ => new List<string>()
        };
    }
}
