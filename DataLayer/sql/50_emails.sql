-- E-mails: the internal message box of users and webshops (DataLayer.Emails).
-- A message goes from a sender to a receiver; each side is a user (Type 'USER', ID = Users.UserID) or a
-- customer, i.e. a webshop (Type 'CUSTOMER', ID = Customers.CustomerID). CustomerID is the webshop the
-- message belongs to. OriginalEmailID is the first message of its conversation (NULL on that first
-- message), RelatedToEmailID the message it answers.
-- Read flags: isUnreadByUser (the receiving user), isUnreadWebshop (the webshop), isUnreadLink (the platform).
-- Boxes: drafts are seen only by their sender and only in Drafts (or by id); Trash holds trashed messages;
-- isDeleted messages are gone from every listing. Names, addresses and pictures come from Users (Name, else
-- first and last name, else user name) and Customers.

CREATE TABLE EmailTypes (
    EmailTypeID INT AUTO_INCREMENT PRIMARY KEY,
    Code VARCHAR(50) NOT NULL UNIQUE,
    Name VARCHAR(100) NULL
);

CREATE TABLE Emails (
    EmailID INT AUTO_INCREMENT PRIMARY KEY,
    EmailTypeID INT NOT NULL,
    SenderID INT NOT NULL,
    SenderType VARCHAR(20) NOT NULL,
    SenderName VARCHAR(200) NULL,
    ReceiverID INT NULL,
    ReceiverType VARCHAR(20) NOT NULL,
    ReceiverEmail VARCHAR(200) NULL,
    CCEmail VARCHAR(1000) NULL,
    CustomerID INT NULL,
    Subject VARCHAR(500) NULL,
    Body LONGTEXT NULL,
    SendingTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    IsSuccess BOOLEAN NULL,
    RelatedToEmailID INT NULL,
    OriginalEmailID INT NULL,
    Status VARCHAR(50) NULL,
    isUnreadLink BOOLEAN NOT NULL DEFAULT 1,
    isUnreadWebshop BOOLEAN NOT NULL DEFAULT 1,
    isUnreadByUser BOOLEAN NOT NULL DEFAULT 1,
    isDraft BOOLEAN NOT NULL DEFAULT 0,
    isImportant BOOLEAN NOT NULL DEFAULT 0,
    isTrash BOOLEAN NOT NULL DEFAULT 0,
    isDeleted BOOLEAN NOT NULL DEFAULT 0,
    LockedByUserID INT NULL,
    LockedDate DATETIME NULL,
    KEY IX_Emails_Sender (SenderID, SenderType),
    KEY IX_Emails_Receiver (ReceiverID, ReceiverType),
    KEY IX_Emails_Customer (CustomerID),
    KEY IX_Emails_Original (OriginalEmailID),
    KEY IX_Emails_Related (RelatedToEmailID)
);

DELIMITER //

-- Whether one side of a message (its type and id) is "us": the user pUserID when given, and a user
-- holding role pRoleCode when given. With neither given every side is.
CREATE FUNCTION EmailParty(pType VARCHAR(20), pID INT, pUserID INT, pRoleCode VARCHAR(100)) RETURNS BOOLEAN
    READS SQL DATA
BEGIN
    RETURN COALESCE((pUserID IS NULL OR (pType = 'USER' AND pID = pUserID))
        AND (pRoleCode IS NULL OR (pType = 'USER' AND EXISTS (
            SELECT 1 FROM UsersInRoles ur JOIN Roles r ON r.RoleID = ur.RoleID
            WHERE ur.UserID = pID AND r.Code = pRoleCode))), 0);
END //

-- Whether a message is in box pBox ('ALL', 'INBOX', 'SENT', 'DRAFTS', 'IMPORTANT', 'TRASH') of "us"
-- (see EmailParty). NULL box: any message of ours that is not a draft.
CREATE FUNCTION EmailInBox(pBox VARCHAR(20), pSenderType VARCHAR(20), pSenderID INT, pReceiverType VARCHAR(20),
    pReceiverID INT, pIsDraft BOOLEAN, pIsImportant BOOLEAN, pIsTrash BOOLEAN, pUserID INT, pRoleCode VARCHAR(100))
    RETURNS BOOLEAN READS SQL DATA
