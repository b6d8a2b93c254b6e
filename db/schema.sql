-- The plainest schema the bulk import jobs need. Times are UTC (timestamptz).

-- Job sets and their entity jobs
CREATE TABLE edi_job_set (
    id                serial PRIMARY KEY,
    company_id        int NOT NULL,
    user_name         text,
    machine_id        text,
    status            int NOT NULL DEFAULT 0,
    data_source_type  int NOT NULL DEFAULT 0,
    entity_job_count  int NOT NULL DEFAULT 0,
    user_notified     boolean NOT NULL DEFAULT false,
    created_date      timestamptz NOT NULL DEFAULT now(),
    last_updated_date timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE edi_entity_job (
    id                       serial PRIMARY KEY,
    job_set_id               int NOT NULL REFERENCES edi_job_set (id),
    company_id               int NOT NULL,
    entity_identifier        text NOT NULL,
    first_name               text,
    last_name                text,
    birth_date               date,
    status                   int NOT NULL DEFAULT 0,
    priority                 int NOT NULL DEFAULT 0,
    interaction_data_success boolean NOT NULL DEFAULT true,
    created_by               text,
    created_date             timestamptz NOT NULL DEFAULT now(),
    last_updated_date        timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE notification (
    id           serial PRIMARY KEY,
    company_id   int NOT NULL,
    event        int NOT NULL,
    type         int NOT NULL,
    created_date timestamptz NOT NULL DEFAULT now()
);

-- Queues
CREATE TABLE edi_compliance_import_queue (
    entity_job_id    int PRIMARY KEY REFERENCES edi_entity_job (id),
    data             bytea NOT NULL,
    data_source_type int NOT NULL,
    compression      int NOT NULL,
    queued_date      timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE edi_patient_creation_queue (
    id          serial PRIMARY KEY,
    job_set_id  int NOT NULL REFERENCES edi_job_set (id),
    data        bytea NOT NULL,
    compression int NOT NULL,
    queued_date timestamptz NOT NULL DEFAULT now(),
    taken_date  timestamptz
);

CREATE TABLE note (
    id           serial PRIMARY KEY,
    company_id   int NOT NULL,
    patient_id   int NOT NULL,
    note_text    text,
    created_by   text,
    created_date timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE device_rx (
    id            serial PRIMARY KEY,
    patient_id    int NOT NULL,
    serial_number text,
    therapy_mode  text,
    pressure      double precision,
    created_by    text,
    created_date  timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE device_rx_history (
    id            serial PRIMARY KEY,
    device_rx_id  int NOT NULL REFERENCES device_rx (id),
    setting_name  text,
    setting_value text,
    changed_date  timestamptz,
    created_by    text
);

-- Entity mappings and compliance interaction status
CREATE TABLE entity_mapping (
    id              serial PRIMARY KEY,
    company_id      int NOT NULL,
    entity_type     int NOT NULL,
    entity_id       text NOT NULL,
    ea_id           int NOT NULL DEFAULT 0,
    ea_guid         uuid,
    ea_patient_guid uuid,
    job_set_id      int,
    created_by      text,
    created_date    timestamptz NOT NULL DEFAULT now(),
    UNIQUE (company_id, entity_type, entity_id)
);

CREATE TABLE compliance_interaction_status (
    company_id   int NOT NULL,
    entity_id    text NOT NULL,
    complete     boolean NOT NULL DEFAULT false,
    updated_by   text,
    updated_date timestamptz NOT NULL DEFAULT now(),
    PRIMARY KEY (company_id, entity_id)
);

-- Offices, patients and interactions: made by the rest of the system
CREATE TABLE office (
    id                serial PRIMARY KEY,
    company_id        int NOT NULL,
    time_zone_offset  double precision NOT NULL DEFAULT 0,
    start_of_day_hour int NOT NULL DEFAULT 12
);

CREATE TABLE patient (
    id               serial PRIMARY KEY,
    patient_guid     uuid NOT NULL UNIQUE DEFAULT gen_random_uuid(),
    company_id       int NOT NULL,
    office_id        int NOT NULL REFERENCES office (id),
    quick_score      int,
    usage_score      int,
    usage_total_days int,
    scored_by        text,
    scored_date      timestamptz
);

CREATE TABLE interaction (
    id         serial PRIMARY KEY,
    company_id int NOT NULL,
    patient_id int NOT NULL REFERENCES patient (id),
    type       text,
    status     text NOT NULL DEFAULT 'ACTIVE'
);

-- Settings: entity_type is Patient, Office or Company
CREATE TABLE entity_setting (
    entity_type text NOT NULL,
    entity_id   int NOT NULL,
    name        text NOT NULL,
    value       text NOT NULL,
    PRIMARY KEY (entity_type, entity_id, name)
);

-- Therapy data
CREATE TABLE therapy_download (
    id               serial PRIMARY KEY,
    company_id       int NOT NULL,
    patient_id       int NOT NULL,
    interaction_id   int NOT NULL,
    serial_number    text,
    model_number     text,
    firmware_version text,
    transport_source int,
    data_type        int,
    data             bytea,
    created_date     timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE therapy_session (
    id              serial PRIMARY KEY,
    download_id     int REFERENCES therapy_download (id),
    patient_id      int NOT NULL,
    interaction_id  int NOT NULL,
    start_time      timestamptz NOT NULL,
    therapy_seconds int NOT NULL,
    blower_seconds  int NOT NULL
);

CREATE TABLE patient_daily_summary (
    patient_id      int NOT NULL,
    usage_date      date NOT NULL,
    therapy_seconds bigint NOT NULL,
    blower_seconds  bigint NOT NULL,
    updated_by      text,
    PRIMARY KEY (patient_id, usage_date)
);

CREATE TABLE phone_in_compliance (
    id                       serial PRIMARY KEY,
    company_id               int NOT NULL,
    patient_id               int NOT NULL,
    interaction_id           int NOT NULL,
    interaction_time         timestamptz,
    therapy_start_date       date,
    total_therapy_hours      double precision,
    total_blower_hours       double precision,
    total_sessions_4_hours   int,
    humidifier_setting       int,
    compliance_data_complete boolean,
    checksum                 text,
    created_by               text,
    created_date             timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE therapy_data_received_event (
    id             serial PRIMARY KEY,
    interaction_id int NOT NULL,
    created_date   timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE patient_recalculation_queue (
    id                 serial PRIMARY KEY,
    priority           int NOT NULL,
    patient_id         int NOT NULL,
    recalculation_type int NOT NULL,
    from_date          timestamptz,
    to_date            timestamptz,
    user_name          text,
    queued_date        timestamptz NOT NULL DEFAULT now()
);
