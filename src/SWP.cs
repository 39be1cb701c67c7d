/*
 * Produces a notification for the one subscriber named in a delimited SWP-order event read from a
 * message queue. ParseMessage splits the body, uses fields 1 and 2 to find the subscription, and
 * passes the fields to FormatMessage. FormatMessage selects one of eight templates in
 * MessageFormatter by the code in field 0 and fills tokens from fixed positions. ProcessMessage
 * saves the queued message and the result on the instance. A failure at any step is logged and
 * gives an empty eBuzzMessage.
 */
using System;
using System.Messaging;
using System.Collections.Concurrent;
using eBuzz.BaseClassesNStructs;

namespace eBuzz.MFMessages
{
    public class SWP : eBuzz.BaseClassesNStructs.BaseMessageCategory
    {
        /// <summary>
        /// Needs eight delimited templates in the order placed, exported, confirmed, rejected,
        /// modified, cancelled, installment cancelled, stopped, matching the segment indexes in
        /// FormatMessage.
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
        /// Each call overwrites rawMessage and enrichedMessage, so concurrent calls on a shared
        /// instance replace each other's stored values.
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
                // When the body is not a string the cast throws and strMessage remains null, so
                // the first key field below throws into the second catch.
                strMessage = ((string)oMessage.Body).Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);


            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("MFMessage.cs", "SWPOrderRealTime", "ProcessMessage", ex.ToString());
            }


            try
            {
                ConcurrentDictionary<BaseClassesNStructs.UserInfoKey, BaseClassesNStructs.UserInfo> subscriptionListDict = this.GetSubscriptionList();

                BaseClassesNStructs.UserInfoKey userInfoKey;
                // Field 0 is the event code, and fields 1 and 2 are the ids trimmed into the key;
                // field 3 is not read in this class.
                userInfoKey.UserId = strMessage[1].Trim();
                userInfoKey.GroupId = strMessage[2].Trim();

                BaseClassesNStructs.UserInfo subscribedUserInfo;
                // With no matching subscription, the returned eBuzzMessage is the new unfilled
                // one, the same as the result after an error.
                if (subscriptionListDict.TryGetValue(userInfoKey, out subscribedUserInfo))
                {
                    // Stamped with the local time at processing.
                    messageToPublish.RecDataTime = DateTime.Now;
                    messageToPublish.Subject = "SWP Order Message";

                    messageToPublish.MessageCatCode = this.messageCatCode;
                    messageToPublish.SubscribedUsers = new BaseClassesNStructs.UserInfo[] { subscribedUserInfo };
                    // Formatting errors are caught below, and an empty message is returned.
                    messageToPublish.MessageContent = this.FormatMessage(strMessage);
                    messageToPublish.PreferredGatewayIds = null;
                    messageToPublish.PreferredChannelTemplateIds = null;
                    messageToPublish.MessageCategories = null;
                    messageToPublish.PreferredUserCategories = null;
                    messageToPublish.PreferredChannelIds = null;
                    // The SMS vendor is the only preference set, fetched by messageCatCode from
                    // the shared category table; an exception here drops the content set above.
                    messageToPublish.PreferredSMSVendor = BaseClassesNStructs.BaseMessageCategory.msgCatInfoList[messageCatCode].SMSVenderId;
                }


            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("Message.cs", "SWPOrderRealTime", "ProcessMessage", ex.ToString());
                // Starts over with an empty message so that partial content is never returned.
                messageToPublish = new eBuzzMessage();
            }

            return messageToPublish;
        }

        /// <summary>
        /// Example: for the installment-cancelled code, segment 6 is chosen, and %%=SCHEMENAME=%%,
        /// %%=AMOUNT=%%, %%=DATE=%% and %%=INSTALLMENTID=%% take fields 4 to 7, so the body must
        /// have at least 8 fields.
        /// </summary>
        public override string FormatMessage(string[] inputMessage)
        {
            string formattedMessage = this.messageFormatter;
            string[] allMsg = formattedMessage.Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);

            // Field 0 is parsed at each comparison, so non-numeric text throws FormatException at
            // once. A numeric code outside these eight returns the whole formatter string with no
            // tokens replaced.
            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWP_ORDER_PLACED)
                formattedMessage = allMsg[0];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWP_ORDER_EXPORTED)
                formattedMessage = allMsg[1];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWP_ORDER_CONFIRMED)
                formattedMessage = allMsg[2];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWP_ORDER_REJECTED)
                formattedMessage = allMsg[3];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWP_ORDER_MODIFIED)
                formattedMessage = allMsg[4];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWP_ORDER_CANCELLED)
                formattedMessage = allMsg[5];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWP_INSTALLMENT_CANCELLED)
                formattedMessage = allMsg[6];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWP_ORDER_STOPPED)
                formattedMessage = allMsg[7];

            // Positions are per code: field 6 is the date for placed and exported orders and field
            // 7 for cancelled ones, while modified orders read the date from field 9.
            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWP_ORDER_PLACED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWP_ORDER_EXPORTED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWP_ORDER_CONFIRMED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                // The NAV comes from field 10, so a confirmed event needs 11 fields, the most of
                // any code here.
                formattedMessage = formattedMessage.Replace("%%=NAV=%%", inputMessage[10]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWP_ORDER_REJECTED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                // The reason is taken from field 8, skipping fields 6 and 7.
                formattedMessage = formattedMessage.Replace("%%=REASON=%%", inputMessage[8]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWP_ORDER_MODIFIED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=OLDAMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=NEWAMOUNT=%%", inputMessage[6]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[9]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWP_ORDER_CANCELLED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[7]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWP_INSTALLMENT_CANCELLED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
                formattedMessage = formattedMessage.Replace("%%=INSTALLMENTID=%%", inputMessage[7]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWP_ORDER_STOPPED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                // Stopped orders carry only a scheme and a date, so field 5 is the date here and 6
                // fields suffice.
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[5]);
            }

            return formattedMessage;
        }
    }
}
