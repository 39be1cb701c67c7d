/*
 * Turns a delimited purchase-order event taken from a message queue into a notification for the
 * single subscriber it names. ProcessMessage records the queued message and the built result on
 * the instance and delegates to ParseMessage. ParseMessage splits the body into fields, finds the
 * subscriber by the user and group fields, and asks FormatMessage for the text. MessageFormatter
 * holds one template per event code, joined by the same delimiter as the body fields, so it has to
 * be set before messages arrive. Failures are logged and become an empty eBuzzMessage instead of
 * an exception.
 */
using System;
using System.Messaging;
using System.Collections.Concurrent;
using eBuzz.BaseClassesNStructs;

namespace eBuzz.MFMessages
{
    public class Purchase : eBuzz.BaseClassesNStructs.BaseMessageCategory
    {
        /// <summary>
        /// Segment order in this delimited string must match the event-code order FormatMessage
        /// uses: placed, exported, confirmed, rejected, modified, cancelled.
        /// </summary>
        public override string MessageFormatter
        {
            get
            {
                return this.messageFormatter;
            }

            set
            {
                this.messageFormatter = value;
            }
        }

        /// <summary>
        /// Each call overwrites rawMessage and enrichedMessage, so concurrent calls on one instance
        /// replace each other's stored pair.
        /// </summary>
        public override eBuzzMessage ProcessMessage(Message oMessage)
        {
            this.rawMessage = oMessage;

            this.enrichedMessage = this.ParseMessage(oMessage);

            return this.enrichedMessage;
        }

        private eBuzzMessage ParseMessage(Message oMessage)
        {
            eBuzzMessage messageToPublish = new eBuzzMessage();

            // Stays null when the body is not a string; the first index below then throws, and the
            // second catch returns an empty message.
            string[] strMessage = null;
            try
            {
                strMessage = ((string)oMessage.Body).Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("MFMessage.cs", "PurchaseOrderRealTime", "ProcessMessage", ex.ToString());
            }

            try
            {                
                // Field 0 of the body is the event code, and fields 1 and 2 are the user and group
                // ids used here as the key; field 3 is not read by this class.
                ConcurrentDictionary<BaseClassesNStructs.UserInfoKey, BaseClassesNStructs.UserInfo> subscriptionListDict = this.GetSubscriptionList();

                BaseClassesNStructs.UserInfoKey userInfoKey;
                userInfoKey.UserId = strMessage[1].Trim();
                userInfoKey.GroupId = strMessage[2].Trim();

                BaseClassesNStructs.UserInfo subscribedUserInfo;
                // With no matching subscription, the fresh eBuzzMessage is returned unfilled. That
                // is the same shape as the error result, so callers cannot tell the two cases
                // apart from the return value.
                if (subscriptionListDict.TryGetValue(userInfoKey, out subscribedUserInfo))
                {
                    messageToPublish.RecDataTime = DateTime.Now;
                    messageToPublish.Subject = "Purchase Order Message";

                    messageToPublish.MessageCatCode = this.messageCatCode;
                    messageToPublish.SubscribedUsers = new BaseClassesNStructs.UserInfo[] { subscribedUserInfo };
                    // Formatting happens inside the try, so a bad code or too few fields is logged
                    // and an empty message is returned.
                    messageToPublish.MessageContent = this.FormatMessage(strMessage);
                    messageToPublish.PreferredGatewayIds = null;
                    messageToPublish.PreferredChannelTemplateIds = null;
                    messageToPublish.MessageCategories = null;
                    messageToPublish.PreferredUserCategories = null;
                    messageToPublish.PreferredChannelIds = null;
                    // Taken from the shared category table for this instance's messageCatCode and
                    // the only routing preference set; a failure here is caught below and discards
                    // the content already built.
                    messageToPublish.PreferredSMSVendor = BaseClassesNStructs.BaseMessageCategory.msgCatInfoList[messageCatCode].SMSVenderId;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("MFMessage.cs", "PurchaseOrderRealTime", "ProcessMessage", ex.ToString());
                // Replaces the partly filled message so a failure returns no partial content.
                messageToPublish = new eBuzzMessage();
            }

            return messageToPublish;
        }

        /// <summary>
        /// Example: a field 0 equal to the confirmed code picks template segment 2, then fills
        /// %%=SCHEMENAME=%%, %%=AMOUNT=%% and %%=NAV=%% from fields 4, 5 and 10. A non-numeric
        /// field 0 makes Convert.ToInt32 throw FormatException, which ParseMessage catches.
        /// </summary>
        public override string FormatMessage(string[] inputMessage)
        {
            string formattedMessage = this.messageFormatter;
            string[] allMsg = formattedMessage.Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);

            // A code matching none of the six constants keeps the whole unsplit formatter,
            // delimiters included, and the replacement chain below then changes nothing.
            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_PURCHASE_ORDER_PLACED)
                formattedMessage = allMsg[0];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_PURCHASE_ORDER_EXPORTED)
                formattedMessage = allMsg[1];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_PURCHASE_ORDER_CONFIRMED)
                formattedMessage = allMsg[2];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_PURCHASE_ORDER_REJECTED)
                formattedMessage = allMsg[3];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_PURCHASE_ORDER_MODIFIED)
                formattedMessage = allMsg[4];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_PURCHASE_ORDER_CANCELLED)
                formattedMessage = allMsg[5];


            // Field meaning depends on the code: index 6 is the date for placed and exported
            // orders but the new amount for a modified one. Each branch needs more fields than its
            // highest index, for example 11 for a confirmed order, or the indexing throws.
            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_PURCHASE_ORDER_PLACED)
            {
                // Replace swaps every occurrence, and a token absent from the chosen template is
                // skipped; a token that this branch does not fill stays as literal text.
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_PURCHASE_ORDER_EXPORTED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_PURCHASE_ORDER_CONFIRMED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=NAV=%%", inputMessage[10]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_PURCHASE_ORDER_REJECTED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=REASON=%%", inputMessage[8]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_PURCHASE_ORDER_MODIFIED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=OLDAMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=NEWAMOUNT=%%", inputMessage[6]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[9]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_PURCHASE_ORDER_CANCELLED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[7]);
            }

            return formattedMessage;
        }
    }
}
