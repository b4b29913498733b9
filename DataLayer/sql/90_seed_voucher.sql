-- Reference rows for the voucher jobs. The product import (GetProductList) also needs currency INR,
-- unit Pieces, customer 1160 with a user and its category Celebrations: those are in 90_seed_categories.sql.

-- Order 5001 of customer 1160 (user gift.admin) with two voucher items, for PushOrderDetails.
INSERT INTO VoucherOrderDetails (OrderId, ItemName, product_id, brandId, brand_name, `type`, category, voucher_type,
    quantity, denomination, discount, issuance_fee, total, validity, start_date, issuance_date, payment_status,
    payment_received, `STATUS`, `action`, authentication_type, kart_type, source, source_id, company_id,
    company_name, user_name, created_by, created_by_name, mobile_number, email) VALUES
    (5001, 'Urban Threads Gift Card', '301', '201', 'Urban Threads', 'digital', 'Fashion', 'gift',
     2, 500.00, 20.00, 0.00, 980.00, '12 months', '2024-03-01 00:00:00', '2024-03-02 00:00:00', 'paid',
     'yes', 'approved', 'create', 'email', 'corporate', 'backend', '5001', '1160',
     'Gift Corner Pvt Ltd', 'gift.admin', '1160', 'Asha Rao', '9876543210', 'gift.admin@example.com'),
    (5001, 'CineStar Movie Ticket', '303', '203', 'CineStar', 'digital', 'Entertainment', 'gift',
     1, 300.00, 6.00, 0.00, 294.00, '3 months', '2024-03-01 00:00:00', '2024-03-02 00:00:00', 'paid',
     'yes', 'approved', 'create', 'email', 'corporate', 'backend', '5001', '1160',
     'Gift Corner Pvt Ltd', 'gift.admin', '1160', 'Asha Rao', '9876543210', 'gift.admin@example.com');
