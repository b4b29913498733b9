-- Folders: a user's named lists of products (DataLayer.Folders, FoldersController).
-- A deleted folder is kept with isDeleted = 1; GetFolder and the changes see only folders not deleted.

CREATE TABLE Folders (
    FolderID INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(200) NOT NULL,
    UserID INT NOT NULL,
    CustomerID INT NULL,
    FoldersType VARCHAR(50) NULL,
    isDeleted BOOLEAN NOT NULL DEFAULT 0,
    KEY IX_Folders_User (UserID)
);

-- FolderProductID keeps the order in which products were added.
CREATE TABLE FolderProducts (
    FolderProductID INT AUTO_INCREMENT PRIMARY KEY,
    FolderID INT NOT NULL,
    ProductID INT NOT NULL,
    KEY IX_FolderProducts_Folder (FolderID)
);

DELIMITER //

-- The user's folders whose isDeleted equals Deleted, of CustomerID and of FoldersType when given; then
-- their products (of CurrencyID when given), named in LanguageCode, in the order they were added.
CREATE PROCEDURE GetFolders(
    IN LanguageCode VARCHAR(10),
    IN UserID INT,
    IN Deleted BOOLEAN,
    IN CurrencyID INT,
    IN CustomerID INT,
    IN FoldersType VARCHAR(50))
BEGIN
    DECLARE vLanguageID INT;
    SELECT l.LanguageID INTO vLanguageID FROM Languages l WHERE l.LanguageCode = LanguageCode;

    SELECT f.FolderID, f.Name, f.UserID, f.CustomerID, f.FoldersType
    FROM Folders f
    WHERE f.UserID = UserID
      AND f.isDeleted = COALESCE(Deleted, 0)
      AND (CustomerID IS NULL OR f.CustomerID = CustomerID)
      AND (FoldersType IS NULL OR f.FoldersType = FoldersType)
    ORDER BY f.FolderID;

    SELECT fp.FolderID, p.ProductID, p.ProductIdManual, t.PropertyValue AS ProductName, p.ImageName, p.SupplierID
    FROM FolderProducts fp
    JOIN Folders f ON f.FolderID = fp.FolderID
    JOIN Products p ON p.ProductID = fp.ProductID
    LEFT JOIN Translations t ON t.ObjectType = 'Products' AND t.ObjectID = p.ProductID
        AND t.PropertyName = 'ProductName' AND t.LanguageID = vLanguageID
    WHERE f.UserID = UserID
      AND f.isDeleted = COALESCE(Deleted, 0)
      AND (CustomerID IS NULL OR f.CustomerID = CustomerID)
      AND (FoldersType IS NULL OR f.FoldersType = FoldersType)
      AND (CurrencyID IS NULL OR p.CurrencyID = CurrencyID)
    ORDER BY fp.FolderProductID;
END //

-- One folder (not deleted; of CustomerID and of FoldersType when given; no row when none matches), then
-- page PageIndex (from 1) of PageSize of its products, named in LanguageCode. Products are kept when of
-- CurrencyID and of ColorID when given; FilterBatchProducts 1 leaves out products that have batches
-- (ProductBatches, 10_categories.sql), as the categories' counts do.
-- SortBy: 1 name A-Z, 2 name Z-A, otherwise the order they were added.
CREATE PROCEDURE GetFolder(
    IN FolderID INT,
    IN PageSize INT,
    IN PageIndex INT,
    IN LanguageCode VARCHAR(10),
    IN CurrencyID INT,
    IN CustomerID INT,
    IN FoldersType VARCHAR(50),
    IN FilterBatchProducts BOOLEAN,
    IN SortBy INT,
    IN ColorID INT)
