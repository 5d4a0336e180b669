using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;

namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>
/// The state authority's metric instruments. No metric name or tag value here is derived from a player
/// identifier or a record identifier, so cardinality stays bounded by the configured limits
/// (<c>MaxDirtyObjects</c>, the number of entities in the runtime, and the fixed outcome and reason sets).
/// </summary>
public static class StateAuthorityMetrics
{
    /// <summary>
    /// Listeners and exporters select instruments by this meter name, so renaming it stops
    /// collection wherever the old name is configured.
    /// </summary>
    public const string MeterName = "Velbetec.StateAuthority";

    /// <summary>
    /// These are the values of the reason tag on authority_renewals_missed. RecordMissed does not
    /// check its argument, so callers pass one of these to keep that tag at two values.
    /// </summary>
    public const string MissedError = "error";
    public const string MissedLost = "lost";

    /// <summary>
    /// These are the values of the outcome tag on authority_saves. RecordSaved passes its string
    /// through unchecked, so only these four keep the series bounded.
    /// </summary>
    public const string SaveApplied = "applied";
    public const string SaveCurrent = "current";
    public const string SaveRefused = "refused";
    public const string SaveFailed = "failed";

    /// <summary>
    /// The <c>kind</c> tag on the fenced-transaction and fence-conflict instruments: which fenced operation a
    /// transaction or a conflict belongs to, a bounded set like the other tags.
    /// </summary>
    public const string FencedSave = "save";
    public const string FencedBulkWrite = "bulk_write";
    public const string FencedBulkDelete = "bulk_delete";

    /// <summary>
    /// The <c>step</c> tag on <see cref="AcceptStepDuration"/>: the part of an accepted mutation's handling whose
    /// time it records. Environment admission checks whether the environment admits mutations; resolving the
    /// entity reads the entity definition and the singleton row id; loading reads the stored record on its first
    /// touch; validation checks fields and enums; the uniqueness step queries current holders of unique values.
    /// A slow accept whose step times sum to little is spending its latency in the authority itself, and one
    /// whose step dominates is spending it on the database.
    /// </summary>
    public const string StepEnv = "env";
    /// <summary>
    /// RecordAcceptStep takes the step as a plain string. Passing anything but these five constants
    /// widens the step tag beyond the set described above.
    /// </summary>
    public const string StepEntity = "entity";
    public const string StepLoad = "load";
    public const string StepValidate = "validate";
    public const string StepUnique = "unique";

    /// <summary>
    /// Static fields initialise in textual order, so the meter must stay declared above the
    /// instruments. Moved below them, every CreateHistogram and CreateCounter call would run on a
    /// null meter and fail the type initializer.
    /// </summary>
    public static readonly Meter Meter = new(MeterName);

    /// <summary>
    /// Seconds from when an ownership renewal was due to when it completed, tagged by domain. A delay
    /// approaching the owner validity means the owner is about to lose the authority, which is worth knowing
    /// long before it happens.
    /// </summary>
    public static readonly Histogram<double> RenewalDelay = Meter.CreateHistogram<double>(
        "authority_renewal_delay",
        unit: "s",
        description:
        "Seconds from when an ownership renewal was due to when it completed, tagged by domain. A delay approaching OwnerValidity means the owner is about to lose the authority.",
        advice: new InstrumentAdvice<double>
        {
            HistogramBucketBoundaries =
                [0.005, 0.01, 0.025, 0.05, 0.1, 0.25, 0.5, 1, 2.5, 5, 10, 20],
        });

    /// <summary>
    /// Renewals that did not extend the lease, tagged by domain and reason: <c>error</c> when the coordinator
    /// did not answer, <c>lost</c> when ownership has ended.
    /// </summary>
    public static readonly Counter<long> RenewalsMissed = Meter.CreateCounter<long>(
        "authority_renewals_missed",
        unit: "{renewal}",
        description:
        "Ownership renewals that did not extend the lease, tagged by domain and reason: error (the coordinator did not answer) or lost (ownership ended).");

    /// <summary>
    /// Rows the authority tried to save, tagged by domain and outcome. <c>applied</c> counts rows actually
    /// written; <c>failed</c> is a save that did not complete and will be retried.
    /// </summary>
    public static readonly Counter<long> Saves = Meter.CreateCounter<long>(
        "authority_saves",
        unit: "{row}",
        description:
        "Rows the authority tried to save to the database, tagged by domain and outcome: applied (written), current (the database already held that revision), refused (the database refused the state) or failed (the save did not complete and will be retried).");

