/*
 * Unit tests for the access rules, with no API running: AccessCheckEvaluator decides entity reads,
 * writes and function execution per subject (Client, Server, Backend), OrgRoleGuard enforces org
 * roles against a FakeOrgStore, and OrgMemberAccess derives a member's role per project and the
 * projects they can see. Entity builds an entity definition where only ownership, read mode and
 * ACL vary, so each case isolates one rule. Checks return Allowed, a ReasonCode and
 * OwnershipScoped, which marks access limited to the acting player's rows.
 */
using VelbeTec.Platform.Application.Authority;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Application.Organization;
using VelbeTec.Platform.Application.Schemas;
using VelbeTec.Platform.Domain.Organization;
using VelbeTec.Platform.Tests.Library.Fakes;

namespace VelbeTec.Platform.Tests.Library;

/// <summary>L10: access decisions.</summary>
public class AccessTests
{
    /// <summary>
    /// OwnedBy, Read and Acl default to null; with no ACL the client is refused both read and
    /// write, as the second test shows.
    /// </summary>
    private static EntityDefDto Entity(string? ownedBy = null, string? read = null, EntityAclDto? acl = null) =>
        new("ent_1", "inventory", "", "name", false, 0, [], DateTime.UnixEpoch, DateTime.UnixEpoch,
            OwnedBy: ownedBy, Read: read, Acl: acl);

    /// <summary>
    /// Grants the client read and write and leaves the server and backend flags unset.
    /// </summary>
    private static readonly EntityAclDto ClientOpen = new(Client: new AclSubjectFlagsDto(Read: true, Write: true));

    [Fact]
    public void Player_owned_rules_scope_client_reads_and_writes_to_the_acting_player()
    {
        var inventory = Entity(ownedBy: "player", acl: ClientOpen);

        // With no acting player, a client read of a player-owned entity is refused, since there is
        // no player to scope rows to.
        var anonymousRead = AccessCheckEvaluator.CheckEntityRead(inventory, AclSubject.Client, hasActingPlayer: false);
        Assert.False(anonymousRead.Allowed);
        Assert.Equal(AccessCheckEvaluator.OwnerReadRequiresPlayerCode, anonymousRead.ReasonCode);
        var playerRead = AccessCheckEvaluator.CheckEntityRead(inventory, AclSubject.Client, hasActingPlayer: true);
        Assert.True(playerRead.Allowed && playerRead.OwnershipScoped);
        var anonymousWrite = AccessCheckEvaluator.CheckEntityWrite(inventory, AclSubject.Client, hasActingPlayer: false);
        // Write refusal uses the literal code acting_player_required, while the read refusal above
        // uses the evaluator's constant.
        Assert.Equal((false, "acting_player_required"), (anonymousWrite.Allowed, anonymousWrite.ReasonCode));

        // Server reads every row until it names an acting player; then the owner rule scopes it.
        Assert.False(AccessCheckEvaluator.CheckEntityRead(inventory, AclSubject.Server, false).OwnershipScoped);
        Assert.True(AccessCheckEvaluator.CheckEntityRead(inventory, AclSubject.Server, true).OwnershipScoped);
        // Backend writes naming a player are scoped to that player as well.
        Assert.True(AccessCheckEvaluator.CheckEntityWrite(inventory, AclSubject.Backend, true).OwnershipScoped);
    }

    [Fact]
    public void Omitted_flags_close_the_client_and_read_public_unscopes_owned_rows()
    {
        var closed = Entity();
        Assert.Equal("table_read_forbidden", AccessCheckEvaluator.CheckEntityRead(closed, AclSubject.Client, true).ReasonCode);
        Assert.Equal("table_write_forbidden", AccessCheckEvaluator.CheckEntityWrite(closed, AclSubject.Client, true).ReasonCode);
        // Omitted flags close only the client: the backend may write with no ACL and no acting
        // player.
        Assert.True(AccessCheckEvaluator.CheckEntityWrite(closed, AclSubject.Backend, false).Allowed);
        // An explicit Read false closes server reads even though server writes are open.
        var serverClosed = Entity(acl: new EntityAclDto(Server: new AclSubjectFlagsDto(Read: false, Write: true)));
        Assert.False(AccessCheckEvaluator.CheckEntityRead(serverClosed, AclSubject.Server, false).Allowed);

        // Owner given as "Player" with a capital still counts as player-owned; read set to public
        // lets an anonymous client read every row, and server reads stay unscoped even with a
        // player.
        var board = Entity(ownedBy: "Player", read: "public", acl: ClientOpen);
        var anonymous = AccessCheckEvaluator.CheckEntityRead(board, AclSubject.Client, false);
        Assert.True(anonymous.Allowed && !anonymous.OwnershipScoped);
        Assert.False(AccessCheckEvaluator.CheckEntityRead(board, AclSubject.Server, true).OwnershipScoped);
    }

