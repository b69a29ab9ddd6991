/*
 * Holds the view-model behind editing a formula template's nutrient selection: which nutrients it
 * contains and whether their values count on product or on dry matter. Build runs the constructor
 * and then creates the type dropdown, the add-nutrient button with its search flyout, and the
 * nutrient grid, in that order. All three work on the shared Entity. Changing the dropdown
 * rewrites the basis flags of every value in place. Adding is capped at five nutrients and sent
 * through ExecuteFunction. Removing asks for confirmation and then goes through the parent's
 * ExecuteFunction. The parent view-model also supplies dialogs, grid user settings and the
 * update-access check.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Management.Common;

public sealed class NutrientSelectionValueViewModel<TParentViewModel, TFormulaTemplate> : ViewModelBase
    where TParentViewModel : ViewModelBase, IHasEntity, IHasAccessProperties
        where TFormulaTemplate : ITemplateWithNutrientSelections
{
    /// <summary>
    /// Source of DialogProvider, UserSettingsService, HasAccessUpdate and the ExecuteFunction used
    /// for removal.
    /// </summary>
    private readonly TParentViewModel _parentViewModel;
    private readonly NorrorelUserSettingKey _userSettingGridKey;

    #region Properties
    private TFormulaTemplate _entity;
    public TFormulaTemplate Entity
    {
        get => _entity;
        private set => SetProperty(ref _entity, value, nameof(Entity));
    }

    private NorrorelFormContext<TFormulaTemplate> _typeFormContext;
    public NorrorelFormContext<TFormulaTemplate> TypeFormContext
    {
        get { return _typeFormContext; }
        private set { SetProperty(ref _typeFormContext, value, nameof(TypeFormContext)); }
    }

    private string _nutrientSelectionTypeName;
    public string NutrientSelectionTypeName
    {
        get { return _nutrientSelectionTypeName; }
        private set { SetProperty(ref _nutrientSelectionTypeName, value, nameof(NutrientSelectionTypeName)); }
    }

    private NorrorelMenuItemCollection _buttons;
    public NorrorelMenuItemCollection Buttons
    {
        get { return _buttons; }
        private set { SetProperty(ref _buttons, value, nameof(Buttons)); }
    }

    private NorrorelGridContext<NutrientSelectionValue> _nutrientGridContext;
    public NorrorelGridContext<NutrientSelectionValue> NutrientGridContext
    {
        get { return _nutrientGridContext; }
        private set { SetProperty(ref _nutrientGridContext, value, nameof(NutrientGridContext)); }
    }
    #endregion

    /// <summary>
    /// The constructor must run first because CreateTypeDropdown hands Entity to the form. Calling
    /// Build is the only way to get an instance, so none of the three contexts is ever left unset.
    /// </summary>
    public static NutrientSelectionValueViewModel<TParentViewModel, TFormulaTemplate> Build(TParentViewModel viewModel, TFormulaTemplate formulaTemplate, NorrorelUserSettingKey userSettingGridKey)
    {
        var viewmodel = new NutrientSelectionValueViewModel<TParentViewModel, TFormulaTemplate>(viewModel, formulaTemplate, userSettingGridKey);
        viewmodel.CreateTypeDropdown();
        viewmodel.CreateButtons();
        viewmodel.CreateNutrientSelectionTableGridContext();

        return viewmodel;
    }

    private NutrientSelectionValueViewModel(TParentViewModel viewModel, TFormulaTemplate formulaTemplate, NorrorelUserSettingKey userSettingGridKey)
    {
        _parentViewModel = viewModel;
        _userSettingGridKey = userSettingGridKey;
        Entity = formulaTemplate;
        // This property is assigned only here. Later dropdown changes write to
        // Entity.NutrientSelectionTypeName, not to this property.
        NutrientSelectionTypeName = formulaTemplate.NutrientSelectionTypeName;
    }

    private void CreateTypeDropdown()
    {
        var formContext = new NorrorelFormContext<TFormulaTemplate>();
        // The dropdown is bound to the template's type name and offers every BestmixAnalysisBase
        // value. The chosen string is passed on to OnSelectionTypeChanged.
        formContext.AddFieldEnumLookup(BestmixToken.Field_Selection, x => x.NutrientSelectionTypeName, NorrorelEnum.GetAll<BestmixAnalysisBase>(), async dropdownValue => await OnSelectionTypeChanged(dropdownValue), Norrorel.Framework.Enums.DisplayWidth.Auto);

        formContext.Entity = Entity;

        TypeFormContext = formContext;
    }

    /// <summary>
    /// The type name is stored before the switch. An unknown name therefore still ends up on Entity
    /// before NotImplementedException is thrown. Each branch only changes flags on the values
    /// already loaded and makes no API call.
    /// </summary>
    private Task OnSelectionTypeChanged(string arg)
    {
        Entity.NutrientSelectionTypeName = arg;

        switch (arg)
        {
            // The arg is compared with enum member names. OnProduct sets each value to OnProduct
            // true and OnDryMatter false; the next case does the reverse.
            case nameof(BestmixAnalysisBase.OnProduct):
                foreach (var nutrientSelectionValue in Entity.NutrientSelectionValues)
                {
                    nutrientSelectionValue.OnProduct = true;
                    nutrientSelectionValue.OnDryMatter = false;
                }
                break;
            case nameof(BestmixAnalysisBase.OnDryMatter):
                foreach (var nutrientSelectionValue in Entity.NutrientSelectionValues)
                {
                    nutrientSelectionValue.OnProduct = false;
                    nutrientSelectionValue.OnDryMatter = true;
                }
                break;
            default:
                throw new NotImplementedException($"NutrientSelectionTypeName {arg}");
        }

        return Task.CompletedTask;
    }

    private void CreateButtons()
    {
        var flyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListNutrient>();
        // The flyout lists only nutrients the user has read permission for.
        flyout.Filter = new NorrorelFilter<ListNutrient>(x => x.HasReadPermission, NorrorelFilterOperator.Equals, true);
        flyout.EntitiesSelected += async (sender, args) =>
        {
            // The new selection is counted without checking for duplicates. For example, 3
            // existing plus 3 chosen gives 6, which is more than 5, so the warning shows and
            // nothing is sent. 3 plus 2 gives 5, which is allowed.
            var totalCount = Entity.NutrientSelectionValues.Count + args.Entities.Count();
            if (totalCount > 5)
            {
                _parentViewModel.DialogProvider.ShowMessageBox(_parentViewModel, BestmixToken.MsgBox_YouCannotAddMoreThan5Nutrients,
                    BestmixToken.MsgBox_YouCannotAddNutrientsTitle, MsgBoxButton.OK, MsgBoxImage.Warning);

                return;
            }

            // Only the ids of the chosen nutrients are sent as an int list. The response is not
            // read here.
            var addNutrientsResponse = await ExecuteFunction(ApiFunction.AddNutrientsToNutrientSelection, Entity,
                new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
        };

        var plus = NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddNutrient, flyout);

        Buttons = new NorrorelMenuItemCollection(plus);
    }

    private void CreateNutrientSelectionTableGridContext()
    {
        var formContext = new NorrorelGridContext<NutrientSelectionValue>();
        formContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        formContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
        formContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        
        // A lambda is used so the grid reads the template's current collection each time it
        // refreshes, not a snapshot taken at build time.
        formContext.DynamicItems = () => Entity.NutrientSelectionValues;

        // The grid's layout settings are stored under the key passed to Build.
        formContext.UserSettings = _parentViewModel.UserSettingsService.Controls.GetOrCreateUserSetting(_userSettingGridKey);

        // The context-menu remove button also fires on the Delete key. It is enabled only while
        // the parent reports update access.
        formContext.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(BestmixToken.Button_RemoveNutrients, NorrorelImage.Delete, CommandBuilder.CreateAsync(async o => await RemoveNutrients(), key: Key.Delete), () => _parentViewModel.HasAccessUpdate, noHintInTooltip: true));

        NutrientGridContext = formContext; 
    }

    private async Task RemoveNutrients()
    {
        // This returns early when the grid has not been created or nothing is selected.
        var selectedRows = NutrientGridContext?.SelectedItems;
        if (selectedRows == null)
            return;

        if (selectedRows.IsNullOrEmpty())
            return;

        var dialogResponse = _parentViewModel.DialogProvider.ShowMessageBox(_parentViewModel, BestmixToken.MsgBox_RemoveSelectedNutrients, BestmixToken.MsgBox_RemoveSelectedNutrientsTitle, MsgBoxButton.OKCancel);
        // Any result other than true, such as Cancel, stops the removal.
        if (dialogResponse != true)
            return;

        // The rows' NutrientId values are sent, not the ids of the selection values themselves.
        var nutrientIds = selectedRows.Select(row => row.NutrientId).ToList();
        var removeResponse = await _parentViewModel.ExecuteFunction(ApiFunction.RemoveNutrientFromNutrientSelection, Entity, new FunctionArgument().WithIntList(nutrientIds));

        // The selection is cleared after the call whatever the response was.
        NutrientGridContext.ResetSelectedItem();
    }
}
