/*
 * Backs a dialog that edits whether integer constraints apply during optimization. OnInitialized
 * loads a WorkingDataSet from the client context and copies its nullable flag into a bindable
 * property, defaulting to true when the flag is unset. Confirm writes the property back and
 * publishes the matching working-dataset key so listeners can react.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common;

public class EditOptimizationSettingsDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    public List<ITabManager> TabManagers { get; }
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_OptimizationSettings;
    public override NorrorelImage Image => BestmixImage.Optimize;

    public WorkingDataSet? Wds
    {
        get;
        set
        {
            // Skips the change notification when the new value equals the current one, so bindings
            // are not refreshed needlessly.
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    public bool ApplyIntegerConstraintsDuringOptimization
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    public bool IntegerOptimizationVisible => Permissions.HasFeature(BestmixFeature.IntegerOptimization, false);

    public EditOptimizationSettingsDialogViewModel(List<ITabManager> tabManagers)
    {
        WindowUserSetting = 
            UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey
                .EditOptimizationSettings_Dialog, 400, 200);
        ConfirmOverrideToken = NorrorelTranslateToken.Button_Save;
        TabManagers = tabManagers;
        UseModernStyle = false;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Wds is created here, so Confirm depends on initialization having run first.
        Wds = new WorkingDataSet(ClientContext);
        ApplyIntegerConstraintsDuringOptimization = Wds.ApplyIntegerConstraintsDuringOptimization ?? true;
    }

    public override async Task<bool> Confirm()
    {
        await Task.CompletedTask;

        // Writes the user's choice back, storing a definite value even if the dataset held null
        // before.
        Wds.ApplyIntegerConstraintsDuringOptimization = ApplyIntegerConstraintsDuringOptimization;

        // Subscribers are invoked through UiThreadInvoker, so their handlers run on the UI thread.
        await EventAggregator.PublishAsync(BestmixWorkingDatasetKey.ApplyIntegerConstraintsDuringOptimization,
            a => UiThreadInvoker.Invoke(a));

        return true;
    }
}
