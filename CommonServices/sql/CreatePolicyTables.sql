CREATE TABLE IF NOT EXISTS "policies_{0}" ("Id" INTEGER PRIMARY KEY NOT NULL, "Metadata" TEXT, "Body" TEXT, "Feature" TEXT);
CREATE TABLE IF NOT EXISTS "policydefinitions_{0}" ("Id" INTEGER PRIMARY KEY NOT NULL, "Revision" INTEGER, "Metadata" TEXT, "Name" TEXT, "Feature" TEXT);
CREATE TABLE IF NOT EXISTS "definitionitems_{0}" ("Id" INTEGER NOT NULL, "DefId" INTEGER NOT NULL, "Value" TEXT, "Info" TEXT, "Children" TEXT, PRIMARY KEY ("DefId", "Id"));
