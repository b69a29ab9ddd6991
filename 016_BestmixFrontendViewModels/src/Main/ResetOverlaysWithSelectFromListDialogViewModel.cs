/*
 * Adds an optional lookup to a list-selection dialog with confirmation, for picking a
 * reset-overlays type that is remembered in user settings. When the lookup is enabled, the
 * constructor gets the settings key, restores the saved type name and then builds a form context
 * that binds a lookup field to ResetOverlaysTypeName. Each change in that lookup writes the new
 * name back under the same key. On confirmation, the chosen type's translated value is passed into
 * the warning message; without the lookup, the base warning message is shown unchanged.
 */
namespace Bestmix.Frontend.ViewModels.Main
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Enums;
    using Norrorel.Framework.Frontend.Classes.Form;
    using Norrorel.Framework.Frontend.Enums;
    using Norrorel.Framework.ListObjects;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.TranslateTokens;
    using Bestmix.Frontend.ViewModels.Builders;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class ResetOverlaysWithSelectFromListDialogViewModel<TList> : SelectFromListDialogWithConfirmationViewModel<TList>
        where TList : class, IListObject
    {
        private bool showResetOverlaysLookup;
        private NorrorelUserSettingKey resetOverlaysTypeKey;
        private string resetOverlaysTypeName;
        private INorrorelFormContext resetOverlaysContext;

        public ResetOverlaysWithSelectFromListDialogViewModel(IEnumerable<int> preselectedIds,  NorrorelTranslateToken warningMessage, bool showResetOverlayLookup, List<BestmixResetOverlaysType> resetOverlayTypes)
            : base(preselectedIds, BestmixToken.Button_ResetOverlays, BestmixToken.UILabel_ResetOverlays, BestmixToken.Button_ResetOverlays, warningMessage)
        {
            this.ShowResetOverlaysLookup = showResetOverlayLookup;
            this.ResetOverlayTypes = resetOverlayTypes;

            if (this.ShowResetOverlaysLookup)
            {
                // The key must exist before the saved value is read below and before
                // ResetOverlayTypeChanged writes to it.
                this.ResetOverlaysTypeKey = this.GetOrCreateUserSettingsKey();

                var savedResetOverlayType = this.UserSettingsService.Controls.GetValueForKey(this.ResetOverlaysTypeKey.Name);
                // The saved value is matched by exact string equality. If nothing matches, the
                // first type's name is used; with an empty type list, the name stays null.
                this.ResetOverlaysTypeName = resetOverlayTypes.FirstOrDefault(x => x.Name == savedResetOverlayType)?.Name ?? resetOverlayTypes.FirstOrDefault()?.Name;
                // Built last, so the context's Entity already carries the restored name.
                this.ResetOverlaysContext = this.CreateResetOverlaysContext();
            }
        }

        public bool ShowResetOverlaysLookup
        {
            get => this.showResetOverlaysLookup;
            private set
            {
                // Each setter raises a change notification only when the value actually differs.
                if (this.showResetOverlaysLookup == value)
                {
                    return;
                }

                this.showResetOverlaysLookup = value;
                this.OnPropertyChanged();
            }
        }

        public List<BestmixResetOverlaysType> ResetOverlayTypes { get; }

        public NorrorelUserSettingKey ResetOverlaysTypeKey
        {
            get => this.resetOverlaysTypeKey;
            private set
            {
                if (Equals(this.resetOverlaysTypeKey, value))
                {
                    return;
                }

                this.resetOverlaysTypeKey = value;
                this.OnPropertyChanged();
            }
        }

        public string ResetOverlaysTypeName
        {
            get => this.resetOverlaysTypeName;
            private set
            {
                // The comparison is ordinal, so names differing only in letter case count as a
                // change.
                if (string.Equals(this.resetOverlaysTypeName, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.resetOverlaysTypeName = value;
                this.OnPropertyChanged();
            }
        }

        public INorrorelFormContext ResetOverlaysContext
        {
            get => this.resetOverlaysContext;
            private set
            {
                if (Equals(this.resetOverlaysContext, value))
                {
                    return;
                }

                this.resetOverlaysContext = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The message box result is returned as-is, so OK, Cancel and any null from the dialog
        /// provider all reach the caller.
        /// </summary>
        protected override bool? ShowConfirmSelectionWarning()
        {
            // The type is looked up by the currently selected name, so this depends on the
            // constructor having set ResetOverlaysTypeName.
            NorrorelTranslateToken message = this.ShowResetOverlaysLookup
                ? this.WarningMessage.WithParamsToLower(BestmixResetOverlaysType.GetByName(this.ResetOverlaysTypeName).TranslateToken.TokenTranslatedValue)
                : this.WarningMessage;
            return this.DialogProvider.ShowMessageBox(this, message, this.WarningTitle, MsgBoxButton.OKCancel, MsgBoxImage.Warning);
        }

        private INorrorelFormContext CreateResetOverlaysContext()
        {
            // With Entity set to this dialog, the field selector x => x.ResetOverlaysTypeName
            // reads this instance's property.
            NorrorelFormContext<ResetOverlaysWithSelectFromListDialogViewModel<TList>> result = new(null)
            {
                LabelWidth = 150,
                ShowLabels = true,
                Entity = this
            };
            List<BestmixResetOverlaysType> resetOverlaysTypes = this.ResetOverlayTypes;
            result.AddFieldEnumLookup(
                BestmixToken.UILabel_ResetOverlays,
                x => x.ResetOverlaysTypeName,
                resetOverlaysTypes,
                this.ResetOverlayTypeChanged,
                DisplayWidth._150);
            return result;
        }

        /// <summary>
        /// Sets the property first, so the value persisted is the same one the view now shows.
        /// </summary>
        private Task ResetOverlayTypeChanged(string arg)
        {
            this.ResetOverlaysTypeName = arg;
            this.UserSettingsService.Controls.SetValueForKey(this.ResetOverlaysTypeKey.Name, this.ResetOverlaysTypeName, false);

            return Task.CompletedTask;
        }

        private NorrorelUserSettingKey GetOrCreateUserSettingsKey()
        {
            var settingCategory = BestmixUserSettingCategory.BatchProcessing;
            // Key names join the list object's domain type name and the dialog title name, e.g.
            // "Order" and "T" give "Order_T". Each list type therefore keeps its own saved choice
            // under the BatchProcessing category.
            return NorrorelUserSettingKey.GetOrCreateKey(settingCategory, NorrorelDomainType.GetByType(typeof(TList)).Name + "_" + this.DialogTitle.Name);
        }
    }
}
