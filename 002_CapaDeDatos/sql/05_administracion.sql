-- app_main, part 4: Administracion (PermisosFaltas, Adminfacts, Facturacion).
-- Loaded by .ci/db-start after 04_servicios_otros.sql; safe to load again.

USE app_main;

-- PermisosFaltas: companies, employee details, and who drives which crane on a day.
CREATE TABLE IF NOT EXISTS companies (cmp_id INT AUTO_INCREMENT PRIMARY KEY, cmp_dx VARCHAR(100) NOT NULL);

ALTER TABLE employees
  ADD COLUMN IF NOT EXISTS emp_cmp_id INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS emp_num VARCHAR(20) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS emp_puesto VARCHAR(60) NOT NULL DEFAULT '';

-- att_end earlier than att_start: the shift ends the next day. att_veh_economy = pows.veh_economy.
CREATE TABLE IF NOT EXISTS attendance (
  emp_id INT NOT NULL,
  att_date DATE NOT NULL,
  att_cmp_id INT NOT NULL DEFAULT 0,
  att_start TIME NOT NULL,
  att_end TIME NOT NULL,
  att_veh_economy VARCHAR(20) NOT NULL DEFAULT '',
  usr_id INT NOT NULL DEFAULT 0,
  att_pdt DATETIME NULL,
  PRIMARY KEY (emp_id, att_date)
);

-- Facturacion: the receiver's fiscal data per client; the issuer's (the company) in sis_emisor (one row).
ALTER TABLE clients
  ADD COLUMN IF NOT EXISTS cnt_rfc VARCHAR(13) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS cnt_razonsocial VARCHAR(254) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS cnt_cp VARCHAR(5) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS cnt_MetodoPago VARCHAR(3) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS cnt_usocfdi VARCHAR(4) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS cnt_regimenfiscal VARCHAR(3) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS cnt_CtaOrdenante VARCHAR(50) NOT NULL DEFAULT '';

CREATE TABLE IF NOT EXISTS sis_emisor (
  em_rfc VARCHAR(13) NOT NULL,
  em_nombre VARCHAR(254) NOT NULL,
  em_regimen VARCHAR(3) NOT NULL,
  em_cp VARCHAR(5) NOT NULL
);

-- Invoices (fac_st 1) and payment complements (fac_st 2). 'prf' = reserved before stamping; the CFDI Folio is fac_id.
CREATE TABLE IF NOT EXISTS facturas (
  fac_id INT AUTO_INCREMENT PRIMARY KEY,
  cnt_id INT NOT NULL DEFAULT 0,
  fac_factura VARCHAR(40) NOT NULL DEFAULT '',
  fac_foliofiscal VARCHAR(40) NOT NULL DEFAULT '',
  fac_doc LONGBLOB NULL,
  fac_docpdf LONGBLOB NULL,
  fac_comp LONGBLOB NULL,
  fac_costo DECIMAL(14,2) NOT NULL DEFAULT 0,
  fac_descripcion TEXT NULL,
  fac_st INT NOT NULL DEFAULT 1,
  usr_id INT NOT NULL DEFAULT 0,
  fac_alta DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  fac_mod DATETIME NULL,
  fac_cancelada INT NOT NULL DEFAULT 0
);
-- Services an invoice covers.
CREATE TABLE IF NOT EXISTS facturas_entries (
  fac_id INT NOT NULL,
  entry_id INT NOT NULL,
  fe_costo DECIMAL(14,2) NOT NULL DEFAULT 0,
  usr_id INT NOT NULL DEFAULT 0,
  PRIMARY KEY (fac_id, entry_id)
);
-- Complement comp_fac_id pays invoice fac_id.
CREATE TABLE IF NOT EXISTS facturas_complementos (
  comp_fac_id INT NOT NULL,
  fac_id INT NOT NULL,
  PRIMARY KEY (comp_fac_id, fac_id)
);

