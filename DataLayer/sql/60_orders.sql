-- Orders area (DataLayer.Orders, Orders.Operations.cs and Orders.Reports.cs): orders, their suborders and items,
-- notifications, shipment trackings, stock, uploads of fulfillment orders, and the reports.
-- An order belongs to a customer (webshop) and is placed by a user; its items are either directly on
-- the order (SuborderID NULL) or in a suborder (one delivery with its own date and transportation cost).
-- A deleted order is kept with isDeleted = 1; the summaries, details and reports leave it out.
-- Amount of an item: ProductPriceAmount + PrintPriceAmount (line amounts, as OrderProcessors.cs reads them).
-- Date ranges: From/To compare whole days (an order placed any time on the To day is in the range).

CREATE TABLE OrderStatuses (
    OrderStatusID INT AUTO_INCREMENT PRIMARY KEY,
    Code VARCHAR(50) NOT NULL UNIQUE,
    Name VARCHAR(100) NOT NULL
);

CREATE TABLE Orders (
    OrderID INT AUTO_INCREMENT PRIMARY KEY,
    OrderIdManual VARCHAR(100) NOT NULL,
    OrderCreationDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    OrderStatusID INT NOT NULL DEFAULT 1,
    OrderStatusDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    CustomerID INT NOT NULL,
    UserID INT NULL,
    CampaignId INT NULL,
    UserCompanyName VARCHAR(200) NULL,
    UserDepartment VARCHAR(200) NULL,
    CompanyName VARCHAR(200) NULL,
    ShopDetailsName VARCHAR(200) NULL,
    Purchaseorderno VARCHAR(100) NULL,
    Email VARCHAR(200) NULL,
    PhoneNumber VARCHAR(50) NULL,
    InvoiceCountryID INT NULL,
    DeliveryRecipient VARCHAR(200) NULL,
    DeliveryAddress VARCHAR(200) NULL,
    DeliveryCity VARCHAR(100) NULL,
    DeliveryPostalCode VARCHAR(20) NULL,
    DeliveryCountryID INT NULL,
    DeliveryPhoneNumber VARCHAR(50) NULL,
    DeliveryEmail VARCHAR(200) NULL,
    OrderAmount DECIMAL(18,2) NULL,
    CurrencyID INT NULL,
    InternalNote TEXT NULL,
    RemainingCapturableAmount DECIMAL(18,2) NULL,
    AuthorisationErrorMessage TEXT NULL,
    ePayTxnID VARCHAR(100) NULL,
    ePayAmmount DECIMAL(18,2) NULL,
    ePayCurrency INT NULL,
    isPaymentReceived BOOLEAN NOT NULL DEFAULT 0,
    isDeleted BOOLEAN NOT NULL DEFAULT 0,
    LastUpdateDate DATETIME NULL,
    KEY IX_Orders_Customer (CustomerID)
);

-- DeliveryStatus: 'Pending', 'Shipped', 'Delivered'.
CREATE TABLE Suborders (
    SuborderID INT AUTO_INCREMENT PRIMARY KEY,
    OrderID INT NOT NULL,
    SuborderNumber VARCHAR(100) NOT NULL,
    DeliveryDate DATETIME NULL,
    DeliveryStatus VARCHAR(50) NOT NULL DEFAULT 'Pending',
    SuborderTransportationCost DECIMAL(18,2) NOT NULL DEFAULT 0,
    SuborderTransportationHandlingCost DECIMAL(18,2) NOT NULL DEFAULT 0,
    KEY IX_Suborders_Order (OrderID)
);

-- ItemName: the product's name when ordered. DeliveryDate: when it is delivered; ArrivalDate: when it
-- arrives at the customer (moved with the delivery date for the customers the caller names).
CREATE TABLE OrderItems (
    OrderItemID INT AUTO_INCREMENT PRIMARY KEY,
    OrderID INT NOT NULL,
    SuborderID INT NULL,
    ProductID INT NULL,
    ItemName VARCHAR(200) NULL,
    Quantity INT NOT NULL DEFAULT 1,
    UnitPrice DECIMAL(18,2) NOT NULL DEFAULT 0,
    ProductPriceAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    PrintPriceAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    CostPriceAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    CustomFee DECIMAL(18,2) NOT NULL DEFAULT 0,
    ShippingFee DECIMAL(18,2) NOT NULL DEFAULT 0,
    DeliveryDate DATETIME NULL,
    ArrivalDate DATETIME NULL,
    InternalNote TEXT NULL,
    UserResponse BOOLEAN NULL,
    isRejected BOOLEAN NOT NULL DEFAULT 0,
    isInternalStockProduct BOOLEAN NOT NULL DEFAULT 0,
    isExpressOrder BOOLEAN NOT NULL DEFAULT 0,
    isPickupAtWarehouse BOOLEAN NOT NULL DEFAULT 0,
    isDigitalProduct BOOLEAN NOT NULL DEFAULT 0,
    DigitalCode VARCHAR(200) NULL,
    KEY IX_OrderItems_Order (OrderID)
);

-- Stock of a product held in the warehouse.
CREATE TABLE ProductStock (
    ProductID INT PRIMARY KEY,
    StockBalance INT NOT NULL DEFAULT 0
);

