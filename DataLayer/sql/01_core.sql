-- Core tables shared by every area. Areas add their own columns/tables with small additive edits.
-- BOOLEAN columns come back as bit (C# bool); INT as int; DECIMAL(18,2) as decimal.

CREATE TABLE Languages (
    LanguageID INT AUTO_INCREMENT PRIMARY KEY,
    LanguageCode VARCHAR(10) NOT NULL UNIQUE,
    Name VARCHAR(100) NOT NULL
);

CREATE TABLE Currencies (
    CurrencyID INT AUTO_INCREMENT PRIMARY KEY,
    Code VARCHAR(10) NOT NULL,
    Symbol VARCHAR(10) NULL,
    Name VARCHAR(100) NULL
);

CREATE TABLE Countries (
    CountryID INT AUTO_INCREMENT PRIMARY KEY,
    CountryCode VARCHAR(10) NULL,
    CountryName VARCHAR(100) NOT NULL
);

CREATE TABLE Customers (
    CustomerID INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(200) NOT NULL,
    CompanyName VARCHAR(200) NULL,
    ParentCustomerID INT NULL,
    CurrencyID INT NULL,
    LanguageID INT NULL,
    CountryID INT NULL,
    Email VARCHAR(200) NULL,
    -- webshop settings read with its users (40_users.sql)
    DomainName VARCHAR(200) NULL,
    CustomerTheme VARCHAR(100) NULL,
    CustomerImage VARCHAR(255) NULL,
    CustomerWebsite VARCHAR(200) NULL,
    ContactNumber VARCHAR(50) NULL,
    ContactEmail VARCHAR(200) NULL,
    ContactPerson VARCHAR(200) NULL,          -- order summaries (60_orders.sql)
    RequireUsersApproval BOOLEAN NOT NULL DEFAULT 0,
    IsWebshopDropdownEnableStatus BOOLEAN NOT NULL DEFAULT 0,
    IsOpenBookEnableStatus BOOLEAN NOT NULL DEFAULT 0,
    isDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE Users (
    UserID INT AUTO_INCREMENT PRIMARY KEY,
    UserGuid VARCHAR(36) NOT NULL DEFAULT (UUID()),
    UserName VARCHAR(200) NOT NULL,
    Password VARCHAR(200) NULL,
    FirstName VARCHAR(100) NULL,
    LastName VARCHAR(100) NULL,
    Email VARCHAR(200) NULL,
    CustomerID INT NULL,
    LanguageID INT NULL,
    -- account details (40_users.sql)
    CurrencyID INT NULL,
    Name VARCHAR(200) NULL,
    Salutation VARCHAR(50) NULL,
    JobPosition VARCHAR(200) NULL,
    CompanyName VARCHAR(200) NULL,
    PhoneNumber VARCHAR(50) NULL,
    EmailForInvoices VARCHAR(200) NULL,
    Address VARCHAR(200) NULL,
    Address2 VARCHAR(200) NULL,
    Address3 VARCHAR(200) NULL,
    City VARCHAR(100) NULL,
    PostalCode VARCHAR(20) NULL,
    Country VARCHAR(100) NULL,
    CountryID INT NULL,
    DeliveryCompanyName VARCHAR(200) NULL,
    DeliveryPhoneNumber VARCHAR(50) NULL,
    DeliveryContactPerson VARCHAR(200) NULL,
    DeliveryAddress VARCHAR(200) NULL,
    DeliveryAddress2 VARCHAR(200) NULL,
    DeliveryAddress3 VARCHAR(200) NULL,
    DeliveryCity VARCHAR(100) NULL,
    DeliveryPostalCode VARCHAR(20) NULL,
    DeliveryCountry VARCHAR(100) NULL,
    DeliveryCountryID INT NULL,
    DeliveryEmail VARCHAR(200) NULL,
    DeliveryInstructions TEXT NULL,
    isSameAsInvoiceAddress BOOLEAN NULL,
    Department VARCHAR(200) NULL,
    Comment TEXT NULL,
    ImageName VARCHAR(255) NULL,
    UserType VARCHAR(50) NULL,
    FirstLogin BOOLEAN NOT NULL DEFAULT 1,
    VAT VARCHAR(50) NULL,
    EANNumber VARCHAR(50) NULL,
    PaymentByInvoice BOOLEAN NULL,
    PaymentByCard BOOLEAN NULL,
    InvoiceDiscount BOOLEAN NULL,
    DiscountPercentage DOUBLE NULL,
    isTermsAndPolicyAccepted BOOLEAN NOT NULL DEFAULT 0,
    IsRequireUsersApproved BOOLEAN NULL,
    SupplierID INT NULL,
    UndersupplierID INT NULL,
    DistributorUserID INT NULL,
    ProductsCategoryID INT NULL,
    CampaignId INT NULL,
    RewardPoints DECIMAL(18,2) NULL,
    InitialReward DECIMAL(18,2) NULL,
    InitialPointAdded DATETIME NULL,
    PanNumber VARCHAR(50) NULL,
    WorkSite VARCHAR(200) NULL,
    PanImageName VARCHAR(255) NULL,
    GSTImageName VARCHAR(255) NULL,
    ROCImageName VARCHAR(255) NULL,
    KYCStatus BOOLEAN NOT NULL DEFAULT 0,
    PasswordUpdatedByAdminID INT NULL,
    LastActivityDate DATETIME NULL,
    isDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE Roles (
    RoleID INT AUTO_INCREMENT PRIMARY KEY,
    Code VARCHAR(50) NOT NULL,
    Name VARCHAR(100) NULL
);

-- Campaigns of a webshop (rewards, budgets, reports); TemplateName: its e-mail template.
CREATE TABLE Campaigns (
    CampaignId INT AUTO_INCREMENT PRIMARY KEY,
    CustomerID INT NULL,
    CampaignName VARCHAR(200) NOT NULL,
    TemplateName VARCHAR(100) NULL,
    Budget DECIMAL(18,2) NULL,                -- budget reports (60_orders.sql)
    isDeleted BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE UsersInRoles (
    UserID INT NOT NULL,
    RoleID INT NOT NULL,
    PRIMARY KEY (UserID, RoleID)
);

-- Texts of any object: ObjectType is the table name ('Categories', 'Products', ...),
-- PropertyName e.g. 'CategoryName', 'ProductName'.
CREATE TABLE Translations (
    TranslationID INT AUTO_INCREMENT PRIMARY KEY,
    LanguageID INT NOT NULL,
    ObjectID INT NOT NULL,
    ObjectType VARCHAR(50) NOT NULL,
    PropertyName VARCHAR(100) NOT NULL,
    PropertyValue TEXT NULL,
    KEY IX_Translations_Object (ObjectType, ObjectID)
);

CREATE TABLE Suppliers (
    SupplierID INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(200) NOT NULL,
    CustomerID INT NULL,
    isDeleted BOOLEAN NOT NULL DEFAULT 0
);

-- CustomerID set: a category the customer created itself; NULL: a platform category.
CREATE TABLE Categories (
    CategoryID INT AUTO_INCREMENT PRIMARY KEY,
    ParentID INT NULL,
    CustomerID INT NULL,
    ImageName VARCHAR(255) NULL,
    IconName VARCHAR(255) NULL,
    SupplierID INT NULL,
    SupplierCategoryID VARCHAR(100) NULL,
    isDeleted BOOLEAN NOT NULL DEFAULT 0
);

-- A category shown on a customer's webshop; ParentCategoryID is its parent there (WebShopParentID).
CREATE TABLE CustomerCategories (
    CustomerID INT NOT NULL,
    CategoryID INT NOT NULL,
    ParentCategoryID INT NULL,
    PRIMARY KEY (CustomerID, CategoryID)
);

CREATE TABLE ProductUnits (
    ProductUnitID INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(100) NOT NULL
);

CREATE TABLE Products (
    ProductID INT AUTO_INCREMENT PRIMARY KEY,
    ProductIdManual VARCHAR(100) NOT NULL,
    SupplierID INT NULL,
    UndersupplierProductID VARCHAR(100) NULL,
    VisibleOnLinkNetwork BOOLEAN NOT NULL DEFAULT 1,
    MinimumOrder INT NULL,
    CurrencyID INT NULL,
    ProductUnitID INT NULL,
    MRP DECIMAL(18,2) NULL,
    HSCode VARCHAR(50) NULL,
    CountryOfOrigin VARCHAR(100) NULL,
    ImageName VARCHAR(255) NULL,
    ColorID INT NULL,
    CreatedByUserID INT NULL,
    CreatedByCustomerID INT NULL,
    isDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- CustomerID NULL: the platform link; set: the link on that customer's webshop.
CREATE TABLE ProductCategories (
    ProductID INT NOT NULL,
    CategoryID INT NOT NULL,
    CustomerID INT NULL,
    KEY IX_ProductCategories_Category (CategoryID)
);

-- Products a customer carries on its webshop, with its own price.
CREATE TABLE ProductCustomers (
    ProductID INT NOT NULL,
    CustomerID INT NOT NULL,
    Price DECIMAL(18,2) NULL,
    isDeleted BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (ProductID, CustomerID)
);

-- Quantity price steps of a product.
CREATE TABLE ProductPrices (
    ProductPriceID INT AUTO_INCREMENT PRIMARY KEY,
    ProductID INT NOT NULL,
    MinimumQuantity INT NOT NULL,
    MaximumQuantity INT NOT NULL,
    Price DECIMAL(18,2) NOT NULL,
    isFixedPrice BOOLEAN NOT NULL DEFAULT 0,
    KEY IX_ProductPrices_Product (ProductID)
);
