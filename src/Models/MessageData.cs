/*
 * One named string value attached to a message through MessageId. Message.Data turns a list of
 * these into a dictionary keyed by Name, so Name acts as the key there. Setters store a value only
 * when it differs and then call RaisePropertyChanged.
 */
using Newtonsoft.Json;

namespace Galdelin.Valroren.Pro.Core.Models
{
    public class MessageData : BaseModel
    {
        #region -- Public properties --

        public int MessageId
        {
            get => _messageId;
            set
            {
                if (_messageId == value)
                    return;
                _messageId = value;
                RaisePropertyChanged(nameof(MessageId));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                // Ordinal, null-tolerant comparison. For Message.Data to build, Name must be
                // non-null and unique within a message.
                if (string.Equals(_name, value))
                    return;
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public string Value
        {
            get => _value;
            set
            {
                if (string.Equals(_value, value))
                    return;
                _value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        #endregion


        #region -- Private fields --

        private int _messageId;
        private string _name;
        private string _value;

        #endregion
    }
}