CREATE TABLE ShoppingCartItems (
    ShoppingCartItemID INT AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    ProductID INT NULL,
    Quantity INT NOT NULL DEFAULT 1,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE OrderNotifications (
    OrderNotificationID INT AUTO_INCREMENT PRIMARY KEY,
    SuborderID INT NOT NULL,
    NotificationMessage TEXT NULL,
    NotificationSentUTC DATETIME NOT NULL,
    KEY IX_OrderNotifications_Suborder (SuborderID)
);

-- Shipments booked with a carrier ('UPS', 'DHL'); one row per booking.
CREATE TABLE ShipmentTrackings (
    ShipmentTrackingID INT AUTO_INCREMENT PRIMARY KEY,
    Carrier VARCHAR(10) NOT NULL,
    TransactionIdentifier VARCHAR(100) NULL,
    OrderID INT NULL,
    TransStatus VARCHAR(100) NULL,
    TransportationCharge DECIMAL(18,2) NULL,
    CurrencyIdFromUPS INT NULL,
    UserCurrencyId INT NULL,
    RatedPackageWeight VARCHAR(50) NULL,
    JsonShipmentsResponse LONGTEXT NULL,
    LabelImageFormat VARCHAR(20) NULL,
    GraphicImage VARCHAR(500) NULL,
    OrderNumber VARCHAR(100) NULL,
    SuborderNumber VARCHAR(100) NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Files of fulfillment orders uploaded by a user.
CREATE TABLE OrderUploads (
    OrderUploadID INT AUTO_INCREMENT PRIMARY KEY,
    CompanyName VARCHAR(200) NULL,
    UserID INT NULL,
    UserName VARCHAR(200) NULL,
    FileName VARCHAR(255) NULL,
    Filepath VARCHAR(500) NULL,
    UploadDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- One line of an uploaded fulfillment order file; the lines of one upload share BatchNo.
CREATE TABLE OrderUploadRequests (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Trn_Id VARCHAR(100) NULL,
    ProductId INT NULL,
    CategoryID INT NULL,
    CustomerID INT NULL,
    OrderNo VARCHAR(100) NULL,
    RequestNo VARCHAR(100) NULL,
    PurchaseOrderNumber VARCHAR(100) NULL,
    Email VARCHAR(200) NULL,
    Mobile VARCHAR(50) NULL,
    AddressFullName VARCHAR(200) NULL,
    AddressContactNo VARCHAR(50) NULL,
    Address1 VARCHAR(200) NULL,
    Address2 VARCHAR(200) NULL,
    Add3 VARCHAR(200) NULL,
    Landmark VARCHAR(200) NULL,
    City VARCHAR(100) NULL,
    State VARCHAR(100) NULL,
    Pincode VARCHAR(20) NULL,
    TNI VARCHAR(100) NULL,
    ItemCode VARCHAR(100) NULL,
    ItemName VARCHAR(200) NULL,
    Quantity INT NULL,
    UnitNetPrice DECIMAL(18,2) NULL,
    UnitNetShippingPrice DECIMAL(18,2) NULL,
    Po_Amt DECIMAL(18,2) NULL,
    Cust_Shp DECIMAL(18,2) NULL,
    UnitMaxRetailPrice DECIMAL(18,2) NULL,
    TotalRetailPriceIncludingTaxes DECIMAL(18,2) NULL,
    Cust_Price DECIMAL(18,2) NULL,
    OrderDate DATETIME NULL,
    UserID INT NULL,
    BatchNo INT NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //

-- 1. Notes and flags ------------------------------------------------------------------------------

-- Sets the transportation cost of the suborders of OrderID (when given) and SuborderID (when given)
-- to Amount. Returns the number of suborders it applies to.
CREATE PROCEDURE UpdateTransportationCostByAmount(IN OrderID INT, IN SuborderID INT, IN Amount DECIMAL(18,2),
    OUT ReturnValue INT)
BEGIN
    SELECT COUNT(*) INTO ReturnValue FROM Suborders s
    WHERE (OrderID IS NULL OR s.OrderID = OrderID) AND (SuborderID IS NULL OR s.SuborderID = SuborderID);
    UPDATE Suborders s SET s.SuborderTransportationCost = Amount
    WHERE (OrderID IS NULL OR s.OrderID = OrderID) AND (SuborderID IS NULL OR s.SuborderID = SuborderID);
END //

-- Stores the internal note (NULL clears it) and, when given, the remaining capturable amount; returns
-- the stored note (no row for an unknown order).
CREATE PROCEDURE UpdateOrderInternalNote(IN OrderID INT, IN InternalNote TEXT, IN RemainingCapturableAmount DECIMAL(18,2))
BEGIN
    UPDATE Orders o SET o.InternalNote = InternalNote,
        o.RemainingCapturableAmount = COALESCE(RemainingCapturableAmount, o.RemainingCapturableAmount),
        o.LastUpdateDate = NOW()
    WHERE o.OrderID = OrderID;
    SELECT o.InternalNote FROM Orders o WHERE o.OrderID = OrderID;
END //

-- Stores the authorisation error message (NULL clears it) and the ePay transaction, amount and
-- currency; with RestoreShoppingCartItems = 1 the order's items go back into its user's shopping cart.
-- Returns 1 when the order exists, else 0.
CREATE PROCEDURE UpdateOrderAuthorisationErrorMessage(IN OrderID INT, IN AuthorisationErrorMessage TEXT,
    IN ePayTxnId VARCHAR(100), IN ePayAmount DECIMAL(18,2), IN ePayCurrency INT, IN RestoreShoppingCartItems BOOLEAN,
    OUT ReturnValue INT)
BEGIN
    SELECT COUNT(*) INTO ReturnValue FROM Orders o WHERE o.OrderID = OrderID;
    UPDATE Orders o SET o.AuthorisationErrorMessage = AuthorisationErrorMessage, o.ePayTxnID = ePayTxnId,
        o.ePayAmmount = ePayAmount, o.ePayCurrency = ePayCurrency, o.LastUpdateDate = NOW()
    WHERE o.OrderID = OrderID;
    IF COALESCE(RestoreShoppingCartItems, 0) = 1 THEN
        INSERT INTO ShoppingCartItems (UserID, ProductID, Quantity)
        SELECT o.UserID, oi.ProductID, oi.Quantity
        FROM OrderItems oi JOIN Orders o ON o.OrderID = oi.OrderID
        WHERE oi.OrderID = OrderID AND o.UserID IS NOT NULL
        ORDER BY oi.OrderItemID;
    END IF;
END //

-- Stores the item's internal note (NULL clears it). Returns 1 when the item exists, else 0.
CREATE PROCEDURE UpdateOrderItemInternalNote(IN OrderItemID INT, IN InternalNote TEXT, OUT ReturnValue INT)
BEGIN
    SELECT COUNT(*) INTO ReturnValue FROM OrderItems oi WHERE oi.OrderItemID = OrderItemID;
    UPDATE OrderItems oi SET oi.InternalNote = InternalNote WHERE oi.OrderItemID = OrderItemID;
END //

-- Stores the user's answer on the item. Returns 1 when the item exists, else 0.
CREATE PROCEDURE UpdateOrderItemUserResponse(IN OrderItemID INT, IN UserResponse BOOLEAN, OUT ReturnValue INT)
BEGIN
    SELECT COUNT(*) INTO ReturnValue FROM OrderItems oi WHERE oi.OrderItemID = OrderItemID;
    UPDATE OrderItems oi SET oi.UserResponse = UserResponse WHERE oi.OrderItemID = OrderItemID;
END //

-- Returns 1 when the order exists, else 0.
CREATE PROCEDURE UpdateOrderSetIsPaymentReceived(IN OrderID INT, IN IsPaymentReceived BOOLEAN, OUT ReturnValue INT)
BEGIN
    SELECT COUNT(*) INTO ReturnValue FROM Orders o WHERE o.OrderID = OrderID;
    UPDATE Orders o SET o.isPaymentReceived = IsPaymentReceived, o.LastUpdateDate = NOW() WHERE o.OrderID = OrderID;
END //

-- 2. Delivery date --------------------------------------------------------------------------------

-- Sets the delivery date of the items in OrderItemIDs; items of orders of the customers in
-- ChangeArrivalDateForCustomerIDs get it as their arrival date too. Returns the items.
CREATE PROCEDURE UpdateOrderItemsDeliveryDate(IN OrderItemIDs LONGTEXT, IN ChangeArrivalDateForCustomerIDs LONGTEXT,
    IN DeliveryDate DATETIME)
BEGIN
    UPDATE OrderItems oi
    JOIN JSON_TABLE(OrderItemIDs, '$[*]' COLUMNS (ID INT PATH '$[0]')) ids ON ids.ID = oi.OrderItemID
    SET oi.DeliveryDate = DeliveryDate;
    UPDATE OrderItems oi
    JOIN JSON_TABLE(OrderItemIDs, '$[*]' COLUMNS (ID INT PATH '$[0]')) ids ON ids.ID = oi.OrderItemID
    JOIN Orders o ON o.OrderID = oi.OrderID
    JOIN JSON_TABLE(ChangeArrivalDateForCustomerIDs, '$[*]' COLUMNS (ID INT PATH '$[0]')) c ON c.ID = o.CustomerID
    SET oi.ArrivalDate = DeliveryDate;
    SELECT oi.OrderItemID, oi.OrderID, oi.SuborderID, oi.DeliveryDate, oi.ArrivalDate
    FROM OrderItems oi
    WHERE oi.OrderItemID IN (SELECT ids.ID FROM JSON_TABLE(OrderItemIDs, '$[*]' COLUMNS (ID INT PATH '$[0]')) ids)
    ORDER BY oi.OrderItemID;
END //

-- 3. Delete, stock, number ------------------------------------------------------------------------

-- Marks the order deleted. Returns 1 when the order exists, else 0.
CREATE PROCEDURE DeleteOrder(IN OrderID INT, OUT ReturnValue INT)
BEGIN
    SELECT COUNT(*) INTO ReturnValue FROM Orders o WHERE o.OrderID = OrderID;
    UPDATE Orders o SET o.isDeleted = 1, o.LastUpdateDate = NOW() WHERE o.OrderID = OrderID;
END //

-- Puts the ordered quantities of the order's items back on their products' stock balance.
-- Returns 1 when the order exists, else 0.
CREATE PROCEDURE RestoreOrderStockBalance(IN OrderID INT, OUT ReturnValue INT)
BEGIN
    SELECT COUNT(*) INTO ReturnValue FROM Orders o WHERE o.OrderID = OrderID;
    UPDATE ProductStock ps
    JOIN (SELECT oi.ProductID, SUM(oi.Quantity) AS Quantity FROM OrderItems oi
          WHERE oi.OrderID = OrderID GROUP BY oi.ProductID) q ON q.ProductID = ps.ProductID
    SET ps.StockBalance = ps.StockBalance + q.Quantity;
END //

CREATE PROCEDURE GetOrderIdManualByOrderID(IN OrderID INT, OUT OrderIdManual VARCHAR(100))
BEGIN
    SET OrderIdManual = (SELECT o.OrderIdManual FROM Orders o WHERE o.OrderID = OrderID);
END //

-- 4. Shipment tracking ----------------------------------------------------------------------------

-- The rows of a UPS or DHL booking table (the columns of Orders.Operations.cs, all sent as text) stored with
-- their carrier.
CREATE PROCEDURE InsertShipmentTrackings(IN pCarrier VARCHAR(10), IN pRows LONGTEXT)
BEGIN
    INSERT INTO ShipmentTrackings (Carrier, TransactionIdentifier, OrderID, TransStatus, TransportationCharge,
        CurrencyIdFromUPS, UserCurrencyId, RatedPackageWeight, JsonShipmentsResponse, LabelImageFormat, GraphicImage,
        OrderNumber, SuborderNumber)
    SELECT pCarrier, t.TransactionIdentifier, CAST(NULLIF(t.OrderID, '') AS SIGNED), t.TransStatus,
        CAST(NULLIF(t.TransportationCharge, '') AS DECIMAL(18,2)), CAST(NULLIF(t.CurrencyIdFromUPS, '') AS SIGNED),
        CAST(NULLIF(t.UserCurrencyId, '') AS SIGNED), t.RatedPackageWeight, t.JsonShipmentsResponse, t.LabelImageFormat,
        t.GraphicImage, t.OrderNumber, t.SuborderNumber
    FROM JSON_TABLE(pRows, '$[*]' COLUMNS (
        TransactionIdentifier VARCHAR(100) PATH '$[0]', OrderID VARCHAR(20) PATH '$[1]', TransStatus VARCHAR(100) PATH '$[2]',
        TransportationCharge VARCHAR(30) PATH '$[3]', CurrencyIdFromUPS VARCHAR(20) PATH '$[4]',
        UserCurrencyId VARCHAR(20) PATH '$[5]', RatedPackageWeight VARCHAR(50) PATH '$[6]',
        JsonShipmentsResponse LONGTEXT PATH '$[7]', LabelImageFormat VARCHAR(20) PATH '$[8]',
        GraphicImage VARCHAR(500) PATH '$[9]', OrderNumber VARCHAR(100) PATH '$[10]', SuborderNumber VARCHAR(100) PATH '$[11]')) t;
END //

CREATE PROCEDURE USPUPSshipmentTracking(IN UPSshipmentTrackingTableType LONGTEXT)
BEGIN
    CALL InsertShipmentTrackings('UPS', UPSshipmentTrackingTableType);
END //

CREATE PROCEDURE DHLshipmentTrackings(IN DHLshipmentTrackingTableType LONGTEXT)
BEGIN
    CALL InsertShipmentTrackings('DHL', DHLshipmentTrackingTableType);
END //

-- 5. Fees -----------------------------------------------------------------------------------------

-- The suborder's items' custom and shipping fees and the suborder's transportation cost (0 when none).
CREATE PROCEDURE GetSuborderitemsfees(IN SuborderID INT)
BEGIN
    SELECT CAST(COALESCE((SELECT SUM(oi.CustomFee) FROM OrderItems oi WHERE oi.SuborderID = SuborderID), 0) AS DECIMAL(18,2)) AS TotalCustomFee,
           CAST(COALESCE((SELECT SUM(oi.ShippingFee) FROM OrderItems oi WHERE oi.SuborderID = SuborderID), 0) AS DECIMAL(18,2)) AS TotalShippingFee,
           CAST(COALESCE((SELECT SUM(s.SuborderTransportationCost) FROM Suborders s WHERE s.SuborderID = SuborderID), 0) AS DECIMAL(18,2)) AS TotalTransporationcost;
END //

-- The same for a whole order: all its items' fees and all its suborders' transportation costs.
CREATE PROCEDURE GetWSATotalTransporatationcost(IN OrderID INT)
BEGIN
    SELECT CAST(COALESCE((SELECT SUM(oi.CustomFee) FROM OrderItems oi WHERE oi.OrderID = OrderID), 0) AS DECIMAL(18,2)) AS TotalCustomFee,
           CAST(COALESCE((SELECT SUM(oi.ShippingFee) FROM OrderItems oi WHERE oi.OrderID = OrderID), 0) AS DECIMAL(18,2)) AS TotalShippingFee,
           CAST(COALESCE((SELECT SUM(s.SuborderTransportationCost) FROM Suborders s WHERE s.OrderID = OrderID), 0) AS DECIMAL(18,2)) AS TotalTransporationcost;
END //

-- 6. Notifications --------------------------------------------------------------------------------

-- Records a notification sent now (UTC) for the suborder. Returns its new ID.
CREATE PROCEDURE CreateOrderNotification(IN SuborderID INT, IN NotificationMessage TEXT, OUT ReturnValue INT)
BEGIN
    INSERT INTO OrderNotifications (SuborderID, NotificationMessage, NotificationSentUTC)
    VALUES (SuborderID, NotificationMessage, UTC_TIMESTAMP());
    SET ReturnValue = LAST_INSERT_ID();
END //

CREATE PROCEDURE GetOrderNotificationsBySuborderID(IN SuborderID INT)
BEGIN
    SELECT n.OrderNotificationID, n.NotificationMessage, n.NotificationSentUTC
    FROM OrderNotifications n WHERE n.SuborderID = SuborderID
    ORDER BY n.NotificationSentUTC, n.OrderNotificationID;
END //

-- Suborders not yet delivered that have a delivery date, of orders not deleted, of CustomerID when
-- given, else of LoggedInCustomerID and its child shops; nearest delivery date first, one page
-- (PageIndex from 1). DaysToNotificationAlarm: days from today (UTC) to the delivery date;
-- OrderNotificationID: the suborder's latest notification, NULL when none was sent.
CREATE PROCEDURE GetOrderNotificationsAlarms(IN PageSize INT, IN PageIndex INT, IN LoggedInCustomerID INT, IN CustomerID INT)
BEGIN
    DECLARE vOffset INT DEFAULT (GREATEST(COALESCE(PageIndex, 1), 1) - 1) * COALESCE(PageSize, 20);
    DECLARE vSize INT DEFAULT COALESCE(PageSize, 20);
    SELECT s.SuborderID, o.OrderID, s.SuborderNumber, s.DeliveryDate, COALESCE(u.UserName, '') AS UserName,
           o.CompanyName, ic.CountryName AS InvoiceCountryName, dc.CountryName AS DeliveryCountryName,
           o.CustomerID, c.Name AS CustomerName, CAST(DATEDIFF(s.DeliveryDate, UTC_DATE()) AS SIGNED) AS DaysToNotificationAlarm,
           (SELECT n.OrderNotificationID FROM OrderNotifications n WHERE n.SuborderID = s.SuborderID
            ORDER BY n.OrderNotificationID DESC LIMIT 1) AS OrderNotificationID,
           COUNT(*) OVER () AS TotalItemsCount
    FROM Suborders s
    JOIN Orders o ON o.OrderID = s.OrderID
    LEFT JOIN Customers c ON c.CustomerID = o.CustomerID
    LEFT JOIN Users u ON u.UserID = o.UserID
    LEFT JOIN Countries ic ON ic.CountryID = o.InvoiceCountryID
    LEFT JOIN Countries dc ON dc.CountryID = o.DeliveryCountryID
    WHERE o.isDeleted = 0 AND s.DeliveryDate IS NOT NULL AND s.DeliveryStatus <> 'Delivered'
      AND (CASE WHEN CustomerID IS NOT NULL THEN o.CustomerID = CustomerID
                ELSE o.CustomerID = LoggedInCustomerID OR c.ParentCustomerID = LoggedInCustomerID END)
    ORDER BY s.DeliveryDate, s.SuborderID
    LIMIT vSize OFFSET vOffset;
END //

-- 7. Pickup and summary ---------------------------------------------------------------------------

-- Of the order's items (only those in IDsTableParameter when given): how many, and how many are
-- picked up at the warehouse.
CREATE PROCEDURE CheckPickupatWarehouseItems(IN OrderID INT, IN IDsTableParameter LONGTEXT)
BEGIN
    SELECT COUNT(*) AS ItemCount, CAST(COALESCE(SUM(oi.isPickupAtWarehouse), 0) AS SIGNED) AS PickupatWarehouseCount
    FROM OrderItems oi
    WHERE oi.OrderID = OrderID
      AND (IDsTableParameter IS NULL OR oi.OrderItemID IN
           (SELECT ids.ID FROM JSON_TABLE(IDsTableParameter, '$[*]' COLUMNS (ID INT PATH '$[0]')) ids));
END //

-- Orders not deleted, of CustomerID when given (with IncludeChildShopOrders = 1 also of its child
-- shops), placed from/to the dates when given, of OrderID when given; newest first. The columns are
-- read by position (Orders.Operations.cs) and none may be NULL. OrderStatus: the status name in LanguageCode.
CREATE PROCEDURE GetOrderSummary(IN LanguageCode VARCHAR(10), IN CustomerID INT, IN IncludeChildShopOrders BOOLEAN,
    IN OrderPlacedFromDate DATETIME, IN OrderPlacedToDate DATETIME, IN OrderID INT)
BEGIN
    SELECT o.OrderID, o.OrderCreationDate, o.OrderIdManual, o.OrderStatusID, o.OrderStatusDate, o.CustomerID,
           COALESCE(o.UserID, 0) AS UserID, COALESCE(o.UserCompanyName, '') AS UserCompanyName,
           COALESCE(os.Code, '') AS OrderStatusCode, COALESCE(u.UserName, '') AS UserName,
           COALESCE(o.UserDepartment, '') AS UserDepartment, COALESCE(o.CompanyName, '') AS CompanyName,
           COALESCE(o.ShopDetailsName, '') AS ShopDetailsName, COALESCE(c.Name, '') AS CustomerName,
           COALESCE(c.CompanyName, '') AS CustomerCompanyName, COALESCE(c.ContactNumber, '') AS CustomerContactNumber,
           COALESCE(c.ContactEmail, '') AS CustomerContactEmail, COALESCE(c.DomainName, '') AS domainName,
           COALESCE(c.ContactPerson, '') AS CustomerContactPerson, COALESCE(u.Email, o.Email, '') AS UserEmail,
           COALESCE(u.PhoneNumber, o.PhoneNumber, '') AS UserPhoneNumber,
           (SELECT COUNT(*) FROM OrderItems oi WHERE oi.OrderID = o.OrderID) AS TotalItemsCount,
           COALESCE((SELECT t.PropertyValue FROM Translations t JOIN Languages l ON l.LanguageID = t.LanguageID
                     WHERE t.ObjectType = 'OrderStatuses' AND t.PropertyName = 'Name' AND t.ObjectID = o.OrderStatusID
                       AND l.LanguageCode = LanguageCode LIMIT 1), os.Name, '') AS OrderStatus
    FROM Orders o
    LEFT JOIN OrderStatuses os ON os.OrderStatusID = o.OrderStatusID
    LEFT JOIN Customers c ON c.CustomerID = o.CustomerID
    LEFT JOIN Users u ON u.UserID = o.UserID
    WHERE o.isDeleted = 0
      AND (CustomerID IS NULL OR o.CustomerID = CustomerID
           OR (COALESCE(IncludeChildShopOrders, 0) = 1 AND c.ParentCustomerID = CustomerID))
      AND (OrderPlacedFromDate IS NULL OR DATE(o.OrderCreationDate) >= DATE(OrderPlacedFromDate))
      AND (OrderPlacedToDate IS NULL OR DATE(o.OrderCreationDate) <= DATE(OrderPlacedToDate))
      AND (OrderID IS NULL OR o.OrderID = OrderID)
    ORDER BY o.OrderCreationDate DESC, o.OrderID DESC;
END //

-- 8. Details and uploads --------------------------------------------------------------------------

-- One row per item of the orders not deleted, of CustomerID / OrderID when given, placed from/to the
-- dates when given. ProductName: the product's name in LanguageCode, else the name it was ordered as.
CREATE PROCEDURE GetOrderDetails(IN LanguageCode VARCHAR(10), IN CustomerID INT, IN OrderID INT,
    IN OrderPlacedFromDate DATETIME, IN OrderPlacedToDate DATETIME)
BEGIN
    SELECT o.OrderID, o.OrderIdManual, o.OrderCreationDate, os.Code AS OrderStatusCode, os.Name AS OrderStatus,
           o.CustomerID, c.Name AS CustomerName, o.UserID, u.UserName, o.Purchaseorderno,
           oi.OrderItemID, oi.SuborderID, s.SuborderNumber, oi.ProductID, p.ProductIdManual,
           COALESCE((SELECT t.PropertyValue FROM Translations t JOIN Languages l ON l.LanguageID = t.LanguageID
                     WHERE t.ObjectType = 'Products' AND t.PropertyName = 'ProductName' AND t.ObjectID = oi.ProductID
                       AND l.LanguageCode = LanguageCode LIMIT 1), oi.ItemName) AS ProductName,
           oi.Quantity, oi.UnitPrice, CAST(oi.ProductPriceAmount + oi.PrintPriceAmount AS DECIMAL(18,2)) AS ItemAmount,
           oi.DeliveryDate, o.DeliveryRecipient, o.DeliveryAddress, o.DeliveryCity, o.DeliveryPostalCode,
           dc.CountryName AS DeliveryCountryName
    FROM Orders o
    JOIN OrderItems oi ON oi.OrderID = o.OrderID
    LEFT JOIN Suborders s ON s.SuborderID = oi.SuborderID
    LEFT JOIN OrderStatuses os ON os.OrderStatusID = o.OrderStatusID
    LEFT JOIN Customers c ON c.CustomerID = o.CustomerID
    LEFT JOIN Users u ON u.UserID = o.UserID
    LEFT JOIN Products p ON p.ProductID = oi.ProductID
    LEFT JOIN Countries dc ON dc.CountryID = o.DeliveryCountryID
    WHERE o.isDeleted = 0
      AND (CustomerID IS NULL OR o.CustomerID = CustomerID)
      AND (OrderID IS NULL OR o.OrderID = OrderID)
      AND (OrderPlacedFromDate IS NULL OR DATE(o.OrderCreationDate) >= DATE(OrderPlacedFromDate))
      AND (OrderPlacedToDate IS NULL OR DATE(o.OrderCreationDate) <= DATE(OrderPlacedToDate))
    ORDER BY o.OrderID, oi.OrderItemID;
END //

-- What the warehouse needs to send the order: one row per item with the delivery address, its
-- suborder's delivery and the suborder's latest shipment booking.
CREATE PROCEDURE GetOrderFulFillment_New(IN OrderID INT)
BEGIN
    SELECT o.OrderID, o.OrderIdManual, o.OrderCreationDate, o.Purchaseorderno, o.DeliveryRecipient, o.DeliveryAddress,
           o.DeliveryCity, o.DeliveryPostalCode, dc.CountryName AS DeliveryCountryName, o.DeliveryPhoneNumber,
           o.DeliveryEmail, oi.OrderItemID, s.SuborderNumber, p.ProductIdManual AS ItemCode, oi.ItemName, oi.Quantity,
           oi.DeliveryDate, s.DeliveryStatus,
           (SELECT st.TransactionIdentifier FROM ShipmentTrackings st
            WHERE st.OrderID = o.OrderID AND st.SuborderNumber = s.SuborderNumber
            ORDER BY st.ShipmentTrackingID DESC LIMIT 1) AS TransactionIdentifier
    FROM Orders o
    JOIN OrderItems oi ON oi.OrderID = o.OrderID
    LEFT JOIN Suborders s ON s.SuborderID = oi.SuborderID
    LEFT JOIN Products p ON p.ProductID = oi.ProductID
    LEFT JOIN Countries dc ON dc.CountryID = o.DeliveryCountryID
    WHERE o.OrderID = OrderID
    ORDER BY oi.OrderItemID;
END //

-- The order's digital items with their codes.
CREATE PROCEDURE GetOrderDigitalProducts(IN OrderID INT)
BEGIN
    SELECT oi.OrderID, oi.OrderItemID, oi.ProductID, p.ProductIdManual AS ItemCode, oi.ItemName, oi.Quantity,
           oi.UnitPrice, oi.DigitalCode
    FROM OrderItems oi
    LEFT JOIN Products p ON p.ProductID = oi.ProductID
    WHERE oi.OrderID = OrderID AND oi.isDigitalProduct = 1
    ORDER BY oi.OrderItemID;
END //

-- Records an uploaded fulfillment order file.
CREATE PROCEDURE GetTrackUploaddetails(IN CompanyName VARCHAR(200), IN UserID INT, IN UserName VARCHAR(200),
    IN FileName VARCHAR(255), IN Filepath VARCHAR(500))
BEGIN
    INSERT INTO OrderUploads (CompanyName, UserID, UserName, FileName, Filepath)
    VALUES (CompanyName, UserID, UserName, FileName, Filepath);
END //

-- Stores one line of an uploaded file; returns its new ID.
CREATE PROCEDURE InsertOrderUploadRequestdetails(IN Trn_Id VARCHAR(100), IN ProductId INT, IN CategoryID INT,
    IN CustomerID INT, IN OrderNo VARCHAR(100), IN RequestNo VARCHAR(100), IN PurchaseOrderNumber VARCHAR(100),
    IN Email VARCHAR(200), IN Mobile VARCHAR(50), IN AddressFullName VARCHAR(200), IN AddressContactNo VARCHAR(50),
    IN Address1 VARCHAR(200), IN Address2 VARCHAR(200), IN Add3 VARCHAR(200), IN Landmark VARCHAR(200),
    IN City VARCHAR(100), IN State VARCHAR(100), IN Pincode VARCHAR(20), IN TNI VARCHAR(100), IN ItemCode VARCHAR(100),
    IN ItemName VARCHAR(200), IN Quantity INT, IN UnitNetPrice DECIMAL(18,2), IN UnitNetShippingPrice DECIMAL(18,2),
    IN Po_Amt DECIMAL(18,2), IN Cust_Shp DECIMAL(18,2), IN UnitMaxRetailPrice DECIMAL(18,2),
    IN TotalRetailPriceIncludingTaxes DECIMAL(18,2), IN Cust_Price DECIMAL(18,2), IN OrderDate DATETIME,
    IN UserID INT, IN BatchNo INT)
BEGIN
    INSERT INTO OrderUploadRequests (Trn_Id, ProductId, CategoryID, CustomerID, OrderNo, RequestNo, PurchaseOrderNumber,
        Email, Mobile, AddressFullName, AddressContactNo, Address1, Address2, Add3, Landmark, City, State, Pincode, TNI,
        ItemCode, ItemName, Quantity, UnitNetPrice, UnitNetShippingPrice, Po_Amt, Cust_Shp, UnitMaxRetailPrice,
        TotalRetailPriceIncludingTaxes, Cust_Price, OrderDate, UserID, BatchNo)
    VALUES (Trn_Id, ProductId, CategoryID, CustomerID, OrderNo, RequestNo, PurchaseOrderNumber,
        Email, Mobile, AddressFullName, AddressContactNo, Address1, Address2, Add3, Landmark, City, State, Pincode, TNI,
        ItemCode, ItemName, Quantity, UnitNetPrice, UnitNetShippingPrice, Po_Amt, Cust_Shp, UnitMaxRetailPrice,
        TotalRetailPriceIncludingTaxes, Cust_Price, OrderDate, UserID, BatchNo);
    SELECT LAST_INSERT_ID() AS ID;
END //

-- The next batch number: one more than the highest stored.
CREATE PROCEDURE GetBatchNo()
BEGIN
    SELECT COALESCE(MAX(r.BatchNo), 0) + 1 AS BatchNo FROM OrderUploadRequests r;
END //

-- 9. Reports --------------------------------------------------------------------------------------
-- Filters: each one given narrows the rows (names compared whole): DomainName the customer's domain,
-- ClientName the customer's name, UserName the user's name, CampaignID the order's (or user's) campaign,
-- FromDate/ToDate the order date. Only orders not deleted count.

-- One row per ordered item.
CREATE PROCEDURE GetUserCampaignOrderDetails(IN FromDate DATE, IN ToDate DATE, IN CampaignID INT,
    IN DomainName VARCHAR(200), IN UserName VARCHAR(200), IN ClientName VARCHAR(200))
BEGIN
    SELECT o.OrderID, o.OrderIdManual, o.OrderCreationDate AS OrderDate, o.CampaignId, cp.CampaignName,
           c.Name AS ClientName, c.DomainName, o.UserID, u.UserName, oi.OrderItemID, oi.ItemName, oi.Quantity,
           CAST(oi.ProductPriceAmount + oi.PrintPriceAmount AS DECIMAL(18,2)) AS Amount
    FROM Orders o
    JOIN OrderItems oi ON oi.OrderID = o.OrderID
    LEFT JOIN Campaigns cp ON cp.CampaignId = o.CampaignId
    LEFT JOIN Customers c ON c.CustomerID = o.CustomerID
    LEFT JOIN Users u ON u.UserID = o.UserID
    WHERE o.isDeleted = 0
      AND (FromDate IS NULL OR DATE(o.OrderCreationDate) >= FromDate)
      AND (ToDate IS NULL OR DATE(o.OrderCreationDate) <= ToDate)
      AND (CampaignID IS NULL OR o.CampaignId = CampaignID)
      AND (DomainName IS NULL OR c.DomainName = DomainName)
      AND (UserName IS NULL OR u.UserName = UserName)
      AND (ClientName IS NULL OR c.Name = ClientName)
    ORDER BY o.OrderID, oi.OrderItemID;
END //

-- One row per user who ordered: orders, items, amount and last order date.
CREATE PROCEDURE GetUserActivityDetails(IN FromDate DATE, IN ToDate DATE, IN CampaignID INT,
    IN DomainName VARCHAR(200), IN UserName VARCHAR(200), IN ClientName VARCHAR(200), IN UserID INT)
BEGIN
    SELECT u.UserID, u.UserName, c.Name AS ClientName, c.DomainName, COUNT(DISTINCT o.OrderID) AS OrderCount,
           CAST(COALESCE(SUM(oi.Quantity), 0) AS SIGNED) AS ItemCount,
           CAST(COALESCE(SUM(oi.ProductPriceAmount + oi.PrintPriceAmount), 0) AS DECIMAL(18,2)) AS TotalAmount,
           MAX(o.OrderCreationDate) AS LastOrderDate
    FROM Orders o
    JOIN Users u ON u.UserID = o.UserID
    LEFT JOIN OrderItems oi ON oi.OrderID = o.OrderID
    LEFT JOIN Customers c ON c.CustomerID = o.CustomerID
    WHERE o.isDeleted = 0
      AND (FromDate IS NULL OR DATE(o.OrderCreationDate) >= FromDate)
      AND (ToDate IS NULL OR DATE(o.OrderCreationDate) <= ToDate)
      AND (CampaignID IS NULL OR o.CampaignId = CampaignID)
      AND (DomainName IS NULL OR c.DomainName = DomainName)
      AND (UserName IS NULL OR u.UserName = UserName)
      AND (ClientName IS NULL OR c.Name = ClientName)
      AND (UserID IS NULL OR o.UserID = UserID)
    GROUP BY u.UserID, u.UserName, c.Name, c.DomainName
    ORDER BY u.UserID;
END //

-- One row per user of a campaign (Users.CampaignId): the user's reward points and what the user's
-- orders in that campaign came to.
CREATE PROCEDURE GetUserCampaignReport(IN FromDate DATE, IN ToDate DATE, IN CampaignID INT,
    IN DomainName VARCHAR(200), IN UserName VARCHAR(200), IN ClientName VARCHAR(200), IN UserID INT)
BEGIN
    SELECT cp.CampaignId, cp.CampaignName, c.Name AS ClientName, c.DomainName, u.UserID, u.UserName,
           u.InitialReward, u.RewardPoints, COUNT(DISTINCT o.OrderID) AS OrderCount,
           CAST(COALESCE(SUM(oi.ProductPriceAmount + oi.PrintPriceAmount), 0) AS DECIMAL(18,2)) AS UsedAmount
    FROM Users u
    JOIN Campaigns cp ON cp.CampaignId = u.CampaignId
    LEFT JOIN Customers c ON c.CustomerID = cp.CustomerID
    LEFT JOIN Orders o ON o.UserID = u.UserID AND o.CampaignId = cp.CampaignId AND o.isDeleted = 0
        AND (FromDate IS NULL OR DATE(o.OrderCreationDate) >= FromDate)
        AND (ToDate IS NULL OR DATE(o.OrderCreationDate) <= ToDate)
    LEFT JOIN OrderItems oi ON oi.OrderID = o.OrderID
    WHERE u.isDeleted = 0
      AND (CampaignID IS NULL OR cp.CampaignId = CampaignID)
      AND (DomainName IS NULL OR c.DomainName = DomainName)
      AND (UserName IS NULL OR u.UserName = UserName)
      AND (ClientName IS NULL OR c.Name = ClientName)
      AND (UserID IS NULL OR u.UserID = UserID)
    GROUP BY cp.CampaignId, cp.CampaignName, c.Name, c.DomainName, u.UserID, u.UserName, u.InitialReward, u.RewardPoints
    ORDER BY cp.CampaignId, u.UserID;
END //

-- One row per campaign: its budget, what its orders came to, and what is left.
CREATE PROCEDURE GetBudgetReport(IN CampaignID INT, IN DomainName VARCHAR(200))
BEGIN
    SELECT cp.CampaignId, cp.CampaignName, c.Name AS ClientName, c.DomainName, cp.Budget,
           CAST(COALESCE(SUM(o.OrderAmount), 0) AS DECIMAL(18,2)) AS UsedAmount,
           CAST(cp.Budget - COALESCE(SUM(o.OrderAmount), 0) AS DECIMAL(18,2)) AS RemainingAmount
    FROM Campaigns cp
    LEFT JOIN Customers c ON c.CustomerID = cp.CustomerID
    LEFT JOIN Orders o ON o.CampaignId = cp.CampaignId AND o.isDeleted = 0
    WHERE cp.isDeleted = 0
      AND (CampaignID IS NULL OR cp.CampaignId = CampaignID)
      AND (DomainName IS NULL OR c.DomainName = DomainName)
    GROUP BY cp.CampaignId, cp.CampaignName, c.Name, c.DomainName, cp.Budget
    ORDER BY cp.CampaignId;
END //

-- One row per campaign: its users, the users who ordered, its orders, items and amount.
CREATE PROCEDURE GetCampaignUsageReport(IN CampaignID INT, IN DomainName VARCHAR(200))
BEGIN
    SELECT cp.CampaignId, cp.CampaignName, c.Name AS ClientName, c.DomainName,
           (SELECT COUNT(*) FROM Users u WHERE u.CampaignId = cp.CampaignId AND u.isDeleted = 0) AS CampaignUsers,
           COUNT(DISTINCT o.UserID) AS OrderingUsers, COUNT(DISTINCT o.OrderID) AS OrderCount,
           CAST(COALESCE(SUM(oi.Quantity), 0) AS SIGNED) AS ItemCount,
           CAST(COALESCE(SUM(oi.ProductPriceAmount + oi.PrintPriceAmount), 0) AS DECIMAL(18,2)) AS UsedAmount
    FROM Campaigns cp
    LEFT JOIN Customers c ON c.CustomerID = cp.CustomerID
    LEFT JOIN Orders o ON o.CampaignId = cp.CampaignId AND o.isDeleted = 0
    LEFT JOIN OrderItems oi ON oi.OrderID = o.OrderID
    WHERE cp.isDeleted = 0
      AND (CampaignID IS NULL OR cp.CampaignId = CampaignID)
      AND (DomainName IS NULL OR c.DomainName = DomainName)
    GROUP BY cp.CampaignId, cp.CampaignName, c.Name, c.DomainName
    ORDER BY cp.CampaignId;
END //

-- One row per user not deleted (created from/to the dates when given; CampaignID: the user's
-- campaign) with the user's orders.
CREATE PROCEDURE GetUserManagementReport(IN FromDate DATE, IN ToDate DATE, IN CampaignID INT,
    IN DomainName VARCHAR(200), IN ClientName VARCHAR(200), IN UserName VARCHAR(200))
BEGIN
    SELECT u.UserID, u.UserName, u.FirstName, u.LastName, u.Email, c.Name AS ClientName, c.DomainName,
           cp.CampaignName, u.CreatedDate AS UserCreatedDate, u.LastActivityDate,
           COUNT(o.OrderID) AS OrderCount, MAX(o.OrderCreationDate) AS LastOrderDate
    FROM Users u
    LEFT JOIN Customers c ON c.CustomerID = u.CustomerID
    LEFT JOIN Campaigns cp ON cp.CampaignId = u.CampaignId
    LEFT JOIN Orders o ON o.UserID = u.UserID AND o.isDeleted = 0
    WHERE u.isDeleted = 0
      AND (FromDate IS NULL OR DATE(u.CreatedDate) >= FromDate)
      AND (ToDate IS NULL OR DATE(u.CreatedDate) <= ToDate)
      AND (CampaignID IS NULL OR u.CampaignId = CampaignID)
      AND (DomainName IS NULL OR c.DomainName = DomainName)
      AND (ClientName IS NULL OR c.Name = ClientName)
      AND (UserName IS NULL OR u.UserName = UserName)
    GROUP BY u.UserID, u.UserName, u.FirstName, u.LastName, u.Email, c.Name, c.DomainName, cp.CampaignName,
             u.CreatedDate, u.LastActivityDate
    ORDER BY u.UserID;
END //

-- One row per suborder (of DeliveryStatus when given) with its delivery and latest shipment booking.
CREATE PROCEDURE GetOrderFulfilment(IN FromDate DATE, IN ToDate DATE, IN DeliveryStatus VARCHAR(50))
BEGIN
    SELECT o.OrderID, o.OrderIdManual, o.OrderCreationDate AS OrderDate, c.Name AS ClientName, s.SuborderID,
           s.SuborderNumber, s.DeliveryDate, s.DeliveryStatus,
           (SELECT COUNT(*) FROM OrderItems oi WHERE oi.SuborderID = s.SuborderID) AS ItemCount,
           (SELECT st.TransactionIdentifier FROM ShipmentTrackings st
            WHERE st.OrderID = o.OrderID AND st.SuborderNumber = s.SuborderNumber
            ORDER BY st.ShipmentTrackingID DESC LIMIT 1) AS TransactionIdentifier
    FROM Suborders s
    JOIN Orders o ON o.OrderID = s.OrderID
    LEFT JOIN Customers c ON c.CustomerID = o.CustomerID
    WHERE o.isDeleted = 0
      AND (FromDate IS NULL OR DATE(o.OrderCreationDate) >= FromDate)
      AND (ToDate IS NULL OR DATE(o.OrderCreationDate) <= ToDate)
      AND (DeliveryStatus IS NULL OR s.DeliveryStatus = DeliveryStatus)
    ORDER BY o.OrderID, s.SuborderID;
END //

-- One row per item of order OrderNo (an OrderID; all orders when not given).
CREATE PROCEDURE GetActivityOrderDetails(IN OrderNo INT)
BEGIN
    SELECT o.OrderID, o.OrderIdManual, o.OrderCreationDate AS OrderDate, os.Name AS OrderStatus, cp.CampaignName,
           c.Name AS ClientName, u.UserName, oi.OrderItemID, oi.ItemName, oi.Quantity,
           CAST(oi.ProductPriceAmount + oi.PrintPriceAmount AS DECIMAL(18,2)) AS Amount, oi.DeliveryDate
    FROM Orders o
    JOIN OrderItems oi ON oi.OrderID = o.OrderID
    LEFT JOIN OrderStatuses os ON os.OrderStatusID = o.OrderStatusID
    LEFT JOIN Campaigns cp ON cp.CampaignId = o.CampaignId
    LEFT JOIN Customers c ON c.CustomerID = o.CustomerID
    LEFT JOIN Users u ON u.UserID = o.UserID
    WHERE o.isDeleted = 0 AND (OrderNo IS NULL OR o.OrderID = OrderNo)
    ORDER BY o.OrderID, oi.OrderItemID;
END //

-- Management figures per customer (webshop): users, orders, items, amount, last order.
CREATE PROCEDURE MisReport(IN DomainName VARCHAR(200))
BEGIN
    SELECT c.CustomerID, c.Name AS ClientName, c.DomainName, COALESCE(c.ContactEmail, c.Email) AS ContactEmail,
           (SELECT COUNT(*) FROM Users u WHERE u.CustomerID = c.CustomerID AND u.isDeleted = 0) AS UserCount,
           COUNT(DISTINCT o.OrderID) AS OrderCount, CAST(COALESCE(SUM(oi.Quantity), 0) AS SIGNED) AS ItemCount,
           CAST(COALESCE(SUM(oi.ProductPriceAmount + oi.PrintPriceAmount), 0) AS DECIMAL(18,2)) AS TotalAmount,
           MAX(o.OrderCreationDate) AS LastOrderDate
    FROM Customers c
    LEFT JOIN Orders o ON o.CustomerID = c.CustomerID AND o.isDeleted = 0
    LEFT JOIN OrderItems oi ON oi.OrderID = o.OrderID
    WHERE c.isDeleted = 0 AND (DomainName IS NULL OR c.DomainName = DomainName)
    GROUP BY c.CustomerID, c.Name, c.DomainName, c.ContactEmail, c.Email
    ORDER BY c.CustomerID;
END //

-- The figures of the customers of one domain, for the mail to its admin.
CREATE PROCEDURE MisReportMailToAdmin(IN DomainName VARCHAR(200))
BEGIN
    CALL MisReport(COALESCE(DomainName, ''));
END //

-- The figures of every customer.
CREATE PROCEDURE GetDetailsMisReport()
BEGIN
    CALL MisReport(NULL);
END //

DELIMITER ;
