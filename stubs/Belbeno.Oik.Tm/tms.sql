-- Replacement of the outside TM client library: what only the stand-in TM server keeps (tag values and flags, channels, RTUs, classes, alarms, event and user-action logs, archives, control-script conditions). Load after src/Sql/oikdb.sql.

-- == Telemetry ==
-- Tags are keyed by tma = (ch << 24) | (rtu << 16) | point (TmAddr.ToTma(); tms_tma(ch, rtu, point) makes it);
-- ch, rtu and point are derived from it. Times are local (timestamp, the database's localtimestamp is "now").
-- flags: bits of TmFlags (1 unreliable, 2 invalid, 4 abnormal, 8 unacked, 16 manually blocked, 32 manually set).
-- change_time: when the value or flags last changed; update_time: when a value last came in, changed or not.
-- event_block_time: since when the tag's events are blocked (null: not blocked).
CREATE FUNCTION tms_tma(ch integer, rtu integer, point integer) RETURNS integer
    LANGUAGE sql IMMUTABLE RETURN (ch << 24) | (rtu << 16) | point;

CREATE TABLE tms_server (
    name        text PRIMARY KEY,  -- tms.json's "tm"
    description text NOT NULL      -- "<type>, version <v>, built <dd.MM.yyyy HH:mm>"
);

CREATE TABLE tms_channel (
    ch   integer PRIMARY KEY,  -- 0..254
    name text NOT NULL
);

CREATE TABLE tms_rtu (
    ch   integer NOT NULL REFERENCES tms_channel,
    rtu  integer NOT NULL,  -- 1..255
    name text NOT NULL,
    PRIMARY KEY (ch, rtu)
);

CREATE TABLE tms_status_class (
    id                  integer PRIMARY KEY,
    name                text NOT NULL,
    caption_off         text,
    caption_on          text,
    caption_break       text,
    caption_malfunction text,
    caption_command_off text,
    caption_command_on  text,
    flag1_name          text,
    caption_flag1_off   text,
    caption_flag1_on    text,
    flag2_name          text,
    caption_flag2_off   text,
    caption_flag2_on    text,
    flag3_name          text,
    caption_flag3_off   text,
    caption_flag3_on    text,
    flag4_name          text,
    caption_flag4_off   text,
    caption_flag4_on    text
);

-- Classes of analogs and of accums.
CREATE TABLE tms_analog_class (
    id   integer PRIMARY KEY,
    name text NOT NULL
);

CREATE TABLE tms_status (
    tma              integer PRIMARY KEY,
    ch               integer GENERATED ALWAYS AS ((tma >> 24) & 255) STORED,
    rtu              integer GENERATED ALWAYS AS ((tma >> 16) & 255) STORED,
    point            integer GENERATED ALWAYS AS (tma & 65535) STORED,
    name             text NOT NULL DEFAULT '',
    class_id         integer NOT NULL DEFAULT 0,    -- tms_status_class.id; 0: no class
    status           integer NOT NULL DEFAULT 0,    -- 0 off, 1 on
    flags            integer NOT NULL DEFAULT 0,
    normal_status    integer NOT NULL DEFAULT -1,   -- normal state 0 or 1; -1: none
    has_telecontrol  boolean NOT NULL DEFAULT false,
    change_time      timestamp,
    update_time      timestamp,
    event_block_time timestamp
);

CREATE TABLE tms_analog (
    tma                integer PRIMARY KEY,
    ch                 integer GENERATED ALWAYS AS ((tma >> 24) & 255) STORED,
    rtu                integer GENERATED ALWAYS AS ((tma >> 16) & 255) STORED,
    point              integer GENERATED ALWAYS AS (tma & 65535) STORED,
    name               text NOT NULL DEFAULT '',
    class_id           integer NOT NULL DEFAULT 0,  -- tms_analog_class.id; 0: no class
    value              real NOT NULL DEFAULT 0,
    unit               text NOT NULL DEFAULT '',
    flags              integer NOT NULL DEFAULT 0,
    has_teleregulation boolean NOT NULL DEFAULT false,
    change_time        timestamp,
    update_time        timestamp,
    event_block_time   timestamp
);

CREATE TABLE tms_accum (
    tma              integer PRIMARY KEY,
    ch               integer GENERATED ALWAYS AS ((tma >> 24) & 255) STORED,
    rtu              integer GENERATED ALWAYS AS ((tma >> 16) & 255) STORED,
    point            integer GENERATED ALWAYS AS (tma & 65535) STORED,
    name             text NOT NULL DEFAULT '',
    class_id         integer NOT NULL DEFAULT 0,    -- tms_analog_class.id; 0: no class
    value            real NOT NULL DEFAULT 0,
    unit             text NOT NULL DEFAULT '',
    flags            integer NOT NULL DEFAULT 0,
    change_time      timestamp,
    update_time      timestamp,
    event_block_time timestamp
);

-- Archives: one row per stored value; a value at time T is the latest row not after T.
CREATE TABLE tms_status_archive (
    tma    integer NOT NULL,
    time   timestamp NOT NULL,
    status integer NOT NULL,
    flags  integer NOT NULL DEFAULT 0,
    PRIMARY KEY (tma, time)
);

CREATE TABLE tms_analog_archive (
    tma   integer NOT NULL,
    time  timestamp NOT NULL,
    value real NOT NULL,
    flags integer NOT NULL DEFAULT 0,
    PRIMARY KEY (tma, time)
);

CREATE TABLE tms_accum_archive (
    tma   integer NOT NULL,
    time  timestamp NOT NULL,
    value real NOT NULL,
    flags integer NOT NULL DEFAULT 0,
    PRIMARY KEY (tma, time)
);

-- Alarm thresholds of analogs. type: TmAlarmType (0 Max, 1 MinStart, 2 MaxStart, 3 MinStop). A Max alarm's
-- threshold_name is an expression and is_active is stored; the others' threshold_name starts with the compare
-- sign ("<" or ">") and they are active while the analog's value lies beyond value.
CREATE TABLE tms_analog_alarm (
    id             serial PRIMARY KEY,
    tma            integer NOT NULL,
    type           integer NOT NULL,
    name           text NOT NULL,
    threshold_name text NOT NULL CHECK (type = 0 OR left(threshold_name, 1) IN ('<', '>')),
    value          real NOT NULL DEFAULT 0,
    is_active      boolean NOT NULL DEFAULT false
);

-- Demo data: two channels, three RTUs.
INSERT INTO tms_server VALUES ('TMS', 'Stand-in TM server, version 1.0, built 05.03.2024 14:07');

INSERT INTO tms_channel VALUES (1, 'Северный район'), (2, 'Южный район');
INSERT INTO tms_rtu VALUES (1, 1, 'ПС 110 кВ Северная'), (1, 2, 'ПС 35 кВ Лесная'), (2, 1, 'ПС 110 кВ Южная');

INSERT INTO tms_status_class VALUES
    (1, 'Выключатель', 'Отключен', 'Включен', 'Обрыв', 'Неисправность', 'Отключить', 'Включить',
        'Ремонт', 'Нет', 'Да', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    (2, 'Разъединитель', 'Отключен', 'Включен', 'Обрыв', 'Неисправность', 'Отключить', 'Включить',
        NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    (3, 'Защита', 'Норма', 'Сработала', NULL, NULL, NULL, NULL,
        NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL);
INSERT INTO tms_analog_class VALUES (1, 'Напряжение'), (2, 'Ток'), (3, 'Мощность'), (4, 'Энергия');

INSERT INTO tms_status (tma, name, class_id, status, flags, normal_status, has_telecontrol, change_time, update_time, event_block_time) VALUES
    (tms_tma(1, 1, 1), 'Q1 Ввод 110 кВ', 1, 1, 0, 1, true, localtimestamp(0) - interval '3 days', localtimestamp(0) - interval '1 minute', NULL),
    (tms_tma(1, 1, 2), 'Q2 Секционный 110 кВ', 1, 0, 8, 0, true, localtimestamp(0) - interval '10 minutes', localtimestamp(0) - interval '1 minute', NULL),
    (tms_tma(1, 1, 3), 'QS1 Шинный разъединитель', 2, 1, 0, 1, false, localtimestamp(0) - interval '30 days', localtimestamp(0) - interval '1 hour', NULL),
    (tms_tma(1, 1, 4), 'Дифзащита Т1', 3, 0, 0, 0, false, localtimestamp(0) - interval '2 days', localtimestamp(0) - interval '1 minute', NULL),
    (tms_tma(1, 2, 1), 'Q1 Ввод 35 кВ', 1, 0, 48, -1, true, localtimestamp(0) - interval '1 day', localtimestamp(0) - interval '1 day', NULL),
    (tms_tma(2, 1, 1), 'Q1 Ввод 110 кВ', 1, 1, 0, 1, true, localtimestamp(0) - interval '5 hours', localtimestamp(0) - interval '1 minute', localtimestamp(0) - interval '2 hours'),
    (tms_tma(2, 1, 2), 'Аварийная сигнализация', 0, 0, 1, -1, false, localtimestamp(0) - interval '6 hours', localtimestamp(0) - interval '6 hours', NULL);

INSERT INTO tms_analog (tma, name, class_id, value, unit, flags, has_teleregulation, change_time, update_time) VALUES
    (tms_tma(1, 1, 1), 'U шин 110 кВ', 1, 115.2, 'кВ', 0, false, localtimestamp(0) - interval '2 minutes', localtimestamp(0) - interval '1 minute'),
    (tms_tma(1, 1, 2), 'I ввода 110 кВ', 2, 212.5, 'А', 0, false, localtimestamp(0) - interval '2 minutes', localtimestamp(0) - interval '1 minute'),
    (tms_tma(1, 1, 3), 'P ввода 110 кВ', 3, 40.3, 'МВт', 1, false, localtimestamp(0) - interval '3 hours', localtimestamp(0) - interval '3 hours'),
    (tms_tma(1, 2, 1), 'U шин 35 кВ', 1, 36.1, 'кВ', 0, false, localtimestamp(0) - interval '5 minutes', localtimestamp(0) - interval '1 minute'),
    (tms_tma(2, 1, 1), 'U шин 110 кВ', 1, 112.4, 'кВ', 0, false, localtimestamp(0) - interval '4 minutes', localtimestamp(0) - interval '1 minute'),
    (tms_tma(2, 1, 2), 'Положение РПН Т1', 0, 9, '', 0, true, localtimestamp(0) - interval '1 day', localtimestamp(0) - interval '1 minute');

INSERT INTO tms_accum (tma, name, class_id, value, unit, flags, change_time, update_time) VALUES
    (tms_tma(1, 1, 1), 'W+ ввода 110 кВ', 4, 123456.7, 'МВт·ч', 0, localtimestamp(0) - interval '1 minute', localtimestamp(0) - interval '1 minute'),
    (tms_tma(2, 1, 1), 'W+ ввода 110 кВ', 4, 98765.4, 'МВт·ч', 0, localtimestamp(0) - interval '1 minute', localtimestamp(0) - interval '1 minute');

INSERT INTO tms_analog_alarm (tma, type, name, threshold_name, value, is_active) VALUES
    (tms_tma(1, 1, 1), 1, 'Снижение напряжения', '< 104', 104, false),
    (tms_tma(1, 1, 1), 3, 'Возврат снижения напряжения', '< 105', 105, false),
    (tms_tma(1, 1, 1), 2, 'Повышение напряжения', '> 121', 121, false),
    (tms_tma(1, 1, 1), 0, 'Перекос напряжений', 'abs(U - 115) > 6', 0, false);

-- Archive rows every 10 minutes over the last two hours.
INSERT INTO tms_status_archive
SELECT tms_tma(1, 1, 2), localtimestamp(0) - make_interval(mins => 10 * i), i % 2, 0 FROM generate_series(1, 12) i;
INSERT INTO tms_analog_archive
SELECT tms_tma(1, 1, 1), localtimestamp(0) - make_interval(mins => 10 * i), 114 + (i % 4) * 0.4, 0 FROM generate_series(1, 12) i;
INSERT INTO tms_accum_archive
SELECT tms_tma(1, 1, 1), localtimestamp(0) - make_interval(mins => 10 * i), 123456.7 - i * 4.5, 0 FROM generate_series(1, 12) i;

-- Tag lists of the project's table: a public one of admin (user 1), a private one of operator (user 2).
INSERT INTO oik_tmtag_list (id, name, ispublic, ownerid, tags) VALUES
    (1, 'Вводы 110 кВ', true, 1, json_build_object(
        'Statuses', json_build_array(tms_tma(1, 1, 1), tms_tma(2, 1, 1)),
        'Analogs', json_build_array(tms_tma(1, 1, 1), tms_tma(2, 1, 1)),
        'Accums', json_build_array(tms_tma(1, 1, 1)))::text),
    (2, 'Секционный выключатель', false, 2, json_build_object(
        'Statuses', json_build_array(tms_tma(1, 1, 2)),
        'Analogs', json_build_array(tms_tma(1, 1, 2)))::text);

-- == Events, alerts, acknowledgement, archives ==
-- Address text "ch:rtu:point" of a tma; empty for none (null or 0).
CREATE FUNCTION tms_addr(tma integer) RETURNS text LANGUAGE sql IMMUTABLE
    RETURN CASE WHEN coalesce(tma, 0) <> 0 THEN concat_ws(':', (tma >> 24) & 255, (tma >> 16) & 255, tma & 65535) ELSE '' END;

-- Elix bytes of event m of log epoch r as TmEventElix.ToByteArray() writes them (r, then m, 8 bytes little-endian each):
-- the key of the project's oik_event_log_notes.
CREATE FUNCTION tms_elix(r bigint, m bigint) RETURNS bytea LANGUAGE sql IMMUTABLE
    RETURN (SELECT string_agg(substr(int8send(CASE WHEN i < 8 THEN r ELSE m END), 8 - i % 8, 1), ''::bytea ORDER BY i)
            FROM generate_series(0, 15) i);

-- The TM server's event log. Its elix is (R, M): R is the log's epoch, fixed at 1 (the stand-in's log never restarts),
-- M is the event's number m. type: one bit of TmEventTypes (1 status change, 2 alarm, 4 control, 8 acknowledge,
-- 16 manual, 32 system); importance: 0..3, matched by bit 1 << importance of TmEventImportances.
-- tag_type, tma: the tag the event is about (TmType, TmAddr.ToTma()), null for none. from_reserve: logged by the reserve server.
CREATE TABLE tms_event_log (
    m            bigserial PRIMARY KEY,
    time         timestamp NOT NULL,
    type         integer NOT NULL,
    importance   integer NOT NULL DEFAULT 0,
    tag_type     integer,
    tma          integer,
    name         text NOT NULL DEFAULT '',
    text         text NOT NULL DEFAULT '',
    from_reserve boolean NOT NULL DEFAULT false
);

-- User actions; category: TmUserActionCategory (0 Login, 1 Telecontrol, 2 Teleregulation, 3 ManualInput, 4 Acknowledge,
-- 5 Blocking, 6 Documents, 7 Settings, 8 Other). id keys the project's oik_user_actions_log_notes.
CREATE TABLE tms_user_action_log (
    id        bigserial PRIMARY KEY,
    time      timestamp NOT NULL,
    category  integer NOT NULL,
    user_name text NOT NULL,
    tag_type  integer,
    tma       integer,
    name      text NOT NULL DEFAULT '',
    text      text NOT NULL DEFAULT ''
);

-- The project's alerts (importance, active, unack, tma) get an id, a time, a text and the type of the tag at tma.
ALTER TABLE oik_alerts ADD COLUMN id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    ADD COLUMN time timestamp NOT NULL DEFAULT localtimestamp(0),
    ADD COLUMN name text NOT NULL DEFAULT '',
    ADD COLUMN tag_type integer NOT NULL DEFAULT 1;

-- Demo data, in time order.
INSERT INTO tms_event_log (time, type, importance, tag_type, tma, name, text, from_reserve) VALUES
    (localtimestamp(0) - interval '1 day 1 hour', 32, 0, NULL, NULL, '', 'Сервер ТМ запущен', false),
    (localtimestamp(0) - interval '1 day', 16, 1, 1, tms_tma(1, 2, 1), 'Q1 Ввод 35 кВ', 'Установлен вручную: Отключен', false),
    (localtimestamp(0) - interval '5 hours', 1, 1, 1, tms_tma(2, 1, 1), 'Q1 Ввод 110 кВ', 'Включен', true),
    (localtimestamp(0) - interval '3 hours', 2, 3, 2, tms_tma(1, 1, 3), 'P ввода 110 кВ', 'Недостоверно', false),
    (localtimestamp(0) - interval '10 minutes', 1, 2, 1, tms_tma(1, 1, 2), 'Q2 Секционный 110 кВ', 'Отключен', false);
INSERT INTO tms_user_action_log (time, category, user_name, tag_type, tma, name, text) VALUES
    (localtimestamp(0) - interval '1 day', 3, 'admin', 1, tms_tma(1, 2, 1), 'Q1 Ввод 35 кВ', 'Ручной ввод: Отключен'),
    (localtimestamp(0) - interval '2 hours', 0, 'operator', NULL, NULL, '', 'Вход в систему'),
    (localtimestamp(0) - interval '11 minutes', 1, 'operator', 1, tms_tma(1, 1, 2), 'Q2 Секционный 110 кВ', 'Отключить');
INSERT INTO oik_alerts (importance, active, unack, tma, time, name, tag_type) VALUES
    (3, true, true, tms_tma(1, 1, 2), localtimestamp(0) - interval '10 minutes', 'Q2 Секционный 110 кВ: отключен', 1),
    (2, true, false, tms_tma(1, 1, 3), localtimestamp(0) - interval '3 hours', 'P ввода 110 кВ: недостоверно', 2),
    (1, false, true, tms_tma(2, 1, 2), localtimestamp(0) - interval '6 hours', 'Аварийная сигнализация', 1);

-- == Commands, telecontrol, topology ==
-- Telecontrol settings of a tag (type: TmType, 1 status, 2 analog); a tag without a row needs no password and steps by 1.
-- needs_password: a command runs only after the user's connection gave tms.json's telecontrolPassword.
-- step: what a teleregulation step up adds to the analog's value (a step down takes it off).
CREATE TABLE tms_control (
    type           integer NOT NULL,
    tma            integer NOT NULL,
    needs_password boolean NOT NULL DEFAULT false,
    step           real NOT NULL DEFAULT 1,
    PRIMARY KEY (type, tma)
);

-- Control-script conditions: a command of a tag (command: a status's 0 off or 1 on, null: any command; analogs: null)
-- may run when each of its conditions is met: the current value of the tag (cond_type, cond_tma) compared by op with
-- value. A condition on a tag the server has no row for is not met.
CREATE TABLE tms_control_condition (
    id        serial PRIMARY KEY,
    type      integer NOT NULL,
    tma       integer NOT NULL,
    command   integer,
    cond_type integer NOT NULL,
    cond_tma  integer NOT NULL,
    op        text NOT NULL CHECK (op IN ('=', '<>', '<', '<=', '>', '>=')),
    value     real NOT NULL,
    text      text NOT NULL
);

-- Demo: Q1 of ПС Южная needs the password; РПН Т1 steps by 1; Q1 of ПС Северная may be turned off only while Q2 is on.
INSERT INTO tms_control VALUES (1, tms_tma(2, 1, 1), true, 1), (2, tms_tma(2, 1, 2), false, 1);
INSERT INTO tms_control_condition (type, tma, command, cond_type, cond_tma, op, value, text) VALUES
    (1, tms_tma(1, 1, 2), 1, 1, tms_tma(1, 1, 1), '=', 1, 'Q1 Ввод 110 кВ включен'),
    (1, tms_tma(1, 1, 2), 1, 1, tms_tma(1, 1, 4), '=', 0, 'Дифзащита Т1 не сработала'),
    (1, tms_tma(1, 1, 1), 0, 1, tms_tma(1, 1, 2), '=', 1, 'Q2 Секционный 110 кВ включен'),
    (2, tms_tma(2, 1, 2), NULL, 2, tms_tma(2, 1, 1), '>=', 105, 'U шин 110 кВ не ниже 105 кВ'),
    (2, tms_tma(2, 1, 2), NULL, 1, tms_tma(2, 1, 1), '=', 1, 'Q1 Ввод 110 кВ включен');
