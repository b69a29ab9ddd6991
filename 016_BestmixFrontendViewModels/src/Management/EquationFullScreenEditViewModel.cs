/*
 * Wraps an existing EquationEditViewModel in a full-screen window where its equation script is
 * edited, validated and run. The constructor builds the menu. OnInitialized asks the wrapped model
 * for the code/description grid, the index tree and the output log grid. ScriptEditorLoaded
 * creates a runtime and copies the script text into the editor. Editor text flows back to the
 * entity through UpdateEntity before every validation or run and on close, when the output log is
 * also handed back to the wrapped model. ScriptEditor, Runtime and OutputLog are shared by
 * validation, execution and snippet insertion.
 */
#nullable enable
#pragma warning disable CA1416
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Equations;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Management;

public class EquationFullScreenEditViewModel : ViewModelBase, IHasWindowUserSetting
{
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_EntityFullScreen;

    public override NorrorelImage Image => BestmixImage.Equation;

    private WindowUserSetting? _WindowUserSetting;

    public WindowUserSetting? WindowUserSetting
        { get => _WindowUserSetting; set { if (Equals(_WindowUserSetting, value)) return; _WindowUserSetting = value; OnPropertyChanged(nameof(WindowUserSetting)); } }

    private NorrorelMenuItemCollection? _Buttons;

    public NorrorelMenuItemCollection? Buttons
        { get => _Buttons; set { if (Equals(_Buttons, value)) return; _Buttons = value; OnPropertyChanged(nameof(Buttons)); } }


    private EquationEditViewModel? _EquationEditViewModel;

    public EquationEditViewModel? EquationEditViewModel
        { get => _EquationEditViewModel; set { if (Equals(_EquationEditViewModel, value)) return; _EquationEditViewModel = value; OnPropertyChanged(nameof(Entity)); OnPropertyChanged(nameof(EquationEditViewModel)); } }

    /// <summary>
    /// Throws if EquationEditViewModel is null; the constructor assigns it before anything reads
    /// Entity.
    /// </summary>
    public Equation? Entity => EquationEditViewModel!.Entity;

    private NorrorelScriptRuntime? _Runtime;

    public NorrorelScriptRuntime? Runtime
        { get => _Runtime; set { if (Equals(_Runtime, value)) return; _Runtime = value; OnPropertyChanged(nameof(Runtime)); } }

    private INorrorelScriptEditor? _ScriptEditor;

    public INorrorelScriptEditor? ScriptEditor
        { get => _ScriptEditor; set { if (Equals(_ScriptEditor, value)) return; _ScriptEditor = value; OnPropertyChanged(nameof(ScriptEditor)); } }


    private INorrorelGridContext? _OutputLogGridContext;

    public INorrorelGridContext? OutputLogGridContext
        { get => _OutputLogGridContext; set { if (Equals(_OutputLogGridContext, value)) return; _OutputLogGridContext = value; OnPropertyChanged(nameof(OutputLogGridContext)); } }

    private List<NorrorelScriptLogLine>? _OutputLog;

    public List<NorrorelScriptLogLine>? OutputLog
        { get => _OutputLog; set { if (Equals(_OutputLog, value)) return; _OutputLog = value; OnPropertyChanged(nameof(OutputLog)); } }

    private NorrorelGridContext<EquationIndexTreeNode>? _TreeItems;

    public NorrorelGridContext<EquationIndexTreeNode>? TreeItems
        { get => _TreeItems; set { if (Equals(_TreeItems, value)) return; _TreeItems = value; OnPropertyChanged(nameof(TreeItems)); } }

    private IViewModelWithSelectedItem? _SelectFromListPane;

    public IViewModelWithSelectedItem? SelectFromListPane
        { get => _SelectFromListPane; set { if (Equals(_SelectFromListPane, value)) return; _SelectFromListPane = value; OnPropertyChanged(nameof(SelectFromListPane)); } }

    private EquationIndexTreeNode? _SelectedTreeItem;

    public EquationIndexTreeNode? SelectedTreeItem
        { get => _SelectedTreeItem; set { if (Equals(_SelectedTreeItem, value)) return; _SelectedTreeItem = value; OnPropertyChanged(nameof(SelectedTreeItem)); } }


    private INorrorelGridContext? _CodeDescrGridContext;

    public INorrorelGridContext? CodeDescrGridContext
        { get => _CodeDescrGridContext; set { if (Equals(_CodeDescrGridContext, value)) return; _CodeDescrGridContext = value; OnPropertyChanged(nameof(CodeDescrGridContext)); } }



