/*
 * Lets the user pick a supplier for one entity and sends a supplier-update call to the backend for
 * it. OnInitialized adds the buttons, loads the stored window setting and then builds a form with
 * one lookup over the supplier list objects. Picking a supplier in that lookup writes it into
 * SelectedSupplier. Save turns the entity and the chosen supplier into a HasSupplierUpdateArg and
 * runs the HasSupplierUpdate API function, and SaveAndClose closes the dialog only when Save
 * returned true.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.HasSuppliers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Main
{
    public class SupplierUpdateDialogViewModel : ViewModelBase, ICanSaveAndClose, ICanSave, ICanClose, IHasButtonBar, IHasButtonBarAutomationID
    {
        private NorrorelFormContext<SupplierUpdateDialogViewModel> _selectSupplierFormContext;

        public NorrorelFormContext<SupplierUpdateDialogViewModel> SelectSupplierFormContext
        {
            get => _selectSupplierFormContext;
            set
            {
                if (Equals(_selectSupplierFormContext, value)) return;
                _selectSupplierFormContext = value;
                OnPropertyChanged();
            }
        }

        public override NorrorelImage Image => BestmixImage.Suppliers;

        /// <summary>
        /// The entity whose supplier is replaced; Save sends its WorkingCopyId and its runtime
        /// type's domain-type name.
        /// </summary>
        private readonly IHasSupplier _sourceEntity;

        public SupplierUpdateDialogViewModel(IHasSupplier sourceEntity)
        {
            _sourceEntity = sourceEntity;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            CreateButtons();

            // Uses its own user-setting key, with 800 by 450 as the size handed in when the
            // setting is created.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Supplier_Update_Dialog, 800, 450);

            await SetSelectSupplierFormContext();
        }

        private NorrorelMenuItemCollection _buttons = new NorrorelMenuItemCollection();
        public NorrorelMenuItemCollection Buttons
        {
            get => _buttons;
            set
            {
                if (Equals(_buttons, value)) return;
                _buttons = value;
                OnPropertyChanged();
            }
        }

        private void CreateButtons()
        {
            // Each enabled check returns true, so the buttons never disable; Save itself rejects a
            // missing selection.
            Buttons.Add(ButtonBuilder.CreateSaveCloseButton(this, () => true, 10));
            Buttons.Add(ButtonBuilder.CreateSaveButton(this, () => true, 20));
            Buttons.Add(ButtonBuilder.CreateCloseButton(this, () => true, 50));
        }

        public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_UpdateSupplier;

        private ListSupplier? _selectedSupplier;
        public ListSupplier? SelectedSupplier
        {
            get => _selectedSupplier;
            set
            {
                if (Equals(_selectedSupplier, value)) return;
                _selectedSupplier = value;
                // SupplierSelected is derived from this field, so it gets its own change notice.
                // For example, going from null to a supplier flips it from false to true.
                OnPropertyChanged(() => SupplierSelected);
                OnPropertyChanged();
            }
        }

        private bool SupplierSelected => SelectedSupplier != null;

        public async Task SetSelectSupplierFormContext()
        {
            // Keeps suppliers whose HasUpdatePermission equals true. The full list is fetched and
            // handed to the lookup together with this filter.
            var filter = new NorrorelFilter<ListSupplier>(x => x.HasUpdatePermission, NorrorelFilterOperator.Equal, true);
            var suppliers = await ApiClient.GetListObjects<ListSupplier>();

            var formContext = new NorrorelFormContext<SupplierUpdateDialogViewModel>();
            // The callback stores the pick through the SelectedSupplier setter, which raises both
            // notices, and reports success with a completed true.
            formContext.AddFieldForeignKeyLookup(null, this, BestmixDomainType.Supplier.TranslateToken, x => x.SelectedSupplier, suppliers, filter, null, arg =>
                {
                    SelectedSupplier = arg;
                    return Task.FromResult(true);
                }
                );

            // Returns this view model, the same object the lookup reads and writes through x =>
            // x.SelectedSupplier.
            formContext.DynamicEntity = () => this;
            SelectSupplierFormContext = formContext;
        }

        private bool _alreadyConfirmed;
        private bool AlreadyConfirmed
        {
            get => _alreadyConfirmed;
            set
            {
                if (_alreadyConfirmed == value)
                {
                    return;
                }

                _alreadyConfirmed = value;
                OnPropertyChanged();
            }
        }

        public async Task<bool> Save()
        {
            // With no selection, a warning is shown and false is returned without calling the
            // backend.
            if (SupplierSelected)
            {
                AlreadyConfirmed = true;

                // Both type names come from runtime types through NorrorelDomainType.GetByType, so
                // the backend gets the concrete entity and supplier types rather than the
                // interfaces.
                var arg = new HasSupplierUpdateArg((_sourceEntity as IDomainObject).WorkingCopyId, NorrorelDomainType.GetByType(_sourceEntity.GetType()).Name, SelectedSupplier.Id, NorrorelDomainType.GetByType(SelectedSupplier.GetType()).Name);

                // A new Supplier instance is passed along with the argument serialized as JSON.
                var response =
                    await ExecuteFunction(ApiFunction.HasSupplierUpdate, new Supplier(), new FunctionArgument().WithJsonObject(arg), null);

                if (!response.Success)
                {
                    // ReasonFailure is cast to a translate token and shown as the message text.
                    // The false return keeps SaveAndClose from closing the dialog.
                    DialogProvider.ShowMessageBox(this, (NorrorelTranslateToken)response.ReasonFailure, NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.OK, MsgBoxImage.Error);
                    return false;
                }
                // Reset only after a successful call; after a failed call the flag stays true.
                AlreadyConfirmed = false;
            }
            else
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoSupplierSelected, BestmixToken.MsgBox_TitleWarning, MsgBoxButton.OK, MsgBoxImage.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always true; the real check for a selection happens inside Save.
        /// </summary>
        public bool CanSave => true;

        private WindowUserSetting _windowUserSetting;
        public WindowUserSetting WindowUserSetting
        {
            get => _windowUserSetting;
            set
            {
                if (Equals(_windowUserSetting, value)) return;
                _windowUserSetting = value;
                OnPropertyChanged();
            }
        }

        public async Task SaveAndClose()
        {
            // A failed or rejected save leaves the dialog open so the user can pick again.
            if (await Save())
            {
                await TryCloseAsync();
            }
        }
    }
}
