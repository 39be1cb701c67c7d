/*
 * Turns a queued trigger notification into an outgoing message for one subscribed user.
 * ProcessMessage stores the raw message and calls ParseMessage. ParseMessage splits the body on
 * '|', matches fields 1 and 2 against the subscription list, and fills an eBuzzMessage.
 * FormatMessage selects one of four '|'-separated templates by the event code in field 0: purchase
 * or redeem, each on NAV or on an index. It then substitutes that event's placeholders from fixed
 * field positions. Exceptions are logged, and an empty message is returned.
 */
using System;
using System.Messaging;
using System.Collections.Concurrent;
using eBuzz.BaseClassesNStructs;

namespace eBuzz.MFMessages
{
    public class Trigger : BaseMessageCategory
    {

        public override string MessageFormatter
        {
            get
            {
                return messageFormatter;
            }
            set
            {
                messageFormatter = value;
            }
        }

        public override eBuzzMessage ProcessMessage(Message oMessage)
        {
            // Each call replaces rawMessage and enrichedMessage, so they describe only the most
            // recent message.
            rawMessage = oMessage;
            enrichedMessage = ParseMessage(oMessage);
            return enrichedMessage;
        }

        private eBuzzMessage ParseMessage(Message oMessage)
        {
            eBuzzMessage outputMessage = new eBuzzMessage();
            string[] TriggerMessage = null;

            try
            {
                // A non-string body throws on the cast and leaves the array null. The next block
                // then throws on the first index, logs, and returns an empty message.
                TriggerMessage = ((string)oMessage.Body).Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);
            }
            catch (Exception e)
            {
                LogWriter.WriteErrorLog("MFMessage.cs", "TriggerOrderRealTime", "ProcessMessage", e.ToString());
            }

            try
            {
                ConcurrentDictionary<UserInfoKey, UserInfo> lstSubscriptions = GetSubscriptionList();
                UserInfoKey userInfoKey;
                userInfoKey.UserId = TriggerMessage[1].Trim();
                userInfoKey.GroupId = TriggerMessage[2].Trim();
                UserInfo userInfo;

                // An unsubscribed user/group pair gets back the unfilled message created at the
                // top of the method.
                if (lstSubscriptions.TryGetValue(userInfoKey, out userInfo))
                {
                    outputMessage.RecDataTime = DateTime.Now;
                    outputMessage.Subject = "Trigger Order Message";
                    outputMessage.MessageCatCode = messageCatCode;
                    outputMessage.SubscribedUsers = new UserInfo[] { userInfo };
                    outputMessage.MessageContent = FormatMessage(TriggerMessage);
                    outputMessage.PreferredGatewayIds = null;
                    outputMessage.PreferredChannelTemplateIds = null;
                    outputMessage.MessageCategories = null;
                    outputMessage.PreferredUserCategories = null;
                    outputMessage.PreferredChannelIds = null;
                    // The vendor is read by this category's code. A code absent from
                    // msgCatInfoList throws here, and the catch discards the content already
                    // built.
                    outputMessage.PreferredSMSVendor = msgCatInfoList[outputMessage.MessageCatCode].SMSVenderId;
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteErrorLog("Message.cs", "TriggerOrderRealTime", "ProcessMessage", e.ToString());
                outputMessage = new eBuzzMessage();
            }
            return outputMessage;
        }

        /// <summary>
        /// The four codes 50 to 53 map in order to template slots 0 to 3. Any other code skips both
        /// branches and returns the full formatter string.
        /// </summary>
        public override string FormatMessage(string[] inputMessage)
        {
            string sFormattedMessage = messageFormatter;
            string[] sOperSuffix = sFormattedMessage.Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);

            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_TRIGGER_PURCHASE_NAV)
            {
                sFormattedMessage = sOperSuffix[0];
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_TRIGGER_REDEEM_NAV)
            {
                sFormattedMessage = sOperSuffix[1];
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_TRIGGER_PURCHASE_INDEX)
            {
                sFormattedMessage = sOperSuffix[2];
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_TRIGGER_REDEEM_INDEX)
            {
                sFormattedMessage = sOperSuffix[3];
            }

            // All four events share fields 4 (scheme), 5 (amount), 7 (trigger value), 8 (processed
            // value) and 10 (date). The date is read from field 10, so every trigger body needs at
            // least eleven fields.
            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_TRIGGER_PURCHASE_NAV)
            {
                sFormattedMessage = sFormattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                sFormattedMessage = sFormattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                sFormattedMessage = sFormattedMessage.Replace("%%=DATE=%%", inputMessage[10]);
                sFormattedMessage = sFormattedMessage.Replace("%%=TRIGGERVAL=%%", inputMessage[7]);
                sFormattedMessage = sFormattedMessage.Replace("%%=PROCESSEDVAL=%%", inputMessage[8]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_TRIGGER_REDEEM_NAV)
            {
                // Only the redeem events fill UNITS, taken from field 6. Purchase templates leave
                // field 6 unread.
                sFormattedMessage = sFormattedMessage.Replace("%%=UNITS=%%", inputMessage[6]);
                sFormattedMessage = sFormattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                sFormattedMessage = sFormattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                sFormattedMessage = sFormattedMessage.Replace("%%=DATE=%%", inputMessage[10]);
                sFormattedMessage = sFormattedMessage.Replace("%%=TRIGGERVAL=%%", inputMessage[7]);
                sFormattedMessage = sFormattedMessage.Replace("%%=PROCESSEDVAL=%%", inputMessage[8]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_TRIGGER_PURCHASE_INDEX)
            {
                sFormattedMessage = sFormattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                sFormattedMessage = sFormattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                sFormattedMessage = sFormattedMessage.Replace("%%=DATE=%%", inputMessage[10]);
                sFormattedMessage = sFormattedMessage.Replace("%%=TRIGGERVAL=%%", inputMessage[7]);
                sFormattedMessage = sFormattedMessage.Replace("%%=PROCESSEDVAL=%%", inputMessage[8]);
                // INDEXNAME from field 9 is filled only for the two index-based events. NAV-based
                // bodies must still reach field 10 for the date.
                sFormattedMessage = sFormattedMessage.Replace("%%=INDEXNAME=%%", inputMessage[9]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_TRIGGER_REDEEM_INDEX)
            {
                sFormattedMessage = sFormattedMessage.Replace("%%=UNITS=%%", inputMessage[6]);
                sFormattedMessage = sFormattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                sFormattedMessage = sFormattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                sFormattedMessage = sFormattedMessage.Replace("%%=DATE=%%", inputMessage[10]);
                sFormattedMessage = sFormattedMessage.Replace("%%=TRIGGERVAL=%%", inputMessage[7]);
                sFormattedMessage = sFormattedMessage.Replace("%%=PROCESSEDVAL=%%", inputMessage[8]);
                sFormattedMessage = sFormattedMessage.Replace("%%=INDEXNAME=%%", inputMessage[9]);
            }

            // The returned text is the selected template with its known placeholders replaced.
            // Placeholders these branches do not handle remain as written.
            return sFormattedMessage;
        }

    }
}
