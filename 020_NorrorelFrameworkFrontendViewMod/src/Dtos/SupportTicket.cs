/*
 * Editable model for a support ticket raised from an exception, suitable for direct binding to a
 * form. The constructor pre-fills the title from the exception message and sets defaults for
 * message, screenshot, priority and type. Each property setter raises PropertyChanged only when
 * its value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Jaldatia.CustomerService.Freshdesk;

namespace Norrorel.Framework.Frontend.ViewModels.Dtos
{
    public class SupportTicket : INotifyPropertyChanged
    {
        private string _title;
        private string _message;
        private string _userEmail;
        private bool _includeScreenshot;
        private TicketPriority _ticketPriority;
        private TicketType _ticketType;

        public SupportTicket(Exception ex)
        {
            // A null exception or null message gives an empty title. Otherwise the message is cut
            // to its first 255 characters: a 300-character message keeps characters 0 to 254,
            // while a 40-character one is kept whole.
            Title = (ex?.Message??string.Empty).Substring(0, Math.Min(255, (ex?.Message??string.Empty).Length));
            // UserEmail is not set here and starts as null.
            Message = string.Empty;
            IncludeScreenshot = true;
            TicketPriority = TicketPriority.Medium;
            TicketType = TicketType.Bug;
        }

        [RequiredField]
        public string Title
        {
            get => _title;
            set
            {
                // The ordinal comparison is exact and case-sensitive, so changing only letter case
                // still counts as a change and notifies.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;
                _title = value;
                NotifyOfPropertyChange();
            }
        }

        [RequiredField]
        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                    return;
                _message = value;
                NotifyOfPropertyChange();
            }
        }

        [RequiredField]
        public string UserEmail
        {
            get => _userEmail;
            set
            {
                if (string.Equals(_userEmail, value, StringComparison.Ordinal))
                    return;
                _userEmail = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IncludeScreenshot
        {
            get => _includeScreenshot;
            set
            {
                if (_includeScreenshot == value)
                    return;
                _includeScreenshot = value;
                NotifyOfPropertyChange();
            }
        }

        [RequiredField]
        public TicketPriority TicketPriority
        {
            get => _ticketPriority;
            set
            {
                if (_ticketPriority == value)
                    return;
                _ticketPriority = value;
                NotifyOfPropertyChange();
            }
        }

        [RequiredField]
        public TicketType TicketType
        {
            get => _ticketType;
            set
            {
                if (_ticketType == value)
                    return;
                _ticketType = value;
                NotifyOfPropertyChange();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the name of the property whose setter calls this.
        /// </summary>
        protected void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
