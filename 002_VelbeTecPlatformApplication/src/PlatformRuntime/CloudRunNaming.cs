using System.Security.Cryptography;
using System.Text;

namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>
/// Derives the Cloud Run service's lowercase Service ID.
///
/// Wire ID is `psf-` + 20 chars of a lowercase base32 encoding of the SHA-256 of
/// `{organizationId}|{projectId}|{env}|{functionSlug}`, i.e. 100 bits of the hash.
/// Env and project are salted in so that the same slug in another env or project
/// gets a different name.
///
/// Rows that have a stored ServiceName use it, while rows without one resolve the
/// legacy `{orgSlug}--{projectSlug}--{fnSlug}` wire. Never strip or replace `--`:
/// it keeps slug boundaries distinct.
/// </summary>
public static class CloudRunNaming
{
    public static string ServiceName(
        string orgId,
        string projectId,
        string env,
        string functionSlug)
    {
        var hash = SHA256.HashData(
            Encoding.UTF8.GetBytes($"{orgId}|{projectId}|{env}|{functionSlug}"));

        // The result is always 24 characters: the lowercase "psf-" prefix plus 20 characters from
        // a..z and 2..7.
        return "psf-" + Base32Lower(hash)[..20];
    }

    /// <summary>The legacy slug-joined wire name, resolved for rows without a stored service name.</summary>
    public static string Legacy(string orgSlug, string projectSlug, string functionSlug) =>
        $"{orgSlug}--{projectSlug}--{functionSlug}";

    /// <summary>The pre-env derived wire name (`orgId|projectId|slug`), kept so
    /// services that still run under these names can be found and cleaned up.</summary>
    public static string PreEnvServiceName(string orgId, string projectId, string functionSlug)
    {
        var hash = SHA256.HashData(
            Encoding.UTF8.GetBytes($"{orgId}|{projectId}|{functionSlug}"));

        return "psf-" + Base32Lower(hash)[..20];
    }

    public static string For(
        string? storedServiceName,
        string orgSlug,
        string projectSlug,
        string functionSlug) =>
        !string.IsNullOrWhiteSpace(storedServiceName)
            ? storedServiceName
            : Legacy(orgSlug, projectSlug, functionSlug);

    /// <summary>
    /// The tag-scoped URL for a runtime address: Cloud Run prefixes its HOST
    /// label with `tag---`, so the tag URL is the standard host with the
    /// tag joined by a triple dash.
    /// </summary>
    public static string WithTag(string runtimeUrl, string tag)
    {
        // Any URL without the https scheme is returned untagged.
        if (!runtimeUrl.StartsWith("https://", StringComparison.Ordinal))
            return runtimeUrl;

        return $"https://{tag}---{runtimeUrl["https://".Length..]}";
    }

    private static string Base32Lower(byte[] data)
    {
        const string Alphabet = "abcdefghijklmnopqrstuvwxyz234567";

        var sb = new StringBuilder(data.Length * 8 / 5 + 1);
        var value = 0;
        var bits = 0;

        foreach (var b in data)
        {
            // On int overflow only the high bits are lost, and at most 12 low bits are ever read.
            value = (value << 8) | b;
            bits += 8;

            while (bits >= 5)
            {
                sb.Append(Alphabet[(value >> (bits - 5)) & 31]);
                bits -= 5;
            }
        }

        // Leftover bits under five are dropped without padding, so 32 bytes give 51 characters.
        return sb.ToString();
    }
}
