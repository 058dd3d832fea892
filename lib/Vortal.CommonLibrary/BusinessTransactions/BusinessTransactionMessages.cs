/*
 * Keeps typed messages in the order they were added. GetInfos and GetAll render them as one text,
 * each message on its own line as "Type: text".
 */
using System.Collections.Generic;
using System.Linq;

namespace Vortal.CommonLibrary.BusinessTransactions
{
    public enum MessageTypeEnum
    {
        Info,
        Error
    }

    /// <summary>What the framework noted while a business transaction ran (e.g. why two entities differ).</summary>
    public class BusinessTransactionMessages
    {
        /// <summary>
        /// A list of pairs, not a dictionary, so repeated messages and messages of the same type
        /// are all kept.
        /// </summary>
        private readonly List<KeyValuePair<MessageTypeEnum, string>> _messages = new List<KeyValuePair<MessageTypeEnum, string>>();

        public void Add(MessageTypeEnum type, string message)
        {
            _messages.Add(new KeyValuePair<MessageTypeEnum, string>(type, message));
        }

        public string GetInfos()
        {
            return Join(_messages.Where(message => message.Key == MessageTypeEnum.Info));
        }

        public string GetAll()
        {
            return Join(_messages);
        }

        public void Clear()
        {
            _messages.Clear();
        }

        private static string Join(IEnumerable<KeyValuePair<MessageTypeEnum, string>> messages)
        {
            // The enum key prints as its name: Info "a" then Error "b" gives "Info: a\nError: b",
            // and an empty list gives an empty string.
            return string.Join("\n", messages.Select(message => message.Key + ": " + message.Value));
        }
    }
}
