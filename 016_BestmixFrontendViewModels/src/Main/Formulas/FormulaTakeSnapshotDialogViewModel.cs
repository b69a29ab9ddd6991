/*
 * Backs a dialog that asks for a snapshot description before confirming. The constructor fills
 * Description with the current time and enables confirmation. OnInitialized then loads the window
 * setting and builds a form context whose required text field is bound to Description. While the
 * user types, OnDescriptionEditing recomputes the flag that CanConfirm returns, so confirming is
 * allowed only while the text is non-empty. TakeSnapshotContext stays null until OnInitialized
 * runs.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public class FormulaTakeSnapshotDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        /// <summary>
        /// Backing flag for CanConfirm, changed only by the constructor and OnDescriptionEditing.
        /// </summary>
        private bool _canConfirm;
        private NorrorelFormContext2<FormulaTakeSnapshotDialogViewModel> _takeSnapshotContext;
        private string _description;
        private NorrorelUserSettingKey _dialogUserSettingKey;

        public NorrorelFormContext2<FormulaTakeSnapshotDialogViewModel> TakeSnapshotContext
        {
            get { return _takeSnapshotContext; }
            set
            {
                if (Equals(_takeSnapshotContext, value))
                {
                    return;
                }

                _takeSnapshotContext = value;
                OnPropertyChanged(nameof(TakeSnapshotContext));
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                // The comparison is ordinal, so a change only in letter case still counts as a new
                // value and raises a notification.
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public NorrorelUserSettingKey DialogUserSettingKey
        {
            get { return _dialogUserSettingKey; }
            private set
            {
                if (Equals(_dialogUserSettingKey, value))
                {
                    return;
                }
                _dialogUserSettingKey = value;
                OnPropertyChanged(nameof(DialogUserSettingKey));
            }
        }

        public override bool CanConfirm => _canConfirm;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_TakeSnapshot;

        public override NorrorelImage Image => BestmixImage.Snapshot;

        public FormulaTakeSnapshotDialogViewModel()
        {
            // Starts true because the default description set next is never empty.
            _canConfirm = true;
            // Formats the time as 24-hour hours, minutes and seconds, e.g. 14:05:09.
            Description = DateTime.Now.ToString("HH:mm:ss"); // Default description
            UseModernStyle = false;
            DialogUserSettingKey = UserSettingKey.Formula_Snapshot_TakeSnapshot_Dialog;
        }

        public override Task OnInitialized()
        {
            // Reads the stored window setting for this dialog's key, creating one with 700 and 200
            // when none exists yet.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(DialogUserSettingKey, 700, 200);
            TakeSnapshotContext = CreateTakeSnapshotContext();

            return Task.CompletedTask;
        }

        private NorrorelFormContext2<FormulaTakeSnapshotDialogViewModel> CreateTakeSnapshotContext()
        {
            var context = new NorrorelFormContext2<FormulaTakeSnapshotDialogViewModel>(this);
            // The lambda binds the field to Description, and default focus makes this text box the
            // first input the user lands on.
            context.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.Description, onFieldUserEditing: OnDescriptionEditing).WithIsRequired(true).IsDefaultFocus = true;
            return context;
        }

        private Task OnDescriptionEditing(string description)
        {
            // An empty or null edit disables confirming: clearing the field sets the flag false,
            // and typing one character sets it true again.
            _canConfirm = description.IsNotNullOrEmpty();
            return Task.CompletedTask;
        }
    }
}
