using System.Security.Cryptography;
using System.Text;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// A stable fingerprint of a roster: the non-empty player ids, de-duplicated and sorted
/// ordinally, joined by newlines, SHA-256 hashed and rendered as lowercase hex.
/// </summary>
public static class RosterHash
{
    public static string Compute(IEnumerable<string> playerIds)
    {
        // Dropping empties, de-duplicating and sorting ordinally makes the hash ignore order and
        // repeats. For example, ["b","a","a",""] and ["a","b"] hash the same.
        var ids = playerIds
            .Where(id => !string.IsNullOrEmpty(id))
            .Distinct(StringComparer.Ordinal)
            .OrderBy(id => id, StringComparer.Ordinal)
            .ToList();
        var joined = string.Join('\n', ids);
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(joined)));
    }
}
