using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Utils
{
	/// <summary>
	/// A span or a point of game time, held as a whole number of nanoseconds. Points count from the
	/// start of day 0, so ForDays(1) is the start of day 1 and hoursPart is the time of day.
	/// Totals (days, hours, minutes) are whole units, rounded down; the parts are Times within the
	/// next larger unit. It is immutable, so a shared value such as zero can't change; it saves as
	/// { "nanoseconds": n }.
	/// </summary>
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class Time : IComparable<Time>, IComparable, IEquatable<Time>
	{
		public const long kNanosecondsPerMillisecond = 1000000L;
		public const long kNanosecondsPerSecond = 1000L * kNanosecondsPerMillisecond;
		public const long kNanosecondsPerMinute = 60L * kNanosecondsPerSecond;
		public const long kNanosecondsPerHour = 60L * kNanosecondsPerMinute;
		public const long kNanosecondsPerDay = 24L * kNanosecondsPerHour;

		[JsonProperty("nanoseconds")]
		readonly long _nanoseconds;

		[JsonConstructor]
		Time(long nanoseconds)
		{
			_nanoseconds = nanoseconds;
		}

		#region Creation
		public static readonly Time zero = new Time(0);
		public static readonly Time minValue = new Time(long.MinValue);
		public static readonly Time maxValue = new Time(long.MaxValue);

		public static Time ForNanoseconds(long nanoseconds)
		{
			return new Time(nanoseconds);
		}

		public static Time ForMilliseconds(double milliseconds)
		{
			return FromUnits(milliseconds, kNanosecondsPerMillisecond);
		}

		public static Time ForSeconds(double seconds)
		{
			return FromUnits(seconds, kNanosecondsPerSecond);
		}

		public static Time ForMinutes(double minutes)
		{
			return FromUnits(minutes, kNanosecondsPerMinute);
		}

		public static Time ForHours(double hours)
		{
			return FromUnits(hours, kNanosecondsPerHour);
		}

		public static Time ForDays(double days)
		{
			return FromUnits(days, kNanosecondsPerDay);
		}

		public static Time ForHoursAndMinutes(long hours, long minutes)
		{
			return new Time(hours * kNanosecondsPerHour + minutes * kNanosecondsPerMinute);
		}

		public static Time ForDaysHoursAndMinutes(long days, long hours, long minutes)
		{
			return new Time(days * kNanosecondsPerDay + hours * kNanosecondsPerHour + minutes * kNanosecondsPerMinute);
		}

		/// <summary>
		/// Whole numbers of a unit are multiplied exactly; fractions are rounded to the nearest
		/// nanosecond.
		/// </summary>
		static Time FromUnits(double count, long nanosecondsPerUnit)
		{
			if (count == Math.Floor(count) && Math.Abs(count) < long.MaxValue / nanosecondsPerUnit)
			{
				return new Time((long)count * nanosecondsPerUnit);
			}
			return new Time((long)Math.Round(count * nanosecondsPerUnit));
		}

		/// <summary>
		/// Uniform in [min, max].
		/// </summary>
		public static Time Random(Time min, Time max)
		{
			return Lerp(min, max, Utils.Random.RandomFloat());
		}
		#endregion

		#region Frame times
		/// <summary>
		/// The engine's scaled frame time.
		/// </summary>
		public static Time deltaTime { get { return ForSeconds(UnityEngine.Time.deltaTime); } }
		public static Time unscaledDeltaTime { get { return ForSeconds(UnityEngine.Time.unscaledDeltaTime); } }
		public static Time unscaledTime { get { return ForSeconds(UnityEngine.Time.unscaledTime); } }
		#endregion

		#region Totals and parts
		public long nanoseconds { get { return _nanoseconds; } }

		public double secondsDouble { get { return (double)_nanoseconds / kNanosecondsPerSecond; } }
		public float secondsFloat { get { return (float)secondsDouble; } }
		public float minutesFloat { get { return (float)((double)_nanoseconds / kNanosecondsPerMinute); } }
		public float hoursFloat { get { return (float)((double)_nanoseconds / kNanosecondsPerHour); } }
		public float daysFloat { get { return (float)((double)_nanoseconds / kNanosecondsPerDay); } }

		public long seconds { get { return FloorDiv(_nanoseconds, kNanosecondsPerSecond); } }
		public long minutes { get { return FloorDiv(_nanoseconds, kNanosecondsPerMinute); } }
		public long hours { get { return FloorDiv(_nanoseconds, kNanosecondsPerHour); } }
		public long days { get { return FloorDiv(_nanoseconds, kNanosecondsPerDay); } }

		/// <summary>
		/// The time within the day, in [0, 1 day).
		/// </summary>
		public Time hoursPart { get { return new Time(FloorMod(_nanoseconds, kNanosecondsPerDay)); } }

		/// <summary>
		/// The time within the hour, in [0, 1 hour).
		/// </summary>
		public Time minutesPart { get { return new Time(FloorMod(_nanoseconds, kNanosecondsPerHour)); } }

		/// <summary>
		/// This time rounded down to the whole hour.
		/// </summary>
		public Time wholeHours { get { return new Time(hours * kNanosecondsPerHour); } }

		static long FloorDiv(long value, long unit)
		{
			long quotient = value / unit;
			if ((value % unit != 0) && (value < 0))
			{
				--quotient;
			}
			return quotient;
		}

		static long FloorMod(long value, long unit)
		{
			long remainder = value % unit;
			return remainder < 0 ? remainder + unit : remainder;
		}
		#endregion

		#region Maths
		public static Time Min(Time a, Time b)
		{
			return a <= b ? a : b;
		}

		public static Time Max(Time a, Time b)
		{
			return a >= b ? a : b;
		}

		public static Time Clamp(Time value, Time min, Time max)
		{
			return Max(min, Min(value, max));
		}

		/// <summary>
		/// Unclamped: t outside [0, 1] extrapolates.
		/// </summary>
		public static Time Lerp(Time a, Time b, double t)
		{
			return new Time(a._nanoseconds + (long)Math.Round((b._nanoseconds - a._nanoseconds) * t));
		}

		public static Time operator +(Time a, Time b)
		{
			return new Time(a._nanoseconds + b._nanoseconds);
		}

		public static Time operator -(Time a, Time b)
		{
			return new Time(a._nanoseconds - b._nanoseconds);
		}

		public static Time operator *(Time a, double scale)
		{
			return new Time((long)Math.Round(a._nanoseconds * scale));
		}

		public static Time operator *(double scale, Time a)
		{
			return a * scale;
		}
		#endregion

		#region Comparison
		public int CompareTo(Time other)
		{
			if (ReferenceEquals(other, null))
			{
				return 1;
			}
			return _nanoseconds.CompareTo(other._nanoseconds);
		}

		int IComparable.CompareTo(object obj)
		{
			return CompareTo(obj as Time);
		}

		public bool Equals(Time other)
		{
			return !ReferenceEquals(other, null) && (_nanoseconds == other._nanoseconds);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Time);
		}

		public override int GetHashCode()
		{
			return _nanoseconds.GetHashCode();
		}

		public static bool operator ==(Time a, Time b)
		{
			if (ReferenceEquals(a, null))
			{
				return ReferenceEquals(b, null);
			}
			return a.Equals(b);
		}

		public static bool operator !=(Time a, Time b)
		{
			return !(a == b);
		}

		public static bool operator <(Time a, Time b)
		{
			return a._nanoseconds < b._nanoseconds;
		}

		public static bool operator >(Time a, Time b)
		{
			return a._nanoseconds > b._nanoseconds;
		}

		public static bool operator <=(Time a, Time b)
		{
			return a._nanoseconds <= b._nanoseconds;
		}

		public static bool operator >=(Time a, Time b)
		{
			return a._nanoseconds >= b._nanoseconds;
		}
		#endregion

		/// <summary>
		/// Day, then the time of day to the second, e.g. "Day 3 14:05:00".
		/// </summary>
		public override string ToString()
		{
			var timeOfDay = hoursPart;
			var minuteOfHour = minutesPart;
			return string.Format(CultureInfo.InvariantCulture, "Day {0} {1:00}:{2:00}:{3:00}", days, timeOfDay.hours, minuteOfHour.minutes, minuteOfHour.seconds % 60);
		}
	}
}
