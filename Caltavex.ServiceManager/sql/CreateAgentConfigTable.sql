CREATE TABLE IF NOT EXISTS agentconfig (
    name TEXT NOT NULL PRIMARY KEY,
    value TEXT,
    type TEXT
);
