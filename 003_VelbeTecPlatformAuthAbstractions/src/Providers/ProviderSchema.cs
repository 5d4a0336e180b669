namespace VelbeTec.Platform.Auth.Abstractions.Providers;

/// <summary>
/// Explicit numbers let levels be compared by order; Verified is the highest, Unconfigured the
/// lowest.
/// </summary>
public enum Connectivity
{
    /// <summary>Required fields missing.</summary>
    Unconfigured = 0,
    /// <summary>Some required fields filled but not all.</summary>
    Incomplete   = 1,
    /// <summary>All required fields filled, last test passed.</summary>
    Configured   = 2,
    /// <summary>All required fields filled, last test signed a token / called the network successfully.</summary>
    Verified     = 3,
}

/// <summary>
/// The fixed set of player-side login modes a provider may support. Each maps to a
/// modal the dashboard renders natively. Because this is a closed set shipped with
/// the code, the provider card can show clean, curated bullet info about each mode
/// without the dev juggling paperwork.
/// </summary>
public static class PlayerLoginMode
{
    /// <summary>
    /// Epic-native login. The Epic Launcher authenticates the player via their Epic
    /// account and exports a short-lived integrated-auth code; VelbeTec exchanges it
    /// against Epic's OAuth, mints its own JWT, and returns the trace id so the game
    /// can authenticate the user.
    /// </summary>
    public const string EpicLauncherExchangeCode = "launcher_exchange_code";
}
