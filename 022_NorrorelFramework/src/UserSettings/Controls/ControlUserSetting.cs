using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Tracking;

namespace Norrorel.Framework.UserSettings.Controls {
    /// <summary>
    /// Links one stored value to any number of controls. The static flag blocks Unregister calls
    /// made while any setting is applying values to a control.
    /// </summary>
    public class ControlUserSetting : UserSettingBase, IControlUserSetting {
        private static bool _isApplyingUserSettings;
        private readonly List<ISupportsUserSettings> _registeredControls = new List<ISupportsUserSettings>();
        
        public ControlUserSetting(NorrorelUserSettingKey userSettingKey, IUserSettingsVault userSettingsVault) : base(userSettingKey, userSettingsVault) {
        }

        public void Register(ISupportsUserSettings control) {
            if (control == null) {
                throw new NorrorelException(NorrorelExceptionCode.MissingUserSettings, $"Cannot Register USersetting '{UserSettingsKey}' on null Control");
            }

            if (!_registeredControls.Contains(control)) {
                _registeredControls.Add(control);

                // If we have not set default Serializedvalue, we try to set it from this control's state
                if (string.IsNullOrEmpty(DefaultSerializedValue)) {
                    DefaultSerializedValue = control.ReadUserSettingsFromControl();
                }
            }

            // Failures while applying are tracked, so a control with a bad stored value still gets
            // registered.
            try {
                control.ApplyUserSettingsToControl(SerializedValue);
            } catch (Exception ex) {
                NorrorelTracker.TrackException(ex);
            }
        }

        public void Unregister(ISupportsUserSettings control, bool refreshUserSetting = true) {
            if (_isApplyingUserSettings) {
                return;
            }

            if (control == null) {
                throw new NorrorelException(NorrorelExceptionCode.MissingUserSettings, $"Cannot Unregister USersetting '{UserSettingsKey}' on null Control");
            }

            if (_registeredControls.Contains(control)) {
                if (refreshUserSetting) {
                    // Reads the control's final state before removing it, so its last changes are
                    // saved.
                    RefreshUserSetting(control);
                }

                _registeredControls.Remove(control);
            }
        }

        /// <summary>
        /// When the user settings change, we want all registered controls to reload the values of this user setting.
        /// </summary>
        public override void OnUserSettingChanged() {
            foreach (var registeredControl in _registeredControls) {
                try {
                    _isApplyingUserSettings = true;
                    registeredControl.ApplyUserSettingsToControl(SerializedValue);
                } finally {
                    _isApplyingUserSettings = false;
                }
            }
        }

        /// <summary>
        /// Reads from the first registered control; with none registered, nothing changes.
        /// </summary>
        public override void RefreshUserSetting() {
            RefreshUserSetting(null);
        }

        public void RefreshUserSetting(ISupportsUserSettings control) {
            try {
                var registeredControl = control ?? _registeredControls.FirstOrDefault();
                if (registeredControl == null) {
                    return;
                }

                SerializedValue = registeredControl.ReadUserSettingsFromControl();

                // If we have not set default Serializedvalue, we try to set it from this control's state
                // E.g. on the first time this user setting is added to a vault, but used elsewhere
                if (string.IsNullOrEmpty(DefaultSerializedValue)) {
                    DefaultSerializedValue = SerializedValue;
                }
            } catch {
                // We catch any Exception to avoid a chain reaction of usersetting reapplications, but can be called directly to ignore any exceptions
            }
        }

        public void ReapplyUserSetting(ISupportsUserSettings control) {
            try {
                _isApplyingUserSettings = true;
                if (control == null) {
                    return;
                }

                control.ApplyUserSettingsToControl(SerializedValue);
            } finally {
                _isApplyingUserSettings = false;
            }
        }
        
        public void ResetInitialSettingsToControl(ISupportsUserSettings control) {
            try {
                _isApplyingUserSettings = true;
                if (control == null) {
                    return;
                }

                control.ApplyUserSettingsToControl(DefaultSerializedValue);
            } finally {
                _isApplyingUserSettings = false;
            }
        }
    }
}
