/*
 * Exercises the keys command group against the shared StandIn fixture: an sk key is created, used
 * for a fresh login, revoked and restored, then rotated, and a pk key is shown to be refused at
 * login. LoginAsync logs in from a new temp config dir each time, so its exit code depends only on
 * the key given and never disturbs the session that created the keys.
 */
namespace VelbeTec.Platform.Tests.Cli;

/// <summary>C15: API keys created, used to log in, revoked and restored, rotated.</summary>
[Collection(StandInCollection.Name)]
public class KeysTests(StandIn api)
{
    [Fact]
    public async Task Create_login_revoke_undo_rotate()
    {
        var dir = await api.LoginAsync();
        var created = (await StandIn.JsonAsync(dir, "keys", "create", "--name", "ci-keys", "--kind", "sk")).Json!.Value;
        var (id, secret) = (created.GetProperty("id").GetString()!, created.GetProperty("secret").GetString()!);
        Assert.StartsWith("sk_", secret);
        // The new secret logs in on its own, proving it is usable right after creation.
        Assert.Equal(0, await LoginAsync(secret));

        var list = await CliRun.RunAsync(dir, null, "keys", "list", "--json");
        Assert.Contains(id, list.Out);
        // The listing identifies the key by id but must never echo its secret.
        Assert.DoesNotContain(secret, list.Out);

        // Revoking does not take effect at once: the key is pending_revoke, which undo-revoke
        // turns back to active.
        Assert.Equal("pending_revoke", (await StandIn.JsonAsync(dir, "keys", "revoke", id, "--yes")).Json!.Value.GetProperty("status").GetString());
        Assert.Equal("active", (await StandIn.JsonAsync(dir, "keys", "undo-revoke", id, "--yes")).Json!.Value.GetProperty("status").GetString());

        var rotated = (await StandIn.JsonAsync(dir, "keys", "rotate", id, "--yes")).Json!.Value.GetProperty("secret").GetString()!;
        Assert.NotEqual(secret, rotated);
        // After rotation the old secret gets exit 2, the same code a wrong key gets, while the new
        // one logs in.
        Assert.Equal(2, await LoginAsync(secret));
        Assert.Equal(0, await LoginAsync(rotated));
    }

    [Fact]
    public async Task A_client_key_cannot_log_in()
    {
        var dir = await api.LoginAsync();
        var pk = (await StandIn.JsonAsync(dir, "keys", "create", "--name", "web", "--kind", "pk")).Json!.Value.GetProperty("secret").GetString()!;
        Assert.StartsWith("pk_", pk);
        Assert.Equal(2, await LoginAsync(pk));
    }

    /// <summary>Without --yes and with no terminal to ask on, rotate is refused before any call, as revoke is.</summary>
    [Fact]
    public async Task Rotate_without_yes_and_no_terminal_is_refused()
    {
        var run = await CliRun.RunAsync(await api.LoginAsync(), null, "keys", "rotate", "key_x");
        Assert.Equal(1, run.Exit);
        // The key id key_x need not exist, because the refusal comes first; the code is read from
        // stderr as no --json is passed.
        Assert.Contains("prompt_unavailable", run.Err);
    }

    private async Task<int> LoginAsync(string key)
        => (await CliRun.RunAsync(CliRun.TempDir(), null, "login", "--platform", api.Url, key)).Exit;
}
