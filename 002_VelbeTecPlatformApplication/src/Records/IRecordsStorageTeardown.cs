namespace VelbeTec.Platform.Application.Records;

/// <summary>Removes the collection storage that physically backs a game's collections.</summary>
public interface IRecordsStorageTeardown
{
    /// <summary>Drop one env's storage. Returns false when the store is not wired.</summary>
    Task<bool> DropEnvironmentStorageAsync(string projectId, string env, CancellationToken ct);

    /// <summary>Drop every env's storage for a project. Returns the number of environment schemas which were
    /// present before the drop.</summary>
    Task<int> DropProjectStorageAsync(string projectId, CancellationToken ct);

    /// <summary>Drop the storage named by the intents together with the metadata removed by
    /// <paramref name="persistMetadata"/>. <paramref name="onApplied"/> is invoked once per applied intent.</summary>
    Task ApplyAsync(
        string projectId,
        string env,
        IReadOnlyList<RecordsTeardownIntent> intents,
        Func<CancellationToken, Task> persistMetadata,
        CancellationToken ct,
        Action<RecordsTeardownIntent>? onApplied = null);
}