    public EquationFullScreenEditViewModel(EquationEditViewModel equationEditViewModel)
    {
        EquationEditViewModel = equationEditViewModel;
        // The 1500 by 1000 size is only the default used when no setting exists yet for this
        // window key.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
            UserSettingKey.Equation_FullScreenWindow, (double)1500, (double)1000);

        NorrorelMenuItemCollection menuButtons = new NorrorelMenuItemCollection();
        // The dropdown parent has no command and is enabled by IsCalculateButtonAvailable, while
        // its two children depend on HasAccessRead. F5 runs with logging and Shift+F5 runs
        // without.
        menuButtons.Add(
            new NorrorelMenuButton(BestmixToken.Button_Equation_Calculate, BestmixImage.Equation,
                    null,
                    () => EquationEditViewModel.IsCalculateButtonAvailable) {Type = NorrorelMenuButton.ButtonType.Dropdown}
                .Add(new NorrorelMenuButton(BestmixToken.Button_Equation_CalculateWithLogging, null,
                    CommandBuilder.CreateAsync(() => RunScript(true), null, Key.F5,
                        ModifierKeys.None, true),
                    () => EquationEditViewModel.HasAccessRead))
                .Add(new NorrorelMenuButton(BestmixToken.Button_Equation_CalculateWithoutLogging, null,
                    CommandBuilder.CreateAsync(() => RunScript(false), null, Key.F5,
                        ModifierKeys.Shift, true),
                    () => EquationEditViewModel.HasAccessRead)));
        menuButtons.Add(new NorrorelMenuButton(BestmixToken.Button_Equation_Validate, BestmixImage.SyntaxCheck,
            CommandBuilder.CreateAsync(ValidateScript, null, Key.None, ModifierKeys.None, true),
            () => EquationEditViewModel.HasAccessRead));

        Buttons = menuButtons;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The items delegate reads SelectedTreeItem lazily and dereferences it with !, so the grid
        // needs ChangeContext to have selected a tree node before it is queried. Picking a row
        // inserts its text into the editor.
        CodeDescrGridContext = EquationEditViewModel.CreateCodeDescrGridContext(
            () => SelectedTreeItem!.Items, InsertScriptText);

