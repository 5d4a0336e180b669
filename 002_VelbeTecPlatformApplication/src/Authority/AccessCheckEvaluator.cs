using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Application.Schemas;

namespace VelbeTec.Platform.Application.Authority;

/// <summary>
/// Pure access-decision evaluator (ADR-027 §4). It takes only the already-resolved resource
/// metadata — the compiled entity ACL / ownership profile or the function access bits — plus the
/// caller's subject and whether an acting player is present, and returns a deterministic
/// <see cref="AccessDecision"/>.
///
/// <para>
/// Keep this type pure: no persistence, no JWT or player-credential validation, no remote calls,
/// no ambient auth. This evaluator never learns whether a player token was signature-valid or
/// legitimately owned an instance, only whether one was present.
/// </para>
///
/// <para>
/// Read resolution for a player-owned entity differs by subject (ADR-027 §4): a client must carry
/// its own acting player — without one a player-owned entity read returns 403 with code
/// <see cref="OwnerReadRequiresPlayerCode"/>, and with one reads are scoped to that player's rows
/// (a foreign player's row is a deliberately-invisible 404 not_found). The server and backend
/// subjects read every row without an acting player; naming one scopes their reads the same way.
/// <c>entity.read = public</c> is the explicit opt-out that restores unscoped reads for every subject.
/// </para>
/// </summary>
public static class AccessCheckEvaluator
{
    /// <summary>
    /// Reason code on a client read refusal for a player-owned entity (ADR-027 §4): the flag
    /// check passed, but reads are scoped to the acting player's rows and none was named.
    /// </summary>
    public const string OwnerReadRequiresPlayerCode = "owner_read_requires_player";

    /// <summary>
    /// Reason code when a function's <c>auth ? player</c> rule is not met by the signed-in
    /// identity.
    /// </summary>
    public const string PlayerAuthRequiredCode = "player_auth_required";

    /// <summary>The code returned by the HTTP surface for an ownership mismatch (ADR-027 V6, V7).</summary>
    public const string ForeignOwnedRowCode = "not_found";

    /// <summary>The lifecycle status word of a live function.</summary>
    public const string FunctionLiveStatus = "live";

    /// <summary>Evaluates whether <paramref name="subject"/> may read a row of <paramref name="entity"/>.</summary>
    /// <param name="hasActingPlayer">Whether a player credential (a player token or an X-Player-Id header) accompanies the request.</param>
    public static AccessDecision CheckEntityRead(EntityDefDto entity, AclSubject subject, bool hasActingPlayer)
    {
        // Flags are normalized before the subject's bit is read, so every later step works on the
        // normalized ACL rather than the raw entity.Acl.
        var flags = EntityAclFlags.Normalize(entity.Acl);
        // The flag check runs before any ownership or public-read logic. A denied flag is always a
        // 403, whatever owned_by or read say.
        if (!ReadFlag(flags, subject))
        {
            return new AccessDecision(
                Allowed: false,
                Basis: $"acl.{Wire(subject)}.read=false",
                ReasonCode: "table_read_forbidden",
                OwnershipScoped: false,
                Reason: $"The '{Wire(subject)}' subject has no Read authority on entity '{entity.Name}' (ADR-020/ADR-027); the data plane refuses with 403.");
        }

        // Subjects other than Client, Server and Backend always pass ReadFlag, so they also take
        // this branch and read like server or backend.
        if (subject != AclSubject.Client)
        {
            // Server and backend flags grant authority over every row of the entity's tables
            // (ADR-020): without an acting player their reads are not ownership-scoped. Naming an
            // acting player scopes the read by that player's owner rules, and read = public
            // restores unscoped reads.
            if (IsPlayerOwned(entity))
            {
                // This check comes before the public-read check. Without an acting player the read
                // is unscoped whatever read is set to.
                if (!hasActingPlayer)
                {
                    return new AccessDecision(
                        Allowed: true,
                        Basis: $"acl.{Wire(subject)}.read=true",
                        ReasonCode: null,
                        OwnershipScoped: false,
                        Reason: "Without an acting player this subject reads every row regardless of owner; naming an acting player scopes reads to that player's rows.");
                }
                // When a player is named, read=public still wins and the read stays unscoped.
                if (IsPublicRead(entity))
                {
                    return new AccessDecision(
                        Allowed: true,
                        Basis: $"acl.{Wire(subject)}.read=true + read=public",
                        ReasonCode: null,
                        OwnershipScoped: false,
                        Reason: "read=public: every row is readable even when acting for a player; ownership does not scope reads.");
                }
                return new AccessDecision(
                    Allowed: true,
                    Basis: $"acl.{Wire(subject)}.read=true + acting player + read=owner",
                    ReasonCode: null,
                    OwnershipScoped: true,
                    Reason: "Acting for a player applies that player's owner rules: reads are scoped to rows the acting player owns; a foreign player's row is invisible and reads as 404 not_found, exactly like a row that does not exist.");
            }
            // An entity that is not player-owned has no owner rule to apply, so naming an acting
            // player changes nothing here.
            return new AccessDecision(
                Allowed: true,
                Basis: $"acl.{Wire(subject)}.read=true",
                ReasonCode: null,
                OwnershipScoped: false,
                Reason: null);
        }

        // Object-owner resolution for the client subject (ADR-027 §4): only entities authored as
        // player-owned are scoped; unowned tables are readable.
        if (!IsPlayerOwned(entity))
        {
            return new AccessDecision(
                Allowed: true,
                Basis: "acl.client.read=true",
                ReasonCode: null,
                OwnershipScoped: false,
                Reason: null);
        }

        // This check precedes the acting-player check. An anonymous client can therefore read
        // every row of a public player-owned entity.
        if (IsPublicRead(entity))
        {
            return new AccessDecision(
                Allowed: true,
                Basis: "acl.client.read=true + read=public",
                ReasonCode: null,
                OwnershipScoped: false,
                Reason: "read=public: any client reads every row of this player-owned entity; ownership does not scope reads.");
        }

        // The refusal carries OwnershipScoped=true, unlike the flag refusal. It fails on the owner
        // rule, not on the ACL bit.
        if (!hasActingPlayer)
        {
            return new AccessDecision(
                Allowed: false,
                Basis: "owned_by=player + read=owner, no acting player",
                ReasonCode: AccessCheckEvaluator.OwnerReadRequiresPlayerCode,
                OwnershipScoped: true,
                Reason: "A player credential is required to read an owner-scoped entity; an anonymous client is refused with 403.");
        }

        return new AccessDecision(
            Allowed: true,
            Basis: "acl.client.read=true + read=owner",
            ReasonCode: null,
            OwnershipScoped: true,
            Reason: "Reads are scoped to rows owned by the acting player; a foreign player's row is invisible and reads as 404 not_found, exactly like a row that does not exist.");
    }

