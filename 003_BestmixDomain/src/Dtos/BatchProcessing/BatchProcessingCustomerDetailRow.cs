/*
 * Represents one customer row in a batch operation, storing customer, responsible-user and
 * template ids and resolving each to its list object on read. Id is the customer id as text. A
 * single NoUpdateRights flag drives the status: StatusToken, StatusImage and StatusMessage are all
 * computed from it, so its setter notifies all three.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingCustomerDetailRow : BatchProcessingRowBase
    {
        /// <summary>
        /// For example, CustomerId 42 gives Id "42".
        /// </summary>
        [JsonIgnore] public override string Id => $"{CustomerId}";


        private int _customerId;
        public int CustomerId
        {
            get => _customerId;
            set
            {
                if (_customerId == value) return;
                _customerId = value;
                // Id and Customer derive from CustomerId, so both are re-announced along with it.
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }
        [JsonIgnore] public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);



        private int _responsibleId;

        [JsonIgnore] public ListUser Responsible => GetListObject<ListUser>(ResponsibleId);

        public int ResponsibleId
        {
            get => _responsibleId;
            set
            {
                if (_responsibleId == value)
                    return;
                _responsibleId = value;
                NotifyOfPropertyChange(nameof(Responsible));
                NotifyOfPropertyChange(nameof(ResponsibleId));
            }
        }

        private int _templateId;

        [JsonIgnore] public ListCustomerTemplate Template => GetListObject<ListCustomerTemplate>(TemplateId);

        public int TemplateId
        {
            get => _templateId;
            set
            {
                if (_templateId == value)
                {
                    return;
                }
                _templateId = value;
                NotifyOfPropertyChange(nameof(Template));
                NotifyOfPropertyChange(nameof(TemplateId));
            }
        }

        /// <summary>
        /// Message for status
        /// </summary>
        [JsonIgnore] public NorrorelTranslateToken StatusToken => NoUpdateRights ? BestmixToken.UILabel_NoUpdateRights : null;

        private bool _noUpdateRights;

        public bool NoUpdateRights
        {
            get => _noUpdateRights;
            set
            {
                if (_noUpdateRights == value)
                    return;
                _noUpdateRights = value;
                // StatusImage and StatusMessage read StatusToken, which reads this flag, so all
                // three must be notified. With the flag true, the token is the no-update-rights
                // label, the image is Cancel and the message is that same label. With it false,
                // the token is null, the image is Ok and the message is the can-be-updated label.
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(StatusImage));
                NotifyOfPropertyChange(nameof(StatusMessage));
                NotifyOfPropertyChange(nameof(NoUpdateRights));
            }
        }

        /// <summary>
        /// Status image
        /// </summary>
        [JsonIgnore] public NorrorelImage StatusImage => StatusToken != null ? NorrorelImage.Cancel : NorrorelImage.Ok;

        /// <summary>
        /// Status message
        /// </summary>
        [JsonIgnore]
        public NorrorelTranslateToken StatusMessage => StatusToken != null
            ? BestmixToken.UILabel_NoUpdateRights
            : BestmixToken.UILabel_CanBeUpdated;
    }
}
