/*
 * Pins the URL and naming rules: the webhook and redirect checks, the hashed service names and
 * tagged URLs, and slug shaping. Each rule is a static call on string input, so every case states
 * its own expected output.
 */
using VelbeTec.Platform.Application.Auth;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Notifications;
using VelbeTec.Platform.Application.PlatformRuntime;
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Tests.Library;

/// <summary>L13: URL and naming policies.</summary>
public class NamingPolicyTests
{
    [Fact]
    public void Slack_policy_stores_the_trimmed_hook_url_and_gives_each_refusal_its_reason()
    {
        // Validate returns the trimmed URL, so the stored value loses the surrounding spaces and
        // the newline.
        Assert.Equal("https://hooks.slack.com/services/T1/B2/x", SlackWebhookUrlPolicy.Validate("  https://hooks.slack.com/services/T1/B2/x\n"));

        // Each refusal carries exactly one message under the url key. Plain http and an overlong
        // URL fail the shape rule, and user info fails the credentials rule. A private address or
        // an internal name fails routability. A host that only starts with the allowed host, or
        // only mentions it in the path, fails the host rule.
        string Reason(string url) => Assert.Single(Assert.Throws<DomainException>(() => SlackWebhookUrlPolicy.Validate(url)).Errors!["url"]);
        Assert.Equal(SlackWebhookUrlPolicy.ShapeRejection, Reason("http://hooks.slack.com/services/x"));
        Assert.Equal(SlackWebhookUrlPolicy.ShapeRejection, Reason("https://hooks.slack.com/" + new string('a', 2000)));
        Assert.Equal(SlackWebhookUrlPolicy.CredentialsRejection, Reason("https://u:p@hooks.slack.com/services/x"));
        Assert.Equal(SlackWebhookUrlPolicy.NonRoutableRejection, Reason("https://10.0.0.7/services/x"));
        Assert.Equal(SlackWebhookUrlPolicy.NonRoutableRejection, Reason("https://hooks.internal/services/x"));
        Assert.Equal(SlackWebhookUrlPolicy.HostRejection, Reason("https://hooks.slack.com.example.org/services/x"));
        Assert.Equal(SlackWebhookUrlPolicy.HostRejection, Reason("https://example.org/hooks.slack.com"));
        Assert.False(SlackWebhookUrlPolicy.IsAllowed(null));
    }

    [Fact]
    public void Mcp_redirects_allow_only_the_claude_callback_and_http_loopback()
    {
        // Only the exact https callback, or http loopback on an IP literal, passes. A trailing
        // slash, plain http for the callback, localhost by name, other hosts and relative paths
        // are all refused.
        Assert.True(McpRedirectUriPolicy.IsAllowed("https://claude.ai/api/mcp/auth_callback"));
        Assert.True(McpRedirectUriPolicy.IsAllowed("http://127.0.0.1:53682/cb"));
        Assert.True(McpRedirectUriPolicy.IsAllowed("http://[::1]:8080/"));
        Assert.False(McpRedirectUriPolicy.IsAllowed("https://claude.ai/api/mcp/auth_callback/"));
        Assert.False(McpRedirectUriPolicy.IsAllowed("http://claude.ai/api/mcp/auth_callback"));
        Assert.False(McpRedirectUriPolicy.IsAllowed("https://localhost/cb"));
        Assert.False(McpRedirectUriPolicy.IsAllowed("http://evil.example/cb"));
        Assert.False(McpRedirectUriPolicy.IsAllowed("/api/mcp/auth_callback"));
    }

    [Fact]
    public void Cloud_run_names_are_salted_by_env_and_fall_back_to_the_legacy_wire()
    {
        // Service names are built from org, project, env and function. They are stable across
        // calls, differ per env, and differ from the name built without env, with 20 characters
        // from a-z and 2-7 after psf-.
        var name = CloudRunNaming.ServiceName("org_1", "prj_1", "prod", "match-score");
        Assert.Matches("^psf-[a-z2-7]{20}$", name);
        Assert.Equal(name, CloudRunNaming.ServiceName("org_1", "prj_1", "prod", "match-score"));
        Assert.NotEqual(name, CloudRunNaming.ServiceName("org_1", "prj_1", "dev", "match-score"));
        Assert.NotEqual(name, CloudRunNaming.PreEnvServiceName("org_1", "prj_1", "match-score"));

        // For keeps a stored name. Only when that name is blank does it build the older
        // double-hyphen form from the org, project and function slugs.
        Assert.Equal(name, CloudRunNaming.For(name, "acme", "game", "match-score"));
        Assert.Equal("acme--game--match-score", CloudRunNaming.For(" ", "acme", "game", "match-score"));
        // WithTag prefixes the host with the tag and three hyphens for https URLs and leaves http
        // URLs unchanged.
        Assert.Equal("https://v2---psf-x.a.run.app", CloudRunNaming.WithTag("https://psf-x.a.run.app", "v2"));
        Assert.Equal("http://psf-x.local", CloudRunNaming.WithTag("http://psf-x.local", "v2"));
    }

    [Fact]
    public void Slugs_sanitize_cap_prefix_and_strip_the_random_suffix()
    {
        // Base lowercases and turns runs of other characters into one hyphen, with no hyphen at
        // either end. ProjectBase puts p- in front of a leading digit and falls back to p when
        // nothing else is left.
        Assert.Equal("my-game", Slugs.Base("  My  Game!! "));
        Assert.Equal(new string('a', 39), Slugs.Base(new string('a', 39) + "-bbbbbbbb"));
        Assert.Equal("p-42abc", Slugs.ProjectBase("42abc"));
        Assert.Equal("p", Slugs.ProjectBase("!!!"));
        Assert.True(Slugs.ProjectBase("9" + new string('x', 50)).Length <= Slugs.ProjectMaxBaseLength);

        var suffix = Slugs.RandomSuffix();
        Assert.Matches($"^[{Slugs.CrockfordLower}]{{5}}$", suffix);
        // Only a trailing suffix in the lowercase alphabet is stripped, so an uppercase one stays.
        Assert.Equal("my-game", Slugs.StripTrailingSuffix("my-game-" + suffix));
        Assert.Equal("my-game-A3F7Z", Slugs.StripTrailingSuffix("my-game-A3F7Z"));
    }
}
