-- app_main, part 2: what the service capture page (ServociosDorbeno) calls.
-- Loaded by .ci/db-start after 01_app_main.sql; safe to load again.

USE app_main;

-- The capture page's columns of entries: one per value expediente_SaveN stores that entry_get_DataN
-- gives back (the page fills the control named "P" + column).
ALTER TABLE entries
  ADD COLUMN IF NOT EXISTS entry_subclient VARCHAR(150) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_user_id INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_user_ext VARCHAR(10) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_Open DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
  ADD COLUMN IF NOT EXISTS entry_assign DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
  ADD COLUMN IF NOT EXISTS entry_autoriza VARCHAR(150) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_grua_tipo_id INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_tiempo_arribo_id INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_costo DECIMAL(12,2) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_vehiculo VARCHAR(50) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_modelo VARCHAR(10) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_color VARCHAR(50) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_placas VARCHAR(20) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_vin VARCHAR(30) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_falla VARCHAR(255) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_operador_id INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_veh_id INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_op_has_cash DECIMAL(12,2) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_contacto VARCHAR(255) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_contact_time DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
  ADD COLUMN IF NOT EXISTS entry_termino DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
  ADD COLUMN IF NOT EXISTS entry_tiempomuerto DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
  ADD COLUMN IF NOT EXISTS entry_has_tiempo_muerto INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_municipio_id INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_municipio_dx VARCHAR(100) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_colonia_dx VARCHAR(50) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_calle_dx VARCHAR(50) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_num VARCHAR(20) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_ubicacion VARCHAR(500) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_d_municipio_id INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_d_municipio_dx VARCHAR(100) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_d_colonia_dx VARCHAR(50) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_d_calle_dx VARCHAR(50) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_d_num VARCHAR(20) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_destino VARCHAR(500) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_titular VARCHAR(150) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_kms DECIMAL(10,2) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_diferencia DECIMAL(12,2) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_horaespera_id VARCHAR(20) NOT NULL DEFAULT '0',
  ADD COLUMN IF NOT EXISTS entry_siniestro INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_Auxilio_Vial INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_observaciones TEXT NULL,
  ADD COLUMN IF NOT EXISTS entry_st INT NOT NULL DEFAULT 1,
  ADD COLUMN IF NOT EXISTS entry_service_type_id INT NOT NULL DEFAULT 1,
  ADD COLUMN IF NOT EXISTS entry_brand_id INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_t_reglam DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
  ADD COLUMN IF NOT EXISTS entry_extra DECIMAL(12,2) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_xtended_total DECIMAL(12,2) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_comision DECIMAL(12,2) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_origen_url VARCHAR(500) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_destino_url VARCHAR(500) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_DREP INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS entry_folio_calidad VARCHAR(50) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS entry_QuienRecibe VARCHAR(150) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS chkReqFact INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS formaDePago VARCHAR(50) NOT NULL DEFAULT '0',
  ADD COLUMN IF NOT EXISTS entry_bank VARCHAR(50) NOT NULL DEFAULT '0';

-- Operators and tow trucks.
ALTER TABLE employees
  ADD COLUMN IF NOT EXISTS emp_is_operator INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS emp_active INT NOT NULL DEFAULT 1;

CREATE TABLE IF NOT EXISTS pows (
  veh_id INT AUTO_INCREMENT PRIMARY KEY,
  veh_economy VARCHAR(20) NOT NULL,
  veh_powtype VARCHAR(30) NOT NULL DEFAULT '',
  emp_id INT NULL,                        -- the operator who usually drives it
  veh_active INT NOT NULL DEFAULT 1
);

