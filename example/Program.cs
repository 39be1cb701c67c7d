using System;
using System.Messaging;
using eBuzz.BaseClassesNStructs;
using eBuzz.MFMessages;

namespace eBuzz.Example
{
    /// <summary>
    /// Does the notification engine's part for one category: loads it by name, gives it its
    /// templates, code, vendor and one subscriber, then hands it each line of standard input as a
    /// queued message and prints what comes back.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 6)
            {
                Console.Error.WriteLine("usage: Example.exe CATEGORY CATCODE VENDORID USERID GROUPID TEMPLATES");
                return 2;
            }

            BaseMessageCategory category = (BaseMessageCategory)Activator.CreateInstance(typeof(Purchase).Assembly.GetType("eBuzz.MFMessages." + args[0], true));
            int catCode = Convert.ToInt32(args[1]);
            category.MessageFormatter = args[5];
            category.MessageCatCode = catCode;
            BaseMessageCategory.msgCatInfoList[catCode] = new MsgCatInfo { SMSVenderId = Convert.ToInt32(args[2]) };
            category.GetSubscriptionList()[new UserInfoKey { UserId = args[3], GroupId = args[4] }] = new UserInfo();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                eBuzzMessage message = category.ProcessMessage(new Message(line));
                Console.WriteLine("Subject: " + message.Subject);
                Console.WriteLine("MessageCatCode: " + message.MessageCatCode);
                Console.WriteLine("SubscribedUsers: " + (message.SubscribedUsers == null ? 0 : message.SubscribedUsers.Length));
                Console.WriteLine("MessageContent: " + message.MessageContent);
                Console.WriteLine("PreferredSMSVendor: " + message.PreferredSMSVendor);
                Console.WriteLine();
            }
            return 0;
        }
    }
}
