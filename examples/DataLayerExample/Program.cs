/*
 * Calls each data-layer class in order and prints what comes back. The user ID from createUser
 * feeds the e-mail's receiver and the inbox query, so a failed create stops the run there.
 */
using System;
using DataLayer;
using Models;

namespace DataLayerExample
{
    /// <summary>
    /// The data layer used as a library: creates a user, signs in, sends that user an e-mail,
    /// lists their inbox and adds an internal note to the seed order. Run it against the services
    /// that scripts/start.sh starts.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // The same value 401 is used both as the customer ID and as the e-mail sender's user
            // ID.
            const int shop = 401, admin = 401, seedOrder = 1;
            // The name includes the time to the second, so each run creates a new user name as
            // long as runs are at least a second apart.
            string name = "example" + DateTime.Now.ToString("yyyyMMddHHmmss") + "@example.test";

            Users users = new Users();
            int? userID = users.createUser(new User
            {
                UserName = name, Password = "Example123", Name = "Example User", Email = name, PhoneNumber = "+45" + DateTime.Now.Ticks % 100000000,
                CustomerID = shop, LanguageID = 1, CurrencyID = 1, UserType = "Webshop_User", RoleCode = "Webshop_User"
            });
            Console.WriteLine("created user {0}: {1}", name, userID);
            Console.WriteLine("sign-in with the password gives user {0}", users.loginUser(name, "Example123", shop, null));
            Console.WriteLine("sign-in with a wrong password gives user {0}", users.loginUser(name, "Wrong123", shop, null));

            Emails emails = new Emails();
            int? emailID = emails.createEmail(new Email
            {
                SenderID = admin, ReceiverID = userID, CustomerID = shop, SenderType = "USER", ReceiverType = "USER",
                Subject = "Welcome", Body = "Your account is ready."
            });
            Console.WriteLine("sent e-mail {0}", emailID);
            // userID.Value throws InvalidOperationException if createUser returned null.
            foreach (Email email in emails.getInboxEmails(userID.Value, shop, 10, 1))
            {
                Console.WriteLine("inbox: #{0} from {1}: {2} (unread: {3})", email.EmailID, email.SenderName, email.Subject, email.isUnreadByUser);
            }

            Orders orders = new Orders();
            // C# evaluates the arguments left to right, so the manual order ID is read before
            // updateOrderInternalNote runs.
            Console.WriteLine("order {0} ({1}): internal note -> \"{2}\"", seedOrder, orders.getOrderIdManualByOrderID(seedOrder),
                orders.updateOrderInternalNote(seedOrder, new OrderInternalNote { InternalNote = "Checked by the example program" }));
        }
    }
}
