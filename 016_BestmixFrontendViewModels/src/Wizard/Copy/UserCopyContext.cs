/*
 * Copy context for users, with the same defaults as the other single-entity contexts
 * (CopyToExisting, no argument, not selective). It also carries the subscription plan code and the
 * option list that SelectUserToCopyToViewModel fills from the entitlements lookup, so later pages
 * can read them through the shared context.
 */
namespace Bestmix.Frontend.ViewModels.Wizard.Copy
{
    public class UserCopyContext : CopyContext<Domain.DomainObjects.User>
    {
        public UserCopyContext(Norrorel.Framework.ListObjects.IListObject sourceEntity, Domain.DomainObjects.User targetEntity, Norrorel.Framework.DomainObjectInterfaces.ICopyArgument copyArgument = null, CopyMethod copyMethod = CopyMethod.CopyToExisting, bool canChangeCustomer = false, string entityPassword = null, bool isSelectiveCopy = false, Domain.Enums.CustomCopyType customCopyType = Domain.Enums.CustomCopyType.None) : base(sourceEntity, targetEntity, copyArgument, copyMethod, canChangeCustomer, entityPassword, isSelectiveCopy, customCopyType)
        {
        }

        private string _subscriptionPlanCode;

        public string SubscriptionPlanCode
        {
            get { return _subscriptionPlanCode; }
            set
            {
                // Ordinal comparison: null over null or an identical code raises no notification,
                // but a change in letter case does.
                if (string.Equals(_subscriptionPlanCode, value, StringComparison.Ordinal)) return;
                _subscriptionPlanCode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as an empty list, so readers get no entries rather than null until entitlements
        /// are loaded.
        /// </summary>
        private List<Norrorel.Framework.Core.SubscriptionPlanOption> _subscriptionPlanOptions = new List<Norrorel.Framework.Core.SubscriptionPlanOption>();

        public List<Norrorel.Framework.Core.SubscriptionPlanOption> SubscriptionPlanOptions
        {
            get { return _subscriptionPlanOptions; }
            set
            {
                // Compared by reference; the entitlements lookup assigns a new list, which raises
                // notification.
                if (Equals(_subscriptionPlanOptions, value)) return;
                _subscriptionPlanOptions = value;
                OnPropertyChanged();
            }
        }
    }
}
