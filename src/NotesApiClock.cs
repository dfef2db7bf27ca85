using System;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Abstract class for getting the current time.
	/// </summary>
	public abstract class NotesApiClock
	{
		/// <summary>
		/// Default implementation is truncated to whole seconds.
		/// </summary>
		public static readonly NotesApiClock Default = new DefaultNotesApiClock();

		/// <summary>
		/// Gets the current time in UTC.
		/// </summary>
		/// <returns>The current time in UTC.</returns>
		public abstract DateTime GetDateTimeUtc();

		/// <summary>
		/// Gets the current time with the specified <paramref name="offset"/>.
		/// </summary>
		/// <param name="offset">The offset to use for the returned time.</param>
		/// <returns>The current time with the target <paramref name="offset"/>.</returns>
		public DateTimeOffset GetDateTimeOffset(TimeSpan offset) =>
			new DateTimeOffset(GetDateTimeUtc()).ToOffset(offset);

		/// <summary>
		/// Used by Default; other clocks can derive from NotesApiClock to supply their own time.
		/// </summary>
		private sealed class DefaultNotesApiClock : NotesApiClock
		{
			public override DateTime GetDateTimeUtc()
			{
				var utcNow = DateTime.UtcNow;
				// Removes the sub-second ticks, for example 12:00:05.7 becomes 12:00:05, so times
				// from this clock hold whole seconds.
				utcNow = utcNow.AddTicks(-(utcNow.Ticks % TimeSpan.TicksPerSecond));
				return utcNow;
			}
		}
	}
}
