-- Orders reference rows: the order statuses. Then the rows the order tests read (found by name):
-- webshop 'Order Shop' (domain ordershop.test, child shop 'Order Child Shop'), user order.olivia in
-- campaign 'Order Campaign' (budget 1000), and her order ORD-SEED-1 placed 2024-05-10: suborder
-- ORD-SEED-1-1 (delivery 2030-01-15, transport 15) with 2 x 'Order Mug' (100 + 20 print, fees 5 + 3,
-- picked up at the warehouse) and the digital 'Order Gift Card' (100, fees 2 + 1), and on the order
-- itself 1 x 'Order Mug' (10, shipping fee 4). Order amount 230. One notification, one UPS booking.
INSERT INTO OrderStatuses (Code, Name) VALUES
    ('NEW', 'New'), ('CONFIRMED', 'Confirmed'), ('SHIPPED', 'Shipped'), ('DELIVERED', 'Delivered'), ('CANCELLED', 'Cancelled');

INSERT IGNORE INTO Languages (LanguageCode, Name) VALUES ('en', 'English'), ('da', 'Danish');
INSERT INTO Translations (LanguageID, ObjectID, ObjectType, PropertyName, PropertyValue)
SELECT l.LanguageID, os.OrderStatusID, 'OrderStatuses', 'Name', 'Ny'
FROM Languages l, OrderStatuses os WHERE l.LanguageCode = 'da' AND os.Code = 'NEW';

INSERT INTO Countries (CountryCode, CountryName) VALUES ('OD', 'Orderland');
SET @country = LAST_INSERT_ID();

INSERT INTO Customers (Name, CompanyName, Email, DomainName, ContactNumber, ContactEmail, ContactPerson)
VALUES ('Order Shop', 'Order Shop Ltd', 'shop@order.test', 'ordershop.test', '+45 1000', 'contact@order.test', 'Otto Order');
SET @shop = LAST_INSERT_ID();
INSERT INTO Customers (Name, ParentCustomerID, Email, DomainName) VALUES ('Order Child Shop', @shop, 'child@order.test', 'ordershop.test');

INSERT INTO Campaigns (CustomerID, CampaignName, Budget) VALUES (@shop, 'Order Campaign', 1000);
SET @campaign = LAST_INSERT_ID();

INSERT INTO Users (UserName, FirstName, LastName, Email, PhoneNumber, Department, CustomerID, CampaignId, InitialReward, RewardPoints)
VALUES ('order.olivia', 'Olivia', 'Order', 'olivia@order.test', '+45 2000', 'Sales', @shop, @campaign, 500, 270);
SET @user = LAST_INSERT_ID();

INSERT INTO Products (ProductIdManual) VALUES ('P-ORD-1');
SET @mug = LAST_INSERT_ID();
INSERT INTO Products (ProductIdManual) VALUES ('P-ORD-2');
SET @card = LAST_INSERT_ID();
INSERT INTO Translations (LanguageID, ObjectID, ObjectType, PropertyName, PropertyValue)
SELECT l.LanguageID, @mug, 'Products', 'ProductName', 'Ordrekrus' FROM Languages l WHERE l.LanguageCode = 'da';
INSERT INTO ProductStock (ProductID, StockBalance) VALUES (@mug, 50), (@card, 0);

INSERT INTO Orders (OrderIdManual, OrderCreationDate, OrderStatusDate, CustomerID, UserID, CampaignId, UserCompanyName,
    UserDepartment, CompanyName, ShopDetailsName, Purchaseorderno, Email, PhoneNumber, InvoiceCountryID, DeliveryRecipient,
    DeliveryAddress, DeliveryCity, DeliveryPostalCode, DeliveryCountryID, DeliveryPhoneNumber, DeliveryEmail, OrderAmount)
VALUES ('ORD-SEED-1', '2024-05-10 14:30:00', '2024-05-10 14:30:00', @shop, @user, @campaign, 'Olivia Co', 'Sales',
    'Olivia Co', 'Order Shop', 'PO-77', 'olivia@order.test', '+45 2000', @country, 'Olivia Order', 'Order Street 1',
    'Order City', '1000', @country, '+45 2000', 'olivia@order.test', 230);
SET @order = LAST_INSERT_ID();

INSERT INTO Suborders (OrderID, SuborderNumber, DeliveryDate, SuborderTransportationCost, SuborderTransportationHandlingCost)
VALUES (@order, 'ORD-SEED-1-1', '2030-01-15', 15, 2);
SET @suborder = LAST_INSERT_ID();

INSERT INTO OrderItems (OrderID, SuborderID, ProductID, ItemName, Quantity, UnitPrice, ProductPriceAmount, PrintPriceAmount,
    CostPriceAmount, CustomFee, ShippingFee, isInternalStockProduct, isPickupAtWarehouse)
VALUES (@order, @suborder, @mug, 'Order Mug', 2, 50, 100, 20, 60, 5, 3, 1, 1);
INSERT INTO OrderItems (OrderID, SuborderID, ProductID, ItemName, Quantity, UnitPrice, ProductPriceAmount, CostPriceAmount,
    CustomFee, ShippingFee, isDigitalProduct, DigitalCode)
VALUES (@order, @suborder, @card, 'Order Gift Card', 1, 100, 100, 90, 2, 1, 1, 'GIFT-0001');
INSERT INTO OrderItems (OrderID, ProductID, ItemName, Quantity, UnitPrice, ProductPriceAmount, CostPriceAmount, ShippingFee,
    isInternalStockProduct)
VALUES (@order, @mug, 'Order Mug', 1, 10, 10, 6, 4, 1);

INSERT INTO OrderNotifications (SuborderID, NotificationMessage, NotificationSentUTC)
VALUES (@suborder, 'Your delivery is on its way', '2024-05-11 08:00:00');

INSERT INTO ShipmentTrackings (Carrier, TransactionIdentifier, OrderID, TransStatus, TransportationCharge, OrderNumber, SuborderNumber)
VALUES ('UPS', 'SEED-TRK-1', @order, 'Success', 15, 'ORD-SEED-1', 'ORD-SEED-1-1');