-- Catalogues of the capture page.
CREATE TABLE IF NOT EXISTS subaccounts (sub_id INT AUTO_INCREMENT PRIMARY KEY, cnt_id INT NOT NULL, sub_dx VARCHAR(150) NOT NULL);
CREATE TABLE IF NOT EXISTS authorizers (auth_id INT AUTO_INCREMENT PRIMARY KEY, cnt_id INT NOT NULL, auth_fullname VARCHAR(150) NOT NULL);
-- ta_dx holds the minutes (e.g. "60 MIN"); ta_flag_color: '#RRGGBB' or a colour name.
CREATE TABLE IF NOT EXISTS arrival_times (ta_id INT AUTO_INCREMENT PRIMARY KEY, ta_dx VARCHAR(50) NOT NULL, ta_flag_color VARCHAR(20) NOT NULL DEFAULT '#FFFFFF');
CREATE TABLE IF NOT EXISTS brands (brand_id INT AUTO_INCREMENT PRIMARY KEY, brand_dx VARCHAR(50) NOT NULL);
CREATE TABLE IF NOT EXISTS cars (car_id INT AUTO_INCREMENT PRIMARY KEY, brand_id INT NOT NULL, car_dx VARCHAR(50) NOT NULL);
CREATE TABLE IF NOT EXISTS colors (color_id INT AUTO_INCREMENT PRIMARY KEY, color_dx VARCHAR(50) NOT NULL);
-- The page picks a type by position (pow_order): 1 up to 3.5 t, 2 up to 5 t, 3 over 10 t, 4 from 5 to 10 t.
CREATE TABLE IF NOT EXISTS pow_types (pow_id INT AUTO_INCREMENT PRIMARY KEY, pow_type VARCHAR(50) NOT NULL, pow_order INT NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cities (city_id INT AUTO_INCREMENT PRIMARY KEY, city_dx VARCHAR(100) NOT NULL);
CREATE TABLE IF NOT EXISTS colonies (colony_id INT AUTO_INCREMENT PRIMARY KEY, city_id INT NOT NULL, colony_dx VARCHAR(100) NOT NULL);
CREATE TABLE IF NOT EXISTS streets (street_id INT AUTO_INCREMENT PRIMARY KEY, colony_id INT NOT NULL, street_dx VARCHAR(100) NOT NULL);
CREATE TABLE IF NOT EXISTS fails (fail_id INT AUTO_INCREMENT PRIMARY KEY, fail_dx VARCHAR(150) NOT NULL);

-- Follow-up calls of a service.
CREATE TABLE IF NOT EXISTS entry_followups (
  fu_id INT AUTO_INCREMENT PRIMARY KEY,
  entry_id INT NOT NULL,
  fu_ts DATETIME NOT NULL,
  fu_caller TEXT NULL,
  fu_comments TEXT NULL,
  usr_id INT NOT NULL DEFAULT 0
);

-- Amounts added to a service: economicos / invoice folios (xtended), extras, differences.
CREATE TABLE IF NOT EXISTS entry_xtended (
  id INT AUTO_INCREMENT PRIMARY KEY,
  entry_id INT NOT NULL,
  x_folio VARCHAR(40) NOT NULL DEFAULT '',
  amount DECIMAL(12,2) NOT NULL DEFAULT 0,
  obs TEXT NULL,
  usr_id INT NOT NULL DEFAULT 0,
  created_at DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  deleted_at DATETIME NULL,
  deleted_by INT NULL
);
CREATE TABLE IF NOT EXISTS entry_extras (
  id INT AUTO_INCREMENT PRIMARY KEY,
  entry_id INT NOT NULL,
  concept VARCHAR(100) NOT NULL DEFAULT '',
  amount DECIMAL(12,2) NOT NULL DEFAULT 0,
  neto INT NOT NULL DEFAULT 0,
  obs TEXT NULL,
  usr_id INT NOT NULL DEFAULT 0,
  created_at DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  deleted_at DATETIME NULL
);
CREATE TABLE IF NOT EXISTS entry_difs (
  id INT AUTO_INCREMENT PRIMARY KEY,
  entry_id INT NOT NULL,
  dif_id INT NOT NULL DEFAULT 0,
  amount DECIMAL(12,2) NOT NULL DEFAULT 0,
  tax INT NOT NULL DEFAULT 0,
  obs TEXT NULL,
  usr_id INT NOT NULL DEFAULT 0,
  created_at DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  deleted_at DATETIME NULL,
  deleted_by INT NULL
);

-- Quoted expedientes (the "cotizado" switch): the quote text kept until the service is saved.
CREATE TABLE IF NOT EXISTS exp_cotizado (exp VARCHAR(60) PRIMARY KEY, costo TEXT NULL, ts DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);

-- Tariff per client, city and tow-truck type; kms_type 1 = auxilio vial, 2 = asistencia.
CREATE TABLE IF NOT EXISTS client_costs (
  kms_id INT AUTO_INCREMENT PRIMARY KEY,
  kms_city INT NOT NULL,
  kms_client_id INT NOT NULL,
  kms_pow_type INT NOT NULL,
  kms_flags INT NOT NULL DEFAULT 0,
  kms_type INT NOT NULL DEFAULT 2,
  kms_costo DECIMAL(12,2) NOT NULL DEFAULT 0,
  kms_kilometros DECIMAL(10,2) NOT NULL DEFAULT 0,
  UNIQUE (kms_city, kms_client_id, kms_pow_type, kms_flags)
);

-- Pasting a portal's text into the capture form (ServiceDataClipboardClase).
CREATE TABLE IF NOT EXISTS clipboard_portal (id INT AUTO_INCREMENT PRIMARY KEY, field VARCHAR(60) NOT NULL, string_reference VARCHAR(200) NOT NULL, string_next VARCHAR(200) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS clipboard_adjust (id INT AUTO_INCREMENT PRIMARY KEY, string_reference VARCHAR(500) NOT NULL, string_replace VARCHAR(500) NOT NULL);
CREATE TABLE IF NOT EXISTS clipboard_lost (id INT AUTO_INCREMENT PRIMARY KEY, clipboard MEDIUMTEXT NULL, ts DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);

-- The page sends every value as text ("" for none, "True"/"False", "1,250.00"); these procedures run
-- without strict mode so that such text goes into numeric columns as MariaDB converts it (dates: CAST, else 1900-01-01).
SET sql_mode = 'NO_ENGINE_SUBSTITUTION';

DELIMITER //

CREATE OR REPLACE PROCEDURE getSubClients(IN iClientid VARCHAR(20))
BEGIN
  SELECT sub_dx AS Descripcion, sub_id AS cnt_id FROM subaccounts WHERE cnt_id = iClientid ORDER BY sub_dx;
END //

CREATE OR REPLACE PROCEDURE getAuths(IN iClientid VARCHAR(20))
BEGIN
  SELECT auth_fullname FROM authorizers WHERE cnt_id = iClientid ORDER BY auth_fullname;
END //

-- Also called as getTA (BusquedaServiciosDorbeno).
CREATE OR REPLACE PROCEDURE getTa()
BEGIN
  SELECT ta_id, ta_dx, ta_flag_color FROM arrival_times ORDER BY ta_id;
END //

CREATE OR REPLACE PROCEDURE getBrands()
BEGIN
  SELECT brand_id, brand_dx FROM brands ORDER BY brand_dx;
END //

-- Pbrand_id -1: every car.
CREATE OR REPLACE PROCEDURE getCarsByBrand(IN Pbrand_id VARCHAR(20))
BEGIN
  SELECT car_id, car_dx FROM cars WHERE Pbrand_id = '-1' OR brand_id = Pbrand_id ORDER BY car_dx;
END //

CREATE OR REPLACE PROCEDURE getColors()
BEGIN
  SELECT color_id, color_dx FROM colors ORDER BY color_dx;
END //

CREATE OR REPLACE PROCEDURE getPowTypes()
BEGIN
  SELECT pow_id, pow_type FROM pow_types ORDER BY pow_order, pow_id;
END //

CREATE OR REPLACE PROCEDURE getCities()
BEGIN
  SELECT city_id, city_dx FROM cities ORDER BY city_dx;
END //

CREATE OR REPLACE PROCEDURE getColonies(IN iCity VARCHAR(20))
BEGIN
  SELECT colony_id, colony_dx FROM colonies WHERE city_id = iCity ORDER BY colony_dx;
END //

CREATE OR REPLACE PROCEDURE getstreets(IN iColony VARCHAR(20))
BEGIN
  SELECT street_id, street_dx FROM streets WHERE colony_id = iColony ORDER BY street_dx;
END //

CREATE OR REPLACE PROCEDURE getFails()
BEGIN
  SELECT fail_id, fail_dx FROM fails ORDER BY fail_dx;
END //

CREATE OR REPLACE PROCEDURE getOperatorsList()
BEGIN
  SELECT emp_id, emp_showname FROM employees WHERE emp_is_operator = 1 AND emp_active = 1 ORDER BY emp_showname;
END //

CREATE OR REPLACE PROCEDURE getPows()
BEGIN
  SELECT veh_id, veh_economy, veh_powtype FROM pows WHERE veh_active = 1 ORDER BY veh_economy;
END //

CREATE OR REPLACE PROCEDURE getOperatorPow(IN iOId VARCHAR(20))
BEGIN
  SELECT veh_economy FROM pows WHERE emp_id = iOId AND veh_active = 1 LIMIT 1;
END //

-- Saves the capture form: Pentry_id <= 0 inserts, otherwise updates. Answers one row "result": 'ok' or the reason.
CREATE OR REPLACE PROCEDURE expediente_SaveN(
  IN Pentry_id VARCHAR(20), IN iClient VARCHAR(20), IN sSubClient VARCHAR(150), IN sExpediente VARCHAR(60),
  IN sAutoriza VARCHAR(150), IN iUi VARCHAR(20), IN Pentry_open VARCHAR(30), IN Pentry_fecha VARCHAR(30),
  IN Pentry_assign VARCHAR(30), IN Pentry_autoriza VARCHAR(150), IN Pentry_grua_tipo_id VARCHAR(20),
  IN Pentry_tiempo_arribo_id VARCHAR(20), IN Pentry_costo VARCHAR(30), IN Pentry_vehiculo VARCHAR(50),
  IN Pentry_modelo VARCHAR(10), IN Pentry_color VARCHAR(50), IN Pentry_placas VARCHAR(20), IN Pentry_vin VARCHAR(30),
  IN Pentry_falla VARCHAR(255), IN Pentry_operador_id VARCHAR(20), IN Pentry_veh_id VARCHAR(20),
  IN Pentry_op_has_cash VARCHAR(30), IN Pentry_contacto VARCHAR(255), IN Pentry_contact_time VARCHAR(30),
  IN Pentry_termino_id VARCHAR(5), IN Pentry_termino VARCHAR(30), IN Pentry_tiempomuerto_id VARCHAR(5),
  IN Pentry_has_tiempo_muerto VARCHAR(5), IN Pentry_tiempomuerto VARCHAR(30), IN Pentry_municipio_id VARCHAR(20),
  IN Pentry_colonia_id VARCHAR(20), IN Pentry_calle_id VARCHAR(20), IN Pentry_num VARCHAR(20), IN Pentry_CP VARCHAR(10),
  IN Pentry_ubicacion VARCHAR(500), IN Pentry_d_municipio_id VARCHAR(20), IN Pentry_d_colonia_id VARCHAR(20),
  IN Pentry_d_calle_id VARCHAR(20), IN Pentry_d_num VARCHAR(20), IN Pentry_d_CP VARCHAR(10), IN Pentry_destino VARCHAR(500),
  IN Pentry_titular VARCHAR(150), IN Pentry_kms VARCHAR(20), IN Pentry_diferencia VARCHAR(30),
  IN Pentry_horaespera_id VARCHAR(20), IN Pentry_horaespera VARCHAR(20), IN Pentry_maniobras VARCHAR(50),
  IN Pentry_siniestro VARCHAR(5), IN Pentry_economico VARCHAR(50), IN Pentry_facturacion VARCHAR(50),
  IN Pentry_terrazeria VARCHAR(50), IN Pentry_carga VARCHAR(50), IN Pentry_sierra VARCHAR(50),
  IN Pentry_observaciones TEXT, IN Pentry_close VARCHAR(30), IN Pentry_canceled VARCHAR(5), IN Pst VARCHAR(5),
  IN Pservice_type_id VARCHAR(5), IN Pentry_brand_id VARCHAR(20), IN Pentry_t_reglam VARCHAR(30),
  IN Pentry_Auxilio_Vial VARCHAR(5), IN Pentry_extra VARCHAR(30), IN Pentry_xtended_total VARCHAR(30),
  IN Pentry_municipio_dx VARCHAR(100), IN Pentry_colonia_dx VARCHAR(50), IN Pentry_calle_dx VARCHAR(50),
  IN Pentry_d_municipio_dx VARCHAR(100), IN Pentry_d_colonia_dx VARCHAR(50), IN Pentry_d_calle_dx VARCHAR(50),
  IN Pentry_folio VARCHAR(20), IN Pentry_op_has_cashBenef VARCHAR(30), IN PDREP VARCHAR(5), IN SinCom VARCHAR(5),
  IN Pentry_origen_url VARCHAR(500), IN Pentry_destino_url VARCHAR(500), IN Puser_ext VARCHAR(10), IN PSurvey VARCHAR(5),
  IN entry_XFer VARCHAR(5), IN sVer VARCHAR(20), IN sFolioCalidad VARCHAR(50), IN Pentry_QuienRecibe VARCHAR(150),
  IN Pentry_Comision VARCHAR(30), IN PchkReqFact VARCHAR(5), IN PformaDePago VARCHAR(50), IN Pentry_bank VARCHAR(50),
  IN Pclient_email VARCHAR(150))
proc: BEGIN
  DECLARE v_id INT DEFAULT Pentry_id;
  DECLARE v_folio VARCHAR(20) DEFAULT Pentry_folio;
  DECLARE v_assign VARCHAR(30) DEFAULT IF(IFNULL(Pentry_assign, '') = '' AND Pentry_operador_id > 0, NOW(), Pentry_assign);

  IF IFNULL(sExpediente, '') = '' THEN
    SELECT 'FALTA EL NUMERO DE EXPEDIENTE' AS result;
    LEAVE proc;
  END IF;
  IF EXISTS (SELECT 1 FROM entries WHERE entry_cnt_id = iClient AND entry_expediente = sExpediente AND entry_id <> v_id) THEN
    SELECT CONCAT('EL EXPEDIENTE ', sExpediente, ' YA EXISTE PARA ESTE CLIENTE') AS result;
    LEAVE proc;
  END IF;
  IF v_id > 0 AND NOT EXISTS (SELECT 1 FROM entries WHERE entry_id = v_id) THEN
    SELECT 'EL EXPEDIENTE NO EXISTE' AS result;
    LEAVE proc;
  END IF;

  IF v_id <= 0 THEN
    IF v_folio = '-1' THEN
      SELECT cnt_folio INTO v_folio FROM clients WHERE cnt_id = iClient FOR UPDATE;
      UPDATE clients SET cnt_folio = cnt_folio + 1 WHERE cnt_id = iClient;
    END IF;
    INSERT INTO entries (entry_cnt_id, entry_expediente, entry_folio) VALUES (iClient, sExpediente, IFNULL(v_folio, ''));
    SET v_id = LAST_INSERT_ID();
  END IF;

  UPDATE entries SET
    entry_cnt_id = iClient, entry_expediente = sExpediente, entry_subclient = IFNULL(sSubClient, ''),
    entry_user_id = iUi, entry_user_ext = IFNULL(Puser_ext, ''),
    entry_Open = IFNULL(CAST(Pentry_open AS DATETIME), '1900-01-01'), entry_fecha = IFNULL(CAST(Pentry_fecha AS DATETIME), '1900-01-01'), entry_assign = IFNULL(CAST(v_assign AS DATETIME), '1900-01-01'),
    entry_autoriza = IFNULL(Pentry_autoriza, ''), entry_grua_tipo_id = Pentry_grua_tipo_id,
    entry_tiempo_arribo_id = Pentry_tiempo_arribo_id, entry_costo = REPLACE(Pentry_costo, ',', ''),
    entry_vehiculo = IFNULL(Pentry_vehiculo, ''), entry_modelo = IFNULL(Pentry_modelo, ''), entry_color = IFNULL(Pentry_color, ''),
    entry_placas = IFNULL(Pentry_placas, ''), entry_vin = IFNULL(Pentry_vin, ''), entry_falla = IFNULL(Pentry_falla, ''),
    entry_operador_id = Pentry_operador_id, entry_veh_id = Pentry_veh_id,
    entry_op_has_cash = REPLACE(Pentry_op_has_cash, ',', ''), entry_contacto = IFNULL(Pentry_contacto, ''),
    entry_contact_time = IFNULL(CAST(Pentry_contact_time AS DATETIME), '1900-01-01'), entry_termino = IFNULL(CAST(Pentry_termino AS DATETIME), '1900-01-01'), entry_tiempomuerto = IFNULL(CAST(Pentry_tiempomuerto AS DATETIME), '1900-01-01'),
    entry_has_tiempo_muerto = Pentry_has_tiempo_muerto,
    entry_municipio_id = Pentry_municipio_id, entry_municipio_dx = IFNULL(Pentry_municipio_dx, ''),
    entry_colonia_dx = IFNULL(Pentry_colonia_dx, ''), entry_calle_dx = IFNULL(Pentry_calle_dx, ''),
    entry_num = IFNULL(Pentry_num, ''), entry_ubicacion = IFNULL(Pentry_ubicacion, ''),
    entry_d_municipio_id = Pentry_d_municipio_id, entry_d_municipio_dx = IFNULL(Pentry_d_municipio_dx, ''),
    entry_d_colonia_dx = IFNULL(Pentry_d_colonia_dx, ''), entry_d_calle_dx = IFNULL(Pentry_d_calle_dx, ''),
    entry_d_num = IFNULL(Pentry_d_num, ''), entry_destino = IFNULL(Pentry_destino, ''), entry_titular = IFNULL(Pentry_titular, ''),
    entry_kms = REPLACE(Pentry_kms, ',', ''), entry_diferencia = REPLACE(Pentry_diferencia, ',', ''),
    entry_horaespera_id = IFNULL(Pentry_horaespera_id, '0'),
    entry_siniestro = Pentry_siniestro IN ('True', '1'), entry_Auxilio_Vial = Pentry_Auxilio_Vial IN ('True', '1'),
    entry_observaciones = Pentry_observaciones, entry_close = IFNULL(CAST(Pentry_close AS DATETIME), '1900-01-01'), entry_canceled = Pentry_canceled,
    entry_st = Pst, entry_service_type_id = Pservice_type_id, entry_brand_id = Pentry_brand_id,
    entry_t_reglam = IFNULL(CAST(Pentry_t_reglam AS DATETIME), '1900-01-01'), entry_extra = REPLACE(Pentry_extra, ',', ''),
    entry_xtended_total = REPLACE(Pentry_xtended_total, ',', ''), entry_comision = REPLACE(Pentry_Comision, ',', ''),
    entry_folio = IF(v_folio = '-1', entry_folio, IFNULL(v_folio, '')),
    entry_origen_url = IFNULL(Pentry_origen_url, ''), entry_destino_url = IFNULL(Pentry_destino_url, ''),
    entry_DREP = PDREP, entry_folio_calidad = IFNULL(sFolioCalidad, ''), entry_QuienRecibe = IFNULL(Pentry_QuienRecibe, ''),
    chkReqFact = PchkReqFact, formaDePago = IFNULL(PformaDePago, '0'), entry_bank = IFNULL(Pentry_bank, '0')
  WHERE entry_id = v_id;

  SELECT 'ok' AS result;
END //

-- The entry as found (lock state before this call); takes the edit lock for iUi when it is free or already iUi's.
CREATE OR REPLACE PROCEDURE entry_get_DataN(IN sExp VARCHAR(60), IN iClient VARCHAR(20), IN iUi VARCHAR(20), IN sIP VARCHAR(45), IN sVer VARCHAR(20))
BEGIN
  SELECT entry_id, entry_cnt_id, entry_expediente, entry_folio, entry_exp_enEdicion, entry_usr_editando,
         entry_subclient, entry_Open, entry_fecha, entry_assign, entry_autoriza, entry_grua_tipo_id, entry_tiempo_arribo_id,
         entry_costo, entry_vehiculo, entry_modelo, entry_color, entry_placas, entry_vin, entry_falla, entry_operador_id,
         entry_veh_id, entry_op_has_cash, entry_contacto, entry_contact_time, entry_termino, entry_tiempomuerto,
         entry_has_tiempo_muerto, entry_canceled, entry_close, entry_municipio_dx, entry_colonia_dx, entry_calle_dx, entry_num,
         entry_ubicacion, entry_d_municipio_dx, entry_d_colonia_dx, entry_d_calle_dx, entry_d_num, entry_destino,
         entry_titular, CAST(entry_kms AS DOUBLE) AS entry_kms, entry_diferencia, entry_horaespera_id, entry_siniestro, entry_Auxilio_Vial,
         IFNULL(entry_observaciones, '') AS entry_observaciones, entry_brand_id, entry_t_reglam, entry_extra,
         CAST(entry_xtended_total AS DOUBLE) AS entry_xtended_total, entry_origen_url, entry_destino_url, entry_DREP, entry_folio_calidad, entry_QuienRecibe,
         chkReqFact, formaDePago, entry_bank
  FROM entries WHERE entry_cnt_id = iClient AND entry_expediente = sExp;
  UPDATE entries SET entry_exp_enEdicion = 1, entry_usr_editando = iUi, entry_edit_ip = sIP
  WHERE entry_cnt_id = iClient AND entry_expediente = sExp AND (entry_exp_enEdicion = 0 OR entry_usr_editando = iUi);
END //

-- Nuevo: how many services already have the expediente sNewExp (iType 0 = that check).
CREATE OR REPLACE PROCEDURE validateFixExpediente(IN sOldExp VARCHAR(60), IN sNewExp VARCHAR(60), IN iUi VARCHAR(20), IN iType VARCHAR(5),
  IN sOldFolio VARCHAR(20), IN sNewFolio VARCHAR(20), IN iOldClient VARCHAR(20), IN iNewClient VARCHAR(20))
BEGIN
  SELECT COUNT(*) AS Nuevo FROM entries WHERE entry_expediente = sNewExp;
END //

CREATE OR REPLACE PROCEDURE entry_ReOpen(IN iEntryId VARCHAR(20), IN iUi VARCHAR(20))
BEGIN
  UPDATE entries SET entry_termino = '1900-01-01 00:00:00', entry_tiempomuerto = '1900-01-01 00:00:00',
    entry_close = '1900-01-01 00:00:00', entry_canceled = 0, entry_has_tiempo_muerto = 0
  WHERE entry_id = iEntryId;
  SELECT IF(ROW_COUNT() > 0, 'EXPEDIENTE REABIERTO', 'EL EXPEDIENTE NO SE PUDO REABRIR') AS sMsg;
END //

CREATE OR REPLACE PROCEDURE SaveExpCotizado(IN sExp VARCHAR(60), IN costo TEXT)
BEGIN
  INSERT INTO exp_cotizado (exp, costo, ts) VALUES (sExp, costo, NOW())
  ON DUPLICATE KEY UPDATE costo = VALUES(costo), ts = NOW();
END //

CREATE OR REPLACE PROCEDURE DeleteExpCotizado(IN sExp VARCHAR(60))
BEGIN
  DELETE FROM exp_cotizado WHERE exp = sExp;
END //

-- Totals of a service: the cost given plus its extras, economicos and differences; IVA at sis_config's rate.
CREATE OR REPLACE PROCEDURE calculateTotal1(IN iEntryId VARCHAR(20), IN dCosto DECIMAL(12,2), IN iClient VARCHAR(20))
BEGIN
  DECLARE v_xtra, v_xtended, v_difs DECIMAL(12,2) DEFAULT 0;
  SELECT IFNULL(SUM(amount), 0) INTO v_xtra FROM entry_extras WHERE entry_id = iEntryId AND deleted_at IS NULL;
  SELECT IFNULL(SUM(amount), 0) INTO v_xtended FROM entry_xtended WHERE entry_id = iEntryId AND deleted_at IS NULL;
  SELECT IFNULL(SUM(amount), 0) INTO v_difs FROM entry_difs WHERE entry_id = iEntryId AND deleted_at IS NULL;
  SELECT IFNULL(dCosto, 0) AS Costo, v_xtra AS Xtra, v_xtended AS Xtended, v_difs AS Difs,
         IFNULL(dCosto, 0) + v_xtra + v_xtended + v_difs AS SubTotal,
         ROUND((IFNULL(dCosto, 0) + v_xtra + v_xtended + v_difs) * IFNULL((SELECT sisiva FROM sis_config LIMIT 1), 0), 2) AS IVA;
END //

CREATE OR REPLACE PROCEDURE FindCostosClient(IN _kms_city VARCHAR(20), IN _kms_client_id VARCHAR(20), IN _kms_pow_type VARCHAR(20), IN _kms_flags VARCHAR(20))
BEGIN
  SELECT CAST(kms_kilometros AS DOUBLE) AS kms_kilometros, kms_costo, kms_type FROM client_costs
  WHERE kms_city = _kms_city AND kms_client_id = _kms_client_id AND kms_pow_type = _kms_pow_type AND kms_flags = _kms_flags;
END //

CREATE OR REPLACE PROCEDURE SaveCostosClient(IN _kms_city VARCHAR(20), IN _kms_client_id VARCHAR(20), IN _kms_pow_type VARCHAR(20),
  IN _kms_flags VARCHAR(20), IN _kms_costo VARCHAR(30), IN _kms_type VARCHAR(5), IN _kms_kilometros VARCHAR(20))
BEGIN
  INSERT INTO client_costs (kms_city, kms_client_id, kms_pow_type, kms_flags, kms_type, kms_costo, kms_kilometros)
  VALUES (_kms_city, _kms_client_id, _kms_pow_type, _kms_flags, _kms_type, REPLACE(_kms_costo, ',', ''), REPLACE(_kms_kilometros, ',', ''))
  ON DUPLICATE KEY UPDATE kms_type = VALUES(kms_type), kms_costo = VALUES(kms_costo), kms_kilometros = VALUES(kms_kilometros);
  SELECT 'COSTO GUARDADO' AS mensaje;
END //

-- Economicos / invoice folios of a service (also EconomicosDorbeno). iId -1 = new row; entry_xtended_total keeps the sum.
CREATE OR REPLACE PROCEDURE entry_save_Xtended(IN iCntId VARCHAR(20), IN sExp VARCHAR(60), IN s2ndKey VARCHAR(60), IN sSerie VARCHAR(10),
  IN sFolio VARCHAR(20), IN sExtras VARCHAR(40), IN damnt VARCHAR(30), IN iUI VARCHAR(20), IN sDifDX TEXT, IN iEntryId VARCHAR(20), IN iId VARCHAR(20))
BEGIN
  DECLARE v_entry INT DEFAULT iEntryId;
  IF IFNULL(v_entry, 0) <= 0 THEN
    SELECT entry_id INTO v_entry FROM entries WHERE entry_cnt_id = iCntId AND entry_expediente = sExp;
  END IF;
  IF iId = '-1' THEN
    INSERT INTO entry_xtended (entry_id, x_folio, amount, obs, usr_id) VALUES (v_entry, sExtras, REPLACE(damnt, ',', ''), sDifDX, iUI);
  ELSE
    UPDATE entry_xtended SET x_folio = sExtras, amount = REPLACE(damnt, ',', ''), obs = sDifDX, usr_id = iUI WHERE id = iId;
  END IF;
  UPDATE entries SET entry_xtended_total = (SELECT IFNULL(SUM(amount), 0) FROM entry_xtended WHERE entry_id = v_entry AND deleted_at IS NULL)
  WHERE entry_id = v_entry;
END //

-- Economicos of the service, shown as a table on the capture page.
CREATE OR REPLACE PROCEDURE getSecondBenef(IN iEntryId VARCHAR(20))
BEGIN
  SELECT x.x_folio AS Folio, x.amount AS Monto, IFNULL(x.obs, '') AS Concepto, IFNULL(u.usr_show_name, '') AS Usuario, x.created_at AS Fecha
  FROM entry_xtended x LEFT JOIN sis_users u ON u.usr_id = x.usr_id
  WHERE x.entry_id = iEntryId AND x.deleted_at IS NULL ORDER BY x.id;
END //

CREATE OR REPLACE PROCEDURE getFollowUpsAndComments(IN iEntryId VARCHAR(20))
BEGIN
  SELECT f.fu_ts AS Fecha, IFNULL(f.fu_caller, '') AS `Llamó`, IFNULL(f.fu_comments, '') AS Comentario, IFNULL(u.usr_show_name, '') AS Usuario
  FROM entry_followups f LEFT JOIN sis_users u ON u.usr_id = f.usr_id
  WHERE f.entry_id = iEntryId ORDER BY f.fu_ts, f.fu_id;
END //

-- No result set when saved; a refusal comes back as the "result" row the page shows.
CREATE OR REPLACE PROCEDURE saveFollowUp(IN iId VARCHAR(20), IN iClientId VARCHAR(20), IN sExp VARCHAR(60), IN dtTS VARCHAR(30),
  IN sCaller TEXT, IN sComments TEXT, IN iUi VARCHAR(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM entries WHERE entry_id = iId) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'GUARDA EL EXPEDIENTE ANTES DE AGREGAR SEGUIMIENTO';
  END IF;
  INSERT INTO entry_followups (entry_id, fu_ts, fu_caller, fu_comments, usr_id) VALUES (iId, dtTS, sCaller, sComments, iUi);
END //

-- The service as text for the clipboard (also SeguimientoService): one "Label: value" per line, follow-ups at the end.
CREATE OR REPLACE PROCEDURE getObsByEntryId(IN pEntry_id VARCHAR(20))
BEGIN
  SELECT CONCAT_WS('\n',
    CONCAT('Cliente: ', c.cnt_dx),
    CONCAT('Subcliente: ', e.entry_subclient),
    CONCAT('Expediente: ', e.entry_expediente),
    CONCAT('Operador: ', IFNULL(o.emp_showname, '')),
    CONCAT('Numero de unidad: ', IFNULL(p.veh_economy, '')),
    CONCAT('Contacto: ', e.entry_contacto),
    CONCAT('Termino: ', IF(YEAR(e.entry_termino) > 1900, DATE_FORMAT(e.entry_termino, '%Y-%m-%d %H:%i'), '')),
    CONCAT('Costo: ', e.entry_costo),
    CONCAT('Extras DX: ', IFNULL((SELECT GROUP_CONCAT(concept SEPARATOR ', ') FROM entry_extras WHERE entry_id = e.entry_id AND deleted_at IS NULL), '')),
    CONCAT('Extras: ', e.entry_extra),
    CONCAT('Extend DX: ', IFNULL((SELECT GROUP_CONCAT(x_folio SEPARATOR ', ') FROM entry_xtended WHERE entry_id = e.entry_id AND deleted_at IS NULL), '')),
    CONCAT('Extendido: ', e.entry_xtended_total),
    CONCAT('Diferencia: ', e.entry_diferencia),
    CONCAT('Comision: ', e.entry_comision),
    CONCAT('Total: ', e.entry_costo + e.entry_extra + e.entry_xtended_total + e.entry_diferencia),
    CONCAT('Observaciones: ', IFNULL(e.entry_observaciones, '')),
    (SELECT GROUP_CONCAT(CONCAT(DATE_FORMAT(f.fu_ts, '%Y-%m-%d %H:%i'), ' ', IFNULL(f.fu_caller, ''), ': ', IFNULL(f.fu_comments, ''))
       ORDER BY f.fu_ts SEPARATOR '\n') FROM entry_followups f WHERE f.entry_id = e.entry_id)) AS observaciones
  FROM entries e JOIN clients c ON c.cnt_id = e.entry_cnt_id
  LEFT JOIN employees o ON o.emp_id = e.entry_operador_id LEFT JOIN pows p ON p.veh_id = e.entry_veh_id
  WHERE e.entry_id = pEntry_id;
END //

-- The WhatsApp message for the operator (also MonitorDorbeno, AsignarOpServicio, NavegadorMaps).
CREATE OR REPLACE PROCEDURE getData4Clipboard(IN iEntryId VARCHAR(20))
BEGIN
  SELECT CONCAT_WS('\n',
    CONCAT('EXPEDIENTE: ', e.entry_expediente, ' (', c.cnt_dx, ')'),
    CONCAT('OPERADOR: ', IFNULL(o.emp_showname, ''), ' GRUA: ', IFNULL(p.veh_economy, '')),
    CONCAT('VEHICULO: ', CONCAT_WS(' ', e.entry_vehiculo, e.entry_modelo, e.entry_color, e.entry_placas)),
    CONCAT('ORIGEN: ', CONCAT_WS(', ', NULLIF(e.entry_calle_dx, ''), NULLIF(e.entry_num, ''), NULLIF(e.entry_colonia_dx, ''), NULLIF(e.entry_municipio_dx, ''), NULLIF(e.entry_ubicacion, ''))),
    NULLIF(e.entry_origen_url, ''),
    CONCAT('DESTINO: ', CONCAT_WS(', ', NULLIF(e.entry_d_calle_dx, ''), NULLIF(e.entry_d_num, ''), NULLIF(e.entry_d_colonia_dx, ''), NULLIF(e.entry_d_municipio_dx, ''), NULLIF(e.entry_destino, ''))),
    NULLIF(e.entry_destino_url, ''),
    CONCAT('CONTACTO: ', e.entry_contacto)) AS ClipBoard
  FROM entries e JOIN clients c ON c.cnt_id = e.entry_cnt_id
  LEFT JOIN employees o ON o.emp_id = e.entry_operador_id LEFT JOIN pows p ON p.veh_id = e.entry_veh_id
  WHERE e.entry_id = iEntryId;
END //

CREATE OR REPLACE PROCEDURE entry_put_clipboard_portal(IN _field VARCHAR(60), IN _string_reference VARCHAR(200), IN _string_next VARCHAR(200))
BEGIN
  INSERT INTO clipboard_portal (field, string_reference, string_next) VALUES (_field, _string_reference, IFNULL(_string_next, ''));
END //

CREATE OR REPLACE PROCEDURE entry_get_clipboard_portal()
BEGIN
  SELECT field, string_reference, string_next FROM clipboard_portal ORDER BY id;
END //

CREATE OR REPLACE PROCEDURE put_clipboard_adjust(IN _string_reference VARCHAR(500), IN _string_replace VARCHAR(500))
BEGIN
  INSERT INTO clipboard_adjust (string_reference, string_replace) VALUES (_string_reference, _string_replace);
END //

CREATE OR REPLACE PROCEDURE get_clipboard_adjust()
BEGIN
  SELECT string_reference, string_replace FROM clipboard_adjust ORDER BY id;
END //

CREATE OR REPLACE PROCEDURE set_clipboard_lost(IN _clipboard MEDIUMTEXT)
BEGIN
  INSERT INTO clipboard_lost (clipboard) VALUES (_clipboard);
END //

DELIMITER ;
