/*
 * Provides stateless unit conversions for length, time and storage size, plus zero-padded and
 * abbreviated number formatting, English ordinal suffixes and TimeSpan formatting. Time
 * conversions chain through seconds using the shared constants. The float, double and int
 * overloads differ in precision, and the int versions use truncating division.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace EvviNex
{
	public static class ConvertEx
	{
		/// <summary>
		/// Global constants for time conversion
		/// </summary>
		public const double HoursInADay = 24f;
		public const double MinutesInAnHour = 60f;
		public const double SecondsInAMinute = 60f;

		public static bool IntToBool( this int integer )
		{
			// Any non-zero integer gives true, e.g. -3 becomes true, while BoolToInt gives only 1
			// or 0.
			return Convert.ToBoolean( integer );
		}

		public static int BoolToInt( this bool boolean )
		{
			return Convert.ToInt32( boolean );
		}

		/// <summary>
		/// Converts Meters To Feet.
		/// </summary>
		/// <returns>The meters to feet.</returns>
		/// <param name="meters">Meters.</param>
		public static float MetersToFeet( float meters )
		{
			return meters * 3.28084f;
		}

		/// <summary>
		/// Converts Feet To Meters.
		/// </summary>
		/// <returns>The to meters.</returns>
		/// <param name="feet">Feet.</param>
		public static float FeetToMeters( float feet )
		{
			return feet * 0.3048f;
		}

		/// Convert Feet To Inches
		public static float FeetToInches( float feet )
		{
			return feet * 12f;
		}

		/// Convert Millimeters To Inches
		public static float MillimetersToInches( float millimeters )
		{
			return millimeters * 0.0393701f;
		}

		/// <summary>
		/// Converts Inches To Feet.
		/// </summary>
		/// <returns>The feet.</returns>
		/// <param name="inches">Inches.</param>
		public static float InchesToFeet( float inches )
		{
			return inches * 0.0833333f;
		}

		public static KeyValuePair<int, float> InchesToFeetAndInches( float inches )
		{
			// The cast applies before the division, so feet come from whole-number division of the
			// truncated value while the remainder keeps the fraction: 30.5 inches gives (2, 6.5).
			return new KeyValuePair<int, float>((int)inches / 12, inches % 12);
		}

		public static float MillisecondsToSeconds(float milliseconds )
		{
			return milliseconds * 0.001f;
		}

		public static float SecondsToMilliseconds( float seconds )
		{
			return seconds * 1000f;
		}

		public static float MillisecondsToMinutes( float milliseconds )
		{
			// Goes through seconds: 90000 ms becomes 90 s, then 1.5 minutes.
			return SecondsToMinutes( MillisecondsToSeconds( milliseconds ) );
		}

		public static float MinutesToMilliseconds( float minutes )
		{
			return SecondsToMilliseconds( MinutesToSeconds( minutes ) );
		}

		public static float MinutesToSeconds( float minutes )
		{
			return minutes * (float)SecondsInAMinute;
		}

		public static float SecondsToMinutes( this float seconds )
		{
			return seconds / (float)SecondsInAMinute;
		}

		public static float SecondsToHours( this float seconds )
		{
			return seconds / ( (float)MinutesInAnHour * (float)SecondsInAMinute );
		}

		public static float HoursToSeconds( this float hours )
		{
			return hours * ( (float)MinutesInAnHour * (float)SecondsInAMinute );
		}

		public static int HoursToSeconds( this int hours )
		{
			// Each hour is 60 * 60 = 3600 seconds; past 596523 hours the int product exceeds
			// int.MaxValue and wraps in an unchecked context.
			return hours * ( (int)MinutesInAnHour * (int)SecondsInAMinute );
		}

		public static int SecondsToHours( this int seconds )
		{
			// Integer division truncates, so 5399 seconds gives 1 hour.
			return seconds / ( (int)MinutesInAnHour * (int)SecondsInAMinute );
		}

		public static double MillisecondsToSeconds( double milliseconds )
		{
			return milliseconds * 0.001;
		}

		public static double SecondsToMilliseconds( double seconds )
		{
			return seconds * 1000d;
		}

		public static double MillisecondsToMinutes( double milliseconds )
		{
			return SecondsToMinutes( MillisecondsToSeconds( milliseconds ) );
		}

		public static double MinutesToMilliseconds( double minutes )
		{
			return SecondsToMilliseconds( MinutesToSeconds( minutes ) );
		}

		public static double MinutesToSeconds( double minutes )
		{
			return minutes * MinutesInAnHour;
		}

		public static double SecondsToMinutes( this double seconds )
		{
			return seconds / MinutesInAnHour;
		}

		public static double SecondsToHours( this double seconds )
		{
			return seconds / ( MinutesInAnHour * SecondsInAMinute );
		}

		public static double HoursToSeconds( this double hours )
		{
			return hours * ( MinutesInAnHour * SecondsInAMinute );
		}

		public static double WeeksToSeconds( double weeks )
		{
			// One week is 60 * 60 * 24 * 7 = 604800 seconds.
			return ( MinutesInAnHour * SecondsInAMinute * HoursInADay * 7d ) * weeks;
		}

		/// Bytes To Megabytes
		public static double BytesToMegabytes( long bytes )
		{
			// Divides by 1024 twice, so 5242880 bytes gives 5, and this long overload computes in
			// float before widening to double.
			return bytes / 1024f / 1024f;
		}

		public static float BytesToMegabytes( int bytes )
		{
			return bytes / 1024f / 1024f;
		}

		/// To String with 1 digit value
		public static string ToString1Digit<T>( this T value )
		{
			return string.Format( "{0:D1}", value );
		}

		/// To String with 2 digit values
		public static string ToString2Digits<T>( this T value )
		{
			// The D specifier pads integral types with leading zeros and never cuts digits, so 7
			// gives "07" and 123 stays "123"; non-integral types such as float make string.Format
			// throw a FormatException.
			return string.Format( "{0:D2}", value );
		}

		/// To String with 3 digit values
		public static string ToString3Digits<T>( this T value )
		{
			return string.Format( "{0:D3}", value );
		}

		/// To String with 4 digit values
		public static string ToString4Digits<T>( this T value )
		{
			return string.Format( "{0:D4}", value );
		}

		/// <summary>
		/// Truncates the number or Short-hand of score. Ex. 1600000 will be 1.6M.
		/// </summary>
		/// <returns>The number to string.</returns>
		/// <param name="num">Number.</param>
		public static string TruncateNumberToString( this decimal num )
		{
			string truncateNum = string.Empty;

			if( num >= 1000000000000L )
			{
				// Anything from one trillion up becomes the fixed text "A LOT!", and values below
				// zero become "Negative".
				truncateNum = "A LOT!";
			}
			else if( num >= 1000000000L )
			{
				// Each comma right before the decimal point divides by 1000, so three commas scale
				// by a billion: 1234567890 shows as "1.235B".
				truncateNum = num.ToString( "0,,,.###B", CultureInfo.InvariantCulture );
			}
			else if( num >= 1000000L )
			{
				truncateNum = num.ToString( "0,,.##M", CultureInfo.InvariantCulture );
			}
			else if( num >= 10000L )
			{
				// Values from 10000 up are shown in thousands with one decimal, e.g. 12345 gives
				// "12.3K", while 0 through 9999 print unchanged.
				truncateNum = num.ToString( "0,.#K", CultureInfo.InvariantCulture );
			}
			else if( num >= 0 )
			{
				truncateNum = num.ToString( CultureInfo.InvariantCulture );
			}
			else
			{
				truncateNum = "Negative";
			}

			return truncateNum;
		}

		public static string TruncateNumberToString( this int num )
		{
			// The cast to long is needed, because without it the int argument would bind to this
			// same overload and recurse forever.
			return TruncateNumberToString( (long)num );
		}

		public static string TruncateNumberToString( this long num )
		{
			string truncateNum = string.Empty;

			if( num >= 1000000000000L )
			{
				truncateNum = "A LOT!";
			}
			else if( num >= 1000000000L )
			{
				truncateNum = num.ToString( "0,,,.###B", CultureInfo.InvariantCulture );
			}
			else if( num >= 1000000L )
			{
				truncateNum = num.ToString( "0,,.##M", CultureInfo.InvariantCulture );
			}
			else if( num >= 10000L )
			{
				truncateNum = num.ToString( "0,.#K", CultureInfo.InvariantCulture );
			}
			else if( num >= 0 )
			{
				truncateNum = num.ToString( CultureInfo.InvariantCulture );
			}
			else
			{
				truncateNum = "Negative";
			}

			return truncateNum;
		}

		public static string Ordinal( this int rank )
		{
			var ordinal = "th";
			var ones = rank % 100;

			// 11, 12 and 13 take "th" despite their last digit, checked on rank % 100, so 112
			// gives "112th" while 22 gives "22nd"; negative ranks give negative remainders and end
			// in "th".
			if( ones < 11 || ones > 13 )
			{
				switch( ones % 10 )
				{
				case 1:
					ordinal = "st";
					break;
				case 2:
					ordinal = "nd";
					break;
				case 3:
					ordinal = "rd";
					break;
				}
			}

			return string.Format( "{0}{1}", rank, ordinal );
		}

		public static string TimeSpanToString( this TimeSpan timeSpan, int hoursDigits, int minutesDigits, int secondsDigits )
		{
			var hour = ( hoursDigits > 0 ) ? "{0:D" + hoursDigits.ToString() + "}:" : string.Empty;
			var minute = ( minutesDigits > 0 ) ? "{1:D" + minutesDigits.ToString() + "}:" : string.Empty;
			var second = ( secondsDigits > 0 ) ? "{2:D" + secondsDigits.ToString() + "}" : string.Empty;
			var format = hour + minute + second;
			// Placeholders keep fixed indices, so an omitted part just drops its text, though
			// omitting seconds leaves a trailing colon after minutes. With digits (1, 2, 2), one
			// hour, five minutes and nine seconds prints "1:05:09". Hours is the hour within the
			// day, so 26 hours prints 2.
			return string.Format( format, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds );
		}
	}
}