BEGIN
    DECLARE vSent BOOLEAN DEFAULT EmailParty(pSenderType, pSenderID, pUserID, pRoleCode);
    DECLARE vTo BOOLEAN DEFAULT EmailParty(pReceiverType, pReceiverID, pUserID, pRoleCode);
    RETURN CASE COALESCE(pBox, 'ALL')
        WHEN 'ALL' THEN (vSent OR vTo) AND NOT pIsDraft
        WHEN 'INBOX' THEN vTo AND NOT pIsDraft AND NOT pIsTrash
        WHEN 'SENT' THEN vSent AND NOT pIsDraft AND NOT pIsTrash
        WHEN 'DRAFTS' THEN vSent AND pIsDraft AND NOT pIsTrash
        WHEN 'IMPORTANT' THEN (vSent OR vTo) AND NOT pIsDraft AND pIsImportant AND NOT pIsTrash
        WHEN 'TRASH' THEN (vSent OR (vTo AND NOT pIsDraft)) AND pIsTrash
        ELSE 0 END;
END //

-- The listing behind GetEmails and GetEmailsFilter: one result set of messages, newest first, paged
-- (PageIndex from 1), with the totals of the whole listing on every row.
CREATE PROCEDURE EmailsList(IN pEmailID INT, IN pBox VARCHAR(20), IN pRelatedToEmailID INT, IN pOriginalEmailID INT,
    IN pUserID INT, IN pRoleCode VARCHAR(100), IN pCustomerID INT, IN pIncludeChildCustomers BOOLEAN,
    IN pPageSize INT, IN pPageIndex INT)
