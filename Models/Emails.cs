/*
 * Data models for email: a message with its sender, receiver, state flags and counters, a set of
 * unread counts, and requests that apply one action, or a move between folders, to a list of email
 * IDs. They carry data only and contain no logic.
 */
using System;
using System.Collections.Generic;

namespace Models
{
    /// <summary>
    /// Every field is nullable, so a partly filled message can still be represented, and null stays
    /// distinct from false or 0.
    /// </summary>
    public class Email
    {
        public int? EmailID { get; set; }
        public int? SenderID { get; set; }
        public int? ReceiverID { get; set; }
        public int? CustomerID { get; set; }
        public string CustomerName { get; set; }
        public int? UserID { get; set; }
        public int? EmailTypeID { get; set; }
        public string EmailType { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string CCEmail { get; set; }
        public bool? IsSuccess { get; set; }
        public DateTime? SendingTime { get; set; }
        public string SenderType { get; set; }
        public string ReceiverType { get; set; }
        /// <summary>
        /// Two separate nullable links to other email IDs; nothing here checks that they point to
        /// existing messages.
        /// </summary>
        public int? RelatedToEmailID { get; set; }
        public int? OriginalEmailID { get; set; }
        public string Status { get; set; }
        public string SenderName { get; set; }
        public string SenderEmail { get; set; }
        public string SenderImageName { get; set; }
        public string SenderImageURL { get; set; }
        public string ReceiverName { get; set; }
        public string ReceiverEmail { get; set; }
        public string ReceiverImageName { get; set; }
        public string ReceiverImageURL { get; set; }
        public bool? isUnreadLink { get; set; }
        public bool? isUnreadWebshop { get; set; }
        public bool? isUnreadByUser { get; set; }
        public bool? isDraft { get; set; }
        public bool? isImportant { get; set; }
        public bool? isTrash { get; set; }
        public bool? isDeleted { get; set; }
        /// <summary>
        /// The counters sit on the message model itself, and nothing in this class computes them.
        /// </summary>
        public int? TotalItemsCount { get; set; }
        public int? NumberOfUnreadEmails { get; set; }
        public int? NoOfUnreadByWebshop { get; set; }
        public int? TotalReplies { get; set; }
        public int? UnReadCount { get; set; }
        public int? AdminUnReadCount { get; set; }
    }

    public class UnreadMessages
    {
        public int? NumberOfUnreadMessages { get; set; }
        public int? NumberOfUnreadInquiries { get; set; }
        public int? NumberOfUnreadClaims { get; set; }
        public int? NumberOfUnreadByWebshop { get; set; }
    }

    /// <summary>
    /// ActionType and Value are free strings, not an enum, so this type does not limit them.
    /// EmailIDs lists the messages they apply to.
    /// </summary>
    public class EmailBulk
    {
        public string ActionType { get; set; }
        public string Value { get; set; }
        public List<int> EmailIDs { get; set; }
    }

    /// <summary>
    /// From and To are free strings, and UserID is nullable.
    /// </summary>
    public class MoveEmail
    {
        public string From { get; set; }
        public string To { get; set; }
        public int? UserID { get; set; }
        public List<int> EmailIDs { get; set; }
    }
}
