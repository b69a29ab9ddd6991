/*
 * Loads the CNCPS equation model from the API and shows its nutrient, input-parameter and
 * result-parameter settings in three grids. In each grid a CNCPS code is linked to a list object
 * through a lookup. Each lookup edit writes the chosen id back into the matching setting and
 * raises HasChanges. Save sends the whole settings collection back in one call and clears the flag
 * only on success. OnInitialized must finish before the setting properties, grid callbacks or Save
 * are used, because _equationModel is only assigned there.
 */
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.DomainConstants;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common;

public class CrossReferenceCNCPSDialogViewModel : ViewModelBase, ICanSaveAndClose, ICanSave, ICanClose, IHasButtonBar, IHasButtonBarAutomationID, IHasWindowUserSetting
{
    /// <summary>
    /// Null until OnInitialized assigns it, so the three setting properties, OnReferenceIdChanged
    /// and Save all throw a NullReferenceException if reached before initialization.
    /// </summary>
    private EquationModel _equationModel;

    /// <summary>
    /// Always true, in line with the save buttons, whose enable checks also return true
    /// unconditionally.
    /// </summary>
    public bool CanSave => true;

    private bool _HasChanges;

    public bool HasChanges
    {
        get
        {
            return _HasChanges;
        }
        private set
        {
            // The early return means PropertyChanged fires only on a real transition, so repeated
            // edits in OnReferenceIdChanged raise it once until a successful save resets the flag.
            if (_HasChanges == value) return;
            _HasChanges = value;
            OnPropertyChanged(nameof(HasChanges));
        }
    }

    private NorrorelMenuItemCollection _Buttons;

    public NorrorelMenuItemCollection Buttons
    {
        get
        {
            return _Buttons;
        }
        private set
        {
            if (Equals(_Buttons, value)) return;
            _Buttons = value;
            OnPropertyChanged(nameof(Buttons));
        }
    }

    public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(BestmixToken.Navigation_CrossReferenceCNCPS);

    /// <summary>
    /// Looked up by key name on every access rather than cached, so each read reflects the settings
    /// as they stand at that moment.
    /// </summary>
    private EquationModelSettingCollection Nutrients
    {
        get
        {
            return _equationModel.EquationModelSettings[BestmixEquationModelSettingsKey.Nutrients.Name].Value;
        }
    }

    private EquationModelSettingCollection InputParameters
    {
        get
        {
            return _equationModel.EquationModelSettings[BestmixEquationModelSettingsKey.InputParameters.Name].Value;
        }
    }

    private EquationModelSettingCollection ResultParameters
    {
        get
        {
            return _equationModel.EquationModelSettings[BestmixEquationModelSettingsKey.ResultParameters.Name].Value;
        }
    }

    private WindowUserSetting _WindowUserSetting;

    public WindowUserSetting WindowUserSetting
    {
        get
        {
            return _WindowUserSetting;
        }
        private set
        {
            if (Equals(_WindowUserSetting, value)) return;
            _WindowUserSetting = value;
            OnPropertyChanged(nameof(WindowUserSetting));
        }
    }

    private NorrorelUserSettingKey _DialogUserSettingKey;