    /// <summary>Evaluates whether <paramref name="subject"/> may write (insert, update or delete) a row of <paramref name="entity"/>.</summary>
    /// <remarks>
    /// The single <c>write</c> flag covers every mutation verb and the owned_by rules below apply
    /// to all of them uniformly.
    /// </remarks>
    public static AccessDecision CheckEntityWrite(EntityDefDto entity, AclSubject subject, bool hasActingPlayer)
    {
        var flags = EntityAclFlags.Normalize(entity.Acl);
        if (!WriteFlag(flags, subject))
        {
            return new AccessDecision(
                Allowed: false,
                Basis: $"acl.{Wire(subject)}.write=false",
                ReasonCode: "table_write_forbidden",
                OwnershipScoped: false,
                Reason: $"The '{Wire(subject)}' subject has no Write authority on entity '{entity.Name}' (ADR-020/ADR-027; Write covers create, update and delete); the data plane refuses with 403.");
        }

        // As with reads, subjects outside Client, Server and Backend pass WriteFlag and land here.
        if (subject != AclSubject.Client)
        {
            // Server and backend writes are not ownership-scoped by default; naming an acting
            // player scopes the operation by that player's owner rules.
            if (IsPlayerOwned(entity) && hasActingPlayer)
            {
                return new AccessDecision(
                    Allowed: true,
                    Basis: $"acl.{Wire(subject)}.write=true + acting player",
                    ReasonCode: null,
                    OwnershipScoped: true,
                    Reason: "Acting for a player applies that player's owner rules: created rows are owned by the acting player, and updating or deleting a foreign player's row is 404 not_found, exactly like a row that does not exist.");
            }
            // One decision covers every mutation verb. The create-needs-a-player rule for
            // player-owned entities appears only in Reason, while Allowed stays true.
            return new AccessDecision(
                Allowed: true,
                Basis: $"acl.{Wire(subject)}.write=true",
                ReasonCode: null,
                OwnershipScoped: false,
                Reason: IsPlayerOwned(entity) && !hasActingPlayer
                    ? "Without an acting player this subject updates and deletes any row regardless of owner; creating a row of a player-owned entity needs an acting player (422 acting_player_required otherwise). Naming an acting player scopes writes to that player's rows."
                    : null);
        }

        // Client subject. A player-owned entity's writes are owner-scoped: creates stamp the
        // acting player, and updates / deletes see only the acting player's own rows — foreign
        // row mutation is a deliberately-invisible 404 not_found.
        if (!IsPlayerOwned(entity))
        {
            return new AccessDecision(
                Allowed: true,
                Basis: "acl.client.write=true",
                ReasonCode: null,
                OwnershipScoped: false,
                Reason: null);
        }

        // A missing player on a write is a 422 with its own code, not the 403 that a flag refusal
        // gets.
        if (!hasActingPlayer)
        {
            return new AccessDecision(
                Allowed: false,
                Basis: "owned_by=player, no acting player",
                ReasonCode: "acting_player_required",
                OwnershipScoped: true,
                Reason: "Writes on a player-owned entity must carry the acting player (the caller's own player credential); without one the write is refused with 422.");
        }

        return new AccessDecision(
            Allowed: true,
            Basis: "acl.client.write=true + owner scope",
            ReasonCode: null,
            OwnershipScoped: true,
            Reason: "Writes are scoped to rows owned by the acting player; updating or deleting a foreign player's row is 404 not_found, exactly like a row that does not exist.");
    }

