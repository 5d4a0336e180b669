using System.Text;

namespace VelbeTec.Platform.Application.Auth;

// Browser handoff out of the console for the `velbetec` CLI:
// `velbetec login` opens the console's /auth/cli?state=..&pkce=..,
// the user signs in, and the console POSTs this payload to the CLI's
// loopback callback.
public sealed record CliSessionDto(
    string OrgId,
    string OrgSlug,
    string OrgName,
    string ProjectId,
    string ProjectSlug,
    string ProjectName,
    string Env,
    string AccessToken,
    int ExpiresIn,
    string RefreshToken,
    DateTime IssuedAt)
{
    // Tokens are masked so they never end up in logs via ToString().
    private bool PrintMembers(StringBuilder builder)
    {
        // This replaces the record's default member list, so a property added to the record is
        // left out of ToString unless it is appended here.
        builder.Append("OrgId = ").Append(OrgId);
        builder.Append(", OrgSlug = ").Append(OrgSlug);
        builder.Append(", OrgName = ").Append(OrgName);
        builder.Append(", ProjectId = ").Append(ProjectId);
        builder.Append(", ProjectSlug = ").Append(ProjectSlug);
        builder.Append(", ProjectName = ").Append(ProjectName);
        builder.Append(", Env = ").Append(Env);
        // Null or empty tokens print as they are, so a missing token stays visible; any other
        // value prints as ***.
        builder.Append(", AccessToken = ").Append(string.IsNullOrEmpty(AccessToken) ? AccessToken : "***");
        builder.Append(", ExpiresIn = ").Append(ExpiresIn.ToString());
        builder.Append(", RefreshToken = ").Append(string.IsNullOrEmpty(RefreshToken) ? RefreshToken : "***");
        builder.Append(", IssuedAt = ").Append(IssuedAt.ToString());
        return true;
    }
}
