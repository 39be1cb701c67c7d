/*
 * Builds a notification for one subscriber from a delimited redeem-order event on a message queue.
 * ParseMessage splits the body, uses fields 1 and 2 as the subscriber key, and calls
 * FormatMessage. FormatMessage picks a template segment from MessageFormatter by the event code in
 * field 0 and fills its tokens from fixed field positions. ProcessMessage keeps the queued message
 * and the result in instance fields. Any failure is logged and yields an empty eBuzzMessage.
 */
using System;
using System.Messaging;
using System.Collections.Concurrent;
using eBuzz.BaseClassesNStructs;

namespace eBuzz.MFMessages
{
    public class Redeem : eBuzz.BaseClassesNStructs.BaseMessageCategory
    {
        /// <summary>
        /// Must hold six delimited templates in the order placed, exported, confirmed, rejected,
        /// modified, cancelled, and be set before ProcessMessage. FormatMessage splits this string,
        /// so a null value throws there and ParseMessage returns an empty message.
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
        /// Each call replaces rawMessage and enrichedMessage, so only the latest message and result
        /// are held.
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

            string[] strMessage = null;
            try
            {
                // If the body is not a string, this cast throws and strMessage stays null, so the
                // key lookup below fails into the second catch.
                strMessage = ((string)oMessage.Body).Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);


            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("MFMessage.cs", "RedeemOrderRealTime", "ProcessMessage", ex.ToString());
            }


            try
            {
                ConcurrentDictionary<BaseClassesNStructs.UserInfoKey, BaseClassesNStructs.UserInfo> subscriptionListDict = this.GetSubscriptionList();

                BaseClassesNStructs.UserInfoKey userInfoKey;
                // Both ids are trimmed so that padding around a field does not stop a subscription
                // match.
                userInfoKey.UserId = strMessage[1].Trim();
                userInfoKey.GroupId = strMessage[2].Trim();

                BaseClassesNStructs.UserInfo subscribedUserInfo;
                // An unsubscribed user and group returns the new, unfilled eBuzzMessage, which
                // looks the same as the result of an error.
                if (subscriptionListDict.TryGetValue(userInfoKey, out subscribedUserInfo))
                {
                    messageToPublish.RecDataTime = DateTime.Now;
                    messageToPublish.Subject = "Redeem Order Message";

                    messageToPublish.MessageCatCode = this.messageCatCode;
                    messageToPublish.SubscribedUsers = new BaseClassesNStructs.UserInfo[] { subscribedUserInfo };
                    // Any index or parse error while formatting is caught below and an empty
                    // message is returned.
                    messageToPublish.MessageContent = this.FormatMessage(strMessage);
                    messageToPublish.PreferredGatewayIds = null;
                    messageToPublish.PreferredChannelTemplateIds = null;
                    messageToPublish.MessageCategories = null;
                    messageToPublish.PreferredUserCategories = null;
                    messageToPublish.PreferredChannelIds = null;
                    // This is the only routing preference set, read from the shared category table
                    // by messageCatCode; a failure here is caught and the built content is
                    // dropped.
                    messageToPublish.PreferredSMSVendor = BaseClassesNStructs.BaseMessageCategory.msgCatInfoList[messageCatCode].SMSVenderId;
                }


            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("Message.cs", "RedeemOrderRealTime", "ProcessMessage", ex.ToString());
                messageToPublish = new eBuzzMessage();
            }

            return messageToPublish;
        }

        /// <summary>
        /// Example: for the cancelled code, template segment 5 is chosen, and %%=SCHEMENAME=%%,
        /// %%=AMOUNT=%%, %%=UNITS=%% and %%=DATE=%% take fields 4 to 7, so the body needs at least
        /// 8 fields.
        /// </summary>
        public override string FormatMessage(string[] inputMessage)
        {
            string formattedMessage = this.messageFormatter;
            string[] allMsg = formattedMessage.Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);

            // Field 0 is parsed at every comparison, so a non-numeric value throws FormatException
            // at the first one. An unmatched code leaves the whole unsplit formatter as the text,
            // with no tokens replaced.
            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_REDEEM_ORDER_PLACED)
                formattedMessage = allMsg[0];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_REDEEM_ORDER_EXPORTED)
                formattedMessage = allMsg[1];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_REDEEM_ORDER_CONFIRMED)
                formattedMessage = allMsg[2];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_REDEEM_ORDER_REJECTED)
                formattedMessage = allMsg[3];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_REDEEM_ORDER_MODIFIED)
                formattedMessage = allMsg[4];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_REDEEM_ORDER_CANCELLED)
                formattedMessage = allMsg[5];

            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_REDEEM_ORDER_PLACED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_REDEEM_ORDER_EXPORTED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_REDEEM_ORDER_CONFIRMED)
            {
                // A confirmed redemption fills only the scheme and amount, so it needs just 6
                // fields; any other token in that template stays as written.
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_REDEEM_ORDER_REJECTED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=REASON=%%", inputMessage[8]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_REDEEM_ORDER_MODIFIED)
            {
                // Field positions shift with the code: here field 6 is the new amount and field 9
                // the date, while placed orders read the date from field 6, so a modified event
                // needs 10 fields.
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=OLDAMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=NEWAMOUNT=%%", inputMessage[6]);
                formattedMessage = formattedMessage.Replace("%%=OLDUNITS=%%", inputMessage[7]);
                formattedMessage = formattedMessage.Replace("%%=NEWUNITS=%%", inputMessage[8]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[9]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_REDEEM_ORDER_CANCELLED)
            {
                // For a cancelled redemption, units come from field 6 and the date from field 7.
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=UNITS=%%", inputMessage[6]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[7]);
            }

            return formattedMessage;
        }
    }
}
