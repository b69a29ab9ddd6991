/*
 * A confirm/cancel dialog that collects a description for a new multiblend snapshot. The
 * constructor fills the description with the current time and sets the user setting key.
 * OnInitialized then uses that key to load the window setting and builds a form with a single
 * required description field. While the field is edited, the confirm button follows whether the
 * text is filled in.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    public class RecipeMultiblendTakeSnapshotDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        /// <summary>
        /// Starts as true because the default description is already filled in. After that it
        /// changes only through OnDescriptionEditing.
        /// </summary>
        private bool _canConfirm;
        private NorrorelFormContext2<RecipeMultiblendTakeSnapshotDialogViewModel> _takeSnapshotContext;
        private string _description;
        private NorrorelUserSettingKey _dialogUserSettingKey;

        public NorrorelFormContext2<RecipeMultiblendTakeSnapshotDialogViewModel> TakeSnapshotContext
        {
            get => _takeSnapshotContext;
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
            get => _description;
            set
            {
                if (string.Equals(_description, value))
                {
                    return;
                }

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

        public RecipeMultiblendTakeSnapshotDialogViewModel()
        {
            _canConfirm = true;
            // The default description is the current local time as hours, minutes and seconds, for
            // example "14:05:09".
            Description = DateTime.Now.ToString("HH:mm:ss");

            UseModernStyle = false;
            DialogUserSettingKey = UserSettingKey.Multiblend_Snapshot_TakeSnapshot_Dialog;
        }

        public override Task OnInitialized()
        {
            // The window setting is fetched or created under DialogUserSettingKey, which the
            // constructor has already set, with 700.0 and 200.0 passed as its defaults.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(DialogUserSettingKey, 700.0, 200.0);
            TakeSnapshotContext = CreateTakeSnapshotContext();
            return Task.CompletedTask;
        }

        private NorrorelFormContext2<RecipeMultiblendTakeSnapshotDialogViewModel> CreateTakeSnapshotContext()
        {
            var result = new NorrorelFormContext2<RecipeMultiblendTakeSnapshotDialogViewModel>(this);
            // The field is bound to Description, marked required and given the default focus.
            // Edits go through OnDescriptionEditing, which keeps CanConfirm in step with the text.
            result.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.Description, DisplayWidth.HalfColumn, onFieldUserEditing: OnDescriptionEditing).WithIsRequired()
                .IsDefaultFocus = true;
            return result;
        }

        private Task OnDescriptionEditing(string description)
        {
            // CanConfirm follows the IsNotNullOrEmpty check on the text being edited, rather than
            // on the bound Description property.
            _canConfirm = description.IsNotNullOrEmpty();
            return Task.CompletedTask;
        }
    }
}