BEGIN
    DECLARE vLanguageID INT;
    DECLARE vFound INT;
    DECLARE vSize INT DEFAULT COALESCE(PageSize, 20);
    DECLARE vOffset INT DEFAULT (COALESCE(PageIndex, 1) - 1) * COALESCE(PageSize, 20);
    SELECT l.LanguageID INTO vLanguageID FROM Languages l WHERE l.LanguageCode = LanguageCode;

    SELECT COUNT(*) INTO vFound
    FROM Folders f
    WHERE f.FolderID = FolderID
      AND f.isDeleted = 0
      AND (CustomerID IS NULL OR f.CustomerID = CustomerID)
      AND (FoldersType IS NULL OR f.FoldersType = FoldersType);

    SELECT f.FolderID, f.Name, f.UserID, f.CustomerID, f.FoldersType
    FROM Folders f
    WHERE f.FolderID = FolderID AND vFound = 1;

    SELECT fp.FolderID, p.ProductID, p.ProductIdManual, t.PropertyValue AS ProductName, p.ImageName, p.SupplierID
    FROM FolderProducts fp
    JOIN Products p ON p.ProductID = fp.ProductID
    LEFT JOIN Translations t ON t.ObjectType = 'Products' AND t.ObjectID = p.ProductID
        AND t.PropertyName = 'ProductName' AND t.LanguageID = vLanguageID
    WHERE fp.FolderID = FolderID AND vFound = 1
      AND (CurrencyID IS NULL OR p.CurrencyID = CurrencyID)
      AND (ColorID IS NULL OR p.ColorID = ColorID)
      AND (COALESCE(FilterBatchProducts, 0) = 0
           OR NOT EXISTS (SELECT 1 FROM ProductBatches b WHERE b.ProductID = p.ProductID))
    ORDER BY CASE WHEN SortBy = 1 THEN t.PropertyValue END ASC,
             CASE WHEN SortBy = 2 THEN t.PropertyValue END DESC,
             fp.FolderProductID
    LIMIT vSize OFFSET vOffset;
END //

CREATE PROCEDURE CreateFolder(
    IN Name VARCHAR(200),
    IN UserID INT,
    IN CustomerID INT,
    IN FoldersType VARCHAR(50),
    OUT FolderID INT)
BEGIN
    INSERT INTO Folders (Name, UserID, CustomerID, FoldersType) VALUES (Name, UserID, CustomerID, FoldersType);
    SET FolderID = LAST_INSERT_ID();
END //

-- Sets Name, CustomerID and FoldersType of a folder not deleted; a NULL keeps the stored value.
-- ReturnValue 1 when the folder exists, else 0.
CREATE PROCEDURE UpdateFolder(
    IN FolderID INT,
    IN Name VARCHAR(200),
    IN CustomerID INT,
    IN FoldersType VARCHAR(50),
    OUT ReturnValue INT)
BEGIN
    SELECT COUNT(*) INTO ReturnValue FROM Folders f WHERE f.FolderID = FolderID AND f.isDeleted = 0;
    UPDATE Folders f
    SET f.Name = COALESCE(Name, f.Name),
        f.CustomerID = COALESCE(CustomerID, f.CustomerID),
        f.FoldersType = COALESCE(FoldersType, f.FoldersType)
    WHERE f.FolderID = FolderID AND f.isDeleted = 0;
END //

-- Adds the products of ProductsTableParameter ([[ProductID], ...]) to a folder not deleted, each once.
-- ReturnValue 1 when the folder exists, else 0.
CREATE PROCEDURE UpdateFoldersProducts(
    IN FolderID INT,
    IN ProductsTableParameter LONGTEXT,
    OUT ReturnValue INT)
BEGIN
    SELECT COUNT(*) INTO ReturnValue FROM Folders f WHERE f.FolderID = FolderID AND f.isDeleted = 0;
    IF ReturnValue = 1 THEN
        INSERT INTO FolderProducts (FolderID, ProductID)
        SELECT FolderID, j.ProductID
        FROM JSON_TABLE(ProductsTableParameter, '$[*]' COLUMNS (
                 Position FOR ORDINALITY,
                 ProductID INT PATH '$[0]')) j
        WHERE NOT EXISTS (SELECT 1 FROM FolderProducts fp WHERE fp.FolderID = FolderID AND fp.ProductID = j.ProductID)
        GROUP BY j.ProductID
        ORDER BY MIN(j.Position);
    END IF;
END //

-- Marks a folder deleted. Result: 'Folder deleted.' or 'Folder not found.'
CREATE PROCEDURE DeleteFolder(
    IN FolderID INT,
    OUT Result VARCHAR(200))
BEGIN
    UPDATE Folders f SET f.isDeleted = 1 WHERE f.FolderID = FolderID AND f.isDeleted = 0;
    IF ROW_COUNT() > 0 THEN
        SET Result = 'Folder deleted.';
    ELSE
        SET Result = 'Folder not found.';
    END IF;
END //

DELIMITER ;
