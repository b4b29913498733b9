-- Categories area (issues 4 and 5): its own tables and the procedures DataLayer.Categories calls.
-- Core tables (Categories, CustomerCategories, Translations, Products, ...) are in 01_core.sql.

-- Stock batches of a product (FilterBatchProducts counts batches instead of such products).
CREATE TABLE ProductBatches (
    ProductBatchID INT AUTO_INCREMENT PRIMARY KEY,
    ProductID INT NOT NULL,
    BatchNumber VARCHAR(50) NOT NULL
);

-- Tags of products (webshop category filter ProductTagIDs).
CREATE TABLE ProductTags (
    ProductID INT NOT NULL,
    ProductTagID INT NOT NULL,
    PRIMARY KEY (ProductID, ProductTagID)
);

-- Products of a campaign (webshop category filter CampaignId).
CREATE TABLE CampaignProducts (
    CampaignID INT NOT NULL,
    ProductID INT NOT NULL,
    PRIMARY KEY (CampaignID, ProductID)
);

CREATE TABLE PackingTypes (
    PackingTypeID INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(100) NOT NULL
);

CREATE TABLE GiftingDetails (
    GiftingDetailID INT AUTO_INCREMENT PRIMARY KEY,
    ShoppingCartID INT NULL,
    ReceiverName VARCHAR(200) NULL,
    ReceiverEmail VARCHAR(200) NULL,
    Message TEXT NULL,
    mobile VARCHAR(50) NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- The voucher amount a user may spend (whole rupees: the C# parses it as int).
CREATE TABLE UserVoucherPrices (
    UserID INT NOT NULL PRIMARY KEY,
    VoucherPrice INT NOT NULL
);

DELIMITER //

-- Name of a category in a language, else in English.
CREATE FUNCTION CategoryNameIn(pCategoryID INT, pLanguageCode VARCHAR(10)) RETURNS TEXT READS SQL DATA
    RETURN (SELECT t.PropertyValue FROM Translations t JOIN Languages l ON l.LanguageID = t.LanguageID
            WHERE t.ObjectType = 'Categories' AND t.ObjectID = pCategoryID AND t.PropertyName = 'CategoryName'
              AND l.LanguageCode IN (pLanguageCode, 'en')
            ORDER BY l.LanguageCode = pLanguageCode DESC LIMIT 1) //

-- Name of a product in a language, else in English.
CREATE FUNCTION ProductNameIn(pProductID INT, pLanguageCode VARCHAR(10)) RETURNS TEXT READS SQL DATA
    RETURN (SELECT t.PropertyValue FROM Translations t JOIN Languages l ON l.LanguageID = t.LanguageID
            WHERE t.ObjectType = 'Products' AND t.ObjectID = pProductID AND t.PropertyName = 'ProductName'
              AND l.LanguageCode IN (pLanguageCode, 'en')
            ORDER BY l.LanguageCode = pLanguageCode DESC LIMIT 1) //

-- Internal: fills tmp_catrows with the categories GetCategories / FetchCategoriesWithPagination /
-- GetCategoriesWithPagination return (columns as ProcessCategoriesDataSet reads them), and
-- tmp_closure (AncestorID, CategoryID, Depth) over their tree. The tree follows the customer's webshop
-- (CustomerCategories.ParentCategoryID) when a customer is given without customerCreatedCategories,
-- else Categories.ParentID.
CREATE PROCEDURE CategoriesFill(pDeleted BOOLEAN, pLanguageCode VARCHAR(10), pCustomerID INT, pCustomerCreated BOOLEAN,
    pExistsOnWebshopCustomerID INT, pChildCustomerID INT, pSupplierID INT, pProductsWithoutWebshop BOOLEAN,
    pProductsWithoutWebshopCustomerID INT, pFilterBatchProducts BOOLEAN, pName VARCHAR(200), pCategoryID INT)
BEGIN
    DECLARE lang VARCHAR(10) DEFAULT COALESCE(pLanguageCode, 'en');
    DECLARE webshopView BOOLEAN DEFAULT pCustomerID IS NOT NULL AND COALESCE(pCustomerCreated, 0) = 0;
    DECLARE noBatches BOOLEAN DEFAULT COALESCE(pFilterBatchProducts, 0) = 1;

    DROP TEMPORARY TABLE IF EXISTS tmp_catrows, tmp_keep, tmp_closure, tmp_links;
    CREATE TEMPORARY TABLE tmp_catrows (
        CategoryID INT PRIMARY KEY, CategoryName TEXT, ParentID INT, WebShopParentID INT, IconName VARCHAR(255),
        ImageName VARCHAR(255), CustomerID INT, ProductsMainCount INT, ProductsSubcategoriesCount INT,
        ProductsSubcategoriesBatchesCount INT, ExistsOnCustomerWebshop INT, SupplierID INT, SupplierCategoryID VARCHAR(100),
        isDeleted BOOLEAN, TreeParentID INT, IsRoot BOOLEAN, TotalItemsCount INT, Lvl INT, J LONGTEXT);

    INSERT INTO tmp_catrows (CategoryID, CategoryName, ParentID, WebShopParentID, IconName, ImageName, CustomerID,
        ExistsOnCustomerWebshop, SupplierID, SupplierCategoryID, isDeleted, TreeParentID)
    SELECT c.CategoryID, CategoryNameIn(c.CategoryID, lang), c.ParentID, cc.ParentCategoryID, c.IconName, c.ImageName, c.CustomerID,
        IF(pExistsOnWebshopCustomerID IS NULL, NULL,
           (SELECT COUNT(*) FROM CustomerCategories e WHERE e.CustomerID = pExistsOnWebshopCustomerID AND e.CategoryID = c.CategoryID)),
        c.SupplierID, c.SupplierCategoryID, c.isDeleted, IF(webshopView, cc.ParentCategoryID, c.ParentID)
    FROM Categories c
    LEFT JOIN CustomerCategories cc ON cc.CategoryID = c.CategoryID AND cc.CustomerID = pCustomerID
    WHERE (COALESCE(pDeleted, 0) = 1 OR c.isDeleted = 0)
      AND (NOT webshopView OR cc.CategoryID IS NOT NULL)
      AND (COALESCE(pCustomerCreated, 0) = 0 OR c.CustomerID = COALESCE(pCustomerID, c.CustomerID))
      AND (pChildCustomerID IS NULL OR EXISTS (SELECT 1 FROM CustomerCategories ch
                                               WHERE ch.CustomerID = pChildCustomerID AND ch.CategoryID = c.CategoryID))
      AND (pSupplierID IS NULL OR c.SupplierID = pSupplierID);

    -- Name: the categories whose name contains it, with their ancestors (so the tree reaches them).
    IF pName IS NOT NULL THEN
        CREATE TEMPORARY TABLE tmp_keep AS
            WITH RECURSIVE up AS (
                SELECT r.CategoryID, r.TreeParentID FROM tmp_catrows r WHERE r.CategoryName LIKE CONCAT('%', pName, '%')
                UNION
                SELECT p.CategoryID, p.TreeParentID FROM up JOIN tmp_catrows p ON p.CategoryID = up.TreeParentID)
            SELECT DISTINCT up.CategoryID FROM up;
        DELETE FROM tmp_catrows WHERE CategoryID NOT IN (SELECT k.CategoryID FROM tmp_keep k);
        DROP TEMPORARY TABLE tmp_keep;
    END IF;

    -- CategoryID: that category with its subcategories.
    IF pCategoryID IS NOT NULL THEN
        CREATE TEMPORARY TABLE tmp_keep AS
            WITH RECURSIVE down AS (
                SELECT r.CategoryID FROM tmp_catrows r WHERE r.CategoryID = pCategoryID
                UNION
                SELECT k.CategoryID FROM down JOIN tmp_catrows k ON k.TreeParentID = down.CategoryID)
            SELECT down.CategoryID FROM down;
        DELETE FROM tmp_catrows WHERE CategoryID NOT IN (SELECT k.CategoryID FROM tmp_keep k);
        DROP TEMPORARY TABLE tmp_keep;
    END IF;

    CREATE TEMPORARY TABLE tmp_closure AS
        WITH RECURSIVE cl AS (
            SELECT r.CategoryID AS AncestorID, r.CategoryID AS CategoryID, 0 AS Depth FROM tmp_catrows r
            UNION
            SELECT cl.AncestorID, k.CategoryID, cl.Depth + 1 FROM cl JOIN tmp_catrows k ON k.TreeParentID = cl.CategoryID
            WHERE cl.Depth < 50)
        SELECT cl.AncestorID, cl.CategoryID, cl.Depth FROM cl;

    -- Products counted: not deleted, linked on the platform or for the customer; with
    -- ProductsWithoutWebshop only those not on the webshop of ProductsWithoutWebshopCustomerID (any when null).
    CREATE TEMPORARY TABLE tmp_links AS
        SELECT DISTINCT pc.CategoryID, pc.ProductID,
               EXISTS (SELECT 1 FROM ProductBatches b WHERE b.ProductID = pc.ProductID) AS HasBatches
        FROM ProductCategories pc
        JOIN Products p ON p.ProductID = pc.ProductID AND p.isDeleted = 0
        WHERE pc.CategoryID IN (SELECT r.CategoryID FROM tmp_catrows r)
          AND (pc.CustomerID IS NULL OR pc.CustomerID = pCustomerID)
          AND (COALESCE(pProductsWithoutWebshop, 0) = 0 OR NOT EXISTS (
                SELECT 1 FROM ProductCustomers w WHERE w.ProductID = pc.ProductID AND w.isDeleted = 0
                  AND w.CustomerID = COALESCE(pProductsWithoutWebshopCustomerID, w.CustomerID)));

    -- FilterBatchProducts: products with batches leave the main/subcategory counts; the batches of the
    -- category and its subcategories are counted in ProductsSubcategoriesBatchesCount.
    UPDATE tmp_catrows r SET
        r.ProductsMainCount = (SELECT COUNT(DISTINCT l.ProductID) FROM tmp_links l
                               WHERE l.CategoryID = r.CategoryID AND (NOT noBatches OR l.HasBatches = 0)),
        r.ProductsSubcategoriesCount = (SELECT COUNT(DISTINCT l.ProductID) FROM tmp_closure cl
                                        JOIN tmp_links l ON l.CategoryID = cl.CategoryID
                                        WHERE cl.AncestorID = r.CategoryID AND cl.Depth > 0 AND (NOT noBatches OR l.HasBatches = 0)),
        r.ProductsSubcategoriesBatchesCount = (SELECT COUNT(DISTINCT b.ProductBatchID) FROM tmp_closure cl
                                               JOIN tmp_links l ON l.CategoryID = cl.CategoryID
                                               JOIN ProductBatches b ON b.ProductID = l.ProductID
                                               WHERE cl.AncestorID = r.CategoryID);
END //

-- Internal: keeps one page of root categories (IsRoot, ordered by name; PageIndex from 1) with their
-- subcategories, and sets TotalItemsCount to the number of roots.
CREATE PROCEDURE CategoriesPage(pPageSize INT, pPageIndex INT)
BEGIN
    DECLARE total INT;
    DECLARE ps INT DEFAULT COALESCE(pPageSize, 2147483647);
    DECLARE nSkip INT DEFAULT (GREATEST(COALESCE(pPageIndex, 1), 1) - 1) * COALESCE(pPageSize, 0);
    SELECT COUNT(*) INTO total FROM tmp_catrows r WHERE r.IsRoot;
    DROP TEMPORARY TABLE IF EXISTS tmp_keep;
    CREATE TEMPORARY TABLE tmp_keep AS
        SELECT r.CategoryID FROM tmp_catrows r WHERE r.IsRoot ORDER BY r.CategoryName, r.CategoryID LIMIT nSkip, ps;
    DELETE FROM tmp_catrows WHERE CategoryID NOT IN (
        SELECT cl.CategoryID FROM tmp_closure cl JOIN tmp_keep k ON k.CategoryID = cl.AncestorID);
    UPDATE tmp_catrows r SET r.TotalItemsCount = total;
    DROP TEMPORARY TABLE tmp_keep;
END //

-- Internal: the translations of the categories in tmp_catrows (all languages).
CREATE PROCEDURE CategoriesTranslations(pWanted BOOLEAN)
BEGIN
    SELECT t.TranslationID, t.LanguageID, l.LanguageCode, t.ObjectID, t.ObjectType, t.PropertyName, t.PropertyValue
    FROM Translations t
    JOIN Languages l ON l.LanguageID = t.LanguageID
    JOIN tmp_catrows r ON r.CategoryID = t.ObjectID
    WHERE t.ObjectType = 'Categories' AND COALESCE(pWanted, 0) = 1
    ORDER BY t.ObjectID, l.LanguageID, t.PropertyName;
END //

-- Internal: result sets Categories and Webshops of tmp_catrows.
CREATE PROCEDURE CategoriesSelect(pWithTotal BOOLEAN)
BEGIN
    IF pWithTotal THEN
        SELECT r.CategoryID, r.CategoryName, r.ParentID, r.WebShopParentID, r.IconName, r.ImageName, r.CustomerID,
               r.ProductsMainCount, r.ProductsSubcategoriesCount, r.ProductsSubcategoriesBatchesCount, r.ExistsOnCustomerWebshop,
               r.SupplierID, r.SupplierCategoryID, r.isDeleted, r.TotalItemsCount
        FROM tmp_catrows r ORDER BY r.CategoryName, r.CategoryID;
    ELSE
        SELECT r.CategoryID, r.CategoryName, r.ParentID, r.WebShopParentID, r.IconName, r.ImageName, r.CustomerID,
               r.ProductsMainCount, r.ProductsSubcategoriesCount, r.ProductsSubcategoriesBatchesCount, r.ExistsOnCustomerWebshop,
               r.SupplierID, r.SupplierCategoryID, r.isDeleted
        FROM tmp_catrows r ORDER BY r.CategoryName, r.CategoryID;
    END IF;
    SELECT cc.CategoryID, cc.CustomerID, cu.Name AS CustomerName
    FROM CustomerCategories cc
    JOIN Customers cu ON cu.CustomerID = cc.CustomerID
    JOIN tmp_catrows r ON r.CategoryID = cc.CategoryID
    ORDER BY cc.CategoryID, cu.Name;
END //

-- Result sets: Categories, Webshops, Translations (empty unless Translations = 1).
CREATE PROCEDURE GetCategories(IN Deleted BOOLEAN, IN LanguageCode VARCHAR(10), IN CustomerID INT,
    IN customerCreatedCategories BOOLEAN, IN ExistsOnWebshopCustomerID INT, IN ChildCustomerID INT, IN SupplierID INT,
    IN ProductsWithoutWebshop BOOLEAN, IN ProductsWithoutWebshopCustomerID INT, IN FilterBatchProducts BOOLEAN,
    IN Translations BOOLEAN, IN Name VARCHAR(200), IN CategoryID INT)
BEGIN
    CALL CategoriesFill(Deleted, LanguageCode, CustomerID, customerCreatedCategories, ExistsOnWebshopCustomerID,
        ChildCustomerID, SupplierID, ProductsWithoutWebshop, ProductsWithoutWebshopCustomerID, FilterBatchProducts, Name, CategoryID);
    CALL CategoriesSelect(FALSE);
    CALL CategoriesTranslations(Translations);
END //

-- As GetCategories, one page (PageSize, PageIndex from 1) of root categories with their subcategories;
-- TotalItemsCount = number of root categories.
CREATE PROCEDURE FetchCategoriesWithPagination(IN Deleted BOOLEAN, IN LanguageCode VARCHAR(10), IN CustomerID INT,
    IN customerCreatedCategories BOOLEAN, IN ExistsOnWebshopCustomerID INT, IN ChildCustomerID INT, IN SupplierID INT,
    IN ProductsWithoutWebshop BOOLEAN, IN ProductsWithoutWebshopCustomerID INT, IN FilterBatchProducts BOOLEAN,
    IN Translations BOOLEAN, IN PageSize INT, IN PageIndex INT)
BEGIN
    CALL CategoriesFill(Deleted, LanguageCode, CustomerID, customerCreatedCategories, ExistsOnWebshopCustomerID,
        ChildCustomerID, SupplierID, ProductsWithoutWebshop, ProductsWithoutWebshopCustomerID, FilterBatchProducts, NULL, NULL);
    -- roots as the C# builds them: no parent, or (for a child shop) a parent that is not returned
    UPDATE tmp_catrows r SET r.IsRoot = r.TreeParentID IS NULL
        OR (ChildCustomerID IS NOT NULL AND CustomerID IS NOT NULL AND r.TreeParentID NOT IN (SELECT cl.CategoryID FROM tmp_closure cl));
    CALL CategoriesPage(PageSize, PageIndex);
    CALL CategoriesSelect(TRUE);
    CALL CategoriesTranslations(Translations);
END //

-- One page of root categories (ParentID null) with their subcategories: result sets Categories (with
-- TotalItemsCount = number of roots) and Translations (all languages). CustomerID: categories that
-- customer created; Name: names containing it (in LanguageCode) and their parents; CategoryID: that category's tree.
CREATE PROCEDURE GetCategoriesWithPagination(IN IncludeDeleted BOOLEAN, IN LanguageCode VARCHAR(10), IN CustomerID INT,
    IN CategoryID INT, IN PageSize INT, IN PageIndex INT, IN Name VARCHAR(200))
BEGIN
    CALL CategoriesFill(IncludeDeleted, LanguageCode, CustomerID, CustomerID IS NOT NULL, NULL, NULL, NULL, 0, NULL, 0, Name, CategoryID);
    UPDATE tmp_catrows r SET r.IsRoot = r.ParentID IS NULL;
    CALL CategoriesPage(PageSize, PageIndex);
    SELECT r.CategoryID, r.ParentID, r.CustomerID, r.ImageName, r.IconName, r.isDeleted, r.TotalItemsCount
    FROM tmp_catrows r ORDER BY r.CategoryName, r.CategoryID;
    CALL CategoriesTranslations(TRUE);
END //

-- The same page as GetCategoriesWithPagination as one JSON text:
-- {"PageIndex","PageSize","TotalItemsCount","ItemsCollection":[{category, "SubCategories":[...], "Translations":[...]}]}
-- (Translations only when translations = 1).
CREATE PROCEDURE GetCategoriesWithPagination_JSON(IN IncludeDeleted BOOLEAN, IN LanguageCode VARCHAR(10), IN CustomerID INT,
    IN CategoryID INT, IN translations BOOLEAN, IN PageSize INT, IN PageIndex INT)
BEGIN
    DECLARE lvl INT;
    DECLARE total INT;
    SET SESSION group_concat_max_len = 1073741824;
    CALL CategoriesFill(IncludeDeleted, LanguageCode, CustomerID, CustomerID IS NOT NULL, NULL, NULL, NULL, 0, NULL, 0, NULL, CategoryID);
    UPDATE tmp_catrows r SET r.IsRoot = r.ParentID IS NULL;
    CALL CategoriesPage(PageSize, PageIndex);
    SET total = COALESCE((SELECT MAX(r.TotalItemsCount) FROM tmp_catrows r), 0);
    UPDATE tmp_catrows r SET r.Lvl = (SELECT MAX(cl.Depth) FROM tmp_closure cl JOIN tmp_catrows k ON k.CategoryID = cl.AncestorID
                                      WHERE k.IsRoot AND cl.CategoryID = r.CategoryID);
    SET lvl = COALESCE((SELECT MAX(r.Lvl) FROM tmp_catrows r), -1);
    -- built from the deepest level up, so each category holds its finished subcategories
    WHILE lvl >= 0 DO
        UPDATE tmp_catrows r SET r.J = JSON_OBJECT(
            'CategoryID', r.CategoryID, 'Name', r.CategoryName, 'ParentID', r.ParentID, 'CustomerID', r.CustomerID,
            'ImageName', r.ImageName, 'IconName', r.IconName, 'isDeleted', JSON_EXTRACT(IF(r.isDeleted, 'true', 'false'), '$'),
            'SubCategories', JSON_EXTRACT(COALESCE((SELECT CONCAT('[', GROUP_CONCAT(s.J ORDER BY s.CategoryName, s.CategoryID), ']')
                                                    FROM tmp_catrows s WHERE s.ParentID = r.CategoryID AND s.Lvl = lvl + 1), '[]'), '$'),
            'Translations', IF(COALESCE(translations, 0) = 1, JSON_EXTRACT(COALESCE((
                SELECT CONCAT('[', GROUP_CONCAT(JSON_OBJECT('TranslationID', t.TranslationID, 'LanguageID', t.LanguageID,
                    'LanguageCode', l.LanguageCode, 'ObjectID', t.ObjectID, 'ObjectType', t.ObjectType,
                    'PropertyName', t.PropertyName, 'PropertyValue', t.PropertyValue) ORDER BY t.LanguageID), ']')
                FROM Translations t JOIN Languages l ON l.LanguageID = t.LanguageID
                WHERE t.ObjectType = 'Categories' AND t.ObjectID = r.CategoryID), '[]'), '$'), NULL))
        WHERE r.Lvl = lvl;
        SET lvl = lvl - 1;
    END WHILE;
    SELECT JSON_OBJECT('PageIndex', GREATEST(COALESCE(PageIndex, 1), 1) + 0, 'PageSize', PageSize + 0, 'TotalItemsCount', total + 0,
        'ItemsCollection', JSON_EXTRACT(COALESCE((SELECT CONCAT('[', GROUP_CONCAT(r.J ORDER BY r.CategoryName, r.CategoryID), ']')
                                                  FROM tmp_catrows r WHERE r.IsRoot), '[]'), '$')) AS CategoriesJSON;
END //

-- A webshop's categories: result sets Categories (on the webshop; WebShopParentID its parent there) and
-- ProductsCategories (the shop's products in them: ProductID, CategoryID, ParentCategoryID).
-- IsChildShop: the category tree is the parent customer's webshop, the products the child's own.
-- UserID: only for a user of that customer. CampaignId: only the campaign's products.
-- ProductTagIDs (TVP ProductTagID): only products with one of the tags (no filter when empty).
CREATE PROCEDURE GetCategoriesForWebshop(IN LanguageCode VARCHAR(10), IN CustomerID INT, IN IsChildShop BOOLEAN,
    IN CampaignId INT, IN UserID INT, IN ProductTagIDs LONGTEXT)
BEGIN
    DECLARE lang VARCHAR(10) DEFAULT COALESCE(LanguageCode, 'en');
    DECLARE shopID INT DEFAULT CustomerID;
    DECLARE allowed BOOLEAN DEFAULT UserID IS NULL OR EXISTS (
        SELECT 1 FROM Users u WHERE u.UserID = UserID AND u.CustomerID = CustomerID AND u.isDeleted = 0);
    IF COALESCE(IsChildShop, 0) = 1 THEN
        SET shopID = (SELECT cu.ParentCustomerID FROM Customers cu WHERE cu.CustomerID = CustomerID);
    END IF;

    DROP TEMPORARY TABLE IF EXISTS tmp_webcats;
    CREATE TEMPORARY TABLE tmp_webcats AS
        SELECT c.CategoryID, cc.ParentCategoryID
        FROM CustomerCategories cc JOIN Categories c ON c.CategoryID = cc.CategoryID AND c.isDeleted = 0
        WHERE cc.CustomerID = shopID AND allowed;

    SELECT c.CategoryID, CategoryNameIn(c.CategoryID, lang) AS CategoryName, c.ParentID, w.ParentCategoryID AS WebShopParentID,
           c.IconName, c.ImageName
    FROM tmp_webcats w JOIN Categories c ON c.CategoryID = w.CategoryID
    ORDER BY CategoryName, c.CategoryID;

    SELECT DISTINCT pc.ProductID, pc.CategoryID, w.ParentCategoryID
    FROM tmp_webcats w
    JOIN ProductCategories pc ON pc.CategoryID = w.CategoryID AND (pc.CustomerID IS NULL OR pc.CustomerID = shopID)
    JOIN Products p ON p.ProductID = pc.ProductID AND p.isDeleted = 0
    JOIN ProductCustomers pcu ON pcu.ProductID = pc.ProductID AND pcu.CustomerID = CustomerID AND pcu.isDeleted = 0
    WHERE (CampaignId IS NULL OR EXISTS (SELECT 1 FROM CampaignProducts cp WHERE cp.CampaignID = CampaignId AND cp.ProductID = pc.ProductID))
      AND (COALESCE(JSON_LENGTH(ProductTagIDs), 0) = 0 OR EXISTS (
            SELECT 1 FROM ProductTags pt
            JOIN JSON_TABLE(ProductTagIDs, '$[*]' COLUMNS (ProductTagID INT PATH '$[0]')) tg ON tg.ProductTagID = pt.ProductTagID
            WHERE pt.ProductID = pc.ProductID));
    DROP TEMPORARY TABLE tmp_webcats;
END //

-- Internal: inserts/updates/deletes translation rows of an object from a Translations TVP
-- (TranslationID, LanguageID, LanguageCode, ObjectID, ObjectType, PropertyName, PropertyValue, ParentUID, Action).
CREATE PROCEDURE TranslationsApply(pRows LONGTEXT, pObjectID INT)
BEGIN
    DROP TEMPORARY TABLE IF EXISTS tmp_tr;
    CREATE TEMPORARY TABLE tmp_tr AS
        SELECT j.TranslationID, COALESCE(j.LanguageID, l.LanguageID) AS LanguageID, COALESCE(j.ObjectID, pObjectID) AS ObjectID,
               j.ObjectType, j.PropertyName, j.PropertyValue, LOWER(j.Action) AS Action
        FROM JSON_TABLE(COALESCE(pRows, '[]'), '$[*]' COLUMNS (
                TranslationID INT PATH '$[0]', LanguageID INT PATH '$[1]', LanguageCode VARCHAR(10) PATH '$[2]',
                ObjectID INT PATH '$[3]', ObjectType VARCHAR(50) PATH '$[4]', PropertyName VARCHAR(100) PATH '$[5]',
                PropertyValue TEXT PATH '$[6]', Action VARCHAR(20) PATH '$[8]')) j
        LEFT JOIN Languages l ON l.LanguageCode = j.LanguageCode;
    INSERT INTO Translations (LanguageID, ObjectID, ObjectType, PropertyName, PropertyValue)
        SELECT t.LanguageID, t.ObjectID, t.ObjectType, t.PropertyName, t.PropertyValue FROM tmp_tr t WHERE t.Action = 'insert';
    UPDATE Translations tr JOIN tmp_tr t ON t.TranslationID = tr.TranslationID
        SET tr.PropertyValue = t.PropertyValue WHERE t.Action = 'update';
    DELETE tr FROM Translations tr JOIN tmp_tr t ON t.TranslationID = tr.TranslationID WHERE t.Action = 'delete';
    DROP TEMPORARY TABLE tmp_tr;
END //

-- TVP CategoryTableParameter: CategoryID, ParentID, CustomerID, ImageName, IconName, SupplierID,
-- SupplierCategoryID, isDeleted, Action (all as text). OUT CategoryID: the new category.
CREATE PROCEDURE CreateCategory(IN CategoryTableParameter LONGTEXT, IN TranslationsTableParameter LONGTEXT, OUT CategoryID INT)
BEGIN
    INSERT INTO Categories (ParentID, CustomerID, ImageName, IconName, SupplierID, SupplierCategoryID, isDeleted)
    SELECT j.ParentID, j.CustomerID, j.ImageName, j.IconName, j.SupplierID, j.SupplierCategoryID,
           COALESCE(LOWER(j.isDeleted) IN ('true', '1'), 0)
    FROM JSON_TABLE(CategoryTableParameter, '$[*]' COLUMNS (
            ParentID INT PATH '$[1]', CustomerID INT PATH '$[2]', ImageName VARCHAR(255) PATH '$[3]',
            IconName VARCHAR(255) PATH '$[4]', SupplierID INT PATH '$[5]', SupplierCategoryID VARCHAR(100) PATH '$[6]',
            isDeleted VARCHAR(10) PATH '$[7]')) j
    LIMIT 1;
    SET CategoryID = LAST_INSERT_ID();
    CALL TranslationsApply(TranslationsTableParameter, CategoryID);
END //

-- Category row Action 'update': its fields are set (isDeleted kept when null); 'delete': it is marked
-- deleted; other actions leave it. Each translation row acts by its own Action (insert/update/delete).
CREATE PROCEDURE UpdateCategory(IN CategoryTableParameter LONGTEXT, IN TranslationsTableParameter LONGTEXT)
BEGIN
    DECLARE id INT;
    DECLARE act VARCHAR(20);
    SELECT j.CategoryID, LOWER(j.Action) INTO id, act
    FROM JSON_TABLE(CategoryTableParameter, '$[*]' COLUMNS (CategoryID INT PATH '$[0]', Action VARCHAR(20) PATH '$[8]')) j LIMIT 1;
    IF act = 'update' THEN
        UPDATE Categories c
        JOIN JSON_TABLE(CategoryTableParameter, '$[*]' COLUMNS (
                CategoryID INT PATH '$[0]', ParentID INT PATH '$[1]', CustomerID INT PATH '$[2]', ImageName VARCHAR(255) PATH '$[3]',
                IconName VARCHAR(255) PATH '$[4]', SupplierID INT PATH '$[5]', SupplierCategoryID VARCHAR(100) PATH '$[6]',
                isDeleted VARCHAR(10) PATH '$[7]')) j ON j.CategoryID = c.CategoryID
        SET c.ParentID = j.ParentID, c.CustomerID = j.CustomerID, c.ImageName = j.ImageName, c.IconName = j.IconName,
            c.SupplierID = j.SupplierID, c.SupplierCategoryID = j.SupplierCategoryID,
            c.isDeleted = COALESCE(LOWER(j.isDeleted) IN ('true', '1'), c.isDeleted);
    ELSEIF act = 'delete' THEN
        UPDATE Categories c SET c.isDeleted = 1 WHERE c.CategoryID = id;
    END IF;
    CALL TranslationsApply(TranslationsTableParameter, id);
END //

-- Deletes the category with its subcategories, their translations and their webshop and product links.
-- Result: 'Category deleted.', or NULL when there is no such category.
CREATE PROCEDURE DeleteCategory(IN CategoryID INT, OUT Result VARCHAR(200))
BEGIN
    SET Result = NULL;
    IF EXISTS (SELECT 1 FROM Categories c WHERE c.CategoryID = CategoryID) THEN
        DROP TEMPORARY TABLE IF EXISTS tmp_del;
        CREATE TEMPORARY TABLE tmp_del AS
            WITH RECURSIVE down AS (
                SELECT c.CategoryID FROM Categories c WHERE c.CategoryID = CategoryID
                UNION
                SELECT c.CategoryID FROM down JOIN Categories c ON c.ParentID = down.CategoryID)
            SELECT down.CategoryID FROM down;
        DELETE t FROM Translations t JOIN tmp_del d ON d.CategoryID = t.ObjectID WHERE t.ObjectType = 'Categories';
        DELETE cc FROM CustomerCategories cc JOIN tmp_del d ON d.CategoryID = cc.CategoryID;
        DELETE pc FROM ProductCategories pc JOIN tmp_del d ON d.CategoryID = pc.CategoryID;
        DELETE c FROM Categories c JOIN tmp_del d ON d.CategoryID = c.CategoryID;
        DROP TEMPORARY TABLE tmp_del;
        SET Result = 'Category deleted.';
    END IF;
END //

-- Puts the category on the customer's webshop under ParentID (moves it there when already on it).
-- ReturnValue 1 = done, 0 = no such category or customer.
CREATE PROCEDURE AddCompanyCategory(IN CategoryID INT, IN CustomerID INT, IN ParentID INT, OUT ReturnValue INT)
BEGIN
    SET ReturnValue = 0;
    IF EXISTS (SELECT 1 FROM Categories c WHERE c.CategoryID = CategoryID)
       AND EXISTS (SELECT 1 FROM Customers cu WHERE cu.CustomerID = CustomerID) THEN
        INSERT INTO CustomerCategories (CustomerID, CategoryID, ParentCategoryID) VALUES (CustomerID, CategoryID, ParentID)
            ON DUPLICATE KEY UPDATE ParentCategoryID = VALUES(ParentCategoryID);
        SET ReturnValue = 1;
    END IF;
END //

-- Takes the category off the customer's webshop. ReturnValue 1 = removed, 0 = it was not there.
CREATE PROCEDURE RemoveCompanyCategory(IN CategoryID INT, IN CustomerID INT, OUT ReturnValue INT)
BEGIN
    DELETE cc FROM CustomerCategories cc WHERE cc.CategoryID = CategoryID AND cc.CustomerID = CustomerID;
    SET ReturnValue = IF(ROW_COUNT() > 0, 1, 0);
END //

-- One empty translation per language and per property the object type has translations for.
CREATE PROCEDURE GetDefaultTranslations(IN ObjectType VARCHAR(50))
BEGIN
    SELECT CAST(NULL AS SIGNED) AS TranslationID, l.LanguageID, l.LanguageCode, CAST(NULL AS SIGNED) AS ObjectID,
           p.ObjectType, p.PropertyName, CAST(NULL AS CHAR) AS PropertyValue
    FROM (SELECT DISTINCT t.ObjectType, t.PropertyName FROM Translations t WHERE t.ObjectType = ObjectType) p
    CROSS JOIN Languages l
    ORDER BY p.PropertyName, l.LanguageID;
END //

-- ReturnValue: the category imported from the supplier's category, 0 when none.
CREATE PROCEDURE GetCategoryIDBySupplierCategoryID(IN SupplierID INT, IN SupplierCategoryID VARCHAR(100), OUT ReturnValue INT)
BEGIN
    SET ReturnValue = COALESCE((SELECT MIN(c.CategoryID) FROM Categories c
                                WHERE c.SupplierID = SupplierID AND c.SupplierCategoryID = SupplierCategoryID), 0);
END //

-- Four result sets: category 1 details (CustomerName, 'Customer not found' when the customer does not
-- exist; CategoryName; no row when the category does not exist), category 1's products on customer 1's
-- webshop (ProductID, ProductIdManual, ProductName, ImageName, SupplierID), then the same for 2.
CREATE PROCEDURE CompareCategories(IN LanguageCode VARCHAR(10), IN CategoryID1 INT, IN CustomerID1 INT,
    IN CategoryID2 INT, IN CustomerID2 INT)
BEGIN
    DECLARE lang VARCHAR(10) DEFAULT COALESCE(LanguageCode, 'en');
    DECLARE i INT DEFAULT 1;
    DECLARE cat INT;
    DECLARE cust INT;
    WHILE i <= 2 DO
        SET cat = IF(i = 1, CategoryID1, CategoryID2), cust = IF(i = 1, CustomerID1, CustomerID2);
        SELECT COALESCE((SELECT cu.Name FROM Customers cu WHERE cu.CustomerID = cust), 'Customer not found') AS CustomerName,
               CategoryNameIn(c.CategoryID, lang) AS CategoryName
        FROM Categories c WHERE c.CategoryID = cat;
        SELECT p.ProductID, p.ProductIdManual, ProductNameIn(p.ProductID, lang) AS ProductName, p.ImageName, p.SupplierID
        FROM Products p
        WHERE p.isDeleted = 0
          AND p.ProductID IN (SELECT pc.ProductID FROM ProductCategories pc WHERE pc.CategoryID = cat)
          AND p.ProductID IN (SELECT w.ProductID FROM ProductCustomers w WHERE w.CustomerID = cust AND w.isDeleted = 0)
        ORDER BY p.ProductID;
        SET i = i + 1;
    END WHILE;
END //

CREATE PROCEDURE GetPackingInfo()
BEGIN
    SELECT pt.PackingTypeID AS ID, pt.Name FROM PackingTypes pt ORDER BY pt.Name;
END //

CREATE PROCEDURE GetCountryName()
BEGIN
    SELECT c.CountryID, c.CountryName FROM Countries c ORDER BY c.CountryName;
END //

CREATE PROCEDURE InsertGiftingDetails(IN ReceiverName VARCHAR(200), IN ReceiverEmail VARCHAR(200), IN Message TEXT,
    IN mobile VARCHAR(50), IN ShoppingCartID INT)
BEGIN
    INSERT INTO GiftingDetails (ShoppingCartID, ReceiverName, ReceiverEmail, Message, mobile)
    VALUES (ShoppingCartID, ReceiverName, ReceiverEmail, Message, mobile);
END //

CREATE PROCEDURE GetGiftingDetails(IN ShoppingCartID INT)
BEGIN
    SELECT g.GiftingDetailID, g.ShoppingCartID, g.ReceiverName, g.ReceiverEmail, g.Message, g.mobile, g.CreatedDate
    FROM GiftingDetails g WHERE g.ShoppingCartID = ShoppingCartID ORDER BY g.GiftingDetailID;
END //

-- The user's voucher amount (one value; no row when none is set).
CREATE PROCEDURE GetVoucherPrice(IN Userid INT)
BEGIN
    SELECT v.VoucherPrice FROM UserVoucherPrices v WHERE v.UserID = Userid;
END //

DELIMITER ;
