-- The program's database (User.db), made on first use.
CREATE TABLE IF NOT EXISTS User (
    PhoneNumber    TEXT PRIMARY KEY,
    AndroidVer     TEXT,
    installId      TEXT,
    RecentIP       TEXT,
    RecentConnTime TEXT
);
