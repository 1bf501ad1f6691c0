-- app_main, part 3: what the other Servicios pages call (Monitor, AsignarOp, Busqueda, CorregirExp,
-- Extras / Economicos / Diferencias, HojaCalidad, ServicesReport, ServiceDataClipboardClase) and NavegadorMaps.
-- Loaded by .ci/db-start after 03_app_main_captura.sql; safe to load again.

USE app_main;

-- "Particulares" (private customers): the iParts switch of the search page.
ALTER TABLE clients ADD COLUMN IF NOT EXISTS cnt_particular INT NOT NULL DEFAULT 0;

-- Token the quality-sheet page (https://hoja-calidad.../?token) opens for a service without a PDF.
ALTER TABLE entries ADD COLUMN IF NOT EXISTS entry_document VARCHAR(200) NOT NULL DEFAULT '';

-- Reasons for differences, extras and economicos (one catalogue for the three pages).
CREATE TABLE IF NOT EXISTS difs_catalog (dif_id INT AUTO_INCREMENT PRIMARY KEY, dif_dx VARCHAR(100) NOT NULL);

-- Second list of the clipboard paste: string_reference1 = where the value of string_reference ends.
CREATE TABLE IF NOT EXISTS clipboard_adjust1 (id INT AUTO_INCREMENT PRIMARY KEY, string_reference VARCHAR(200) NOT NULL, string_reference1 VARCHAR(200) NULL);

-- Values arrive as text ("" for none); as in 03, MariaDB converts them without strict mode.
SET sql_mode = 'NO_ENGINE_SUBSTITUTION';

DELIMITER //

-- Board of the services in progress (not closed, not cancelled). The Monitor shows columns 1-4 and 7-12;
-- TR = time left to the tiempo reglamentario ("" when none), Arb = tiempo de arribo, Res = time the arrival is due.
CREATE OR REPLACE PROCEDURE getOnGoingServicesStandAloneTestAc(IN iUi VARCHAR(20))
BEGIN
  SELECT e.entry_id AS Id, e.entry_expediente AS Expediente,
         IF(YEAR(e.entry_assign) > 1900, DATE_FORMAT(e.entry_assign, '%H:%i'), '') AS Asi,
         IFNULL(t.ta_dx, '') AS Arb,
         IFNULL(DATE_FORMAT(e.entry_fecha + INTERVAL NULLIF(REGEXP_SUBSTR(t.ta_dx, '^[0-9]+'), '') MINUTE, '%H:%i'), '') AS Res,
         IF(YEAR(e.entry_t_reglam) > 1900, TIME_FORMAT(TIMEDIFF(e.entry_t_reglam, NOW()), '%H:%i:%s'), '') AS TR,
         e.entry_user_id AS ui,
         IFNULL(o.emp_showname, 'S / O') AS Operador, IFNULL(p.veh_economy, '') AS Grua,
         CONCAT_WS(', ', NULLIF(e.entry_calle_dx, ''), NULLIF(e.entry_colonia_dx, ''), NULLIF(e.entry_municipio_dx, '')) AS Origen,
         CONCAT_WS(', ', NULLIF(e.entry_d_calle_dx, ''), NULLIF(e.entry_d_colonia_dx, ''), NULLIF(e.entry_d_municipio_dx, '')) AS Destino,
         c.cnt_dx AS Cliente, e.entry_cnt_id AS `Id de Cliente`, IFNULL(t.ta_flag_color, '#FFFFFF') AS ta_flag_color
  FROM entries e JOIN clients c ON c.cnt_id = e.entry_cnt_id
  LEFT JOIN arrival_times t ON t.ta_id = e.entry_tiempo_arribo_id
  LEFT JOIN employees o ON o.emp_id = e.entry_operador_id
  LEFT JOIN pows p ON p.veh_id = e.entry_veh_id
  WHERE e.entry_canceled = 0 AND e.entry_close = '1900-01-01 00:00:00'
  ORDER BY e.entry_fecha, e.entry_id;
END //

CREATE OR REPLACE PROCEDURE AssignOperatorToService(IN Pentry_id VARCHAR(20), IN Pentry_operador_id VARCHAR(20), IN Pentry_veh_id VARCHAR(20), IN iUi VARCHAR(20))
BEGIN
  UPDATE entries SET entry_operador_id = Pentry_operador_id, entry_veh_id = Pentry_veh_id,
    entry_assign = IF(YEAR(entry_assign) = 1900 AND Pentry_operador_id > 0, NOW(), entry_assign)
  WHERE entry_id = Pentry_id;
  SELECT entry_id FROM entries WHERE entry_id = Pentry_id;
END //

-- Operators on shift now (table attendance: 05_administracion.sql); Disponible 1 = no open service assigned.
CREATE OR REPLACE PROCEDURE monitor_get_AvailableOps_Disp(IN iUi VARCHAR(20))
BEGIN
  SELECT a.att_veh_economy AS veh_economy, o.emp_showname, TIMESTAMP(a.att_date, a.att_start) AS Inicia,
         IF(EXISTS (SELECT 1 FROM entries e WHERE e.entry_operador_id = o.emp_id AND e.entry_canceled = 0
                    AND e.entry_close = '1900-01-01 00:00:00'), 0, 1) AS Disponible
  FROM attendance a JOIN employees o ON o.emp_id = a.emp_id
  WHERE a.att_date IN (CURDATE(), CURDATE() - INTERVAL 1 DAY)
    AND NOW() >= TIMESTAMP(a.att_date, a.att_start)
    AND NOW() <= TIMESTAMP(a.att_date + INTERVAL (a.att_end <= a.att_start) DAY, a.att_end)
  ORDER BY Disponible DESC, a.att_start, o.emp_showname;
END //

-- Services of today per operator (ServicesReport).
CREATE OR REPLACE PROCEDURE monitor_get_operators_Services(IN iUi VARCHAR(20))
BEGIN
  SELECT IFNULL(MAX(p.veh_economy), '') AS Grua, o.emp_showname AS Operador, COUNT(*) AS Servicios
  FROM entries e JOIN employees o ON o.emp_id = e.entry_operador_id
  LEFT JOIN pows p ON p.veh_id = e.entry_veh_id
  WHERE e.entry_fecha >= CURDATE() AND e.entry_fecha < CURDATE() + INTERVAL 1 DAY AND e.entry_canceled = 0
  GROUP BY o.emp_id, o.emp_showname
  ORDER BY Servicios DESC, o.emp_showname;
END //

-- Search page: column 0 Id, 5 the client's name (as getAllClients), 7 the expediente.
-- iClient / iTA 0 = all; iRunning 1 = open only; iDifs 1 = with differences; iParts 1 = private customers; iLimit 0 = no limit.
CREATE OR REPLACE PROCEDURE searchEntries3(IN sSeed VARCHAR(100), IN iClient VARCHAR(20), IN dtFrom VARCHAR(30), IN dtTo VARCHAR(30),
  IN iTA VARCHAR(20), IN iRunning VARCHAR(5), IN iDifs VARCHAR(5), IN iParts VARCHAR(5), IN iLimit VARCHAR(20))
BEGIN
  DECLARE v_limit BIGINT DEFAULT IF(IFNULL(iLimit, '') REGEXP '^[0-9]+$' AND iLimit > 0, iLimit, 18446744073709551615);
  SELECT e.entry_id AS Id, DATE_FORMAT(e.entry_fecha, '%Y-%m-%d %H:%i') AS Fecha, e.entry_folio AS Folio, c.cnt_serie AS Serie,
         IFNULL(t.ta_dx, '') AS Arribo, c.cnt_dx AS Cliente, e.entry_subclient AS Subcliente, e.entry_expediente AS Expediente,
         IFNULL(o.emp_showname, '') AS Operador, IFNULL(p.veh_economy, '') AS Grua,
         CONCAT_WS(', ', NULLIF(e.entry_calle_dx, ''), NULLIF(e.entry_colonia_dx, ''), NULLIF(e.entry_municipio_dx, '')) AS Origen,
         CONCAT_WS(', ', NULLIF(e.entry_d_calle_dx, ''), NULLIF(e.entry_d_colonia_dx, ''), NULLIF(e.entry_d_municipio_dx, '')) AS Destino,
         e.entry_costo AS Costo, e.entry_extra AS Extras, e.entry_xtended_total AS Economicos, e.entry_diferencia AS Difs,
         e.entry_costo + e.entry_extra + e.entry_xtended_total + e.entry_diferencia AS Total,
         IF(e.entry_canceled <> 0, 'CANCELADO', IF(e.entry_close > '1900-01-01 00:00:00', 'CERRADO', 'ABIERTO')) AS Estado
  FROM entries e JOIN clients c ON c.cnt_id = e.entry_cnt_id
  LEFT JOIN arrival_times t ON t.ta_id = e.entry_tiempo_arribo_id
  LEFT JOIN employees o ON o.emp_id = e.entry_operador_id
  LEFT JOIN pows p ON p.veh_id = e.entry_veh_id
  WHERE e.entry_fecha BETWEEN dtFrom AND dtTo
    AND (IFNULL(sSeed, '') = '' OR e.entry_expediente LIKE CONCAT('%', sSeed, '%') OR e.entry_folio LIKE CONCAT('%', sSeed, '%')
         OR e.entry_titular LIKE CONCAT('%', sSeed, '%') OR e.entry_placas LIKE CONCAT('%', sSeed, '%'))
    AND (IFNULL(iClient, '0') IN ('', '0') OR e.entry_cnt_id = iClient)
    AND (IFNULL(iTA, '0') IN ('', '0') OR e.entry_tiempo_arribo_id = iTA)
    AND (iRunning <> '1' OR (e.entry_canceled = 0 AND e.entry_close = '1900-01-01 00:00:00'))
    AND (iDifs <> '1' OR EXISTS (SELECT 1 FROM entry_difs d WHERE d.entry_id = e.entry_id AND d.deleted_at IS NULL))
    AND (iParts <> '1' OR c.cnt_particular = 1)
  ORDER BY e.entry_fecha DESC, e.entry_id DESC
  LIMIT v_limit;
END //

-- CorregirExp. iType 0: expediente sOldExp -> sNewExp; 1: folio sOldFolio -> sNewFolio; -1: expediente sOldExp
-- from client iOldClient to iNewClient. Client 0 = any client. VIEJO 1 = the service to fix exists; NUEVO 1 = the new key is taken.
CREATE OR REPLACE PROCEDURE validateFixExpedienteNew(IN sOldExp VARCHAR(60), IN sNewExp VARCHAR(60), IN iUi VARCHAR(20), IN iType VARCHAR(5),
  IN sOldFolio VARCHAR(20), IN sNewFolio VARCHAR(20), IN iOldClient VARCHAR(20), IN iNewClient VARCHAR(20))
BEGIN
  IF iType = '0' THEN
    SELECT EXISTS (SELECT 1 FROM entries WHERE entry_expediente = sOldExp AND (iOldClient = '0' OR entry_cnt_id = iOldClient)) AS VIEJO,
           EXISTS (SELECT 1 FROM entries n WHERE n.entry_expediente = sNewExp AND n.entry_cnt_id IN
                   (SELECT entry_cnt_id FROM entries WHERE entry_expediente = sOldExp AND (iOldClient = '0' OR entry_cnt_id = iOldClient))) AS NUEVO;
  ELSEIF iType = '1' THEN
    SELECT EXISTS (SELECT 1 FROM entries WHERE entry_folio = sOldFolio AND (iOldClient = '0' OR entry_cnt_id = iOldClient)
                   AND (sOldExp = '' OR entry_expediente = sOldExp)) AS VIEJO,
           EXISTS (SELECT 1 FROM entries WHERE entry_folio = sNewFolio AND (iOldClient = '0' OR entry_cnt_id = iOldClient)) AS NUEVO;
  ELSE
    SELECT EXISTS (SELECT 1 FROM entries WHERE entry_expediente = sOldExp AND entry_cnt_id = iOldClient) AS VIEJO,
           EXISTS (SELECT 1 FROM entries WHERE entry_expediente = sOldExp AND entry_cnt_id = iNewClient) AS NUEVO;
  END IF;
END //

-- Makes the change validateFixExpedienteNew allowed (VIEJO 1, NUEVO 0); otherwise changes nothing.
CREATE OR REPLACE PROCEDURE changeFixExpediente(IN sOldExp VARCHAR(60), IN sNewExp VARCHAR(60), IN iUi VARCHAR(20), IN iType VARCHAR(5),
  IN sOldFolio VARCHAR(20), IN sNewFolio VARCHAR(20), IN iOldClient VARCHAR(20), IN iNewClient VARCHAR(20))
BEGIN
  IF iType = '0' THEN
    IF sNewExp <> '' AND NOT EXISTS (SELECT 1 FROM entries n WHERE n.entry_expediente = sNewExp AND n.entry_cnt_id IN
         (SELECT entry_cnt_id FROM entries WHERE entry_expediente = sOldExp AND (iOldClient = '0' OR entry_cnt_id = iOldClient))) THEN
      UPDATE entries SET entry_expediente = sNewExp WHERE entry_expediente = sOldExp AND (iOldClient = '0' OR entry_cnt_id = iOldClient);
    END IF;
  ELSEIF iType = '1' THEN
    IF NOT EXISTS (SELECT 1 FROM entries WHERE entry_folio = sNewFolio AND (iOldClient = '0' OR entry_cnt_id = iOldClient)) THEN
      UPDATE entries SET entry_folio = sNewFolio WHERE entry_folio = sOldFolio AND (iOldClient = '0' OR entry_cnt_id = iOldClient)
        AND (sOldExp = '' OR entry_expediente = sOldExp);
    END IF;
  ELSE
    IF iNewClient <> '0' AND NOT EXISTS (SELECT 1 FROM entries WHERE entry_expediente = sOldExp AND entry_cnt_id = iNewClient) THEN
      UPDATE entries SET entry_cnt_id = iNewClient WHERE entry_expediente = sOldExp AND entry_cnt_id = iOldClient;
    END IF;
  END IF;
END //

CREATE OR REPLACE PROCEDURE getDifs()
BEGIN
  SELECT dif_id, dif_dx FROM difs_catalog ORDER BY dif_dx;
END //

-- Differences of a service (DiferenciasDorbeno). iId = the reason (difs_catalog); entry_diferencia keeps the sum.
CREATE OR REPLACE PROCEDURE entry_save_Dif(IN iCntId VARCHAR(20), IN sExp VARCHAR(60), IN s2ndKey VARCHAR(60), IN sSerie VARCHAR(10),
  IN sFolio VARCHAR(20), IN iId VARCHAR(20), IN damnt VARCHAR(30), IN iUI VARCHAR(20), IN sDifDX TEXT, IN iEntryId VARCHAR(20), IN iTax VARCHAR(5))
BEGIN
  DECLARE v_entry INT DEFAULT iEntryId;
  IF IFNULL(v_entry, 0) <= 0 THEN
    SELECT entry_id INTO v_entry FROM entries WHERE entry_cnt_id = iCntId AND entry_expediente = sExp;
  END IF;
  INSERT INTO entry_difs (entry_id, dif_id, amount, tax, obs, usr_id) VALUES (v_entry, iId, REPLACE(damnt, ',', ''), iTax, sDifDX, iUI);
  UPDATE entries SET entry_diferencia = (SELECT IFNULL(SUM(amount), 0) FROM entry_difs WHERE entry_id = v_entry AND deleted_at IS NULL)
  WHERE entry_id = v_entry;
END //

-- Column 0 is the row id the page deletes by.
CREATE OR REPLACE PROCEDURE getEntryDifs(IN iCntId VARCHAR(20), IN sExp VARCHAR(60), IN s2ndKey VARCHAR(60), IN sSerie VARCHAR(10), IN sFolio VARCHAR(20))
BEGIN
  SELECT d.id AS Id, IFNULL(k.dif_dx, '') AS Motivo, d.amount AS Monto, IF(d.tax = 1, 'SI', 'NO') AS IVA,
         IFNULL(d.obs, '') AS Observaciones, IFNULL(u.usr_show_name, '') AS Usuario, d.created_at AS Fecha
  FROM entry_difs d JOIN entries e ON e.entry_id = d.entry_id
  LEFT JOIN difs_catalog k ON k.dif_id = d.dif_id LEFT JOIN sis_users u ON u.usr_id = d.usr_id
  WHERE e.entry_cnt_id = iCntId AND e.entry_expediente = sExp AND d.deleted_at IS NULL
  ORDER BY d.id;
END //

CREATE OR REPLACE PROCEDURE entry_delete_Dif(IN iCntId VARCHAR(20), IN sExp VARCHAR(60), IN s2ndKey VARCHAR(60), IN sSerie VARCHAR(10),
  IN sFolio VARCHAR(20), IN iId VARCHAR(20), IN iUi VARCHAR(20))
BEGIN
  DECLARE v_entry INT;
  SELECT entry_id INTO v_entry FROM entry_difs WHERE id = iId;
  UPDATE entry_difs SET deleted_at = NOW(), deleted_by = iUi WHERE id = iId AND deleted_at IS NULL;
  UPDATE entries SET entry_diferencia = (SELECT IFNULL(SUM(amount), 0) FROM entry_difs WHERE entry_id = v_entry AND deleted_at IS NULL)
  WHERE entry_id = v_entry;
END //

-- Economicos (entry_save_Xtended is in 03): column 0 id, 1 folio, 2 amount, 3 concept.
CREATE OR REPLACE PROCEDURE entry_get_Xtended(IN iEntryId VARCHAR(20))
BEGIN
  SELECT x.id AS Id, x.x_folio AS Folio, x.amount AS Monto, IFNULL(x.obs, '') AS Concepto,
         IFNULL(u.usr_show_name, '') AS Usuario, x.created_at AS Fecha
  FROM entry_xtended x LEFT JOIN sis_users u ON u.usr_id = x.usr_id
  WHERE x.entry_id = iEntryId AND x.deleted_at IS NULL ORDER BY x.id;
END //

CREATE OR REPLACE PROCEDURE entry_delete_Xtended(IN iId VARCHAR(20), IN iUI VARCHAR(20))
BEGIN
  DECLARE v_entry INT;
  SELECT entry_id INTO v_entry FROM entry_xtended WHERE id = iId;
  UPDATE entry_xtended SET deleted_at = NOW(), deleted_by = iUI WHERE id = iId AND deleted_at IS NULL;
  UPDATE entries SET entry_xtended_total = (SELECT IFNULL(SUM(amount), 0) FROM entry_xtended WHERE entry_id = v_entry AND deleted_at IS NULL)
  WHERE entry_id = v_entry;
END //

-- Extras (ExtrasDorbeno): sExtras = the reason's text; entry_extra keeps the sum.
CREATE OR REPLACE PROCEDURE saveEntryExtras3(IN iCntId VARCHAR(20), IN sExp VARCHAR(60), IN s2ndKey VARCHAR(60), IN sSerie VARCHAR(10),
  IN sFolio VARCHAR(20), IN sExtras VARCHAR(100), IN damnt VARCHAR(30), IN iUI VARCHAR(20), IN sDifDX TEXT, IN iEntryId VARCHAR(20), IN iNeto VARCHAR(5))
BEGIN
  DECLARE v_entry INT DEFAULT iEntryId;
  IF IFNULL(v_entry, 0) <= 0 THEN
    SELECT entry_id INTO v_entry FROM entries WHERE entry_cnt_id = iCntId AND entry_expediente = sExp;
  END IF;
  INSERT INTO entry_extras (entry_id, concept, amount, neto, obs, usr_id) VALUES (v_entry, IFNULL(sExtras, ''), REPLACE(damnt, ',', ''), iNeto, sDifDX, iUI);
  UPDATE entries SET entry_extra = (SELECT IFNULL(SUM(amount), 0) FROM entry_extras WHERE entry_id = v_entry AND deleted_at IS NULL)
  WHERE entry_id = v_entry;
END //

-- Column 0 id, column 2 the amount the page takes off the service's extras.
CREATE OR REPLACE PROCEDURE getEntryExtras(IN iEntryId VARCHAR(20))
BEGIN
  SELECT x.id AS Id, x.concept AS Concepto, x.amount AS Monto, IF(x.neto = 1, 'SI', 'NO') AS Neto,
         IFNULL(x.obs, '') AS Observaciones, IFNULL(u.usr_show_name, '') AS Usuario, x.created_at AS Fecha
  FROM entry_extras x LEFT JOIN sis_users u ON u.usr_id = x.usr_id
  WHERE x.entry_id = iEntryId AND x.deleted_at IS NULL ORDER BY x.id;
END //

CREATE OR REPLACE PROCEDURE deleteEntryExtra(IN iId VARCHAR(20))
BEGIN
  DECLARE v_entry INT;
  SELECT entry_id INTO v_entry FROM entry_extras WHERE id = iId;
  UPDATE entry_extras SET deleted_at = NOW() WHERE id = iId AND deleted_at IS NULL;
  UPDATE entries SET entry_extra = (SELECT IFNULL(SUM(amount), 0) FROM entry_extras WHERE entry_id = v_entry AND deleted_at IS NULL)
  WHERE entry_id = v_entry;
END //

-- Quality-sheet compliance (HojaCalidad): services of the range; NO (entry_id, numeric) is looked up in
-- app_system.sisadmin_sheetquality; column 1 must be CLIENTE. criterio: part of the expediente, client, folio or operator.
CREATE OR REPLACE PROCEDURE CumplimientoHojaCalidad(IN criterio VARCHAR(100), IN fechaIni VARCHAR(30), IN fechaFin VARCHAR(30))
BEGIN
  SELECT e.entry_id AS `NO`, c.cnt_dx AS CLIENTE, e.entry_expediente AS EXPEDIENTE, e.entry_folio AS FOLIO,
         DATE_FORMAT(e.entry_fecha, '%Y-%m-%d %H:%i') AS FECHA, IFNULL(o.emp_showname, '') AS OPERADOR, IFNULL(p.veh_economy, '') AS GRUA,
         e.entry_folio_calidad AS CALIDAD, e.entry_termino AS TERMINO
  FROM entries e JOIN clients c ON c.cnt_id = e.entry_cnt_id
  LEFT JOIN employees o ON o.emp_id = e.entry_operador_id LEFT JOIN pows p ON p.veh_id = e.entry_veh_id
  WHERE e.entry_canceled = 0 AND e.entry_fecha BETWEEN fechaIni AND fechaFin
    AND (IFNULL(criterio, '') = '' OR e.entry_expediente LIKE CONCAT('%', criterio, '%') OR c.cnt_dx LIKE CONCAT('%', criterio, '%')
         OR e.entry_folio LIKE CONCAT('%', criterio, '%') OR o.emp_showname LIKE CONCAT('%', criterio, '%'))
  ORDER BY e.entry_fecha, e.entry_id;
END //

CREATE OR REPLACE PROCEDURE ObtenerDocumentoEntry(IN iHC VARCHAR(20))
BEGIN
  SELECT entry_document FROM entries WHERE entry_id = iHC;
END //

CREATE OR REPLACE PROCEDURE get_clipboard_adjust1()
BEGIN
  SELECT string_reference, string_reference1 FROM clipboard_adjust1 ORDER BY id;
END //

DELIMITER ;
