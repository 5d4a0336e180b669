namespace VelbeTec.Platform.Domain.Analytics;

using VelbeTec.Platform.Domain.Common;

/// <summary>One ingested analytics event (env-scoped); <c>Id</c> is the event id.</summary>
public class AnalyticsEvent : Entity
{
}
