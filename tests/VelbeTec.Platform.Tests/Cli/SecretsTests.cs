/*
 * Checks the secrets command group against the StandIn fixture: values arrive on stdin, the first
 * set of a name reports created and a later one rotated, the listing shows which functions use a
 * secret but no value, and delete is refused while a declared function names it. Action asserts
 * success before reading the action field.
 */
namespace VelbeTec.Platform.Tests.Cli;

/// <summary>C16: function secrets set from stdin (create, then rotate), listed without values, deleted once no function declares them.</summary>
[Collection(StandInCollection.Name)]
public class SecretsTests(StandIn api)
{
    [Fact]
    public async Task Set_rotate_list_and_delete_refused_while_declared()
    {
        var dir = await api.LoginAsync();
        // Both values are accepted whether or not stdin ends with a newline.
        Assert.Equal("created", Action(await CliRun.RunAsync(dir, "first-value\n", "secrets", "set", "PAYMENT_TOKEN", "--json")));
        Assert.Equal("rotated", Action(await CliRun.RunAsync(dir, "second-value", "secrets", "set", "PAYMENT_TOKEN", "--json")));

        var declare = await StandIn.JsonAsync(dir, "fn", "declare", "payments", "--kind", "cloud_function", "--runtime", "dotnet10", "--secret", "PAYMENT_TOKEN");
        Assert.True(declare.Exit == 0, declare.Err);
        var list = await CliRun.RunAsync(dir, null, "secrets", "list", "--json");
        // Checking the whole output text is stricter than checking one row: no field or value
        // named value may appear anywhere.
        Assert.DoesNotContain("value", list.Out);
        var row = list.Json!.Value.EnumerateArray().Single(s => s.GetProperty("name").GetString() == "PAYMENT_TOKEN");
        Assert.Equal("payments", row.GetProperty("in_use_by")[0].GetString());

        var refused = await StandIn.JsonAsync(dir, "secrets", "delete", "PAYMENT_TOKEN");
        Assert.Equal(1, refused.Exit);
        Assert.Contains("secret_in_use", refused.Err);

        // Deleting the only function that declares the secret is what lets the second delete
        // succeed.
        Assert.Equal(0, (await StandIn.JsonAsync(dir, "fn", "delete", "--slug", "payments", "--yes")).Exit);
        var deleted = await StandIn.JsonAsync(dir, "secrets", "delete", "PAYMENT_TOKEN");
        Assert.True(deleted.Json!.Value.GetProperty("deleted").GetBoolean());
    }

    [Fact]
    public async Task An_empty_value_is_refused()
    {
        // Stdin holding only a newline counts as empty and is refused.
        var run = await CliRun.RunAsync(await api.LoginAsync(), "\n", "secrets", "set", "EMPTY_ONE", "--json");
        Assert.Equal(1, run.Exit);
        Assert.Contains("empty_secret_value", run.Err);
    }

    private static string? Action(CliRun.Result run)
    {
        Assert.True(run.Exit == 0, run.Err);
        return run.Json!.Value.GetProperty("action").GetString();
    }
}
