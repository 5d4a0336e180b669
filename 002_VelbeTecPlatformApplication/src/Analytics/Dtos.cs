namespace VelbeTec.Platform.Application.Analytics;

/// <summary>
/// Общий формат события.
/// </summary>
public sealed record AnalyticsEventDto(
    string EventId,
    DateTime EventTime,
    DateTime IngestedAt,
    string EventType,
    string Channel,
    IReadOnlyList<string> Tag,
    string StudioId,
    string Env,
    string Region,
    EventPublisherDto Publisher,
    string VelbetecId,
    string SessionId,
    string DevicePlatform,
    Dictionary<string, object> Payload,
    IReadOnlyList<string> RedactionsApplied);

/// <summary>
/// Источник события: модуль → конкретный инстанс → идентичность.
/// </summary>
public sealed record EventPublisherDto(
    string Module,
    string InstanceId,
    string IdentityId);

/// <summary>
/// Фильтры поиска событий.
/// </summary>
/// <param name="Limit">Размер страницы (по умолчанию 100).</param>
/// <param name="DevicePlatform">Платформа устройства.</param>
public sealed record EventsFilter(
    string? EventType,
    string? Channel,
    string? Module,
    string? VelbetecId,
    string? SessionId,
    DateTime? From,
    DateTime? To,
    string? Q,
    string? Tag,
    string? Cursor,
    int Limit = 100,
    string? DevicePlatform = null);

/// <summary>
/// Тип события (System — признак системного типа).
/// </summary>
public sealed record EventTypeDto(string Id, bool System);
