/*
 * View model for a filter-editor dialog that holds a predicate string and the query fields it may
 * use, and on confirm passes the edited predicate back through a callback. Its window size is
 * stored under the filter editor setting key.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Norrorel.Framework.Frontend.ViewModels.CommonDialogs;


public class FilterEditorDialogViewModel : DialogViewModelBase, ICanCancel, ICanConfirm
{
    public NorrorelDynamicQueryFieldCollection DynamicQueryFields
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged(nameof(DynamicQueryFields));
        }
    }

    public string LinqPredicate
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged(nameof(LinqPredicate));
        }
    }

    public Func<string, string> SetValue
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged(nameof(SetValue));
        }
    }

    public override NorrorelTranslateToken DisplayToken { get; }


    public FilterEditorDialogViewModel(NorrorelTranslateToken token, string filter, NorrorelDynamicQueryFieldCollection fields, Func<string, string> setValue)
    {
        DisplayToken = token;
        LinqPredicate = filter;
        DynamicQueryFields = fields;
        SetValue = setValue;

        // Width 800 and height 600 are passed as the defaults for the stored window setting.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.FilterEditor_Dialog, 800, 600);
    }

    public override async Task<bool> Confirm()
    {
        // The callback's return value is discarded, a null SetValue would throw here, and Confirm
        // always reports success.
        SetValue(LinqPredicate);
        await Task.FromResult(true);
        return true;
    }
}