BEGIN
    DECLARE vSize INT DEFAULT GREATEST(COALESCE(pPageSize, 2147483647), 0);
    DECLARE vOffset INT DEFAULT (GREATEST(COALESCE(pPageIndex, 1), 1) - 1) * GREATEST(COALESCE(pPageSize, 0), 0);

    SELECT e.EmailID, e.SenderID, e.ReceiverID, e.CustomerID, c.Name AS CustomerName, e.EmailTypeID,
        et.Code AS EmailType, e.Subject, e.Body, e.SendingTime, e.SenderType, e.ReceiverType,
        e.RelatedToEmailID, e.OriginalEmailID, e.Status,
        COALESCE(e.SenderName, NULLIF(su.Name, ''), NULLIF(TRIM(CONCAT_WS(' ', su.FirstName, su.LastName)), ''),
            su.UserName, sc.Name) AS SenderName,
        COALESCE(su.Email, sc.Email) AS SenderEmail,
        su.ImageName AS SenderImageName,
        COALESCE(NULLIF(ru.Name, ''), NULLIF(TRIM(CONCAT_WS(' ', ru.FirstName, ru.LastName)), ''),
            ru.UserName, rc.Name) AS ReceiverName,
        COALESCE(e.ReceiverEmail, ru.Email, rc.Email) AS ReceiverEmail,
        ru.ImageName AS ReceiverImageName,
        e.isUnreadLink, e.isUnreadWebshop, e.isUnreadByUser,
        COUNT(*) OVER () AS TotalItemsCount,
        CAST(SUM(e.isUnreadByUser) OVER () AS SIGNED) AS NumberOfUnreadEmails,
        CAST(SUM(e.isUnreadWebshop) OVER () AS SIGNED) AS NoOfUnreadByWebshop,
        (SELECT COUNT(*) FROM Emails r
            WHERE r.OriginalEmailID = e.EmailID AND r.isDeleted = 0 AND r.isDraft = 0) AS TotalReplies,
        (SELECT COUNT(*) FROM Emails r
            WHERE (r.EmailID = e.EmailID OR r.OriginalEmailID = e.EmailID) AND r.isDeleted = 0 AND r.isDraft = 0
              AND r.isUnreadByUser = 1) AS UnReadCount,
        (SELECT COUNT(*) FROM Emails r
            WHERE (r.EmailID = e.EmailID OR r.OriginalEmailID = e.EmailID) AND r.isDeleted = 0 AND r.isDraft = 0
              AND r.isUnreadLink = 1) AS AdminUnReadCount
    FROM Emails e
    JOIN EmailTypes et ON et.EmailTypeID = e.EmailTypeID
    LEFT JOIN Customers c ON c.CustomerID = e.CustomerID
    LEFT JOIN Users su ON e.SenderType = 'USER' AND su.UserID = e.SenderID
    LEFT JOIN Customers sc ON e.SenderType = 'CUSTOMER' AND sc.CustomerID = e.SenderID
    LEFT JOIN Users ru ON e.ReceiverType = 'USER' AND ru.UserID = e.ReceiverID
    LEFT JOIN Customers rc ON e.ReceiverType = 'CUSTOMER' AND rc.CustomerID = e.ReceiverID
    WHERE e.isDeleted = 0
      AND (pEmailID IS NULL OR e.EmailID = pEmailID)
      -- the thread selectors: the messages answering pRelatedToEmailID, and the conversation of
      -- pOriginalEmailID (its first message and every message in it); either one matches
      AND ((pRelatedToEmailID IS NULL AND pOriginalEmailID IS NULL)
           OR e.RelatedToEmailID = pRelatedToEmailID
           OR e.EmailID = pOriginalEmailID OR e.OriginalEmailID = pOriginalEmailID)
      AND (pCustomerID IS NULL OR e.CustomerID = pCustomerID
           OR (COALESCE(pIncludeChildCustomers, 0) = 1
               AND e.CustomerID IN (SELECT ch.CustomerID FROM Customers ch WHERE ch.ParentCustomerID = pCustomerID)))
      AND ((pEmailID IS NOT NULL AND pBox IS NULL)
           OR EmailInBox(pBox, e.SenderType, e.SenderID, e.ReceiverType, e.ReceiverID,
                         e.isDraft, e.isImportant, e.isTrash, pUserID, pRoleCode))
    ORDER BY e.SendingTime DESC, e.EmailID DESC
    LIMIT vOffset, vSize;
END //

-- The box a listing call asks for: the first of its selectors that is 1.
CREATE FUNCTION EmailBoxOf(pAllEmails INT, pSendEmails INT, pInbox INT, pDrafts INT, pImportant INT, pTrash INT)
    RETURNS VARCHAR(20) DETERMINISTIC NO SQL
BEGIN
    RETURN CASE
        WHEN pDrafts = 1 THEN 'DRAFTS'
        WHEN pTrash = 1 THEN 'TRASH'
        WHEN pImportant = 1 THEN 'IMPORTANT'
        WHEN pInbox = 1 THEN 'INBOX'
        WHEN pSendEmails = 1 THEN 'SENT'
        WHEN pAllEmails = 1 THEN 'ALL'
        ELSE NULL END;
END //

-- Messages of one user: a box (AllEmails, SendEmails, Inbox, Drafts, Important, Trash), a thread
-- (RelatedToEmailID / OriginalEmailID) or one message (EmailID; SetAsReadByUser = 1 marks it read by
-- its user first). UserID and CustomerID narrow the listing when given.
CREATE PROCEDURE GetEmails(IN EmailID INT, IN AllEmails INT, IN SendEmails INT, IN Inbox INT, IN Drafts INT,
    IN Important INT, IN Trash INT, IN RelatedToEmailID INT, IN OriginalEmailID INT, IN UserID INT,
    IN CustomerID INT, IN PageSize INT, IN PageIndex INT, IN SetAsReadByUser INT)
