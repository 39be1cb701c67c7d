using System;

namespace eBuzz.BaseClassesNStructs
{
    /// <summary>
    /// The notification a category builds for the engine to publish; a new one has no field set.
    /// </summary>
    public class eBuzzMessage
    {
        public DateTime RecDataTime;
        public string Subject;
        public int MessageCatCode;
        public UserInfo[] SubscribedUsers;
        public string MessageContent;
        public int[] PreferredGatewayIds;
        public int[] PreferredChannelTemplateIds;
        public int[] MessageCategories;
        public int[] PreferredUserCategories;
        public int[] PreferredChannelIds;
        public int PreferredSMSVendor;
    }
}
