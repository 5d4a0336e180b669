using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Matchmaking;

/// <summary>A named, project+env-scoped matchmaker (MM0). At most one ENABLED matchmaker may
/// bind a given room-type function per (project, env) — enforced at create AND passive enable
/// via a compound unique index.</summary>
public sealed class MatchmakerConfig : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "dev";
    public string Name { get; set; } = string.Empty;
    public bool Enabled { get; set; } = true;
    public string AccessMode { get; set; } = "open";
    public string FillStrategy { get; set; } = "fill_first";
    /// <summary>
    /// Timing defaults are 120 seconds to drain and 30 seconds to search before OnTimeout applies
    /// ("not_found").
    /// </summary>
    public int DrainWindowSeconds { get; set; } = 120;
    public int SearchTimeoutSeconds { get; set; } = 30;
    public string OnTimeout { get; set; } = "not_found";
    /// <summary>Ordered room-type links by function slug.</summary>
    public List<MatchmakerRoomTypeLink> RoomTypes { get; set; } = new();
    /// <summary>max_players_per_match sent to match-lobby on createLobby; falls back to the bound
    /// room type's capacity when null.</summary>
    public int? MaxPlayersPerMatch { get; set; }
    /// <summary>admission_filter_json sent to match-lobby on createLobby.</summary>
    public string? AdmissionFilterJson { get; set; }
    /// <summary>lobby_state_schema_ref sent on createLobby.</summary>
    public string? LobbyStateSchemaRef { get; set; }

    /// <summary>M8a — slug of the project-fn that decides a AHEAD man_vs_machine opponent. Resolved
    /// to a function id at link time and stamped onto the lobby row;
    /// META-MM's firing step HTTP-POSTs the id with the viable-set feature payload to pick one AHEAD.</summary>
    public string? DecisionFunctionSlug { get; set; }

    /// <summary>MM0.4 — raw json.object of product-specific settings, merged over the platform
    /// defaults and validated against the bound room type's settings_schema_json. null ⇒ platform
    /// defaults only.</summary>
    public string? SettingsJson { get; set; }
}

public sealed class MatchmakerRoomTypeLink
{
    /// <summary>
    /// Links hold only a slug. The function id is resolved later, so a renamed slug breaks the
    /// link.
    /// </summary>
    public string FunctionSlug { get; set; } = string.Empty;
}
