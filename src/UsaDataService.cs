/*
 * Implements every storage operation once, as parameterized SQL over ADO.NET, and derives two
 * stores from it: a local SQLite file and a PostgreSQL server, each a singleton that only supplies
 * its connection. Each public method builds one statement and hands it to Execute, Scalar, Query
 * or Page, all of which go through Run. Run opens a fresh connection, creates the schema the first
 * time an instance is used, binds the arguments as @p0, @p1 and so on, and disposes everything
 * afterwards. Every table is keyed by owner_id first, so each userId sees only its own rows, and
 * settings always go to the local instance.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Npgsql;

using Telbeno.Lmo.UsaContracts;

namespace Telbeno.Lmo.UsaDataService {
    /// <summary>
    /// The operations of a USA in plain ADO.NET, shared by the local and the server data service.
    /// The SQL runs unchanged on SQLite and PostgreSQL; every row is kept under the calling userId.
    /// The local database size settings are always kept in the local database.
    /// </summary>
    public abstract class UsaDataServiceBase : IUserStorageService {
        /// <summary>
        /// Each primary key begins with owner_id, so the same event, pin, document or user id can
        /// exist under different owners. usa_note is keyed by pin, which limits a pin to one note
        /// per owner. IF NOT EXISTS lets the script run against an existing database.
        /// </summary>
        private const string Schema =
            "CREATE TABLE IF NOT EXISTS usa_user (owner_id TEXT NOT NULL, user_id TEXT NOT NULL, user_name TEXT, PRIMARY KEY (owner_id, user_id));" +
            "CREATE TABLE IF NOT EXISTS usa_document (owner_id TEXT NOT NULL, document_id TEXT NOT NULL, document_name TEXT, last_accessed TIMESTAMP, PRIMARY KEY (owner_id, document_id));" +
            "CREATE TABLE IF NOT EXISTS usa_event (owner_id TEXT NOT NULL, event_id TEXT NOT NULL, document_id TEXT, event_data TEXT, event_date TIMESTAMP, is_active BOOLEAN, PRIMARY KEY (owner_id, event_id));" +
            "CREATE TABLE IF NOT EXISTS usa_pin (owner_id TEXT NOT NULL, pin_id TEXT NOT NULL, document_id TEXT, item_text TEXT, pin_date TIMESTAMP, PRIMARY KEY (owner_id, pin_id));" +
            "CREATE TABLE IF NOT EXISTS usa_note (owner_id TEXT NOT NULL, pin_id TEXT NOT NULL, note_id TEXT, note_text TEXT, PRIMARY KEY (owner_id, pin_id));" +
            "CREATE TABLE IF NOT EXISTS usa_setting (owner_id TEXT NOT NULL, name TEXT NOT NULL, value TEXT, PRIMARY KEY (owner_id, name))";
        private const string EventSelect = "SELECT event_id, document_id, event_data, event_date, is_active FROM usa_event WHERE owner_id = @p0";
        private const string PinSelect = "SELECT pin_id, document_id, item_text, pin_date FROM usa_pin WHERE owner_id = @p0";
        private const string WarningSetting = "LocalDbSizeLimitShowWarning";
        private const string LimitSetting = "LocalDbSpaceUsageLimit";
        /// <summary>
        /// Set once the schema script has succeeded on this instance; each of the two singletons
        /// has its own flag because each talks to another database. If the script throws, the flag
        /// stays false and the next call runs it again.
        /// </summary>
        private bool schemaReady;

        /// <summary>
        /// Must return a new, unopened connection, since Run opens and disposes it.
        /// </summary>
        protected abstract DbConnection CreateConnection();

        /// <summary>
        /// Settings go through this instance even when the call came in on the server service.
        /// </summary>
        private static UsaDataServiceBase Local {
            get { return UsaLocalDataService.Instance; }
        }

        private T Run<T>(string sql, Func<DbCommand, T> run, object[] args) {
            using (DbConnection connection = CreateConnection()) {
                connection.Open();
                using (DbCommand command = connection.CreateCommand()) {
                    if (!schemaReady) {
                        command.CommandText = Schema;
                        command.ExecuteNonQuery();
                        schemaReady = true;
                    }
                    command.CommandText = sql;
                    for (int i = 0; i < args.Length; i++) {
                        DbParameter parameter = command.CreateParameter();
                        parameter.ParameterName = "@p" + i;
                        parameter.Value = args[i] ?? DBNull.Value;
                        command.Parameters.Add(parameter);
                    }
                    return run(command);
                }
            }
        }

        private int Execute(string sql, params object[] args) {
            return Run(sql, command => command.ExecuteNonQuery(), args);
        }

        private object Scalar(string sql, params object[] args) {
            return Run(sql, command => command.ExecuteScalar(), args);
        }

        /// <summary>
        /// All rows are read into the list before the reader and connection are disposed, so the
        /// list stays usable after Run returns.
        /// </summary>
        private List<T> Query<T>(string sql, Func<DbDataReader, T> read, params object[] args) {
            return Run(sql, command => {
                List<T> rows = new List<T>();
                using (DbDataReader reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        rows.Add(read(reader));
                    }
                }
                return rows;
            }, args);
        }

        private List<T> Page<T>(string select, string textColumn, string order, Func<DbDataReader, T> read, int pageSize, int pageNum, ref int count, string filter, params object[] args) {
            List<object> values = new List<object>(args);
            if (!String.IsNullOrEmpty(filter)) {
                values.Add(filter);
                // replace removes every occurrence of the filter, so the text changes only when it
                // contains the filter: "beta" becomes "ba" and matches "et", while "alpha" stays
                // the same and is dropped. The match is case-sensitive, and a NULL text column
                // never matches.
                select += " AND replace(" + textColumn + ", @p" + (values.Count - 1) + ", '') <> " + textColumn;
            }
            // Counts the filtered select before LIMIT is added, so the count covers all pages.
            count = Convert.ToInt32(Scalar("SELECT COUNT(*) FROM (" + select + ") AS matched", values.ToArray()));
            values.Add(pageSize);
            // pageNum counts from 1: pageSize 2 and pageNum 2 give OFFSET 2, which returns the
            // third and fourth rows.
            values.Add((pageNum - 1) * pageSize);
            return Query(select + " ORDER BY " + order + " LIMIT @p" + (values.Count - 2) + " OFFSET @p" + (values.Count - 1), read, values.ToArray());
        }

        private static LmoEvent ReadEvent(DbDataReader r) {
            // Columns are read by position in EventSelect's order; as string turns a NULL column
            // into null.
            return new LmoEvent { EventID = r[0] as string, DocumentID = r[1] as string, EventData = r[2] as string, EventDate = Convert.ToDateTime(r[3]), IsActive = Convert.ToBoolean(r[4]) };
        }

        private static LmoPinnedItem ReadPin(DbDataReader r) {
            return new LmoPinnedItem { PinID = r[0] as string, DocumentID = r[1] as string, ItemText = r[2] as string, PinDate = Convert.ToDateTime(r[3]) };
        }

        /// <summary>
        /// Returns null when the user has no such setting; callers treat null as the default.
        /// </summary>
        private static string GetSetting(string userId, string name) {
            return Local.Scalar("SELECT value FROM usa_setting WHERE owner_id = @p0 AND name = @p1", userId, name) as string;
        }

        private static int SetSetting(string userId, string name, object value) {
            // Upsert keeps one row per owner and name and replaces the value on each set. The
            // value is stored as its ToString text, for example "False" for a bool.
            return Local.Execute("INSERT INTO usa_setting (owner_id, name, value) VALUES (@p0, @p1, @p2) ON CONFLICT (owner_id, name) DO UPDATE SET value = @p2", userId, name, value.ToString());
        }

        public string GetInitEventForLmoDocument(bool localUsa, string userId, string docId) {
            // Picks the earliest event by event_date, with event_id breaking ties. ExecuteScalar
            // yields null when there is no row, and as string keeps it null.
            return Scalar("SELECT event_data FROM usa_event WHERE owner_id = @p0 AND document_id = @p1 ORDER BY event_date, event_id LIMIT 1", userId, docId) as string;
        }

        public List<LmoEvent> GetEvents(bool localUsa, string userId, string documentId, int pageSize, int pageNum, ref int count, string filter) {
            return Page(EventSelect + " AND document_id = @p1", "event_data", "event_date, event_id", ReadEvent, pageSize, pageNum, ref count, filter, userId, documentId);
        }

        public List<LmoEvent> GetActiveEvents(bool localUsa, string userId, string documentId, int pageSize, int pageNum, ref int count, string filter) {
            // is_active takes @p2, so a filter, if given, becomes @p3.
            return Page(EventSelect + " AND document_id = @p1 AND is_active = @p2", "event_data", "event_date, event_id", ReadEvent, pageSize, pageNum, ref count, filter, userId, documentId, true);
        }

        public int InsertEvents(bool localUsa, string userId, string documentId, List<LmoEvent> lmoEvents) {
            // Each event gets its own statement and connection, with no transaction around them.
            // The sum counts the rows inserted. A duplicate EventID for this owner throws on the
            // primary key, and the events inserted before it are kept.
            return lmoEvents.Sum(e => Execute("INSERT INTO usa_event (owner_id, event_id, document_id, event_data, event_date, is_active) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                userId, e.EventID, documentId, e.EventData, e.EventDate, e.IsActive));
        }

        public int UpdateEvent(bool localUsa, string userId, LmoEvent lmoEvent) {
            // The event's document is not changed; an unknown EventID updates nothing and returns
            // 0.
            return Execute("UPDATE usa_event SET event_data = @p2, event_date = @p3, is_active = @p4 WHERE owner_id = @p0 AND event_id = @p1",
                userId, lmoEvent.EventID, lmoEvent.EventData, lmoEvent.EventDate, lmoEvent.IsActive);
        }

        public int DeleteEvent(bool localUsa, string userId, string eventId) {
            return Execute("DELETE FROM usa_event WHERE owner_id = @p0 AND event_id = @p1", userId, eventId);
        }

        public int DeleteEvents(bool localUsa, string userId, List<string> eventIds) {
            // Deletes one id at a time, and ids that match nothing add 0, so ["e2", "missing"]
            // gives 1.
            return eventIds.Sum(eventId => DeleteEvent(localUsa, userId, eventId));
        }

        public int DeleteAllEventsForDocument(bool localUsa, string userId, string docId) {
            return Execute("DELETE FROM usa_event WHERE owner_id = @p0 AND document_id = @p1", userId, docId);
        }

        public int DeleteAllEventsForUserOlderThanGivenDate(bool localUsa, string userId, DateTime givenDate) {
            return Execute("DELETE FROM usa_event WHERE owner_id = @p0 AND event_date < @p1", userId, givenDate);
        }

        public int DeleteAllEventsForUser(bool localUsa, string userId) {
            return Execute("DELETE FROM usa_event WHERE owner_id = @p0", userId);
        }

        public int TouchLmoDocumentOrEmail(bool localUsa, string userId, string docId, LmoUser lmoUser, LmoDocument lmoDocument) {
            // The user insert does nothing if the owner already has that user_id, adding 0. The
            // document upsert keeps the stored name and only moves last_accessed to now. A new
            // user and a new document give 1 + 1 = 2; a repeat gives 0 + 1 = 1.
            // lmoDocument.DocumentID is not read here.
            return Execute("INSERT INTO usa_user (owner_id, user_id, user_name) VALUES (@p0, @p1, @p2) ON CONFLICT DO NOTHING", userId, lmoUser.UserID, lmoUser.UserName)
                + Execute("INSERT INTO usa_document (owner_id, document_id, document_name, last_accessed) VALUES (@p0, @p1, @p2, @p3) ON CONFLICT (owner_id, document_id) DO UPDATE SET last_accessed = @p3",
                    userId, docId, lmoDocument.DocumentName, DateTime.Now);
        }

        public int DeleteAllPinsForUserOlderThanGivenDate(bool localUsa, string userId, DateTime givenDate) {
            return Execute("DELETE FROM usa_pin WHERE owner_id = @p0 AND pin_date < @p1", userId, givenDate);
        }

        public int SetLocalDbSizeLimitShowWarning(bool localUsa, string userId, bool settings) {
            return SetSetting(userId, WarningSetting, settings);
        }

        public bool IsLocalDbSizeLimitShowWarningOn(bool localUsa, string userId) {
            string value = GetSetting(userId, WarningSetting);
            // A missing setting means the warning is on. Boolean.Parse reads the stored "True" or
            // "False" text.
            return value == null || Boolean.Parse(value);
        }

        public bool IsLocalDbSizeApproachingMaxLimit(bool localUsa, string userId) {
            // The threshold is 90 percent of the limit: with a limit of 1000 bytes, a 900-byte
            // file returns true and an 899-byte file returns false. The comparison is done in
            // double, so the threshold can be fractional.
            return GetCurrentLocalDbSpaceUsage(localUsa, userId) >= 0.9 * GetLocalDbSpaceUsageLimit(localUsa, userId);
        }

        /// <summary>
        /// When no file exists, usage is 0, so only a limit of 0 or less counts as reached.
        /// </summary>
        public bool IsLocalDbSizeReachedMaxLimit(bool localUsa, string userId) {
            return GetCurrentLocalDbSpaceUsage(localUsa, userId) >= GetLocalDbSpaceUsageLimit(localUsa, userId);
        }

        public Int64 GetFreeDiskSpaceAvailableForLocalDb(bool localUsa, string userId) {
            // Picks the drive whose root is the longest prefix of the file's full path, so a mount
            // inside another drive's tree wins: for /home/a/usa.db with roots / and /home, /home
            // is used. If no drive matches, Last throws.
            string path = Path.GetFullPath(UsaLocalDataService.LocalDbFile);
            return DriveInfo.GetDrives().Where(d => path.StartsWith(d.RootDirectory.FullName)).OrderBy(d => d.RootDirectory.FullName.Length).Last().AvailableFreeSpace;
        }

        public Int64 GetLocalDbSpaceUsageLimit(bool localUsa, string userId) {
            // The user's stored limit wins; otherwise the DefaultSpaceUsageLimit app setting
            // applies. The text must parse as Int64, and Int64.Parse throws when neither value
            // exists.
            return Int64.Parse(GetSetting(userId, LimitSetting) ?? ConfigurationManager.AppSettings["DefaultSpaceUsageLimit"]);
        }

        public int SetLocalDbSpaceUsageLimit(bool localUsa, string userId, Int64 spaceInBytes) {
            return SetSetting(userId, LimitSetting, spaceInBytes);
        }

        public Int64 GetCurrentLocalDbSpaceUsage(bool localUsa, string userId) {
            FileInfo file = new FileInfo(UsaLocalDataService.LocalDbFile);
            // This is the size of the whole local database file, not a per-user share, and it is 0
            // before the file exists.
            return file.Exists ? file.Length : 0;
        }

        public List<LmoPinnedItem> GetAllPinnedItemsForALmoDocument(bool localUsa, string userId, string documentId, int pageSize, int pageNum, ref int count, string filter) {
            // The filter applies to item_text, and pages are ordered by pin date, then pin id.
            return Page(PinSelect + " AND document_id = @p1", "item_text", "pin_date, pin_id", ReadPin, pageSize, pageNum, ref count, filter, userId, documentId);
        }

        public List<LmoPinnedItem> GetMyPinnedItemsForAllLmoDocuments(bool localUsa, string userId, int pageSize, int pageNum, ref int count, string filter) {
            return Page(PinSelect, "item_text", "pin_date, pin_id", ReadPin, pageSize, pageNum, ref count, filter, userId);
        }

        public int PinItemForALmoDocument(bool localUsa, string userId, LmoPinnedItem item) {
            // Only the pin row is written, so the pin's document need not exist in usa_document.
            return Execute("INSERT INTO usa_pin (owner_id, pin_id, document_id, item_text, pin_date) VALUES (@p0, @p1, @p2, @p3, @p4)", userId, item.PinID, item.DocumentID, item.ItemText, item.PinDate);
        }

        public int PinItemForUserDocument(bool localUsa, string userId, LmoPinnedItem item, LmoUser lmoUser, LmoDocument lmoDocument) {
            // Uses the pin's own DocumentID for the document when set, otherwise lmoDocument's. A
            // new user, a new document and the pin give 2 + 1 = 3. The two steps use separate
            // connections, so a failing pin insert leaves the touch in place.
            return TouchLmoDocumentOrEmail(localUsa, userId, item.DocumentID ?? lmoDocument.DocumentID, lmoUser, lmoDocument) + PinItemForALmoDocument(localUsa, userId, item);
        }

        public int UnpinItemForALmoDocument(bool localUsa, string userId, LmoPinnedItem item) {
            return Execute("DELETE FROM usa_pin WHERE owner_id = @p0 AND pin_id = @p1", userId, item.PinID);
        }

        public int UnpinAllForALmoDocument(bool localUsa, string userId, string documentId) {
            return Execute("DELETE FROM usa_pin WHERE owner_id = @p0 AND document_id = @p1", userId, documentId);
        }

        public int AddLmoDocumentOrEmail(bool localUsa, string userId, LmoDocument doc) {
            // A plain insert, so a second document with the same id for this owner breaks the
            // primary key and throws.
            return Execute("INSERT INTO usa_document (owner_id, document_id, document_name, last_accessed) VALUES (@p0, @p1, @p2, @p3)", userId, doc.DocumentID, doc.DocumentName, doc.LastAccessed);
        }

        public int UpdateLmoDocumentOrEmail(bool localUsa, string userId, LmoDocument doc) {
            return Execute("UPDATE usa_document SET document_name = @p2, last_accessed = @p3 WHERE owner_id = @p0 AND document_id = @p1", userId, doc.DocumentID, doc.DocumentName, doc.LastAccessed);
        }

        public int DeleteLmoDocumentOrEmail(bool localUsa, string userId, LmoDocument doc) {
            // The document's events, pins and notes stay in their tables.
            return Execute("DELETE FROM usa_document WHERE owner_id = @p0 AND document_id = @p1", userId, doc.DocumentID);
        }

        public int AddLmoUser(bool localUsa, string userId, LmoUser user) {
            // A plain insert, so a repeated UserID throws; TouchLmoDocumentOrEmail is the path
            // that tolerates an existing user.
            return Execute("INSERT INTO usa_user (owner_id, user_id, user_name) VALUES (@p0, @p1, @p2)", userId, user.UserID, user.UserName);
        }

        public int UpdateLmoUser(bool localUsa, string userId, LmoUser user) {
            return Execute("UPDATE usa_user SET user_name = @p2 WHERE owner_id = @p0 AND user_id = @p1", userId, user.UserID, user.UserName);
        }

        public int DeleteLmoUser(bool localUsa, string userId, LmoUser user) {
            return Execute("DELETE FROM usa_user WHERE owner_id = @p0 AND user_id = @p1", userId, user.UserID);
        }

        public int DeleteAllPinsForUser(bool localUsa, string userId) {
            return Execute("DELETE FROM usa_pin WHERE owner_id = @p0", userId);
        }

        public int GetPinCountForALmoDocument(bool localUsa, string userId, string documentId) {
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM usa_pin WHERE owner_id = @p0 AND document_id = @p1", userId, documentId));
        }

        public int GetPinCountForAllLmoDocuments(bool localUsa, string userId) {
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM usa_pin WHERE owner_id = @p0", userId));
        }

        public int AddLmoNoteForPinnedItem(bool localUsa, string userId, LmoNote note) {
            // Upserts on owner and pin, so a second note for the same pin replaces note_id and
            // note_text.
            return Execute("INSERT INTO usa_note (owner_id, pin_id, note_id, note_text) VALUES (@p0, @p1, @p2, @p3) ON CONFLICT (owner_id, pin_id) DO UPDATE SET note_id = @p2, note_text = @p3",
                userId, note.PinID, note.NoteID, note.NoteText);
        }

        public LmoNote GetLmoNoteForPinnedItem(bool localUsa, string userId, string pinId) {
            // The key allows at most one row; FirstOrDefault returns null when the pin has no
            // note.
            return Query("SELECT note_id, pin_id, note_text FROM usa_note WHERE owner_id = @p0 AND pin_id = @p1",
                r => new LmoNote { NoteID = r[0] as string, PinID = r[1] as string, NoteText = r[2] as string }, userId, pinId).FirstOrDefault();
        }

        public int DeleteLmoNoteForPinnedItem(bool localUsa, string userId, string pinId) {
            return Execute("DELETE FROM usa_note WHERE owner_id = @p0 AND pin_id = @p1", userId, pinId);
        }

        public List<LmoUser> GetAllLmoUser(bool localUsa, string userId, int pageSize, int pageNum, ref int count, string filter) {
            // Filters on user_name and pages in user_id order: with u1 and u2 and page size 1,
            // page 2 is u2.
            return Page("SELECT user_id, user_name FROM usa_user WHERE owner_id = @p0", "user_name", "user_id",
                r => new LmoUser { UserID = r[0] as string, UserName = r[1] as string }, pageSize, pageNum, ref count, filter, userId);
        }

        public List<LmoDocument> GetAllLmoDocument(bool localUsa, string userId, int pageSize, int pageNum, ref int count, string filter) {
            // Filters on document_name and pages in document_id order.
            return Page("SELECT document_id, document_name, last_accessed FROM usa_document WHERE owner_id = @p0", "document_name", "document_id",
                r => new LmoDocument { DocumentID = r[0] as string, DocumentName = r[1] as string, LastAccessed = Convert.ToDateTime(r[2]) }, pageSize, pageNum, ref count, filter, userId);
        }
    }

    /// <summary>
    /// The USA kept locally, in the SQLite database file that the LocalDbFile setting names (relative to the program's folder).
    /// </summary>
    public class UsaLocalDataService : UsaDataServiceBase {
        /// <summary>
        /// The private constructor leaves this as the only instance; the base class reaches it for
        /// settings.
        /// </summary>
        public static readonly UsaLocalDataService Instance = new UsaLocalDataService();

        private UsaLocalDataService() {
        }

        public static string LocalDbFile {
            // A relative setting resolves against the program's base directory; Path.Combine
            // returns the setting unchanged when it is an absolute path.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["LocalDbFile"]); }
        }

        protected override DbConnection CreateConnection() {
            return new SqliteConnection("Data Source=" + LocalDbFile);
        }
    }

    /// <summary>
    /// The USA kept on the back office PostgreSQL server that the ServerConnectionString setting names.
    /// </summary>
    public class UsaServerDataService : UsaDataServiceBase {
        public static readonly UsaServerDataService Instance = new UsaServerDataService();

        private UsaServerDataService() {
        }

        protected override DbConnection CreateConnection() {
            // The connection string is the ServerConnectionString app setting, used as it stands.
            return new NpgsqlConnection(ConfigurationManager.AppSettings["ServerConnectionString"]);
        }
    }
}
