/*
 * Shows a dialog where the user picks one supplier from a lookup and, on confirm, asks the API to
 * load that supplier into the target entity given to the constructor. OnInitialized builds a
 * single-field form, and the form's lookup callback writes SelectedSupplier. That property drives
 * CanConfirm. Confirm also uses AlreadyConfirmed to keep confirmation disabled while its API call
 * is awaited.
 */
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Main;

public class SupplierLoadDialogViewModel :
    DialogViewModelBase,
    ICanConfirm,
    ICanCancel
{
    private NorrorelFormContext<SupplierLoadDialogViewModel> _selectSupplierFormContext;
    private ListSupplier _selectedSupplier;
    private bool _alreadyConfirmed;

    private readonly IHasSupplier _targetEntity;
    public NorrorelFormContext<SupplierLoadDialogViewModel> SelectSupplierFormContext
    {
        get => _selectSupplierFormContext;
        set
        {
            if (Equals(_selectSupplierFormContext, value)) return;
            _selectSupplierFormContext = value;
            OnPropertyChanged(nameof(SelectSupplierFormContext));
        }
    }

    public override NorrorelImage Image => BestmixImage.Suppliers;

    /// <summary>
    /// Confirm is enabled only once a supplier is picked and no load is running. Both inputs raise
    /// a CanConfirm notification when they change, so the button state follows them.
    /// </summary>
    public override bool CanConfirm => SupplierSelected && !AlreadyConfirmed;

    public ListSupplier SelectedSupplier
    {
        get => _selectedSupplier;
        set
        {
            if (Equals(_selectedSupplier, value)) return;
            _selectedSupplier = value;
            // The dependent properties are notified so the confirm button is re-evaluated as soon
            // as the lookup changes the selection.
            OnPropertyChanged(nameof(SupplierSelected));
            OnPropertyChanged(nameof(CanConfirm));
            OnPropertyChanged(nameof(SelectedSupplier));
        }
    }

    private bool SupplierSelected => SelectedSupplier != null;

    private bool AlreadyConfirmed
    {
        get => _alreadyConfirmed;
        set
        {
            if (_alreadyConfirmed == value) return;
            _alreadyConfirmed = value;
            OnPropertyChanged(nameof(CanConfirm));
            OnPropertyChanged(nameof(AlreadyConfirmed));
        }
    }

    public SupplierLoadDialogViewModel(IHasSupplier targetEntity)
    {
        UseModernStyle = false;
        DialogTitle = BestmixToken.UiLabel_LoadSupplier;
        ConfirmOverrideToken = NorrorelTranslateToken.Ok;
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
            UserSettingKey.Supplier_Load_Dialog,
            800,
            450);
        _targetEntity = targetEntity;
    }

    public override async Task OnInitialized()
    {
        await SetSelectSupplierFormContext();
    }

    public async Task SetSelectSupplierFormContext()
    {
        var filter = new NorrorelFilter<ListSupplier>(
            x => x.HasReadPermission, NorrorelFilterOperator.Equals, true);
        // The filter limits the lookup to suppliers with read permission. The full list is fetched
        // first and handed to the lookup together with that filter.
        var suppliers = await ApiClient.GetListObjects<ListSupplier>(null, false);
        var formContext = new NorrorelFormContext<SupplierLoadDialogViewModel>();
        formContext.AddFieldForeignKeyLookup(
            null,
            this,
            BestmixDomainType.Supplier.TranslateToken,
            x => x.SelectedSupplier,
            suppliers,
            filter,
            null,
            arg =>
            {
                // The callback stores the choice and reports success. If the lookup passes null,
                // the selection is cleared and Confirm becomes disabled again.
                SelectedSupplier = arg; 
                return Task.FromResult(true);
            });
        // The form reads its values from this dialog itself, which is how the x =>
        // x.SelectedSupplier expression resolves.
        formContext.DynamicEntity = () => this;
        SelectSupplierFormContext = formContext;
    }

    /// <summary>
    /// Loads the selected supplier into the target entity.
    /// </summary>
    public override async Task<bool> Confirm()
    {
        // Without a selection no API call is made, yet the method still returns true.
        if (SupplierSelected)
        {
            // Setting this flag disables Confirm while the load is awaited, so a repeated click
            // cannot start a second load.
            AlreadyConfirmed = true;
            // The selected supplier's Id is passed twice, followed by the domain type name
            // resolved from the list object's runtime type.
            await ExecuteFunction(ApiFunction.HasSupplierLoad, _targetEntity as IDomainObject,
                new FunctionArgument()
                    .WithInt(SelectedSupplier.Id)
                    .WithInt(SelectedSupplier.Id)
                    .WithString(NorrorelDomainType.GetByType(SelectedSupplier.GetType()).Name));
            // Clearing the flag after the call makes Confirm available again for the same
            // selection.
            AlreadyConfirmed = false;
        }

        return true;
    }
}
