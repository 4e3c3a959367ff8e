-- Схема базы для замены DatabaseManager: компьютеры и приложения, разрешённые на них.
SET client_min_messages = warning;
CREATE TABLE IF NOT EXISTS host (
    id serial PRIMARY KEY,
    hostname varchar(255) NOT NULL
);
CREATE TABLE IF NOT EXISTS apprelation (
    id serial PRIMARY KEY,
    hostid integer NOT NULL,
    appid integer NOT NULL,
    port integer NOT NULL
);
