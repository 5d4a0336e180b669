/*
 * Describes a soft-deletable storefront in a project environment, starting in the draft status. It
 * holds its items in positions, an Audience, a Schedule, optional stats for the last 30 days, and
 * a pending change kind with a time after which that change commits.
 */
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Storefronts;

public class Storefront : SoftDeletableEntity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Status { get; set; } = "draft";
    public ICollection<StorefrontItem> Items { get; set; } = new List<StorefrontItem>();
    public Audience Audience { get; set; } = new();
    public Schedule Schedule { get; set; } = new();
    /// <summary>
    /// Null when no stats are attached.
    /// </summary>
    public StorefrontStats? Stats30d { get; set; }
    public string? PendingKind { get; set; }
    public DateTime? PendingCommitAfter { get; set; }
}

/// <summary>
/// Links one item to a storefront by id. Position holds the item's place in order.
/// </summary>
public class StorefrontItem : Entity
{
    public string StorefrontId { get; set; } = string.Empty;
    public string ItemId { get; set; } = string.Empty;
    public int Position { get; set; }
}

/// <summary>
/// The default mode is always_on, with no start or end time and the UTC timezone.
/// </summary>
public class Schedule
{
    public string Mode { get; set; } = "always_on";
    public DateTime? StartAt { get; set; }
    public DateTime? EndAt { get; set; }
    public string Timezone { get; set; } = "UTC";
}

/// <summary>
/// Revenue is kept as decimal US dollars, and the trend fields are percentages. The breakdowns list
/// revenue by platform and by item, and Sparkline holds integer points.
/// </summary>
public class StorefrontStats
{
    public decimal RevenueUsd { get; set; }
    public int Impressions { get; set; }
    public int Conversions { get; set; }
    public decimal RevenueTrendPct { get; set; }
    public decimal ImpressionsTrendPct { get; set; }
    public decimal ConvTrendPct { get; set; }
    public List<PlatformRevenue> ByPlatform { get; set; } = new();
    public List<ItemRevenue> ByItem { get; set; } = new();
    public List<int> Sparkline { get; set; } = new();
}

public class PlatformRevenue
{
    public string Platform { get; set; } = string.Empty;
    public decimal RevenueUsd { get; set; }
}

public class ItemRevenue
{
    public string ItemId { get; set; } = string.Empty;
    public decimal RevenueUsd { get; set; }
}
