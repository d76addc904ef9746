-- Tabla de cambios de integraciones (CAMBIOS_INTEG) en PostgreSQL, tal como la mapea ConfiguracionDeIntegracion.
CREATE TABLE IF NOT EXISTS "CAMBIOS_INTEG"
(
    "N_SEC"         NUMERIC(18,0)   NOT NULL,
    "EVENTO"        VARCHAR(40)     NOT NULL,
    "ENTIDAD"       VARCHAR(40)     NOT NULL,
    "PROCESO"       VARCHAR(2)      NOT NULL,
    "CAMPOS_MODIF"  TEXT            NOT NULL,
    "ESTADO"        VARCHAR(10),
    "F_ENVIO"       DATE,
    "OBSERVACION"   TEXT,
    CONSTRAINT "CAMBIOS_INTEG_PK" PRIMARY KEY ("N_SEC", "EVENTO")
);

-- Stand-in of the Oracle alert on the table: each new row sends its EVENTO as a notification on the
-- CAMBIOS_INTEG channel, which ServicioDeIntegracionesBase listens to.
CREATE OR REPLACE FUNCTION "CAMBIOS_INTEG_ALERTA"() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
    PERFORM pg_notify('CAMBIOS_INTEG', NEW."EVENTO");
    RETURN NEW;
END
$$;

CREATE OR REPLACE TRIGGER "CAMBIOS_INTEG_ALERTA" AFTER INSERT ON "CAMBIOS_INTEG"
    FOR EACH ROW EXECUTE FUNCTION "CAMBIOS_INTEG_ALERTA"();
