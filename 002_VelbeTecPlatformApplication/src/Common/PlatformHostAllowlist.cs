/*
 * Keeps a normalized, duplicate-free host list and answers case-insensitive membership checks for
 * an authority.
 */
namespace VelbeTec.Platform.Application.Common;

/// <summary>
/// Host/origin policy for platform-origin redirect destinations.
/// </summary>
public sealed class PlatformHostAllowlist
{
    private readonly string[] _hosts;

    public PlatformHostAllowlist(IEnumerable<string> hosts)
    {
        // Each entry is trimmed and loses trailing dots; blanks and a bare "*" are dropped.
        _hosts = hosts
            .Select(host => (host ?? "").Trim().TrimEnd('.'))
            .Where(host => host.Length > 0 && host != "*")
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    public IReadOnlyList<string> Hosts => _hosts;

    /// <summary>
    /// The authority gets the same normalization, so "Example.com." matches "example.com"; null or
    /// whitespace never matches.
    /// </summary>
    public bool Contains(string? authority) =>
        !string.IsNullOrWhiteSpace(authority)
        && _hosts.Contains(authority!.Trim().TrimEnd('.'), StringComparer.OrdinalIgnoreCase);
}
