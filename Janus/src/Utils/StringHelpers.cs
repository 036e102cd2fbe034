using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Janus.Utils
{
	/// <summary>
	/// String helper functions
	/// </summary>
	class JStrings
	{
		/// <summary>
		/// Make the first letter of each word upper case
		/// </summary>
		/// <param name="value">The string to convert</param>
		/// <returns>Converted string</returns>
		public static string Capitalise(string value)
		{
			// A null input is returned unchanged. An empty string gives an empty result.
			if (value == null) return value;
			// Upper-cases a word character at the start or after whitespace and leaves the other
			// letters as they are, so "hELLO world" becomes "HELLO World".
			return System.Text.RegularExpressions.Regex.Replace(value, @"(^\w)|(\s\w)", m => m.Value.ToUpper());
		}

		/// <summary>
		/// Formats a time interval in a format similar to 5:32 or 1:23:04 since sim doesn't have TimeSpan natively
		/// </summary>
		/// <param name="seconds">How many seconds to format</param>
		/// <returns>The formatted time span</returns>
		public static String FormatSecondsAsHMMSS(long seconds)
		{
			TimeSpan interval = TimeSpan.FromSeconds(seconds);
			string display;
			// Below one hour the output has no hour field, so 332 gives "5:32" and 3724 gives
			// "1:02:04".
			if (seconds < 3600)
			{
				display = String.Format("{0:D}:{1:D2}", interval.Minutes, interval.Seconds);
			}
			else
			{
				// Whole hours, days included, so 90000 seconds (25 hours) shows as "25:00:00".
				display = String.Format("{0:D}:{1:D2}:{2:D2}", (int)interval.TotalHours, interval.Minutes, interval.Seconds);
			}
			return display;
		}

		/// <summary>
		/// Encodes the text so it can be safely used in html
		/// </summary>
		/// <param name="text">Plain text</param>
		/// <returns>HTML-escaped text</returns>
		public static String EscapeForHTML(string text)
		{
			// Escape ampersand first
			return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
		}


	}


	/// <summary>
	/// String helper functions
	/// </summary>
	[ComVisible(true)]
	public class StringHelpers
	{
		/// <summary>
		/// Converts a string into a list of integers
		/// Format is one of :
		/// 1             - A single item, can be processed as an int
		/// 1-15          - A range of integers, will return a list from 1 to 15 inclusive
		/// 1, 10, 11, 12 - A list of integers
		/// </summary>
		/// <param name="text">The text to convert</param>
		/// <returns>A list of integers from the string</returns>
		public static List<int> RangeToList(string text)
		{
			var range = new List<int>();
			if (!string.IsNullOrEmpty(text))
			{
				// Any comma or dash sends the input through list parsing, so "1-15", "1,3" and
				// "2,5-7" all go this way.
				if (text.Contains(",") || text.Contains("-"))
				{
					// Process as list
					var parts = text.Split(',');
					if (parts != null)
					{
						foreach (var part in parts)
						{
							if (!string.IsNullOrEmpty(part))
							{
								if (part.Contains("-"))
								{
									// Is a properly formatted range
									var items = part.Split('-');
									// A part with more than one dash, a leading minus, or an empty
									// side, such as "-3" or "1--2", is skipped without error.
									// Negative numbers therefore can't be used in ranges.
									if (items.Length == 2 && !string.IsNullOrEmpty(items[0]) && !string.IsNullOrEmpty(items[1]))
									{
										int rangeStart = int.Parse(items[0]);
										int rangeEnd = int.Parse(items[1]);
										// A reversed range such as "5-2" adds nothing.
										if (rangeStart <= rangeEnd)
										{
											int itemCount = rangeEnd - rangeStart + 1;
											var rangeFound = Enumerable.Range(rangeStart, itemCount);
											range.AddRange(rangeFound);
										}
									}
								}
								else
								{
									// int.Parse throws on non-numeric text such as "a" or " 3 x";
									// leading and trailing spaces are allowed, so "1, 10" parses.
									range.Add(int.Parse(part));
								}
							}
						}
					}
				}
				else
				{
					// This branch only sees text with no dash, so this check always passes. Parse
					// errors still throw FormatException.
					if (!text.Contains("-"))
					{
						range.Add(int.Parse(text));
					}
				}
			}

			// Duplicates are removed from any list of two or more items, so "3,3" returns [3] and
			// "3,3,4" returns [3, 4]. Distinct keeps first-seen order.
			if (range.Count > 1)
			{
				// Remove duplicates from lists of 2 items or more
				range = range.Distinct().ToList();
			}
			return range;
		}
	}
}
