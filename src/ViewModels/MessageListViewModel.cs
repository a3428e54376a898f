/*
 * Keeps a paged list of messages from App.DataService, a filtered view of it driven by the search
 * text, and a badge count of unread messages. The constructor starts the first load in the
 * background and refreshes on every push notification. LoadMessages fetches only while Messages is
 * null, so RefreshMessages resets paging and clears the list before calling it, and
 * LoadMoreMessages appends later pages of 20 until an empty page comes back. Reading, deleting and
 * opening a message go through the data service and then update both collections and the badge.
 */
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    public class MessageListViewModel : BaseViewModel
    {
        /// <summary>
        /// Created on first use and reused for every message opened afterwards.
        /// </summary>
        MessageDetailsPage messageDetailsPage;
        ObservableCollection<Message> messages;
        ObservableCollection<Message> filteredMessages;

        public Command DeleteMessageCommand { get; }
        public Command SetMessageReadCommand { get; }
        public Command LoadMoreCommand { get; }

        readonly int pageSize = 20;
        /// <summary>
        /// Zero-based page number of the last page fetched.
        /// </summary>
        int pageIndex = 0;
        /// <summary>
        /// Set once a page comes back empty; only RefreshMessages clears it.
        /// </summary>
        bool isEndOfList = false;
        /// <summary>
        /// Internal guard against overlapping load-more calls, kept apart from the IsLoadingMore
        /// property the view sees.
        /// </summary>
        bool isloadingMore = false;

        public ObservableCollection<Message> Messages
        {
            get => messages;
            set
            {
                if (Equals(Messages, value))
                    return;

                messages = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<Message> FilteredMessages
        {
            get => filteredMessages;
            set
            {
                if (Equals(FilteredMessages, value))
                    return;

                filteredMessages = value;
                RaisePropertyChanged(nameof(NoResults));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// True only for a loaded, empty result while no refresh is running; a null list means not
        /// loaded yet, so it reports no empty state.
        /// </summary>
        public bool NoResults => FilteredMessages != null
                                 && !FilteredMessages.Any()
                                 && !IsRefreshing;

        public MessageListViewModel()
        {
            PullToRefreshCommand = new Command(async () => await RefreshMessages());
            LoadMoreCommand = new Command(async () => await LoadMoreMessages());
            // Each push notification triggers a full refresh back to the first page.
            App.Instance.PushNotificationRecieved += PushNotificationRecieved;

            DeleteMessageCommand = new Command<Message>(async (Message message) => await DeleteMessage(message));

            SetMessageReadCommand = new Command<Message>(async (Message message) => await SetMessageRead(message.Id));

            // The first load runs on the thread pool, so the constructor returns before any
            // messages exist.
            Task.Run(async () => await LoadMessages());
        }

        private async void PushNotificationRecieved(object sender, EventArgs e)
        {
            await RefreshMessages();
        }

        string searchText;

        public string SearchText
        {
            get => searchText;
            set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal))
                    return;

                searchText = value;
                RaisePropertyChanged();
                // Every change of the text, including clearing it, rebuilds the filtered list at
                // once.
                SearchMessages(searchText);
            }
        }

        /// <summary>
        /// Finds the message (refreshing if needed), shows it on the shared details page, and marks
        /// it read only after the page has been pushed.
        /// </summary>
        public async void LoadMessage(int messageId)
        {
            var message = await GetMessage(messageId, nameof(LoadMessage));
            if (message == null)
                return;

            if (messageDetailsPage == null)
            {
                messageDetailsPage = new MessageDetailsPage();
            }

            messageDetailsPage.ViewModel.SelectedMessage = message;

            await App.PushModal(messageDetailsPage);

            await SetMessageRead(message.Id);
        }

        public void SearchMessages(string searchText)
        {
            // An empty or whitespace search shows the full list itself rather than a copy, as does
            // a search typed before the first load; that load applies the search.
            if (string.IsNullOrWhiteSpace(searchText) || Messages == null)
            {
                FilteredMessages = Messages;
            }
            else
            {
                // A message matches when the normalized text occurs in its body or title, and the
                // matches are sorted newest first into a new collection.
                FilteredMessages = new ObservableCollection<Message>(Messages.Where(
                    b => b.Body.NormalizeForSearch().Contains(searchText.NormalizeForSearch())
                    || b.Title.NormalizeForSearch().Contains(searchText.NormalizeForSearch()))
                .OrderByDescending(x => x.Sent));
            }

            // Raised here as well, since assigning the same list to FilteredMessages raises
            // nothing.
            RaisePropertyChanged(nameof(NoResults));
        }

        bool isLoadingMessages;

        public async Task LoadMessages()
        {
            try
            {
                // A call made while a load is running returns at once rather than waiting for it.
                if (isLoadingMessages)
                    return;

                isLoadingMessages = true;

                IsRefreshing = true;

                RaisePropertyChanged(nameof(NoResults));

                // An already loaded list is kept as is; the finally block still clears the flags.
                if (Messages != null)
                    return;

                // A null reply is treated as no messages, so Messages becomes empty, not null, and
                // NoResults can show.
                var messages = await App.DataService.GetMessages(pageSize, pageIndex) ?? new List<Message>();

                Messages = new ObservableCollection<Message>(
                    messages.OrderByDescending(b => b.Sent));

                // Reapplies any search typed before or during the load.
                SearchMessages(SearchText);

                SetBadgeCount();
            }
            catch (Exception e)
            {
                App.Logger.Log(LogType.Exception, "MessageListViewModel/LoadMessages", e.ToString(), e);
            }
            finally
            {
                IsRefreshing = false;
                isLoadingMessages = false;
                RaisePropertyChanged(nameof(NoResults));
            }
        }

        public async Task LoadMoreMessages()
        {
            try
            {
                if (isloadingMore || isEndOfList)
                    return;

                isloadingMore = true;

                IsLoadingMore = true;

                await Task.Delay(1000);

                // Nothing is appended before the first page has loaded.
                if (Messages == null)
                {
                    isloadingMore = false;
                    IsLoadingMore = false;
                    return;
                }

                // The index is advanced before the request; the catch block steps it back.
                pageIndex++;

                var messages = await App.DataService.GetMessages(pageSize, pageIndex);

                if (messages != null && messages.Any())
                {
                    // Each page is sorted newest first on its own and added at the end, so the
                    // order holds within a page and across pages only as the pages come back.
                    foreach (var message in messages.OrderByDescending(b => b.Sent))
                        Messages.Add(message);

                    // With no search, FilteredMessages is the same instance as Messages and
                    // already shows the added items; the call then only raises NoResults.
                    SearchMessages(SearchText);
                }
                else
                    isEndOfList = true;

                isloadingMore = false;

                IsLoadingMore = false;

                SetBadgeCount();
            }
            catch (Exception e)
            {
                App.Logger.Log(LogType.Exception, "MessageListViewModel/LoadMoreMessages", e.ToString(), e);
                // The page that failed is asked for again on the next load more.
                pageIndex--;
                isloadingMore = false;
                IsLoadingMore = false;
            }
        }

        public async Task RefreshMessages()
        {
            // A refresh loads the first page again, so paging starts over.
            pageIndex = 0;
            isEndOfList = false;
            Messages = null;
            await LoadMessages();
        }

        /// <summary>
        /// The message stays in both lists if the service returns null.
        /// </summary>
        public async Task DeleteMessage(Message message)
        {
            message.IsUpdating = true;
            StartProgress();

            var result = await App.DataService.DeleteMessage(message.Id);

            if (result != null)
            {
                if (Messages.Contains(message))
                    Messages.Remove(message);

                // When no search is active both names refer to one collection, so after the first
                // removal this Contains is false and nothing is removed twice.
                if (FilteredMessages.Contains(message))
                    FilteredMessages.Remove(message);

                SetBadgeCount();

                RaisePropertyChanged(nameof(NoResults));
            }

            message.IsUpdating = false;
            await FinishProgress();
        }

        public async Task SetSelectedMessage(Message message)
        {
            if (message != null)
            {
                // An unread message lowers the badge locally at once, and it never goes below zero.
                if (BadgeCount > 0 && !message.IsRead)
                    BadgeCount--;

                // Adds a "messageId" entry holding the id when none exists, creating the list if
                // it is null, before the message's Data is passed to the app's notification
                // handling.
                if (message.MessageData == null || !message.MessageData.Any(b => b.Name == "messageId"))
                    (message.MessageData ??= new List<MessageData>()).Add(new MessageData
                    {
                        Name = "messageId",
                        Value = message.Id.ToString()
                    });

                await App.Instance.HandleNotificationAction(message.Data);
            }
        }

        public async Task SetMessageRead(int messageId)
        {
            var originalMessage = await GetMessage(messageId, nameof(SetMessageRead));

            if (originalMessage == null)
                return;

            if (originalMessage.IsRead == true)
                return;

            originalMessage.IsUpdating = true;
            StartProgress();

            // At this point IsRead is false, so true is sent; ConfigureAwait(false) lets the rest
            // of the method resume off the calling thread.
            var result = await App.DataService.SetMessageRead(originalMessage.Id, !originalMessage.IsRead).ConfigureAwait(false);
            if (result != null)
            {
                // originalMessage is the instance found in Messages, so this already updates the
                // list entry the lookups below find.
                originalMessage.IsRead = true;

                if (Messages?.Any(b => b.Id == originalMessage.Id) == true)
                    Messages.First(b => b.Id == originalMessage.Id).IsRead = true;

                if (FilteredMessages?.Any(b => b.Id == originalMessage.Id) == true)
                    FilteredMessages.First(b => b.Id == originalMessage.Id).IsRead = true;

                SetBadgeCount();

                RaisePropertyChanged(nameof(NoResults));
            }

            await FinishProgress();
            originalMessage.IsUpdating = false;
        }

        /// <summary>
        /// Refreshes at most twice: once when nothing is loaded and once when the id is missing. A
        /// refresh loads only the first page, so a message from page 3, for example, is still not
        /// found and null is returned with a warning.
        /// </summary>
        private async Task<Message> GetMessage(int messageId, string logSource)
        {
            if (Messages == null)
                await RefreshMessages();

            // Duplicate ids in Messages make SingleOrDefault throw.
            var message = Messages?.SingleOrDefault(b => b.Id == messageId);

            if (message == null)
                await RefreshMessages();

            message = Messages?.SingleOrDefault(b => b.Id == messageId);

            if (message == null)
            {
                App.Logger.Log(LogType.Warning, "MessageListViewModel/GetMessage", $"{logSource}.GetMessage: Message with id {messageId} not found");
                return null;
            }

            return message;
        }

        /// <summary>
        /// Counts unread messages among loaded pages only; unread messages on pages not yet fetched
        /// are not included.
        /// </summary>
        void SetBadgeCount() { BadgeCount = Messages == null ? 0 : Messages.Count(b => !b.IsRead); }
    }
}
