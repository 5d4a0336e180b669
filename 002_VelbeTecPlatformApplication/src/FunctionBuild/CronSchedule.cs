using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VelbeTec.Platform.Application.FunctionBuild;

/// <summary>
/// Standard five-field cron schedule (<c>minute hour day-of-month month day-of-week</c>) with
/// optional <c>* /step</c> and <c>a-b/step</c> parts, <c>,</c> lists, and English month / day
/// names -- shared by the schedule controller's validation and the scheduler's firing logic, so
/// a schedule that validates is exactly the schedule that runs. No seconds field (minute is the
/// finest granularity), no <c>@yearly</c> macros, no L/W/# extensions.
/// </summary>
public sealed class CronSchedule
{
    private const int MinuteMin = 0, MinuteMax = 59;
    private const int HourMin = 0, HourMax = 23;
    private const int DomMin = 1, DomMax = 31;
    private const int MonthMin = 1, MonthMax = 12;
    private const int DowMin = 0, DowMax = 6; // Sunday-based; 7 is accepted as an alias for Sunday.
    private const int HorizonYears = 5;       // next-occurrence search bound (leap-day schedules)

    private readonly bool[] _minutes;
    private readonly bool[] _hours;
    private readonly bool[] _daysOfMonth;    // index 0..30 = day 1..31
    private readonly bool[] _months;         // index 0..11 = month 1..12
    private readonly bool[] _daysOfWeek;     // index 0..6 = Sunday..Saturday
    private readonly bool _domRestricted;
    private readonly bool _dowRestricted;

    public string Expression { get; }

    private CronSchedule(string expression,
        bool[] minutes, bool[] hours, bool[] daysOfMonth, bool[] months, bool[] daysOfWeek,
        bool domRestricted, bool dowRestricted)
    {
        Expression = expression;
        _minutes = minutes;
        _hours = hours;
        _daysOfMonth = daysOfMonth;
        _months = months;
        _daysOfWeek = daysOfWeek;
        _domRestricted = domRestricted;
        _dowRestricted = dowRestricted;
    }

    public static bool TryParse(string expression, out CronSchedule schedule, out string error)
    {
        schedule = null;
        error = null;
        if (string.IsNullOrWhiteSpace(expression))
        { error = "cron expression is empty"; return false; }

        // Only spaces separate fields, and runs of spaces count as one. Leading and trailing
        // whitespace is trimmed first.
        var fields = expression.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (fields.Length != 5)
        {
            error = $"cron must have exactly 5 fields (minute hour day-of-month month day-of-week); got {fields.Length}";
            return false;
        }

        // Each failure message is prefixed with the field name by Fail, e.g. "minute: invalid step
        // 'x'".
        if (!TryField(fields[0], MinuteMin, MinuteMax, null, out var minutes, out error)) return Fail("minute", ref error);
        if (!TryField(fields[1], HourMin, HourMax, null, out var hours, out error)) return Fail("hour", ref error);
        if (!TryField(fields[2], DomMin, DomMax, null, out var doms, out error)) return Fail("day-of-month", ref error);
        if (!TryField(fields[3], MonthMin, MonthMax, MonthNames, out var months, out error)) return Fail("month", ref error);
        // The upper bound is DowMax + 1 so that 7 parses. The resulting set has eight slots, and
        // the loop below folds them into seven.
        if (!TryField(fields[4], DowMin, DowMax + 1, DayNames, out var dows7, out error)) return Fail("day-of-week", ref error);

        // day-of-week 7 is an alias for Sunday: fold it onto slot 0.
        var dows = new bool[DowMax + 1];
        for (var i = DowMin; i <= DowMax + 1; i++)
        {
            if (!dows7[i]) continue;
            dows[i == DowMax + 1 ? DowMin : i] = true;
        }

        // Expression keeps the trimmed text. Inner spacing is kept exactly as given.
        schedule = new CronSchedule(expression.Trim(),
            minutes, hours, doms, months, dows,
            domRestricted: !IsWildcard(fields[2]),
            dowRestricted: !IsWildcard(fields[4]));
        return true;
    }

    /// <summary>
    /// The first moment strictly after <paramref name="fromUtc"/> at which the schedule fires,
    /// evaluated against <paramref name="tz"/>'s wall clock; minutes inside a DST spring-forward
    /// gap never fire. Returns null when the schedule has no occurrence within
    /// <see cref="HorizonYears"/> years.
    /// </summary>
    public DateTime? GetNextOccurrence(DateTime fromUtc, TimeZoneInfo tz)
    {
        var from = DateTime.SpecifyKind(fromUtc, DateTimeKind.Utc);
        var local = TimeZoneInfo.ConvertTimeFromUtc(from, tz);
        // Seconds are dropped and one minute is added, so the search starts strictly after
        // fromUtc. For example, a local time of 10:15:30 starts the search at 10:16.
        var cursor = new DateTime(local.Year, local.Month, local.Day, local.Hour, local.Minute, 0, DateTimeKind.Unspecified).AddMinutes(1);
        // An unreachable date, such as only the 30th of February, runs the whole horizon and then
        // yields null.
        var horizon = cursor.AddYears(HorizonYears);
        for (; cursor < horizon; cursor = cursor.AddMinutes(1))
        {
            if (!_months[cursor.Month - 1])
            {
                // No minute of a wrong month qualifies: jump to the first minute of the next month.
                cursor = JumpToNextMonth(cursor);
                continue;
            }
            if (!DayMatches(cursor))
            {
                // Setting the cursor to 23:59 of the same day lets the loop's AddMinutes(1) land
                // on 00:00 of the next day.
                cursor = cursor.Date.AddDays(1).AddMinutes(-1); // skip the rest of this day
                continue;
            }
            if (!_hours[cursor.Hour])
            {
                // The cursor becomes hh:59 of the current hour, so the increment lands on the next
                // full hour.
                cursor = cursor.Date.AddHours(cursor.Hour + 1).AddMinutes(-1); // skip the rest of this hour
                continue;
            }
            if (!_minutes[cursor.Minute]) continue;
            if (tz.IsInvalidTime(cursor)) continue; // DST spring-forward gap: this minute never exists
            var candidate = TimeZoneInfo.ConvertTimeToUtc(cursor, tz);
            // A local minute in a repeated fall-back hour can convert to an instant at or before
            // fromUtc. Skipping it keeps the result strictly later.
            if (candidate <= from) continue;
            return DateTime.SpecifyKind(candidate, DateTimeKind.Utc);
        }
        return null;
    }

