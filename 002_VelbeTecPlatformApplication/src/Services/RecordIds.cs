using System.Security.Cryptography;
using System.Text;

namespace VelbeTec.Platform.Application.Services;

/// <summary>
/// Deterministic record ids, derived from
/// <c>(projectId, table, businessKey)</c> - a SHA-256 digest, irreversible and
/// collision-resistant, with no clock or service state involved.
/// </summary>
public static class RecordIds
{
    /// <summary>
    /// Derives a record's id from its project, containing table, and
    /// business key. The id remains stable for a given
    /// <c>(projectId, tableId, businessKey)</c> tuple.
    /// </summary>
    public static string Derive(string projectId, string tableId, string businessKey)
    {
        // NUL separators keep the parts apart, so ("ab","c") and ("a","bc") hash differently.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes($"{projectId}\0{tableId}\0{businessKey}"));
        // Only the first 16 of 32 digest bytes are kept, giving "rec_" plus 32 lowercase hex
        // characters.
        return "rec_" + Convert.ToHexString(hash, 0, 16).ToLowerInvariant();
    }
}