BEGIN
    IF EmailID IS NOT NULL AND COALESCE(SetAsReadByUser, 0) = 1 THEN
        UPDATE Emails e SET e.isUnreadByUser = 0 WHERE e.EmailID = EmailID;
    END IF;
    CALL EmailsList(EmailID, EmailBoxOf(AllEmails, SendEmails, Inbox, Drafts, Important, Trash),
        RelatedToEmailID, OriginalEmailID, UserID, NULL, CustomerID, 0, PageSize, PageIndex);
END //

-- The same boxes for the users holding role RoleCode, within CustomerID (and its child customers
-- when IncludeChildCustomers = 1).
CREATE PROCEDURE GetEmailsFilter(IN EmailID INT, IN AllEmails INT, IN SendEmails INT, IN Inbox INT, IN Drafts INT,
    IN Important INT, IN Trash INT, IN RelatedToEmailID INT, IN OriginalEmailID INT, IN RoleCode VARCHAR(100),
    IN CustomerID INT, IN PageSize INT, IN PageIndex INT, IN IncludeChildCustomers BOOLEAN)
BEGIN
    CALL EmailsList(EmailID, EmailBoxOf(AllEmails, SendEmails, Inbox, Drafts, Important, Trash),
        RelatedToEmailID, OriginalEmailID, NULL, RoleCode, CustomerID, IncludeChildCustomers, PageSize, PageIndex);
END //

-- A new message; its id comes back in EmailID. EmailType is an EmailTypes code (default MESSAGE); the
-- sides' types default to USER. Without a ReceiverID the receiver is the user (or customer) whose
-- e-mail address is ReceiverEmail. A message is unread by the receiving user (when the receiver is a
-- user), by the platform, and by the webshop unless the webshop sent it.
CREATE PROCEDURE CreateEmail(IN ReceiverEmail VARCHAR(200), IN SenderName VARCHAR(200), IN CCEmail VARCHAR(1000),
    IN IsSuccess BOOLEAN, IN SenderID INT, IN ReceiverID INT, IN CustomerID INT, IN EmailType VARCHAR(50),
    IN Subject VARCHAR(500), IN Body LONGTEXT, IN SenderType VARCHAR(20), IN ReceiverType VARCHAR(20),
    IN SendingTime DATETIME, IN RelatedToEmailID INT, IN OriginalEmailID INT, IN isDraft BOOLEAN, OUT EmailID INT)
BEGIN
    DECLARE vTypeID INT;
    DECLARE vSenderType VARCHAR(20) DEFAULT UPPER(COALESCE(SenderType, 'USER'));
    DECLARE vReceiverType VARCHAR(20) DEFAULT UPPER(COALESCE(ReceiverType, 'USER'));
    DECLARE vReceiverID INT DEFAULT ReceiverID;

    SET vTypeID = (SELECT t.EmailTypeID FROM EmailTypes t WHERE t.Code = COALESCE(EmailType, 'MESSAGE'));
    IF vTypeID IS NULL THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown e-mail type';
    END IF;
    IF vReceiverID IS NULL AND ReceiverEmail IS NOT NULL THEN
        IF vReceiverType = 'CUSTOMER' THEN
            SET vReceiverID = (SELECT MIN(c.CustomerID) FROM Customers c WHERE c.Email = ReceiverEmail AND c.isDeleted = 0);
        ELSE
            SET vReceiverID = (SELECT MIN(u.UserID) FROM Users u WHERE u.Email = ReceiverEmail AND u.isDeleted = 0);
        END IF;
    END IF;

    INSERT INTO Emails (EmailTypeID, SenderID, SenderType, SenderName, ReceiverID, ReceiverType, ReceiverEmail,
        CCEmail, CustomerID, Subject, Body, SendingTime, IsSuccess, RelatedToEmailID, OriginalEmailID,
        isUnreadLink, isUnreadWebshop, isUnreadByUser, isDraft)
    VALUES (vTypeID, SenderID, vSenderType, SenderName, vReceiverID, vReceiverType, ReceiverEmail,
        CCEmail, CustomerID, Subject, Body, COALESCE(SendingTime, NOW()), IsSuccess, RelatedToEmailID, OriginalEmailID,
        1, vSenderType <> 'CUSTOMER', vReceiverType = 'USER', COALESCE(isDraft, 0));
    SET EmailID = LAST_INSERT_ID();
