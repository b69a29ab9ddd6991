/*
 * Keeps login fields for a user on top of the tenant server settings it inherits, and raises
 * PropertyChanged only when a string value really changes under ordinal comparison. The copying
 * constructor takes the tenant description, tenant guid and server URL from an existing settings
 * object.
 */
using Norrorel.Framework.DomainObjects.Dtos;
using System;
using System.ComponentModel;

namespace Bestmix.Frontend.ViewModels.Startup
{
    public class LoginSettings: TenantServerSettings, INotifyPropertyChanged
    {
        private string userName;
        private string loginAs;
        private string subscriptionPlanName;

        /// <summary>
        /// The field target puts NonSerialized on the event's hidden backing field, so serializing
        /// the settings does not try to serialize subscribed handlers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public string UserName
        {
            get { return userName; }
            set
            {
                // The comparison is ordinal, so a value that differs only in letter case counts as
                // a change and notifies. An equal value, including null replaced by null, returns
                // without raising the event.
                if (string.Equals(userName, value, StringComparison.Ordinal))
                    return;

                userName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UserName)));
            }
        }
        public string LoginAs
        {
            get { return loginAs; }
            set
            {
                if (string.Equals(loginAs, value, StringComparison.Ordinal))
                    return;

                loginAs = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LoginAs)));
            }
        }
        public string SubscriptionPlanName
        {
            get { return subscriptionPlanName; }
            set
            {
                if (string.Equals(subscriptionPlanName, value, StringComparison.Ordinal))
                    return;

                subscriptionPlanName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubscriptionPlanName)));
            }
        }

        public LoginSettings()
        {

        }
        /// <summary>
        /// Each copy is null-conditional, so passing null leaves all three values null instead of
        /// throwing.
        /// </summary>
        public LoginSettings(TenantServerSettings tenantServerSettings)
        {
            TenantDescription = tenantServerSettings?.TenantDescription;
            TenantGuid = tenantServerSettings?.TenantGuid;
            ServerUrl = tenantServerSettings?.ServerUrl;
        }

        /// <summary>
        /// When there are no subscribers, the null-conditional call invokes nothing.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
