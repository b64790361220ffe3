-- The MariaDB/MySQL table of the sample's relational lookup ("Find supplier"): table prefix cx_, table suppliers.
CREATE TABLE IF NOT EXISTS cx_suppliers (SupplierName VARCHAR(100) NOT NULL, Country VARCHAR(50) NOT NULL);
DELETE FROM cx_suppliers;
INSERT INTO cx_suppliers VALUES ('Northwind', 'Netherlands'), ('Contoso', 'Belgium'), ('Fabrikam', 'Germany');