END //

-- Changes the given fields of a message (a NULL leaves its field as it is). A message locked by
-- another user than UserID cannot be changed.
CREATE PROCEDURE UpdateEmail(IN EmailID INT, IN Status VARCHAR(50), IN ReceiverID INT, IN isImportant BOOLEAN,
    IN isTrash BOOLEAN, IN isDeleted BOOLEAN, IN isDraft BOOLEAN, IN UserID INT, IN Body LONGTEXT,
    IN subject VARCHAR(500))
BEGIN
    IF EXISTS (SELECT 1 FROM Emails e WHERE e.EmailID = EmailID
               AND e.LockedByUserID IS NOT NULL AND e.LockedByUserID <> COALESCE(UserID, 0)) THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'The e-mail is locked by another user';
    END IF;
    UPDATE Emails e SET
        e.Status = COALESCE(Status, e.Status),
        e.ReceiverID = COALESCE(ReceiverID, e.ReceiverID),
        e.isImportant = COALESCE(isImportant, e.isImportant),
        e.isTrash = COALESCE(isTrash, e.isTrash),
        e.isDeleted = COALESCE(isDeleted, e.isDeleted),
        e.isDraft = COALESCE(isDraft, e.isDraft),
        e.Body = COALESCE(Body, e.Body),
        e.Subject = COALESCE(subject, e.Subject)
    WHERE e.EmailID = EmailID;
END //

-- Removes a message; RETURN 1 when it was there, 0 otherwise.
CREATE PROCEDURE DeleteEmail(IN EmailID INT, OUT ReturnValue INT)
BEGIN
    DELETE e FROM Emails e WHERE e.EmailID = EmailID;
    SET ReturnValue = ROW_COUNT();
END //

-- Locks a message for UserID; a NULL UserID unlocks it. A message locked by another user cannot be locked.
CREATE PROCEDURE LockEmail(IN EmailID INT, IN UserID INT)
BEGIN
    IF UserID IS NOT NULL AND EXISTS (SELECT 1 FROM Emails e WHERE e.EmailID = EmailID
               AND e.LockedByUserID IS NOT NULL AND e.LockedByUserID <> UserID) THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'The e-mail is locked by another user';
    END IF;
    UPDATE Emails e SET e.LockedByUserID = UserID, e.LockedDate = IF(UserID IS NULL, NULL, NOW())
    WHERE e.EmailID = EmailID;
END //

-- Num: the messages (not drafts, not deleted) sent or received by UserID, a side of type UserType
-- (default USER), with status Status (any when NULL).
CREATE PROCEDURE GetEmailsNo(IN Status VARCHAR(50), IN UserID INT, IN UserType VARCHAR(20), OUT Num INT)
BEGIN
    DECLARE vType VARCHAR(20) DEFAULT COALESCE(UserType, 'USER');
    SELECT COUNT(*) INTO Num FROM Emails e
    WHERE e.isDeleted = 0 AND e.isDraft = 0
      AND (Status IS NULL OR e.Status = Status)
      AND ((e.SenderType = vType AND e.SenderID = UserID) OR (e.ReceiverType = vType AND e.ReceiverID = UserID));
END //

-- Unread counters of CustomerID's messages (all customers when NULL; with its child customers when
-- includeChildCustomers = 1), drafts, trashed and deleted ones left out: unread by the platform per
-- type (MESSAGE, INQUIRY, CLAIM) and unread by the webshop (any type).
CREATE PROCEDURE GetNumberOfUnreadMessages(IN CustomerID INT, OUT UnreadMessages INT, OUT UnreadInquiries INT,
    OUT UnreadClaims INT, OUT UnreadByWebshop INT, IN includeChildCustomers BOOLEAN)
