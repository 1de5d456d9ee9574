-- Schema of a prirovik store in SQLite, with what the commands need to start: the user admin, the
-- first commit, the root folder "/" and the branch master.
-- Make a store with: sqlite3 prirovik.db < prirovik.sql
CREATE TABLE Users (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserName TEXT NOT NULL UNIQUE
);
CREATE TABLE Commits (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    user_id INTEGER NOT NULL,
    message TEXT NULL,
    date DATETIME NOT NULL
);
CREATE TABLE Branches (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    user_id INTEGER NOT NULL,
    origin_commit_id INTEGER NOT NULL,
    latest_commit_id INTEGER NOT NULL,
    name TEXT NOT NULL UNIQUE,
    date DATETIME NOT NULL,
    lock_user_id INTEGER NULL,
    lock_release_date DATETIME NULL
);
CREATE TABLE BranchCommits (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    branch_id INTEGER NOT NULL,
    commit_id INTEGER NOT NULL
);
CREATE TABLE Files (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    path TEXT NOT NULL,
    folder TEXT NOT NULL,
    is_directory BIT NOT NULL
);
CREATE TABLE Blobs (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    sha1 TEXT NULL,
    size INTEGER NULL,
    content BLOB NULL
);
CREATE TABLE FileRevisions (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    file_id INTEGER NOT NULL,
    blob_id INTEGER NULL,
    commit_id INTEGER NOT NULL,
    type INTEGER NOT NULL,
    source_id INTEGER NULL
);
CREATE TABLE LatestRevisions (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    branch_id INTEGER NOT NULL,
    file_id INTEGER NOT NULL,
    revision_id INTEGER NOT NULL
);
CREATE INDEX BranchCommits_branch ON BranchCommits (branch_id, commit_id);
CREATE INDEX Files_path ON Files (path);
CREATE INDEX Files_folder ON Files (folder);
CREATE INDEX FileRevisions_commit ON FileRevisions (commit_id);
CREATE INDEX FileRevisions_file ON FileRevisions (file_id);
CREATE INDEX LatestRevisions_branch ON LatestRevisions (branch_id, file_id);
CREATE INDEX Blobs_sha1 ON Blobs (sha1);

INSERT INTO Users (UserName) VALUES ('admin');
INSERT INTO Commits (user_id, message, date) VALUES (1, 'initial commit', strftime('%Y-%m-%d %H:%M:%f', 'now'));
INSERT INTO Files (path, folder, is_directory) VALUES ('/', '', 1);
INSERT INTO FileRevisions (file_id, blob_id, commit_id, type, source_id) VALUES (1, NULL, 1, 1, NULL);
INSERT INTO Branches (user_id, origin_commit_id, latest_commit_id, name, date)
    VALUES (1, 1, 1, 'master', strftime('%Y-%m-%d %H:%M:%f', 'now'));
INSERT INTO BranchCommits (branch_id, commit_id) VALUES (1, 1);
INSERT INTO LatestRevisions (branch_id, file_id, revision_id) VALUES (1, 1, 1);