-- Values arrive as text; as in 03, MariaDB converts them without strict mode.
SET sql_mode = 'NO_ENGINE_SUBSTITUTION';

DELIMITER //

CREATE OR REPLACE PROCEDURE getCompanies()
BEGIN
  SELECT cmp_id, cmp_dx FROM companies ORDER BY cmp_dx;
END //

-- Column 0 the employee id, column 4 (Nombre) the name. iCmpId 0 = all; sSeed '' = all; iOps 1 = operators only; iActive 1 = active only.
CREATE OR REPLACE PROCEDURE employee_get(IN iCmpId VARCHAR(20), IN sSeed VARCHAR(150), IN iUsrId VARCHAR(20), IN iOps VARCHAR(5), IN iActive VARCHAR(5))
BEGIN
  SELECT e.emp_id AS Id, e.emp_num AS Numero, IFNULL(c.cmp_dx, '') AS Empresa, e.emp_puesto AS Puesto, e.emp_showname AS Nombre
  FROM employees e LEFT JOIN companies c ON c.cmp_id = e.emp_cmp_id
  WHERE (IFNULL(iCmpId, '0') IN ('', '0') OR e.emp_cmp_id = iCmpId)
    AND (IFNULL(sSeed, '') = '' OR e.emp_showname LIKE CONCAT('%', sSeed, '%'))
    AND (iOps <> '1' OR e.emp_is_operator = 1)
    AND (iActive <> '1' OR e.emp_active = 1)
  ORDER BY e.emp_showname;
END //

-- Attendance of a day, in the order the page reads: Id, Empleado, Grua, Inicia, Termina.
CREATE OR REPLACE PROCEDURE employee_get_attendance_time(IN iCmpId VARCHAR(20), IN iUsrId VARCHAR(20), IN dtDate VARCHAR(20))
BEGIN
  SELECT a.emp_id AS Id, e.emp_showname AS Empleado, a.att_veh_economy AS Grua, a.att_start AS Inicia, a.att_end AS Termina
  FROM attendance a JOIN employees e ON e.emp_id = a.emp_id
  WHERE a.att_date = dtDate AND (IFNULL(iCmpId, '0') IN ('', '0') OR a.att_cmp_id = iCmpId)
  ORDER BY a.att_start, e.emp_showname;
END //

-- Cranes: column 1 the economic number.
CREATE OR REPLACE PROCEDURE pow_get()
BEGIN
  SELECT veh_id AS Id, veh_economy AS Grua FROM pows WHERE veh_active = 1 ORDER BY veh_economy;
END //

-- One row per employee and day (rows already saved come again with the others).
CREATE OR REPLACE PROCEDURE employe_save_attendance_time(IN iCmpId VARCHAR(20), IN dtDate VARCHAR(20), IN pStart VARCHAR(30), IN pEnd VARCHAR(30),
  IN iEmpId VARCHAR(20), IN dEconomy VARCHAR(20), IN iUsrId VARCHAR(20), IN Pdt VARCHAR(30))
BEGIN
  INSERT INTO attendance (emp_id, att_date, att_cmp_id, att_start, att_end, att_veh_economy, usr_id, att_pdt)
  VALUES (iEmpId, dtDate, iCmpId, CAST(pStart AS TIME), CAST(pEnd AS TIME), IFNULL(dEconomy, ''), iUsrId, Pdt)
  ON DUPLICATE KEY UPDATE att_cmp_id = VALUES(att_cmp_id), att_start = VALUES(att_start), att_end = VALUES(att_end),
    att_veh_economy = VALUES(att_veh_economy), usr_id = VALUES(usr_id), att_pdt = VALUES(att_pdt);
END //

-- ELIMINAR of PermisosFaltas: the employee's attendance of that day.
CREATE OR REPLACE PROCEDURE employee_delete_attendance_time(IN dtDate VARCHAR(20), IN iEmpId VARCHAR(20), IN iUi VARCHAR(20))
BEGIN
  DELETE FROM attendance WHERE emp_id = iEmpId AND att_date = dtDate;
