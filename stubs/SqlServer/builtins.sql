-- Stand-in for SQL Server: the T-SQL built-ins that the project's SQL uses, created in PostgreSQL.
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'datetime') THEN CREATE DOMAIN datetime AS timestamp(3); END IF;
END $$;
CREATE OR REPLACE FUNCTION isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS 'SELECT localtimestamp(3)::timestamp';
CREATE OR REPLACE FUNCTION tsql_convert(len int, value timestamp, style int DEFAULT 0) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT left(CASE style WHEN 121 THEN to_char(value, 'YYYY-MM-DD HH24:MI:SS.MS') WHEN 120 THEN to_char(value, 'YYYY-MM-DD HH24:MI:SS')
    WHEN 103 THEN to_char(value, 'DD/MM/YYYY') WHEN 101 THEN to_char(value, 'MM/DD/YYYY') ELSE to_char(value, 'Mon DD YYYY HH12:MIAM') END, len) $$;
CREATE OR REPLACE FUNCTION tsql_add(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
CREATE OR REPLACE FUNCTION tsql_eq(text, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT nullif(trim($1), '''')::numeric = $2';
CREATE OR REPLACE FUNCTION tsql_eq(integer, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = nullif(trim($2), '''')::numeric';
CREATE OR REPLACE FUNCTION tsql_ne(text, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT nullif(trim($1), '''')::numeric <> $2';
CREATE OR REPLACE FUNCTION tsql_ne(integer, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> nullif(trim($2), '''')::numeric';
DO $$ BEGIN
  CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = tsql_add);
  CREATE OPERATOR = (LEFTARG = text, RIGHTARG = integer, FUNCTION = tsql_eq, COMMUTATOR = =, NEGATOR = <>);
  CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = text, FUNCTION = tsql_eq, COMMUTATOR = =, NEGATOR = <>);
  CREATE OPERATOR <> (LEFTARG = text, RIGHTARG = integer, FUNCTION = tsql_ne, COMMUTATOR = <>, NEGATOR = =);
  CREATE OPERATOR <> (LEFTARG = integer, RIGHTARG = text, FUNCTION = tsql_ne, COMMUTATOR = <>, NEGATOR = =);
EXCEPTION WHEN duplicate_function OR duplicate_object THEN NULL;
END $$;
