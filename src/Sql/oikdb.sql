-- Schema of the oikdb database: every table and column that the web server's own SQL names (no data).

-- Primary keys where the SQL reads one row by an id or joins expecting one row per key, including the
-- two ON CONFLICT targets (oik_event_log_notes.elix, oik_user_actions_log_notes.id). No foreign keys.
-- Some names are kept out of some tables because the SQL uses them unqualified in joins (noted below).

-- Documents. Document ids are uuid everywhere. user_id/group_id both NULL = collective document.
-- oik_doc must not have columns tags, doc_id, content or content_json (used unqualified in joins).
CREATE TABLE oik_doc (
    id       uuid PRIMARY KEY,
    doc_type integer,  -- 3 = report
    name     text,
    user_id  integer,
    group_id integer
);

-- 1:0..1 extension tables keyed by the document id.
CREATE TABLE oik_doc_report (
    id        uuid PRIMARY KEY,
    specialty integer,
    content   bytea  -- report definition, read by the report source resolver
);

CREATE TABLE oik_doc_pdf (
    id      uuid PRIMARY KEY,
    content bytea
);

CREATE TABLE oik_doc_excel_dashboard (
    id      uuid PRIMARY KEY,
    content bytea
);

CREATE TABLE oik_doc_svg (
    id      uuid PRIMARY KEY,
    content bytea
);

-- scheme_id: non-zero (0 means "not found"), one document per scheme. Must not have tob_scheme.
CREATE TABLE oik_doc_scheme (
    id           uuid PRIMARY KEY,
    scheme_id    integer NOT NULL UNIQUE,
    extra_info   text,  -- JSON {"DefaultX":f,"DefaultY":f,"DefaultScale":f}
    content_json text
);

CREATE TABLE oik_doc_me (
    id           uuid PRIMARY KEY,
    diagram_data text
);

CREATE TABLE oik_doc_calc_scripts (
    id         uuid PRIMARY KEY,
    script     text,
    is_enabled boolean
);

CREATE TABLE oik_doc_tags (
    doc_id uuid,
    tag    text
);

CREATE TABLE oik_me_libitem (
    id    text,
    json1 text
);

CREATE TABLE oik_me_style (
    style_key text,
    xml1      text
);

-- Schemes, model, placards.
-- oik_sch_bindings must not have scheme_id, scale, position, offset_x, offset_y.
CREATE TABLE oik_sch_bindings (
    binding_type  integer,  -- TobBindingType
    tob_scheme    integer,
    tob_type      integer,
    tob_object    integer,
    tma           integer,           -- TmAddr.ToTma()
    tma_type      integer,
    name          text,
    value         text,
    parent_scheme integer,
    parent_type   integer,
    parent_object integer,
    order_ix      integer
);

CREATE TABLE oik_sch_customizations (
    customization_id integer,
    value            text,
    voltage_level    integer,
    color            text
);

CREATE TABLE oik_cim_equipment (
    id               uuid PRIMARY KEY,
    name             text,
    scheme_id        integer,
    scheme_item_type integer,
    scheme_item_id   integer
);

CREATE TABLE oik_cim_substation (
    scheme_id integer
);

CREATE TABLE oik_cur_ts (
    tma     integer PRIMARY KEY,
    tma_str text,
    name    text
);

-- Must not have type_id, created_time, tob_scheme, tob_object.
CREATE TABLE oik_placards_types (
    id       integer PRIMARY KEY,
    name     text,
    action   integer,
    icon     bytea,
    priority integer
);

CREATE TABLE oik_placards_active (
    id             uuid PRIMARY KEY,
    type_id        integer,
    created_time   timestamp,
    operator       text,
    index          integer,
    comment        text,
    scale          double precision,
    position       integer,
    offset_x       double precision,
    offset_y       double precision,
    tob_scheme     integer,
    tob_type       integer,
    tob_object     integer,
    equipment_name text
);

CREATE TABLE oik_placards_permitted_grounds (
    tob_scheme integer,
    tob_type   integer,
    tob_object integer,
    scale      double precision,
    position   integer,
    offset_x   double precision,
    offset_y   double precision
);

-- Events, alerts.
CREATE TABLE oik_alerts (
    importance integer,
    active     boolean,
    unack      boolean,
    tma        integer
);

CREATE TABLE oik_event_log_tags (
    id       uuid PRIMARY KEY,
    name     text,
    order_ix integer
);

CREATE TABLE oik_event_log_notes (
    elix         bytea PRIMARY KEY,  -- TmEventElix.ToByteArray()
    note_comment text,
    note_time    timestamp,
    note_tag_id  uuid
);

CREATE TABLE oik_user_actions_log_notes (
    id           bigint PRIMARY KEY,
    note_comment text,
    note_time    timestamp,
    note_tag_id  uuid
);

-- Settings, lists, maps.
CREATE TABLE oik_itembyguid_withname (
    id          uuid,
    name        text,
    locked      boolean,
    xmlcontent  text,
    ownerid     integer,
    orderix     integer,
    json1       text,
    contenttype smallint  -- ItemContent; 4 = archive events filter template
);

CREATE TABLE oik_itembynumid (
    id    integer PRIMARY KEY,  -- 100 = global settings
    json1 text
);

CREATE TABLE oik_uisettings (
    id      text,  -- 'AlertsGridSettings', 'ArchEventsGridSettings'
    ownerid integer,
    xml1    text,
    PRIMARY KEY (id, ownerid)
);

CREATE TABLE oik_user (
    userid integer PRIMARY KEY,
    json2  text
);

CREATE TABLE oik_map (
    mapid           integer PRIMARY KEY,
    sourceid        integer,
    zoommin         integer,
    zoommax         integer,
    zoom            integer,
    centerlatitude  double precision,
    centerlongitude double precision
);

CREATE TABLE oik_tmtag_list (
    id       integer PRIMARY KEY,
    name     text,
    ispublic boolean,
    ownerid  integer,
    tags     text  -- JSON {"Statuses":[uint],"Analogs":[uint],"Accums":[uint]}
);
