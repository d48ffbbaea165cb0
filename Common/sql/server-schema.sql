-- The management server's database (PostgreSQL): the tables that the data sources of 006 (Common)
-- and Caltavex.Utils read and write. The code names tables and columns in any case; the
-- PostgreSQL dialect folds every name to lower case, as these unquoted names are. Flags are
-- small integers (0 or 1).

-- Policies (DBPolicyDataSource): one row per revision; the live one has Archived = 0.
CREATE TABLE policies (
    id bigint NOT NULL,
    revision bigint NOT NULL,
    metadata text,
    body text,
    name text NOT NULL,
    ischeckedout smallint NOT NULL DEFAULT 0,
    publishconfig text,
    archived smallint NOT NULL DEFAULT 0,
    feature text,
    builtin smallint NOT NULL DEFAULT 0,
    PRIMARY KEY (id, revision)
);
-- A live policy's name is unique (a duplicate is reported as DuplicatePolicyName).
CREATE UNIQUE INDEX policies_live_name ON policies (name) WHERE archived = 0;

CREATE TABLE publishedpolicies (
    id bigint NOT NULL,
    revision bigint NOT NULL,
    metadata text,
    builtin smallint NOT NULL DEFAULT 0,
    body text,
    PRIMARY KEY (id, revision)
);

CREATE TABLE policydefinitions (
    id bigint NOT NULL,
    revision bigint NOT NULL,
    metadata text,
    name text NOT NULL,
    ischeckedout smallint NOT NULL DEFAULT 0,
    builtin smallint NOT NULL DEFAULT 0,
    archived smallint NOT NULL DEFAULT 0,
    feature text,
    PRIMARY KEY (id, revision)
);
-- The built-in definitions (ReservedDefinitions); custom definitions take the ids after them.
INSERT INTO policydefinitions (id, revision, metadata, name, builtin) VALUES
    (1073741824, 0, '<definition id="1073741824" name="ProtectedApplications" builtin="True" revision="0" />', 'ProtectedApplications', 1),
    (1073741825, 0, '<definition id="1073741825" name="ApplicationGroupsRepository" builtin="True" revision="0" />', 'ApplicationGroupsRepository', 1),
    (1073741826, 0, '<definition id="1073741826" name="FileTypes" builtin="True" revision="0" />', 'FileTypes', 1),
    (1073741827, 0, '<definition id="1073741827" name="FileExtensions" builtin="True" revision="0" />', 'FileExtensions', 1),
    (1073741828, 0, '<definition id="1073741828" name="DataLocationsRepository" builtin="True" revision="0" />', 'DataLocationsRepository', 1),
    (1073741829, 0, '<definition id="1073741829" name="EmailDestinationsRepository" builtin="True" revision="0" />', 'EmailDestinationsRepository', 1),
    (1073741830, 0, '<definition id="1073741830" name="WebDestinationsRepository" builtin="True" revision="0" />', 'WebDestinationsRepository', 1),
    (1073741831, 0, '<definition id="1073741831" name="UserNamesGroupsRepository" builtin="True" revision="0" />', 'UserNamesGroupsRepository', 1),
    (1073741832, 0, '<definition id="1073741832" name="Channels" builtin="True" revision="0" />', 'Channels', 1),
    (1073741833, 0, '<definition id="1073741833" name="PrintDestinationsRepository" builtin="True" revision="0" />', 'PrintDestinationsRepository', 1),
    (1073741834, 0, '<definition id="1073741834" name="SearchProviders" builtin="True" revision="0" />', 'SearchProviders', 1),
    (1073741835, 0, '<definition id="1073741835" name="Tags" builtin="True" revision="0" />', 'Tags', 1),
    (1073741836, 0, '<definition id="1073741836" name="TokenPredicates" builtin="True" revision="0" />', 'TokenPredicates', 1),
    (1073741837, 0, '<definition id="1073741837" name="TagPredicates" builtin="True" revision="0" />', 'TagPredicates', 1),
    (1073741838, 0, '<definition id="1073741838" name="ContextPredicates" builtin="True" revision="0" />', 'ContextPredicates', 1),
    (1073741839, 0, '<definition id="1073741839" name="HistoryPredicates" builtin="True" revision="0" />', 'HistoryPredicates', 1),
    (1073741840, 0, '<definition id="1073741840" name="ComplexPredicates" builtin="True" revision="0" />', 'ComplexPredicates', 1),
    (1073741841, 0, '<definition id="1073741841" name="TokenizationRules" builtin="True" revision="0" />', 'TokenizationRules', 1),
    (1073741842, 0, '<definition id="1073741842" name="ClassificationRules" builtin="True" revision="0" />', 'ClassificationRules', 1),
    (1073741843, 0, '<definition id="1073741843" name="DataSecurityRules" builtin="True" revision="0" />', 'DataSecurityRules', 1),
    (1073741844, 0, '<definition id="1073741844" name="AppSecurityRules" builtin="True" revision="0" />', 'AppSecurityRules', 1),
    (1073741845, 0, '<definition id="1073741845" name="Settings" builtin="True" revision="0" />', 'Settings', 1),
    (1073741846, 0, '<definition id="1073741846" name="ExcludedIncidents" builtin="True" revision="0" />', 'ExcludedIncidents', 1),
    (1073741847, 0, '<definition id="1073741847" name="EndUserMessagesLayouts" builtin="True" revision="0" />', 'EndUserMessagesLayouts', 1),
    (1073741848, 0, '<definition id="1073741848" name="KnownApplications" builtin="True" revision="0" />', 'KnownApplications', 1),
    (1073741849, 0, '<definition id="1073741849" name="EndUserMessagesComponents" builtin="True" revision="0" />', 'EndUserMessagesComponents', 1),
    (1073741850, 0, '<definition id="1073741850" name="PatternRulesVerifiers" builtin="True" revision="0" />', 'PatternRulesVerifiers', 1),
    (1073741851, 0, '<definition id="1073741851" name="DataStamps" builtin="True" revision="0" />', 'DataStamps', 1);

