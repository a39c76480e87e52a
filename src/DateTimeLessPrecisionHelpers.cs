/*
 * Cuts timestamps down to 10-millisecond steps and clamps them into the range SqlDateTime can
 * hold, and compares DateTimeOffset values at that same step. Both truncating helpers clamp first
 * and then truncate.
 */
using System;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.StateSnapshots.Common;

public static class DateTimeLessPrecisionHelpers
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool EqualsLessPrecision(this DateTimeOffset value, DateTimeOffset other)
	{
		// Compares 10 ms buckets of Unix time, with no clamping. For example, 1005 and 1009 ms
		// both become 100 and match, but 1009 and 1010 ms become 100 and 101 and differ, even
		// though they are only 1 ms apart.
		return value.ToUnixTimeMilliseconds() / 10 == other.ToUnixTimeMilliseconds() / 10;
	}
	
	/// <summary>
	/// Обрезает дату с округлением (с точностью до десятков).
	/// </summary>
	/// <param name="value">Значение для округления.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static DateTime LessPrecisionDateTime(this DateTime value)
	{
		if (value < SqlDateTime.MinValue.Value)
		{
			return SqlDateTime.MinValue.Value;
		}

		if (value > SqlDateTime.MaxValue.Value)
		{
			return SqlDateTime.MaxValue.Value;
		}
		// The value is rebuilt from its components, so sub-millisecond ticks are dropped and
		// milliseconds round down to a multiple of 10 (.987 becomes .980), while Kind is kept.
		return new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, 10 * (value.Millisecond / 10), value.Kind);
	}
	
	/// <summary>
	/// Обрезает дату с округлением (с точностью до десятков).
	/// </summary>
	/// <param name="value">Значение для округления.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static DateTimeOffset LessPrecisionDateTimeOffset(this DateTimeOffset value)
	{
		var dateTime = value.DateTime;
		var offset = new TimeSpan(value.Offset.Hours, value.Offset.Minutes, 0);
		// Clamping checks the local clock time, not UTC, and a clamped result loses the original
		// offset because it gets a zero offset.
		if (dateTime < SqlDateTime.MinValue.Value)
		{
			return new DateTimeOffset(SqlDateTime.MinValue.Value, TimeSpan.Zero);
		}

		if (dateTime > SqlDateTime.MaxValue.Value)
		{
			return new DateTimeOffset(SqlDateTime.MaxValue.Value, TimeSpan.Zero);
		}
		
		dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, 10 * (dateTime.Millisecond / 10));
		return new DateTimeOffset(dateTime, offset);
	}
}
