/*
 * Turns a queued switch-order notification into an outgoing message for one subscribed user.
 * ProcessMessage records the raw message and delegates to ParseMessage. ParseMessage splits the
 * body on '|', looks up the user by fields 1 and 2, and builds the eBuzzMessage. FormatMessage
 * chooses one of seven '|'-separated templates by the event code in field 0. It then replaces that
 * event's placeholders with the fields that event carries. Any exception along the way is logged,
 * and an empty message is returned instead.
 */
using System;
using System.Messaging;
using System.Collections.Concurrent;
using eBuzz.BaseClassesNStructs;

namespace eBuzz.MFMessages
{
    public class SWITCH : BaseMessageCategory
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
        /// The base-class fields rawMessage and enrichedMessage are replaced on every call. Calls
        /// sharing one instance therefore see only the most recent pair.
        /// </summary>
        public override eBuzzMessage ProcessMessage(Message oMessage)
        {
            rawMessage = oMessage;
            enrichedMessage = ParseMessage(oMessage);
            return enrichedMessage;
        }

        private eBuzzMessage ParseMessage(Message oMessage)
        {
            eBuzzMessage outputMessage = new eBuzzMessage();
            string[] MFOrderMessage = null;
            
            try
            {
                // A non-string body makes the cast throw. The array is then left null, and the
                // lookup below fails into the catch, which yields an empty message.
                MFOrderMessage = ((string)oMessage.Body).Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);
            }
            catch (Exception e)
            {
                LogWriter.WriteErrorLog("MFMessage.cs", "SWITCHOrderRealTime", "ProcessMessage", e.ToString());
            }

            try
            {
                ConcurrentDictionary<UserInfoKey, UserInfo> lstSubscriptions = GetSubscriptionList();
                UserInfoKey userInfoKey;
                userInfoKey.UserId = MFOrderMessage[1].Trim();
                userInfoKey.GroupId = MFOrderMessage[2].Trim();
                UserInfo userInfo;

                // When the trimmed user and group pair has no subscription, the freshly created
                // message is returned untouched.
                if (lstSubscriptions.TryGetValue(userInfoKey, out userInfo))
                {
                    outputMessage.RecDataTime = DateTime.Now;
                    outputMessage.Subject = "SWITCH Order Message";
                    outputMessage.MessageCatCode = messageCatCode;
                    outputMessage.SubscribedUsers = new UserInfo[] { userInfo };
                    outputMessage.MessageContent = FormatMessage(MFOrderMessage);
                    outputMessage.PreferredGatewayIds = null;
                    outputMessage.PreferredChannelTemplateIds = null;
                    outputMessage.MessageCategories = null;
                    outputMessage.PreferredUserCategories = null; 
                    outputMessage.PreferredChannelIds = null;
                    // The vendor comes from the category settings keyed by this category's code; a
                    // code missing from that list throws and is logged, and an empty message is
                    // returned.
                    outputMessage.PreferredSMSVendor = msgCatInfoList[outputMessage.MessageCatCode].SMSVenderId;
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteErrorLog("Message.cs", "SWITCHOrderRealTime", "ProcessMessage", e.ToString());
                outputMessage = new eBuzzMessage();
            }
            return outputMessage;
        }

        /// <summary>
        /// MessageFormatter must hold at least seven '|'-separated templates. Slot 6 is read for
        /// the modified code, so a shorter list throws for that event. A non-numeric field 0 makes
        /// Convert.ToInt32 throw, and ParseMessage catches it.
        /// </summary>
        public override string FormatMessage(string[] inputMessage)
        {
            string sFormattedMessage = messageFormatter;
            string[] sOperSuffix = sFormattedMessage.Split(eBuzzMFMessages.MFConstants.C_S_FIELD_DELIMITER);
            
            // Template slots follow the order of these branches, not the numeric codes. Placed
            // (39) takes slot 0 and exported (40) slot 1. Confirmed (41) takes slot 2 and rejected
            // (42) slot 3. Cancelled (44) takes slot 4, target scheme modified (45) slot 5, and
            // modified (43) slot 6.
            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWITCH_ORDER_PLACED)
            {
                sFormattedMessage = sOperSuffix[0];
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWITCH_ORDER_EXPORTED)
            {
                sFormattedMessage = sOperSuffix[1];
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWITCH_ORDER_CONFIRMED)
            {
                sFormattedMessage = sOperSuffix[2];
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWITCH_ORDER_REJECTED)
            {
                sFormattedMessage = sOperSuffix[3];
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWITCH_ORDER_CANCELLED)
            {
                sFormattedMessage = sOperSuffix[4];
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWITCH_TARGET_SCHEME_MODIFIED)
            {
                sFormattedMessage = sOperSuffix[5];
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWITCH_ORDER_MODIFIED)
            {
                sFormattedMessage = sOperSuffix[6];
            }

