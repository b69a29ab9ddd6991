/*
 * Edits the claim selection tables attached to the parent view model's entity: whether one must
 * always be selected, which tables are attached, and which is the default. Build creates the
 * instance, then sets up the option form, the add button and the grid, in that order. Every change
 * to the attached tables is sent as an API function call with the parent's entity and an argument
 * holding table ids. The grid does not keep its own copy of the rows; it reads
 * Entity.ClaimSelectionTables each time it asks for items.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Management.Products;
using JetBrains.Annotations;
using Bestmix.Domain.ApiFunctions;
using Norrorel.Framework.Frontend.Enums;


namespace Bestmix.Frontend.ViewModels.Management.Common;

public class ClaimSelectionTableSelectionValueViewModel<TParentViewModel> : ViewModelBase 
    where TParentViewModel : ViewModelBase, IHasEntity, IHasAccessProperties
{
    /// <summary>
    /// Set once in the constructor from the parent's entity; the form context and the grid's item
    /// source both read it.
    /// </summary>
    private IHasClaimSelectionTableSelection _entity;
        
    public IHasClaimSelectionTableSelection Entity
    {
        get => _entity;
        set
        {
            if (Equals(_entity, value)) 
                return;
            _entity = value;
            OnPropertyChanged(nameof(Entity));
        }
    }
    
    private NorrorelMenuItemCollection _buttons;

    public NorrorelMenuItemCollection Buttons
    {
        get => _buttons;
        set
        {
            if (Equals(_buttons, value)) 
                return;
            _buttons = value;
            OnPropertyChanged(nameof(Buttons));
        }
    }
    
    private NorrorelGridContext<ClaimSelectionTableSelectionValue> _claimSelectionTableGridContext;

    [CanBeNull]
    public NorrorelGridContext<ClaimSelectionTableSelectionValue> ClaimSelectionTableGridContext
    {
        get => _claimSelectionTableGridContext;
        private set
        {
            if (Equals(_claimSelectionTableGridContext, value)) 
                return;
            _claimSelectionTableGridContext = value;
            OnPropertyChanged(nameof(ClaimSelectionTableGridContext));
        }
    }
    
    private NorrorelFormContext<IHasClaimSelectionTableSelection> _optionFormContext;

    [CanBeNull]
    public NorrorelFormContext<IHasClaimSelectionTableSelection> OptionFormContext
    {
        get => _optionFormContext;
        private set
        {
            if (Equals(_optionFormContext, value)) 
                return;
            _optionFormContext = value;
            OnPropertyChanged(nameof(OptionFormContext));
        }
    }
    
    #region fields
    
    private bool _isMandatory;

    public bool IsMandatory
    {
        get => _isMandatory;
        set
        {
            if (_isMandatory == value)
                return;
            _isMandatory = value;
            OnPropertyChanged(nameof(IsMandatory));
        }
    }
    
    private readonly TParentViewModel _parentViewModel;
    private readonly NorrorelUserSettingKey _userSettingKey;
    private readonly NorrorelTranslateToken _tokenInfo;

    #endregion fields
    
    #region build
        
    /// <summary>
    /// Construction must happen in this order. CreateOptionCtx uses the _tokenInfo built in the
    /// constructor, and the grid needs Entity and _userSettingKey, which are also set there.
    /// </summary>
    public static ClaimSelectionTableSelectionValueViewModel<TParentViewModel> Build(TParentViewModel viewModel, NorrorelUserSettingKey userSettingKey)
    {
        var vm = new ClaimSelectionTableSelectionValueViewModel<TParentViewModel>(viewModel, userSettingKey);
        vm.CreateOptionCtx();
        vm.CreateButtons();
        vm.CreateClaimSelectionTableGridContext();
        return vm;
    }

    private ClaimSelectionTableSelectionValueViewModel
        (TParentViewModel viewModel, NorrorelUserSettingKey userSettingKey)
    {
        _parentViewModel = viewModel;
        // The parent's entity is read here and dereferenced on the next line, so the parent must
        // already hold an entity when Build is called.
        Entity = _parentViewModel.Entity.Cast<IHasClaimSelectionTableSelection>();
        IsMandatory = Entity.MandatoryClaimSelectionTable;
        _userSettingKey = userSettingKey;

        // A ProductMaster entity is shown as Product in the info text; any other domain type is
        // used as it is.
        var rdt = Entity.RelatedDomainType == BestmixDomainType.ProductMaster
            ? BestmixDomainType.Product
            : Entity.RelatedDomainType;
        // The translated domain type name is inserted into the info token. It is lowercased
        // following the UI language's capitalization rules, so it reads naturally inside a
        // sentence.
        _tokenInfo = BestmixToken.Field_InfoClaimSelectionTable.WithParams(
            rdt.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
    }

    private void CreateOptionCtx()
    {
        var frmCtx = new NorrorelFormContext<IHasClaimSelectionTableSelection>();

        var vm = new FieldInformationDialogViewModel(
            _parentViewModel.Image, BestmixToken.Field_InformationClaimSelectionTable, _tokenInfo);

        // Gives the dialog its text before the checkbox exists. The same call runs again on each
        // user edit, and always assigns the single _tokenInfo built in the constructor.
        UpdateInformationVm(vm);

        frmCtx.AddFieldCheckBox(
                BestmixToken.Field_AlwaysSelectClaimSelectionTable, 
                x=>x.MandatoryClaimSelectionTable,
                onFieldUserEdited: arg =>
                {
                    UpdateInformationVm(vm);
                    // Copies the new checkbox value into IsMandatory so bindings on that property
                    // update. The handler does no asynchronous work, so it returns a completed
                    // task.
                    IsMandatory = arg;
                    return Task.CompletedTask;
                })
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(vm, this));

        // The context is published before its Entity is assigned; the checkbox binds to
        // MandatoryClaimSelectionTable on that entity.
        OptionFormContext = frmCtx;
        
        frmCtx.Entity = Entity;
    }

    private void UpdateInformationVm(FieldInformationDialogViewModel vm)
    {
        vm.DialogInfoToken = _tokenInfo;
    }

    private void CreateButtons()
    {
        Buttons = 
        [
            CreateClaimSelectionTablePlusButton()
        ];
    }
    
    private NorrorelMenuFlyoutButton CreateClaimSelectionTablePlusButton()
    {
        var tokenSearchButton = BestmixToken.UiLabel_AddClaimSelectionTable;

        var selectFromCatalogModel
            = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListClaimSelectionTable>();
        // When the user picks tables in the flyout, their Ids become an int list. The add function
        // then runs against the parent's entity.
        selectFromCatalogModel.EntitiesSelected += async (_, args) => 
        {
            var parameter = new FunctionArgument()
                .WithIntList(args.Entities.Select(x => x.Id));

            await ExecuteFunction(ApiFunction.AddClaimSelectionTableToClaimSelectionTableCollection, _parentViewModel.Entity,
                parameter);
        };
           
        var negativplusbutton = NorrorelPlusButtonBuilder.Create(tokenSearchButton, selectFromCatalogModel);

        return negativplusbutton;
    }

    /// <summary>
    /// The grid holds a lookup column for the table and an editable Default checkbox. Its rows come
    /// from the entity, and its layout is kept in the user setting stored under _userSettingKey.
    /// </summary>
    private void CreateClaimSelectionTableGridContext()
    {
        var grdCtx = new NorrorelGridContext<ClaimSelectionTableSelectionValue>();
        
        grdCtx.AddSubEntityLookupEditFields(x => x.ClaimSelectionTable);
        
        grdCtx.AddFieldCheckBox(
            BestmixToken.Field_Default, 
            x => x.IsDefault, 
            isEditable: true,
            onGridCellUserEdited: IsDefaultChanged)
            .WithIsSortable(false);
        
        // A delegate is used instead of a fixed list, so the grid always shows the entity's
        // current collection after an add or remove.
        grdCtx.DynamicItems = () => Entity.ClaimSelectionTables;
        
        grdCtx.UserSettings = _parentViewModel.UserSettingsService.Controls.GetOrCreateUserSetting(_userSettingKey);
        
        // The remove entry is bound to the Space key, and it depends on the parent's
        // HasAccessUpdate being true.
        grdCtx.ContextMenuItems = new NorrorelMenuItemCollection(
            new NorrorelMenuButton(
                BestmixToken.Button_RemoveClaimSelectionTables, 
                NorrorelImage.Delete,
                CommandBuilder.CreateAsync(
                    async _ => await RemoveClaimSelectionTableSelections(), 
                    canExecute: null, 
                    Key.Space),
                    () => _parentViewModel.HasAccessUpdate));
        
        ClaimSelectionTableGridContext = grdCtx;
    }

    /// <summary>
    /// Does nothing when there is no grid, no selection, or an empty selection. A confirmation
    /// answer of null counts as No, because GetValueOrDefault turns it into false.
    /// </summary>
    private async Task RemoveClaimSelectionTableSelections()
    {
        var selectedItems = ClaimSelectionTableGridContext?.SelectedItems;
        if (selectedItems == null)
            return;

        if (selectedItems.IsNullOrEmpty())
            return;

        if (!_parentViewModel.DialogProvider.ShowMessageBox(_parentViewModel, 
                BestmixToken.MsgBox_RemoveSelectedClaimSelectionTables, 
                BestmixToken.MsgBox_RemoveSelectedClaimSelectionTablesTitle, 
                MsgBoxButton.YesNo, 
                MsgBoxImage.Warning_A)
            .GetValueOrDefault()) 
            return;
    
        // The ClaimSelectionTableId of each row is sent, not the id of the selection row itself.
        var ids = selectedItems
            .Select(row => row.ClaimSelectionTableId)
            .ToList();

        var parameter = new FunctionArgument().WithIntList(ids);

        await _parentViewModel
            .ExecuteFunction(ApiFunction.RemoveClaimSelectionTableFromClaimSelectionTableCollection, 
                _parentViewModel.Entity, 
                parameter);

        // The selection is cleared only after the remove call has been awaited.
        ClaimSelectionTableGridContext.ResetSelectedItem();
    }

    #endregion build

    /// <summary>
    /// The cast assumes the edited row is a ClaimSelectionTableSelectionValue and that the cell
    /// value is a bool. For example, ticking Default on a row whose ClaimSelectionTableId is 7
    /// sends int 7 followed by bool true to SetDefaultClaimSelectionTable.
    /// </summary>
    private async Task IsDefaultChanged(RowCellValue arg)
    {
        var selectedRow = (ClaimSelectionTableSelectionValue)arg.CurrentRow;
        var isDefault = (bool)arg.CellValue;

        var parameter = new FunctionArgument()
            .WithInt(selectedRow.ClaimSelectionTableId)
            .WithBool(isDefault);

        await _parentViewModel.ExecuteFunction(ApiFunction.SetDefaultClaimSelectionTable, _parentViewModel.Entity, parameter);
    }
}
