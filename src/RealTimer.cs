using System;

/// <summary>
/// Counts down, in local wall-clock time, to the next midnight, when the next daily task opens.
/// </summary>
public class RealTimer
{
	public RealTimer()
	{
	}

	/// <summary>
	/// The time left as "HH:MM:SS", e.g. "03:07:45" at 20:52:15.
	/// </summary>
	public string GetCurrentTime()
	{
		DateTime now = DateTime.Now;
		TimeSpan timeLeft = now.Date.AddDays(1) - now;
		return string.Format("{0:00}:{1:00}:{2:00}", (int)timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds);
	}
}
