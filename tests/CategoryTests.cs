/*
 * These tests drive each message category the way the engine loads it, then check the notification
 * that ProcessMessage returns for a pipe-separated body. The first three body fields are always a
 * code, a user id and a group id. Join builds every category from the same steps, so the tests
 * differ only in templates and body. Probe is a template string whose segments report their own
 * position and every placeholder, which lets one assertion show which segment a code picked and
 * which body field filled each placeholder. ErrorsOf captures standard error, where LogWriter
 * writes, so the failure tests can check which exception was logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Text.RegularExpressions;
using eBuzz.BaseClassesNStructs;
using eBuzz.MFMessages;
using Xunit;

public class CategoryTests
{
    /// <summary>
    /// Join writes the shared-list entry under this key; a category code without an entry, such as
    /// the 999 set in the last test, fails the vendor lookup.
    /// </summary>
    const int CatCode = 100;
    const int Vendor = 7;
    /// <summary>
    /// A single instance, so Assert.Same can prove the category returns the very object registered
    /// in its subscription list.
    /// </summary>
    static readonly UserInfo Subscriber = new UserInfo();

    // The category as the engine joins it: created by name, given its templates and code, an
    // entry in the shared category list and one subscriber, u1 in group g1.
    static BaseMessageCategory Join(string name, string templates)
    {
        // Without the throwOnError flag, GetType returns null for an unknown name, and
        // CreateInstance then throws ArgumentNullException rather than a type-load error.
        var category = (BaseMessageCategory)Activator.CreateInstance(typeof(Purchase).Assembly.GetType("eBuzz.MFMessages." + name));
        category.MessageFormatter = templates;
        category.MessageCatCode = CatCode;
        // msgCatInfoList is static and shared by every category and test, so each Join overwrites
        // the same key with the same vendor.
        BaseMessageCategory.msgCatInfoList[CatCode] = new MsgCatInfo { SMSVenderId = Vendor };
        // UserInfoKey is a struct of two strings, so its default equality needs both user id and
        // group id to match.
        category.GetSubscriptionList()[new UserInfoKey { UserId = "u1", GroupId = "g1" }] = Subscriber;
        return category;
    }

    [Theory]
    [InlineData("Purchase", "1|u1|g1|PO1|Equity Fund|5000|2026-12-01", "Purchase of Equity Fund for Rs 5000 placed on 2026-12-01",
        "Purchase of %%=SCHEMENAME=%% for Rs %%=AMOUNT=%% placed on %%=DATE=%%|Purchase of %%=SCHEMENAME=%% sent on %%=DATE=%%|Purchase of %%=SCHEMENAME=%% confirmed at NAV %%=NAV=%%|Purchase of %%=SCHEMENAME=%% rejected: %%=REASON=%%|Purchase of %%=SCHEMENAME=%% now Rs %%=NEWAMOUNT=%%|Purchase of %%=SCHEMENAME=%% cancelled on %%=DATE=%%")]
    [InlineData("Redeem", "9|u1|g1|RO1|Debt Fund|2500", "Redemption of Debt Fund for Rs 2500 confirmed",
        "Redemption of %%=SCHEMENAME=%% placed|Redemption of %%=SCHEMENAME=%% sent|Redemption of %%=SCHEMENAME=%% for Rs %%=AMOUNT=%% confirmed|Redemption of %%=SCHEMENAME=%% rejected: %%=REASON=%%|Redemption of %%=SCHEMENAME=%% now %%=NEWUNITS=%% units|Redemption of %%=SCHEMENAME=%% cancelled")]
    [InlineData("SIP", "20|u1|g1|SO1|Index Fund|2026-12-05", "SIP instalment in Index Fund due on 2026-12-05",
        "SIP in %%=SCHEMENAME=%% placed|SIP in %%=SCHEMENAME=%% sent|SIP in %%=SCHEMENAME=%% confirmed|SIP in %%=SCHEMENAME=%% rejected|SIP in %%=SCHEMENAME=%% modified|SIP in %%=SCHEMENAME=%% cancelled|SIP instalment %%=INSTALLMENTID=%% cancelled|SIP in %%=SCHEMENAME=%% stopped on %%=DATE=%%|SIP instalment in %%=SCHEMENAME=%% due on %%=DATE=%%")]
    [InlineData("SWP", "22|u1|g1|WO1|Hybrid Fund|1000|2026-12-02", "SWP from Hybrid Fund for Rs 1000 registered on 2026-12-02",
        "SWP from %%=SCHEMENAME=%% for Rs %%=AMOUNT=%% registered on %%=DATE=%%|SWP sent|SWP confirmed|SWP rejected|SWP modified|SWP cancelled|SWP instalment cancelled|SWP stopped")]
    [InlineData("STP", "30|u1|g1|TO1|Liquid Fund|2000|2026-12-03|Equity Fund", "STP of Rs 2000 from Liquid Fund to Equity Fund starts 2026-12-03",
        "STP of Rs %%=AMOUNT=%% from %%=SCHEMENAME=%% to %%=TARGETSCHEME=%% starts %%=DATE=%%|STP sent|STP confirmed|STP rejected|STP modified|STP cancelled|STP instalment cancelled|STP stopped|STP target changed")]
    [InlineData("SWITCH", "44|u1|g1|XO1|Gilt Fund|3000|120.5|2026-12-04", "Switch from Gilt Fund of 120.5 units cancelled on 2026-12-04",
        "Switch placed|Switch sent|Switch confirmed|Switch rejected|Switch from %%=SCHEMENAME=%% of %%=UNITS=%% units cancelled on %%=DATE=%%|Switch target changed|Switch modified")]
    [InlineData("TransferIn", "48|u1|g1|TI1|||F123|XYZ AMC|Folio closed", "Transfer of folio F123 at XYZ AMC rejected: Folio closed",
        "Transfer of folio %%=FOLIO=%% placed|Transfer of folio %%=FOLIO=%% confirmed|Transfer of folio %%=FOLIO=%% at %%=AMCNAME=%% rejected: %%=REASON=%%")]
    [InlineData("Trigger", "52|u1|g1|TR1|Equity Fund|5000||18000|17950|NIFTY|2026-12-06", "Bought Equity Fund for Rs 5000 on 2026-12-06 as NIFTY hit 17950",
        "NAV purchase|NAV redemption|Bought %%=SCHEMENAME=%% for Rs %%=AMOUNT=%% on %%=DATE=%% as %%=INDEXNAME=%% hit %%=PROCESSEDVAL=%%|Index redemption")]
    [InlineData("Dividend", "54|u1|g1|DV1|Equity Fund|12.5|2026-12-07", "Dividend of Equity Fund reinvested as 12.5 units on 2026-12-07",
        "Dividend of %%=SCHEMENAME=%% paid Rs %%=AMOUNT=%%|Dividend of %%=SCHEMENAME=%% reinvested as %%=UNITS=%% units on %%=DATE=%%")]
    public void CategoryNotifiesSubscriber(string name, string body, string content, string templates)
    {
        // Each row gets a fresh category, so subscribers and templates from other rows cannot leak
        // in.
        eBuzzMessage m = Join(name, templates).ProcessMessage(new Message(body));

        Assert.Equal(name + " Order Message", m.Subject);
        Assert.Equal(content, m.MessageContent);
        // Assert.Single fails unless exactly one user was matched, and it returns that user for
        // the identity check.
        Assert.Same(Subscriber, Assert.Single(m.SubscribedUsers));
        Assert.Equal(Vendor, m.PreferredSMSVendor);
    }

    /// <summary>
    /// The order here sets the order of placeholders inside every Probe segment, and so the order
    /// of the expected strings below.
    /// </summary>
    static readonly string[] Placeholders = { "SCHEMENAME", "AMOUNT", "UNITS", "DATE", "NAV", "REASON", "OLDAMOUNT", "NEWAMOUNT", "OLDUNITS",
        "NEWUNITS", "INSTALLMENTID", "TARGETSCHEME", "TARGETOLDSCHEME", "TARGETNEWSCHEME", "AMCNAME", "FOLIO", "TRIGGERVAL", "PROCESSEDVAL", "INDEXNAME" };

    // Nine segments, each its own position followed by every placeholder as NAME=%%=NAME=%%.
    static readonly string Probe = string.Join("|", Enumerable.Range(0, 9).Select(i => i + string.Concat(Placeholders.Select(p => " " + p + "=%%=" + p + "=%%"))));

    /// <summary>
    /// Body fields are counted from 0 (code, user, group), so Tail supplies fields 3 to 10, each
    /// named by its own index. A placeholder that shows f6 was therefore filled from field 6.
    /// </summary>
    const string Tail = "|f3|f4|f5|f6|f7|f8|f9|f10";

    // The picked segment's position and the placeholders filled, each with the field it read.
    [Theory]
    [InlineData("Purchase", 1, "0 SCHEMENAME=f4 AMOUNT=f5 DATE=f6")]
    [InlineData("Purchase", 2, "1 SCHEMENAME=f4 AMOUNT=f5 DATE=f6")]
    [InlineData("Purchase", 3, "2 SCHEMENAME=f4 AMOUNT=f5 NAV=f10")]
    [InlineData("Purchase", 4, "3 SCHEMENAME=f4 AMOUNT=f5 REASON=f8")]
    [InlineData("Purchase", 5, "4 SCHEMENAME=f4 DATE=f9 OLDAMOUNT=f5 NEWAMOUNT=f6")]
    [InlineData("Purchase", 6, "5 SCHEMENAME=f4 AMOUNT=f5 DATE=f7")]
    [InlineData("Redeem", 7, "0 SCHEMENAME=f4 AMOUNT=f5 DATE=f6")]
    [InlineData("Redeem", 8, "1 SCHEMENAME=f4 AMOUNT=f5 DATE=f6")]
    [InlineData("Redeem", 9, "2 SCHEMENAME=f4 AMOUNT=f5")]
    [InlineData("Redeem", 10, "3 SCHEMENAME=f4 AMOUNT=f5 REASON=f8")]
    [InlineData("Redeem", 11, "4 SCHEMENAME=f4 DATE=f9 OLDAMOUNT=f5 NEWAMOUNT=f6 OLDUNITS=f7 NEWUNITS=f8")]
    [InlineData("Redeem", 12, "5 SCHEMENAME=f4 AMOUNT=f5 UNITS=f6 DATE=f7")]
    [InlineData("SIP", 13, "0 SCHEMENAME=f4 AMOUNT=f5 DATE=f6")]
    [InlineData("SIP", 14, "1 SCHEMENAME=f4 AMOUNT=f5 DATE=f6")]
    [InlineData("SIP", 15, "2 SCHEMENAME=f4 AMOUNT=f5 NAV=f10")]
    [InlineData("SIP", 16, "3 SCHEMENAME=f4 AMOUNT=f5 REASON=f8")]
    [InlineData("SIP", 17, "4 SCHEMENAME=f4 DATE=f9 OLDAMOUNT=f5 NEWAMOUNT=f6")]
    [InlineData("SIP", 18, "5 SCHEMENAME=f4 AMOUNT=f5 DATE=f7")]
    [InlineData("SIP", 19, "6 SCHEMENAME=f4 AMOUNT=f5 DATE=f6 INSTALLMENTID=f7")]
    [InlineData("SIP", 20, "8 SCHEMENAME=f4 DATE=f5")]
    [InlineData("SIP", 21, "7 SCHEMENAME=f4 DATE=f5")]
    [InlineData("SWP", 22, "0 SCHEMENAME=f4 AMOUNT=f5 DATE=f6")]
    [InlineData("SWP", 23, "1 SCHEMENAME=f4 AMOUNT=f5 DATE=f6")]
    [InlineData("SWP", 24, "2 SCHEMENAME=f4 AMOUNT=f5 NAV=f10")]
    [InlineData("SWP", 25, "3 SCHEMENAME=f4 AMOUNT=f5 REASON=f8")]
    [InlineData("SWP", 26, "4 SCHEMENAME=f4 DATE=f9 OLDAMOUNT=f5 NEWAMOUNT=f6")]
    [InlineData("SWP", 27, "5 SCHEMENAME=f4 AMOUNT=f5 DATE=f7")]
    [InlineData("SWP", 28, "6 SCHEMENAME=f4 AMOUNT=f5 DATE=f6 INSTALLMENTID=f7")]
    [InlineData("SWP", 29, "7 SCHEMENAME=f4 DATE=f5")]
    [InlineData("STP", 30, "0 SCHEMENAME=f4 AMOUNT=f5 DATE=f6 TARGETSCHEME=f7")]
    [InlineData("STP", 31, "1 SCHEMENAME=f4 AMOUNT=f5 DATE=f6 TARGETSCHEME=f7")]
    [InlineData("STP", 32, "2 AMOUNT=f5 NAV=f10 TARGETSCHEME=f7 AMCNAME=f9")]
    [InlineData("STP", 33, "3 SCHEMENAME=f4 AMOUNT=f5 REASON=f8")]
    [InlineData("STP", 34, "4 SCHEMENAME=f4 DATE=f9 OLDAMOUNT=f5 NEWAMOUNT=f6")]
    [InlineData("STP", 35, "5 SCHEMENAME=f4 AMOUNT=f5 DATE=f7")]
    [InlineData("STP", 36, "6 SCHEMENAME=f4 AMOUNT=f5 DATE=f6 INSTALLMENTID=f7")]
    [InlineData("STP", 37, "7 SCHEMENAME=f4 DATE=f5")]
    [InlineData("STP", 38, "8 SCHEMENAME=f4 DATE=f7 TARGETOLDSCHEME=f5 TARGETNEWSCHEME=f6")]
    [InlineData("SWITCH", 39, "0 SCHEMENAME=f4 AMOUNT=f5 DATE=f6 TARGETSCHEME=f7")]
    [InlineData("SWITCH", 40, "1 SCHEMENAME=f4 AMOUNT=f5 DATE=f6")]
    [InlineData("SWITCH", 41, "2 AMOUNT=f5 NAV=f10 TARGETSCHEME=f7 AMCNAME=f9")]
    [InlineData("SWITCH", 42, "3 SCHEMENAME=f4 AMOUNT=f5 REASON=f8")]
    [InlineData("SWITCH", 43, "6 SCHEMENAME=f4 DATE=f9 OLDAMOUNT=f5 NEWAMOUNT=f6 OLDUNITS=f7 NEWUNITS=f8")]
    [InlineData("SWITCH", 44, "4 SCHEMENAME=f4 AMOUNT=f5 UNITS=f6 DATE=f7")]
    [InlineData("SWITCH", 45, "5 SCHEMENAME=f4 DATE=f7 TARGETOLDSCHEME=f5 TARGETNEWSCHEME=f6")]
    [InlineData("TransferIn", 46, "0 DATE=f6 AMCNAME=f9 FOLIO=f8")]
    [InlineData("TransferIn", 47, "1 AMCNAME=f9 FOLIO=f8")]
    [InlineData("TransferIn", 48, "2 REASON=f8 AMCNAME=f7 FOLIO=f6")]
    [InlineData("Trigger", 50, "0 SCHEMENAME=f4 AMOUNT=f5 DATE=f10 TRIGGERVAL=f7 PROCESSEDVAL=f8")]
    [InlineData("Trigger", 51, "1 SCHEMENAME=f4 AMOUNT=f5 UNITS=f6 DATE=f10 TRIGGERVAL=f7 PROCESSEDVAL=f8")]
    [InlineData("Trigger", 52, "2 SCHEMENAME=f4 AMOUNT=f5 DATE=f10 TRIGGERVAL=f7 PROCESSEDVAL=f8 INDEXNAME=f9")]
    [InlineData("Trigger", 53, "3 SCHEMENAME=f4 AMOUNT=f5 UNITS=f6 DATE=f10 TRIGGERVAL=f7 PROCESSEDVAL=f8 INDEXNAME=f9")]
    [InlineData("Dividend", 49, "0 SCHEMENAME=f4 AMOUNT=f5 DATE=f6")]
    [InlineData("Dividend", 54, "1 SCHEMENAME=f4 UNITS=f5 DATE=f6")]
    public void EachCodePicksItsTemplateAndFields(string name, int code, string filled)
    {
        // Every row uses the same body shape and changes only the code, so only the category's
        // choice of segment and fields can change the result.
        eBuzzMessage m = Join(name, Probe).ProcessMessage(new Message(code + "|u1|g1" + Tail));

        // Each placeholder left unfilled still reads " NAME=%%=NAME=%%" and is stripped here; a
        // filled one reads " NAME=value" and is kept. For Purchase code 1, segment 0 fills
        // SCHEMENAME, AMOUNT and DATE from f4, f5 and f6, leaving "0 SCHEMENAME=f4 AMOUNT=f5
        // DATE=f6".
        Assert.Equal(filled, Regex.Replace(m.MessageContent, @" \w+=%%=\w+=%%", ""));
    }

    // Each category with one code that it handles.
    static readonly Dictionary<string, int> HandledCode = new Dictionary<string, int>
    {
        { "Purchase", 1 }, { "Redeem", 7 }, { "SIP", 13 }, { "SWP", 22 }, { "STP", 30 },
        { "SWITCH", 39 }, { "TransferIn", 46 }, { "Trigger", 50 }, { "Dividend", 49 },
    };

    /// <summary>
    /// The dictionary's keys become one theory case per category.
    /// </summary>
    public static readonly TheoryData<string> Categories = new TheoryData<string>(HandledCode.Keys);

    /// <summary>
    /// Runs the action with Console.Error redirected and returns what was written to it. The
    /// finally block puts the original writer back even if the action throws, so later tests still
    /// log to the real stream.
    /// </summary>
    static string ErrorsOf(Action action)
    {
        TextWriter stderr = Console.Error;
        var captured = new StringWriter();
        Console.SetError(captured);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(stderr);
        }
        return captured.ToString();
    }

    [Theory]
    [MemberData(nameof(Categories))]
    public void CodeNoBranchHandlesGivesAllTemplates(string name)
    {
        // Code 99 is expected to match no branch in any category, and the content is then the
        // whole template string as given.
        Assert.Equal(Probe, Join(name, Probe).ProcessMessage(new Message("99|u1|g1")).MessageContent);
    }

    [Theory]
    [MemberData(nameof(Categories))]
    public void OnlyTheSubscribedUserAndGroupAreNotified(string name)
    {
        BaseMessageCategory category = Join(name, Probe);
        string code = HandledCode[name].ToString();

        // A user or group that is not subscribed gives a message with no subject, the state of a
        // new eBuzzMessage.
        Assert.Null(category.ProcessMessage(new Message(code + "|u2|g1" + Tail)).Subject);
        Assert.Null(category.ProcessMessage(new Message(code + "|u1|g2" + Tail)).Subject);
        // The ids are padded with spaces here, and the test expects them to be trimmed before the
        // subscription lookup.
        eBuzzMessage padded = category.ProcessMessage(new Message(code + "| u1 |  g1 " + Tail));
        Assert.Same(Subscriber, Assert.Single(padded.SubscribedUsers));
    }

    [Theory]
    [MemberData(nameof(Categories))]
    public void BodyThatIsNotAStringIsLoggedAndGivesEmptyMessage(string name)
    {
        BaseMessageCategory category = Join(name, Probe);
        eBuzzMessage m = null;

        // A body that is an int and not a string must be logged as an InvalidCastException, with
        // an empty message returned rather than an exception thrown. m is assigned inside the
        // lambda because ErrorsOf returns only the log.
        string log = ErrorsOf(() => m = category.ProcessMessage(new Message(42)));

        Assert.Null(m.Subject);
        Assert.Null(m.MessageContent);
        Assert.Contains("InvalidCastException", log);
    }

    // A body too short for its code, or a category code with no entry in the shared list, fails
    // after the subscriber is found; nothing is left in the message to publish.
    [Theory]
    [MemberData(nameof(Categories))]
    public void FailureAfterTheSubscriberIsFoundGivesEmptyMessage(string name)
    {
        BaseMessageCategory category = Join(name, Probe);
        var messages = new List<eBuzzMessage>();

        // With only three fields, any handled code reads past the end of the body, which gives the
        // IndexOutOfRangeException checked below.
        string log = ErrorsOf(() => messages.Add(category.ProcessMessage(new Message(HandledCode[name] + "|u1|g1"))));
        // No entry exists for code 999, so the vendor lookup is what fails, giving the
        // KeyNotFoundException.
        category.MessageCatCode = 999;
        // Both calls must return normally; an exception here would stop the test before the list
        // is checked.
        log += ErrorsOf(() => messages.Add(category.ProcessMessage(new Message(HandledCode[name] + "|u1|g1" + Tail))));

        // Even SubscribedUsers stays null although the subscriber was matched, so a partly filled
        // result never reaches the caller.
        Assert.All(messages, m =>
        {
            Assert.Null(m.Subject);
            Assert.Null(m.SubscribedUsers);
            Assert.Null(m.MessageContent);
        });
        Assert.Contains("IndexOutOfRangeException", log);
        Assert.Contains("KeyNotFoundException", log);
    }
}
