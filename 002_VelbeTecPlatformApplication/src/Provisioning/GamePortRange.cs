namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// The port range a provisioned machine's game runtime binds, chosen once
/// for the platform through the <c>Provisioning:GamePorts</c> setting.
/// Both bounds are inclusive.
/// </summary>
public sealed record GamePortRange(int First, int Last)
{
    /// <summary>The default range.</summary>
    public const string Default = "7777-7877";

    /// <summary>Every port the range covers.</summary>
    public int Count => Last - First + 1;

    /// <summary>
    /// A single port prints as "7777", so a range of one round-trips through Parse.
    /// </summary>
    public override string ToString() => First == Last ? First.ToString() : $"{First}-{Last}";

    /// <summary>
    /// Parses a single port (<c>7777</c>) or a dash-separated range
    /// (<c>7777-7877</c>). Throws <see cref="FormatException"/> on anything
    /// else, so a bad deployment configuration fails at startup.
    /// </summary>
    public static GamePortRange Parse(string text)
    {
        if (!TryParse(text, out var range))
            throw new FormatException(
                $"Provisioning:GamePorts must be a port or an ascending port range between 1 and 65535, e.g. '{Default}'; got '{text}'.");
        return range;
    }

    public static bool TryParse(string? text, out GamePortRange range)
    {
        // On failure, range is (0, 0), which is not a valid range.
        range = new GamePortRange(0, 0);
        if (string.IsNullOrWhiteSpace(text)) return false;
        // Splits on the first dash only. "7777-7877-1" leaves "7877-1" as the second part, which
        // fails to parse. A leading dash, as in "-5", leaves an empty first part.
        var parts = text.Trim().Split('-', 2, StringSplitOptions.TrimEntries);
        if (!int.TryParse(parts[0], out var first)) return false;
        var last = first;
        if (parts.Length == 2 && !int.TryParse(parts[1], out last)) return false;
        // A first port above 65535 is also rejected, because last is never below first.
        // "7777-7877" gives Count 101.
        if (first < 1 || last > 65_535 || last < first) return false;
        range = new GamePortRange(first, last);
        return true;
    }
}