        // The tree is built from the parameter list fetched from the API, and ChangeContext is its
        // selection callback.
        TreeItems = EquationEditViewModel.BuildTreeItems(ChangeContext,
            await ApiClient.GetListObjects<ListParameter>());
        OutputLogGridContext = EquationEditViewModel.CreateOutputLogGridContext(() => OutputLog);
    }

    protected override Task OnCleanup()
    {
        // Shutdown and Disconnect sit in separate try blocks, so a failure in one neither skips
        // the other nor blocks base cleanup.
        try { ScriptEditor?.Shutdown(); } catch { } // ignore
        try { ScriptEditor?.Disconnect(); } catch { } // ignore
        return base.OnCleanup();
    }

    public async void ScriptEditorLoaded()
    {
        // The runtime is created before the entity is refreshed and the editor is filled. The log
        // is taken from the wrapped model last.
        await InitializeRuntime();
        EquationEditViewModel!.UpdateEntity(true);
        ScriptEditor!.Code = Entity!.EquationScript.EquationScriptText;
        OutputLog = EquationEditViewModel!.OutputLog;
    }

    public override async Task OnDeactivated(bool close)
    {
        // Only a closing deactivation writes editor text and the log back; other deactivations
        // leave the wrapped model untouched.
        if (close)
        {
            UpdateEntity();
            EquationEditViewModel!.OutputLog = OutputLog;
        }

        await base.OnDeactivated(close);
    }


    private void UpdateEntity()
    {
        // The text must reach the entity before the wrapped model's UpdateEntity runs, or that
        // model would work on stale script text.
        Entity!.EquationScript.EquationScriptText = ScriptEditor!.Code;
        EquationEditViewModel!.UpdateEntity(false);
    }

    private async Task ChangeContext(EquationIndexTreeNode? treeItem)
    {
        // A null selection is ignored and the previous SelectedTreeItem stays.
        if (treeItem == null) return;
        using (new Norrorel.Framework.Frontend.Classes.BusyIndicator(this))
        {
            SelectedTreeItem = treeItem;
            // Only SelectFromListItems nodes create a new pane; other node types leave the
            // previous pane in place.
            if (treeItem.NodeType == EquationIndexTreeNodeType.SelectFromListItems)
            {
                SelectFromListPane = treeItem.SelectFromListCreator!.Invoke();
                ((IHasSelectedItem)SelectFromListPane).OnItemSelected = o =>
                {
                    string snippet = treeItem.ScriptSnippet!;
                    // IHasEquationCode takes precedence over IHasCode. If neither applies, code is
                    // null and string.Format puts an empty string into {0}. Example: snippet
                    // "P({0})" and an item whose Code is "X1" inserts "P(X1)".
                    string? code = (o as IHasEquationCode)?.EquationCode ?? (o as IHasCode)?.Code;

                    InsertScriptText(string.Format(snippet, code));
                };
            }
        }
        await Task.FromResult(true);
    }

    private async Task InitializeRuntime()
    {
        // The helper combines the entity, client context, API client and editor to build the
        // runtime.
        var scriptHelper = new EquationModelViewValidateScriptHelper(Entity!, ClientContext, ApiClient,
            ScriptEditor, SharedBusinessServices);
        Runtime = await scriptHelper.CreateNewScriptRuntime();
    }

    /// <summary>
    /// A new list instance is required because the setter raises a change only when the reference
    /// differs.
    /// </summary>
    private void ClearOutputLog() => OutputLog = new();

    /// <summary>
    /// The menu's validate button uses Always, so the user also gets a success message.
    /// </summary>
    private async Task ValidateScript() => await ValidateScript(Enums.ValidateMessages.Always);

    private async Task<bool> ValidateScript(Enums.ValidateMessages showMessage)
    {
        // Pushes the current editor text into the entity so validation checks what is on screen.
        UpdateEntity();
        
        bool hasErrors = false;

        var scriptHelper = new EquationModelViewValidateScriptHelper(Entity!, ClientContext, ApiClient,
            ScriptEditor, SharedBusinessServices);
        // Each validation replaces the runtime created at load with a fresh one.
        Runtime = await scriptHelper.CreateNewScriptRuntime();

        // The server reference update and post-validation run only when pre-validation reports no
        // errors.
        hasErrors = scriptHelper.PreValidateScript();
        if (!hasErrors)
        {
            await ExecuteFunction(ApiFunction.UpdateReferencesInEquation, Entity!);
            hasErrors = await scriptHelper.PostValidateScript(showMessage);
        }
        
        // The failure box appears whatever showMessage is. The success box appears only with
        // Always, so RunScript's WhenErrors validation stays silent on success.
        if (hasErrors)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_Equation_Validation_Errors,
                BestmixToken.MsgBox_Failed, Norrorel.Framework.Frontend.Enums.MsgBoxButton.Ok,
                Norrorel.Framework.Frontend.Enums.MsgBoxImage.Warning);
        }
        else if (showMessage == Enums.ValidateMessages.Always)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_Equation_NoValidation_Errors,
                BestmixToken.MsgBox_Success, Norrorel.Framework.Frontend.Enums.MsgBoxButton.Ok,
                Norrorel.Framework.Frontend.Enums.MsgBoxImage.Information);
        }
        
        // The log is replaced with the helper's log whether validation passed or failed.
        OutputLog = scriptHelper.OutputLog;

        return !hasErrors;
    }

    private async Task RunScript(bool loggingEnabled)
    {
        // This also stops the run when Entity itself is null.
        if (Entity?.DebugEntityId == null)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Equation_SelectDebugItemMsg,
                BestmixToken.MsgBox_Equation_SelectDebugItemTitle, Norrorel.Framework.Frontend.Enums.MsgBoxButton.Ok,
                Norrorel.Framework.Frontend.Enums.MsgBoxImage.Stop);
            return;
        }

        ClearOutputLog();
        // A failed validation ends the run. Its messages and log have already been shown.
        if (!await ValidateScript(Enums.ValidateMessages.WhenErrors)) return;

        try
        {
            // Pushes the editor text again right before execution so the server receives the
            // current script.
            UpdateEntity();
            // The result JSON is deserialized into a wrapper. The log is replaced only when the
            // wrapper carries one, otherwise the validation log stays visible.
            EquationResultWrapper? wrapper = (await ExecuteFunction(ApiFunction.ExecuteEquation,
                Entity!, new FunctionArgument().WithBool(loggingEnabled))).Result.Json.FromJson<EquationResultWrapper>();
            if (wrapper?.Log != null)
                OutputLog = wrapper.Log;
        }
        catch (Norrorel.Framework.Exceptions.NorrorelException norrorelException)
        {
            // Only NorrorelException is handled here; other exceptions propagate to the command.
            Helpers.FrontEndEquationHelper.HandleEquationException(this, DialogProvider, norrorelException);
        }

    }

    private void InsertScriptText(string snippet)
    {
        // Both the code/description grid and the select-from-list pane route their inserts through
        // this one method.
        ScriptEditor!.InsertCodeSnippet(snippet);
    }
}
#pragma warning restore CA1416
