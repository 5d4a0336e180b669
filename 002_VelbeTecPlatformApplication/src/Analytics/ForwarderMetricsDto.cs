/*
 * Forwarder metrics record; the attribute makes System.Text.Json read and write Spark24h under the
 * JSON name "spark_24h".
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Analytics;

public sealed record ForwarderMetricsDto(long Sent, long Failed, int DlqDepth, int P95LatencyMs, [property: JsonPropertyName("spark_24h")] IReadOnlyList<int> Spark24h);
