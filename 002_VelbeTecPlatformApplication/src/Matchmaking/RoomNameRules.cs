/*
 * Checks room names: non-empty, at most 64 characters, starting with a letter or digit, then only
 * letters, digits, colon, dot, underscore or hyphen.
 */
using System.Text.RegularExpressions;

namespace VelbeTec.Platform.Application.Matchmaking;

public static partial class RoomNameRules
{
    public const int MaxLength = 64;

    /// <summary>
    /// One leading character plus up to 63 more also caps matches at 64, so "room-1" passes but
    /// "-room" fails.
    /// </summary>
    [GeneratedRegex(@"^[A-Za-z0-9][A-Za-z0-9:._-]{0,63}$")]
    private static partial Regex Pattern();

    public static bool IsValid(string roomName)
        => !string.IsNullOrEmpty(roomName) && roomName.Length <= MaxLength && Pattern().IsMatch(roomName);
}
