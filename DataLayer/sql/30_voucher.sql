-- Voucher provider catalogue (CategoriesController GetCategoryList .. PushOrderDetails): the provider's
-- categories, brands, products and their links as imported, the voucher items of orders and the
-- provider's answers to them; plus the product procedures the product import uses (DataLayer.Products).
-- The imports insert one row per provider item on every run; `id` is the provider's id.

CREATE TABLE VoucherCategories (
    CategoryID INT AUTO_INCREMENT PRIMARY KEY,
    id INT NOT NULL DEFAULT 0,
    external_id INT NOT NULL DEFAULT 0,
    parent_external_id INT NOT NULL DEFAULT 0,
    name VARCHAR(200) NULL,
    url VARCHAR(500) NULL,
    description TEXT NULL,
    category_image VARCHAR(500) NULL,
    category_thumbnail VARCHAR(500) NULL,
    source VARCHAR(100) NULL,
    CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE VoucherBrands (
    BrandID INT AUTO_INCREMENT PRIMARY KEY,
    ID INT NOT NULL DEFAULT 0,
    brand_name VARCHAR(200) NULL,
    `type` VARCHAR(50) NULL,
    created VARCHAR(50) NULL,
    CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- ProductID: the shop product created for it (Products).
CREATE TABLE VoucherProducts (
    VoucherProductID INT AUTO_INCREMENT PRIMARY KEY,
    id INT NOT NULL DEFAULT 0,
    external_product_id VARCHAR(100) NULL,
    external_parent_product_id INT NOT NULL DEFAULT 0,
    category VARCHAR(200) NULL,
    sku VARCHAR(100) NULL,
    name VARCHAR(200) NULL,
    description TEXT NULL,
    `TYPE` VARCHAR(50) NULL,
    brandName VARCHAR(200) NULL,
    currency_code VARCHAR(10) NULL,
    currency_symbol VARCHAR(10) NULL,
    currency_numericCode VARCHAR(10) NULL,
    url VARCHAR(500) NULL,
    minPrice VARCHAR(50) NULL,
    maxPrice VARCHAR(50) NULL,
    thumbnail VARCHAR(500) NULL,
    mobile VARCHAR(500) NULL,
    base VARCHAR(500) NULL,
    small VARCHAR(500) NULL,
    expiry TEXT NULL,
    price VARCHAR(50) NULL,
    discount VARCHAR(50) NULL,
    gst VARCHAR(50) NULL,
    parent_brandName VARCHAR(200) NULL,
    ProductID INT NULL,
    CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    KEY IX_VoucherProducts_id (id)
);

CREATE TABLE VoucherBrandProductMapping (
    MappingId INT AUTO_INCREMENT PRIMARY KEY,
    id INT NOT NULL DEFAULT 0,
    brand_id VARCHAR(50) NULL,
    product_id VARCHAR(50) NULL,
    created VARCHAR(50) NULL,
    KEY IX_VoucherBrandProductMapping_brand (brand_id)
);

CREATE TABLE VoucherCategoryProductMapping (
    MappingId INT AUTO_INCREMENT PRIMARY KEY,
    id INT NOT NULL DEFAULT 0,
    category_id VARCHAR(50) NULL,
    product_id VARCHAR(50) NULL,
    created VARCHAR(50) NULL,
    KEY IX_VoucherCategoryProductMapping_category (category_id)
);

-- The voucher items of an order, one row per voucher request sent to the provider (PushOrderDetails).
CREATE TABLE VoucherOrderDetails (
    VoucherOrderDetailID INT AUTO_INCREMENT PRIMARY KEY,
    OrderId INT NOT NULL,
    ItemName VARCHAR(200) NULL,
    product_id VARCHAR(50) NULL,
    brandId VARCHAR(50) NULL,
    brand_name VARCHAR(200) NULL,
    `type` VARCHAR(50) NULL,
    category VARCHAR(200) NULL,
    voucher_type VARCHAR(50) NULL,
    quantity INT NOT NULL,
    denomination DECIMAL(18,2) NULL,
    discount DECIMAL(18,2) NULL,
    issuance_fee DECIMAL(18,2) NULL,
    total DECIMAL(18,2) NULL,
    validity VARCHAR(50) NULL,
    start_date DATETIME NOT NULL,
    issuance_date DATETIME NOT NULL,
    payment_status VARCHAR(50) NULL,
    payment_received VARCHAR(50) NULL,
    `STATUS` VARCHAR(50) NULL,
    `action` VARCHAR(50) NULL,
    authentication_type VARCHAR(50) NULL,
    kart_type VARCHAR(50) NULL,
    source VARCHAR(100) NULL,
    source_id VARCHAR(50) NULL,
    company_id VARCHAR(50) NULL,
    company_name VARCHAR(200) NULL,
    user_name VARCHAR(200) NULL,
    created_by VARCHAR(50) NULL,
    created_by_name VARCHAR(200) NULL,
    mobile_number VARCHAR(50) NULL,
    email VARCHAR(200) NULL,
    KEY IX_VoucherOrderDetails_Order (OrderId)
);

-- The provider's answer (Responses) to each voucher request (Request) sent for an order.
CREATE TABLE VoucherOrderResponses (
    VoucherOrderResponseID INT AUTO_INCREMENT PRIMARY KEY,
    OrderId INT NOT NULL,
    Responses LONGTEXT NULL,
    Request LONGTEXT NULL,
    CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    KEY IX_VoucherOrderResponses_Order (OrderId)
);

DELIMITER //

CREATE PROCEDURE InsertVoucher_Category(
    IN id INT,
    IN external_id INT,
    IN parent_external_id INT,
    IN url VARCHAR(500),
    IN name VARCHAR(200),
    IN description TEXT,
    IN category_image VARCHAR(500),
    IN category_thumbnail VARCHAR(500),
    IN source VARCHAR(100))
BEGIN
    INSERT INTO VoucherCategories (id, external_id, parent_external_id, url, name, description,
        category_image, category_thumbnail, source)
    VALUES (COALESCE(id, 0), COALESCE(external_id, 0), COALESCE(parent_external_id, 0), url, name, description,
        category_image, category_thumbnail, source);
END //

CREATE PROCEDURE InsertVoucher_Brand(
    IN id INT,
    IN brand_name VARCHAR(200),
    IN `type` VARCHAR(50),
    IN created VARCHAR(50))
BEGIN
    INSERT INTO VoucherBrands (ID, brand_name, `type`, created)
    VALUES (COALESCE(id, 0), brand_name, `type`, created);
END //

CREATE PROCEDURE InsertVoucher_Product(
    IN id INT,
    IN external_product_id VARCHAR(100),
    IN external_parent_product_id INT,
    IN category VARCHAR(200),
    IN sku VARCHAR(100),
    IN name VARCHAR(200),
    IN description TEXT,
    IN `TYPE` VARCHAR(50),
    IN brandName VARCHAR(200),
    IN currency_code VARCHAR(10),
    IN currency_symbol VARCHAR(10),
    IN url VARCHAR(500),
    IN minPrice VARCHAR(50),
    IN maxPrice VARCHAR(50),
    IN thumbnail VARCHAR(500),
    IN mobile VARCHAR(500),
    IN base VARCHAR(500),
    IN small VARCHAR(500),
    IN expiry TEXT,
    IN price VARCHAR(50),
    IN discount VARCHAR(50),
    IN gst VARCHAR(50),
    IN parent_brandName VARCHAR(200),
    IN ProductID INT)
BEGIN
    INSERT INTO VoucherProducts (id, external_product_id, external_parent_product_id, category, sku, name,
        description, `TYPE`, brandName, currency_code, currency_symbol, url, minPrice, maxPrice, thumbnail,
        mobile, base, small, expiry, price, discount, gst, parent_brandName, ProductID)
    VALUES (COALESCE(id, 0), external_product_id, COALESCE(external_parent_product_id, 0), category, sku, name,
        description, `TYPE`, brandName, currency_code, currency_symbol, url, minPrice, maxPrice, thumbnail,
        mobile, base, small, expiry, price, discount, gst, parent_brandName, ProductID);
END //

CREATE PROCEDURE InsertbrandproductMapping(
    IN id INT,
    IN brand_id VARCHAR(50),
    IN product_id VARCHAR(50),
    IN created VARCHAR(50))
BEGIN
    INSERT INTO VoucherBrandProductMapping (id, brand_id, product_id, created)
    VALUES (COALESCE(id, 0), brand_id, product_id, created);
END //

CREATE PROCEDURE InsertCategoryProductMapping(
    IN id INT,
    IN category_id VARCHAR(50),
    IN product_id VARCHAR(50),
    IN created VARCHAR(50))
BEGIN
    INSERT INTO VoucherCategoryProductMapping (id, category_id, product_id, created)
    VALUES (COALESCE(id, 0), category_id, product_id, created);
END //

-- category: the name of the parent category (by parent_external_id), NULL for a top category.
CREATE PROCEDURE GetVoucherCategoryList()
BEGIN
    SELECT vc.CategoryID, vc.id, vc.external_id, vc.parent_external_id, vc.name, vc.url, vc.description,
        vc.category_image, vc.category_thumbnail, vc.source,
        (SELECT MIN(pc.name) FROM VoucherCategories pc
         WHERE vc.parent_external_id <> 0 AND pc.external_id = vc.parent_external_id) AS category
    FROM VoucherCategories vc
    ORDER BY vc.CategoryID;
END //

CREATE PROCEDURE GetBrandCategoryList()
BEGIN
    SELECT vb.BrandID, vb.ID, vb.brand_name, vb.`type`, vb.created, vb.CreatedOn
    FROM VoucherBrands vb
    ORDER BY vb.BrandID;
END //

CREATE PROCEDURE GetVoucherProductList()
BEGIN
    SELECT vp.id, vp.external_product_id, vp.external_parent_product_id, vp.category, vp.sku, vp.name,
        vp.description, vp.`TYPE`, vp.brandName, vp.currency_code, vp.currency_symbol, vp.currency_numericCode,
        vp.url, vp.minPrice, vp.maxPrice, vp.thumbnail, vp.mobile, vp.base, vp.small, vp.expiry
    FROM VoucherProducts vp
    ORDER BY vp.VoucherProductID;
END //

-- The imported products linked to the provider category category_id (every link when NULL).
CREATE PROCEDURE GetProductCategoryList(IN category_id VARCHAR(50))
BEGIN
    SELECT vp.id, vp.external_product_id, vp.external_parent_product_id, vp.category, vp.sku, vp.name,
        vp.description, vp.`TYPE`, vp.brandName, vp.currency_code, vp.currency_symbol, vp.currency_numericCode,
        vp.url, vp.minPrice, vp.maxPrice, vp.thumbnail, vp.mobile, vp.base, vp.small, vp.expiry, m.MappingId
    FROM VoucherCategoryProductMapping m
    JOIN VoucherProducts vp ON CAST(vp.id AS CHAR) = m.product_id
    WHERE category_id IS NULL OR m.category_id = category_id
    ORDER BY m.MappingId, vp.VoucherProductID;
END //

-- The imported products linked to the provider brand Brand_id (every link when NULL).
CREATE PROCEDURE GetBrandProductMappingList(IN Brand_id VARCHAR(50))
BEGIN
    SELECT vp.id, vp.external_product_id, vp.external_parent_product_id, vp.category, vp.sku, vp.name,
        vp.description, vp.`TYPE`, vp.brandName, vp.currency_code, vp.currency_symbol, vp.currency_numericCode,
        vp.url, vp.minPrice, vp.maxPrice, vp.thumbnail, vp.mobile, vp.base, vp.small, vp.expiry, m.MappingId
    FROM VoucherBrandProductMapping m
    JOIN VoucherProducts vp ON CAST(vp.id AS CHAR) = m.product_id
    WHERE Brand_id IS NULL OR m.brand_id = Brand_id
    ORDER BY m.MappingId, vp.VoucherProductID;
END //

CREATE PROCEDURE GetOrderedDetails(IN OrderId INT)
BEGIN
    SELECT d.ItemName, d.product_id, d.brandId, d.brand_name, d.`type`, d.category, d.voucher_type, d.quantity,
        d.denomination, d.discount, d.issuance_fee, d.total, d.validity, d.start_date, d.issuance_date,
        d.payment_status, d.payment_received, d.`STATUS`, d.`action`, d.authentication_type, d.kart_type,
        d.source, d.source_id, d.company_id, d.company_name, d.user_name, d.created_by, d.created_by_name,
        d.mobile_number, d.email
    FROM VoucherOrderDetails d
    WHERE d.OrderId = OrderId
    ORDER BY d.VoucherOrderDetailID;
END //

CREATE PROCEDURE InsertOrderResponse(
    IN OrderId INT,
    IN Responses LONGTEXT,
    IN Request LONGTEXT)
BEGIN
    INSERT INTO VoucherOrderResponses (OrderId, Responses, Request)
    VALUES (OrderId, Responses, Request);
END //

-- The ID named Name: Key C a currency code, U a product unit, UI a user of the customer whose ID is
-- Name, CI a category of customer CustomerID (its own or shown on its webshop) by its name. 0 if none.
CREATE PROCEDURE GetIdforValues(
    IN Name VARCHAR(200),
    IN `Key` VARCHAR(10),
    IN CustomerID INT,
    OUT ReturnValue INT)
BEGIN
    SET ReturnValue = CASE `Key`
        WHEN 'C' THEN (SELECT MIN(cu.CurrencyID) FROM Currencies cu WHERE cu.Code = Name)
        WHEN 'U' THEN (SELECT MIN(pu.ProductUnitID) FROM ProductUnits pu WHERE pu.Name = Name)
        WHEN 'UI' THEN (SELECT MIN(u.UserID) FROM Users u
                        WHERE u.CustomerID = CAST(Name AS SIGNED) AND u.isDeleted = 0)
        WHEN 'CI' THEN (SELECT MIN(ca.CategoryID) FROM Categories ca
                        JOIN Translations t ON t.ObjectType = 'Categories' AND t.ObjectID = ca.CategoryID
                            AND t.PropertyName = 'CategoryName'
                        WHERE t.PropertyValue = Name AND ca.isDeleted = 0
                            AND (ca.CustomerID = CustomerID OR EXISTS (SELECT 1 FROM CustomerCategories cc
                                 WHERE cc.CategoryID = ca.CategoryID AND cc.CustomerID = CustomerID)))
    END;
    SET ReturnValue = COALESCE(ReturnValue, 0);
END //

-- The next manual product number: one more than the highest numeric ProductIdManual.
CREATE PROCEDURE GetProductIDManual()
BEGIN
    SELECT CAST(COALESCE(MAX(CASE WHEN p.ProductIdManual REGEXP '^[0-9]+$'
                                  THEN CAST(p.ProductIdManual AS UNSIGNED) END), 0) + 1 AS CHAR) AS ProductIdManual
    FROM Products p;
END //

CREATE PROCEDURE GetProductID(IN ProductIdManual VARCHAR(100))
BEGIN
    SELECT MIN(p.ProductID) AS ProductID FROM Products p WHERE p.ProductIdManual = ProductIdManual;
END //

-- A product with its texts (Translations, by language code), price steps and customers: a row of
-- ProductCustomersTableParameter with a CategoryID links the product to that category of the customer,
-- one without makes the product one of the customer's products.
CREATE PROCEDURE CreateProduct(
    IN SupplierID INT,
    IN ProductIdManual VARCHAR(100),
    IN UndersupplierProductID VARCHAR(100),
    IN VisibleOnLinkNetwork BOOLEAN,
    IN MinimumOrder INT,
    IN CurrencyID INT,
    IN ProductUnitID INT,
    IN MRP DECIMAL(18,2),
    IN HSCode VARCHAR(50),
    IN CountryOfOrigin VARCHAR(100),
    IN ImageName VARCHAR(255),
    IN CreatedByUserID INT,
    IN CreatedByCustomerID INT,
    IN isDeleted BOOLEAN,
    IN TranslationsTableParameter LONGTEXT,
    IN ProductPricesTableParameter LONGTEXT,
    IN ProductCustomersTableParameter LONGTEXT,
    OUT ProductID INT)
BEGIN
    INSERT INTO Products (ProductIdManual, SupplierID, UndersupplierProductID, VisibleOnLinkNetwork, MinimumOrder,
        CurrencyID, ProductUnitID, MRP, HSCode, CountryOfOrigin, ImageName, CreatedByUserID, CreatedByCustomerID,
        isDeleted)
    VALUES (ProductIdManual, SupplierID, UndersupplierProductID, COALESCE(VisibleOnLinkNetwork, 1), MinimumOrder,
        CurrencyID, ProductUnitID, MRP, HSCode, CountryOfOrigin, ImageName, CreatedByUserID, CreatedByCustomerID,
        COALESCE(isDeleted, 0));
    SET ProductID = LAST_INSERT_ID();

    INSERT INTO Translations (LanguageID, ObjectID, ObjectType, PropertyName, PropertyValue)
    SELECT l.LanguageID, ProductID, 'Products', j.PropertyName, j.PropertyValue
    FROM JSON_TABLE(COALESCE(TranslationsTableParameter, '[]'), '$[*]' COLUMNS (
        LanguageCode VARCHAR(10) PATH '$[0]',
        PropertyName VARCHAR(100) PATH '$[1]',
        PropertyValue TEXT PATH '$[2]')) j
    JOIN Languages l ON l.LanguageCode = j.LanguageCode;

    INSERT INTO ProductPrices (ProductID, MinimumQuantity, MaximumQuantity, Price, isFixedPrice)
    SELECT ProductID, j.MinimumQuantity, j.MaximumQuantity, j.Price, j.isFixedPrice
    FROM JSON_TABLE(COALESCE(ProductPricesTableParameter, '[]'), '$[*]' COLUMNS (
        MinimumQuantity INT PATH '$[0]',
        MaximumQuantity INT PATH '$[1]',
        Price DECIMAL(18,2) PATH '$[2]',
        isFixedPrice INT PATH '$[3]')) j;

    INSERT INTO ProductCategories (ProductID, CategoryID, CustomerID)
    SELECT ProductID, j.CategoryID, j.CustomerID
    FROM JSON_TABLE(COALESCE(ProductCustomersTableParameter, '[]'), '$[*]' COLUMNS (
        CustomerID INT PATH '$[0]',
        CategoryID INT PATH '$[1]')) j
    WHERE j.CategoryID IS NOT NULL;

    INSERT INTO ProductCustomers (ProductID, CustomerID)
    SELECT DISTINCT ProductID, j.CustomerID
    FROM JSON_TABLE(COALESCE(ProductCustomersTableParameter, '[]'), '$[*]' COLUMNS (
        CustomerID INT PATH '$[0]',
        CategoryID INT PATH '$[1]')) j
    WHERE j.CategoryID IS NULL;
END //

DELIMITER ;
