/*
 * Tests the Users data layer against a seeded database, one area of behaviour per test. Most tests
 * make a fresh user through NewUser, whose random username, email and phone keep them clear of the
 * seed rows and of users made earlier, so the duplicate-username check never trips by accident.
 * Other assertions rest on fixed seed rows: shops 401 and 402 and users 401 to 404. Several checks
 * depend on the order of calls inside a test, such as create before update, or delete before
 * reading through getDeletedUser.
 */
using System;
using System.Data;
using System.Linq;
using CommonDLL;
using DataLayer;
using Models;
using Xunit;

namespace BackEnd.Tests
{
    // DataLayer.Users against MariaDB through the SQL Server stand-in. Seed (90_seed_users.sql): shop 401 with child
    // shop 402; users 401 admin@users.test (EvraFen_SuperAdmin), 402 manager@users.test (Webshop_Manager, 250 points
    // in campaign 401), 403 plain@users.test (plain-text password plain123), 404 inactive for two years.
    public class UsersDataTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own Users object.
        /// </summary>
        readonly Users users = new Users();

        /// <summary>
        /// Takes the first ten hex digits of a new GUID ("N" format has no dashes). For example,
        /// prefix "u" gives something like "u3f9a0c1b2d".
        /// </summary>
        static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 10);

        User NewUser(string password = "secret1")
        {
            string name = Unique("u");
            // Username and email are the same unique address. City and DeliveryCity differ so the
            // reading tests can tell the user's own delivery address ("Vejle") apart from the home
            // city.
            var u = new User { UserName = name + "@users.test", Password = password, Name = "Test " + name, Email = name + "@users.test",
                PhoneNumber = Unique("+45"), CustomerID = 401, LanguageID = 1, CurrencyID = 1, UserType = "Webshop_User",
                RoleCode = "Webshop_User", City = "Odense", DeliveryCity = "Vejle", FirstLogin = true };
            // The ID that createUser returns is stored back on the object, because every later
            // call in a test addresses the user by it.
            u.UserID = (int)users.createUser(u);
            return u;
        }

        [Fact]
        public void Reading_GetUserListsAndWidgets()
        {
            User u = NewUser();
            // The second argument is true wherever these tests read DeliveryAddresses.
            User got = users.getUser(u.UserID, true);
            Assert.Equal(u.UserName, got.UserName);
            // The domain "users.test" and the code "en" are expected from shop 401 and LanguageID
            // 1, not from fields set in NewUser.
            Assert.Equal("users.test", got.DomainName);
            Assert.Equal("en", got.UserLanguageCode);
            Assert.Equal(new[] { "Webshop_User" }, got.Roles.Select(r => r.Code));
            Assert.Equal("Vejle", got.DeliveryAddresses.Single().DeliveryCity);       // the user's own address, made default
            // Seed user 402 carries one product role, "Buyers".
            Assert.Equal(new[] { "Buyers" }, users.getUser(402, false).ProductRoles.Select(p => p.ProductRoleName));

            // Filters shop 401 by the unique username and role Webshop_User, so exactly one row
            // matches. TotalItemsCount is read from that row.
            var page = users.getUsers(10, 1, false, 401, 0, u.UserName, null, null, null, null, "Webshop_User", true);
            Assert.Equal(u.UserID, page.Single().UserID);
            Assert.Equal(1, page.Single().TotalItemsCount);
            // Page size 2, page 2, no name filter. The shop holds at least four users in total, so
            // this page is full with two rows.
            var second = users.getUsers(2, 2, false, 401, 0, null, null, null, null, null, null, true);
            Assert.Equal(2, second.Count);
            Assert.True(second[0].TotalItemsCount >= 4);

            // After deleteUser, getUser returns null but getDeletedUser still finds the row with
            // its username.
            Assert.True(users.deleteUser(u.UserID));
            Assert.Null(users.getUser(u.UserID, false));
            Assert.Equal(u.UserName, users.getDeletedUser(u.UserID, false, true).UserName);

            // Seed user 404 has been inactive for about two years. InactiveMonths is accepted
            // anywhere from 23 to 25 rather than at an exact count.
            User sleeper = users.GetUsersWidgetData(10, 1, 401).Single(x => x.UserID == 404);
            Assert.InRange(sleeper.InactiveMonths.Value, 23m, 25m);
            // A search on the name text "Sleeper" within shop 401 finds only user 404.
            Assert.Equal(404, users.getSearchUsers("Sleeper", 401).Single().UserID);
        }

        [Fact]
        public void Writing_CreateUpdateAndDelete()
        {
            User u = NewUser();
            // Creating the same user a second time fails on the username. Only the start of the
            // message is checked.
            var ex = Assert.Throws<Exception>(() => users.createUser(u));           // taken username
            Assert.StartsWith("User with this username already exists", ex.Message);

            // PreviousRoleCode names the role being replaced, so afterwards the user holds
            // Webshop_Manager alone.
            u.Name = "Renamed"; u.RoleCode = "Webshop_Manager"; u.PreviousRoleCode = "Webshop_User";
            Assert.True(users.updateUser(u, u.UserID));
            Assert.True(users.updateUserLanguageAndCurrency(new UserLanguageAndCurrency { LanguageID = 2, CurrencyID = 1 }, u.UserID));
            // updateUserField takes a "Column=value" string. City is accepted and returns true,
            // while a Password change through this path returns false.
            Assert.True(users.updateUserField("City=Aarhus", u.UserID));
            Assert.False(users.updateUserField("Password=x", u.UserID));
            User got = users.getUser(u.UserID, false);
            Assert.Equal(("Renamed", "Aarhus", 2), (got.Name, got.City, got.LanguageID));
            Assert.Equal(new[] { "Webshop_Manager" }, got.Roles.Select(r => r.Code));

            // Erasing personal data keeps the row but anonymises it: the username becomes
            // "deleted-" plus the ID, and name and email become empty strings.
            Assert.True(users.deleteUserPersonalData(u.UserID));
            got = users.getDeletedUser(u.UserID, false, true);
            Assert.Equal(("deleted-" + u.UserID, "", ""), (got.UserName, got.Name, got.Email));
        }

        [Fact]
        public void NameChecks()
        {
            User u = NewUser();
            // UsernameExist returns true when the name may be used by the given user ID. With ID 0
            // the new user's name counts as taken and gives false; with the user's own ID it gives
            // true.
            Assert.False(users.UsernameExist(u.UserName, 401, 0));                   // taken by another user
            Assert.True(users.UsernameExist(u.UserName, 401, u.UserID));
            // Shop 401 has users, while shop 402 has none by this check.
            Assert.True(users.AtleastOneUserExist(401));
            Assert.False(users.AtleastOneUserExist(402));
            // The same inverted sense: false means the name is already used in shop 401, while it
            // is still free in shop 402.
            Assert.False(users.isUsernameCustomerPairUnique(u.UserName, 401));
            Assert.True(users.isUsernameCustomerPairUnique(u.UserName, 402));
            // Returns false when this username in shop 401 already has this password.
            Assert.False(users.isPasswordUsernamePairUnique("secret1", u.UserName, 401));
            Assert.True(users.isPasswordUsernamePairUnique("other1", u.UserName, 401));
        }

        [Fact]
        public void DeliveryAddresses()
        {
            User u = NewUser();
            // Both addresses are created as default, yet only the later one, B, is default when
            // read back.
            int a = users.createUserDeliveryAddress(new UserDeliveryAddress { UserID = u.UserID, DeliveryCity = "A", isDefaultAddress = true });
            int b = users.createUserDeliveryAddress(new UserDeliveryAddress { UserID = u.UserID, DeliveryCity = "B", isDefaultAddress = true });
            // Returns the number of rows changed. Only DeliveryCity is set on the update object.
            Assert.Equal(1, users.updateUserDeliveryAddress(a, new UserDeliveryAddress { DeliveryCity = "A2" }));
            var list = users.getUser(u.UserID, true).DeliveryAddresses;              // own address first, not default
            Assert.Equal(new[] { ("Vejle", false), ("A2", false), ("B", true) }, list.Select(x => (x.DeliveryCity, x.isDefaultAddress)));
            // Making A the default clears B's flag. Deleting B then removes one row, and a second
            // delete finds nothing and returns 0.
            Assert.Equal(1, users.updateUserDeliveryAddressDefaultStatus(a, true));
            Assert.Equal(1, users.deleteUserDeliveryAddress(b));
            Assert.Equal(0, users.deleteUserDeliveryAddress(b));
            list = users.getUser(u.UserID, true).DeliveryAddresses;
            Assert.Equal(new[] { ("Vejle", false), ("A2", true) }, list.Select(x => (x.DeliveryCity, x.isDefaultAddress)));
        }

        [Fact]
        public void SignInAndRoles()
        {
            User u = NewUser();
            // loginUser returns the user ID on success and 0 on any refusal, including a required
            // role the user does not hold.
            Assert.Equal(u.UserID, users.loginUser(u.UserName, "secret1", 401, null));
            Assert.Equal(0, users.loginUser(u.UserName, "wrong1", 401, null));       // wrong password
            Assert.Equal(0, users.loginUser(u.UserName, "secret1", 401, "Webshop_Manager"));
            Assert.Equal(401, users.loginUser("admin@users.test", "admin123", 402, null));   // admins sign in anywhere
            Assert.Equal("EvraFen_SuperAdmin", users.GetRoleCode("admin@users.test"));
            // A plain webshop user gets an empty string here, not null.
            Assert.Equal("", users.GetRoleCode(u.UserName));
            Assert.True(users.checkRoleExist(u.UserID, "Webshop_User"));
            Assert.False(users.checkRoleExist(u.UserID, "Webshop_Manager"));
            // getUsersInRole matches the role's display name, which has a space, not its code.
            Assert.Contains(402, users.getUsersInRole("Webshop manager").Select(x => x.UserID));
            // Role IDs 1 to 40 are scanned because the test does not fix Webshop_User's ID. An ID
            // of 0 gives null.
            Assert.Contains("Webshop_User", Enumerable.Range(1, 40).Select(users.getRoleCodeByRoleID));
            Assert.Null(users.getRoleCodeByRoleID(0));
        }

        [Fact]
        public void Passwords()
        {
            User u = NewUser();
            // forgotPassword issues a new password that works at once for sign-in. It returns it
            // with the email and language code. An unknown name still returns an object, but with
            // a null Email.
            User forgot = users.forgotPassword(u.UserName, 401);
            Assert.Equal((u.Email, "en"), (forgot.Email, forgot.LanguageCode));
            Assert.Equal(u.UserID, users.loginUser(u.UserName, forgot.Password, 401, null));
            Assert.NotEqual(users.getUser(u.UserID, false).HashKey, forgot.Password);         // the stored salt is not the password
            Assert.Null(users.forgotPassword("nobody@users.test", 401).Email);

            // ChangePassword finds the shop by its display name rather than by ID.
            Assert.Equal(u.Email, users.ChangePassword(u.UserName, "changed1", "Users Shop").Email);
            // recoveryPassword takes the new password, then the old one, and succeeds only while
            // the old one is current. After this call "changed1" is stale, so the next call fails.
            Assert.Equal(u.Email, users.recoveryPassword(u.UserName, "recov1", "changed1", 401).Email);
            Assert.Null(users.recoveryPassword(u.UserName, "other1", "changed1", 401).Email);   // old password no longer right
            Assert.Equal(u.UserID, users.loginUser(u.UserName, "recov1", 401, null));

            // The async result is read with .Result, blocking until the boolean comes back.
            Assert.True(users.PasswordUpdateByAdmin("byadmin1", u.UserID, 401).Result);
            Assert.Equal(u.UserID, users.loginUser(u.UserName, "byadmin1", 401, null));

            // After the stored passwords are converted, the seed user's old plain value must still
            // sign in.
            users.updatePasswords();                                                   // seed user 403 had plain text
            Assert.Equal(403, users.loginUser("plain@users.test", "plain123", 401, null));
        }

        [Fact]
        public void Tokens()
        {
            User u = NewUser();
            // Issues a token for moving from parent shop 401 to child shop 402. Decrypted with
            // Security.DecryptForAngular, the token starts with its generation time before the
            // first '-'.
            string token = users.UpdateToken(new userToken { UserID = u.UserID, ParentCustomerID = 401, ChildCustomerID = 402 });
            string generated = Security.DecryptForAngular(token).Split('-')[0];
            // VerifyToken needs both the token and that generation time. It answers with the user
            // switched to the child shop.
            User verified = users.VerifyToken(new userToken { OldToken = token, TokenGeneratedTime = generated });
            Assert.Equal((u.UserID, 402), (verified.UserID, verified.CustomerID));
            Assert.Equal(token, users.getUser(u.UserID, false).Tokens.Single());
            // With 402 given as its own parent there is no parent–child link, so no token is
            // issued and the result is "".
            Assert.Equal("", users.UpdateToken(new userToken { UserID = u.UserID, ParentCustomerID = 402, ChildCustomerID = 402 }));

            // Reading the user through the child shop gives that shop's domain,
            // "child.users.test".
            User child = users.getUserAfterTokenVerified(u.UserID, 402, false);
            Assert.Equal((u.UserID, 402, "child.users.test"), (child.UserID, child.CustomerID, child.DomainName));
            // Shop 1401 is not a known shop, so the lookup returns null.
            Assert.Null(users.getUserAfterTokenVerified(403, 401 + 1000, false));
        }

        [Fact]
        public void RewardsAndKYC()
        {
            // Looks up rewards by child user, parent shop and campaign name. An unknown campaign
            // still returns an object, with a null Name.
            GetUserRewards r = users.GetChildRewardDetails(402, 401, "Welcome");
            Assert.Equal(("Max Manager", "Welcome points", 250m), (r.Name, r.CampaignName, r.BalanceRewards));
            Assert.Null(users.GetChildRewardDetails(402, 401, "Birthday").Name);
            // KYCStatus comes back as a bool column in the first row. Seed user 402 is not
            // verified.
            DataTable kyc = users.GetKYCStatus(402);
            Assert.False((bool)kyc.Rows[0]["KYCStatus"]);
        }

        [Fact]
        public void Greetings()
        {
            string name = Unique("g");
            // Greeting entries are stored by themselves, and createUserGreetings returns the new
            // UserGreetingID.
            int id = (int)users.createUserGreetings(new User { UserName = name, Name = "Greta", CustomerID = 401,
                UserDOB = DateTime.Today.AddYears(-30), UserGreetingType = "Birthday", RewardPoints = 10m });
            // False means the name is already used in shop 401; it is still free in 402.
            Assert.False(users.isUsernameCustomerPair(name, 401));
            Assert.True(users.isUsernameCustomerPair(name, 402));
            Assert.Contains(id, users.GetGreetingUserList().Rows.Cast<DataRow>().Select(x => (int)x["UserGreetingID"]));
        }

        [Fact]
        public void RecipientOneTimeCodes()
        {
            User u = NewUser();
            // Both recipient lookups, by email and by phone, return a table whose first row holds
            // the UserID. The random phone from NewUser keeps the match unique.
            Assert.Equal(u.UserID, (int)users.Recipientlogin(u.Email, null).Rows[0]["UserID"]);
            Assert.Equal(u.UserID, (int)users.RecipientMobilelogin(u.PhoneNumber).Rows[0]["UserID"]);
            // Stores email code 1234 for the user. ValidateOTPFullFillment then accepts only that
            // code.
            Assert.True(users.UpdateRecipientEmailOTP(u.PhoneNumber, u.Email, 1234, u.UserID));
            Assert.True(users.ValidateOTPFullFillment(u.UserID, 1234));
            Assert.False(users.ValidateOTPFullFillment(u.UserID, 4321));
            // Stores mobile code 5678, which RecipientValidateMobileOTP checks by phone and user.
            Assert.True(users.UpdateRecipientMobileLoginOTP(u.PhoneNumber, 5678, u.UserID));
            Assert.True(users.RecipientValidateMobileOTP(u.PhoneNumber, 5678, u.UserID));
            Assert.False(users.RecipientValidateMobileOTP(u.PhoneNumber, 1234, u.UserID));     // wrong code
            // User ID -1 matches no row, so storing the code returns false.
            Assert.False(users.UpdateRecipientMobileLoginOTP(u.PhoneNumber, 5678, -1));
        }

        [Fact]
        public void EmailTracking()
        {
            // Reads page 1, size 2, of the seed manager's email history. Each row repeats the
            // total count.
            DataTable page = users.EmailTrackingDetails("manager@users.test", 2, 1);
            Assert.Equal((401, 2), ((int)page.Rows[0]["EmailID"], (int)page.Rows[0]["TotalCount"]));  // newest first
            // Only user 403's own email comes back for the Webshop_User role.
            DataTable mine = users.GetEmailID(new EmailTrackingReq { UserID = 403, UserRole = "Webshop_User", pageSize = 10, pageNumber = 1 });
            Assert.Equal(403, (int)mine.Rows.Cast<DataRow>().Single()["EmailID"]);
            // EmailUpdate answers with message strings. A role that does not match the user gives
            // "Update Failed".
            Assert.Equal("Updated Successfully", users.EmailUpdate(403, "Webshop_User"));
            Assert.Equal("Update Failed", users.EmailUpdate(403, "Webshop_Manager"));
        }

        [Fact]
        public void BulkMailLists()
        {
            User u = NewUser();
            // A freshly made user counts as non-active and gets the bulk mail; seed manager 402
            // does not.
            var ids = users.BulkEmailForNonActive().Rows.Cast<DataRow>().Select(x => (int)x["UserID"]).ToList();
            Assert.Contains(u.UserID, ids);
            Assert.DoesNotContain(402, ids);

            // The first call settles the seed order, so the second call's returned rows no longer
            // include it.
            users.UpdateOrderStatus();                                                 // seed order ORD-USERS-1: all delivered
            Assert.Empty(users.UpdateOrderStatus().Rows.Cast<DataRow>().Where(x => (string)x["OrderIdManual"] == "ORD-USERS-1"));
            // The order-status mail list then carries the order as DELIVERED, with the manager's
            // email.
            DataRow mail = users.BulkEMailOrderStatus().Tables[0].Rows.Cast<DataRow>().Single(x => (string)x["OrderIdManual"] == "ORD-USERS-1");
            Assert.Equal(("DELIVERED", "manager@users.test"), ((string)mail["OrderStatusCode"], (string)mail["Email"]));
        }

        [Fact]
        public void CustomerPlanValidation()
        {
            // The plan is checked per shop and role. Shop 401 still has room for Webshop_User.
            Assert.True(users.CustomerPlanValidation(401, "Webshop_User"));
            Assert.False(users.CustomerPlanValidation(401, "Admin"));                  // plan of 1, the seed admin uses it
            Assert.False(users.CustomerPlanValidation(402, "Webshop_User"));           // no plan
        }
    }
}