END //

-- Always one row: the issuer and receiver as the page parses them (attribute text without "<" and "/>").
CREATE OR REPLACE PROCEDURE GetDataClientFact(IN iClient VARCHAR(20))
BEGIN
  SELECT CONCAT('cfdi:Emisor Rfc="', IFNULL(s.em_rfc, ''), '" Nombre="', IFNULL(s.em_nombre, ''), '" RegimenFiscal="', IFNULL(s.em_regimen, ''), '"') AS emisor,
         IFNULL(s.em_cp, '') AS domemisor,
         CONCAT('cfdi:Receptor Rfc="', IFNULL(c.cnt_rfc, ''), '" Nombre="', IFNULL(c.cnt_razonsocial, ''), '" DomicilioFiscalReceptor="', IFNULL(c.cnt_cp, ''), '"') AS receptor,
         IFNULL(c.cnt_CtaOrdenante, '') AS CtaOrdenante, IFNULL(c.cnt_MetodoPago, '') AS cnt_MetodoPago,
         IFNULL(c.cnt_usocfdi, '') AS cnt_usocfdi, IFNULL(c.cnt_regimenfiscal, '') AS cnt_regimenfiscal
  FROM (SELECT 1 AS x) one
  LEFT JOIN clients c ON c.cnt_id = iClient
  LEFT JOIN (SELECT * FROM sis_emisor LIMIT 1) s ON 1 = 1;
END //

