/*
 * Wraps the static Freshdesk caller for one configured product. The constructor stores the API
 * key, requester email, product id, product name and version. Each CreateTicket call first copies
 * the key into the caller's shared static APIKey, then turns the enums into a type label and a
 * priority number and forwards the call. One overload returns the response text and the other
 * returns a FreshDeskResponse.
 */
using System.Collections.Generic;

namespace Jaldatia.CustomerService.Freshdesk
{
    public enum TicketType
    {
        Bug,
        ToBeDecided,
    }

    public enum TicketPriority
    {
        Low = 1,
        Medium = 2,
        High = 3,
        Urgent = 4
    }

    public class FreshdeskFacade
    {
        private readonly string _apiKey;
        private readonly string _keyUserEmail;
        private readonly int _productId;
        private readonly string _productName;
        private readonly string _version;
        private readonly Dictionary<TicketType, string> _ticketTypes;

        public FreshdeskFacade(string apiKey, string keyUserEmail, int productId, string productName, string version)
        {
            _apiKey = apiKey;
            _keyUserEmail = keyUserEmail;
            _productId = productId;
            _productName = productName;
            _version = version;

            // These labels are among the values the caller's type switch accepts, so they are sent
            // unchanged rather than being replaced by "Bug".
            _ticketTypes = new Dictionary<TicketType, string>()
                {
                    { TicketType.Bug, "Bug" },
                    { TicketType.ToBeDecided, "To be Decided" }
                };
        }

        /// <summary>
        /// Passes string.Empty as the name and puts _version in the caller's area position, so the
        /// version is sent as the area custom field. The caller's bool result is dropped and only
        /// the text is returned.
        /// </summary>
        public string CreateTicket(string subject, string message, TicketPriority priority, TicketType type, string attachment = "")
        {
            FreshdeskCaller.APIKey = _apiKey;

            var typeLabel = _ticketTypes[type];
            var priorityId = (int)priority;
            var response = string.Empty;

            FreshdeskCaller.CreateTicket(subject, message, _keyUserEmail, out response, string.Empty, _productId, priorityId, typeLabel, _productName, _version, attachment);

            return response;
        }
        public FreshDeskResponse CreateTicket(TicketPriority priority, TicketType type, string subject, string message, string attachment = "")
        {
            FreshdeskCaller.APIKey = _apiKey;

            var typeLabel = _ticketTypes[type];
            var priorityId = (int)priority;

            return FreshdeskCaller.CreateTicket(subject, message, _keyUserEmail, string.Empty, _productId, priorityId, typeLabel, _productName, _version, attachment);
        }
    }


}