    [Fact]
    public void Function_execute_checks_lifecycle_then_the_subject_bit_then_player_auth()
    {
        // Live function requiring player auth, executable by client and backend but not server;
        // the remaining arguments are empty because execution checks do not read them.
        var fn = new FunctionDto("fn_1", "match-score", "", "dotnet", "live", "player", new FunctionExecuteDto(Client: true, Server: false, Backend: true),
            0, 0, 0, null!, null!, false, "", [], [], [], null!, [], [], null!, null!, [], "");

        // A client without a player fails on player auth; with auth none the same client call is
        // allowed.
        Assert.Equal(AccessCheckEvaluator.PlayerAuthRequiredCode, AccessCheckEvaluator.CheckFunctionExecute(fn, AclSubject.Client, false).ReasonCode);
        Assert.True(AccessCheckEvaluator.CheckFunctionExecute(fn, AclSubject.Client, true).Allowed);
        Assert.True(AccessCheckEvaluator.CheckFunctionExecute(fn with { Auth = "none" }, AclSubject.Client, false).Allowed);
        Assert.Equal("function_execute_forbidden", AccessCheckEvaluator.CheckFunctionExecute(fn, AclSubject.Server, true).ReasonCode);
        // The backend may execute with no player, so the player-auth rule did not refuse this
        // subject.
        Assert.True(AccessCheckEvaluator.CheckFunctionExecute(fn, AclSubject.Backend, false).Allowed);
        var disabled = AccessCheckEvaluator.CheckFunctionExecute(fn with { Status = "disabled" }, AclSubject.Backend, true);
        // A disabled function is refused even for the backend with a player, and that refusal
        // carries no reason code.
        Assert.Equal((false, null), (disabled.Allowed, disabled.ReasonCode));
    }

    [Fact]
    public async Task Org_role_guard_lets_owners_and_admins_manage_and_fails_closed_otherwise()
    {
        // Roles are keyed by (org, user) pairs, giving one owner, one admin and one plain member
        // in org_1.
        var orgs = new FakeOrgStore { Roles = { [("org_1", "u_owner")] = "owner", [("org_1", "u_admin")] = "admin", [("org_1", "u_dev")] = "member" } };

        await OrgRoleGuard.RequireOwnerOrAdminAsync(orgs, "org_1", "u_admin", default);
        await OrgRoleGuard.RequireOwnerAsync(orgs, "org_1", "u_owner", default);
        // Admin satisfies RequireOwnerOrAdmin but not RequireOwner, which throws 403
        // owner_required.
        var ex = await Assert.ThrowsAsync<DomainException>(() => OrgRoleGuard.RequireOwnerAsync(orgs, "org_1", "u_admin", default));
        Assert.Equal((403, "owner_required"), (ex.Status, ex.Code));
        // A member, a user with no role and a null actor all throw, so any unknown case is
        // refused.
        foreach (var actor in new[] { "u_dev", "u_stranger", null })
            await Assert.ThrowsAsync<DomainException>(() => OrgRoleGuard.RequireOwnerOrAdminAsync(orgs, "org_1", actor, default));
    }

    [Fact]
    public void Member_access_gives_owners_every_project_and_members_only_visible_grants()
    {
        // The member has p1 granted twice and p2 granted but hidden, to test duplicates and
        // visibility together.
        var dev = new OrgMember { Role = "member", Projects = { new() { ProjectId = "p1", CanSee = true }, new() { ProjectId = "p2", CanSee = false }, new() { ProjectId = "p1", CanSee = true } } };
        var admin = new OrgMember { Role = "admin" };

        Assert.Equal("member", OrgMemberAccess.EffectiveRoleForProject(dev, "p1"));
        Assert.Null(OrgMemberAccess.EffectiveRoleForProject(dev, "p2"));
        Assert.Equal("admin", OrgMemberAccess.EffectiveRoleForProject(admin, "p2"));
        // The duplicate p1 collapses to one entry and the hidden p2 is left out.
        Assert.Equal(["p1"], OrgMemberAccess.VisibleProjectIds(dev));
        // An admin gets null rather than a list, matching the admin role they hold on any project;
        // a null member gets an empty list, not null.
        Assert.Null(OrgMemberAccess.VisibleProjectIds(admin));
        Assert.Empty(OrgMemberAccess.VisibleProjectIds(null)!);
    }
}