-- AllExp: the expedientes of the file, "|"-separated, with "-" also turned into "|". A service matches when its
-- expediente (blanks removed, "\" and "-" read as "|") appears there whole; the page then matches exactly.
CREATE OR REPLACE PROCEDURE ExpedientesFacturar(IN AllExp MEDIUMTEXT)
BEGIN
  SELECT entry_id, entry_expediente, entry_costo FROM entries
  WHERE entry_expediente <> ''
    AND LOCATE(CONCAT('|', REPLACE(REPLACE(REGEXP_REPLACE(entry_expediente, '\\s', ''), '\\', '|'), '-', '|'), '|'), CONCAT('|', AllExp, '|')) > 0;
END //

-- iId 0 reserves a new invoice row; otherwise stores the stamped one. Returns fac_id.
CREATE OR REPLACE PROCEDURE CrearFacCompgmt(IN iId VARCHAR(20), IN iClient VARCHAR(20), IN Factura VARCHAR(40), IN FolioFiscal VARCHAR(40),
  IN DocFact LONGBLOB, IN DocFactPdf LONGBLOB, IN FactComp LONGBLOB, IN Costo VARCHAR(30), IN Descripcion TEXT, IN stFact VARCHAR(5), IN iUi VARCHAR(20))
BEGIN
  IF IFNULL(iId, '0') IN ('', '0') THEN
    INSERT INTO facturas (cnt_id, fac_factura, fac_foliofiscal, fac_doc, fac_docpdf, fac_comp, fac_costo, fac_descripcion, fac_st, usr_id)
    VALUES (iClient, Factura, FolioFiscal, DocFact, DocFactPdf, FactComp, REPLACE(Costo, ',', ''), Descripcion, stFact, iUi);
    SELECT LAST_INSERT_ID() AS fac_id;
  ELSE
    UPDATE facturas SET cnt_id = iClient, fac_factura = Factura, fac_foliofiscal = FolioFiscal, fac_doc = DocFact, fac_docpdf = DocFactPdf,
      fac_comp = FactComp, fac_costo = REPLACE(Costo, ',', ''), fac_descripcion = Descripcion, fac_st = stFact, usr_id = iUi, fac_mod = NOW()
    WHERE fac_id = iId;
    SELECT CAST(iId AS INT) AS fac_id;
  END IF;
END //

-- A service the invoice covers (iEntryid 0 = a concept with no service).
CREATE OR REPLACE PROCEDURE FactsEntries(IN iId VARCHAR(20), IN iEntryid VARCHAR(20), IN Costo VARCHAR(30), IN iUi VARCHAR(20))
BEGIN
  IF iEntryid > 0 THEN
    INSERT INTO facturas_entries (fac_id, entry_id, fe_costo, usr_id) VALUES (iId, iEntryid, IFNULL(REPLACE(Costo, ',', ''), 0), iUi)
    ON DUPLICATE KEY UPDATE fe_costo = VALUES(fe_costo), usr_id = VALUES(usr_id);
  END IF;
END //

-- Complement iId pays invoice iFactid (the paid CFDI's Folio = its fac_id); other folios are not ours and are skipped.
CREATE OR REPLACE PROCEDURE FactsComplementos(IN iId VARCHAR(20), IN iFactid VARCHAR(40))
BEGIN
  IF iFactid REGEXP '^[0-9]+$' AND EXISTS (SELECT 1 FROM facturas WHERE fac_id = iFactid) THEN
    INSERT IGNORE INTO facturas_complementos (comp_fac_id, fac_id) VALUES (iId, iFactid);
  END IF;
END //

-- Adminfacts: services of the range with their invoice. facSt 0 = not invoiced, 1 = invoiced and not paid
-- (no complement), 2 = paid. facClient 0 = all. Only stamped, not cancelled invoices and complements count.
CREATE OR REPLACE PROCEDURE FacturasDorbeno(IN facSt VARCHAR(5), IN facClient VARCHAR(20), IN dateIni VARCHAR(20), IN dateFin VARCHAR(20), IN criterio VARCHAR(100))
BEGIN
  SELECT e.entry_expediente AS EXPEDIENTE, c.cnt_dx AS CLIENTE, DATE_FORMAT(e.entry_fecha, '%Y-%m-%d %H:%i') AS FECHA,
         e.entry_costo AS COSTO, IFNULL(f.fac_factura, '') AS FACTURA, IFNULL(f.fac_foliofiscal, '') AS UUID,
         IFNULL(p.fac_factura, '') AS COMPLEMENTO, IFNULL(p.fac_foliofiscal, '') AS `UUID COMPLEMENTO`
  FROM entries e JOIN clients c ON c.cnt_id = e.entry_cnt_id
  LEFT JOIN facturas f ON f.fac_id = (SELECT MAX(fe.fac_id) FROM facturas_entries fe JOIN facturas fi ON fi.fac_id = fe.fac_id
      WHERE fe.entry_id = e.entry_id AND fi.fac_st = 1 AND fi.fac_foliofiscal NOT IN ('', 'prf') AND fi.fac_cancelada = 0)
  LEFT JOIN facturas p ON p.fac_id = (SELECT MAX(fc.comp_fac_id) FROM facturas_complementos fc JOIN facturas pc ON pc.fac_id = fc.comp_fac_id
      WHERE fc.fac_id = f.fac_id AND pc.fac_foliofiscal NOT IN ('', 'prf') AND pc.fac_cancelada = 0)
  WHERE e.entry_canceled = 0 AND e.entry_fecha >= dateIni AND e.entry_fecha < dateFin + INTERVAL 1 DAY
    AND (IFNULL(facClient, '0') IN ('', '0') OR e.entry_cnt_id = facClient)
    AND (IFNULL(criterio, '') = '' OR e.entry_expediente LIKE CONCAT('%', criterio, '%') OR f.fac_factura LIKE CONCAT('%', criterio, '%')
         OR f.fac_foliofiscal LIKE CONCAT('%', criterio, '%'))
    AND CASE facSt WHEN '0' THEN f.fac_id IS NULL WHEN '1' THEN f.fac_id IS NOT NULL AND p.fac_id IS NULL ELSE p.fac_id IS NOT NULL END
  ORDER BY e.entry_fecha, e.entry_id;
END //

DELIMITER ;
