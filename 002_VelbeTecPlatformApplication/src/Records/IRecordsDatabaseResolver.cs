namespace VelbeTec.Platform.Application.Records;

/// <summary>Resolves where a given environment's data lives.</summary>
public interface IRecordsDatabaseResolver<out TDatabase>
{
    /// <summary>The store for one environment.</summary>
    TDatabase For(string projectId, string env);
}
