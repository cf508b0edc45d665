namespace DALTETEC.Core
{
	/// <summary>
	/// Text formatting of times and numbers for the interface. The times are given in seconds.
	/// </summary>
	public static class StringUtils
	{
		/// <summary>
		/// A race time: "MM:SS:CC" (minutes, seconds, hundredths) with hundredths, else "MM:SS".
		/// Negative times show as zero.
		/// </summary>
		public static string MillisecondsToTime(float seconds, bool hundredths)
		{
			int cs = (int)(System.Math.Max(0f, seconds) * 100f + 0.0001f);
			string t = Two(cs / 6000) + ":" + Two(cs / 100 % 60);
			return hundredths ? t + ":" + Two(cs % 100) : t;
		}

		/// <summary>
		/// A countdown: "HH:MM:SS" with seconds, else "HH:MM". Negative times show as zero.
		/// </summary>
		public static string MillisecondsToHours(float seconds, bool showSeconds)
		{
			int s = (int)System.Math.Max(0f, seconds);
			string t = Two(s / 3600) + ":" + Two(s / 60 % 60);
			return showSeconds ? t + ":" + Two(s % 60) : t;
		}

		/// <summary>
		/// Writes value with separator between groups of three digits: 1234567 gives "1,234,567".
		/// </summary>
		public static string FormatGroupSeparator(int value, string separator)
		{
			string digits = System.Math.Abs((long)value).ToString();
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int i = 0; i < digits.Length; i++)
			{
				if (i > 0 && (digits.Length - i) % 3 == 0)
					sb.Append(separator);
				sb.Append(digits[i]);
			}
			return (value < 0 ? "-" : "") + sb;
		}

		static string Two(int v)
		{
			return v.ToString("00");
		}
	}
}