    /// <summary>
    /// Seconds one save transaction took, from opening it to its commit, tagged by domain.
    /// </summary>
    public static readonly Histogram<double> SaveDuration = Meter.CreateHistogram<double>(
        "authority_save_duration",
        unit: "s",
        description: "Seconds one save transaction took, from opening it to its commit, tagged by domain.",
        advice: new InstrumentAdvice<double> { HistogramBucketBoundaries = [0.001, 0.0025, 0.005, 0.01, 0.025, 0.05, 0.1, 0.25, 0.5, 1, 2.5, 5] });

    /// <summary>
    /// Rows one save transaction carried, tagged by domain.
    /// </summary>
    public static readonly Histogram<long> SaveRows = Meter.CreateHistogram<long>(
        "authority_save_rows",
        unit: "{row}",
        description: "Rows one save transaction carried, tagged by domain.",
        advice: new InstrumentAdvice<long> { HistogramBucketBoundaries = [1, 2, 5, 10, 25, 50, 100, 250] });

    /// <summary>
    /// Seconds one fenced operation's transaction took, from opening it to its commit or failure and retries
    /// included, tagged by domain and kind. Fenced transactions run one at a time, so an operation that
    /// holds the fence long delays every save and bulk operation queued behind it.
    /// </summary>
    public static readonly Histogram<double> FencedTransactionDuration = Meter.CreateHistogram<double>(
        "authority_fenced_transaction_duration",
        unit: "s",
        description:
        "Seconds one fenced transaction took, from opening it to its commit or failure, retries included, tagged by domain and kind: save, bulk_write or bulk_delete. Fenced transactions run one at a time, so a long one delays every save and bulk operation behind it.",
        advice: new InstrumentAdvice<double>
        {
            HistogramBucketBoundaries =
                [0.005, 0.01, 0.025, 0.05, 0.1, 0.25, 0.5, 1, 2.5, 5, 10, 20],
        });

    /// <summary>
    /// Write conflicts a fenced transaction met on the fence record, tagged by domain and kind. Fenced
    /// transactions of one process run one at a time, so a conflict means another process, or a transaction
    /// whose abort never reached the database, holds the record.
    /// </summary>
    public static readonly Counter<long> FenceConflicts = Meter.CreateCounter<long>(
        "authority_fence_conflicts",
        unit: "{conflict}",
        description:
        "Write conflicts a fenced transaction met on the fence record, tagged by domain and kind: save, bulk_write or bulk_delete. Fenced transactions of one process run one at a time, so a conflict means another process or a transaction whose abort never reached the database holds the record.");

    /// <summary>
    /// Seconds the authority took to answer one single-record mutation, from receiving it to returning its
    /// result, tagged by domain and outcome. Saving the change happens after the answer and is not part of
    /// this time.
    /// </summary>
    public static readonly Histogram<double> AcceptDuration = Meter.CreateHistogram<double>(
        "authority_accept_duration",
        unit: "s",
        description:
        "Seconds the authority took to answer one single-record mutation, from receiving it to returning its result, tagged by domain and outcome: accepted, pending or rejected. Saving the change happens after the answer and is not part of this time.",
        advice: new InstrumentAdvice<double>
        {
            HistogramBucketBoundaries =
                [0.0005, 0.001, 0.0025, 0.005, 0.01, 0.025, 0.05, 0.1, 0.25, 0.5, 1, 2.5],
        });

    /// <summary>
    /// Seconds one step of answering a single-record mutation took, tagged by domain and step, so the time handed
    /// to the client is attributable. The step set is <see cref="StepEnv"/>, <see cref="StepEntity"/>,
    /// <see cref="StepLoad"/>, <see cref="StepValidate"/> and <see cref="StepUnique"/>: the same work that
    /// <see cref="AcceptDuration"/> times in total, split the way it is done. Buckets start lower than
    /// <see cref="AcceptDuration"/>'s because one step's share of an accept is usually a fraction of it.
    /// </summary>
    public static readonly Histogram<double> AcceptStepDuration = Meter.CreateHistogram<double>(
        "authority_accept_step_duration",
        unit: "s",
        description:
        "Seconds one step of answering a single-record mutation took, tagged by domain and step: env (whether the environment admits mutations), entity (the entity definition and the singleton row id), load (the stored record, on its first touch), validate (field and enum checks) or unique (current holders of a unique value). These are the steps that may read the database; authority_accept_duration minus their sum is time spent in the authority itself.",
        advice: new InstrumentAdvice<double>
        {
            HistogramBucketBoundaries =
                [0.0001, 0.0005, 0.001, 0.0025, 0.005, 0.01, 0.025, 0.05, 0.1, 0.25, 0.5, 1],
        });

