-- Reference rows of the users area: the roles the code names, a webshop with a child shop, its users.
-- IDs from 401 keep clear of the other areas' rows. Passwords: SHA1(password + UserGuid), as Users.GetHash.

INSERT INTO Languages (LanguageCode, Name) SELECT 'en', 'English' FROM DUAL
WHERE NOT EXISTS (SELECT 1 FROM Languages WHERE LanguageCode = 'en');
INSERT INTO Currencies (Code, Symbol, Name) SELECT 'DKK', 'kr', 'Danish krone' FROM DUAL
WHERE NOT EXISTS (SELECT 1 FROM Currencies WHERE Code = 'DKK');

INSERT INTO Roles (Code, Name)
SELECT v.Code, v.Name FROM (
    SELECT 'EvraFen_SuperAdmin' AS Code, 'Super admin' AS Name UNION ALL
    SELECT 'EvraFen_Manager', 'Manager' UNION ALL
    SELECT 'EvraFen_Executive', 'Executive' UNION ALL
    SELECT 'Supplier_Admin', 'Supplier admin' UNION ALL
    SELECT 'Webshop_Manager', 'Webshop manager' UNION ALL
    SELECT 'Webshop_User', 'Webshop user' UNION ALL
    SELECT 'Webshop_Distributor', 'Webshop distributor') v
WHERE NOT EXISTS (SELECT 1 FROM Roles r WHERE r.Code = v.Code);

INSERT INTO Customers (CustomerID, Name, CompanyName, ParentCustomerID, CurrencyID, LanguageID, Email, DomainName,
    CustomerTheme, ContactEmail, RequireUsersApproval, IsWebshopDropdownEnableStatus, IsOpenBookEnableStatus)
VALUES
    (401, 'Users Shop', 'Users Shop A/S', NULL, (SELECT MIN(CurrencyID) FROM Currencies WHERE Code = 'DKK'),
     (SELECT LanguageID FROM Languages WHERE LanguageCode = 'en'), 'shop@users.test', 'users.test', 'blue',
     'contact@users.test', 0, 1, 0),
    (402, 'Users Child Shop', 'Users Child Shop ApS', 401, (SELECT MIN(CurrencyID) FROM Currencies WHERE Code = 'DKK'),
     (SELECT LanguageID FROM Languages WHERE LanguageCode = 'en'), 'child@users.test', 'child.users.test', 'green',
     'contact@child.users.test', 0, 0, 1);

INSERT INTO Campaigns (CampaignId, CustomerID, CampaignName, TemplateName) VALUES (401, 401, 'Welcome points', 'Welcome');

-- 401 platform admin (admin123), 402 webshop manager (manager1), 403 user with a plain-text password (plain123),
-- 404 user inactive for two years (never1).
INSERT INTO Users (UserID, UserGuid, UserName, Password, Name, Email, PhoneNumber, CustomerID, LanguageID, CurrencyID,
    UserType, FirstLogin, CampaignId, RewardPoints, LastActivityDate, CreatedDate)
VALUES
    (401, '0b1e0e52-7a42-4c55-9d0c-000000000401', 'admin@users.test', SHA1(CONCAT('admin123', '0b1e0e52-7a42-4c55-9d0c-000000000401')),
     'Ada Admin', 'admin@users.test', '+4510000401', 401, (SELECT LanguageID FROM Languages WHERE LanguageCode = 'en'),
     (SELECT MIN(CurrencyID) FROM Currencies WHERE Code = 'DKK'), 'Admin', 0, NULL, NULL, NOW(), NOW()),
    (402, '0b1e0e52-7a42-4c55-9d0c-000000000402', 'manager@users.test', SHA1(CONCAT('manager1', '0b1e0e52-7a42-4c55-9d0c-000000000402')),
     'Max Manager', 'manager@users.test', '+4510000402', 401, (SELECT LanguageID FROM Languages WHERE LanguageCode = 'en'),
     (SELECT MIN(CurrencyID) FROM Currencies WHERE Code = 'DKK'), 'Webshop_Manager', 0, 401, 250.00, NOW(), NOW()),
    (403, '0b1e0e52-7a42-4c55-9d0c-000000000403', 'plain@users.test', 'plain123',
     'Pia Plain', 'plain@users.test', '+4510000403', 401, (SELECT LanguageID FROM Languages WHERE LanguageCode = 'en'),
     (SELECT MIN(CurrencyID) FROM Currencies WHERE Code = 'DKK'), 'Webshop_User', 1, NULL, NULL, NULL, NOW()),
    (404, '0b1e0e52-7a42-4c55-9d0c-000000000404', 'sleeper@users.test', SHA1(CONCAT('never1', '0b1e0e52-7a42-4c55-9d0c-000000000404')),
     'Sam Sleeper', 'sleeper@users.test', '+4510000404', 401, (SELECT LanguageID FROM Languages WHERE LanguageCode = 'en'),
     (SELECT MIN(CurrencyID) FROM Currencies WHERE Code = 'DKK'), 'Webshop_User', 0, NULL, NULL,
     NOW() - INTERVAL 2 YEAR, NOW() - INTERVAL 3 YEAR);

INSERT INTO UsersInRoles (UserID, RoleID)
SELECT 401, MIN(RoleID) FROM Roles WHERE Code = 'EvraFen_SuperAdmin' UNION ALL
SELECT 402, MIN(RoleID) FROM Roles WHERE Code = 'Webshop_Manager' UNION ALL
SELECT 403, MIN(RoleID) FROM Roles WHERE Code = 'Webshop_User' UNION ALL
SELECT 404, MIN(RoleID) FROM Roles WHERE Code = 'Webshop_User';

INSERT INTO ProductRoles (ProductRoleID, ProductRoleName, CustomerID) VALUES (401, 'Buyers', 401);
INSERT INTO UserProductRoles (UserID, ProductRoleID) VALUES (402, 401);

INSERT INTO CustomerPlans (CustomerID, CreationTypeCategory, MaxCount) VALUES (401, 'Webshop_User', 100), (401, 'Admin', 1);

INSERT INTO EmailTracking (EmailID, UserID, Email, Subject, TemplateName, RoleName, IsSent, CreatedDate) VALUES
    (401, 402, 'manager@users.test', 'Welcome', 'Welcome', 'Webshop_Manager', 1, NOW() - INTERVAL 2 DAY),
    (402, 402, 'manager@users.test', 'Order shipped', 'OrderStatus', 'Webshop_Manager', 0, NOW() - INTERVAL 1 DAY),
    (403, 403, 'plain@users.test', 'Welcome', 'Welcome', 'Webshop_User', 0, NOW());

-- An order of user 402 (tables of 60_orders.sql), shipped, whose only suborder is delivered: UpdateOrderStatus moves it.
INSERT INTO Orders (OrderIdManual, OrderStatusID, CustomerID, UserID, Email)
SELECT 'ORD-USERS-1', os.OrderStatusID, 401, 402, 'manager@users.test' FROM OrderStatuses os WHERE os.Code = 'SHIPPED';
INSERT INTO Suborders (OrderID, SuborderNumber, DeliveryStatus) SELECT LAST_INSERT_ID(), 'ORD-USERS-1-1', 'Delivered';
