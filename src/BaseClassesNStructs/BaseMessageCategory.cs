using System.Messaging;
using System.Collections.Concurrent;

namespace eBuzz.BaseClassesNStructs
{
    /// <summary>
    /// A message category as the engine loads it: it is given its template string, its code and
    /// its subscribers, and turns one queued message into the notification to publish.
    /// </summary>
    public abstract class BaseMessageCategory
    {
        /// <summary>
        /// The shared category list, keyed by category code; each entry names the SMS vendor.
        /// </summary>
        public static ConcurrentDictionary<int, MsgCatInfo> msgCatInfoList = new ConcurrentDictionary<int, MsgCatInfo>();

        protected string messageFormatter;
        protected int messageCatCode;
        protected Message rawMessage;
        protected eBuzzMessage enrichedMessage;

        private readonly ConcurrentDictionary<UserInfoKey, UserInfo> subscriptionList = new ConcurrentDictionary<UserInfoKey, UserInfo>();

        public abstract string MessageFormatter { get; set; }

        public int MessageCatCode
        {
            get
            {
                return this.messageCatCode;
            }

            set
            {
                this.messageCatCode = value;
            }
        }

        public abstract eBuzzMessage ProcessMessage(Message oMessage);

        public abstract string FormatMessage(string[] inputMessage);

        /// <summary>
        /// This category's subscribers, keyed by user id and group id; the engine fills it.
        /// </summary>
        public ConcurrentDictionary<UserInfoKey, UserInfo> GetSubscriptionList()
        {
            return this.subscriptionList;
        }
    }
}
