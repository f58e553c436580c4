/*
 * Defines the WCF contract of a user's storage area together with the five data contract classes
 * that carry its rows. Every operation takes localUsa and userId first; in UsaDataServiceBase,
 * which implements the contract, userId becomes the owner of every row that is read or written. In
 * that implementation, operations that change data return the number of rows affected. List
 * operations return one page chosen by pageSize and a page number counting from 1, and report the
 * total number of matches through a ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Telbeno.Lmo.UsaContracts {
    /// <summary>
    /// The contract of a user's storage area (USA): the Lmo UI calls it on UsaBusinessService,
    /// which hands each call on to the local or the server data service.
    /// </summary>
    [ServiceContract]
    public interface IUserStorageService {
        /// <summary>
        /// Returns the event data of the document's earliest event, or null when the document has
        /// no events.
        /// </summary>
        [OperationContract] string GetInitEventForLmoDocument(bool localUsa, string userId, string docId);
        /// <summary>
        /// count is overwritten with the number of all matching events, not only those on the page,
        /// so a caller can size its pager. A non-empty filter keeps only events whose data contains
        /// it.
        /// </summary>
        [OperationContract] List<LmoEvent> GetEvents(bool localUsa, string userId, string documentId, int pageSize, int pageNum, ref int count, string filter);
        [OperationContract] List<LmoEvent> GetActiveEvents(bool localUsa, string userId, string documentId, int pageSize, int pageNum, ref int count, string filter);
        /// <summary>
        /// The documentId argument, not each event's DocumentID, decides the document the events
        /// belong to.
        /// </summary>
        [OperationContract] int InsertEvents(bool localUsa, string userId, string documentId, List<LmoEvent> lmoEvents);
        [OperationContract] int UpdateEvent(bool localUsa, string userId, LmoEvent lmoEvent);
        [OperationContract] int DeleteEvent(bool localUsa, string userId, string eventId);
        /// <summary>
        /// Ids that match no event add nothing, so the result can be smaller than the list.
        /// </summary>
        [OperationContract] int DeleteEvents(bool localUsa, string userId, List<string> eventIds);
        [OperationContract] int DeleteAllEventsForDocument(bool localUsa, string userId, string docId);
        /// <summary>
        /// Only events dated strictly before givenDate are removed.
        /// </summary>
        [OperationContract] int DeleteAllEventsForUserOlderThanGivenDate(bool localUsa, string userId, DateTime givenDate);
        [OperationContract] int DeleteAllEventsForUser(bool localUsa, string userId);
        /// <summary>
        /// Records lmoUser if it is new, and marks document docId as accessed now, creating it
        /// under lmoDocument's name if needed.
        /// </summary>
        [OperationContract] int TouchLmoDocumentOrEmail(bool localUsa, string userId, string docId, LmoUser lmoUser, LmoDocument lmoDocument);
        [OperationContract] int DeleteAllPinsForUserOlderThanGivenDate(bool localUsa, string userId, DateTime givenDate);
        /// <summary>
        /// These size settings and queries, through GetCurrentLocalDbSpaceUsage, always work on the
        /// local database file and the local settings.
        /// </summary>
        [OperationContract] int SetLocalDbSizeLimitShowWarning(bool localUsa, string userId, bool settings);
        [OperationContract] bool IsLocalDbSizeLimitShowWarningOn(bool localUsa, string userId);
        [OperationContract] bool IsLocalDbSizeApproachingMaxLimit(bool localUsa, string userId);
        [OperationContract] bool IsLocalDbSizeReachedMaxLimit(bool localUsa, string userId);
        [OperationContract] Int64 GetFreeDiskSpaceAvailableForLocalDb(bool localUsa, string userId);
        [OperationContract] Int64 GetLocalDbSpaceUsageLimit(bool localUsa, string userId);
        [OperationContract] int SetLocalDbSpaceUsageLimit(bool localUsa, string userId, Int64 spaceInBytes);
        [OperationContract] Int64 GetCurrentLocalDbSpaceUsage(bool localUsa, string userId);
        [OperationContract] List<LmoPinnedItem> GetAllPinnedItemsForALmoDocument(bool localUsa, string userId, string documentId, int pageSize, int pageNum, ref int count, string filter);
        [OperationContract] List<LmoPinnedItem> GetMyPinnedItemsForAllLmoDocuments(bool localUsa, string userId, int pageSize, int pageNum, ref int count, string filter);
        [OperationContract] int PinItemForALmoDocument(bool localUsa, string userId, LmoPinnedItem item);
        /// <summary>
        /// Touches the document as TouchLmoDocumentOrEmail does, then pins the item, and returns
        /// both counts added together.
        /// </summary>
        [OperationContract] int PinItemForUserDocument(bool localUsa, string userId, LmoPinnedItem item, LmoUser lmoUser, LmoDocument lmoDocument);
        [OperationContract] int UnpinItemForALmoDocument(bool localUsa, string userId, LmoPinnedItem item);
        [OperationContract] int UnpinAllForALmoDocument(bool localUsa, string userId, string documentId);
        [OperationContract] int AddLmoDocumentOrEmail(bool localUsa, string userId, LmoDocument doc);
        [OperationContract] int UpdateLmoDocumentOrEmail(bool localUsa, string userId, LmoDocument doc);
        [OperationContract] int DeleteLmoDocumentOrEmail(bool localUsa, string userId, LmoDocument doc);
        [OperationContract] int AddLmoUser(bool localUsa, string userId, LmoUser user);
        [OperationContract] int UpdateLmoUser(bool localUsa, string userId, LmoUser user);
        [OperationContract] int DeleteLmoUser(bool localUsa, string userId, LmoUser user);
        [OperationContract] int DeleteAllPinsForUser(bool localUsa, string userId);
        [OperationContract] int GetPinCountForALmoDocument(bool localUsa, string userId, string documentId);
        [OperationContract] int GetPinCountForAllLmoDocuments(bool localUsa, string userId);
        /// <summary>
        /// A pin holds at most one note, so adding again replaces the note.
        /// </summary>
        [OperationContract] int AddLmoNoteForPinnedItem(bool localUsa, string userId, LmoNote note);
        [OperationContract] LmoNote GetLmoNoteForPinnedItem(bool localUsa, string userId, string pinId);
        [OperationContract] int DeleteLmoNoteForPinnedItem(bool localUsa, string userId, string pinId);
        [OperationContract] List<LmoUser> GetAllLmoUser(bool localUsa, string userId, int pageSize, int pageNum, ref int count, string filter);
        [OperationContract] List<LmoDocument> GetAllLmoDocument(bool localUsa, string userId, int pageSize, int pageNum, ref int count, string filter);
    }

    /// <summary>
    /// Only members marked DataMember are carried across the wire.
    /// </summary>
    [DataContract]
    public class LmoUser {
        [DataMember] public string UserID { get; set; }
        [DataMember] public string UserName { get; set; }
    }

    [DataContract]
    public class LmoDocument {
        [DataMember] public string DocumentID { get; set; }
        [DataMember] public string DocumentName { get; set; }
        /// <summary>
        /// Not nullable, so a document sent without it carries DateTime.MinValue.
        /// </summary>
        [DataMember] public DateTime LastAccessed { get; set; }
    }

    [DataContract]
    public class LmoEvent {
        [DataMember] public string EventID { get; set; }
        [DataMember] public string DocumentID { get; set; }
        [DataMember] public string EventData { get; set; }
        [DataMember] public DateTime EventDate { get; set; }
        /// <summary>
        /// GetActiveEvents returns only events with this set.
        /// </summary>
        [DataMember] public bool IsActive { get; set; }
    }

    [DataContract]
    public class LmoPinnedItem {
        [DataMember] public string PinID { get; set; }
        [DataMember] public string DocumentID { get; set; }
        [DataMember] public string ItemText { get; set; }
        [DataMember] public DateTime PinDate { get; set; }
    }

    [DataContract]
    public class LmoNote {
        [DataMember] public string NoteID { get; set; }
        [DataMember] public string PinID { get; set; }
        [DataMember] public string NoteText { get; set; }
    }
}
