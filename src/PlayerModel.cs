/*
 * Plain data classes with only get/set properties. PlayerModel holds display settings for a clock
 * and a ticker, nearly all as strings. PlayerModelRoot wraps an integer success code, a message
 * and a list of PlayerModel settings.
 */
using System.Collections.Generic;

namespace VideoPlayerDemos
{
    public class PlayerModel
    {
		public string ShowClock { get; set; }
		public string ClockFormat { get; set; }
		public string ClockFont { get; set; }
		public string ClockFontSize { get; set; }
		public string ClockColor { get; set; }
		/// <summary>
		/// The only setting typed object rather than string, so it can hold a value of any type.
		/// </summary>
		public object ClockBackColor { get; set; }
		public string ClockPadding { get; set; }
		public string ClockMargin { get; set; }
		public string ClockPosition { get; set; }
		public string ShowTicker { get; set; }
		public string TickerFont { get; set; }
		public string TickerFontSize { get; set; }
		public string TickerColor { get; set; }
		public string TickerBackColor { get; set; }
		public string TickerPadding { get; set; }
		public string TickerMargin { get; set; }
		public string TickerPosition { get; set; }
		public string TickerDirection { get; set; }
		public string TickerSpeed { get; set; }
		public string TickerText { get; set; }
	}
	public class PlayerModelRoot
	{
		public int success { get; set; }
		public string message { get; set; }
		public List<PlayerModel> data { get; set; }
	}
}