    public NorrorelUserSettingKey DialogUserSettingKey
    {
        get
        {
            return _DialogUserSettingKey;
        }
        private set
        {
            if (Equals(_DialogUserSettingKey, value)) return;
            _DialogUserSettingKey = value;
            OnPropertyChanged(nameof(DialogUserSettingKey));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_CrossReferenceCNCPS;

    public override NorrorelImage Image => NorrorelImage.BestmixLogo;

    private NorrorelGridContext<EquationModelCrossReferenceRow> _NutrientsContext;

    public NorrorelGridContext<EquationModelCrossReferenceRow> NutrientsContext
    {
        get
        {
            return _NutrientsContext;
        }
        private set
        {
            if (Equals(_NutrientsContext, value)) return;
            _NutrientsContext = value;
            OnPropertyChanged(nameof(NutrientsContext));
        }
    }

    private NorrorelGridContext<EquationModelCrossReferenceRow> _InputParametersContext;

    public NorrorelGridContext<EquationModelCrossReferenceRow> InputParametersContext
    {
        get
        {
            return _InputParametersContext;
        }
        private set
        {
            if (Equals(_InputParametersContext, value)) return;
            _InputParametersContext = value;
            OnPropertyChanged(nameof(InputParametersContext));
        }
    }

    private NorrorelGridContext<EquationModelCrossReferenceRow> _ResultParametersContext;

    public NorrorelGridContext<EquationModelCrossReferenceRow> ResultParametersContext
    {
        get
        {
            return _ResultParametersContext;
        }
        private set
        {
            if (Equals(_ResultParametersContext, value)) return;
            _ResultParametersContext = value;
            OnPropertyChanged(nameof(ResultParametersContext));
        }
    }

    /// <summary>
    /// Only sets the flag and the window key; all data loading waits for OnInitialized.
    /// </summary>
    public CrossReferenceCNCPSDialogViewModel()
        : base()
    {
        HasChanges = false;
        DialogUserSettingKey = UserSettingKey.CrossReferenceCNCPS_Dialog;
    }

    public override async Task OnInitialized()
    {
        // Both the wait cursor and the busy indicator are disposed when the block ends, including
        // when an awaited call throws.
        using (WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(this))
        {
            var mainUserSettingKey = NorrorelUserSettingKey.GetOrCreateKey(UserSettingKey.CrossReferenceCNCPS_Dialog_Settings.Name);
            var nutrientsSettingKey = NorrorelUserSettingKey.GetOrCreateKey(UserSettingKey.CrossReferenceCNCPS_Dialog_Nutrients.Name);
            var inputParametersSettingKey = NorrorelUserSettingKey.GetOrCreateKey(UserSettingKey.CrossReferenceCNCPS_Dialog_InputParameters.Name);
            // Despite its name, this variable holds the result-parameters key and is passed to the
            // result-parameters grid.
            var nutrientsContextSettingKey = NorrorelUserSettingKey.GetOrCreateKey(UserSettingKey.CrossReferenceCNCPS_Dialog_ResultParameters.Name);

            var openEquationArg = new OpenEquationModelArg(BestmixEquationModelType.CNCPSEquationModel.Name, true);

            var equationModel = await ApiClient.ExecuteTypedFunction<OpenEquationModelArg, EquationModelRowModel>(ApiFunction.OpenEquationModel, new EquationModel(), openEquationArg);
            // The row model returned by the API is converted to a domain object, and that object
            // is the one the grids edit and Save sends.
            _equationModel = equationModel.ToDomainObject();

            var equationModelHelper = new EquationModelHelper(_equationModel);

            var users = await ApiClient.ListObjectCache.GetList<ListUser>();
            var userCodes = users.Select(user => user.Code);

            // The settings are completed before any rows are built, so the rows built below come
            // from the completed collections.
            equationModelHelper.FillMissingSettings<ListNutrient>(BestmixEquationModelSettingsKey.Nutrients, CNCPSCodes.Nutrients);
            equationModelHelper.FillMissingSettings<ListParameter>(BestmixEquationModelSettingsKey.InputParameters, CNCPSCodes.InputParameters);
            equationModelHelper.FillMissingSettings<ListParameter>(BestmixEquationModelSettingsKey.ResultParameters, CNCPSCodes.ResultParameters);

            var nutrientsRows = equationModelHelper.BuildCrossReferencesRows(Nutrients);
            var inputParametersRows = equationModelHelper.BuildCrossReferencesRows(InputParameters);
            var resultParametersRows = equationModelHelper.BuildCrossReferencesRows(ResultParameters);

            // The grouped buttons are flattened into the single collection the button bar binds
            // to.
            Buttons = CreateGroupedButtons().GetJoinedGroupCollections();
            // Passes 1400 and 700 as the default size used when a window setting has to be
            // created.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(DialogUserSettingKey, 1400d, 700d);

            // The grids are built one after another, each awaiting its own list fetch, and each
            // receives the settings collection its edits are written back into.
            NutrientsContext = await CreateCrossReferenceGridContext<ListNutrient>(BestmixToken.Field_LinkedNutrient, nutrientsSettingKey, Nutrients, nutrientsRows);
            InputParametersContext = await CreateCrossReferenceGridContext<ListParameter>(BestmixToken.Field_LinkedParameter, inputParametersSettingKey, InputParameters, inputParametersRows);
            ResultParametersContext = await CreateCrossReferenceGridContext<ListParameter>(BestmixToken.Field_LinkedParameter, nutrientsContextSettingKey, ResultParameters, resultParametersRows);
        }
    }

    private NorrorelMenuItemGroupCollection CreateGroupedButtons()
    {
        var groupedButtons = new NorrorelMenuItemGroupCollection();
        // All three buttons share group 10 and are ordered by the values 10, 20 and 50, so Save &
        // Close comes first and Close last.
        groupedButtons.AddToSpecificGroup(10, ButtonBuilder.CreateSaveCloseButton(this, () => true, 10));
        groupedButtons.AddToSpecificGroup(10, ButtonBuilder.CreateSaveButton(this, () => true, 20));
        // Close is bound to Ctrl+F4 and only calls TryCloseAsync; it does not save.
        groupedButtons.AddToSpecificGroup(10, new NorrorelMenuButton(NorrorelTranslateToken.Button_Close, NorrorelImage.Close, CommandBuilder.CreateAsync(async () =>
        {
            await TryCloseAsync();
        }, () => true, Key.F4, ModifierKeys.Control, true), () => true, 50, false));
        return groupedButtons;
    }

    private async Task<NorrorelGridContext<EquationModelCrossReferenceRow>> CreateCrossReferenceGridContext<TListObject>(NorrorelTranslateToken valueToken, NorrorelUserSettingKey settingKey, EquationModelSettingCollection settings, List<EquationModelCrossReferenceRow> rows)
        where TListObject : class, IListObject
    {
        // The grid has two columns: a label showing the row's CNCPS code, and an editable lookup
        // bound to ReferenceId.
        var context = new NorrorelGridContext<EquationModelCrossReferenceRow>();
        // The list is fetched once here and captured by the lambda below, so the lookup offers the
        // objects as they were when the grid was built.
        var listObjects = await ApiClient.GetListObjects<TListObject>();
        // The lookup stores the selected object's Id, which is what ends up in ReferenceId.
        var lookupContext = GridContextBuilder.CreateLookupEditContext(() => listObjects).WithLookupValueMember(member => member.Id);
        context.AddFieldLabel(BestmixToken.Field_CNCPSCode, row => row.Code);
        // The change handler closes over this grid's settings collection, so an edit in one grid
        // only touches its own category.
        context.AddFieldLookup(valueToken, row => row.ReferenceId, lookupContext, true, row => OnReferenceIdChanged(row, settings));
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(settingKey);
        // The rows list is assigned as is, so grid edits change the same row objects that
        // OnReferenceIdChanged then reads.
        context.Items = rows;

        return context;
    }

    private Task OnReferenceIdChanged(RowCellValue row, EquationModelSettingCollection settings)
    {
        // Requires the current row to be an EquationModelCrossReferenceRow and the setting value
        // to be an EquationModelBlobValueReference; otherwise an as cast yields null and the next
        // member access throws.
        EquationModelCrossReferenceRow referenceRow = row.CurrentRow as EquationModelCrossReferenceRow;
        // The setting is found by the row's Code, so the row and its setting are tied only by that
        // code.
        EquationModelSetting setting = settings.GetByCode(referenceRow.Code);
        EquationModelBlobValueReference valueReference = setting.Value as EquationModelBlobValueReference;
        valueReference.ReferenceId = referenceRow.ReferenceId;
        setting.Value = valueReference;
        // Set even when the same id is picked again, so any lookup commit counts as a pending
        // change.
        HasChanges = true;

        // The work is synchronous; a completed task is returned to fit the grid's async callback.
        return Task.CompletedTask;
    }

    public override async Task<bool> HasPendingChanges()
    {
        // Local edits and any pending state tracked by the base class both count.
        return HasChanges || await base.HasPendingChanges();
    }

    /// <summary>
    /// The prompt result works in three ways. A null result cancels the close and returns false. A
    /// true result saves first and allows the close only when the save succeeds. A false result
    /// discards the edits and allows the close.
    /// </summary>
    public override async Task<bool> HandlePendingChanges(Func<Task>? confirmAction = null, Func<Task>? denyAction = null)
    {
        if (!await HasPendingChanges())
        {
            return true;
        }

        // A nullable result carries three outcomes: cancel, save, or discard.
        var result = ShowKeepPendingChangesMessage();
        if (result is null)
        {
            return false;
        }
        else if (result == true)
        {
            // The save result decides the close, so a failed save keeps the dialog open.
            return await Save();
        }

        // HasChanges stays true here; the edits are simply not sent to the API.
        return true;
    }

    public async Task<bool> Save()
    {
        // The whole settings collection is serialized as JSON, not just the rows that changed, and
        // the model is passed alongside it.
        var saveResponse = await ApiClient.ExecuteFunction(ApiFunction.SaveEquationModelSettings, _equationModel, new FunctionArgument().WithJsonObject(_equationModel.EquationModelSettings));
        if (saveResponse.Success)
        {
            // The flag is cleared only on success, so after a failed save HasPendingChanges still
            // reports the edits.
            HasChanges = false;
        }
        return saveResponse.Success;
    }

    public async Task SaveAndClose()
    {
        // Closing is attempted only after a successful save; on failure the dialog stays open with
        // its edits.
        if (await Save())
        {
            await TryCloseAsync();
        }
    }
}