-- Items of a definition's revisions; Last marks an item's current row.
CREATE TABLE definitionitems (
    id bigint NOT NULL,
    defid bigint NOT NULL,
    name text,
    description text,
    value text,
    info text,
    children text,
    builtin smallint NOT NULL DEFAULT 0,
    action integer,
    revision bigint NOT NULL,
    last smallint NOT NULL DEFAULT 1
);
CREATE INDEX definitionitems_def ON definitionitems (defid, id);

CREATE TABLE definitionrelations (
    id bigint GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    parenttype integer,
    parentid bigint,
    parentcontainerid bigint,
    parentonlydirectdelete smallint,
    childtype integer,
    childid bigint,
    childcontainerid bigint,
    childonlydirectdelete smallint,
    name text
);

-- Policy to directory-entity associations (DBPolicyServerDataSource, SqlStatements).
CREATE TABLE policyassociations (
    policyid bigint NOT NULL,
    entityid bigint NOT NULL,
    entitytype integer NOT NULL,
    entityname text,
    PRIMARY KEY (policyid, entityid, entitytype)
);

-- Application-control catalogue.
CREATE TABLE applicationinfo (
    pk bigint GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    installername text,
    type integer,
    productname text,
    productcode text,
    productversion text,
    manufacturer text,
    contactinfo text,
    website text,
    hits bigint NOT NULL DEFAULT 0
);

CREATE TABLE executableinfo (
    pk bigint GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    name text,
    size bigint,
    companyname text,
    productversion text,
    filedescription text,
    internalname text,
    originalname text,
    hash text,
    issuedto text,
    issuedby text,
    hits bigint NOT NULL DEFAULT 0
);

CREATE TABLE executableforapplication (
    applicationid bigint NOT NULL,
    executableid bigint NOT NULL
);

CREATE TABLE applicationgroups (
    groupid bigint NOT NULL,
    type integer NOT NULL,
    id bigint NOT NULL
);

-- The directory (DBDomainManagerDataSource, DBComputersDataSource, DBMobileDeviceDataSource).
-- Containers: domains, OUs and virtual OUs; PathPKs and Types list a container's path, innermost first.
CREATE TABLE containers (
    pk bigint GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    guid text,
    name text,
    dn text,
    type text,
    pathpks text,
    types text,
    leveltype integer,
    isvirtual smallint NOT NULL DEFAULT 0,
    synched smallint NOT NULL DEFAULT 1
);
-- The root (LevelType Root, an Organization) and the container of the clients that are in no
-- domain (NOT_IN_DOMAIN_DNPK = 2, LevelType NotInDomain); their paths list PKs and object types.
INSERT INTO containers (pk, name, dn, type, pathpks, types, leveltype)
VALUES (1, 'Root', '', 'Organization', '1', '32', 1),
       (2, 'Not In Domain', 'Not In Domain', 'Domain', '2,1', '16,32', 2);
ALTER TABLE containers ALTER COLUMN pk RESTART WITH 3;

CREATE TABLE groups (
    pk bigint GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    guid text,
    name text,
    dn bigint,
    fulldn text,
    sid text,
    description text,
    groups text,
    groupsvalid smallint NOT NULL DEFAULT 0,
    synched smallint NOT NULL DEFAULT 1
);

