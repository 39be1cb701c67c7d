/*
 * Turns a queued dividend notification into an outgoing message for one subscribed user.
 * ProcessMessage stores the raw message and hands it to ParseMessage. ParseMessage splits the
 * string body on the field delimiter and takes the user and group ids from fields 1 and 2. If that
 * pair is in the subscription list, it fills an eBuzzMessage whose text comes from FormatMessage.
 * FormatMessage picks one template from the '|'-separated MessageFormatter by the event code in
 * field 0, then fills in its placeholders.
 */
using System;
using System.Messaging;
using System.Collections.Concurrent;
using eBuzz.BaseClassesNStructs;


namespace eBuzz.MFMessages
{
    public class Dividend : BaseMessageCategory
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

        /// <summary>
        /// Each call overwrites the shared rawMessage and enrichedMessage fields, so they only ever
        /// hold the latest message this instance handled.
        /// </summary>
        public override eBuzzMessage ProcessMessage(Message oMessage)
        {
            rawMessage = oMessage;
            enrichedMessage = ParseMessage(oMessage);
            return enrichedMessage;
        }

        /// <summary>
        /// The result is the same empty eBuzzMessage when the user is not subscribed and when any
        /// step throws. A caller cannot tell these cases apart from the returned object.
        /// </summary>
        private eBuzzMessage ParseMessage(Message oMessage)
        {
            eBuzzMessage outputMessage = new eBuzzMessage();
            string[] DividendMessage = null;

            try
            {
                // If the body is not a string, the cast throws and the array stays null. The
                // indexing in the next block then throws, and that catch returns an empty message.
                DividendMessage = ((string)oMessage.Body).Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);
            }
            catch (Exception e)
            {
                LogWriter.WriteErrorLog("MFMessage.cs", "DividendOrderRealTime", "ProcessMessage", e.ToString());
            }

            try
            {
                ConcurrentDictionary<UserInfoKey, UserInfo> lstSubscriptions = GetSubscriptionList();
                UserInfoKey userInfoKey;
                userInfoKey.UserId = DividendMessage[1].Trim();
                userInfoKey.GroupId = DividendMessage[2].Trim();
                UserInfo userInfo;

                // The key is the trimmed user id and group id, so " U1 " and "U1" match the same
                // subscription.
                if (lstSubscriptions.TryGetValue(userInfoKey, out userInfo))
                {
                    outputMessage.RecDataTime = DateTime.Now;
                    outputMessage.Subject = "Dividend Order Message";
                    outputMessage.MessageCatCode = messageCatCode;
                    outputMessage.SubscribedUsers = new UserInfo[] { userInfo };
                    outputMessage.MessageContent = FormatMessage(DividendMessage);
                    outputMessage.PreferredGatewayIds = null;
                    outputMessage.PreferredChannelTemplateIds = null;
                    outputMessage.MessageCategories = null;
                    outputMessage.PreferredUserCategories = null;
                    outputMessage.PreferredChannelIds = null;
                    outputMessage.PreferredSMSVendor = msgCatInfoList[outputMessage.MessageCatCode].SMSVenderId;
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteErrorLog("Message.cs", "DividendOrderRealTime", "ProcessMessage", e.ToString());
                outputMessage = new eBuzzMessage();
            }
            return outputMessage;
        }

        /// <summary>
        /// Template slot 0 holds the payout text and slot 1 the reinvest text. Any other code
        /// leaves the whole formatter string, delimiters included, as the result.
        /// </summary>
        public override string FormatMessage(string[] inputMessage)
        {
            string sFormattedMessage = messageFormatter;
            string[] sOperSuffix = sFormattedMessage.Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);

            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_DIVIDEND_ORDER_CONFIRMED_PAYOUT)
            {
                sFormattedMessage = sOperSuffix[0];
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_DIVIDEND_ORDER_CONFIRMED_REINVEST)
            {
                sFormattedMessage = sOperSuffix[1];
            }

            // Take a body like "49|U1|G1|x|SchemeA|500|D". Code 49 selects slot 0, and the
            // placeholders become "500", "SchemeA" and "D". Both cases read up to field 6, so
            // fewer than seven fields throws.
            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_DIVIDEND_ORDER_CONFIRMED_PAYOUT)
            {
                sFormattedMessage = sFormattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                sFormattedMessage = sFormattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                sFormattedMessage = sFormattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_DIVIDEND_ORDER_CONFIRMED_REINVEST)
            {
                sFormattedMessage = sFormattedMessage.Replace("%%=UNITS=%%", inputMessage[5]);
                sFormattedMessage = sFormattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                sFormattedMessage = sFormattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
            }

            return sFormattedMessage;
        }

    }
}
