-- Helper functions for the procedures (loaded first). The SQL Server stand-in (stubs/SqlServer) types a
-- result column by its MariaDB type; these give computed columns the types the C# casts expect.

DELIMITER //

-- AsBit(expr): a bit (C# bool) column from any expression: its result column is TINYINT(1), which the
-- stand-in sends as bit. NULL stays NULL; any non-zero value is 1.
DROP FUNCTION IF EXISTS AsBit //
CREATE FUNCTION AsBit(x DOUBLE) RETURNS BOOLEAN DETERMINISTIC NO SQL
    RETURN x <> 0 //

DELIMITER ;
