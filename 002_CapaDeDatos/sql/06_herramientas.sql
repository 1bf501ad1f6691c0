-- app_main, part 5: Herramientas and WebPortales (calculadoraIvaRet, NavegadorWeb).
-- validateFixExpediente (NavegadorWeb's go-ahead) is in 03_app_main_captura.sql, getUrlByName in 01.
-- Loaded by .ci/db-start after 05_administracion.sql; safe to load again.

USE app_main;

-- The rates the program reads from the first row of sis_config (getSisConfig, getSettings): IVA 16 %, retention 4 %.
-- Loaded only when the table is empty.
INSERT INTO sis_config (sisiva, sisret) SELECT 0.16, 0.04 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM sis_config);

DELIMITER //

-- calculadoraIvaRet: IVA and retention as fractions (0.16, 0.04).
CREATE OR REPLACE PROCEDURE getSettings()
BEGIN
  SELECT sisiva, sisret FROM sis_config LIMIT 1;
END //

-- The quote kept by SaveExpCotizado (03): column 0 the expediente, ban_costo the quoted amount.
CREATE OR REPLACE PROCEDURE GetExpCotizado(IN sExp VARCHAR(60))
BEGIN
  SELECT exp, costo AS ban_costo FROM exp_cotizado WHERE exp = sExp;
END //

DELIMITER ;
