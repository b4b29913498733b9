-- E-mails reference rows: the message types. Then the rows the e-mail tests use (IDs from 501):
-- webshop 501 'Mail Shop' with child webshop 502 'Mail Child Shop'; users 501 mail.anna (role
-- Mail_Agent) and 502 mail.bob of the shop, 503 mail.carl (role Mail_Agent) of the child shop.
INSERT INTO EmailTypes (Code, Name) VALUES ('MESSAGE', 'Message'), ('INQUIRY', 'Inquiry'), ('CLAIM', 'Claim');

INSERT INTO Customers (CustomerID, Name, ParentCustomerID, Email) VALUES
    (501, 'Mail Shop', NULL, 'shop@mail.test'),
    (502, 'Mail Child Shop', 501, 'child@mail.test');
INSERT INTO Roles (Code, Name) VALUES ('Mail_Agent', 'Mail agent');
INSERT INTO Users (UserID, UserName, FirstName, LastName, Email, CustomerID, ImageName) VALUES
    (501, 'mail.anna', 'Anna', 'Mail', 'anna@mail.test', 501, 'anna.png'),
    (502, 'mail.bob', 'Bob', 'Mail', 'bob@mail.test', 501, NULL),
    (503, 'mail.carl', 'Carl', 'Mail', 'carl@mail.test', 502, NULL);
INSERT INTO UsersInRoles (UserID, RoleID)
SELECT u.UserID, r.RoleID FROM Users u JOIN Roles r ON r.Code = 'Mail_Agent' WHERE u.UserID IN (501, 503);