    /// <summary>Evaluates whether <paramref name="subject"/> may execute <paramref name="fn"/>.</summary>
    public static AccessDecision CheckFunctionExecute(FunctionDto fn, AclSubject subject, bool hasActingPlayer)
    {
        // Lifecycle is checked before any Execute bit and compared ordinally, so only the exact
        // lowercase "live" passes. A null Status counts as not live. This refusal has no
        // ReasonCode.
        if (!string.Equals(fn.Status, AccessCheckEvaluator.FunctionLiveStatus, StringComparison.Ordinal))
        {
            return new AccessDecision(
                Allowed: false,
                Basis: $"function.status={fn.Status}",
                ReasonCode: null,
                OwnershipScoped: false,
                Reason: $"Function '{fn.Name}' is not live, so Execute flags are moot: a disabled function's service is stopped and every call fails, and an undeployed or deleted one does not resolve on the gateway at all (404 {AccessCheckEvaluator.ForeignOwnedRowCode}). Fix the lifecycle before reasoning about ACL.");
        }

        var execute = fn.Execute;
        // The default arm maps Client and every other subject, such as Platform, to the client
        // bit. ReadFlag and WriteFlag treat those other subjects as always granted.
        var flag = subject switch
        {
            AclSubject.Server => execute.Server,
            AclSubject.Backend => execute.Backend,
            _ => execute.Client,
        };
        if (!flag)
        {
            return new AccessDecision(
                Allowed: false,
                Basis: $"execute.{Wire(subject)}=false",
                ReasonCode: "function_execute_forbidden",
                OwnershipScoped: false,
                Reason: $"Function '{fn.Name}' does not grant Execute to the '{Wire(subject)}' subject; the gateway refuses with 403.");
        }

        // Any subject other than Client is allowed here without the auth rule being consulted.
        // That includes subjects that were checked against the client bit.
        if (subject != AclSubject.Client)
        {
            return new AccessDecision(
                Allowed: true,
                Basis: $"execute.{Wire(subject)}=true",
                ReasonCode: null,
                OwnershipScoped: false,
                Reason: null);
        }

        // Ordinal comparison. Any Auth value other than exactly "none", including null or "None",
        // takes the player-required path below.
        if (string.Equals(fn.Auth, "none", StringComparison.Ordinal))
        {
            return new AccessDecision(
                Allowed: true,
                Basis: "execute.client=true + auth=none",
                ReasonCode: null,
                OwnershipScoped: false,
                Reason: null);
        }

        // The refusal here is 401 (not signed in), unlike the 403 for a missing Execute bit.
        return hasActingPlayer
            ? new AccessDecision(
                Allowed: true,
                Basis: "execute.client=true + auth=player, signed-in player present",
                ReasonCode: null,
                OwnershipScoped: false,
                Reason: null)
            : new AccessDecision(
                Allowed: false,
                Basis: "auth=player, no signed-in player",
                ReasonCode: AccessCheckEvaluator.PlayerAuthRequiredCode,
                OwnershipScoped: false,
                Reason: "The function requires a signed-in player; an anonymous client call is refused with 401.");
    }

    private static bool IsPlayerOwned(EntityDefDto entity)
    {
        // Case-insensitive, so "Player" also counts as player-owned. A null or any other OwnedBy
        // means unowned, and no owner scoping applies anywhere.
        return string.Equals(entity.OwnedBy, "player", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsPublicRead(EntityDefDto entity)
    {
        // A null or any other Read value means reads are owner-scoped for player-owned entities.
        return string.Equals(entity.Read, "public", StringComparison.OrdinalIgnoreCase);
    }

    private static bool ReadFlag(EntityAclDto flags, AclSubject subject)
    {
        return subject switch
        {
            AclSubject.Client => flags.Client.Read,
            AclSubject.Server => flags.Server.Read,
            AclSubject.Backend => flags.Backend.Read,

            // Any other subject always satisfies the read flag.
            _ => true,
        };
    }

    private static bool WriteFlag(EntityAclDto flags, AclSubject subject)
    {
        return subject switch
        {
            AclSubject.Client => flags.Client.Write,
            AclSubject.Server => flags.Server.Write,
            AclSubject.Backend => flags.Backend.Write,

            // Any other subject always satisfies the write flag.
            _ => true,
        };
    }

    /// <summary>
    /// Every subject not listed, not only an operator, is labelled "operator" in Basis and Reason
    /// text.
    /// </summary>
    private static string Wire(AclSubject subject)
    {
        return subject switch
        {
            AclSubject.Client => "client",
            AclSubject.Server => "server",
            AclSubject.Backend => "backend",
            AclSubject.Platform => "platform",
            _ => "operator",
        };
    }
}
