/*
 * Declares the provider identifier strings as constants and gathers them into one read-only set,
 * so other code can check whether an incoming provider id is known.
 */
namespace VelbeTec.Platform.Auth.Abstractions.Providers;

/// <summary>The seven auth providers VelbeTec currently supports.</summary>
public static class ProviderId
{
    public const string Google           = "google";
    public const string Facebook         = "facebook";
    public const string Apple            = "apple";
    public const string Epic             = "epic";
    public const string Steam            = "steam";
    public const string VelbeTecWebhook  = "velbetec-webhook";
    public const string VelbeTecToken    = "velbetec-token";

    /// <summary>
    /// Lookups use ordinal comparison and so are case-sensitive: "google" is in the set, but
    /// "Google" is not.
    /// </summary>
    public static readonly IReadOnlySet<string> All = new System.Collections.Generic.HashSet<string>(
        [Google, Facebook, Apple, Epic, Steam, VelbeTecWebhook, VelbeTecToken],
        System.StringComparer.Ordinal);
}
