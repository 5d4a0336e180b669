using VelbeTec.Platform.Domain.Schemas;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Source of the <c>lobby_state</c> reserved schema's part documents for a project env.
/// The gateway calls this when resolving bindable criteria names for a matchmaking
/// reservation, to merge the author's deployed lobby-state fields alongside the
/// function-level (config + event) names.
/// </summary>
/// <remarks>
/// Implemented by a schemas-app adapter — the only component authorised to read the
/// <c>schemas</c> collection (<c>.local/DESIGN.md</c> §9.2). An env with no deployed
/// lobby-state schema returns an empty list; the gateway treats a failed read as a hard
/// reservation-admission outage (fail closed) — see DESIGN.md §16.9.
/// </remarks>
public interface ILobbyStateSchemaSource
{
    /// <summary>
    /// Active part bodies for <c>(project_id, env, lobby_state)</c>, in <c>order</c> then
    /// on-disk localeCompare(<c>key</c>). Empty when the env has no deployed part under
    /// <c>lobby_state</c>.
    /// </summary>
    Task<IReadOnlyList<SchemaPart>> ListPartsAsync(string projectId, string env, CancellationToken ct);
}
