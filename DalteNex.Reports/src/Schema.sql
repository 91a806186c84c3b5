-- Report database, model version 2 (DatabaseUpdate.modelVersion).
-- Main.Reinitialize drops and creates these tables; ReportConfiguration.Install creates the ones
-- that are missing. The update inserts rows by position, so the column order matters, and the
-- int key comes first in every table that has one.
CREATE TABLE CONFIGURATIONS ( config_id int PRIMARY KEY, config_title varchar(255) NOT NULL, config_desc text, provider_name varchar(255), provider_connection text, paths text, include_filter text, include_binary char(1), earliest_date datetime, lastscan datetime, server_id int );
CREATE TABLE FILES ( file_id int PRIMARY KEY, config_id int NOT NULL, path varchar(255) NOT NULL, file_type varchar(30), head_version_id int, scm_type varchar(20), file_lastscan datetime );
CREATE TABLE CHANGES ( change_id int PRIMARY KEY, config_id int, scm_change_id int, change_date datetime, author varchar(255), message text );
CREATE TABLE VERSIONS ( version_id int PRIMARY KEY, file_id int NOT NULL, change_id int NULL, version_name varchar(255), version_seq int, version_type varchar(30), config_id int );
CREATE TABLE USERS ( user_id int PRIMARY KEY, user_name varchar(255) );
CREATE TABLE LOC ( version_id int PRIMARY KEY, lines int, added int, removed int, changed int, net int, gross int );
CREATE TABLE WLOC ( version_id int PRIMARY KEY, lines int, added int, removed int, changed int, net int, gross int );
CREATE TABLE SLOC ( version_id int PRIMARY KEY, lines int, added int, removed int, changed int, net int, gross int );
CREATE TABLE CLOC ( version_id int PRIMARY KEY, lines int, added int, removed int, changed int, net int, gross int );
CREATE TABLE ELOC ( version_id int PRIMARY KEY, lines int, added int, removed int, changed int, net int, gross int );
CREATE TABLE LABELS ( label_id int PRIMARY KEY, label_name varchar(255), file_id int, version_seq int );
CREATE TABLE BASELINES ( baseline_date datetime, file_id int, version_seq int );
CREATE TABLE SERVERS ( server_id int PRIMARY KEY, server_hostname varchar(32) NOT NULL );
CREATE TABLE METADATA ( model_version int NOT NULL );