    // Classic cron day rule: when BOTH day-of-month and day-of-week are restricted (not "*"),
    // they combine with OR; when one is a wildcard the other alone decides.
    private bool DayMatches(DateTime candidate)
    {
        var dom = _daysOfMonth[candidate.Day - 1];
        var dow = _daysOfWeek[(int)candidate.DayOfWeek];
        if (_domRestricted && _dowRestricted) return dom || dow;
        // A wildcard set is all true, so the AND reduces to the other field alone.
        return dom && dow;
    }

    private static DateTime JumpToNextMonth(DateTime candidate)
    {
        var firstOfMonth = new DateTime(candidate.Year, candidate.Month, 1, 0, 0, 0, DateTimeKind.Unspecified);
        // This returns the last minute of the current month, because the caller's increment
        // supplies the final minute. For example, 15 Mar 14:37 becomes 31 Mar 23:59, and then 1
        // Apr 00:00.
        return firstOfMonth.AddMonths(1).AddMinutes(-1);
    }

    private static bool IsWildcard(string field) => field.Trim() == "*";

    private static readonly IReadOnlyDictionary<string, int> MonthNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
    {
        ["jan"] = 1, ["feb"] = 2, ["mar"] = 3, ["apr"] = 4, ["may"] = 5, ["jun"] = 6,
        ["jul"] = 7, ["aug"] = 8, ["sep"] = 9, ["oct"] = 10, ["nov"] = 11, ["dec"] = 12,
    };

    private static readonly IReadOnlyDictionary<string, int> DayNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
    {
        ["sun"] = 0, ["mon"] = 1, ["tue"] = 2, ["wed"] = 3, ["thu"] = 4, ["fri"] = 5, ["sat"] = 6,
    };

    // Parses one field into a boolean set over [min, max]. Grammar per comma-separated part:
    //   *  |  a-b  |  a   -> each with an optional /step; a lone value with /step runs
    //   "from a to max by step" (classic cron).
    // Step must be >= 1; anything else is rejected.
    private static bool TryField(string field, int min, int max,
        IReadOnlyDictionary<string, int> names, out bool[] set, out string error)
    {
        // Slot v - min holds value v, so minutes use slots 0..59 and days of month use slots
        // 0..30.
        set = new bool[max - min + 1];
        error = null;
        foreach (var rawPart in field.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            var part = rawPart.Trim();
            var step = 1;
            var slash = part.IndexOf('/');
            int lo, hi;
            if (slash >= 0)
            {
                var stepText = part.Substring(slash + 1);
                if (!int.TryParse(stepText, NumberStyles.Integer, CultureInfo.InvariantCulture, out step) || step < 1)
                { error = $"invalid step '{stepText}'"; return false; }
                part = part.Substring(0, slash);
            }
            if (part == "*") { lo = min; hi = max; }
            else
            {
                var dash = part.IndexOf('-');
                // Only dash > 0 is a range, so a leading '-' such as "-5" parses as a negative
                // single value. The range check then rejects it.
                if (dash > 0)
                {
                    if (!TryValue(part.Substring(0, dash), names, out lo, out error)) return false;
                    if (!TryValue(part.Substring(dash + 1), names, out hi, out error)) return false;
                }
                else
                {
                    if (!TryValue(part, names, out lo, out error)) return false;
                    // For example, minute "5/15" sets 5, 20, 35 and 50.
                    hi = slash >= 0 ? max : lo; // stepped single value: "a/step" = a to max by step
                }
            }
            // Names are already mapped to numbers here, so "mon-fri" is checked the same way as
            // "1-5".
            if (lo < min || hi > max || lo > hi)
            { error = $"value out of range or reversed: '{rawPart}' (allowed {min}-{max})"; return false; }
            for (var v = lo; v <= hi; v += step) set[v - min] = true;
        }
        return true;
    }

    private static bool TryValue(string token, IReadOnlyDictionary<string, int> names, out int value, out string error)
    {
        error = null;
        token = token.Trim();
        // Names are tried before integers, and name lookup ignores case.
        if (names != null && names.TryGetValue(token, out value)) return true;
        if (int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) return true;
        error = $"invalid value '{token}'";
        return false;
    }

    internal static bool Fail(string field, ref string err)
    {
        err = field + ": " + err;
        return false;
    }
}
