/*
 * Snapshot of the current culture's naming, keyboard, number and text formatting conventions,
 * reachable only through CurrentInfo because the constructor is private. Each read of CurrentInfo
 * builds a new object from CultureInfo.CurrentCulture, so a later culture change does not update
 * earlier snapshots. ToDataDictionary gives each field a readable label, and ToDebug turns that
 * dictionary into a tab-indented report through ToStringDictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Defiance
{
	public class RegionalInfo
	{
		public string name;
		public string nativeName;
		public string debugName;

		public int keyboardLayoutId;

		public string numberDecimalSymbol;
		public int numberDigitsAfterDecimal;
		public string numberDigitGroupingSymbol;
		/// <summary>
		/// Digit group sizes from the culture, e.g. {3} groups 1234567 as 1,234,567.
		/// </summary>
		public int[] numberDigitGroupingStructure;
		public string numberNegativeSymbol;
		public string numberPositiveSymbol;
		public string numberPercentSymbol;

		public bool textIsRightToLeft;
		public string textListSeparator;

		RegionalInfo() { }

		public static RegionalInfo CurrentInfo
		{
			get
			{
				var culture = CultureInfo.CurrentCulture;
				var numberFormat = culture.NumberFormat;
				var textInfo = culture.TextInfo;
				return new RegionalInfo
				{
					name = culture.Name,
					nativeName = culture.NativeName,
					debugName = culture.EnglishName,

					keyboardLayoutId = culture.KeyboardLayoutId,

					numberDecimalSymbol = numberFormat.NumberDecimalSeparator,
					numberDigitsAfterDecimal = numberFormat.NumberDecimalDigits,
					numberDigitGroupingSymbol = numberFormat.NumberGroupSeparator,
					numberDigitGroupingStructure = numberFormat.NumberGroupSizes,
					numberNegativeSymbol = numberFormat.NegativeSign,
					numberPositiveSymbol = numberFormat.PositiveSign,
					numberPercentSymbol = numberFormat.PercentSymbol,

					textIsRightToLeft = textInfo.IsRightToLeft,
					textListSeparator = textInfo.ListSeparator,
				};
			}
		}

		public override string ToString()
		{
			return name;
		}

		public string ToDebug()
		{
			// These arguments drop all brackets and print each entry as "Label: value" on its own
			// tab-indented line after the heading.
			string info = ToDataDictionary().ToStringDictionary("", "", ": ", "", "\n\t", "");
			return $"System Regional Info:\n\t{info}";
		}

		public Dictionary<string, string> ToDataDictionary()
		{
			// Every label is distinct; Add would throw on a repeat.
			var d = new Dictionary<string, string>();
			d.Add("Name", name);
			d.Add("Native Name", nativeName);
			d.Add("Debug Name", debugName);
			d.Add("Keyboard Layout", keyboardLayoutId.ToString());
			d.Add("Is Right to Left", textIsRightToLeft.ToString());
			d.Add("Decimal Separator", numberDecimalSymbol);
			d.Add("Num Digits After Decimal", numberDigitsAfterDecimal.ToString());
			d.Add("Digit Grouping Separator", numberDigitGroupingSymbol);
			// Group sizes are joined with commas inside parentheses, e.g. {3} gives "(3)" and {3,
			// 2} gives "(3,2)".
			d.Add("Digit Grouping Scheme", "("+numberDigitGroupingStructure.ToStringList(",")+")");
			d.Add("List Separator", textListSeparator.ToString());
			d.Add("Negative Sign", numberNegativeSymbol);
			d.Add("Positive Sign", numberPositiveSymbol);
			d.Add("Percent Symbol", numberPercentSymbol);
			return d;
		}
	}
}
