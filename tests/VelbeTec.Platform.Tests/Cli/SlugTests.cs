/*
 * Regenerates the org or project slug through the CLI and reads config.json through Slug before
 * and after. A mismatched --confirmation must leave the stored slug unchanged, while a matching
 * one must change it on the server and rewrite the session file, after which an ordinary call
 * still works.
 */
using System.Text.Json.Nodes;

namespace VelbeTec.Platform.Tests.Cli;

/// <summary>C3: org and project slugs regenerated; the session follows them and keeps working.</summary>
[Collection(StandInCollection.Name)]
public class SlugTests(StandIn api)
{
    [Theory]
    [InlineData("org:regenerate-slug", "orgSlug")]
    [InlineData("project:regenerate-slug", "projectSlug")]
    public async Task Regenerate_slug_moves_the_session_and_refuses_a_wrong_confirmation(string command, string field)
    {
        var dir = await api.LoginAsync();
        var slug = Slug(dir, field);

        // The confirmation is the current slug with -typo appended, so it differs only by a
        // suffix.
        var wrong = await StandIn.JsonAsync(dir, command, "--confirmation", slug + "-typo");
        Assert.Equal(1, wrong.Exit);
        Assert.Contains("confirmation_mismatch", wrong.Err);
        Assert.Equal(slug, Slug(dir, field));

        var run = await StandIn.JsonAsync(dir, command, "--confirmation", slug);
        Assert.True(run.Exit == 0, run.Err);
        Assert.Equal(slug, run.Json!.Value.GetProperty("old_slug").GetString());
        var fresh = run.Json!.Value.GetProperty("new_slug").GetString();
        Assert.NotEqual(slug, fresh);
        Assert.Equal(fresh, Slug(dir, field));

        // An ordinary call after the change shows the session still works under the new slug.
        Assert.Equal(0, (await StandIn.JsonAsync(dir, "secrets", "list")).Exit);
    }

    private static string Slug(string dir, string field)
        => JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "config.json")))![field]!.GetValue<string>();
}
