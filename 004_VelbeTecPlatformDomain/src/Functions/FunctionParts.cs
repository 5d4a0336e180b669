namespace VelbeTec.Platform.Domain.Functions;

/// <summary>A secret the function declares, and whether it is set.</summary>
public class SecretBinding
{
    public string Name { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
}

/// <summary>An environment variable of the function: manifest value, or an operator's override.</summary>
public class EnvVar
{
    public string Name { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
}

/// <summary>An alert rule on the function and whether it is firing.</summary>
public class AlertRule
{
    public string Id { get; set; } = string.Empty;
    public string Condition { get; set; } = string.Empty;
    public string Channel { get; set; } = string.Empty;
    public bool Enabled { get; set; }
    public bool Firing { get; set; }
}

/// <summary>One deployed version of the function.</summary>
public class VersionRef
{
    public string DeployId { get; set; } = string.Empty;
    public string Sha { get; set; } = string.Empty;
    public DateTime DeployedAt { get; set; }
    public string DeployedBy { get; set; } = string.Empty;
    public string CommitMessage { get; set; } = string.Empty;
}