CREATE TABLE computers (
    pk bigint GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    guid text,
    name text,
    dn bigint,
    fulldn text,
    groups text,
    groupsvalid smallint NOT NULL DEFAULT 0,
    clientid text UNIQUE,
    synched smallint NOT NULL DEFAULT 1,
    clientcomponents integer,
    username text,
    lastlogsequenceid bigint,
    lastactivitytime timestamp,
    softwareversion text,
    softwarebuildnumber text,
    lastlogsubmissiontime timestamp,
    lasttamperingdate timestamp,
    contentinspectionstatus integer,
    osname text,
    osservicepack text,
    ipaddresses text,
    hosttype integer,
    suspensiondurationinminutes integer,
    suspensionstart timestamp,
    suspensionresumed timestamp,
    unlicensedfeatures bigint,
    endpointstatus integer,
    statuschangedby text,
    statuschangeddate timestamp,
    authenticationtoken text,
    authenticationsymmetrickey text,
    authenticationstatus integer,
    accessiblename text,
    effectivepolicyid bigint,
    effectivepolicyversion bigint,
    effectivepolicyname text,
    effectivepolicylastupdate timestamp,
    effectivepolicytype integer,
    updatedmachinepolicyid bigint,
    updatedmachinepolicyversion bigint,
    updatedmachinepolicyname text,
    updatedmachinepolicylastupdate timestamp,
    updateduserpolicyid bigint,
    updateduserpolicyversion bigint,
    updateduserpolicyname text,
    updateduserpolicylastupdate timestamp,
    period1seed text, period1length integer,
    period2seed text, period2length integer,
    period3seed text, period3length integer,
    period4seed text, period4length integer,
    period5seed text, period5length integer,
    otpnote text,
    initotpdate timestamp,
    encryptionstatus integer,
    encryptionmachinekey text,
    encryptionsecret1 text,
    encryptionsecret2 text,
    encryptionprogress integer,
    encryptioncompletedon timestamp,
    encryptionstartedon timestamp,
    encryptormachinepolicyid bigint,
    encryptormachinepolicyname text,
    encryptormachinepolicytype integer,
    inspectoreffectivepolicyid bigint,
    inspectoreffectivepolicyname text,
    inspectoreffectivepolicytype integer,
    inspectormachinepolicyid bigint,
    inspectormachinepolicyname text,
    inspectorlastlogsubmissiontime timestamp,
    discoverypolicyid bigint,
    discoverypolicyname text,
    discoverystatus integer,
    discoverydateoflastscan timestamp,
    discoveryscanrevision bigint,
    settingseffectivepolicyname text,
    settingsmachinepolicyname text
);

CREATE TABLE users (
    pk bigint GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    guid text,
    name text,
    dn bigint,
    fulldn text,
    groups text,
    groupsvalid smallint NOT NULL DEFAULT 0,
    clientid text,
    synched smallint NOT NULL DEFAULT 1,
    userid text,
    usertype integer,
    username text,
    authenticationtoken text,
    pkitoken text,
    authenticationsymmetrickey text,
    authenticationstatus integer,
    lastactivitytime timestamp,
    lastuserpolicyname text,
    lastuserinspectorpolicyname text,
    lastloggedonmachine text,
    netbiosname text,
    actualnetbiosname text,
    sid text,
    unlicensedfeatures bigint,
    endpointstatus integer
);

CREATE TABLE mobiledevices (
    pk bigint GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    guid text,
    name text,
    dn bigint,
    fulldn text,
    clientid text UNIQUE,
    synched smallint NOT NULL DEFAULT 1,
    username text,
    devicetype text,
    deviceid text,
    authenticationmethod integer,
    authenticationstatus integer,
    devicecomponents integer,
    mobilepolicyname text,
    lastactivitytime timestamp,
    lastlogsubmissiontime timestamp,
    lasttamperingdate timestamp,
    contentinspectionstatus integer,
    softwareversion text,
    softwarebuildnumber text,
    osname text,
    osservicepack text,
    ipaddresses text,
    unlicensedfeatures bigint,
    endpointstatus integer,
    statuschangedby text,
    statuschangeddate timestamp
);

CREATE TABLE translationcache (
    translatefrom text NOT NULL,
    translateto text,
    type bigint NOT NULL
);

-- Licence seats (Caltavex.Utils.Licensing.LicenseUsageDBTracker): the feature bits a client holds.
CREATE TABLE licenseusage (
    clientid text NOT NULL,
    hardwaretype integer NOT NULL,
    features bigint NOT NULL,
    PRIMARY KEY (clientid, hardwaretype)
);

-- The cluster's nodes and the messages broadcast between them (ClusterNodeDataSource, ClusterBroadcastDataSource).
CREATE TABLE clusternodes (
    serverid bigint GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    servername text,
    noderole integer,
    timestamp timestamp,
    broadcastsequence bigint,
    info text
);

CREATE TABLE clusterbroadcast (
    sequenceid bigint GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    servernode text,
    noderole integer,
    message text,
    argument text
);

-- The server's configuration items (Caltavex.Utils.Config.ReadWriteDBConfiguration, read by the gateway's
-- ServerConfigurationHelper): a value's text and type name; the secret items' text is encrypted.
CREATE TABLE serverconfig (
    name text PRIMARY KEY,
    value text,
    type text
);
