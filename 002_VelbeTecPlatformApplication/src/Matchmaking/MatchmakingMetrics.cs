using System.Collections.Generic;
using System.Diagnostics.Metrics;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Instrumentation for the launch reservation lifecycle.
///
/// A launch accept keeps deliberately thin matchmaking state: a short-lived
/// reservation the gate counts and a listing shows while the server stays
/// silent. Registrations / launches reads as the fraction of launches that
/// reached a room.
///
/// - The TTL covers the server-side executor's function download plus the game
///   process's own startup before its first heartbeat. The registration
///   histogram is the evidence the configured TTL is checked against.
/// - The matchmaking sweep reaps a reservation that lapses without registering
///   and records it as expired, because heartbeats would otherwise never see
///   it: they stop exactly when the launched server failed to boot.
///
/// Tags carry env and function; a cardinality cap is not built in.
/// </summary>
public static class MatchmakingMetrics
{
    /// <summary>
    /// Collectors subscribe by this exact string, for example with OpenTelemetry's AddMeter, so
    /// renaming it stops every series below from being exported.
    /// </summary>
    public const string MeterName = "Velbetec.Matchmaking";

    /// <summary>
    /// These names are constants so code that looks a series up by name uses the same spelling.
    /// Changing one starts a new series and leaves its history under the old name.
    /// </summary>
    public const string LaunchToRegistrationSecondsName = "matchmaking_launch_to_registration_seconds";
    public const string LaunchReservationsName = "matchmaking_launch_reservations_total";
    public const string PresenceDivergenceName = "matchmaking_presence_divergence_total";

    /// <summary>
    /// One static Meter serves the whole process. Every instrument here is created from it, so all
    /// of them are enabled or disabled together.
    /// </summary>
    public static readonly Meter Meter = new(MeterName);

    /// <summary>
    /// Values are seconds as a double, matching unit "s". A 2.5 s boot records 2.5, not 2500.
    /// </summary>
    public static readonly Histogram<double> LaunchToRegistrationSeconds = Meter.CreateHistogram<double>(
        LaunchToRegistrationSecondsName, unit: "s",
        description: "Seconds from a 202 launch accept to the launched server's " +
                     "rooms/upsert registration, tagged by env and function. This is the evidence " +
                     "base for MatchmakingOptions.LaunchPendingTtlSeconds: the TTL must exceed the " +
                     "tail of this distribution.");

    /// <summary>
    /// The result tag is a free string passed in by ReservationTags callers. Only the four listed
    /// values keep this series bounded, and each 'registered' increment pairs with one histogram
    /// sample.
    /// </summary>
    public static readonly Counter<long> LaunchReservations = Meter.CreateCounter<long>(
        LaunchReservationsName, unit: "1",
        description: "Launch reservation outcomes, tagged by env, function, origin (player / wait_loop / " +
                     "server) and result (taken / refused / registered / expired). 'registered' pairs with " +
                     "a duration sample; 'expired' is a launch that never registered a room and is the " +
                     "denominator that says whether the TTL is too short — it is recorded by the matchmaking " +
                     "sweep when the reservation lapses, so a scope that goes quiet after a failed launch " +
                     "still reports.");

    /// <summary>
    /// game-rooms/ADR-005 §2: a room's heartbeat-derived presence roster
    /// (roster_hash) mismatched the platform's stored participants on two
    /// consecutive sweeps — the durable repair signal behind the
    /// matchmaking_session.presence_divergence audit entry. One increment per
    /// persistent divergence, not per heartbeat.
    /// </summary>
    public static readonly Counter<long> PresenceDivergence = Meter.CreateCounter<long>(
        PresenceDivergenceName, unit: "1",
        description: "A room's roster_hash mismatched the platform's stored participants on two consecutive " +
                     "heartbeats after a repair roster was expected, tagged by env and function " +
                     "(game-rooms/ADR-005 §2).");

    /// <summary>The common tag set. Env and function are the variables this codebase slices every other series by.</summary>
    public static KeyValuePair<string, object?>[] ReservationTags(RoomScope scope, string result, LaunchOrigin origin) =>
    [
        new KeyValuePair<string, object?>("env", scope.Env),
        new KeyValuePair<string, object?>("function", scope.FunctionSlug),
        new KeyValuePair<string, object?>("result", result),
        new KeyValuePair<string, object?>("origin", OriginTag(origin))
    ];

    /// <summary>
    /// A bounded label for the origin of a launch: 'player', 'wait_loop' or
    /// 'server'.
    /// </summary>
    public static string OriginTag(LaunchOrigin origin) =>
        origin switch
        {
            LaunchOrigin.Player => "player",
            LaunchOrigin.WaitLoop => "wait_loop",
            LaunchOrigin.Server => "server",
            _ => "unknown"
        };
}
