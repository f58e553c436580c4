/*
 * Runs the service end to end. A fixture starts the real host in this process through
 * Program.Start, and each test calls it through a WCF channel, so every call passes through
 * serialization and fault handling. The theories run twice, once with localUsa true and once with
 * false. Each test instance draws a fresh random user id, so rows left in either database by
 * earlier runs are not seen. Parallel runs are off for the assembly, because all tests share the
 * host, the local database file and Console.Out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Xunit;

using Telbeno.Lmo.UsaContracts;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telbeno.Lmo.UsaService.Tests {
    /// <summary>
    /// One host is shared by every test of the class and closed when the class's tests finish.
    /// </summary>
    public sealed class ServiceFixture : IDisposable {
        public readonly ServiceHost Host = Program.Start();

        public IUserStorageService Client() {
            // Creates a channel with BasicHttpBinding to the first endpoint the host describes.
            return new ChannelFactory<IUserStorageService>(new BasicHttpBinding(), Host.Description.Endpoints[0].Address).CreateChannel();
        }

        public void Dispose() {
            Host.Close();
        }
    }

    /// <summary>
    /// Each job of the back end through the ServiceHost that Program starts and a WCF client channel,
    /// on the local SQLite USA (true) and the server PostgreSQL USA (false).
    /// </summary>
    public class UsaServiceTests : IClassFixture<ServiceFixture> {
        /// <summary>
        /// A fixed base time; helper dates are whole days after it, so expected orderings and
        /// cut-offs can be worked out exactly.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 1, 1, 10, 0, 0);
        private readonly IUserStorageService usa;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with an empty storage
        /// area in both databases.
        /// </summary>
        private readonly string user = Guid.NewGuid().ToString();
        /// <summary>
        /// Receives the ref count of paged calls; tests read it right after the call it belongs to.
        /// </summary>
        private int count;

        public UsaServiceTests(ServiceFixture fixture) {
            usa = fixture.Client();
        }

        private static LmoEvent Event(string id, string data, int day, bool active) {
            return new LmoEvent { EventID = id, EventData = data, EventDate = Day.AddDays(day), IsActive = active };
        }

        private static LmoPinnedItem Pin(string id, string doc, string text, int day) {
            return new LmoPinnedItem { PinID = id, DocumentID = doc, ItemText = text, PinDate = Day.AddDays(day) };
        }

        private int InsertThreeEvents(bool local, string doc) {
            // Inserted out of date order to show that reads sort by date: e1 on day 1, e2 on day 2
            // and inactive, e3 on day 3.
            return usa.InsertEvents(local, user, doc, new List<LmoEvent> { Event("e3", "gamma", 3, true), Event("e1", "alpha", 1, true), Event("e2", "beta", 2, false) });
        }

        [Fact]
        public void StartServesAndLogsEachCall() {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            // The service runs in this process, so redirecting Console.Out captures its log of the
            // call; the finally block restores the console even if the call fails.
            Console.SetOut(log);
            try {
                Assert.Equal(0, usa.GetPinCountForAllLmoDocuments(true, user));
            }
            finally {
                Console.SetOut(console);
            }
            Assert.Contains("start: GetPinCountForAllLmoDocuments", log.ToString());
            Assert.Matches(@"end: GetPinCountForAllLmoDocuments returned 0 \(\d+ ms\)", log.ToString());
        }

        [Theory, InlineData(true), InlineData(false)]
        public void EventsArePagedFilteredUpdatedAndGiveTheInitialEvent(bool local) {
            Assert.Null(usa.GetInitEventForLmoDocument(local, user, "d1"));
            Assert.Equal(3, InsertThreeEvents(local, "d1"));
            // Page 2 of size 2 over e1, e2, e3 holds only e3, while count still reports all 3.
            List<LmoEvent> page = usa.GetEvents(local, user, "d1", 2, 2, ref count, null);
            Assert.Equal(3, count);
            Assert.Equal("e3", page.Single().EventID);
            Assert.Equal("d1", page[0].DocumentID);
            Assert.Equal(Day.AddDays(3), page[0].EventDate);
            // Inactive e2 is left out, and an empty filter counts as no filter.
            Assert.Equal(new[] { "e1", "e3" }, usa.GetActiveEvents(local, user, "d1", 10, 1, ref count, "").Select(e => e.EventID));
            // "et" occurs only in "beta", so only e2 matches.
            Assert.Equal(new[] { "e2" }, usa.GetEvents(local, user, "d1", 10, 1, ref count, "et").Select(e => e.EventID));
            Assert.Equal("alpha", usa.GetInitEventForLmoDocument(local, user, "d1"));

            // Moving e2 to day 0 makes it the earliest event, and making it active leaves all
            // three active.
            Assert.Equal(1, usa.UpdateEvent(local, user, Event("e2", "first", 0, true)));
            Assert.Equal("first", usa.GetInitEventForLmoDocument(local, user, "d1"));
            Assert.Equal(3, usa.GetActiveEvents(local, user, "d1", 10, 1, ref count, null).Count);
        }

        [Theory, InlineData(true), InlineData(false)]
        public void EventsAreDeletedByIdDocumentDateAndUser(bool local) {
            InsertThreeEvents(local, "d1");
            usa.InsertEvents(local, user, "d2", new List<LmoEvent> { Event("e4", "delta", 4, true), Event("e5", "epsilon", 5, true) });
            Assert.Equal(1, usa.DeleteEvent(local, user, "e1"));
            // The unknown id adds nothing, so two ids delete one row.
            Assert.Equal(1, usa.DeleteEvents(local, user, new List<string> { "e2", "missing" }));
            // Only e3 remains in d1 after the deletes above.
            Assert.Equal(1, usa.DeleteAllEventsForDocument(local, user, "d1"));
            // e4 on day 4 and e5 on day 5 remain, and strictly before day 5 removes only e4.
            Assert.Equal(1, usa.DeleteAllEventsForUserOlderThanGivenDate(local, user, Day.AddDays(5)));
            Assert.Equal("epsilon", usa.GetInitEventForLmoDocument(local, user, "d2"));
            Assert.Equal(1, usa.DeleteAllEventsForUser(local, user));
            Assert.Null(usa.GetInitEventForLmoDocument(local, user, "d2"));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void DocumentsAreAddedUpdatedTouchedAndDeleted(bool local) {
            Assert.Equal(1, usa.AddLmoDocumentOrEmail(local, user, new LmoDocument { DocumentID = "d1", DocumentName = "report.docx", LastAccessed = Day }));
            // The same id again breaks the primary key; the client receives that as a fault that
            // carries exception detail.
            Assert.Throws<FaultException<ExceptionDetail>>(() => usa.AddLmoDocumentOrEmail(local, user, new LmoDocument { DocumentID = "d1" }));
            Assert.Equal(1, usa.UpdateLmoDocumentOrEmail(local, user, new LmoDocument { DocumentID = "d1", DocumentName = "mail.msg", LastAccessed = Day }));
            LmoUser someone = new LmoUser { UserID = "u1", UserName = "Ann" };
            // A new user and a new document give 1 + 1.
            Assert.Equal(2, usa.TouchLmoDocumentOrEmail(local, user, "d2", someone, new LmoDocument { DocumentName = "plan.xlsx" }));
            // The known user adds 0, and d1 gets only a new access time while keeping the name
            // mail.msg.
            Assert.Equal(1, usa.TouchLmoDocumentOrEmail(local, user, "d1", someone, new LmoDocument()));
            Assert.Single(usa.GetAllLmoUser(local, user, 10, 1, ref count, null));

            List<LmoDocument> documents = usa.GetAllLmoDocument(local, user, 10, 1, ref count, null);
            Assert.Equal(new[] { "d1", "d2" }, documents.Select(d => d.DocumentID));
            Assert.Equal("mail.msg", documents[0].DocumentName);
            // The touch stamped the current time, replacing the date that the add and the update
            // had set.
            Assert.True(documents[0].LastAccessed > DateTime.Now.AddMinutes(-1));
            Assert.Equal(1, usa.DeleteLmoDocumentOrEmail(local, user, new LmoDocument { DocumentID = "d1" }));
            Assert.Equal("d2", usa.GetAllLmoDocument(local, user, 10, 1, ref count, null).Single().DocumentID);
        }

        [Theory, InlineData(true), InlineData(false)]
        public void UsersAreAddedUpdatedPagedAndDeleted(bool local) {
            Assert.Equal(1, usa.AddLmoUser(local, user, new LmoUser { UserID = "u2", UserName = "Bob" }));
            Assert.Equal(1, usa.AddLmoUser(local, user, new LmoUser { UserID = "u1", UserName = "Ann" }));
            Assert.Throws<FaultException<ExceptionDetail>>(() => usa.AddLmoUser(local, user, new LmoUser { UserID = "u1" }));
            Assert.Equal(1, usa.UpdateLmoUser(local, user, new LmoUser { UserID = "u2", UserName = "Robert" }));
            // Sorted by user_id, u1 comes before u2, so page 2 of size 1 is u2 with its updated
            // name.
            LmoUser second = usa.GetAllLmoUser(local, user, 1, 2, ref count, null).Single();
            Assert.Equal("Robert", second.UserName);
            Assert.Equal(1, usa.DeleteLmoUser(local, user, new LmoUser { UserID = "u1" }));
            Assert.Equal("u2", usa.GetAllLmoUser(local, user, 10, 1, ref count, null).Single().UserID);
        }

        [Theory, InlineData(true), InlineData(false)]
        public void ItemsArePinnedCountedAndListed(bool local) {
            // The touch adds the user and the document (2), and the pin adds 1.
            Assert.Equal(3, usa.PinItemForUserDocument(local, user, Pin("p2", "d1", "second", 2), new LmoUser { UserID = "u1" }, new LmoDocument { DocumentID = "d1" }));
            Assert.Equal(1, usa.PinItemForALmoDocument(local, user, Pin("p1", "d1", "first", 1)));
            Assert.Equal(1, usa.PinItemForALmoDocument(local, user, Pin("p3", "d2", "third", 0)));
            // Pinning p3 straight to d2 created no document row, so only d1 is listed.
            Assert.Equal("d1", usa.GetAllLmoDocument(local, user, 10, 1, ref count, null).Single().DocumentID);
            Assert.Equal(2, usa.GetPinCountForALmoDocument(local, user, "d1"));
            Assert.Equal(3, usa.GetPinCountForAllLmoDocuments(local, user));
            Assert.Equal(new[] { "p1", "p2" }, usa.GetAllPinnedItemsForALmoDocument(local, user, "d1", 10, 1, ref count, null).Select(p => p.PinID));
            // Across all documents, by date, the pins are p3 on day 0, p1 on day 1 and p2 on day
            // 2, so a first page of two holds p3 and p1.
            Assert.Equal(new[] { "p3", "p1" }, usa.GetMyPinnedItemsForAllLmoDocuments(local, user, 2, 1, ref count, null).Select(p => p.PinID));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void ItemsAreUnpinnedByIdDocumentDateAndUser(bool local) {
            foreach (LmoPinnedItem item in new[] { Pin("p1", "d1", "a", 1), Pin("p2", "d1", "b", 2), Pin("p3", "d2", "c", 3), Pin("p4", "d2", "d", 4), Pin("p5", "d3", "e", 5) }) {
                usa.PinItemForALmoDocument(local, user, item);
            }
            Assert.Equal(1, usa.UnpinItemForALmoDocument(local, user, new LmoPinnedItem { PinID = "p1" }));
            Assert.Equal(1, usa.UnpinAllForALmoDocument(local, user, "d1"));
            // With p1 and p2 gone, only p3, on day 3, is older than day 4.
            Assert.Equal(1, usa.DeleteAllPinsForUserOlderThanGivenDate(local, user, Day.AddDays(4)));
            Assert.Equal(new[] { "p4", "p5" }, usa.GetMyPinnedItemsForAllLmoDocuments(local, user, 10, 1, ref count, null).Select(p => p.PinID));
            Assert.Equal(2, usa.DeleteAllPinsForUser(local, user));
            Assert.Equal(0, usa.GetPinCountForAllLmoDocuments(local, user));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void APinnedItemHasOneNote(bool local) {
            Assert.Null(usa.GetLmoNoteForPinnedItem(local, user, "p1"));
            Assert.Equal(1, usa.AddLmoNoteForPinnedItem(local, user, new LmoNote { NoteID = "n1", PinID = "p1", NoteText = "call back" }));
            // The second note for p1 replaces the first instead of adding a row.
            Assert.Equal(1, usa.AddLmoNoteForPinnedItem(local, user, new LmoNote { NoteID = "n2", PinID = "p1", NoteText = "done" }));
            LmoNote note = usa.GetLmoNoteForPinnedItem(local, user, "p1");
            Assert.Equal("n2", note.NoteID);
            Assert.Equal("done", note.NoteText);
            Assert.Equal(1, usa.DeleteLmoNoteForPinnedItem(local, user, "p1"));
            Assert.Null(usa.GetLmoNoteForPinnedItem(local, user, "p1"));
        }

        [Fact]
        public void LocalDbSizeSettingsAndLimitsAreTheUsersInBothModes() {
            // With nothing stored, the warning counts as on, and the limit comes from the
            // configured default.
            Assert.True(usa.IsLocalDbSizeLimitShowWarningOn(false, user));
            Assert.Equal(104857600, usa.GetLocalDbSpaceUsageLimit(true, user));
            Assert.Equal(1, usa.SetLocalDbSizeLimitShowWarning(false, user, false));
            // The flag is written in server mode and read in local mode, because settings live in
            // the local database in both modes.
            Assert.False(usa.IsLocalDbSizeLimitShowWarningOn(true, user));

            Assert.Equal(1, usa.SetLocalDbSpaceUsageLimit(true, user, 1));
            Assert.Equal(1, usa.GetLocalDbSpaceUsageLimit(false, user));
            // The database file exists and is larger than 1 byte, so a limit of 1 is reached.
            Assert.True(usa.IsLocalDbSizeReachedMaxLimit(false, user));
            long usage = usa.GetCurrentLocalDbSpaceUsage(false, user);
            // Usage is the size of usa.db in the program's folder, even when asked in server mode.
            Assert.Equal(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "usa.db")).Length, usage);
            Assert.True(usa.GetFreeDiskSpaceAvailableForLocalDb(false, user) > 0);
            // Integer division: with a usage of 9000 the limit becomes 10000, whose 90 percent is
            // exactly 9000, so usage is approaching the limit but below it.
            usa.SetLocalDbSpaceUsageLimit(false, user, usage * 10 / 9);
            Assert.True(usa.IsLocalDbSizeApproachingMaxLimit(true, user));
            Assert.False(usa.IsLocalDbSizeReachedMaxLimit(false, user));
            // Two more bytes move the threshold above usage: a limit of 10002 gives 9001.8 against
            // 9000.
            usa.SetLocalDbSpaceUsageLimit(false, user, usage * 10 / 9 + 2);
            Assert.False(usa.IsLocalDbSizeApproachingMaxLimit(false, user));
            // Another owner has no stored limit, so it still gets the default.
            Assert.Equal(104857600, usa.GetLocalDbSpaceUsageLimit(true, "other " + user));
        }

        [Fact]
        public void EachUsersAreaAndEachLocationIsItsOwn() {
            // These rows go only to the server database.
            Assert.Equal(3, InsertThreeEvents(false, "d1"));
            usa.PinItemForALmoDocument(false, user, Pin("p1", "d1", "a", 1));
            string other = "other " + user;
            // Neither the local database nor another owner on the server sees the rows.
            Assert.Empty(usa.GetEvents(true, user, "d1", 10, 1, ref count, null));
            Assert.Empty(usa.GetEvents(false, other, "d1", 10, 1, ref count, null));
            // Deleting another owner's events removes none of this user's rows.
            Assert.Equal(0, usa.DeleteAllEventsForUser(false, other));
            Assert.Equal(0, usa.GetPinCountForAllLmoDocuments(true, user));
            Assert.Equal(1, usa.GetPinCountForAllLmoDocuments(false, user));
        }

        [Fact]
        public void ANullArgumentIsAFault() {
            // The null list fails inside the service and reaches the client as a fault whose
            // detail message names the parameter.
            FaultException<ExceptionDetail> fault = Assert.Throws<FaultException<ExceptionDetail>>(() => usa.InsertEvents(true, user, "d1", null));
            Assert.Contains("lmoEvents", fault.Detail.Message);
        }
    }
}
