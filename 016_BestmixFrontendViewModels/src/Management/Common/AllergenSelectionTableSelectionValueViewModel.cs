using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Management.Common
{
    /// <summary>
    ///     Viewmodel for AllergenSelectionTable selection values. Should be used in a content for a detail tab.
    /// </summary>
    public class AllergenSelectionTableSelectionValueViewModel<TParentViewModel> : ViewModelBase where TParentViewModel : ViewModelBase, IHasEntity, IHasAccessProperties
    {
        private IHasAllergenSelectionTableSelection _entity;
        private NorrorelMenuItemCollection _buttons;
        private NorrorelGridContext<AllergenSelectionTableSelectionValue> _allergenSelectionTableGridContext;
        private NorrorelFormContext<IHasAllergenSelectionTableSelection> _optionFormContext;
        private bool _isMandatory;
        private readonly TParentViewModel _parentViewModel;
        private readonly NorrorelUserSettingKey _userSettingKey;
        private readonly NorrorelTranslateToken _tokenInfo;

        public IHasAllergenSelectionTableSelection Entity
        {
            get => _entity;
            set
            {
                if(Equals(_entity, value))
                {
                    return;
                }
                _entity = value;
                OnPropertyChanged();
            }
        }   

        public NorrorelMenuItemCollection Buttons
        {
            get => _buttons;
            set
            {
                if(Equals(_buttons, value))
                {
                    return;
                }
                _buttons = value;
                OnPropertyChanged();
            }
        }

        public NorrorelGridContext<AllergenSelectionTableSelectionValue> AllergenSelectionTableGridContext
        {
            get => _allergenSelectionTableGridContext;
            private set
            {
                if(Equals(_allergenSelectionTableGridContext, value))
                {
                    return;
                }
                _allergenSelectionTableGridContext = value;
                OnPropertyChanged();
            }
        }

        public NorrorelFormContext<IHasAllergenSelectionTableSelection> OptionFormContext
        {
            get => _optionFormContext;
            private set
            {
                if(Equals(_optionFormContext, value))
                {
                    return;
                }
                _optionFormContext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Indicator that allergen selection table is mandatory.
        /// </summary>
        public bool IsMandatory
        {
            get => _isMandatory;
            set
            {
                if(_isMandatory == value)
                {
                    return;
                }
                _isMandatory = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Creates an instance of <see cref="AllergenSelectionTableSelectionValueViewModel{TParentViewModel}"/> with provided context.
        /// </summary>
        /// <param name="viewModel"> 
        ///     Context of the parent viewmodel. 
        ///     In the parent viewmodel build method add call to the new instance of <see cref="AllergenSelectionTableSelectionValueViewModel{TParentViewModel}"/> viewmodel
        ///     and set it to the viewmodel property (i.e. ValueInformationOptionViewModel = new ValueInformationOptionViewModel&lt;T&gt;(this))
        /// </param>
        /// <param name="userSettingKey">
        ///     User settings key to use for grid (i.e. <see cref="NorrorelUserSettingKey.ApiKeyManagementGrid"/>)
        /// </param>
        /// <param name="infoTokenDomainType">
        ///     Domain type to use for information token (domain specific info token).
        /// </param>
        /// <returns>
        ///     New instance of value information option viewmodel.
        /// </returns>
        public static AllergenSelectionTableSelectionValueViewModel<TParentViewModel> Build(TParentViewModel viewModel, NorrorelUserSettingKey userSettingKey, NorrorelDomainType infoTokenDomainType)
        {
            // Construction and setup are split: the private constructor reads the parent's entity,
            // then the three Create steps run in this order. CreateOptionCtx must come before
            // anything that depends on OptionFormContext, and the grid is created last.
            AllergenSelectionTableSelectionValueViewModel<TParentViewModel> avm = new AllergenSelectionTableSelectionValueViewModel<TParentViewModel>(viewModel, userSettingKey, infoTokenDomainType);
            avm.CreateOptionCtx();
            avm.CreateButtons();
            avm.CreateAllergenSelectionTableGridContext();
            return avm;
        }

        /// <summary>
        /// Creates an instance of <see cref="AllergenSelectionTableSelectionValueViewModel{TParentViewModel}"/> with provided context.
        /// </summary>
        /// <param name="viewModel"> 
        ///     Context of the parent viewmodel. 
        ///     In the parent viewmodel build method add call to the new instance of <see cref="AllergenSelectionTableSelectionValueViewModel{TParentViewModel}"/> viewmodel
        ///     and set it to the viewmodel property (i.e. ValueInformationOptionViewModel = new ValueInformationOptionViewModel&lt;T&gt;(this))
        /// </param>
        /// <param name="userSettingKey">
        ///     User settings key to use for grid (i.e. <see cref="NorrorelUserSettingKey.ApiKeyManagementGrid"/>)
        /// </param>
        /// <param name="infoTokenDomainType">
        ///     Domain type to use for information token (domain specific info token).
        /// </param>
        private AllergenSelectionTableSelectionValueViewModel(TParentViewModel viewModel, NorrorelUserSettingKey userSettingKey, NorrorelDomainType infoTokenDomainType)
        {
            _parentViewModel = viewModel;
            // The parent's entity must implement IHasAllergenSelectionTableSelection, because
            // everything below reads Entity without a null check.
            Entity = _parentViewModel.Entity.Cast<IHasAllergenSelectionTableSelection>();
            // Needed to update IsMandatory in form. This is because entity is a child of parent.
            IsMandatory = Entity.MandatoryAllergenSelectionTable;
            _userSettingKey = userSettingKey;
            // The info token is built once here from the domain type's translated name, lowered
            // with UI-language capitalization, so a later change of UI language is not reflected
            // until the view model is rebuilt.
            _tokenInfo = BestmixToken.Field_AllergenSelectionTableInfo.WithParams(infoTokenDomainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
        }

        /// <summary>
        /// Setup of option form context.
        /// </summary>
        private void CreateOptionCtx()
        {
            NorrorelFormContext<IHasAllergenSelectionTableSelection> ctx = new NorrorelFormContext<IHasAllergenSelectionTableSelection>();
            FieldInformationDialogViewModel informationVm =
                    new FieldInformationDialogViewModel(_parentViewModel.Image, BestmixToken.Field_InformationAllergenSelectionTable, _tokenInfo);
            // The dialog token is assigned before the checkbox is added, so the information dialog
            // has text even if the checkbox never changes.
            UpdateInformationVm(informationVm);
            // The checkbox callback keeps IsMandatory in step with the entity's
            // MandatoryAllergenSelectionTable value, because the form binds to the entity and not
            // to this view model.
            ctx.AddFieldCheckBox(BestmixToken.Field_AlwaysSelectAllergenSelectionTable, x => x.MandatoryAllergenSelectionTable, (arg) =>
                {
                    UpdateInformationVm(informationVm);
                    IsMandatory = arg;
                    return Task.CompletedTask;
                })
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(informationVm, this));

            // OptionFormContext is published before its Entity is set, so listeners on the
            // property change see the context before it is bound to the entity.
            OptionFormContext = ctx;
            ctx.Entity = Entity;
        }

        private void UpdateInformationVm(FieldInformationDialogViewModel vm)
        {
            vm.DialogInfoToken = _tokenInfo;
        }

        /// <summary>
        /// Setup of buttons.
        /// </summary>
        private void CreateButtons()
        {
            NorrorelMenuItemCollection buttons = new NorrorelMenuItemCollection();
            buttons.Add(CreateAllergenSelectionTablePlusButton());
            Buttons = buttons;
        }

        private NorrorelMenuFlyoutButton CreateAllergenSelectionTablePlusButton()
        {
            NorrorelTranslateToken token = BestmixToken.UiLabel_AddAllergenSelectionTable;
            ISelectModelsFromSearchableFlyoutViewModel flyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListAllergenSelectionTable>();

            // Adding tables goes through ExecuteFunction on this view model with the parent's
            // entity, while removal and default changes call ExecuteFunction on the parent view
            // model.
            flyout.EntitiesSelected += async (_, args) =>
            {
                // Only the Ids of the picked list objects are sent. For example, picking tables
                // with Ids 3 and 7 passes the int list [3, 7].
                FunctionArgument arg = new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id));
                await ExecuteFunction(ApiFunction.AddAllergenSelectionTableToAllergenSelectionTableCollection, _parentViewModel.Entity, arg);
            };
            
            return NorrorelPlusButtonBuilder.Create(token, flyout);
        }

        /// <summary>
        /// Setup of grid context for grid of selection values.
        /// </summary>
        private void CreateAllergenSelectionTableGridContext()
        {
            NorrorelGridContext<AllergenSelectionTableSelectionValue> ctx = new NorrorelGridContext<AllergenSelectionTableSelectionValue>();

            // Should not be able to select AllergenSelectionTable from within the grid
            ctx.AddSubEntityLookupEditFields(x => x.AllergenSelectionTable);

            // Sorting is turned off for the default column. The change is sent to the API as soon
            // as the cell value changes.
            ctx.AddFieldCheckBox(BestmixToken.Field_Default, x => x.IsDefault, true, async (arg) => await IsDefaultChanged(arg)).WithIsSortable(false);

            // Use dynamic items, since Entity may be changed after initial setup (i.e. from edit to view)
            ctx.DynamicItems = () => Entity.AllergenSelectionTables;
            // Grid layout settings are stored under the key given to Build, so each screen that
            // uses this view model can keep its own grid settings.
            ctx.UserSettings = _parentViewModel.UserSettingsService.Controls.GetOrCreateUserSetting(_userSettingKey);

            // The remove entry is also bound to the Delete key. It is shown only when the parent
            // reports HasAccessUpdate.
            ctx.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(BestmixToken.Button_RemoveAllergenSelectionTables,
                    NorrorelImage.Delete,
                    CommandBuilder.CreateAsync(async _ => await RemoveAllergenSelectionTableSelections(), null, Key.Delete), () => _parentViewModel.HasAccessUpdate)
            };
            AllergenSelectionTableGridContext = ctx;
        }

        private async Task RemoveAllergenSelectionTableSelections()
        {
            // A grid context that has not been created, or has no selection, makes this a no-op
            // without showing a prompt.
            var selectedItems = AllergenSelectionTableGridContext?.SelectedItems;
            if(selectedItems != null)
            {
                if(selectedItems.IsNullOrEmpty())
                {
                    return;
                }
                // A closed dialog gives a null result, which GetValueOrDefault turns into false,
                // so nothing is removed.
                bool remove = _parentViewModel.DialogProvider.ShowMessageBox(_parentViewModel, BestmixToken.MsgBox_RemoveSelectedAllergenSelectionTables,
                        BestmixToken.MsgBox_RemoveSelectedAllergenSelectionTablesTitle, MsgBoxButton.YesNo,
                        MsgBoxImage.Question).GetValueOrDefault();
                if(remove)
                {
                    // Removal uses the AllergenSelectionTableId of each row, not the Id of the row
                    // itself. This matches the Ids the add function receives from the picker.
                    var removeIds = selectedItems.Select(row => row.AllergenSelectionTableId).ToList();
                    await _parentViewModel.ExecuteFunction(ApiFunction.RemoveAllergenSelectionTableFromAllergenSelectionTableCollection, _parentViewModel.Entity, new FunctionArgument().WithIntList(removeIds));
                    // The selection is cleared after the remove call returns, so the removed rows
                    // are no longer held as selected.
                    AllergenSelectionTableGridContext.ResetSelectedItem();
                }
            }
        }

        private async Task IsDefaultChanged(RowCellValue arg)
        {
            // The grid's field is bound to IsDefault on AllergenSelectionTableSelectionValue rows,
            // so both casts rely on that row type and on a bool cell value. A different row or
            // value type would throw here.
            AllergenSelectionTableSelectionValue item = (AllergenSelectionTableSelectionValue) arg.CurrentRow;
            bool isDefault = (bool) arg.CellValue;
            // Both true and false are sent, so clearing the default flag is also a server call and
            // not only a local edit.
            await _parentViewModel.ExecuteFunction(ApiFunction.SetDefaultAllergenSelectionTable, _parentViewModel.Entity,
                new FunctionArgument().WithInt(item.AllergenSelectionTableId).WithBool(isDefault));
        }
    }
}
