namespace VelbeTec.Platform.Application.Records;

using VelbeTec.Platform.Application.Common;

/// <summary>
/// Запись истории записи.
/// </summary>
public sealed record RecordHistoryEntryDto(
    DateTime At,
    UserRefDto Actor,
    string Op,
    IReadOnlyList<RecordHistoryDiffDto> Diff);

/// <summary>
/// Одно поле, изменившееся в этой итерации истории. Для первой записи
/// `Before` может быть null.
/// </summary>
public sealed record RecordHistoryDiffDto(string Field, object? Before, object? After);
