/*
 * Holds settings. FormatAnalysisSettings collects tuning values for word matching, page regions
 * for first, subsequent and last pages, space and case handling, and an ordered list of
 * FormatDefinition entries. Each FormatDefinition pairs a comparison type with an expression and a
 * string of characters to ignore. Add appends to that list. Nothing here checks or uses the
 * values.
 */
using System;
using System.Collections.Generic;

namespace ICAL.ComponentAccess
{
	public class FormatAnalysisSettings
	{
		//word matching
		public Double MaxDistance { get; set; } = 0.3;
		public Int32 MaxWordCount { get; set; } = 6;
		public Int32 MaxWordGap { get; set; } = 5;
		public Int32 MaxWordLength { get; set; } = 100;

		//Region Definition
		public Boolean UseRegions { get; set; } = false;
		public Boolean UseFirstPage { get; set; } = false;
		public Boolean UseSubsequentPage { get; set; } = false;
		public Boolean UseLastPage { get; set; } = false;
		/// <summary>
		/// Each of the three page kinds has its own four edges; the defaults put top and left at 0
		/// and bottom and right at 100.
		/// </summary>
		public Int32 TopFirst { get; set; } = 0;
		public Int32 LeftFirst { get; set; } = 0;
		public Int32 BottomFirst { get; set; } = 100;
		public Int32 RightFirst { get; set; } = 100;
		public Int32 TopSubsequent { get; set; } = 0;
		public Int32 LeftSubsequent { get; set; } = 0;
		public Int32 BottomSubsequent { get; set; } = 100;
		public Int32 RightSubsequent { get; set; } = 100;
		public Int32 TopLast { get; set; } = 0;
		public Int32 LeftLast { get; set; } = 0;
		public Int32 BottomLast { get; set; } = 100;
		public Int32 RightLast { get; set; } = 100;

		//Word checks
		public Boolean KeepSpaces { get; set; } = false;

		//expression filtering
		public Boolean CaseSensitive { get; set; } = false;

		//Format Definitions
		public List<FormatDefinition> FormatDefinitions { get; set; } = new List<FormatDefinition>();

		/// <summary>
		/// Appends with no null or duplicate check, into whatever list FormatDefinitions holds at
		/// the time, since its setter can replace the list.
		/// </summary>
		public void Add(FormatDefinition formatDef)
		{
			this.FormatDefinitions.Add(formatDef);
		}
	}

	public class FormatDefinition
	{
		public FormatAnalysisCompareType CompareType { get; set; } = FormatAnalysisCompareType.SimpleExpression;
		public String Expression { get; set; }
		public String IgnoreChars { get; set; }
	}
}
