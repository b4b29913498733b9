-- Reference rows for the folders area: three products (IDs 201-203) with names in English and German,
-- of two currencies and two colours (ColorID 1 and 2), product 201 with a batch.

INSERT INTO Languages (LanguageCode, Name) SELECT 'en', 'English' FROM DUAL
WHERE NOT EXISTS (SELECT 1 FROM Languages WHERE LanguageCode = 'en');
INSERT INTO Languages (LanguageCode, Name) SELECT 'de', 'Deutsch' FROM DUAL
WHERE NOT EXISTS (SELECT 1 FROM Languages WHERE LanguageCode = 'de');
INSERT INTO Currencies (Code, Symbol, Name) SELECT 'EUR', '€', 'Euro' FROM DUAL
WHERE NOT EXISTS (SELECT 1 FROM Currencies WHERE Code = 'EUR');
INSERT INTO Currencies (Code, Symbol, Name) SELECT 'DKK', 'kr', 'Danish krone' FROM DUAL
WHERE NOT EXISTS (SELECT 1 FROM Currencies WHERE Code = 'DKK');

INSERT INTO Products (ProductID, ProductIdManual, CurrencyID, ColorID, ImageName) VALUES
    (201, 'FOLD-201', (SELECT MIN(CurrencyID) FROM Currencies WHERE Code = 'EUR'), 1, 'mug.png'),
    (202, 'FOLD-202', (SELECT MIN(CurrencyID) FROM Currencies WHERE Code = 'DKK'), 2, NULL),
    (203, 'FOLD-203', (SELECT MIN(CurrencyID) FROM Currencies WHERE Code = 'EUR'), 1, NULL);

INSERT INTO Translations (LanguageID, ObjectID, ObjectType, PropertyName, PropertyValue)
SELECT l.LanguageID, v.ObjectID, 'Products', 'ProductName', IF(l.LanguageCode = 'en', v.En, v.De)
FROM Languages l
JOIN (SELECT 201 AS ObjectID, 'Zebra mug' AS En, 'Zebra-Becher' AS De
      UNION ALL SELECT 202, 'Apple pen', 'Apfel-Stift'
      UNION ALL SELECT 203, 'Mango cap', 'Mango-Kappe') v
WHERE l.LanguageCode IN ('en', 'de');

INSERT INTO ProductBatches (ProductID, BatchNumber) VALUES (201, 'B-201-1');
