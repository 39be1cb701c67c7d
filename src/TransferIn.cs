/*
 * Turns a queued transfer-in notification into an outgoing message for one subscribed user.
 * ProcessMessage keeps the raw message and calls ParseMessage. ParseMessage splits the body on
 * '|', finds the subscriber by the trimmed fields 1 and 2, and fills an eBuzzMessage.
 * FormatMessage chooses among three '|'-separated templates by the event code in field 0 and fills
 * its placeholders. Failures are logged and produce an empty message.
 */
using System;
using System.Messaging;
using System.Collections.Concurrent;
using eBuzz.BaseClassesNStructs;


namespace eBuzz.MFMessages
{
    public class TransferIn : BaseMessageCategory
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
            // Both stored fields are overwritten on every call, so only the last processed message
            // remains on the instance.
            rawMessage = oMessage;
            enrichedMessage = ParseMessage(oMessage);
            return enrichedMessage;
        }

        private eBuzzMessage ParseMessage(Message oMessage)
        {
            eBuzzMessage outputMessage = new eBuzzMessage();
            string[] TIOrderMessage = null;

            try
            {
                // A body that is not a string makes this cast throw. The array then stays null,
                // and the indexing below lands in the second catch.
                TIOrderMessage = ((string)oMessage.Body).Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);
            }
            catch (Exception e)
            {
                LogWriter.WriteErrorLog("MFMessage.cs", "TransferInOrderRealTime", "ProcessMessage", e.ToString());
            }

            try
            {
                ConcurrentDictionary<UserInfoKey, UserInfo> lstSubscriptions = GetSubscriptionList();
                UserInfoKey userInfoKey;
                userInfoKey.UserId = TIOrderMessage[1].Trim();
                userInfoKey.GroupId = TIOrderMessage[2].Trim();
                UserInfo userInfo;

                // No matching subscription leaves the new, unfilled message as the return value,
                // identical to the error result.
                if (lstSubscriptions.TryGetValue(userInfoKey, out userInfo))
                {
                    outputMessage.RecDataTime = DateTime.Now;
                    outputMessage.Subject = "TransferIn Order Message";
                    outputMessage.MessageCatCode = messageCatCode;
                    outputMessage.SubscribedUsers = new UserInfo[] { userInfo };
                    outputMessage.MessageContent = FormatMessage(TIOrderMessage);
                    outputMessage.PreferredGatewayIds = null;
                    outputMessage.PreferredChannelTemplateIds = null;
                    outputMessage.MessageCategories = null;
                    outputMessage.PreferredUserCategories = null;
                    outputMessage.PreferredChannelIds = null;
                    // A category code missing from the category list throws here after the content
                    // is set; the exception is logged and an empty message is returned.
                    outputMessage.PreferredSMSVendor = msgCatInfoList[outputMessage.MessageCatCode].SMSVenderId;
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteErrorLog("Message.cs", "TransferInOrderRealTime", "ProcessMessage", e.ToString());
                outputMessage = new eBuzzMessage();
            }
            return outputMessage;
        }

        /// <summary>
        /// MessageFormatter is expected to list three templates: placed in slot 0, confirmed in
        /// slot 1 and rejected in slot 2. An unknown code returns the whole formatter string
        /// unchanged.
        /// </summary>
        public override string FormatMessage(string[] inputMessage)
        {
            string sFormattedMessage = messageFormatter;
            string[] sOperSuffix = sFormattedMessage.Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);

            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_TI_ORDER_PLACED)
            {
                sFormattedMessage = sOperSuffix[0];
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_TI_ORDER_CONFIRMED)
            {
                sFormattedMessage = sOperSuffix[1];
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_TI_ORDER_REJECTED)
            {
                sFormattedMessage = sOperSuffix[2];
            }

            // Placed reads folio, AMC name and date from fields 8, 9 and 6, so it needs at least
            // ten fields. Confirmed reads only fields 8 and 9.
            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_TI_ORDER_PLACED)
            {
                sFormattedMessage = sFormattedMessage.Replace("%%=FOLIO=%%", inputMessage[8]);
                sFormattedMessage = sFormattedMessage.Replace("%%=AMCNAME=%%", inputMessage[9]);
                sFormattedMessage = sFormattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_TI_ORDER_CONFIRMED)
            {
                sFormattedMessage = sFormattedMessage.Replace("%%=FOLIO=%%", inputMessage[8]);
                sFormattedMessage = sFormattedMessage.Replace("%%=AMCNAME=%%", inputMessage[9]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_TI_ORDER_REJECTED)
            {
                // Rejected uses different positions than the other two events. Folio is in field
                // 6, AMC name in field 7 and the reason in field 8, so a nine-field body is enough
                // here.
                sFormattedMessage = sFormattedMessage.Replace("%%=FOLIO=%%", inputMessage[6]);
                sFormattedMessage = sFormattedMessage.Replace("%%=AMCNAME=%%", inputMessage[7]);
                sFormattedMessage = sFormattedMessage.Replace("%%=REASON=%%", inputMessage[8]);
            }

            return sFormattedMessage;
        }

    }
}