    /// <summary>Seconds one single-record mutation took to answer, tagged by domain and outcome.</summary>
    public static void RecordAccept(string domain, AuthorityOutcome outcome, TimeSpan duration)
    {
        // A negative duration is recorded as 0 rather than as a negative latency. Every duration
        // recorder below applies the same clamp.
        var seconds = Math.Max(0, duration.TotalSeconds);
        var tags = new KeyValuePair<string, object?>("domain", domain);
        // Every outcome other than Accepted and Pending, including a value outside the enum, is
        // tagged "rejected". The outcome tag therefore never holds more than three values.
        AcceptDuration.Record(
            seconds,
            tags,
            new KeyValuePair<string, object?>(
                "outcome",
                outcome switch
                {
                    AuthorityOutcome.Accepted => "accepted",
                    AuthorityOutcome.Pending => "pending",
                    _ => "rejected",
                }));
    }

    /// <summary>Seconds one step of an accept took; the step name is one of the <c>Step*</c> constants.</summary>
    public static void RecordAcceptStep(string domain, string step, TimeSpan duration) =>
        AcceptStepDuration.Record(
            Math.Max(0, duration.TotalSeconds),
            new KeyValuePair<string, object?>("domain", domain),
            new KeyValuePair<string, object?>("step", step));

    /// <summary>Seconds one fenced operation's transaction took; the kind is one of the <c>Fenced*</c> constants.</summary>
    public static void RecordFenced(string domain, string kind, TimeSpan duration) =>
        FencedTransactionDuration.Record(
            Math.Max(0, duration.TotalSeconds),
            new KeyValuePair<string, object?>("domain", domain),
            new KeyValuePair<string, object?>("kind", kind));

    /// <summary>A write conflict a fenced transaction met; the kind is one of the <c>Fenced*</c> constants.</summary>
    public static void RecordFenceConflict(string domain, string kind) =>
        FenceConflicts.Add(
            1,
            new KeyValuePair<string, object?>("domain", domain),
            new KeyValuePair<string, object?>("kind", kind));

    /// <summary>
    /// This is called once per save transaction, and the duration and row count share the domain
    /// tag. RecordSaved, by contrast, counts rows per outcome. Rows are not clamped: a 0 lands in
    /// the first bucket, up to 1, together with 1.
    /// </summary>
    public static void RecordSave(string domain, TimeSpan duration, int rows)
    {
        var tags = new KeyValuePair<string, object?>("domain", domain);
        SaveDuration.Record(Math.Max(0, duration.TotalSeconds), tags);
        SaveRows.Record(rows, tags);
    }

    /// <summary>
    /// Adds rows to the counter under a single outcome, one row unless told otherwise. A
    /// transaction whose rows ended with different outcomes needs one call per outcome.
    /// </summary>
    public static void RecordSaved(string domain, string outcome, int rows = 1) =>
        Saves.Add(
            rows,
            new KeyValuePair<string, object?>("domain", domain),
            new KeyValuePair<string, object?>("outcome", outcome));

    /// <summary>
    /// The delay is measured from when the renewal was due. A renewal that finished before its due
    /// time records 0, not a negative value.
    /// </summary>
    public static void RecordRenewal(string domain, TimeSpan delay) =>
        RenewalDelay.Record(
            Math.Max(0, delay.TotalSeconds),
            new KeyValuePair<string, object?>("domain", domain));

    /// <summary>
    /// The reason should be MissedError or MissedLost, and each call counts one missed renewal.
    /// </summary>
    public static void RecordMissed(string domain, string reason) =>
        RenewalsMissed.Add(
            1,
            new KeyValuePair<string, object?>("domain", domain),
            new KeyValuePair<string, object?>("reason", reason));
}
