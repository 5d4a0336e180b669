namespace VelbeTec.Platform.Application.Functions;

/// <summary>
/// One dead-letter queue event: its id, when it was dead-lettered, a summary, the number of
/// attempts and the last error.
/// </summary>
public sealed record DlqEventDto(
    string Id,
    DateTime When,
    string Summary,
    int Attempts,
    string LastError);