BEGIN
    SELECT
        COALESCE(SUM(e.isUnreadLink = 1 AND et.Code = 'MESSAGE'), 0),
        COALESCE(SUM(e.isUnreadLink = 1 AND et.Code = 'INQUIRY'), 0),
        COALESCE(SUM(e.isUnreadLink = 1 AND et.Code = 'CLAIM'), 0),
        COALESCE(SUM(e.isUnreadWebshop = 1), 0)
    INTO UnreadMessages, UnreadInquiries, UnreadClaims, UnreadByWebshop
    FROM Emails e JOIN EmailTypes et ON et.EmailTypeID = e.EmailTypeID
    WHERE e.isDeleted = 0 AND e.isDraft = 0 AND e.isTrash = 0
      AND (CustomerID IS NULL OR e.CustomerID = CustomerID
           OR (COALESCE(includeChildCustomers, 0) = 1
               AND e.CustomerID IN (SELECT ch.CustomerID FROM Customers ch WHERE ch.ParentCustomerID = CustomerID)));
END //

-- Sets a message's read state (isUnread, default 0 = read): the webshop's when CustomerID is given (the
-- message must be that customer's), else the platform's. RETURN 1 when the message was found.
CREATE PROCEDURE SetEmailAsRead(IN EmailID INT, IN CustomerID INT, IN isUnread BOOLEAN, OUT ReturnValue INT)
BEGIN
    SET ReturnValue = (SELECT COUNT(*) FROM Emails e
                       WHERE e.EmailID = EmailID AND (CustomerID IS NULL OR e.CustomerID = CustomerID));
    IF CustomerID IS NULL THEN
        UPDATE Emails e SET e.isUnreadLink = COALESCE(isUnread, 0) WHERE e.EmailID = EmailID;
    ELSE
        UPDATE Emails e SET e.isUnreadWebshop = COALESCE(isUnread, 0)
        WHERE e.EmailID = EmailID AND e.CustomerID = CustomerID;
    END IF;
END //

-- Sets a message's read state for its receiving user (isUnread, default 0 = read). RETURN 1 when found.
CREATE PROCEDURE SetEmailAsReadByUser(IN EmailID INT, IN isUnread BOOLEAN, OUT ReturnValue INT)
BEGIN
    SET ReturnValue = (SELECT COUNT(*) FROM Emails e WHERE e.EmailID = EmailID);
    UPDATE Emails e SET e.isUnreadByUser = COALESCE(isUnread, 0) WHERE e.EmailID = EmailID;
END //

-- One action on the messages EmailIDs (TVP: rows [EmailID]) that UserID sent or received (any when
-- UserID is NULL): ActionType IMPORTANT, TRASH or DELETE sets that flag to Value <> 0; READ / UNREAD
-- mark them read / unread by their user when Value <> 0 (the other way round when 0).
-- RETURN the number of messages acted on (0 for another ActionType).
CREATE PROCEDURE EmailBulkActions(IN ActionType VARCHAR(50), IN Value INT, IN UserID INT, IN EmailIDs LONGTEXT,
    OUT ReturnValue INT)
BEGIN
    DECLARE vOn BOOLEAN DEFAULT COALESCE(Value, 0) <> 0;
    DECLARE vAction VARCHAR(50) DEFAULT UPPER(ActionType);

    DROP TEMPORARY TABLE IF EXISTS EmailBulkIDs;
    CREATE TEMPORARY TABLE EmailBulkIDs (EmailID INT PRIMARY KEY);
    INSERT IGNORE INTO EmailBulkIDs (EmailID)
    SELECT e.EmailID FROM Emails e
    WHERE e.isDeleted = 0
      AND e.EmailID IN (SELECT j.ID FROM JSON_TABLE(COALESCE(EmailIDs, '[]'), '$[*]' COLUMNS (ID INT PATH '$[0]')) j)
      AND (UserID IS NULL OR EmailParty(e.SenderType, e.SenderID, UserID, NULL)
           OR EmailParty(e.ReceiverType, e.ReceiverID, UserID, NULL));

    IF vAction IN ('IMPORTANT', 'TRASH', 'DELETE', 'READ', 'UNREAD') THEN
        UPDATE Emails e JOIN EmailBulkIDs b ON b.EmailID = e.EmailID SET
            e.isImportant = IF(vAction = 'IMPORTANT', vOn, e.isImportant),
            e.isTrash = IF(vAction = 'TRASH', vOn, e.isTrash),
            e.isDeleted = IF(vAction = 'DELETE', vOn, e.isDeleted),
            e.isUnreadByUser = CASE vAction WHEN 'READ' THEN NOT vOn WHEN 'UNREAD' THEN vOn ELSE e.isUnreadByUser END;
        SET ReturnValue = (SELECT COUNT(*) FROM EmailBulkIDs);
    ELSE
        SET ReturnValue = 0;
    END IF;
    DROP TEMPORARY TABLE EmailBulkIDs;
END //

-- Moves the messages EmailIDs (TVP: rows [EmailID]) that are in UserID's box From to box To (boxes:
-- INBOX, SENT, DRAFTS, IMPORTANT, TRASH): leaving TRASH / IMPORTANT / DRAFTS clears that flag, entering
-- one sets it. RETURN 1 when any message moved, 0 otherwise (also for an unknown box).
CREATE PROCEDURE MoveEmail(IN `From` VARCHAR(20), IN `To` VARCHAR(20), IN UserID INT, IN EmailIDs LONGTEXT,
    OUT ReturnValue INT)
