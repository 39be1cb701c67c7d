/*
 * Maps a delimited STP-order event from a message queue to a notification for the single
 * subscriber identified in its body. ParseMessage splits the body into fields and looks up the
 * subscriber by fields 1 and 2. FormatMessage then chooses one of nine templates from
 * MessageFormatter by the code in field 0 and fills its tokens, including target-scheme ones, from
 * fixed positions. ProcessMessage keeps the incoming message and the result on the instance. Any
 * failure is logged and returns an empty eBuzzMessage.
 */
using System;
using System.Messaging;
using System.Collections.Concurrent;
using eBuzz.BaseClassesNStructs;

namespace eBuzz.MFMessages
{
    public class STP : eBuzz.BaseClassesNStructs.BaseMessageCategory
    {
        /// <summary>
        /// Holds nine delimited templates ordered placed, exported, confirmed, rejected, modified,
        /// cancelled, installment cancelled, stopped, target scheme modified. It must be set before
        /// processing, since a null value makes FormatMessage throw.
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
        /// Replaces rawMessage and enrichedMessage on every call, so the instance holds only the
        /// most recent message and its result.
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
                // A non-string body makes this cast fail; strMessage stays null, and the key
                // fields below throw into the second catch, giving an empty message.
                strMessage = ((string)oMessage.Body).Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("MFMessage.cs", "STPOrderRealTime", "ProcessMessage", ex.ToString());
            }

            try
            {
                ConcurrentDictionary<BaseClassesNStructs.UserInfoKey, BaseClassesNStructs.UserInfo> subscriptionListDict = this.GetSubscriptionList();

                BaseClassesNStructs.UserInfoKey userInfoKey;
                userInfoKey.UserId = strMessage[1].Trim();
                userInfoKey.GroupId = strMessage[2].Trim();

                BaseClassesNStructs.UserInfo subscribedUserInfo;
                // A user and group with no subscription get back the new, empty eBuzzMessage,
                // which is indistinguishable from an error result.
                if (subscriptionListDict.TryGetValue(userInfoKey, out subscribedUserInfo))
                {
                    messageToPublish.RecDataTime = DateTime.Now;
                    messageToPublish.Subject = "STP Order Message";

                    messageToPublish.MessageCatCode = this.messageCatCode;
                    messageToPublish.SubscribedUsers = new BaseClassesNStructs.UserInfo[] { subscribedUserInfo };
                    // Too few fields or a bad code throws here and is caught, and an empty message
                    // is returned.
                    messageToPublish.MessageContent = this.FormatMessage(strMessage);
                    messageToPublish.PreferredGatewayIds = null;
                    messageToPublish.PreferredChannelTemplateIds = null;
                    messageToPublish.MessageCategories = null;
                    messageToPublish.PreferredUserCategories = null;
                    messageToPublish.PreferredChannelIds = null;
                    // This is the only preference given a value, looked up by messageCatCode in
                    // the shared category table; if this throws, the catch discards the content
                    // already set.
                    messageToPublish.PreferredSMSVendor = BaseClassesNStructs.BaseMessageCategory.msgCatInfoList[messageCatCode].SMSVenderId;
                }


            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("Message.cs", "STPOrderRealTime", "ProcessMessage", ex.ToString());
                // Discards the partly built message so a failure never yields partial content.
                messageToPublish = new eBuzzMessage();
            }

            return messageToPublish;
        }

        /// <summary>
        /// Example: with field 0 equal to the target-scheme-modified code, segment 8 is used.
        /// %%=SCHEMENAME=%%, %%=TARGETOLDSCHEME=%%, %%=TARGETNEWSCHEME=%% and %%=DATE=%% come from
        /// fields 4, 5, 6 and 7, so the body needs 8 fields.
        /// </summary>
        public override string FormatMessage(string[] inputMessage)
        {
            string formattedMessage = this.messageFormatter;
            string[] allMsg = formattedMessage.Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);

            // Every comparison parses field 0 anew, so a non-numeric code throws FormatException
            // at the first. An unmatched numeric code returns the whole formatter unsplit, with no
            // tokens filled.
            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_ORDER_PLACED)
                formattedMessage = allMsg[0];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_ORDER_EXPORTED)
                formattedMessage = allMsg[1];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_ORDER_CONFIRMED)
                formattedMessage = allMsg[2];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_ORDER_REJECTED)
                formattedMessage = allMsg[3];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_ORDER_MODIFIED)
                formattedMessage = allMsg[4];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_ORDER_CANCELLED)
                formattedMessage = allMsg[5];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_INSTALLMENT_CANCELLED)
                formattedMessage = allMsg[6];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_ORDER_STOPPED)
                formattedMessage = allMsg[7];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_TARGET_SCHEME_MODIFIED)
                formattedMessage = allMsg[8];

            // Placed and exported orders add the target scheme from field 7 to the scheme, amount
            // and date in fields 4 to 6.
            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_ORDER_PLACED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
                formattedMessage = formattedMessage.Replace("%%=TARGETSCHEME=%%", inputMessage[7]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_ORDER_EXPORTED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
                formattedMessage = formattedMessage.Replace("%%=TARGETSCHEME=%%", inputMessage[7]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_ORDER_CONFIRMED)
            {
                // The confirmed branch fills the target scheme, amount, AMC name and NAV from
                // fields 7, 5, 9 and 10, so it needs 11 fields. It replaces no %%=SCHEMENAME=%%
                // token, so one in that template stays as written.
                formattedMessage = formattedMessage.Replace("%%=TARGETSCHEME=%%", inputMessage[7]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=NAV=%%", inputMessage[10]);
                formattedMessage = formattedMessage.Replace("%%=AMCNAME=%%", inputMessage[9]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_ORDER_REJECTED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                // Rejections take the reason from field 8 and need 9 fields.
                formattedMessage = formattedMessage.Replace("%%=REASON=%%", inputMessage[8]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_ORDER_MODIFIED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=OLDAMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=NEWAMOUNT=%%", inputMessage[6]);
                // Modified orders read the new amount from field 6 and the date from field 9,
                // unlike placed orders, where field 6 is the date.
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[9]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_ORDER_CANCELLED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[7]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_INSTALLMENT_CANCELLED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
                // Field 7 is the installment id here, but the date for a cancelled order and the
                // target scheme for a placed one.
                formattedMessage = formattedMessage.Replace("%%=INSTALLMENTID=%%", inputMessage[7]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_ORDER_STOPPED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                // Stopped orders read the date from field 5, the position of the amount in most
                // other events, and need only 6 fields.
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[5]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_STP_TARGET_SCHEME_MODIFIED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=TARGETOLDSCHEME=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=TARGETNEWSCHEME=%%", inputMessage[6]);
                // Field 7 is the date for this code, after the old and new target schemes in
                // fields 5 and 6.
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[7]);
            }

            return formattedMessage;
        }
    }
}
