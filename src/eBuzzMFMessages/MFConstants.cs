/*
 * Holds the shared constants for the mutual fund message handlers. The delimiter splits both
 * incoming message bodies and the per-category template lists. The integer codes are the event
 * values those handlers compare against field 0 of a message. The codes run from 1 to 54 and each
 * is unique, so one number identifies both the order family and the event.
 */
namespace eBuzzMFMessages
{
    /// <summary>
    /// The handlers read these members as compile-time constants. Changing a value shifts which
    /// template slot and field mapping an incoming code reaches.
    /// </summary>
    public class MFConstants
    {
        //
        // Field delimiter 
        //
        public const char C_S_FIELD_DELIMITER = '|';

        //
        // MF Purchase order types 
        // 
        public const int C_V_MF_PURCHASE_ORDER_PLACED = 1;
        /// <summary>
        /// Purchase events take codes 1 to 6 and redeem events 7 to 12. In both families exported,
        /// confirmed, rejected, modified and cancelled follow placed in the same order.
        /// </summary>
        public const int C_V_MF_PURCHASE_ORDER_EXPORTED = 2;
        public const int C_V_MF_PURCHASE_ORDER_CONFIRMED = 3;
        public const int C_V_MF_PURCHASE_ORDER_REJECTED = 4;
        public const int C_V_MF_PURCHASE_ORDER_MODIFIED = 5;
        public const int C_V_MF_PURCHASE_ORDER_CANCELLED = 6;

        //
        // MF Redeem order types 
        // 
        public const int C_V_MF_REDEEM_ORDER_PLACED = 7;
        public const int C_V_MF_REDEEM_ORDER_EXPORTED = 8;
        public const int C_V_MF_REDEEM_ORDER_CONFIRMED = 9;
        public const int C_V_MF_REDEEM_ORDER_REJECTED = 10;
        public const int C_V_MF_REDEEM_ORDER_MODIFIED = 11;
        public const int C_V_MF_REDEEM_ORDER_CANCELLED = 12;

        //
        // MF SIP order types 
        // 
        public const int C_V_MF_SIP_ORDER_PLACED = 13;
        /// <summary>
        /// SIP events take codes 13 to 21, adding installment cancelled, advance notification and
        /// stopped after the common six.
        /// </summary>
        public const int C_V_MF_SIP_ORDER_EXPORTED = 14;
        public const int C_V_MF_SIP_ORDER_CONFIRMED = 15;
        public const int C_V_MF_SIP_ORDER_REJECTED = 16;
        public const int C_V_MF_SIP_ORDER_MODIFIED = 17;
        public const int C_V_MF_SIP_ORDER_CANCELLED = 18;
        public const int C_V_MF_SIP_INSTALLMENT_CANCELLED = 19;
        public const int C_V_MF_SIP_ADVANCE_NOTIFICATION = 20;
        public const int C_V_MF_SIP_ORDER_STOPPED = 21;

        //
        // MF SWP order types 
        // 
        public const int C_V_MF_SWP_ORDER_PLACED = 22;
        /// <summary>
        /// SWP events take codes 22 to 29, and STP events 30 to 38; STP adds target scheme modified
        /// at the end.
        /// </summary>
        public const int C_V_MF_SWP_ORDER_EXPORTED = 23;
        public const int C_V_MF_SWP_ORDER_CONFIRMED = 24;
        public const int C_V_MF_SWP_ORDER_REJECTED = 25;
        public const int C_V_MF_SWP_ORDER_MODIFIED = 26;
        public const int C_V_MF_SWP_ORDER_CANCELLED = 27;
        public const int C_V_MF_SWP_INSTALLMENT_CANCELLED = 28;
        public const int C_V_MF_SWP_ORDER_STOPPED = 29;

        //
        // MF STP order types 
        // 
        public const int C_V_MF_STP_ORDER_PLACED = 30;
        public const int C_V_MF_STP_ORDER_EXPORTED = 31;
        public const int C_V_MF_STP_ORDER_CONFIRMED = 32;
        public const int C_V_MF_STP_ORDER_REJECTED = 33;
        public const int C_V_MF_STP_ORDER_MODIFIED = 34;
        public const int C_V_MF_STP_ORDER_CANCELLED = 35;
        public const int C_V_MF_STP_INSTALLMENT_CANCELLED = 36;
        public const int C_V_MF_STP_ORDER_STOPPED = 37;
        public const int C_V_MF_STP_TARGET_SCHEME_MODIFIED = 38;

        //
        // MF Switch order types 
        //
        public const int C_V_MF_SWITCH_ORDER_PLACED = 39;
        /// <summary>
        /// Switch events take codes 39 to 45, with modified (43) before cancelled (44). The switch
        /// handler's template slots put these two in the opposite order.
        /// </summary>
        public const int C_V_MF_SWITCH_ORDER_EXPORTED = 40;
        public const int C_V_MF_SWITCH_ORDER_CONFIRMED = 41;
        public const int C_V_MF_SWITCH_ORDER_REJECTED = 42;
        public const int C_V_MF_SWITCH_ORDER_MODIFIED = 43;
        public const int C_V_MF_SWITCH_ORDER_CANCELLED = 44;
        public const int C_V_MF_SWITCH_TARGET_SCHEME_MODIFIED = 45;

        //
        // MF Dividend order types 
        //
        public const int C_V_MF_DIVIDEND_ORDER_CONFIRMED_PAYOUT = 49;
        /// <summary>
        /// The two dividend codes are not adjacent. Payout is 49 and reinvest 54, with the trigger
        /// codes 50 to 53 between them.
        /// </summary>
        public const int C_V_MF_DIVIDEND_ORDER_CONFIRMED_REINVEST = 54;

        // 
        // MF TI Order Types
        //
        public const int C_V_MF_TI_ORDER_PLACED = 46;
        /// <summary>
        /// The transfer-in codes are declared out of numeric order. Placed is 46, confirmed 47 and
        /// rejected 48, which matches the handler's template slots 0, 1 and 2.
        /// </summary>
        public const int C_V_MF_TI_ORDER_REJECTED = 48;
        public const int C_V_MF_TI_ORDER_CONFIRMED = 47;

        //
        // MF Trigger order types 
        //
        public const int C_V_MF_TRIGGER_PURCHASE_NAV = 50;
        /// <summary>
        /// The trigger codes 50 to 53 map in this declared order to the trigger handler's template
        /// slots 0 to 3.
        /// </summary>
        public const int C_V_MF_TRIGGER_REDEEM_NAV = 51;
        public const int C_V_MF_TRIGGER_PURCHASE_INDEX = 52;
        public const int C_V_MF_TRIGGER_REDEEM_INDEX = 53;

    }
}