            // Each event reads its own field positions. Placed needs fields 4 to 7 and exported
            // fields 4 to 6. Replacements run in order, so a field value that contains a later
            // placeholder is substituted as well.
            if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWITCH_ORDER_PLACED)
            {
                sFormattedMessage = sFormattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                sFormattedMessage = sFormattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                sFormattedMessage = sFormattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
                sFormattedMessage = sFormattedMessage.Replace("%%=TARGETSCHEME=%%", inputMessage[7]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWITCH_ORDER_EXPORTED)
            {
                sFormattedMessage = sFormattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                sFormattedMessage = sFormattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                sFormattedMessage = sFormattedMessage.Replace("%%=DATE=%%", inputMessage[6]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWITCH_ORDER_CONFIRMED)
            {
                // Confirmed skips fields 4 and 6. It reads the target scheme, amount, AMC name and
                // NAV from fields 7, 5, 9 and 10, so the body needs at least eleven fields.
                sFormattedMessage = sFormattedMessage.Replace("%%=TARGETSCHEME=%%", inputMessage[7]);
                sFormattedMessage = sFormattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                sFormattedMessage = sFormattedMessage.Replace("%%=NAV=%%", inputMessage[10]);
                sFormattedMessage = sFormattedMessage.Replace("%%=AMCNAME=%%", inputMessage[9]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWITCH_ORDER_REJECTED)
            {
                // The rejection reason comes from field 8, so a rejected body needs at least nine
                // fields even though field 6 and field 7 are unused.
                sFormattedMessage = sFormattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                sFormattedMessage = sFormattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                sFormattedMessage = sFormattedMessage.Replace("%%=REASON=%%", inputMessage[8]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWITCH_ORDER_MODIFIED)
            {
                // Modified carries old and new values side by side: amounts in fields 5 and 6,
                // units in 7 and 8, and the date in 9.
                sFormattedMessage = sFormattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                sFormattedMessage = sFormattedMessage.Replace("%%=OLDAMOUNT=%%", inputMessage[5]);
                sFormattedMessage = sFormattedMessage.Replace("%%=NEWAMOUNT=%%", inputMessage[6]);
                sFormattedMessage = sFormattedMessage.Replace("%%=OLDUNITS=%%", inputMessage[7]);
                sFormattedMessage = sFormattedMessage.Replace("%%=NEWUNITS=%%", inputMessage[8]);
                sFormattedMessage = sFormattedMessage.Replace("%%=DATE=%%", inputMessage[9]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWITCH_ORDER_CANCELLED)
            {
                sFormattedMessage = sFormattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                sFormattedMessage = sFormattedMessage.Replace("%%=AMOUNT=%%", inputMessage[5]);
                sFormattedMessage = sFormattedMessage.Replace("%%=UNITS=%%", inputMessage[6]);
                sFormattedMessage = sFormattedMessage.Replace("%%=DATE=%%", inputMessage[7]);
            }
            else if (Convert.ToInt32(inputMessage[0]) == eBuzzMFMessages.MFConstants.C_V_MF_SWITCH_TARGET_SCHEME_MODIFIED)
            {
                // Target scheme modified puts the old target in field 5, the new target in field 6
                // and the date in field 7.
                sFormattedMessage = sFormattedMessage.Replace("%%=SCHEMENAME=%%", inputMessage[4]);
                sFormattedMessage = sFormattedMessage.Replace("%%=TARGETOLDSCHEME=%%", inputMessage[5]);
                sFormattedMessage = sFormattedMessage.Replace("%%=TARGETNEWSCHEME=%%", inputMessage[6]);
                sFormattedMessage = sFormattedMessage.Replace("%%=DATE=%%", inputMessage[7]);
            }
            // An unmatched code skips every replacement and returns the full formatter string,
            // delimiters and placeholders included.
            return sFormattedMessage;
        }
    }
}
