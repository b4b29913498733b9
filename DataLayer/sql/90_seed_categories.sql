-- Reference rows for the categories area (and the shared basics other areas lean on).

INSERT INTO Languages (LanguageID, LanguageCode, Name) VALUES (1, 'en', 'English'), (2, 'da', 'Dansk');
INSERT INTO Currencies (CurrencyID, Code, Symbol, Name) VALUES (1, 'INR', '₹', 'Indian Rupee');
INSERT INTO Countries (CountryID, CountryCode, CountryName) VALUES (1, 'IN', 'India'), (2, 'DK', 'Denmark');
INSERT INTO ProductUnits (ProductUnitID, Name) VALUES (1, 'Pieces');
INSERT INTO PackingTypes (PackingTypeID, Name) VALUES (1, 'Box'), (2, 'Envelope'), (3, 'Pallet');
INSERT INTO Suppliers (SupplierID, Name) VALUES (1, 'Acme Office Supply');

-- 1160 a webshop, 1161 its child shop, 1170 another webshop
INSERT INTO Customers (CustomerID, Name, CompanyName, ParentCustomerID, CurrencyID, LanguageID, CountryID) VALUES
    (1160, 'Gift Corner', 'Gift Corner Pvt Ltd', NULL, 1, 1, 1),
    (1161, 'Gift Corner Kids', 'Gift Corner Pvt Ltd', 1160, 1, 1, 1),
    (1170, 'Nordic Office', 'Nordic Office ApS', NULL, 1, 2, 2);
INSERT INTO Users (UserID, UserName, Password, FirstName, LastName, Email, CustomerID) VALUES
    (1160, 'gift.admin', 'Secret123', 'Asha', 'Rao', 'gift.admin@example.com', 1160);
INSERT INTO UserVoucherPrices (UserID, VoucherPrice) VALUES (1160, 500);

-- Tree: Office (Paper, Pens), Cleaning, Celebrations (made by customer 1160), Old stuff (deleted)
INSERT INTO Categories (CategoryID, ParentID, CustomerID, ImageName, IconName, SupplierID, SupplierCategoryID, isDeleted) VALUES
    (1, NULL, NULL, 'office.jpg', 'office.svg', NULL, NULL, 0),
    (2, 1, NULL, NULL, NULL, 1, 'SUP-PAPER', 0),
    (3, 1, NULL, NULL, NULL, NULL, NULL, 0),
    (4, NULL, NULL, NULL, NULL, NULL, NULL, 0),
    (5, NULL, 1160, 'party.jpg', NULL, NULL, NULL, 0),
    (6, NULL, NULL, NULL, NULL, NULL, NULL, 1);
INSERT INTO Translations (LanguageID, ObjectID, ObjectType, PropertyName, PropertyValue) VALUES
    (1, 1, 'Categories', 'CategoryName', 'Office'),       (2, 1, 'Categories', 'CategoryName', 'Kontor'),
    (1, 2, 'Categories', 'CategoryName', 'Paper'),        (2, 2, 'Categories', 'CategoryName', 'Papir'),
    (1, 3, 'Categories', 'CategoryName', 'Pens'),         (2, 3, 'Categories', 'CategoryName', 'Kuglepenne'),
    (1, 4, 'Categories', 'CategoryName', 'Cleaning'),     (2, 4, 'Categories', 'CategoryName', 'Rengøring'),
    (1, 5, 'Categories', 'CategoryName', 'Celebrations'), (2, 5, 'Categories', 'CategoryName', 'Festligheder'),
    (1, 6, 'Categories', 'CategoryName', 'Old stuff');

-- Webshops: 1160 shows Office > Paper and Celebrations; its child 1161 shows Paper (under Office) and Celebrations
INSERT INTO CustomerCategories (CustomerID, CategoryID, ParentCategoryID) VALUES
    (1160, 1, NULL), (1160, 2, 1), (1160, 5, NULL),
    (1161, 2, 1), (1161, 5, NULL);

INSERT INTO Products (ProductID, ProductIdManual, SupplierID, CurrencyID, ProductUnitID, MRP, ImageName) VALUES
    (101, 'P-101', 1, 1, 1, 250.00, 'a4.jpg'),
    (102, 'P-102', 1, 1, 1, 20.00, 'bluepen.jpg'),
    (103, 'P-103', 1, 1, 1, 25.00, 'redpen.jpg'),
    (104, 'P-104', 1, 1, 1, 99.00, 'balloons.jpg');
INSERT INTO Translations (LanguageID, ObjectID, ObjectType, PropertyName, PropertyValue) VALUES
    (1, 101, 'Products', 'ProductName', 'A4 Paper'), (1, 102, 'Products', 'ProductName', 'Blue Pen'),
    (1, 103, 'Products', 'ProductName', 'Red Pen'),  (1, 104, 'Products', 'ProductName', 'Balloons');
INSERT INTO ProductCategories (ProductID, CategoryID, CustomerID) VALUES
    (101, 2, NULL), (102, 3, NULL), (103, 3, NULL), (104, 5, NULL), (101, 5, NULL);
-- webshop assortments
INSERT INTO ProductCustomers (ProductID, CustomerID, Price) VALUES
    (101, 1160, 240.00), (102, 1160, 18.00), (104, 1160, 95.00), (104, 1161, 95.00);
INSERT INTO ProductBatches (ProductID, BatchNumber) VALUES (103, 'B-1'), (103, 'B-2');
INSERT INTO ProductTags (ProductID, ProductTagID) VALUES (104, 7);
INSERT INTO CampaignProducts (CampaignID, ProductID) VALUES (1, 101);
