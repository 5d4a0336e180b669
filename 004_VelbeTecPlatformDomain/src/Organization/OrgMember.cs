namespace VelbeTec.Platform.Domain.Organization;

/// <summary>A user's membership in an org: its role ("owner", "admin" or "member") and per-project grants.</summary>
public class OrgMember
{
    public string Role { get; set; } = "member";
    public List<OrgMemberProject> Projects { get; set; } = [];
}