BEGIN
    DECLARE vFrom VARCHAR(20) DEFAULT UPPER(`From`);
    DECLARE vTo VARCHAR(20) DEFAULT UPPER(`To`);
    SET ReturnValue = 0;

    IF vFrom IN ('INBOX', 'SENT', 'DRAFTS', 'IMPORTANT', 'TRASH') AND vTo IN ('INBOX', 'SENT', 'DRAFTS', 'IMPORTANT', 'TRASH') THEN
        DROP TEMPORARY TABLE IF EXISTS EmailMoveIDs;
        CREATE TEMPORARY TABLE EmailMoveIDs (EmailID INT PRIMARY KEY);
        INSERT IGNORE INTO EmailMoveIDs (EmailID)
        SELECT e.EmailID FROM Emails e
        WHERE e.isDeleted = 0
          AND e.EmailID IN (SELECT j.ID FROM JSON_TABLE(COALESCE(EmailIDs, '[]'), '$[*]' COLUMNS (ID INT PATH '$[0]')) j)
          AND EmailInBox(vFrom, e.SenderType, e.SenderID, e.ReceiverType, e.ReceiverID,
                         e.isDraft, e.isImportant, e.isTrash, UserID, NULL);

        UPDATE Emails e JOIN EmailMoveIDs m ON m.EmailID = e.EmailID SET
            e.isTrash = CASE WHEN vTo = 'TRASH' THEN 1 WHEN vFrom = 'TRASH' THEN 0 ELSE e.isTrash END,
            e.isImportant = CASE WHEN vTo = 'IMPORTANT' THEN 1 WHEN vFrom = 'IMPORTANT' THEN 0 ELSE e.isImportant END,
            e.isDraft = CASE WHEN vTo = 'DRAFTS' THEN 1 WHEN vFrom = 'DRAFTS' THEN 0 ELSE e.isDraft END;
        SET ReturnValue = IF(EXISTS (SELECT 1 FROM EmailMoveIDs), 1, 0);
        DROP TEMPORARY TABLE EmailMoveIDs;
    END IF;
END //

DELIMITER ;
