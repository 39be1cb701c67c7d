/*
 * Converts a delimited SIP-order event from a message queue into a notification for the one
 * subscriber named in the body. ParseMessage splits the body and matches fields 1 and 2 against
 * the subscription list. FormatMessage then chooses one of nine templates in MessageFormatter by
 * the integer code in field 0 and substitutes values from fixed field positions. ProcessMessage
 * stores both the queued message and the result on the instance. Errors in parsing, lookup or
 * formatting are logged and produce an empty eBuzzMessage.
 */
using System;
using System.Messaging;
using System.Collections.Concurrent;
using eBuzz.BaseClassesNStructs;

namespace eBuzz.MFMessages
{
    public class SIP : eBuzz.BaseClassesNStructs.BaseMessageCategory
    {
        /// <summary>
        /// Needs nine delimited templates, ordered placed, exported, confirmed, rejected, modified,
        /// cancelled, installment cancelled, stopped, advance notification. With fewer segments,
        /// the matching code throws IndexOutOfRangeException, which ParseMessage catches.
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
        /// Later calls overwrite rawMessage and enrichedMessage, so callers sharing an instance see
        /// only the last pair.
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
                // A body that is not a string fails this cast; strMessage is then null, and the
                // lookup below throws into the second catch.
                strMessage = ((string)oMessage.Body).Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);

            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("MFMessage.cs", "SIPOrderRealTime", "ProcessMessage", ex.ToString());
            }


            try
            {

                // Only fields 1 and 2 decide who receives the message; field 3 is never read in
                // this class.
                ConcurrentDictionary<BaseClassesNStructs.UserInfoKey, BaseClassesNStructs.UserInfo> subscriptionListDict = this.GetSubscriptionList();

                BaseClassesNStructs.UserInfoKey userInfoKey;
                userInfoKey.UserId = strMessage[1].Trim();
                userInfoKey.GroupId = strMessage[2].Trim();

                BaseClassesNStructs.UserInfo subscribedUserInfo;
                // If no entry matches, the new eBuzzMessage is returned with nothing set, just
                // like the error result.
                if (subscriptionListDict.TryGetValue(userInfoKey, out subscribedUserInfo))
                {
                    // This is the local time of processing, not any time carried in the body.
                    messageToPublish.RecDataTime = DateTime.Now;
                    messageToPublish.Subject = "SIP Order Message";

                    messageToPublish.MessageCatCode = this.messageCatCode;
                    messageToPublish.SubscribedUsers = new BaseClassesNStructs.UserInfo[] { subscribedUserInfo };
                    // Too few fields for the event code throws inside this try, and an empty
                    // message is returned.
                    messageToPublish.MessageContent = this.FormatMessage(strMessage);
                    messageToPublish.PreferredGatewayIds = null;
                    messageToPublish.PreferredChannelTemplateIds = null;
                    messageToPublish.MessageCategories = null;
                    messageToPublish.PreferredUserCategories = null;
                    messageToPublish.PreferredChannelIds = null;
                    // The SMS vendor is the only preference filled, taken by messageCatCode from
                    // the shared category table; if this throws, the catch drops everything set
                    // above.
                    messageToPublish.PreferredSMSVendor = BaseClassesNStructs.BaseMessageCategory.msgCatInfoList[messageCatCode].SMSVenderId;
                }



            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("Message.cs", "SIPOrderRealTime", "ProcessMessage", ex.ToString());
                // Resets to an empty message so that no partly built content is returned.
                messageToPublish = new eBuzzMessage();
            }

            return messageToPublish;
        }

        /// <summary>
        /// Example: a body whose field 0 is the advance-notification code picks segment 8, fills
        /// %%=SCHEMENAME=%% from field 4 and %%=DATE=%% from field 5, and needs only 6 fields.
        /// </summary>
        public override string FormatMessage(string[] inputMessage)
        {
            string formattedMessage = this.messageFormatter;
            string[] allMsg = formattedMessage.Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);

            // Each comparison parses field 0 again, so a non-numeric or out-of-range code throws
            // on the first. A code matching none of them leaves the whole formatter string unsplit
            // and untouched.
            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_ORDER_PLACED)
                formattedMessage = allMsg[0];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_ORDER_EXPORTED)
                formattedMessage = allMsg[1];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_ORDER_CONFIRMED)
                formattedMessage = allMsg[2];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_ORDER_REJECTED)
                formattedMessage = allMsg[3];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_ORDER_MODIFIED)
                formattedMessage = allMsg[4];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_ORDER_CANCELLED)
                formattedMessage = allMsg[5];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_INSTALLMENT_CANCELLED)
                formattedMessage = allMsg[6];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_ORDER_STOPPED)
                formattedMessage = allMsg[7];
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_ADVANCE_NOTIFICATION)
                formattedMessage = allMsg[8];

            // The same index means different things per code. Field 5 is the amount for most
            // events but the date for stopped and advance-notification ones, and field 7 is the
            // date for a cancelled order but the installment id for a cancelled installment.
            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_ORDER_PLACED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_ORDER_EXPORTED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_ORDER_CONFIRMED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                // Confirmed events read the NAV from field 10, so they need 11 fields, the most of
                // any code here.
                formattedMessage = formattedMessage.Replace("%%=NAV=%%", inputMessage[10]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_ORDER_REJECTED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                // The rejection reason sits in field 8, after fields 6 and 7, which this branch
                // skips.
                formattedMessage = formattedMessage.Replace("%%=REASON=%%", inputMessage[8]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_ORDER_MODIFIED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=OLDAMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=NEWAMOUNT=%%", inputMessage[6]);               
                // A modified order skips fields 7 and 8 and takes its date from field 9.
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[9]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_ORDER_CANCELLED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[7]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_INSTALLMENT_CANCELLED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
                formattedMessage = formattedMessage.Replace("%%=INSTALLMENTID=%%", inputMessage[7]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_ORDER_STOPPED)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[5]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SIP_ADVANCE_NOTIFICATION)
            {
                formattedMessage = formattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                formattedMessage = formattedMessage.Replace("%%=DATE=%%", inputMessage[5]);
            }

            return formattedMessage;
        }
    }
}
