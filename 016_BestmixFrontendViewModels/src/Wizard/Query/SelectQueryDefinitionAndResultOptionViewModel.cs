/*
 * Drives a wizard page where the user picks how query results are shown and, for report preview,
 * which spreadsheet definition to use. The constructor restores both choices from user settings
 * into the shared query definition, which the result-settings form reads through DynamicEntity.
 * The form's selection callbacks write each change to the shared state and back to user settings,
 * and a result-type change also switches the active finisher. UpdateState, EvaluatePage and
 * OnLeave then sync the shared state, fail evaluation when report preview has no spreadsheet
 * definition, and attach a field error for that case when moving forwards.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;

namespace Bestmix.Frontend.ViewModels.Wizard.Query;

[UseViewFrom(typeof(SelectQueryDefinitionViewModel))]
public class SelectQueryDefinitionAndResultOptionViewModel : SelectQueryDefinitionViewModel
{
    /// <summary>
    /// Receives the result type's name, at start-up and on every result-type change, to pick which
    /// finish page the wizard shows.
    /// </summary>
    private readonly FindUsedInRecipeFinishPageManager _finishPageManager;
    private INorrorelFormContext _resultSettingsFormContext;
    private ISpreadsheetQueryDefinition _sharedState;
    private BestmixQueryDefinitionResultType _selectedResultType;
    /// <summary>
    /// Names of user-setting keys, not the stored values; the two properties below read and write
    /// through these keys.
    /// </summary>
    private readonly string _spreadsheetDefinitionUserSetting;
    private readonly string _resultOptionUserSetting;
    private BestmixSpreadsheetDefinitionType _bestmixSpreadsheetDefinitionType;

    public SelectQueryDefinitionAndResultOptionViewModel(FindUsedInRecipeFinishPageManager finishPageManager,
        ISpreadsheetQueryDefinition sharedState, ViewModelBase viewModelBase,
        BestmixQueryDefinitionType bestmixQueryDefinitionType,
        BestmixSpreadsheetDefinitionType bestmixSpreadsheetDefinitionType,
        ISelectConfigurationUserSettingKeys userSettingKeys, string spreadsheetDefinitionUserSettingKeyName,
        string resultOptionUserSettingKeyName) : base(sharedState, viewModelBase, bestmixQueryDefinitionType,
        userSettingKeys)
    {
        _finishPageManager = finishPageManager;
        SharedState = sharedState;
        _spreadsheetDefinitionUserSetting = spreadsheetDefinitionUserSettingKeyName;
        _resultOptionUserSetting = resultOptionUserSettingKeyName;
        // A saved name that GetByName cannot resolve, or no saved name at all, falls back to
        // SideBySide, so the page always starts with some result type.
        var resultType = BestmixQueryDefinitionResultType.GetByName(ResultOptionUserSetting) ??
                         BestmixQueryDefinitionResultType.SideBySide;
        SelectedResultType = resultType;
        SharedState.ResultType = resultType;
        // A saved spreadsheet definition id is looked up in the list-object cache and kept only if
        // the user can still read it; otherwise the shared state starts with none.
        var listSelectedSpreadsheetDefinition = SpreadsheetDefinitionUserSetting is null
            ? null : ApiClient.ListObjectCache.Get<ListSpreadsheetDefinition>(SpreadsheetDefinitionUserSetting.Value, true);
        SharedState.ListSpreadsheetDefinition = listSelectedSpreadsheetDefinition is { HasReadPermission: true }
                ? listSelectedSpreadsheetDefinition
            : null;
        BestmixSpreadsheetDefinitionType = bestmixSpreadsheetDefinitionType;
        Header = BestmixToken.UILabel_ResultSettings;
    }

    public INorrorelFormContext ResultSettingsFormContext
    {
        get => _resultSettingsFormContext;
        set
        {
            if (Equals(_resultSettingsFormContext, value))
                return;

            _resultSettingsFormContext = value;
            OnPropertyChanged();
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Settings;

    public ISpreadsheetQueryDefinition SharedState
    {
        get => _sharedState;
        set
        {
            if (Equals(_sharedState, value))
                return;

            _sharedState = value;
            OnPropertyChanged();
        }
    }

    public override bool ShowResultOptions => true;

    public BestmixQueryDefinitionResultType SelectedResultType
    {
        get => _selectedResultType;
        set
        {
            if (Equals(_selectedResultType, value))
                return;

            _selectedResultType = value;
            // The spreadsheet-definition field's visibility depends on this value, so bindings to
            // it are told to refresh as well.
            OnPropertyChanged(nameof(IsSelectSpreadsheetDefinitionVisible));
            OnPropertyChanged();
        }
    }

    public BestmixSpreadsheetDefinitionType BestmixSpreadsheetDefinitionType
    {
        get => _bestmixSpreadsheetDefinitionType;
        set
        {
            if (Equals(_bestmixSpreadsheetDefinitionType, value))
                return;

            _bestmixSpreadsheetDefinitionType = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Drives both the visibility and the required flag of the spreadsheet-definition field in the
    /// result-settings form.
    /// </summary>
    public bool IsSelectSpreadsheetDefinitionVisible =>
        SelectedResultType == BestmixQueryDefinitionResultType.ReportPreview;

    /// <summary>
    /// Stored in user settings as the string form of the id and parsed back as JSON into a nullable
    /// int.
    /// </summary>
    public int? SpreadsheetDefinitionUserSetting
    {
        get => UserSettingsService.Data.GetValueForKey(_spreadsheetDefinitionUserSetting).FromJson<int?>();
        set
        {
            if (Equals(SpreadsheetDefinitionUserSetting, value))
                return;
            UserSettingsService.Data.SetValueForKey(_spreadsheetDefinitionUserSetting, value.ToString());
            OnPropertyChanged();
        }
    }

    public string ResultOptionUserSetting
    {
        get => UserSettingsService.Data.GetValueForKey(_resultOptionUserSetting);
        set
        {
            if (string.Equals(_resultOptionUserSetting, value, StringComparison.Ordinal))
                return;

            UserSettingsService.Data.SetValueForKey(_resultOptionUserSetting, value);
            OnPropertyChanged();
        }
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Built after base initialization; the finisher is then switched so the wizard's last page
        // matches the result type restored in the constructor.
        ResultSettingsFormContext = CreateResultSettingsFormContext();
        await _finishPageManager.SwitchActiveFinisher(SelectedResultType.Name, Wizard);
    }

    private INorrorelFormContext CreateResultSettingsFormContext()
    {
        // The form edits an ISpreadsheetQueryDefinition: the first field selects the result type
        // by name, the second a spreadsheet definition.
        var formContext = new NorrorelFormContext<ISpreadsheetQueryDefinition>(null);
        var lookupFields = BestmixQueryDefinitionResultType.GetAll();
        formContext
            .AddFieldEnumLookup(BestmixToken.UILabel_ResultAs,
                x => x.ResultType.Name,
                lookupFields,
                OnResultTypeSelectionChanged, DisplayWidth.Col_75);
        formContext
            .AddFieldForeignKeyLookup(null, this, BestmixToken.Field_SpreadsheetDefinition, x => x.ListSpreadsheetDefinition,
                ApiClient.ListObjectCache.Get<ListSpreadsheetDefinition>().Where(x =>
                    x.HasReadPermission && x.DomainSubTypeName ==
                    BestmixSpreadsheetDefinitionType.Name), additionalOnSelectItemChanged: OnSpreadsheetDefinitionSelectionChanged)
            .WithDynamicIsVisible(() => IsSelectSpreadsheetDefinitionVisible)
            .WithDynamicIsRequired(() => IsSelectSpreadsheetDefinitionVisible);
        // Bound through a delegate rather than a fixed object, so the form always edits whatever
        // SharedState currently holds.
        formContext.DynamicEntity = () => SharedState;
        return formContext;
    }

    private async Task OnSpreadsheetDefinitionSelectionChanged(ListSpreadsheetDefinition listSpreadsheetDefinition)
    {
        // A real selection satisfies the required field, so stale field errors and the page error
        // added by EvaluatePage are removed; clearing the selection leaves them in place.
        if (listSpreadsheetDefinition is not null)
        {
            SharedState.FieldErrors.Clear();
            Errors.Remove(BestmixToken.UILabel_FillInRequiredFields);
        }

        SharedState.ListSpreadsheetDefinition = listSpreadsheetDefinition;
        // Stores the chosen id so the constructor can restore it next time.
        SpreadsheetDefinitionUserSetting = listSpreadsheetDefinition?.Id;
        await Task.CompletedTask;
    }

    private async Task OnResultTypeSelectionChanged(string selectedOption)
    {
        // Only report preview requires a spreadsheet definition, so switching to any other type
        // drops field errors raised for that missing value.
        if (selectedOption != BestmixQueryDefinitionResultType.ReportPreview.Name)
        {
            SharedState.FieldErrors.Clear();
        }
        var resultType = BestmixQueryDefinitionResultType.GetByName(selectedOption);
        SelectedResultType = resultType;
        SharedState.ResultType = resultType;
        // The page's property, the shared state, user settings and the active finisher are all
        // updated from the one selected name.
        ResultOptionUserSetting = selectedOption;
        await _finishPageManager.SwitchActiveFinisher(selectedOption, Wizard);
    }

    public override async Task UpdateState()
    {
        await base.UpdateState();
        // HasPendingChanges is raised only when the shared result type actually differs, so an
        // unchanged result type does not mark the definition as modified.
        if (SharedState.ResultType != SelectedResultType)
        {
            SharedState.ResultType = SelectedResultType;
            SharedState.HasPendingChanges = true;
        }

        if (SharedState.ResultType == BestmixQueryDefinitionResultType.ReportPreview)
        {
            // Set on every state update while report preview is chosen, whether or not anything
            // else changed.
            SharedState.IndividualSelectionChanged = true;
        }
    }

    public override async Task<bool> EvaluatePage()
    {
        var evaluatePage = await base.EvaluatePage();
        // Adds a page-level error and fails evaluation when report preview is chosen without a
        // spreadsheet definition; the base result is otherwise passed through unchanged.
        if (SharedState.ResultType == BestmixQueryDefinitionResultType.ReportPreview &&
            SharedState.ListSpreadsheetDefinition is null)
        {
            Errors.Add(BestmixToken.UILabel_FillInRequiredFields);
            evaluatePage = false;
        }

        return evaluatePage;
    }

    public override Task<bool> OnLeave(WizardPageDirection direction)
    {
        // Field errors are rebuilt only on forward navigation; going backwards leaves any existing
        // errors untouched.
        if (direction == WizardPageDirection.Forwards)
        {
            SharedState.FieldErrors.Clear();
            if (SharedState.ResultType == BestmixQueryDefinitionResultType.ReportPreview &&
                SharedState.ListSpreadsheetDefinition is null)
            {
                // Marks the spreadsheet-definition field itself as missing a required value,
                // alongside the page error from EvaluatePage.
                SharedState.FieldErrors.AddError(SharedState, nameof(SharedState.ListSpreadsheetDefinition),
                    NorrorelTranslateToken.RequiredValue);
            }
        }

        // Leaving is never blocked here; the result is always true, even when a field error was
        // just added.
        return Task.FromResult(true);
    }
}
