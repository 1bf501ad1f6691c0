-- app_main: the database every connection string of DataBaseClase names (test and production alike).
-- Loaded by .ci/db-start; safe to load again (tables and rows are kept).
-- Flags are INT (the code compares with "1"); BLOBs come back as IFNULL(x, x''); ids that may arrive as '' are VARCHAR.

CREATE DATABASE IF NOT EXISTS app_main CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'app_admin'@'%' IDENTIFIED BY '<PASSWORD>';
CREATE USER IF NOT EXISTS 'app_admin'@'localhost' IDENTIFIED BY '<PASSWORD>';
GRANT ALL PRIVILEGES ON app_main.* TO 'app_admin'@'%';
GRANT ALL PRIVILEGES ON app_main.* TO 'app_admin'@'localhost';

USE app_main;

-- Users of the program. usr_pwd = Seguridad.Encrypt(password, key) (base64).
CREATE TABLE IF NOT EXISTS sis_users (
  usr_id INT AUTO_INCREMENT PRIMARY KEY,
  usr_name VARCHAR(50) NOT NULL UNIQUE,
  usr_pwd VARCHAR(255) NOT NULL,
  usr_full_name VARCHAR(150) NOT NULL DEFAULT '',
  usr_show_name VARCHAR(80) NOT NULL DEFAULT '',
  usr_default_ext VARCHAR(10) NOT NULL DEFAULT '',
  usr_employee_id INT NULL,
  usr_role_id INT NOT NULL DEFAULT 0,
  usr_can_test INT NOT NULL DEFAULT 0,
  usr_allow_from_outisde INT NOT NULL DEFAULT 0,
  usr_showButtons INT NOT NULL DEFAULT 1,
  usr_active INT NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS employees (
  emp_id INT AUTO_INCREMENT PRIMARY KEY,
  emp_showname VARCHAR(80) NOT NULL DEFAULT '',
  emp_pic LONGBLOB NULL
);

-- Menu of Ds_Inicio: parent 0 = root; mnu_name + "_click" is the page method a tap runs.
CREATE TABLE IF NOT EXISTS sis_menus (
  id INT PRIMARY KEY,
  parent INT NOT NULL DEFAULT 0,
  mnu_dx VARCHAR(100) NOT NULL,
  mnu_name VARCHAR(150) NOT NULL,
  mnu_order INT NOT NULL DEFAULT 0
);

-- Which menu rows each user gets (parents included).
CREATE TABLE IF NOT EXISTS sis_user_menus (
  usr_id INT NOT NULL,
  mnu_id INT NOT NULL,
  PRIMARY KEY (usr_id, mnu_id)
);

CREATE TABLE IF NOT EXISTS sis_config (
  sisiva DECIMAL(9,6) NOT NULL,
  sisret DECIMAL(9,6) NOT NULL
);

CREATE TABLE IF NOT EXISTS sis_urls (
  url_name VARCHAR(50) PRIMARY KEY,
  url_link VARCHAR(500) NOT NULL
);

-- cnt_color_code: "ffRRGGBB" or any text Color.Parse reads.
CREATE TABLE IF NOT EXISTS clients (
  cnt_id INT AUTO_INCREMENT PRIMARY KEY,
  cnt_dx VARCHAR(150) NOT NULL UNIQUE,
  cnt_color_code VARCHAR(20) NOT NULL DEFAULT '#FFFFFF',
  cnt_Logo LONGBLOB NULL,
  cnt_folio INT NOT NULL DEFAULT 1,
  cnt_ExtExpLabel VARCHAR(50) NOT NULL DEFAULT '',
  cnt_serie VARCHAR(10) NOT NULL DEFAULT '',
  cnt_panel_access INT NOT NULL DEFAULT 1,
  cnt_active INT NOT NULL DEFAULT 1
);

-- Services (expedientes). Servicios adds its columns later.
CREATE TABLE IF NOT EXISTS entries (
  entry_id INT AUTO_INCREMENT PRIMARY KEY,
  entry_cnt_id INT NOT NULL,
  entry_expediente VARCHAR(60) NOT NULL,
  entry_folio VARCHAR(20) NOT NULL DEFAULT '',
  entry_fecha DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  entry_close DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
  entry_canceled INT NOT NULL DEFAULT 0,
  entry_exp_enEdicion INT NOT NULL DEFAULT 0,
  entry_usr_editando INT NOT NULL DEFAULT 0,
  entry_edit_ip VARCHAR(45) NULL,
  UNIQUE (entry_cnt_id, entry_expediente)
);

-- The menu rows that reach every _click method of Ds_Inicio.
INSERT INTO sis_menus (id, parent, mnu_dx, mnu_name, mnu_order) VALUES
 (1, 0, 'SERVICIOS', 'servicios', 1),
 (2, 0, 'ADMINISTRACION', 'administracion', 2),
 (3, 0, 'HERRAMIENTAS', 'herramientas', 3),
 (4, 0, 'SALIR', 'exitToolStripMenuItem', 4),
 (11, 1, 'MONITOR', 'monitorToolStripMenuItem', 1),
 (12, 1, 'BUSQUEDA DE EXPEDIENTES', 'busquedaDeExpedientesToolStripMenuItem', 2),
 (13, 1, 'RESUMEN DE SERVICIOS DIARIOS', 'resumenDeServiciosDiariosToolStripMenuItem', 3),
 (14, 1, 'CAPTURA DE WHATSAPP', 'whappcaptToolStripMenuItem', 4),
 (15, 1, 'CORREGIR EXPEDIENTE', 'correctExp', 5),
 (16, 1, 'CUMPLIMIENTO HOJA DE CALIDAD', 'cumplimientohojacalidad', 6),
 (17, 1, 'BUSQUEDA DE LLAMADAS', 'busquedallamadas', 7),
 (21, 2, 'FACTURACION', 'facturacionToolStripMenuItem', 1),
 (22, 2, 'ADMINISTRACION DE FACTURAS Y SERVICIOS COBRADOS', 'administactionDeFacturasYServiciosCobradosToolStripMenuItem', 2),
 (23, 2, 'PERMISOS Y FALTAS', 'permisosYFaltasToolStripMenuItem', 3),
 (31, 3, 'MAPA DE ZONAS', 'zonasToolStripMenuItem', 1),
 (32, 3, 'MAPA DE MUNICIPIOS', 'MpiosToolStripMenuItem', 2),
 (33, 3, 'COSTOS', 'costosToolStripMenuItem', 3),
 (34, 3, 'NAVEGADOR MAPAS', 'navegadorMAPSToolStripMenuItem', 4),
 (35, 3, 'CALCULADORA IVA / RETENCION', 'calculadoraToolStripMenuItem1', 5),
 (36, 3, 'CALCULADORA', 'calculadoraToolStripMenuItem', 6),
 (37, 3, 'CREAR CLAVE', 'crearclave', 7)
ON DUPLICATE KEY UPDATE parent = VALUES(parent), mnu_dx = VALUES(mnu_dx), mnu_name = VALUES(mnu_name), mnu_order = VALUES(mnu_order);

DELIMITER //

-- Login pre-check (MainPage): the flags that show TEST / REMOTO. Unknown user: no rows.
CREATE OR REPLACE PROCEDURE allowLogin(IN usr VARCHAR(50))
BEGIN
  IF EXISTS (SELECT 1 FROM sis_users WHERE usr_name = usr AND usr_active = 0) THEN
    SELECT 'USUARIO INACTIVO' AS result;
  ELSE
    SELECT usr_pwd, usr_can_test, usr_allow_from_outisde FROM sis_users WHERE usr_name = usr;
  END IF;
END //

-- Login (MainPage): the session row; the password is checked by the program (Seguridad.Decrypt).
CREATE OR REPLACE PROCEDURE allowLogin2(IN usr VARCHAR(50), IN ext VARCHAR(20))
BEGIN
  IF EXISTS (SELECT 1 FROM sis_users WHERE usr_name = usr AND usr_active = 0) THEN
    SELECT 'USUARIO INACTIVO' AS result;
  ELSE
    SELECT usr_pwd, usr_id, usr_name, usr_full_name, usr_show_name, usr_default_ext, usr_employee_id,
           usr_role_id, usr_can_test, usr_allow_from_outisde, usr_showButtons
    FROM sis_users WHERE usr_name = usr;
  END IF;
END //

CREATE OR REPLACE PROCEDURE changePassword(IN UiD VARCHAR(20), IN UPwd VARCHAR(255))
BEGIN
  UPDATE sis_users SET usr_pwd = UPwd WHERE usr_id = CAST(UiD AS INT);
END //

CREATE OR REPLACE PROCEDURE getAllMenus(IN iUsrId VARCHAR(20))
BEGIN
  SELECT m.id, m.parent, m.mnu_dx, m.mnu_name
  FROM sis_menus m JOIN sis_user_menus um ON um.mnu_id = m.id
  WHERE um.usr_id = CAST(iUsrId AS INT)
  ORDER BY m.parent, m.mnu_order, m.id;
END //

CREATE OR REPLACE PROCEDURE getEmployeeData(IN iEmpid VARCHAR(20))
BEGIN
  SELECT emp_id, emp_showname, IFNULL(emp_pic, x'') AS emp_pic FROM employees WHERE emp_id = CAST(iEmpid AS INT);
END //

CREATE OR REPLACE PROCEDURE getSisConfig()
BEGIN
  SELECT sisiva, sisret FROM sis_config;
END //

CREATE OR REPLACE PROCEDURE getUrlByName(IN name VARCHAR(50))
BEGIN
  SELECT url_link FROM sis_urls WHERE url_name = name;
END //

CREATE OR REPLACE PROCEDURE getAllClients()
BEGIN
  SELECT cnt_id AS Id, cnt_dx AS Descripcion FROM clients WHERE cnt_active = 1 ORDER BY cnt_dx;
END //

CREATE OR REPLACE PROCEDURE getClientsForPanelAccess()
BEGIN
  SELECT cnt_id AS Id, cnt_dx AS Descripcion, cnt_color_code AS Color, IFNULL(cnt_Logo, x'') AS logo
  FROM clients WHERE cnt_panel_access = 1 AND cnt_active = 1 ORDER BY cnt_dx;
END //

CREATE OR REPLACE PROCEDURE getClientIdByName(IN pcnt_dx VARCHAR(150))
BEGIN
  SELECT cnt_id AS Id, cnt_dx FROM clients WHERE cnt_dx = pcnt_dx;
END //

-- Column 1 is the client's name (NavegadorWeb and ServociosDorbeno read it by position).
CREATE OR REPLACE PROCEDURE getClientData(IN client_id VARCHAR(20))
BEGIN
  SELECT cnt_id, cnt_dx, cnt_color_code, IFNULL(cnt_Logo, x'') AS cnt_Logo, cnt_folio, cnt_ExtExpLabel, cnt_serie
  FROM clients WHERE cnt_id = CAST(client_id AS INT);
END //

-- Services per client between two times; iCnt 0 = every client. Asistencia = getAllClients' Descripcion.
CREATE OR REPLACE PROCEDURE getServicesSummaryMonitor(IN dtStart DATETIME, IN dtEnd DATETIME, IN iCnt VARCHAR(20))
BEGIN
  SELECT c.cnt_id AS Id, c.cnt_dx AS Asistencia, COUNT(*) AS Expedientes,
         SUM(e.entry_canceled = 0 AND e.entry_close = '1900-01-01 00:00:00') AS Abiertos,
         SUM(e.entry_canceled <> 0) AS Cancelados, c.cnt_color_code AS color_code
  FROM entries e JOIN clients c ON c.cnt_id = e.entry_cnt_id
  WHERE e.entry_fecha BETWEEN dtStart AND dtEnd AND (CAST(iCnt AS INT) = 0 OR c.cnt_id = CAST(iCnt AS INT))
  GROUP BY c.cnt_id, c.cnt_dx, c.cnt_color_code
  ORDER BY c.cnt_dx;
END //

-- entry_get_DataN: in 03_app_main_captura.sql, with the columns of the capture page.

CREATE OR REPLACE PROCEDURE entry_get_OpenExps_ByEntryId(IN Pentry_id VARCHAR(20))
BEGIN
  SELECT u.usr_show_name FROM entries e JOIN sis_users u ON u.usr_id = e.entry_usr_editando
  WHERE e.entry_id = CAST(Pentry_id AS INT) AND e.entry_exp_enEdicion = 1;
END //

-- Releases the edit lock iUi holds.
CREATE OR REPLACE PROCEDURE entry_set_ExpClosed(IN iEntryId VARCHAR(20), IN iUi VARCHAR(20), IN sIP VARCHAR(45))
BEGIN
  UPDATE entries SET entry_exp_enEdicion = 0, entry_usr_editando = 0, entry_edit_ip = NULL
  WHERE entry_id = CAST(iEntryId AS INT) AND entry_usr_editando = CAST(iUi AS INT);
END //

DELIMITER ;
