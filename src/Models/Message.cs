/*
 * Holds one message with sender, recipient, title, teaser, body, read flag and send time, plus a
 * list of name-value entries that Data exposes as a dictionary. Each setter compares with the
 * stored value and returns early when nothing changed; otherwise it stores the value and passes
 * the property name to RaisePropertyChanged. Properties marked JsonIgnore are left out of Json.NET
 * serialization and carry in-app state such as a close command and an updating flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Models
{
    public class Message : BaseModel
    {
        #region -- Public properties --

        public string Recipient
        {
            get => _recipient;
            set
            {
                // Static string.Equals is ordinal and accepts nulls, so setting null over null
                // returns without a notice.
                if (string.Equals(_recipient, value))
                    return;
                _recipient = value;
                RaisePropertyChanged(nameof(Recipient));
            }
        }

        public string Sender
        {
            get => _sender;
            set
            {
                if (string.Equals(_sender, value))
                    return;
                _sender = value;
                RaisePropertyChanged(nameof(Sender));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value))
                    return;
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }
        public string Teaser
        {
            get => _teaser;
            set
            {
                if (string.Equals(_teaser, value))
                    return;
                _teaser = value;
                RaisePropertyChanged(nameof(Teaser));
            }
        }

        public string Body
        {
            get => _body;
            set
            {
                if (string.Equals(_body, value))
                    return;
                _body = value;
                RaisePropertyChanged(nameof(Body));
            }
        }

        public bool IsRead
        {
            get => _isRead;
            set
            {
                if (_isRead == value)
                    return;
                _isRead = value;
                RaisePropertyChanged(nameof(IsRead));
            }
        }

        public DateTimeOffset Sent
        {
            get => _sent;
            set
            {
                // DateTimeOffset equality compares the UTC instant, so a value naming the same
                // moment with another offset counts as unchanged and the stored offset is kept.
                if (DateTimeOffset.Equals(_sent, value))
                    return;
                _sent = value;
                RaisePropertyChanged(nameof(Sent));
            }
        }

        public List<MessageData> MessageData
        {
            get => _messageData;
            set
            {
                // List comparison is by reference: assigning the same list instance returns early,
                // while a new list with identical entries still replaces it.
                if (Equals(MessageData, value))
                    return;
                _messageData = value;
                // Data is derived from this list, so its notice goes out together with
                // MessageData's.
                RaisePropertyChanged(nameof(Data));
                RaisePropertyChanged(nameof(MessageData));
            }
        }


        /// <summary>
        /// Builds a new dictionary on every read, keyed by each entry's Name. ToDictionary throws
        /// if MessageData is null, if a Name is null, or if two entries share a Name. Example:
        /// entries (a, 1) and (b, 2) give { a: 1, b: 2 }.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> Data
        {
            get
            {
                return MessageData.ToDictionary(x => x.Name, x => x.Value);
            }
        }

        /// <summary>
        /// Excluded from JSON, so it exists only on the in-app copy of a message.
        /// </summary>
        [JsonIgnore]
        public Command ForceCloseCommand
        {
            get => _forceCloseCommand;
            set
            {
                if (Equals(_forceCloseCommand, value))
                    return;
                _forceCloseCommand = value;
                RaisePropertyChanged(nameof(ForceCloseCommand));
            }
        }

        /// <summary>
        /// Not serialized; it is never sent or read back with the message data.
        /// </summary>
        [JsonIgnore]
        public bool IsUpdating
        {
            get => _isUpdating;
            set
            {
                if (_isUpdating == value)
                    return;
                _isUpdating = value;
                RaisePropertyChanged(nameof(IsUpdating));
            }
        }
        #endregion
        #region -- Private fields --

        private string _recipient;
        private string _sender;
        private string _title;
        private string _teaser;
        private string _body;
        private bool _isRead;
        private DateTimeOffset _sent;
        private List<MessageData> _messageData;
        private Command _forceCloseCommand;
        private bool _isUpdating;

        #endregion
    }
}
