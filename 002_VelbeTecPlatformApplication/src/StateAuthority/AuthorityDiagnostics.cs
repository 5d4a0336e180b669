/*
 * Immutable record of a domain's epoch, generation, status flags and object counts, compared by
 * value.
 */
namespace VelbeTec.Platform.Application.StateAuthority;

public sealed record AuthorityDiagnostics(
    string Domain,
    string Epoch,
    long Generation,
    bool Serving,
    bool Admitting,
    int CachedObjects,
    int DirtyObjects,
    int BlockedObjects,
    int RegistryEntries);
