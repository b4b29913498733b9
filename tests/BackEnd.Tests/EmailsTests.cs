/*
 * Tests DataLayer.Emails against the seeded shop, child shop and users. Each test creates its own
 * messages through Send and keeps their ids. Box queries fetch a large page and then intersect or
 * look up those ids, so messages from other tests or earlier runs don't disturb the results. The
 * tests cover writing, user and role boxes, threads, read flags, locking, counts and bulk moves,
 * mostly by calling a write method and then reading a box back.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using DataLayer;
using Models;
using Xunit;

namespace BackEnd.Tests
{
    // Runs DataLayer.Emails against MariaDB through the SQL Server stand-in, with the seed rows of
    // 90_seed_emails.sql: shop 501 (child shop 502), users 501 Anna and 503 Carl (role Mail_Agent), 502 Bob.
    // Each test sends its own messages and looks for their ids.
    public class EmailsTests
    {
        /// <summary>
        /// One shared Emails instance serves every test, and the class keeps no per-test state
        /// between calls.
        /// </summary>
        static readonly Emails E = new Emails();
        const int Anna = 501, Bob = 502, Carl = 503, Shop = 501, Child = 502;

        /// <summary>
        /// The Guid in Subject makes each message distinct. The optional arguments set draft state,
        /// type and threading, and Value throws if createEmail returns no id.
        /// </summary>
        static int Send(int from, int to, int customer, bool? draft = null, string type = null, int? original = null, int? related = null)
        {
            return E.createEmail(new Email { SenderID = from, ReceiverID = to, CustomerID = customer, SenderType = "USER", ReceiverType = "USER",
                EmailType = type, Subject = "S" + Guid.NewGuid(), Body = "B", isDraft = draft, OriginalEmailID = original, RelatedToEmailID = related }).Value;
        }

        /// <summary>
        /// Returns null when the id is absent, which lets Assert.Null check that a message is not
        /// in a box.
        /// </summary>
        static Email In(List<Email> list, int id) { return list.SingleOrDefault(m => m.EmailID == id); }

        [Fact]
        public void Writing_CreateUpdateDelete()
        {
            int id = Send(Anna, Bob, Shop);
            // The update gives only Status and Subject, and the read back shows Body, sender and
            // receiver are left unchanged.
            Assert.True(E.updateEmail(new Email { EmailID = id, Status = "CLOSED", Subject = "changed" }));
            Email m = E.getEmail(id, false);
            Assert.Equal(new object[] { "CLOSED", "changed", "B", Anna, Bob }, new object[] { m.Status, m.Subject, m.Body, m.SenderID, m.ReceiverID });
            Assert.True(E.deleteEmail(id));
            Assert.False(E.deleteEmail(id));
            // Reading a deleted id returns an Email with a null EmailID rather than null.
            Assert.Null(E.getEmail(id, false).EmailID);
        }

        [Fact]
        public void UserBoxes_ShowEachMessageWhereItBelongs()
        {
            int sent = Send(Anna, Bob, Shop), draft = Send(Anna, Bob, Shop, true), trash = Send(Bob, Anna, Shop), important = Send(Bob, Anna, Shop);
            E.updateEmail(new Email { EmailID = trash, isTrash = true });
            E.updateEmail(new Email { EmailID = important, isImportant = true });
            // Page size 1000 on page 1 is meant to include every message the user has, so the
            // tests can look up their own ids.
            var all = E.getAllUserEmails(Anna, Shop, 1000, 1);
            Assert.NotNull(In(all, sent)); Assert.NotNull(In(all, trash)); Assert.Null(In(all, draft));
            // The intersection with this test's ids shows the sent box holds the plain sent
            // message but not the draft, the trashed or the important one.
            Assert.Equal(new[] { sent }, E.getSentEmails(Anna, Shop, 1000, 1).Select(m => m.EmailID.Value).Intersect(new[] { sent, draft, trash, important }));
            var inbox = E.getInboxEmails(Bob, Shop, 1000, 1);
            Assert.True(In(inbox, sent).isUnreadByUser);
            Assert.Null(In(inbox, draft));
            Assert.Equal("Anna Mail", In(inbox, sent).SenderName);
            Assert.EndsWith("/UserImages/anna.png", In(inbox, sent).SenderImageURL);
            Assert.Equal(new[] { draft }, E.getDraftsEmails(Anna, Shop, 1000, 1).Select(m => m.EmailID.Value).Intersect(new[] { sent, draft, trash, important }));
            Assert.Equal(new[] { important }, E.getImportantEmails(Anna, Shop, 1000, 1).Select(m => m.EmailID.Value).Intersect(new[] { sent, trash, important }));
            Assert.Equal(new[] { trash }, E.getTrashEmails(Anna, Shop, 1000, 1).Select(m => m.EmailID.Value).Intersect(new[] { sent, trash, important }));
            // The check m.EmailID >= sent relies on new ids being larger than earlier ones, so
            // Carl sees none of the messages made here.
            Assert.DoesNotContain(E.getInboxEmails(Carl, Shop, 1000, 1), m => m.EmailID >= sent);
            // Page 2 with size 1 holds one message, while TotalItemsCount still counts the whole
            // box, at least 3.
            var page = E.getAllUserEmails(Anna, Shop, 1, 2);
            Assert.Single(page);
            Assert.True(page[0].TotalItemsCount >= 3);
        }

        [Fact]
        public void Threads_RelatedAndConversation()
        {
            // reply points to root as both original and related. reply2 has root as original and
            // reply as related.
            int root = Send(Anna, Bob, Shop), reply = Send(Bob, Anna, Shop, null, null, root, root), reply2 = Send(Anna, Bob, Shop, null, null, root, reply);
            // The conversation is listed newest first and includes the root.
            Assert.Equal(new[] { reply2, reply, root }, E.getConversationEmails(root, 10, 1).Select(m => m.EmailID.Value));
            // The related list for reply holds reply itself and reply2, which points to it, but
            // not root.
            Assert.Equal(new[] { reply2, reply }, E.getRelatedEmails(reply, Shop, 10, 1).Select(m => m.EmailID.Value));
            Assert.Equal(2, E.getAllUserEmails(Anna, Shop, 1000, 1).Single(m => m.EmailID == root).TotalReplies);
        }

        [Fact]
        public void RoleFilteredBoxes_CoverRoleUsersAndChildCustomers()
        {
            // toCarl is on the child shop. bobToBob does not involve Anna or Carl, and the
            // Mail_Agent checks leave it out.
            int toCarl = Send(Bob, Carl, Child), fromAnna = Send(Anna, Bob, Shop), bobToBob = Send(Bob, Bob, Shop);
            int[] ours = { toCarl, fromAnna, bobToBob };
            Func<List<Email>, int[]> ids = l => l.Select(m => m.EmailID.Value).Intersect(ours).OrderBy(i => i).ToArray();
            // The last argument true takes in child-shop messages such as toCarl, and false in the
            // next line keeps to shop 501 only.
            Assert.Equal(new[] { toCarl, fromAnna }, ids(E.getAllUserEmailsFilter("Mail_Agent", Shop, 1000, 1, true)));
            Assert.Equal(new[] { fromAnna }, ids(E.getAllUserEmailsFilter("Mail_Agent", Shop, 1000, 1, false)));
            Assert.Equal(new[] { fromAnna }, ids(E.getSentEmailsFilter("Mail_Agent", Shop, 1000, 1, true)));
            Assert.Equal(new[] { toCarl }, ids(E.getInboxEmailsFilter("Mail_Agent", Shop, 1000, 1, true)));
            E.updateEmail(new Email { EmailID = toCarl, isTrash = true });
            // The box name is passed as text, here "Trash" and "drafts"; toCarl is now in the
            // trash and there are no drafts.
            Assert.Equal(new[] { toCarl }, ids(E.getGenericEmailsFilter("Mail_Agent", Shop, 1000, 1, true, "Trash")));
            Assert.Empty(ids(E.getGenericEmailsFilter("Mail_Agent", Shop, 1000, 1, true, "drafts")));
        }

        [Fact]
        public void GetEmail_SetAsReadByUserMarksItRead()
        {
            int id = Send(Anna, Bob, Shop);
            Assert.Equal("Bob Mail", E.getEmail(id, false).ReceiverName);
            Assert.True(In(E.getInboxEmails(Bob, Shop, 1000, 1), id).isUnreadByUser);
            // Passing true reads the message and marks it read by the user, which the next inbox
            // check shows.
            Assert.Equal(id, E.getEmail(id, true).EmailID);
            Assert.False(In(E.getInboxEmails(Bob, Shop, 1000, 1), id).isUnreadByUser);
        }

        [Fact]
        public void Lock_KeepsOtherUsersOutUntilUnlocked()
        {
            int id = Send(Anna, Bob, Shop);
            Assert.True(E.lockEmail(id, Bob));
            Assert.True(E.updateEmail(new Email { EmailID = id, Status = "BOB", UserID = Bob }));
            // While Bob holds the lock, both the update and the lock by Anna raise SqlException.
            Assert.Throws<SqlException>(() => E.updateEmail(new Email { EmailID = id, Status = "ANNA", UserID = Anna }));
            Assert.Throws<SqlException>(() => E.lockEmail(id, Anna));
            Assert.True(E.unlockEmail(id));
            Assert.True(E.updateEmail(new Email { EmailID = id, Status = "ANNA", UserID = Anna }));
            Assert.Equal("ANNA", E.getEmail(id, false).Status);
        }

        [Fact]
        public void Counts_EmailsNoAndUnreadMessages()
        {
            // Baselines are read first because the counts include messages from other tests.
            int before = E.getEmailsNo(Carl, "USER", "NEWCOUNT").Value;
            UnreadMessages u0 = E.getNumberOfUnreadMessages(Shop, true), own0 = E.getNumberOfUnreadMessages(Shop, null);
            int claim = Send(Bob, Carl, Child, null, "CLAIM");
            Send(Carl, Bob, Child, null, "INQUIRY");
            Send(Carl, Bob, Child, true, "CLAIM");
            E.updateEmail(new Email { EmailID = claim, Status = "NEWCOUNT" });
            Assert.Equal(before + 1, E.getEmailsNo(Carl, "USER", "NEWCOUNT"));
            UnreadMessages u = E.getNumberOfUnreadMessages(Shop, true);
            // The draft CLAIM is not counted, so inquiries and claims each rise by 1 and
            // unread-by-webshop by 2, while NumberOfUnreadMessages stays the same.
            Assert.Equal(new int?[] { u0.NumberOfUnreadMessages, u0.NumberOfUnreadInquiries + 1, u0.NumberOfUnreadClaims + 1, u0.NumberOfUnreadByWebshop + 2 },
                new[] { u.NumberOfUnreadMessages, u.NumberOfUnreadInquiries, u.NumberOfUnreadClaims, u.NumberOfUnreadByWebshop });
            // With null in place of true, child-shop messages are not counted, so the claim count
            // stays at its baseline.
            Assert.Equal(own0.NumberOfUnreadClaims, E.getNumberOfUnreadMessages(Shop, null).NumberOfUnreadClaims);
        }

        [Fact]
        public void ReadFlags_WebshopPlatformAndUser()
        {
            int id = Send(Anna, Bob, Shop);
            // The child shop cannot mark the parent shop's message as read, while the owning shop
            // and a null customer can.
            Assert.False(E.updateEmailSetAsRead(id, Child, null));
            Assert.True(E.updateEmailSetAsRead(id, Shop, null));
            Assert.True(E.updateEmailSetAsRead(id, null, null));
            Assert.True(E.updateEmailSetAsReadByUser(id, null));
            Email m = In(E.getInboxEmails(Bob, Shop, 1000, 1), id);
            Assert.Equal(new bool?[] { false, false, false }, new[] { m.isUnreadWebshop, m.isUnreadLink, m.isUnreadByUser });
            // Passing true sets the message unread again for the user.
            Assert.True(E.updateEmailSetAsReadByUser(id, true));
            Assert.True(In(E.getInboxEmails(Bob, Shop, 1000, 1), id).isUnreadByUser);
        }

        [Fact]
        public void BulkActionsAndMove()
        {
            int a = Send(Anna, Bob, Shop), b = Send(Anna, Bob, Shop), carls = Send(Carl, Anna, Shop);
            Assert.True(E.bulkActions(new EmailBulk { ActionType = "important", Value = "1", EmailIDs = new List<int> { a, b, carls } }, Bob));
            // Only Bob's own messages are marked important for him; carls is between Carl and
            // Anna, so it does not appear.
            Assert.Equal(new[] { b, a }, E.getImportantEmails(Bob, Shop, 1000, 1).Select(m => m.EmailID.Value).Intersect(new[] { a, b, carls }));
            Assert.Null(In(E.getImportantEmails(Carl, Shop, 1000, 1), carls));
            Assert.False(E.bulkActions(new EmailBulk { ActionType = "nothing", Value = "1", EmailIDs = new List<int> { a } }, Bob));
            // A bulk action with no ids returns false, like an unknown action type.
            Assert.False(E.bulkActions(new EmailBulk { ActionType = "TRASH", Value = "1" }, Bob));
            Assert.True(E.MoveEmail(new MoveEmail { From = "inbox", To = "trash", UserID = Bob, EmailIDs = new List<int> { a } }));
            // The message already left the inbox, so a second move from inbox returns false.
            Assert.False(E.MoveEmail(new MoveEmail { From = "inbox", To = "trash", UserID = Bob, EmailIDs = new List<int> { a } }));
            Assert.NotNull(In(E.getTrashEmails(Bob, Shop, 1000, 1), a));
            Assert.Null(In(E.getInboxEmails(Bob, Shop, 1000, 1), a));
        }
    }
}
