/*
 * A dialog that asks for a snapshot description, prefilled with the current time as hours, minutes
 * and seconds. OnInitialized loads the stored window size and builds a form with a single required
 * description field that takes focus by default. Every edit of that field recomputes whether
 * Confirm is allowed, and CanConfirm reports that stored result.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

public class ProductionOrderTakeSnapshotDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    private bool _canConfirm;
    private NorrorelFormContext2<ProductionOrderTakeSnapshotDialogViewModel> _takeSnapshotContext;
    private string _description;
    private NorrorelUserSettingKey _dialogUserSettingKey;

    public NorrorelFormContext2<ProductionOrderTakeSnapshotDialogViewModel> TakeSnapshotContext
    {
        get => _takeSnapshotContext;
        set
        {
            if (Equals(_takeSnapshotContext, value)) return;
            _takeSnapshotContext = value;
            OnPropertyChanged(nameof(TakeSnapshotContext));
        }
    }
    public string Description
    {
        get => _description;
        set
        {
            if (string.Equals(_description, value, System.StringComparison.Ordinal)) 
                return;
            _description = value;
            OnPropertyChanged(nameof(Description));
        }
    }

    public NorrorelUserSettingKey DialogUserSettingKey
    {
        get => _dialogUserSettingKey;
        private set
        {
            if (Equals(_dialogUserSettingKey, value)) 
                return;
            _dialogUserSettingKey = value;
            OnPropertyChanged(nameof(DialogUserSettingKey));
        }
    }

    public override bool CanConfirm => _canConfirm;
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_TakeSnapshot;
    public override NorrorelImage Image => BestmixImage.Snapshot;

    public ProductionOrderTakeSnapshotDialogViewModel()
    {
        // Confirm starts enabled because the description is prefilled with the time.
        _canConfirm = true;
        Description = System.DateTime.Now.ToString("HH:mm:ss");
        UseModernStyle = false;
        DialogUserSettingKey = UserSettingKey.ProductionOrder_Snapshot_TakeSnapshot_Dialog;
    }

    public override Task OnInitialized()
    {
        // Uses 700 by 200 as the window size when no stored setting exists for this key.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(DialogUserSettingKey, 700,200);

        TakeSnapshotContext = CreateTakeSnapshotContext();

        return Task.CompletedTask;
    }
    
    private NorrorelFormContext2<ProductionOrderTakeSnapshotDialogViewModel> CreateTakeSnapshotContext()
    {
        var ctx = new NorrorelFormContext2<ProductionOrderTakeSnapshotDialogViewModel>(this);
        // OnDescriptionEditing is attached as the field's editing callback, which keeps the
        // Confirm state in step with the text.
        ctx.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.Description, DisplayWidth.Enlarged3x, false, null, OnDescriptionEditing)
            .WithIsRequired()
            .IsDefaultFocus = true;

        return ctx;
    }

    private Task OnDescriptionEditing(string description)
    {
        // A null or empty description disables Confirm. This method only updates the stored flag
        // and raises no property change itself.
        _canConfirm = description.IsNotNullOrEmpty();
        return Task.CompletedTask;
    }
}
