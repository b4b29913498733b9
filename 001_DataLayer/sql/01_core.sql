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
    isDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE Roles (
    RoleID INT AUTO_INCREMENT PRIMARY KEY,
    Code VARCHAR(50) NOT NULL,
    Name VARCHAR(100) NULL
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
