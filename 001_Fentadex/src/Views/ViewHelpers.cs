/*
 * Formats timestamps as short or long relative phrases and turns mention markup into a
 * FormattedString. Both time helpers measure the absolute gap to now and walk the same ascending
 * thresholds, from seconds up to years. Markup is HTML-decoded and split on mention tokens; the
 * mentioned names get their own font.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Fentadex.Views
{
	public static class ViewHelpers
	{
		/// <summary>
		/// Matches a mention as @[name], optionally followed by a parenthesised type:id pair. Only
		/// DisplayName captures, so Regex.Split keeps the name in its output and drops the type:id
		/// suffix.
		/// </summary>
		static readonly Regex mentionRegex = new Regex (@"@\[(?<DisplayName>[\p{L}\s-']+)\](?:\((?:\w+):(?:[\w|@\-\.]+)\))?");

		public static string ToShortRelativeTime (this DateTimeOffset timestamp)
		{
			timestamp = timestamp.ToLocalTime ();
			// Duration lets future timestamps format the same as past ones.
			var difference = new TimeSpan (DateTimeOffset.Now.Ticks - timestamp.Ticks).Duration ();
			// Minutes, Hours and Days are TimeSpan components, but each bucket's upper bound keeps
			// them equal to the whole count; for example, 5 hours is 18000 seconds and gives "5
			// hrs".
			var totalSeconds = difference.TotalSeconds;

			if (totalSeconds < 60)                      // Under 1m
				return "Just now";
			if (totalSeconds < 120)                     // Under 2m
				return "1 min";
			if (totalSeconds < 2700)                    // Under 45m
				return difference.Minutes + " mins";
			if (totalSeconds < 5400)                    // Under 90m
				return "1 hr"; // 1 hr
			if (totalSeconds < 86400)                   // Under 24h
				return difference.Hours + " hrs";
			if (totalSeconds < 172800)                  // Under 48h
				return "1 day";
			if (totalSeconds < 2592000)                // Under 30d
				return difference.Days + " days";
			if (totalSeconds < 31104000)               // Under 360d
			{
				// Months are whole 30-day blocks: 75 days gives 2, so "2 mnths", and 30 to 59 days
				// gives "1 mnth".
				var months = Convert.ToInt32 (Math.Floor (difference.Days / 30.0));
				return months <= 1 ? "1 mnth" : months + " mnths";
			}
			// From 360 days, Days/365 floors to 0 until a full year has passed, and the <= 1 test
			// turns that into "1 yr".
			var years = Convert.ToInt32 (Math.Floor (difference.Days / 365.0));
			return years <= 1 ? "1 yr" : years + " yrs";
		}

		public static string ToRelativeTime (this DateTimeOffset timestamp)
		{
			timestamp = timestamp.ToLocalTime ();
			// Uses the same thresholds as ToShortRelativeTime with longer wording.
			var difference = new TimeSpan (DateTimeOffset.Now.Ticks - timestamp.Ticks).Duration ();
			var totalSeconds = difference.TotalSeconds;

			if (totalSeconds < 60)                      // Under 1m
				return "Just now";
			if (totalSeconds < 120)                     // Under 2m
				return "A minute ago";
			if (totalSeconds < 2700)                    // Under 45m
				return difference.Minutes + " minutes ago";
			if (totalSeconds < 5400)                    // Under 90m
				return "An hour ago";
			if (totalSeconds < 86400)                   // Under 24h
				return difference.Hours + " hours ago";
			if (totalSeconds < 172800)                  // Under 48h
				return "Yesterday";
			if (totalSeconds < 2592000)                // Under 30d
				return difference.Days <= 1 ? "One day ago" : difference.Days + " days ago";
			if (totalSeconds < 31104000)               // Under 360d
			{
				var months = Convert.ToInt32 (Math.Floor (difference.Days / 30.0));
				return months <= 1 ? "One month ago" : months + " months ago";
			}
			var years = Convert.ToInt32 (Math.Floor (difference.Days / 365.0));
			return years <= 1 ? "One year ago" : years + " years ago";
		}

		public static FormattedString MarkupToFormattedText (string markup)
		{
			if (markup == null)
				throw new ArgumentNullException ("markup");

			// Entities are decoded before matching, so encoded characters in names or text are
			// compared as plain characters.
			markup = WebUtility.HtmlDecode (markup);

			var text = new FormattedString ();
			var matches = mentionRegex.Matches (markup).Cast<Match> ().ToArray ();
			// Without mentions, the whole text becomes one span with no trailing space.
			if (matches.Length == 0) {
				text.Spans.Add (new Span () { Text = markup });
				return text;
			}

			// For "Hi @[Ann](user:7)!", Split yields "Hi ", "Ann" and "!", giving the spans "Hi
			// ", "Ann " in the mention font and "! ".
			var parts = mentionRegex.Split (markup);
			foreach (var part in parts) {
				// Skips empty or whitespace-only pieces, such as those Split yields between
				// adjacent mentions.
				if (String.IsNullOrWhiteSpace (part))
					continue;

				// Pieces are classed by text only, so plain text that exactly equals a mentioned
				// name is styled as a mention too.
				if (matches.Any (x => x.Groups ["DisplayName"].Value == part))
					text.Spans.Add (new Span () { FontFamily = "Lato-Regular", Text = part + " ", FontSize = 14 });
				else
					text.Spans.Add (new Span () { Text = part + " " });
			}

			return text;
		}
	}
}
