using System.Linq;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Notifications;

/// <summary>
/// The policy for a Slack sink's target URL: an absolute https URL without credentials, not aimed at an IP literal or a non-routable name, whose host is the Slack
/// incoming-webhook host. The check anchors to the URL's HOST, never a substring of the whole string, so a URL merely containing the Slack host elsewhere is refused.
/// </summary>
public static class SlackWebhookUrlPolicy
{
    /// <summary>Generic shape rejection.</summary>
    public static readonly string ShapeRejection =
        $"url must be an absolute https URL of at most {MaxUrlLength} chars " +
        "(the Slack incoming-webhook URL, pasted as-is).";

    /// <summary>The rejection for a URL whose host is not the Slack incoming-webhook host.</summary>
    public static readonly string HostRejection =
        $"url host must be {AllowedHost} - the Slack incoming-webhook host. The platform re-posts this URL from its own network on every matching alert, so an " +
        "arbitrary host is refused.";

    /// <summary>The one host a Slack sink may target; equality is on the parsed Uri.Host, case-insensitive, never prefix/contains.</summary>
    public const string AllowedHost = "hooks.slack.com";

    /// <summary>Maximum accepted URL length.</summary>
    public const int MaxUrlLength = 2000;

    /// <summary>The rejection for a URL that carries user info.</summary>
    public const string CredentialsRejection =
        "url must not carry credentials - strip the user:password@ prefix.";

    /// <summary>The rejection for a URL aimed at an IP literal or a non-routable host name.</summary>
    public const string NonRoutableRejection =
        "url must not target an IP literal of any range, nor a non-routable name such as localhost, *.internal or *.local.";

    /// <summary>
    /// The refusal when an already-stored url no longer targets the Slack incoming-webhook host.
    /// </summary>
    public const string BlockedStoredUrlMessage =
        "The webhook's stored URL does not target the Slack incoming-webhook host, so the platform did not relay it. Rotate the URL via PATCH to a " +
        "hooks.slack.com URL.";

    /// <summary>
    /// Short summary for an already-stored url that fails the checks and was not relayed.
    /// </summary>
    public const string BlockedStoredUrlSummary = "stored URL does not target the Slack incoming-webhook host; not relayed";

    /// <summary>
    /// Private/non-routable host name suffixes beyond an IP literal or "localhost", matched on the parsed host's own suffix.
    /// </summary>
    private static readonly string[] NonRoutableHostSuffixes = [".localhost", ".internal", ".local"];

    /// <summary>
    /// Normalizes a Slack webhook URL to its stored form or throws the validation error.
    /// </summary>
    public static string Validate(string? raw)
    {
        var failure = Check(raw, out var normalized);
        if (failure is not null)
        {
            throw Invalid(failure);
        }

        return normalized;
    }

    /// <summary>
    /// The same predicate without throwing.
    /// </summary>
    public static bool IsAllowed(string? raw)
    {
        return Check(raw, out _) is null;
    }

    /// <summary>The validation error for the url field with the given reason.</summary>
    public static DomainException Invalid(string reason)
    {
        // The error is keyed under "url" so it attaches to the request's url field.
        return DomainException.Validation(new Dictionary<string, string[]> { ["url"] = [reason] });
    }

    /// <summary>The generic shape rejection with no per-reason detail.</summary>
    public static DomainException Invalid()
    {
        return Invalid(ShapeRejection);
    }

    /// <summary>
    /// Every shape predicate in order, with the host check last; returns the rejection reason or null when the URL is accepted.
    /// </summary>
    private static string? Check(string? raw, out string normalized)
    {
        // An out parameter must be assigned before any return, so every rejection leaves
        // normalized empty.
        normalized = string.Empty;
        // Null becomes empty and fails the length check. Whitespace from pasting is dropped, and
        // the trimmed text is what gets stored.
        var trimmed = (raw ?? string.Empty).Trim();

        // Length is measured after trimming: 2,000 characters plus a trailing newline passes,
        // 2,001 characters fails.
        if (trimmed.Length > MaxUrlLength || trimmed.Length == 0)
        {
            return ShapeRejection;
        }

        // Relative or unparseable text gets the same generic shape message.
        if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var parsed))
        {
            return ShapeRejection;
        }

        if (parsed.Scheme != Uri.UriSchemeHttps)
        {
            return ShapeRejection;
        }

        if (!string.IsNullOrEmpty(parsed.UserInfo))
        {
            return CredentialsRejection;
        }

        // IP and local targets get their own reason here; the host equality below would refuse
        // them anyway.
        if (IsNonRoutableTarget(parsed))
        {
            return NonRoutableRejection;
        }

        // Exact equality on the parsed host, so hooks.slack.com.example.org fails.
        if (!string.Equals(parsed.Host, AllowedHost, StringComparison.OrdinalIgnoreCase))
        {
            return HostRejection;
        }

        // The trimmed input is stored, not Uri's canonical form.
        normalized = trimmed;
        return null;
    }

    /// <summary>
    /// An IP literal of any range, plus name-based private/local targets: localhost and the .localhost / .internal / .local suffixes.
    /// </summary>
    private static bool IsNonRoutableTarget(Uri parsed)
    {
        if (parsed.HostNameType is UriHostNameType.IPv4 or UriHostNameType.IPv6)
        {
            return true;
        }

        var host = parsed.Host;
        // Bare "localhost" is tested separately because every listed suffix starts with a dot.
        if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // "a.b.internal" matches, but a host like "myinternal" without the dot does not.
        return NonRoutableHostSuffixes.Any(s => host.EndsWith(s, StringComparison.OrdinalIgnoreCase));
    }
}
