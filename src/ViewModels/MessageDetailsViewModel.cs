/*
 * Holds the message shown on the details page and derives the page title from it, which is empty
 * while no message is set.
 */
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Models;

namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    public class MessageDetailsViewModel : BaseViewModel
    {
        Message selectedMessage;
        public Message SelectedMessage
        {
            get => selectedMessage;
            set
            {
                if (Equals(selectedMessage, value))
                    return;

                selectedMessage = value;
                // PageTitle is raised as well, since it is computed from the message.
                RaisePropertyChanged(nameof(PageTitle));
                RaisePropertyChanged(nameof(SelectedMessage));
            }
        }

        public string PageTitle => SelectedMessage != null ? SelectedMessage.Title : "";

        public MessageDetailsViewModel()
        {
        }
    }
}
