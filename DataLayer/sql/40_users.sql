-- Users area (DataLayer.Users): the user tables beside the core ones (Users, Roles, UsersInRoles,
-- Customers, Campaigns are in 01_core.sql) and every procedure Users.cs calls.
-- Paging: PageIndex / PageNumber start at 1.

-- Extra delivery addresses of a user (the user's own delivery address lives in Users).
CREATE TABLE UsersDeliveryAddresses (
    UsersDeliveryAddressID INT AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    DeliveryCompanyName VARCHAR(200) NULL,
    DeliveryContactPerson VARCHAR(200) NULL,
    DeliveryAddress VARCHAR(200) NULL,
    DeliveryAddress2 VARCHAR(200) NULL,
    DeliveryAddress3 VARCHAR(200) NULL,
    DeliveryCity VARCHAR(100) NULL,
    DeliveryPostalCode VARCHAR(20) NULL,
    DeliveryCountry VARCHAR(100) NULL,
    DeliveryCountryID INT NULL,
    DeliveryPhoneNumber VARCHAR(50) NULL,
    DeliveryEmail VARCHAR(200) NULL,
    DeliveryInstructions TEXT NULL,
    isDefaultAddress BOOLEAN NOT NULL DEFAULT 0,
    KEY IX_UsersDeliveryAddresses_User (UserID)
);

-- Tokens handed to a user (UpdateToken / VerifyToken); CustomerID: the webshop it was made on.
CREATE TABLE UserTokens (
    UserTokenID INT AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    CustomerID INT NULL,
    Token VARCHAR(500) NOT NULL,
    TokenGeneratedTime DATETIME NULL,
    TokenExpiryInSeconds INT NULL,
    KEY IX_UserTokens_Token (Token(100))
);

CREATE TABLE ProductRoles (
    ProductRoleID INT AUTO_INCREMENT PRIMARY KEY,
    ProductRoleName VARCHAR(200) NOT NULL,
    CustomerID INT NULL
);

CREATE TABLE UserProductRoles (
    UserID INT NOT NULL,
    ProductRoleID INT NOT NULL,
    PRIMARY KEY (UserID, ProductRoleID)
);

-- People greeted on their dates (birthday, anniversary, company creation, joining).
CREATE TABLE UserGreetings (
    UserGreetingID INT AUTO_INCREMENT PRIMARY KEY,
    FirstName VARCHAR(100) NULL,
    LastName VARCHAR(100) NULL,
    Name VARCHAR(200) NULL,
    Email VARCHAR(200) NULL,
    Username VARCHAR(200) NULL,
    PhoneNumber VARCHAR(50) NULL,
    RewardPoints DECIMAL(18,2) NULL,
    CompanyName VARCHAR(200) NULL,
    UserDOB DATETIME NULL,
    UserAnniversaryDate DATETIME NULL,
    UserCompanyCreationDate DATETIME NULL,
    UserCompanyJoiningDate DATETIME NULL,
    UserGreetingType VARCHAR(50) NULL,
    CustomerID INT NULL,
    CampaignId INT NULL,
    UserMailCCList TEXT NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- One-time codes sent to recipients. Purpose: 'FullFillment' or 'MobileLogin'; the latest row counts.
CREATE TABLE RecipientOTPs (
    RecipientOTPID INT AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    Purpose VARCHAR(20) NOT NULL,
    Email VARCHAR(200) NULL,
    Mobile VARCHAR(50) NULL,
    OTP INT NOT NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    KEY IX_RecipientOTPs_User (UserID, Purpose)
);

-- E-mails sent (or to be sent) to users; RoleName: the role the mail is for; IsSent: its send status.
CREATE TABLE EmailTracking (
    EmailID INT AUTO_INCREMENT PRIMARY KEY,
    UserID INT NULL,
    Email VARCHAR(200) NOT NULL,
    Subject VARCHAR(500) NULL,
    TemplateName VARCHAR(100) NULL,
    RoleName VARCHAR(50) NULL,
    IsSent BOOLEAN NOT NULL DEFAULT 0,
    SentDate DATETIME NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- How many users of a kind (Users.UserType = CreationTypeCategory) a customer's plan allows.
CREATE TABLE CustomerPlans (
    CustomerPlanID INT AUTO_INCREMENT PRIMARY KEY,
    CustomerID INT NOT NULL,
    CreationTypeCategory VARCHAR(50) NOT NULL,
    MaxCount INT NOT NULL
);

-- A user with the names of its language, currency and countries (customer columns are joined by the caller).
CREATE VIEW UserDetails AS
SELECT u.UserID, u.Password, u.UserGuid, u.CustomerID AS UserCustomerID, u.LanguageID, u.CurrencyID,
       l.LanguageCode AS UserLanguageCode, cu.Code AS UserCurrencyCode,
       u.Name, u.FirstName, u.LastName, u.Salutation, u.JobPosition, u.CompanyName, u.PhoneNumber,
       u.UserName AS Username, u.Email, u.EmailForInvoices,
       u.Address, u.Address2, u.Address3, u.City, u.PostalCode, u.Country, u.CountryID, co.CountryName,
       u.DeliveryCompanyName, u.DeliveryPhoneNumber, u.DeliveryContactPerson, u.DeliveryAddress, u.DeliveryAddress2,
       u.DeliveryAddress3, u.DeliveryCity, u.DeliveryPostalCode, u.DeliveryCountry, u.DeliveryCountryID,
       dco.CountryName AS DeliveryCountryName, u.DeliveryEmail, u.DeliveryInstructions, u.isSameAsInvoiceAddress,
       u.Department, u.Comment, u.ImageName, u.PanNumber, u.WorkSite, u.PanImageName, u.GSTImageName, u.ROCImageName,
       u.UserType, u.FirstLogin, u.VAT, u.EANNumber, u.PaymentByInvoice, u.PaymentByCard, u.InvoiceDiscount,
       u.DiscountPercentage, u.isDeleted, u.CreatedDate AS UserCreatedDate, u.LastActivityDate,
       u.isTermsAndPolicyAccepted, u.IsRequireUsersApproved, u.SupplierID, u.UndersupplierID, u.DistributorUserID,
       u.ProductsCategoryID, u.CampaignId, u.RewardPoints, u.InitialReward, u.InitialPointAdded, u.KYCStatus,
       CAST(NULL AS SIGNED) AS UserActiveBudgetID
FROM Users u
LEFT JOIN Languages l ON l.LanguageID = u.LanguageID
LEFT JOIN Currencies cu ON cu.CurrencyID = u.CurrencyID
LEFT JOIN Countries co ON co.CountryID = u.CountryID
LEFT JOIN Countries dco ON dco.CountryID = u.DeliveryCountryID;

DELIMITER //

-- The user result sets for the users listed in tmpUserPage(RowNo, UserID, TotalItemsCount):
-- Users, Roles, [Tokens, AdditionalDeliveryAddresses when WithDetails], ProductRoles.
-- ChildCustomerID: show the users on that webshop instead of their own.
CREATE PROCEDURE UserResultSets(ChildCustomerID INT, WithDetails BOOLEAN)
BEGIN
    SELECT ud.*, c.CustomerID, c.Name AS CustomerName, c.DomainName, c.CustomerTheme, c.CustomerImage,
           c.CustomerWebsite, c.ContactNumber, c.ContactEmail, c.RequireUsersApproval,
           c.IsWebshopDropdownEnableStatus, c.IsOpenBookEnableStatus, t.TotalItemsCount
    FROM tmpUserPage t
    JOIN UserDetails ud ON ud.UserID = t.UserID
    JOIN Customers c ON c.CustomerID = COALESCE(ChildCustomerID, ud.UserCustomerID)
    ORDER BY t.RowNo;

    SELECT uir.UserID, r.RoleID, r.Code, r.Name
    FROM tmpUserPage t JOIN UsersInRoles uir ON uir.UserID = t.UserID JOIN Roles r ON r.RoleID = uir.RoleID
    ORDER BY uir.UserID, r.RoleID;

    IF WithDetails THEN
        SELECT ut.UserID, ut.Token
        FROM tmpUserPage t JOIN UserTokens ut ON ut.UserID = t.UserID
        ORDER BY ut.UserTokenID;

        SELECT a.UsersDeliveryAddressID, a.UserID, a.DeliveryCompanyName, a.DeliveryContactPerson, a.DeliveryAddress,
               a.DeliveryAddress2, a.DeliveryAddress3, a.DeliveryCity, a.DeliveryPostalCode, a.DeliveryCountry,
               a.DeliveryCountryID, co.CountryName AS DeliveryCountryName, a.DeliveryPhoneNumber, a.DeliveryEmail,
               a.DeliveryInstructions, AsBit(1) AS isAdditionalAddress, a.isDefaultAddress
        FROM tmpUserPage t JOIN UsersDeliveryAddresses a ON a.UserID = t.UserID
        LEFT JOIN Countries co ON co.CountryID = a.DeliveryCountryID
        ORDER BY a.UsersDeliveryAddressID;
    END IF;

    SELECT upr.UserID, pr.ProductRoleID, pr.ProductRoleName
    FROM tmpUserPage t JOIN UserProductRoles upr ON upr.UserID = t.UserID
    JOIN ProductRoles pr ON pr.ProductRoleID = upr.ProductRoleID
    ORDER BY upr.UserID, pr.ProductRoleID;

    DROP TEMPORARY TABLE IF EXISTS tmpUserPage;
END //

-- One user (not deleted, or deleted when Deleted = 1), only under DistributorUserID when given.
CREATE PROCEDURE GetUser(UserID INT, DistributorUserID INT, Deleted BOOLEAN)
BEGIN
    DROP TEMPORARY TABLE IF EXISTS tmpUserPage;
    CREATE TEMPORARY TABLE tmpUserPage AS
        SELECT 1 AS RowNo, u.UserID, CAST(NULL AS SIGNED) AS TotalItemsCount
        FROM Users u
        WHERE u.UserID = UserID AND u.isDeleted = COALESCE(Deleted, 0)
          AND (DistributorUserID IS NULL OR u.DistributorUserID = DistributorUserID);
    CALL UserResultSets(NULL, 1);
END //

-- The parent webshop's user as seen on its child webshop ChildCustomerID.
CREATE PROCEDURE GetUserAfterToken(ParentWebshopUserID INT, ChildCustomerID INT, DistributorUserID INT)
BEGIN
    DROP TEMPORARY TABLE IF EXISTS tmpUserPage;
    CREATE TEMPORARY TABLE tmpUserPage AS
        SELECT 1 AS RowNo, u.UserID, CAST(NULL AS SIGNED) AS TotalItemsCount
        FROM Users u JOIN Customers c ON c.CustomerID = ChildCustomerID
        WHERE u.UserID = ParentWebshopUserID AND u.isDeleted = 0
          AND (c.CustomerID = u.CustomerID OR c.ParentCustomerID = u.CustomerID)
          AND (DistributorUserID IS NULL OR u.DistributorUserID = DistributorUserID);
    CALL UserResultSets(ChildCustomerID, 1);
END //

-- A page of users. CustomerID / RoleID 0: any; the text filters match a part; TotalItemsCount: all matches.
CREATE PROCEDURE GetUsers(PageSize INT, PageIndex INT, Deleted BOOLEAN, CustomerID INT, RoleID INT,
    IsRequireUsersApproved BOOLEAN, Username VARCHAR(200), Name VARCHAR(200), CompanyName VARCHAR(200),
    Email VARCHAR(200), CountryCode VARCHAR(100), RoleCode VARCHAR(50), DistributorUserID INT, IncludChildShopUsers BOOLEAN)
BEGIN
    DECLARE vOffset INT DEFAULT (COALESCE(PageIndex, 1) - 1) * PageSize;
    DROP TEMPORARY TABLE IF EXISTS tmpUserPage;
    CREATE TEMPORARY TABLE tmpUserPage AS
        SELECT ROW_NUMBER() OVER (ORDER BY u.UserID) AS RowNo, u.UserID, COUNT(*) OVER () AS TotalItemsCount
        FROM Users u JOIN Customers c ON c.CustomerID = u.CustomerID
        WHERE u.isDeleted = COALESCE(Deleted, 0)
          AND (COALESCE(CustomerID, 0) = 0 OR u.CustomerID = CustomerID
               OR (COALESCE(IncludChildShopUsers, 0) = 1 AND c.ParentCustomerID = CustomerID))
          AND (COALESCE(RoleID, 0) = 0
               OR EXISTS (SELECT 1 FROM UsersInRoles uir WHERE uir.UserID = u.UserID AND uir.RoleID = RoleID))
          AND (IsRequireUsersApproved IS NULL OR COALESCE(u.IsRequireUsersApproved, 1) = IsRequireUsersApproved)
          AND (Username IS NULL OR u.UserName LIKE CONCAT('%', Username, '%'))
          AND (Name IS NULL OR u.Name LIKE CONCAT('%', Name, '%'))
          AND (CompanyName IS NULL OR u.CompanyName LIKE CONCAT('%', CompanyName, '%'))
          AND (Email IS NULL OR u.Email LIKE CONCAT('%', Email, '%'))
          AND (CountryCode IS NULL OR u.Country = CountryCode)
          AND (RoleCode IS NULL OR EXISTS (SELECT 1 FROM UsersInRoles uir2 JOIN Roles r ON r.RoleID = uir2.RoleID
                                           WHERE uir2.UserID = u.UserID AND r.Code = RoleCode))
          AND (DistributorUserID IS NULL OR u.DistributorUserID = DistributorUserID)
        ORDER BY u.UserID
        LIMIT vOffset, PageSize;
    CALL UserResultSets(NULL, 0);
END //

-- Users whose last activity (or, never active, their creation) is more than 12 months ago, paged.
CREATE PROCEDURE GetUsersInactiveMoreThan12Months(PageSize INT, PageIndex INT, CustomerID INT,
    IncludChildShopUsers BOOLEAN, ShowDeletedUsers BOOLEAN)
BEGIN
    DECLARE vOffset INT DEFAULT (COALESCE(PageIndex, 1) - 1) * PageSize;
    SELECT u.UserID, u.CustomerID, c.Name AS CustomerName, u.UserName AS Username, u.Name, u.CompanyName, u.Email,
           u.Country, u.CreatedDate AS UserCreatedDate, u.LastActivityDate,
           CAST(TIMESTAMPDIFF(SECOND, COALESCE(u.LastActivityDate, u.CreatedDate), NOW()) / 86400 AS DECIMAL(18,2)) AS InactiveDays,
           CAST(TIMESTAMPDIFF(DAY, COALESCE(u.LastActivityDate, u.CreatedDate), NOW()) / 30 AS DECIMAL(18,2)) AS Inactivemonths,
           COUNT(*) OVER () AS TotalItemsCount
    FROM Users u JOIN Customers c ON c.CustomerID = u.CustomerID
    WHERE COALESCE(u.LastActivityDate, u.CreatedDate) < NOW() - INTERVAL 12 MONTH
      AND (COALESCE(ShowDeletedUsers, 0) = 1 OR u.isDeleted = 0)
      AND (CustomerID IS NULL OR u.CustomerID = CustomerID
           OR (COALESCE(IncludChildShopUsers, 0) = 1 AND c.ParentCustomerID = CustomerID))
    ORDER BY COALESCE(u.LastActivityDate, u.CreatedDate), u.UserID
    LIMIT vOffset, PageSize;
END //

-- Users of a customer whose name contains SearchName.
CREATE PROCEDURE GetSearchUsers(SearchName VARCHAR(200), CustomerID INT)
BEGIN
    SELECT u.UserID, u.Name, u.Email, u.UserType, u.CustomerID
    FROM Users u
    WHERE u.CustomerID = CustomerID AND u.isDeleted = 0
      AND u.Name LIKE CONCAT('%', COALESCE(SearchName, ''), '%')
    ORDER BY u.Name, u.UserID;
END //

CREATE PROCEDURE CreateUser(Password VARCHAR(200), UserGuid VARCHAR(36), Name VARCHAR(200), JobPosition VARCHAR(200),
    CompanyName VARCHAR(200), PhoneNumber VARCHAR(50), Username VARCHAR(200), Email VARCHAR(200),
    EmailForInvoices VARCHAR(200), Address VARCHAR(200), Address2 VARCHAR(200), Address3 VARCHAR(200),
    City VARCHAR(100), PostalCode VARCHAR(20), Country VARCHAR(100), CountryID INT,
    DeliveryCompanyName VARCHAR(200), DeliveryPhoneNumber VARCHAR(50), DeliveryContactPerson VARCHAR(200),
    DeliveryAddress VARCHAR(200), DeliveryAddress2 VARCHAR(200), DeliveryAddress3 VARCHAR(200),
    DeliveryCity VARCHAR(100), DeliveryPostalCode VARCHAR(20), DeliveryCountry VARCHAR(100), DeliveryCountryID INT,
    DeliveryEmail VARCHAR(200), DeliveryInstructions TEXT, Department VARCHAR(200), Comment TEXT,
    ImageName VARCHAR(255), UserType VARCHAR(50), FirstLogin BOOLEAN, VAT VARCHAR(50), PaymentByInvoice BOOLEAN,
    PaymentByCard BOOLEAN, CustomerID INT, LanguageID INT, CurrencyID INT, isDeleted BOOLEAN, RoleCode VARCHAR(50),
    isSameAsInvoiceAddress BOOLEAN, isTermsAndPolicyAccepted BOOLEAN, IsRequireUsersApproved BOOLEAN,
    SupplierID INT, UndersupplierID INT, EANNumber VARCHAR(50), DiscountPercentage DOUBLE,
    RewardPoints DECIMAL(18,2), FirstName VARCHAR(100), LastName VARCHAR(100), PanNumber VARCHAR(50),
    WorkSite VARCHAR(200), PanImageName VARCHAR(255), GSTImageName VARCHAR(255), ROCImageName VARCHAR(255),
    KYCStatus BOOLEAN, Salutation VARCHAR(50), CampaignId INT, OUT UserID INT)
BEGIN
    INSERT INTO Users (Password, UserGuid, Name, JobPosition, CompanyName, PhoneNumber, UserName, Email, EmailForInvoices,
        Address, Address2, Address3, City, PostalCode, Country, CountryID, DeliveryCompanyName, DeliveryPhoneNumber,
        DeliveryContactPerson, DeliveryAddress, DeliveryAddress2, DeliveryAddress3, DeliveryCity, DeliveryPostalCode,
        DeliveryCountry, DeliveryCountryID, DeliveryEmail, DeliveryInstructions, Department, Comment, ImageName,
        UserType, FirstLogin, VAT, PaymentByInvoice, PaymentByCard, CustomerID, LanguageID, CurrencyID, isDeleted,
        isSameAsInvoiceAddress, isTermsAndPolicyAccepted, IsRequireUsersApproved, SupplierID, UndersupplierID,
        EANNumber, DiscountPercentage, RewardPoints, InitialReward, InitialPointAdded, FirstName, LastName, PanNumber,
        WorkSite, PanImageName, GSTImageName, ROCImageName, KYCStatus, Salutation, CampaignId)
    VALUES (Password, UserGuid, Name, JobPosition, CompanyName, PhoneNumber, Username, Email, EmailForInvoices,
        Address, Address2, Address3, City, PostalCode, Country, CountryID, DeliveryCompanyName, DeliveryPhoneNumber,
        DeliveryContactPerson, DeliveryAddress, DeliveryAddress2, DeliveryAddress3, DeliveryCity, DeliveryPostalCode,
        DeliveryCountry, DeliveryCountryID, DeliveryEmail, DeliveryInstructions, Department, Comment, ImageName,
        UserType, COALESCE(FirstLogin, 1), VAT, PaymentByInvoice, PaymentByCard, CustomerID, LanguageID, CurrencyID,
        COALESCE(isDeleted, 0), isSameAsInvoiceAddress, COALESCE(isTermsAndPolicyAccepted, 0), IsRequireUsersApproved,
        SupplierID, UndersupplierID, EANNumber, DiscountPercentage, RewardPoints, RewardPoints,
        IF(RewardPoints > 0, NOW(), NULL), FirstName, LastName, PanNumber, WorkSite, PanImageName, GSTImageName,
        ROCImageName, COALESCE(KYCStatus, 0), Salutation, CampaignId);
    SET UserID = LAST_INSERT_ID();
    INSERT INTO UsersInRoles (UserID, RoleID) SELECT UserID, r.RoleID FROM Roles r WHERE r.Code = RoleCode;
END //

-- ReturnValue: 1 updated, 2 updated and moved from PreviousRoleCode to RoleCode, 0 no such user.
CREATE PROCEDURE UpdateUser(UserName VARCHAR(200), Name VARCHAR(200), JobPosition VARCHAR(200),
    CompanyName VARCHAR(200), PhoneNumber VARCHAR(50), Email VARCHAR(200), EmailForInvoices VARCHAR(200),
    Address VARCHAR(200), Address2 VARCHAR(200), Address3 VARCHAR(200), City VARCHAR(100), PostalCode VARCHAR(20),
    Country VARCHAR(100), CountryID INT, DeliveryCompanyName VARCHAR(200), DeliveryPhoneNumber VARCHAR(50),
    DeliveryContactPerson VARCHAR(200), DeliveryAddress VARCHAR(200), DeliveryAddress2 VARCHAR(200),
    DeliveryAddress3 VARCHAR(200), DeliveryCity VARCHAR(100), DeliveryPostalCode VARCHAR(20),
    DeliveryCountry VARCHAR(100), DeliveryCountryID INT, DeliveryEmail VARCHAR(200), DeliveryInstructions TEXT,
    Department VARCHAR(200), Comment TEXT, ImageName VARCHAR(255), UserType VARCHAR(50), FirstLogin BOOLEAN,
    VAT VARCHAR(50), PaymentByInvoice BOOLEAN, PaymentByCard BOOLEAN, CustomerID INT, LanguageID INT, CurrencyID INT,
    isDeleted BOOLEAN, UserID INT, RoleCode VARCHAR(50), PreviousRoleCode VARCHAR(50), isSameAsInvoiceAddress BOOLEAN,
    isTermsAndPolicyAccepted BOOLEAN, IsRequireUsersApproved BOOLEAN, SupplierID INT, UndersupplierID INT,
    EANNumber VARCHAR(50), DiscountPercentage DOUBLE, RewardPoints DECIMAL(18,2), PanImageName VARCHAR(255),
    GSTImageName VARCHAR(255), ROCImageName VARCHAR(255), KYCStatus BOOLEAN, FirstName VARCHAR(100),
    LastName VARCHAR(100), Salutation VARCHAR(50), OUT ReturnValue INT)
BEGIN
    SET ReturnValue = 0;
    IF EXISTS (SELECT 1 FROM Users u WHERE u.UserID = UserID) THEN
        UPDATE Users u SET u.UserName = COALESCE(UserName, u.UserName), u.Name = Name, u.JobPosition = JobPosition,
            u.CompanyName = CompanyName, u.PhoneNumber = PhoneNumber, u.Email = Email, u.EmailForInvoices = EmailForInvoices,
            u.Address = Address, u.Address2 = Address2, u.Address3 = Address3, u.City = City, u.PostalCode = PostalCode,
            u.Country = Country, u.CountryID = CountryID, u.DeliveryCompanyName = DeliveryCompanyName,
            u.DeliveryPhoneNumber = DeliveryPhoneNumber, u.DeliveryContactPerson = DeliveryContactPerson,
            u.DeliveryAddress = DeliveryAddress, u.DeliveryAddress2 = DeliveryAddress2, u.DeliveryAddress3 = DeliveryAddress3,
            u.DeliveryCity = DeliveryCity, u.DeliveryPostalCode = DeliveryPostalCode, u.DeliveryCountry = DeliveryCountry,
            u.DeliveryCountryID = DeliveryCountryID, u.DeliveryEmail = DeliveryEmail,
            u.DeliveryInstructions = DeliveryInstructions, u.Department = Department, u.Comment = Comment,
            u.ImageName = ImageName, u.UserType = UserType, u.FirstLogin = COALESCE(FirstLogin, u.FirstLogin), u.VAT = VAT,
            u.PaymentByInvoice = PaymentByInvoice, u.PaymentByCard = PaymentByCard,
            u.CustomerID = COALESCE(CustomerID, u.CustomerID), u.LanguageID = COALESCE(LanguageID, u.LanguageID),
            u.CurrencyID = COALESCE(CurrencyID, u.CurrencyID), u.isDeleted = COALESCE(isDeleted, u.isDeleted),
            u.isSameAsInvoiceAddress = isSameAsInvoiceAddress,
            u.isTermsAndPolicyAccepted = COALESCE(isTermsAndPolicyAccepted, u.isTermsAndPolicyAccepted),
            u.IsRequireUsersApproved = IsRequireUsersApproved, u.SupplierID = SupplierID, u.UndersupplierID = UndersupplierID,
            u.EANNumber = EANNumber, u.DiscountPercentage = DiscountPercentage, u.RewardPoints = RewardPoints,
            u.PanImageName = PanImageName, u.GSTImageName = GSTImageName, u.ROCImageName = ROCImageName,
            u.KYCStatus = COALESCE(KYCStatus, u.KYCStatus), u.FirstName = FirstName, u.LastName = LastName,
            u.Salutation = Salutation
        WHERE u.UserID = UserID;
        SET ReturnValue = 1;
        IF RoleCode IS NOT NULL AND NOT EXISTS (SELECT 1 FROM UsersInRoles uir JOIN Roles r ON r.RoleID = uir.RoleID
                                                WHERE uir.UserID = UserID AND r.Code = RoleCode) THEN
            DELETE uir FROM UsersInRoles uir JOIN Roles r ON r.RoleID = uir.RoleID
            WHERE uir.UserID = UserID AND r.Code = PreviousRoleCode;
            INSERT INTO UsersInRoles (UserID, RoleID) SELECT UserID, r.RoleID FROM Roles r WHERE r.Code = RoleCode;
            SET ReturnValue = 2;
        END IF;
    END IF;
END //

CREATE PROCEDURE UpdateUserLanguageAndCurrency(LanguageID INT, CurrencyID INT, UserID INT, OUT ReturnValue INT)
BEGIN
    UPDATE Users u SET u.LanguageID = LanguageID, u.CurrencyID = CurrencyID WHERE u.UserID = UserID;
    SET ReturnValue = IF(EXISTS (SELECT 1 FROM Users u WHERE u.UserID = UserID), 1, 0);
END //

-- Marks the user deleted. ReturnValue 1 when the user exists.
CREATE PROCEDURE DeleteUser(UserID INT, OUT ReturnValue INT)
BEGIN
    UPDATE Users u SET u.isDeleted = 1 WHERE u.UserID = UserID;
    SET ReturnValue = IF(EXISTS (SELECT 1 FROM Users u WHERE u.UserID = UserID), 1, 0);
END //

-- Wipes the personal data of a user (names, contact, addresses, documents, tokens) and marks it deleted.
CREATE PROCEDURE DeleteUserPersonalData(UserID INT, OUT ReturnValue INT)
BEGIN
    UPDATE Users u SET u.UserName = CONCAT('deleted-', u.UserID), u.Name = NULL, u.FirstName = NULL, u.LastName = NULL,
        u.Salutation = NULL, u.JobPosition = NULL, u.PhoneNumber = NULL, u.Email = NULL, u.EmailForInvoices = NULL,
        u.Address = NULL, u.Address2 = NULL, u.Address3 = NULL, u.City = NULL, u.PostalCode = NULL,
        u.DeliveryCompanyName = NULL, u.DeliveryPhoneNumber = NULL, u.DeliveryContactPerson = NULL,
        u.DeliveryAddress = NULL, u.DeliveryAddress2 = NULL, u.DeliveryAddress3 = NULL, u.DeliveryCity = NULL,
        u.DeliveryPostalCode = NULL, u.DeliveryEmail = NULL, u.DeliveryInstructions = NULL, u.Comment = NULL,
        u.ImageName = NULL, u.PanNumber = NULL, u.PanImageName = NULL, u.GSTImageName = NULL, u.ROCImageName = NULL,
        u.isDeleted = 1
    WHERE u.UserID = UserID;
    SET ReturnValue = IF(EXISTS (SELECT 1 FROM Users u WHERE u.UserID = UserID), 1, 0);
    DELETE FROM UsersDeliveryAddresses WHERE UsersDeliveryAddresses.UserID = UserID;
    DELETE FROM UserTokens WHERE UserTokens.UserID = UserID;
END //

-- Other (not deleted) users of the customer with that username.
CREATE PROCEDURE UsernameExists(paramUsername VARCHAR(200), paramCustomerId INT, paramUserId INT)
BEGIN
    SELECT u.UserID FROM Users u
    WHERE u.UserName = paramUsername AND u.CustomerID = paramCustomerId
      AND u.UserID <> COALESCE(paramUserId, 0) AND u.isDeleted = 0;
END //

-- Users (not deleted) of the customer holding the role.
CREATE PROCEDURE CheckUserExistByRoles(RoleCode VARCHAR(50), CustomerID INT)
BEGIN
    SELECT u.UserID FROM Users u
    JOIN UsersInRoles uir ON uir.UserID = u.UserID JOIN Roles r ON r.RoleID = uir.RoleID
    WHERE r.Code = RoleCode AND u.CustomerID = CustomerID AND u.isDeleted = 0;
END //

CREATE PROCEDURE CreateUserDeliveryAddress(UserID INT, DeliveryCompanyName VARCHAR(200), DeliveryContactPerson VARCHAR(200),
    DeliveryAddress VARCHAR(200), DeliveryAddress2 VARCHAR(200), DeliveryAddress3 VARCHAR(200), DeliveryCity VARCHAR(100),
    DeliveryPostalCode VARCHAR(20), DeliveryCountry VARCHAR(100), DeliveryCountryID INT, DeliveryPhoneNumber VARCHAR(50),
    DeliveryEmail VARCHAR(200), DeliveryInstructions TEXT, isDefaultAddress BOOLEAN, OUT ReturnValue INT)
BEGIN
    IF COALESCE(isDefaultAddress, 0) = 1 THEN
        UPDATE UsersDeliveryAddresses a SET a.isDefaultAddress = 0 WHERE a.UserID = UserID;
    END IF;
    INSERT INTO UsersDeliveryAddresses (UserID, DeliveryCompanyName, DeliveryContactPerson, DeliveryAddress,
        DeliveryAddress2, DeliveryAddress3, DeliveryCity, DeliveryPostalCode, DeliveryCountry, DeliveryCountryID,
        DeliveryPhoneNumber, DeliveryEmail, DeliveryInstructions, isDefaultAddress)
    VALUES (UserID, DeliveryCompanyName, DeliveryContactPerson, DeliveryAddress, DeliveryAddress2, DeliveryAddress3,
        DeliveryCity, DeliveryPostalCode, DeliveryCountry, DeliveryCountryID, DeliveryPhoneNumber, DeliveryEmail,
        DeliveryInstructions, COALESCE(isDefaultAddress, 0));
    SET ReturnValue = LAST_INSERT_ID();
END //

-- ReturnValue 1 when the address exists.
CREATE PROCEDURE UpdateUserDeliveryAddress(UsersDeliveryAddressID INT, DeliveryCompanyName VARCHAR(200),
    DeliveryContactPerson VARCHAR(200), DeliveryAddress VARCHAR(200), DeliveryAddress2 VARCHAR(200),
    DeliveryAddress3 VARCHAR(200), DeliveryCity VARCHAR(100), DeliveryPostalCode VARCHAR(20), DeliveryCountry VARCHAR(100),
    DeliveryCountryID INT, DeliveryPhoneNumber VARCHAR(50), DeliveryEmail VARCHAR(200), DeliveryInstructions TEXT,
    isDefaultAddress BOOLEAN, OUT ReturnValue INT)
BEGIN
    IF COALESCE(isDefaultAddress, 0) = 1 THEN
        UPDATE UsersDeliveryAddresses a JOIN UsersDeliveryAddresses b ON b.UserID = a.UserID
        SET a.isDefaultAddress = 0 WHERE b.UsersDeliveryAddressID = UsersDeliveryAddressID;
    END IF;
    UPDATE UsersDeliveryAddresses a SET a.DeliveryCompanyName = DeliveryCompanyName,
        a.DeliveryContactPerson = DeliveryContactPerson, a.DeliveryAddress = DeliveryAddress,
        a.DeliveryAddress2 = DeliveryAddress2, a.DeliveryAddress3 = DeliveryAddress3, a.DeliveryCity = DeliveryCity,
        a.DeliveryPostalCode = DeliveryPostalCode, a.DeliveryCountry = DeliveryCountry,
        a.DeliveryCountryID = DeliveryCountryID, a.DeliveryPhoneNumber = DeliveryPhoneNumber,
        a.DeliveryEmail = DeliveryEmail, a.DeliveryInstructions = DeliveryInstructions,
        a.isDefaultAddress = COALESCE(isDefaultAddress, 0)
    WHERE a.UsersDeliveryAddressID = UsersDeliveryAddressID;
    SET ReturnValue = IF(EXISTS (SELECT 1 FROM UsersDeliveryAddresses a WHERE a.UsersDeliveryAddressID = UsersDeliveryAddressID), 1, 0);
END //

-- Sets the default flag; a new default address clears the user's other ones.
CREATE PROCEDURE UpdateUserDeliveryAddressDefaultStatus(UsersDeliveryAddressID INT, isDefaultAddress BOOLEAN, OUT ReturnValue INT)
BEGIN
    IF COALESCE(isDefaultAddress, 0) = 1 THEN
        UPDATE UsersDeliveryAddresses a JOIN UsersDeliveryAddresses b ON b.UserID = a.UserID
        SET a.isDefaultAddress = 0 WHERE b.UsersDeliveryAddressID = UsersDeliveryAddressID;
    END IF;
    UPDATE UsersDeliveryAddresses a SET a.isDefaultAddress = COALESCE(isDefaultAddress, 0)
    WHERE a.UsersDeliveryAddressID = UsersDeliveryAddressID;
    SET ReturnValue = IF(EXISTS (SELECT 1 FROM UsersDeliveryAddresses a WHERE a.UsersDeliveryAddressID = UsersDeliveryAddressID), 1, 0);
END //

CREATE PROCEDURE DeleteUserDeliveryAddress(UsersDeliveryAddressID INT, OUT ReturnValue INT)
BEGIN
    DELETE FROM UsersDeliveryAddresses WHERE UsersDeliveryAddresses.UsersDeliveryAddressID = UsersDeliveryAddressID;
    SET ReturnValue = ROW_COUNT();
END //

-- Sign-in candidates: Users = the username on the webshop (CustomerID and/or Domain, holding RoleCode when given);
-- AdminUsers = the username held by a platform or supplier admin, on any webshop.
CREATE PROCEDURE LoginUser(Username VARCHAR(200), CustomerID INT, RoleCode VARCHAR(50), Domain VARCHAR(200))
BEGIN
    SELECT u.UserID, u.Password, u.UserGuid
    FROM Users u JOIN Customers c ON c.CustomerID = u.CustomerID
    WHERE u.UserName = Username AND u.isDeleted = 0
      AND (CustomerID IS NULL OR u.CustomerID = CustomerID)
      AND (Domain IS NULL OR c.DomainName = Domain)
      AND (RoleCode IS NULL OR EXISTS (SELECT 1 FROM UsersInRoles uir JOIN Roles r ON r.RoleID = uir.RoleID
                                       WHERE uir.UserID = u.UserID AND LOWER(r.Code) = LOWER(RoleCode)));

    SELECT u.UserID, u.Password, u.UserGuid
    FROM Users u
    WHERE u.UserName = Username AND u.isDeleted = 0
      AND EXISTS (SELECT 1 FROM UsersInRoles uir JOIN Roles r ON r.RoleID = uir.RoleID WHERE uir.UserID = u.UserID
                  AND LOWER(r.Code) IN ('evrafen_superadmin', 'evrafen_manager', 'evrafen_executive', 'supplier_admin'));
END //

CREATE PROCEDURE IsUserInRole(UserID INT, RoleCode VARCHAR(50))
BEGIN
    SELECT IF(EXISTS (SELECT 1 FROM UsersInRoles uir JOIN Roles r ON r.RoleID = uir.RoleID
                      WHERE uir.UserID = UserID AND r.Code = RoleCode), 1, 0) AS Result;
END //

-- Users (not deleted) in the role with that name.
CREATE PROCEDURE UsersInRoles_GetUsersInRole(RoleName VARCHAR(100))
BEGIN
    SELECT u.UserID, u.CustomerID, u.LanguageID, u.CurrencyID, u.Name, u.JobPosition, u.CompanyName, u.PhoneNumber,
           u.Email, u.Address, u.Address2, u.Address3, u.City, u.PostalCode, u.Country, u.DeliveryAddress,
           u.DeliveryAddress2, u.DeliveryAddress3, u.DeliveryCity, u.DeliveryPostalCode, u.DeliveryCountry,
           u.Department, u.Comment, u.ImageName, u.UserType, u.FirstLogin, u.VAT, u.PaymentByInvoice,
           u.PaymentByCard, u.isDeleted
    FROM Users u JOIN UsersInRoles uir ON uir.UserID = u.UserID JOIN Roles r ON r.RoleID = uir.RoleID
    WHERE r.Name = RoleName AND u.isDeleted = 0
    ORDER BY u.UserID;
END //

CREATE PROCEDURE GetRoleCodeByRoleID(RoleID INT, OUT RoleCode VARCHAR(256))
BEGIN
    SET RoleCode = (SELECT r.Code FROM Roles r WHERE r.RoleID = RoleID);
END //

-- Password procedures: Result 1 = no such user; else 0 with the user's Email, Name and language Code.
CREATE PROCEDURE UpdateUserPassword(hashedPassword VARCHAR(200), customerID INT, username VARCHAR(200), userGuid VARCHAR(36))
BEGIN
    DECLARE vUserID INT DEFAULT (SELECT u.UserID FROM Users u WHERE u.UserName = username AND u.CustomerID = customerID
                                 AND u.isDeleted = 0 ORDER BY u.UserID LIMIT 1);
    IF vUserID IS NULL THEN
        SELECT 1 AS Result;
    ELSE
        UPDATE Users u SET u.Password = hashedPassword, u.UserGuid = userGuid WHERE u.UserID = vUserID;
        SELECT 0 AS Result, u.Email, u.Name, l.LanguageCode AS Code
        FROM Users u LEFT JOIN Languages l ON l.LanguageID = u.LanguageID WHERE u.UserID = vUserID;
    END IF;
END //

-- As UpdateUserPassword, the user found by username and its webshop's name.
CREATE PROCEDURE ChangeUserPassword(hashedPassword VARCHAR(200), username VARCHAR(200), CustomerName VARCHAR(200), userGuid VARCHAR(36))
BEGIN
    DECLARE vUserID INT DEFAULT (SELECT u.UserID FROM Users u JOIN Customers c ON c.CustomerID = u.CustomerID
                                 WHERE u.UserName = username AND c.Name = CustomerName AND u.isDeleted = 0
                                 ORDER BY u.UserID LIMIT 1);
    IF vUserID IS NULL THEN
        SELECT 1 AS Result;
    ELSE
        UPDATE Users u SET u.Password = hashedPassword, u.UserGuid = userGuid WHERE u.UserID = vUserID;
        SELECT 0 AS Result, u.Email, u.Name, l.LanguageCode AS Code
        FROM Users u LEFT JOIN Languages l ON l.LanguageID = u.LanguageID WHERE u.UserID = vUserID;
    END IF;
END //

CREATE PROCEDURE UpdateUserSetPassword(hashedPassword VARCHAR(200), userID INT, userGuid VARCHAR(36))
BEGIN
    UPDATE Users u SET u.Password = hashedPassword, u.UserGuid = userGuid WHERE u.UserID = userID;
    SELECT u.Email, u.Name, l.LanguageCode AS Code
    FROM Users u LEFT JOIN Languages l ON l.LanguageID = u.LanguageID WHERE u.UserID = userID;
END //

-- Sets a user's password on an admin's behalf (AdminId recorded). Result: rows updated.
CREATE PROCEDURE UpdatePasswordByAdmin(UserId INT, AdminId INT, Password VARCHAR(200), UserGuid VARCHAR(36))
BEGIN
    UPDATE Users u SET u.Password = Password, u.UserGuid = COALESCE(UserGuid, u.UserGuid),
        u.PasswordUpdatedByAdminID = AdminId
    WHERE u.UserID = UserId AND u.isDeleted = 0;
    SELECT ROW_COUNT() AS Result;
END //

-- Replaces the user's token for that webshop. ReturnValue 1 when stored (user exists on CustomerID when given).
CREATE PROCEDURE UpdateToken(UserID INT, CustomerID INT, Token VARCHAR(500), TokenExpiryInSeconds INT,
    TokenGeneratedTime VARCHAR(30), OUT ReturnValue INT)
BEGIN
    DELETE FROM UserTokens WHERE UserTokens.UserID = UserID AND UserTokens.CustomerID <=> CustomerID;
    INSERT INTO UserTokens (UserID, CustomerID, Token, TokenGeneratedTime, TokenExpiryInSeconds)
    SELECT u.UserID, CustomerID, Token, STR_TO_DATE(TokenGeneratedTime, '%m/%d/%Y %H:%i:%s'), TokenExpiryInSeconds
    FROM Users u WHERE u.UserID = UserID AND u.isDeleted = 0 AND (CustomerID IS NULL OR u.CustomerID = CustomerID);
    SET ReturnValue = ROW_COUNT();
END //

-- The UserID of an unexpired token (generated at TokenGeneratedTime when given); none otherwise.
CREATE PROCEDURE VerifyToken(Token VARCHAR(500), TokenGeneratedTime VARCHAR(30))
BEGIN
    SELECT t.UserID FROM UserTokens t
    WHERE t.Token = Token
      AND (TokenGeneratedTime IS NULL OR t.TokenGeneratedTime = STR_TO_DATE(TokenGeneratedTime, '%m/%d/%Y %H:%i:%s'))
      AND t.TokenGeneratedTime + INTERVAL COALESCE(t.TokenExpiryInSeconds, 0) SECOND >= NOW()
    ORDER BY t.UserTokenID DESC LIMIT 1;
END //

-- The user's reward balance in campaign RewardId (the user's own campaign when none; TemplateName: the campaign's).
CREATE PROCEDURE GetUserRewardDetails(UserID INT, RewardId INT, TemplateName VARCHAR(100))
BEGIN
    SELECT u.Name AS NAME, ca.CampaignName, u.RewardPoints AS BalancePoints, u.CompanyName
    FROM Users u LEFT JOIN Campaigns ca ON ca.CampaignId = u.CampaignId
    WHERE u.UserID = UserID
      AND (RewardId IS NULL OR u.CampaignId = RewardId)
      AND (TemplateName IS NULL OR ca.TemplateName = TemplateName);
END //

CREATE PROCEDURE GetKYCStatus(UserId INT)
BEGIN
    SELECT u.UserID, u.KYCStatus, u.PanNumber, u.PanImageName, u.GSTImageName, u.ROCImageName
    FROM Users u WHERE u.UserID = UserId;
END //

CREATE PROCEDURE CreateUserGreetings(FirstName VARCHAR(100), LastName VARCHAR(100), Name VARCHAR(200),
    Email VARCHAR(200), Username VARCHAR(200), PhoneNumber VARCHAR(50), RewardPoints DECIMAL(18,2),
    CompanyName VARCHAR(200), UserDOB DATETIME, UserAnniversaryDate DATETIME, UserCompanyCreationDate DATETIME,
    UserCompanyJoiningDate DATETIME, UserGreetingType VARCHAR(50), CustomerID INT, CampaignId INT,
    UserMailCCList TEXT, OUT UserGreetingID INT)
BEGIN
    INSERT INTO UserGreetings (FirstName, LastName, Name, Email, Username, PhoneNumber, RewardPoints, CompanyName,
        UserDOB, UserAnniversaryDate, UserCompanyCreationDate, UserCompanyJoiningDate, UserGreetingType, CustomerID,
        CampaignId, UserMailCCList)
    VALUES (FirstName, LastName, Name, Email, Username, PhoneNumber, RewardPoints, CompanyName, UserDOB,
        UserAnniversaryDate, UserCompanyCreationDate, UserCompanyJoiningDate, UserGreetingType, CustomerID,
        CampaignId, UserMailCCList);
    SET UserGreetingID = LAST_INSERT_ID();
END //

-- The people to greet today: one of their dates falls on today's month and day.
CREATE PROCEDURE GetGreetingUserList()
BEGIN
    SELECT g.* FROM UserGreetings g
    WHERE DATE_FORMAT(CURDATE(), '%m%d') IN (DATE_FORMAT(g.UserDOB, '%m%d'), DATE_FORMAT(g.UserAnniversaryDate, '%m%d'),
          DATE_FORMAT(g.UserCompanyCreationDate, '%m%d'), DATE_FORMAT(g.UserCompanyJoiningDate, '%m%d'))
    ORDER BY g.UserGreetingID;
END //

-- Recipients (not deleted users) with that e-mail or that mobile number.
CREATE PROCEDURE RecipientEmaillogin(Email VARCHAR(200), mobile VARCHAR(50))
BEGIN
    SELECT u.UserID, u.CustomerID, u.UserName AS Username, u.Name, u.Email, u.PhoneNumber
    FROM Users u
    WHERE u.isDeleted = 0 AND (u.Email = Email OR u.PhoneNumber = mobile)
    ORDER BY u.UserID;
END //

CREATE PROCEDURE RecipientMobilelogin(Mobile VARCHAR(50))
BEGIN
    SELECT u.UserID, u.CustomerID, u.UserName AS Username, u.Name, u.Email, u.PhoneNumber
    FROM Users u
    WHERE u.isDeleted = 0 AND u.PhoneNumber = Mobile
    ORDER BY u.UserID;
END //

-- Stores a fulfilment code sent to the user's Email / Mobile (one row: the user exists).
CREATE PROCEDURE OTPFullFillmentUpdate(Mobile VARCHAR(50), Email VARCHAR(200), OTP INT, UserId INT)
BEGIN
    INSERT INTO RecipientOTPs (UserID, Purpose, Email, Mobile, OTP)
    SELECT u.UserID, 'FullFillment', Email, Mobile, OTP FROM Users u WHERE u.UserID = UserId;
END //

CREATE PROCEDURE ValidateOTPFullFillment(OTP INT, UserID INT)
BEGIN
    SELECT IF(o.OTP = OTP, 1, 0) AS Result FROM RecipientOTPs o
    WHERE o.UserID = UserID AND o.Purpose = 'FullFillment'
    ORDER BY o.RecipientOTPID DESC LIMIT 1;
END //

-- Stores a sign-in code sent to Mobile (one row: the user exists).
CREATE PROCEDURE UpdateRecipientMobileLoginOTP(Mobile VARCHAR(50), OTP INT, UserId INT)
BEGIN
    INSERT INTO RecipientOTPs (UserID, Purpose, Mobile, OTP)
    SELECT u.UserID, 'MobileLogin', Mobile, OTP FROM Users u WHERE u.UserID = UserId;
END //

-- 1 when OTP is the latest sign-in code sent to Mobile for the user.
CREATE PROCEDURE RecipientValidateMobileOTP(Mobile VARCHAR(50), OTP INT, UserId INT)
BEGIN
    SELECT IF(o.OTP = OTP AND o.Mobile = Mobile, 1, 0) AS Result FROM RecipientOTPs o
    WHERE o.UserID = UserId AND o.Purpose = 'MobileLogin'
    ORDER BY o.RecipientOTPID DESC LIMIT 1;
END //

-- Tracked e-mails to an address (all when none), newest first, paged; TotalCount: all matches.
CREATE PROCEDURE EmailTrackingDetails(Email VARCHAR(200), PageNumber INT, Pagesize INT)
BEGIN
    DECLARE vOffset INT DEFAULT (COALESCE(PageNumber, 1) - 1) * Pagesize;
    SELECT e.EmailID, e.UserID, e.Email, e.Subject, e.TemplateName, e.RoleName, e.IsSent, e.SentDate, e.CreatedDate,
           COUNT(*) OVER () AS TotalCount
    FROM EmailTracking e
    WHERE (Email IS NULL OR e.Email = Email)
    ORDER BY e.CreatedDate DESC, e.EmailID DESC
    LIMIT vOffset, Pagesize;
END //

-- Tracked e-mails of a user for a role (each filter when given), newest first, paged.
CREATE PROCEDURE GetEmailID(UserID INT, UserRole VARCHAR(50), pageSize INT, pageNumber INT)
BEGIN
    DECLARE vOffset INT DEFAULT (COALESCE(pageNumber, 1) - 1) * pageSize;
    SELECT e.EmailID, e.UserID, e.Email, e.Subject, e.TemplateName, e.RoleName, e.IsSent, e.SentDate, e.CreatedDate,
           COUNT(*) OVER () AS TotalCount
    FROM EmailTracking e
    WHERE (COALESCE(UserID, 0) = 0 OR e.UserID = UserID)
      AND (UserRole IS NULL OR e.RoleName = UserRole)
    ORDER BY e.CreatedDate DESC, e.EmailID DESC
    LIMIT vOffset, pageSize;
END //

-- Marks the e-mail of that role as sent and returns it (no row: no such e-mail for the role).
CREATE PROCEDURE EmailUpdate(EmailID INT, Rolename VARCHAR(50))
BEGIN
    UPDATE EmailTracking e SET e.IsSent = 1, e.SentDate = NOW()
    WHERE e.EmailID = EmailID AND e.RoleName = Rolename;
    SELECT e.EmailID, e.Email, e.IsSent, e.SentDate FROM EmailTracking e
    WHERE e.EmailID = EmailID AND e.RoleName = Rolename;
END //

-- Users (not deleted, with an e-mail) that have never been active.
CREATE PROCEDURE BulkEmailForNonActive()
BEGIN
    SELECT u.UserID, u.CustomerID, c.Name AS CustomerName, c.DomainName, u.UserName AS Username, u.Name, u.Email,
           u.CreatedDate AS UserCreatedDate
    FROM Users u JOIN Customers c ON c.CustomerID = u.CustomerID
    WHERE u.isDeleted = 0 AND u.LastActivityDate IS NULL AND u.Email IS NOT NULL
    ORDER BY u.UserID;
END //

-- Orders (60_orders.sql) whose suborders are all delivered become DELIVERED; returns the orders it moved.
CREATE PROCEDURE UpdateOrderStatus()
BEGIN
    DECLARE vDelivered INT DEFAULT (SELECT os.OrderStatusID FROM OrderStatuses os WHERE os.Code = 'DELIVERED');
    DROP TEMPORARY TABLE IF EXISTS tmpDeliveredOrders;
    CREATE TEMPORARY TABLE tmpDeliveredOrders AS
        SELECT o.OrderID FROM Orders o JOIN OrderStatuses os ON os.OrderStatusID = o.OrderStatusID
        WHERE o.isDeleted = 0 AND os.Code NOT IN ('DELIVERED', 'CANCELLED')
          AND EXISTS (SELECT 1 FROM Suborders s WHERE s.OrderID = o.OrderID)
          AND NOT EXISTS (SELECT 1 FROM Suborders s WHERE s.OrderID = o.OrderID AND s.DeliveryStatus <> 'Delivered');
    UPDATE Orders o JOIN tmpDeliveredOrders t ON t.OrderID = o.OrderID
    SET o.OrderStatusID = vDelivered, o.OrderStatusDate = NOW(), o.LastUpdateDate = NOW();
    SELECT o.OrderID, o.OrderIdManual, o.CustomerID, o.UserID, o.Email, os.Code AS OrderStatusCode, o.OrderStatusDate
    FROM tmpDeliveredOrders t JOIN Orders o ON o.OrderID = t.OrderID JOIN OrderStatuses os ON os.OrderStatusID = o.OrderStatusID
    ORDER BY o.OrderID;
    DROP TEMPORARY TABLE IF EXISTS tmpDeliveredOrders;
END //

-- The mails to send about order statuses: orders (not deleted) whose status changed in the last 24 hours,
-- with the ordering user's name and e-mail.
CREATE PROCEDURE BulkEMailOrderStatus()
BEGIN
    SELECT o.OrderID, o.OrderIdManual, o.CustomerID, c.Name AS CustomerName, o.UserID, u.Name,
           COALESCE(u.Email, o.Email) AS Email, os.Code AS OrderStatusCode, os.Name AS OrderStatus, o.OrderStatusDate
    FROM Orders o JOIN OrderStatuses os ON os.OrderStatusID = o.OrderStatusID
    JOIN Customers c ON c.CustomerID = o.CustomerID
    LEFT JOIN Users u ON u.UserID = o.UserID
    WHERE o.isDeleted = 0 AND o.OrderStatusDate >= NOW() - INTERVAL 1 DAY
    ORDER BY o.OrderID;
END //

-- UserCounts: how many more users of that kind the customer's plan allows (NULL: no plan).
CREATE PROCEDURE CustomerPlanValidation(CustomerID INT, CreationTypeCategory VARCHAR(50), OUT UserCounts INT)
BEGIN
    SET UserCounts = (SELECT p.MaxCount - (SELECT COUNT(*) FROM Users u WHERE u.CustomerID = CustomerID
                                           AND u.isDeleted = 0 AND u.UserType = CreationTypeCategory)
                      FROM CustomerPlans p
                      WHERE p.CustomerID = CustomerID AND p.CreationTypeCategory = CreationTypeCategory
                      ORDER BY p.CustomerPlanID DESC LIMIT 1);
END //

DELIMITER ;
