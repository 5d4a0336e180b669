namespace VelbeTec.Platform.Application.Abstractions;

/// <summary>One record row as the records surface returns it: its id and its field values.</summary>
public sealed record RecordDto;

/// <summary>The inclusion parts of one record, keyed by inclusion field, each in position order.</summary>
public sealed record RecordIncludesDto;

/// <summary>The one row of a singleton table; <c>Id</c> is null and <c>Data</c> empty while it is unset.</summary>
public sealed record SingletonRecordDto;
