-- app_system: the database of CapaDeDatos.GetDataTableQuery (quality sheets, HojaCalidad).
-- Loaded by .ci/db-start; safe to load again.

CREATE DATABASE IF NOT EXISTS app_system CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'app_user'@'%' IDENTIFIED BY '<PASSWORD>';
CREATE USER IF NOT EXISTS 'app_user'@'localhost' IDENTIFIED BY '<PASSWORD>';
GRANT ALL PRIVILEGES ON app_system.* TO 'app_user'@'%';
GRANT ALL PRIVILEGES ON app_system.* TO 'app_user'@'localhost';

USE app_system;

-- One quality sheet (PDF) per service; entry_id is app_main.entries.entry_id.
CREATE TABLE IF NOT EXISTS sisadmin_sheetquality (
  entry_id INT PRIMARY KEY,
  doc_documento LONGBLOB NULL
);
