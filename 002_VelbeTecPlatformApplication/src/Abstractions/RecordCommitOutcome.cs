namespace VelbeTec.Platform.Application.Abstractions;

// How a record change is delivered. Callers set it explicitly — nothing is
// inferred from the store.
public enum RecordChangeDelivery
{
    // The DB row IS the record (regular store): the change is written and announced.
    Persisted,

    // Announce only, no write.
    Announced,

    // Announce once, then the caller persists the change afterwards.
    PersistedAfterAnnounce,
}

/// <summary>
/// Upsert stands for both create and update. Any switch over this enum must handle DeleteWhere as
/// well as Delete.
/// </summary>
public enum RecordChangeOp { Upsert, Delete, DeleteWhere }

// Scope of a record change event.
public enum RecordChangeScope { All, Row, Table }

// Write-origin tag of a record change.
public enum RecordWriteOrigin { Admin, Client, Room }
