namespace VelbeTec.Platform.Application.Analytics;

/// <summary>Ответ ingest-эндпоинта.</summary>
public sealed record IngestResultDto(int Accepted);

/// <summary>
/// Точка ряда. <paramref name="Previous"/> — значение предшествующего бакета; dashboard считает
/// через него Δ% — «20 секунд без прилагательных» §UX/States. Первая точка без Previous = «—».
/// </summary>
public sealed record TsPoint(DateTime BucketStart, double Value, double? Previous);

/// <summary>Временной ряд метрики — DAU / MAU / DAU/MAU% / графики в detail.</summary>
public sealed record TimeSeriesDto(string Granularity, IReadOnlyList<TsPoint> Points);

/// <summary>
/// Ряд по ДИНАМИЧЕСКОЙ категории — <paramref name="Group"/> стабильный ключ (графики/цвета),
/// <paramref name="Label"/> отображаемая подпись.
/// </summary>
public sealed record GroupSeriesDto(string Group, string Label, IReadOnlyList<TsPoint> Points);

/// <summary>Временной ряд, разложенный по категориям (ДИНАМИЧЕСКИМ — вернулось что-то, то и выводим).</summary>
public sealed record GroupedTimeSeriesDto(string Granularity, IReadOnlyList<GroupSeriesDto> Series);

/// <summary><see cref="Count"/> core-игроков и их доля <see cref="SharePct"/> в окне — «Только 9 из 34…» §UX/Empty.</summary>
public sealed record CorePlayersDto(int Count, double SharePct);

/// <summary>Метрика DAU/MAU — кривая DAU, кривая MAU, кривая DAU/MAU%, кривая удержания, CorePlayers.</summary>
public sealed record DauMauMetricDto(
	TimeSeriesDto Dau,
	TimeSeriesDto Mau,
	TimeSeriesDto DauOverMau,
	IReadOnlyList<double> RetentionCurve,
	CorePlayersDto CorePlayers);
