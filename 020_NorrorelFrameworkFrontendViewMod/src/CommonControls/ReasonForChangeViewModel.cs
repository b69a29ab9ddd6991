/*
 * Dialog view model that edits an audit-trail reason for change and can be confirmed or cancelled.
 * The caller's AuditTrailReasonForChange object is edited in place rather than copied. Its
 * original text is saved on construction. On deactivation, the saved text is put back unless
 * Confirm ran first. A confirmed reason keeps its edited text with trailing whitespace removed.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls
{
    public class ReasonForChangeViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        private bool _confirmed;
        private readonly string _oldReasonForChange;

        private AuditTrailReasonForChange _reasonForChange;
        private NorrorelTranslateToken _audiTrailMessage;

        public override NorrorelImage Image => NorrorelImage.AuditTrail;

        public AuditTrailReasonForChange ReasonForChange
        {
            get => _reasonForChange;

            set
            {
                _reasonForChange = value;
                // CanConfirm depends on this object, so the confirm button state is refreshed
                // whenever a new reason object is assigned.
                NotifyOfPropertyChange(nameof(CanConfirm));
                NotifyOfPropertyChange(nameof(ReasonForChange));
            }
        }
        
        /// <summary>
        /// Text that is null, empty or only whitespace keeps the dialog from being confirmed.
        /// </summary>
        public override bool CanConfirm => !string.IsNullOrWhiteSpace(ReasonForChange.ReasonForChange);

        public NorrorelTranslateToken AudiTrailMessage
        {
            get => _audiTrailMessage;
            set
            {
                _audiTrailMessage = value;
                NotifyOfPropertyChange(nameof(AudiTrailMessage));
            }
        }
        
        
        public ReasonForChangeViewModel(AuditTrailReasonForChange reasonForChange, NorrorelTranslateToken? audiTrailMessage = null)
        {
            DialogTitle = NorrorelTranslateToken.UILabel_AuditTrail;
            UseModernStyle = false;
            ReasonForChange = reasonForChange;
            _oldReasonForChange = reasonForChange.ReasonForChange;
            // Restores or creates the saved window setting for this dialog, with 800 and 300
            // passed as the defaults; UserSettingsService must already be set at this point.
            WindowUserSetting = UserSettingsService!.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.ReasonForChange_Dialog, 800, 300);
            AudiTrailMessage = audiTrailMessage;
        }

        public override Task<bool> Confirm()
        {
            // Set before the base call so that a deactivation triggered while confirming sees the
            // confirmed state.
            _confirmed = true;
            return base.Confirm();
        }

   
        public override Task OnDeactivated(bool close)
        {
            // Any close that did not go through Confirm, such as cancel or closing the window,
            // discards the user's edits by restoring the saved text.
            if(!_confirmed)
            {
                ReasonForChange.ReasonForChange = _oldReasonForChange;
            }
            else
            {
                ReasonForChange.ReasonForChange = ReasonForChange.ReasonForChange?.TrimEnd();
            }
            return base.OnDeactivated(close);
        }
    }
}
