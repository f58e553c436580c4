/*
 * Forwards IUserStorageService operations to one of two data services, chosen on every call by the
 * localUsa flag: UsaLocalDataService.Instance when true, UsaServerDataService.Instance when false.
 * Each public method follows the same sequence: it checks some object arguments for null, records
 * a start time and logs a start entry, selects the backend into the ds field, and calls the
 * same-named method there with every argument unchanged, localUsa included. It then logs an end
 * entry, usually with the result, and returns that result untouched. The service attribute makes
 * one instance serve all calls, so ds is shared between them.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Reflection;

using Telbeno.Lmo.UsaContracts;
using Telbeno.Lmo.UsaDataService;
using Telbeno.Lmo.UsaUtility;

namespace Telbeno.Lmo.UsaService {
    /// <summary>
    /// This is the business service class that is invoked from Lmo UI side. It 
    /// has two sub cases (subservices)
    /// 1) A USA that is running locally. In this case, it will use the UsaLocalDataService instance.
    /// 2) A USA that is running on the back office server. In this case, it will use the UsaServerDataService instance.
    /// In both cases, rest of the code is exactly the same
    /// though the location of the USA storage is different in each case.
    /// Both the subservices are implemented extending IUserStorageService.
    /// </summary>

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]

    public class UsaBusinessService : IUserStorageService {
        /// <summary>
        /// Holds the backend chosen by the most recent InstantiateDataService call. Every public
        /// method assigns it and then reads it right away, so the assignment must stay ahead of the
        /// forwarding call in each method.
        /// </summary>
        private IUserStorageService ds;

        /// <summary>
        /// Being private, this constructor stops other code from calling new on the class. It sets
        /// nothing, so ds stays null until InstantiateDataService first runs.
        /// </summary>
        private UsaBusinessService() {
        }

        /// <summary>
        /// Picks the backend from the flag every public method receives. Both branches read an
        /// Instance member, so no data service object is constructed here, and ds is overwritten on
        /// every call rather than fixed once.
        /// </summary>
        private void InstantiateDataService(bool localUsa) {
            // True means the USA store on this machine; the same flag is also passed on to the
            // data service, which gets the value unchanged.
            if (localUsa) {
                ds = UsaLocalDataService.Instance;
            }
            else {
                // False, the only other value, selects the back office server store.
                ds = UsaServerDataService.Instance;
            }
        }

        /// <summary>
        /// This service returns the initial lmoEvent as a string for a document.
        /// </summary>
        public string GetInitEventForLmoDocument(bool localUsa, string userId, string docId) {
            // DateTime.Now is local wall-clock time. The same startTime value goes to both
            // LogStart and LogEnd, so the two log entries share one reference point.
            DateTime startTime = DateTime.Now;
            // String concatenation turns a null userId or docId into an empty string, so null ids
            // give "userId =  documentId = " and no exception.
            Utility.LogStart("GetInitEventForLmoDocument: userId = " + userId + " documentId = " + docId, startTime);
            // Must run before ds is used. Skipping it would leave ds null on a first call, or
            // pointing at whichever backend the previous call chose.
            InstantiateDataService(localUsa);
            // If the data service throws, the exception propagates from here and LogEnd below
            // never runs, so a failed call leaves only a start entry in the log.
            string lmoEventString = ds.GetInitEventForLmoDocument(localUsa, userId, docId);

            // Unlike the int-returning methods, this end entry omits the returned string.
            Utility.LogEnd("GetInitEventForLmoDocument", startTime, DateTime.Now);
            return lmoEventString;
        }

        /// <summary>
        /// The ref count is handed straight to the data service, so whatever it writes there
        /// reaches the caller; this layer neither reads nor resets it. No range check is made on
        /// pageSize, pageNum or filter here, so zero or negative values reach the data service as
        /// given.
        /// </summary>
        public List<LmoEvent> GetEvents(bool localUsa, string userId, string documentId, int pageSize, int pageNum, ref int count, string filter) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("GetEvents: userId = " + userId + " documentId = " + documentId, startTime);
            InstantiateDataService(localUsa);
            List<LmoEvent> events = ds.GetEvents(localUsa, userId, documentId, pageSize, pageNum, ref count, filter);
            Utility.LogEnd("GetEvents", startTime, DateTime.Now);
            return events;
        }

        /// <summary>
        /// Same forwarding and paging behaviour as GetEvents, but routed to the data service's
        /// active-event query.
        /// </summary>
        public List<LmoEvent> GetActiveEvents(bool localUsa, string userId, string documentId, int pageSize, int pageNum, ref int count, string filter) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("GetActiveEvents: userId = " + userId + " documentId = " + documentId, startTime);
            InstantiateDataService(localUsa);
            List<LmoEvent> events = ds.GetActiveEvents(localUsa, userId, documentId, pageSize, pageNum, ref count, filter);
            Utility.LogEnd("GetActiveEvents", startTime, DateTime.Now);
            return events;
        }

        /// <summary>
        /// Returns the data service's integer result unchanged; its meaning (count, status) is set
        /// by the data service.
        /// </summary>
        public int InsertEvents(bool localUsa, string userId, string documentId, List<LmoEvent> lmoEvents) {
            // The null check runs before logging and backend selection, so a null list is rejected
            // with nothing logged and ds left as it was. An empty list is not rejected and passes
            // through.
            if (lmoEvents == null)
                throw new System.ArgumentNullException("lmoEvents");

            DateTime startTime = DateTime.Now;
            Utility.LogStart("InsertEvents: userId = " + userId + " documentId = " + documentId, startTime);
            InstantiateDataService(localUsa);
            // The result is appended to the end entry, e.g. a return of 3 logs "InsertEvents
            // returned 3".
            int ret = ds.InsertEvents(localUsa, userId, documentId, lmoEvents);
            Utility.LogEnd("InsertEvents returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// Rejects a null event before anything else, because the start log below reads
        /// lmoEvent.EventID.
        /// </summary>
        public int UpdateEvent(bool localUsa, string userId, LmoEvent lmoEvent) {
            if (lmoEvent == null)
				throw new System.ArgumentNullException("lmoEvent");
            DateTime startTime = DateTime.Now;
            // Only the event id is logged here; userId is forwarded but not written to the start
            // entry.
            Utility.LogStart("UpdateEvent: eventId = " + lmoEvent.EventID, startTime);
            InstantiateDataService(localUsa);
            int ret = ds.UpdateEvent(localUsa, userId, lmoEvent);
            Utility.LogEnd("UpdateEvent returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// eventId is not checked; a null id is logged as an empty value and forwarded as null.
        /// </summary>
        public int DeleteEvent(bool localUsa, string userId, string eventId) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("DeleteEvent: eventId = " + eventId, startTime);
            InstantiateDataService(localUsa);
            int ret = ds.DeleteEvent(localUsa, userId, eventId);
            Utility.LogEnd("DeleteEvent returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// The check gives a clear parameter name for a null list; without it, String.Join in the
        /// log line would be the first thing to fail.
        /// </summary>
        public int DeleteEvents(bool localUsa, string userId, List<string> eventIds) {
            if (eventIds == null) {
				throw new System.ArgumentNullException("eventIds");
            }

            DateTime startTime = DateTime.Now;
            // Lists every id in one message, e.g. ids "a" and "b" give "DeleteEvents: eventId = a,
            // b", and an empty list gives "DeleteEvents: eventId = ". A long list makes a long log
            // line.
            Utility.LogStart("DeleteEvents: eventId = " + String.Join(", ", eventIds), startTime);
            InstantiateDataService(localUsa);
            int ret = ds.DeleteEvents(localUsa, userId, eventIds);
            Utility.LogEnd("DeleteEvents returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// docId is forwarded without a check, so null or empty ids are handled by the data
        /// service.
        /// </summary>
        public int DeleteAllEventsForDocument(bool localUsa, string userId, string docId) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("DeleteAllEventsForDocument: docId = " + docId, startTime);
            InstantiateDataService(localUsa);
            int ret = ds.DeleteAllEventsForDocument(localUsa, userId, docId);
            Utility.LogEnd("DeleteAllEventsForDocument returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// givenDate is passed through as received; any Kind or time-zone handling is left to the
        /// data service.
        /// </summary>
        public int DeleteAllEventsForUserOlderThanGivenDate(bool localUsa, string userId, DateTime givenDate) {
            DateTime startTime = DateTime.Now;
            // ToString() without arguments formats the date with the current culture, so the
            // logged text depends on the machine settings.
            Utility.LogStart("DeleteAllEventsForUserOlderThanGivenDate: givenDate = " + givenDate.ToString(), startTime);
            InstantiateDataService(localUsa);
            int ret = ds.DeleteAllEventsForUserOlderThanGivenDate(localUsa, userId, givenDate);
            Utility.LogEnd("DeleteAllEventsForUserOlderThanGivenDate returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// Whole-user deletion, forwarded as is; the returned integer is logged and returned
        /// unchanged.
        /// </summary>
        public int DeleteAllEventsForUser(bool localUsa, string userId) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("DeleteAllEventsForUser: userId = " + userId, startTime);
            InstantiateDataService(localUsa);
            int ret = ds.DeleteAllEventsForUser(localUsa, userId);
            Utility.LogEnd("DeleteAllEventsForUser returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// Both objects are checked although neither is read in this method; this keeps nulls from
        /// reaching the data service. docId is separate and not checked.
        /// </summary>
        public int TouchLmoDocumentOrEmail(bool localUsa, string userId, string docId, LmoUser lmoUser, LmoDocument lmoDocument) {
            // Order matters for which exception a caller sees: with both arguments null, the
            // lmoUser exception is thrown first.
            if (lmoUser == null)
				throw new System.ArgumentNullException("lmoUser");
            if (lmoDocument == null) {
				throw new System.ArgumentNullException("lmoDocument");
            }
           DateTime startTime = DateTime.Now;
            Utility.LogStart("TouchLmoDocumentOrEmail: doc = " + docId, startTime);
            InstantiateDataService(localUsa);
            int ret = ds.TouchLmoDocumentOrEmail(localUsa, userId, docId, lmoUser, lmoDocument);
            Utility.LogEnd("TouchLmoDocumentOrEmail returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// Same shape as the event-age deletion above, but forwarded to the pin store; givenDate is
        /// again logged with culture formatting.
        /// </summary>
        public int DeleteAllPinsForUserOlderThanGivenDate(bool localUsa, string userId, DateTime givenDate) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("DeleteAllPinsForUserOlderThanGivenDate: givenDate = " + givenDate.ToString(), startTime);
            InstantiateDataService(localUsa);
            int ret = ds.DeleteAllPinsForUserOlderThanGivenDate(localUsa, userId, givenDate);
            Utility.LogEnd("DeleteAllPinsForUserOlderThanGivenDate returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// settings is forwarded unchanged; this layer keeps no copy of the flag.
        /// </summary>
        public int SetLocalDbSizeLimitShowWarning(bool localUsa, string userId, bool settings) {
            DateTime startTime = DateTime.Now;
            // bool.ToString() yields "True" or "False", so a call with true logs "settings =
            // True".
            Utility.LogStart("SetLocalDbSizeLimitShowWarning: settings = " + settings.ToString(), startTime);
            InstantiateDataService(localUsa);
            int ret = ds.SetLocalDbSizeLimitShowWarning(localUsa, userId, settings);
            Utility.LogEnd("SetLocalDbSizeLimitShowWarning returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// The boolean result is logged the same way, as "returned True" or "returned False".
        /// </summary>
        public bool IsLocalDbSizeLimitShowWarningOn(bool localUsa, string userId) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("IsLocalDbSizeLimitShowWarningOn", startTime);
            InstantiateDataService(localUsa);
            bool ret = ds.IsLocalDbSizeLimitShowWarningOn(localUsa, userId);
            Utility.LogEnd("IsLocalDbSizeLimitShowWarningOn returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// Start entry carries no ids; the userId is forwarded only.
        /// </summary>
        public bool IsLocalDbSizeApproachingMaxLimit(bool localUsa, string userId) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("IsLocalDbSizeApproachingMaxLimit", startTime);
            InstantiateDataService(localUsa);
            bool ret = ds.IsLocalDbSizeApproachingMaxLimit(localUsa, userId);
            Utility.LogEnd("IsLocalDbSizeApproachingMaxLimit returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// Same pass-through as the approaching-limit query; the two are separate calls to the data
        /// service.
        /// </summary>
        public bool IsLocalDbSizeReachedMaxLimit(bool localUsa, string userId) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("IsLocalDbSizeReachedMaxLimit", startTime);
            InstantiateDataService(localUsa);
            bool ret = ds.IsLocalDbSizeReachedMaxLimit(localUsa, userId);
            Utility.LogEnd("IsLocalDbSizeReachedMaxLimit returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// Int64 allows values above the int range; the number is logged in full and returned
        /// unchanged.
        /// </summary>
        public Int64 GetFreeDiskSpaceAvailableForLocalDb(bool localUsa, string userId) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("GetFreeDiskSpaceAvailableForLocalDb", startTime);
            InstantiateDataService(localUsa);
            Int64 ret = ds.GetFreeDiskSpaceAvailableForLocalDb(localUsa, userId);
            Utility.LogEnd("GetFreeDiskSpaceAvailableForLocalDb returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// Reads the limit that SetLocalDbSpaceUsageLimit writes, both through whichever backend
        /// localUsa selects.
        /// </summary>
        public Int64 GetLocalDbSpaceUsageLimit(bool localUsa, string userId) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("GetLocalDbSpaceUsageLimit", startTime);
            InstantiateDataService(localUsa);
            Int64 ret = ds.GetLocalDbSpaceUsageLimit(localUsa, userId);
            Utility.LogEnd("GetLocalDbSpaceUsageLimit returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// spaceInBytes gets no range check here, so zero or negative values reach the data service
        /// unchanged.
        /// </summary>
        public int SetLocalDbSpaceUsageLimit(bool localUsa, string userId, Int64 spaceInBytes) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("SetLocalDbSpaceUsageLimit", startTime);
            InstantiateDataService(localUsa);
            // The start entry does not include spaceInBytes; only the returned integer is logged.
            int ret = ds.SetLocalDbSpaceUsageLimit(localUsa, userId, spaceInBytes);
            Utility.LogEnd("SetLocalDbSpaceUsageLimit returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// Forwarded like the other size queries, with the Int64 result logged and returned
        /// unchanged.
        /// </summary>
        public Int64 GetCurrentLocalDbSpaceUsage(bool localUsa, string userId) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("GetCurrentLocalDbSpaceUsage", startTime);
            InstantiateDataService(localUsa);
            Int64 ret = ds.GetCurrentLocalDbSpaceUsage(localUsa, userId);
            Utility.LogEnd("GetCurrentLocalDbSpaceUsage returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// Paging and the ref count behave as in GetEvents; the start entry records user and
        /// document ids.
        /// </summary>
        public List<LmoPinnedItem> GetAllPinnedItemsForALmoDocument(bool localUsa, string userId, string documentId, int pageSize, int pageNum, ref int count, string filter) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("GetAllPinnedItemsForALmoDocument user:" + userId + " document:" + documentId, startTime);
            InstantiateDataService(localUsa);
            // The returned list is passed back as the same reference the data service produced,
            // with no copying or filtering in this layer.
            List<LmoPinnedItem> lmoPinnedItems = ds.GetAllPinnedItemsForALmoDocument(localUsa, userId, documentId, pageSize, pageNum, ref count, filter);
            Utility.LogEnd("GetAllPinnedItemsForALmoDocument", startTime, DateTime.Now);
            return lmoPinnedItems;
        }

        /// <summary>
        /// Covers every document of the user, so there is no documentId; paging works as in the
        /// per-document query.
        /// </summary>
        public List<LmoPinnedItem> GetMyPinnedItemsForAllLmoDocuments(bool localUsa, string userId, int pageSize, int pageNum, ref int count, string filter) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("GetMyPinnedItemsForAllLmoDocuments user:" + userId, startTime);
            InstantiateDataService(localUsa);
            List<LmoPinnedItem> lmoPinnedItems = ds.GetMyPinnedItemsForAllLmoDocuments(localUsa, userId, pageSize, pageNum, ref count, filter);
            Utility.LogEnd("GetMyPinnedItemsForAllLmoDocuments", startTime, DateTime.Now);
            return lmoPinnedItems;
        }

        /// <summary>
        /// item is checked before logging and selection, so a null item is rejected with nothing
        /// logged.
        /// </summary>
        public int PinItemForALmoDocument(bool localUsa, string userId, LmoPinnedItem item) {
            if (item == null)
				throw new System.ArgumentNullException("item");
            DateTime startTime = DateTime.Now;
            Utility.LogStart("PinItemForALmoDocument", startTime);
            InstantiateDataService(localUsa);
            int ret = ds.PinItemForALmoDocument(localUsa, userId, item);
            Utility.LogEnd("PinItemForALmoDocument returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// All three objects are checked in the order shown; with several nulls, the first failing
        /// check decides the exception's parameter name.
        /// </summary>
        public int PinItemForUserDocument(bool localUsa, string userId, LmoPinnedItem item, LmoUser lmoUser, LmoDocument lmoDocument) {
            if (item == null)
				throw new System.ArgumentNullException("item");
            if (lmoUser == null)
				throw new System.ArgumentNullException("lmoUser");
            if (lmoDocument == null)
				throw new System.ArgumentNullException("lmoDocument");
            DateTime startTime = DateTime.Now;
            Utility.LogStart("PinItemForUserDocument", startTime);
            InstantiateDataService(localUsa);
            int ret = ds.PinItemForUserDocument(localUsa, userId, item, lmoUser, lmoDocument);
            Utility.LogEnd("PinItemForUserDocument returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// Mirrors PinItemForALmoDocument: same null check on item, forwarded to the unpin
        /// operation.
        /// </summary>
        public int UnpinItemForALmoDocument(bool localUsa, string userId, LmoPinnedItem item) {
            if (item == null)
				throw new System.ArgumentNullException("item");
            DateTime startTime = DateTime.Now;
            Utility.LogStart("UnpinItemForALmoDocument", startTime);
            InstantiateDataService(localUsa);
            int ret = ds.UnpinItemForALmoDocument(localUsa, userId, item);
            Utility.LogEnd("UnpinItemForALmoDocument returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// documentId is not checked and is logged as received.
        /// </summary>
        public int UnpinAllForALmoDocument(bool localUsa, string userId, string documentId) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("UnpinAllForALmoDocument documentId:" + documentId, startTime);
            InstantiateDataService(localUsa);
            int ret = ds.UnpinAllForALmoDocument(localUsa, userId, documentId);
            Utility.LogEnd("UnpinAllForALmoDocument returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// doc must be non-null because the start log reads doc.DocumentID.
        /// </summary>
        public int AddLmoDocumentOrEmail(bool localUsa, string userId, LmoDocument doc) {
            if (doc == null)
				throw new System.ArgumentNullException("doc");
            DateTime startTime = DateTime.Now;
            Utility.LogStart("AddLmoDocumentOrEmail documentId:" + doc.DocumentID, startTime);
            InstantiateDataService(localUsa);
            int ret = ds.AddLmoDocumentOrEmail(localUsa, userId, doc);
            Utility.LogEnd("AddLmoDocumentOrEmail returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// Same check and logging as the add operation, forwarded to the update.
        /// </summary>
        public int UpdateLmoDocumentOrEmail(bool localUsa, string userId, LmoDocument doc) {
            if (doc == null)
				throw new System.ArgumentNullException("doc");
            DateTime startTime = DateTime.Now;
            Utility.LogStart("UpdateLmoDocumentOrEmail documentId:" + doc.DocumentID, startTime);
            InstantiateDataService(localUsa);
            int ret = ds.UpdateLmoDocumentOrEmail(localUsa, userId, doc);
            Utility.LogEnd("UpdateLmoDocumentOrEmail returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// Delete takes the whole document object, not just its id, and needs it non-null for
        /// logging.
        /// </summary>
        public int DeleteLmoDocumentOrEmail(bool localUsa, string userId, LmoDocument doc) {
            if (doc == null)
				throw new System.ArgumentNullException("doc");
            DateTime startTime = DateTime.Now;
            Utility.LogStart("DeleteLmoDocumentOrEmail documentId:" + doc.DocumentID, startTime);
            InstantiateDataService(localUsa);
            int ret = ds.DeleteLmoDocumentOrEmail(localUsa, userId, doc);
            Utility.LogEnd("DeleteLmoDocumentOrEmail returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// user must be non-null because the start log reads user.UserID.
        /// </summary>
        public int AddLmoUser(bool localUsa, string userId, LmoUser user) {
            if (user == null) {
				throw new System.ArgumentNullException("user");
            }
            DateTime startTime = DateTime.Now;
            Utility.LogStart("AddLmoUser Id:" + user.UserID, startTime);
            InstantiateDataService(localUsa);
            int ret = ds.AddLmoUser(localUsa, userId, user);
            Utility.LogEnd("AddLmoUser returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// The UserID logged is the record being changed; the separate userId parameter is
        /// forwarded as received.
        /// </summary>
        public int UpdateLmoUser(bool localUsa, string userId, LmoUser user) {
            if (user == null) {
				throw new System.ArgumentNullException("user");
            }
            DateTime startTime = DateTime.Now;
            Utility.LogStart("UpdateLmoUser Id:" + user.UserID, startTime);
            InstantiateDataService(localUsa);
            int ret = ds.UpdateLmoUser(localUsa, userId, user);
            Utility.LogEnd("UpdateLmoUser returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// Same pattern as AddLmoUser and UpdateLmoUser, forwarded to deletion.
        /// </summary>
        public int DeleteLmoUser(bool localUsa, string userId, LmoUser user) {
            if (user == null) {
				throw new System.ArgumentNullException("user");
            }
            DateTime startTime = DateTime.Now;
            Utility.LogStart("DeleteLmoUser Id:" + user.UserID, startTime);
            InstantiateDataService(localUsa);
            int ret = ds.DeleteLmoUser(localUsa, userId, user);
            Utility.LogEnd("DeleteLmoUser returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// Removes pins without a date limit, unlike DeleteAllPinsForUserOlderThanGivenDate.
        /// </summary>
        public int DeleteAllPinsForUser(bool localUsa, string userId) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("DeleteAllPinsForUser userId:" + userId, startTime);
            InstantiateDataService(localUsa);
            int ret = ds.DeleteAllPinsForUser(localUsa, userId);
            Utility.LogEnd("DeleteAllPinsForUser returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// The count comes from the data service and is logged before it is returned.
        /// </summary>
        public int GetPinCountForALmoDocument(bool localUsa, string userId, string documentId) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("GetPinCountForALmoDocument", startTime);
            InstantiateDataService(localUsa);
            int ret = ds.GetPinCountForALmoDocument(localUsa, userId, documentId);
            Utility.LogEnd("GetPinCountForALmoDocument returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        public int GetPinCountForAllLmoDocuments(bool localUsa, string userId) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("GetPinCountForAllLmoDocuments", startTime);
            InstantiateDataService(localUsa);
            int ret = ds.GetPinCountForAllLmoDocuments(localUsa, userId);
            Utility.LogEnd("GetPinCountForAllLmoDocuments returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// note must be non-null because the start log reads note.NoteID.
        /// </summary>
        public int AddLmoNoteForPinnedItem(bool localUsa, string userId, LmoNote note) {
            if (note == null)
				throw new System.ArgumentNullException("note");
            DateTime startTime = DateTime.Now;
            Utility.LogStart("AddLmoNoteForPinnedItem for noteId:" + note.NoteID, startTime);
            InstantiateDataService(localUsa);
            int ret = ds.AddLmoNoteForPinnedItem(localUsa, userId, note);
            Utility.LogEnd("AddLmoNoteForPinnedItem returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// The note is looked up by pin id, which is not checked here.
        /// </summary>
        public LmoNote GetLmoNoteForPinnedItem(bool localUsa, string userId, string pinId) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("GetLmoNoteForPinnedItem for pinId:" + pinId, startTime);
            InstantiateDataService(localUsa);
            LmoNote ret = ds.GetLmoNoteForPinnedItem(localUsa, userId, pinId);
            // Appending ret calls its ToString; a null note appends nothing, so the entry ends
            // with "returned ".
            Utility.LogEnd("GetLmoNoteForPinnedItem returned " + ret, startTime, DateTime.Now);
            return ret;

        }

        /// <summary>
        /// Forwarded by pin id like the lookup; the integer result is logged and returned.
        /// </summary>
        public int DeleteLmoNoteForPinnedItem(bool localUsa, string userId, string pinId) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("DeleteLmoNoteForPinnedItem for pinId:" + pinId, startTime);
            InstantiateDataService(localUsa);
            int ret = ds.DeleteLmoNoteForPinnedItem(localUsa, userId, pinId);
            Utility.LogEnd("DeleteLmoNoteForPinnedItem returned " + ret, startTime, DateTime.Now);
            return ret;
        }

        /// <summary>
        /// Paging and the ref count work as in GetEvents; neither start nor end entry includes the
        /// userId.
        /// </summary>
        public List<LmoUser> GetAllLmoUser(bool localUsa, string userId, int pageSize, int pageNum, ref int count, string filter) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("GetAllLmoUser", startTime);
            InstantiateDataService(localUsa);
            // The list reference from the data service is returned as is.
            List<LmoUser> lmoUsers = ds.GetAllLmoUser(localUsa, userId, pageSize, pageNum, ref count, filter);
            Utility.LogEnd("GetAllLmoUser" , startTime, DateTime.Now);
            return lmoUsers;
        }

        /// <summary>
        /// Same paging pass-through as GetAllLmoUser, routed to the document list.
        /// </summary>
        public List<LmoDocument> GetAllLmoDocument(bool localUsa, string userId, int pageSize, int pageNum, ref int count, string filter) {
            DateTime startTime = DateTime.Now;
            Utility.LogStart("GetAllLmoDocument", startTime);
            InstantiateDataService(localUsa);
            List<LmoDocument> lmoDocuments = ds.GetAllLmoDocument(localUsa, userId, pageSize, pageNum, ref count, filter);
            Utility.LogEnd("GetAllLmoDocument", startTime, DateTime.Now);
            return lmoDocuments;
        }
    }
}
