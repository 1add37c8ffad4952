/*
 * String helpers for case changes, slicing, HTML-aware measuring, naming-style conversions,
 * English grammar (articles, plurals, possessives), substring counting and splitting. Two of them
 * form a round trip: ZipAndEncodeBase64 deflates UTF-8 text and Base64-encodes it, and
 * DecodeBase64AndUnzip reverses that, passing input it cannot decode through unchanged.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using System.IO.Compression;

namespace Defiance
{
	public static class ExtensionMethodsString
	{
		public static string Capitalize(this string value)
		{
			if (value == null || value == "") return value;
			// Only the first character changes, e.g. "hello World" becomes "Hello World".
			return char.ToUpper(value[0]) + (value.Length > 1 ? value.Substring(1) : string.Empty);
		}
		public static string Lowercase(this string value)
		{
			if (value == null || value == "") return value;
			return char.ToLower(value[0]) + (value.Length > 1 ? value.Substring(1) : string.Empty);
		}
		public static string ToTitleCase(this string title)
		{
			// Lowercasing first is needed because TextInfo.ToTitleCase leaves all-caps words
			// alone, so "HELLO world" becomes "Hello World"; null gives an empty string.
			if (title != null) return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(title.ToLower());
			else return string.Empty;
		}
		public static int LengthNoHTMLTags(this string s)
		{
			return utility.StripHTMLTagsRegex( s ).Length;
		}
		public static string Slice(this string s, int from, int to)
		{
			// Both ends are inclusive: "abcdef".Slice(1, 3) gives "bcd".
			return s.Substring(from, to + 1 - from);
		}
		public static bool IsEmpty(this string s)
		{
			// Whitespace-only strings count as empty too.
			return string.IsNullOrWhiteSpace(s);
		}
		public static bool IsContent(this string s)
		{
			return !IsEmpty( s );
		}
		public static string SanitizeForFileName(this string input)
		{
			// Removes every character that is not a digit, word character, underscore or hyphen,
			// so "my file.txt" becomes "myfiletxt".
			return new Regex(@"[^\d\w_\-]").Replace(input, "");
		}
		public static int GetStringLengthNoHTMLTags( this string s, int length )
		{
			int size = 0;
			int counter = 0;

			// Walks space-separated words, tracking raw length (counter) and visible length
			// without tags (size), each plus one for the space. It returns the raw count once
			// visible text reaches length - 2. For example, "<b>hi</b> there" with length 5 stops
			// after the first word at size 3 and returns 10.
			string[] words = s.Split(' ');
			foreach ( string word in words )
			{
				counter += word.Length + 1;
				size += utility.StripHTMLTagsRegex(word).Length + 1;
				if ( size >= length - 2 ) return counter;
			}

			return counter;
		}
		public static string Replace( this string s, string substringToReplace, params string[] options )
		{
			// One replacement is chosen and used for every occurrence.
			return s.Replace( substringToReplace, utility.Choose( options ) );
		}
		public static string SpaceByCapitals( this string text, char separator = ' ' )
		{
			StringBuilder newStringSB = new StringBuilder();
			int length = text.Length;
			for ( int i = 0; i < length; i++ )
			{
				// Every capital except the first gets a separator, so "HitPoints" becomes "Hit
				// Points" and "HPBar" becomes "H P Bar".
				if ( i != 0 && char.IsUpper( text[i] ) )
					newStringSB.Append( separator );
				newStringSB.Append( text[i] );
			}
			return newStringSB.ToString();
		}
		public static string ToPascalCase( this string text )
		{
			// Drops spaces, hyphens and underscores and uppercases the character after them; other
			// characters, including the first, are kept as is. For example, "hit-points max"
			// becomes "hitPointsMax".
			string result = "";
			int length = text.Length;
			for ( int i = 0; i < length; i++ )
			{
				//This skips any number of consecutive separators
				bool wasSpace = false;
				while ( i < length && ( text[i] == ' ' || text[i] == '-' || text[i] == '_' ) )
				{
					i++;
					wasSpace = true;
				}
				if ( i == length ) break;
				if ( wasSpace ) result += char.ToUpper( text[i] );
				else result += text[i];
			}
			return result;
		}
		public static bool StartsWithVowel( this string text )
		{
			if ( string.IsNullOrEmpty( text ) ) return false;
			return text[0].IsVowel();
		}
		public static string WithPreposition( this string s )
		{
			// Delegates to utility.WithArticle.
			return utility.WithArticle(s);
		}
		public static string WrapParentheses( this string s )
		{
			return "("+s+")";
		}
		public static string Pluralize(this string value)
		{
			// value must be non-null and non-empty, since it is lowercased and its last character
			// is read. Both word tables are rebuilt on every call.
			var preserveWords = new List<string>
			{
				"arms",  // used as plural only
				"armor", // used as plural only
				"cyclops",
				"deer",
				"fish",
				"fowl",
				"means", // used as plural only
				"offspring",
				"perch",
				"salmon",
				"scissors",
				"sheep",
				"species",
				"tongs",
				"trout",
				"tuna",
			};

			var irregular = new Dictionary<string, string>
			{
				{ "child", "children" },
				{ "die", "dice" },
				{ "criterion", "criteria" },
				{ "diagnosis", "diagnoses" },
				{ "dwarf", "dwarves" },
				{ "elf", "elves" },
				{ "foot", "feet" },
				{ "goose", "geese" },
				{ "hex", "hexes" },
				{ "leaf", "leaves" },
				{ "man", "men" },
				{ "millennium", "millennia" },
				{ "medium", "media" },
				{ "mouse", "mice" },
				{ "ox", "oxen" },
				{ "person", "people" },
				{ "phenomenon", "phenomena" },
				{ "plateau", "plateaux" },
				{ "radius", "radii" },
				{ "sheaf", "sheaves" },
				{ "stadium", "stadia" },
				{ "tooth", "teeth" },
				{ "vertebra", "vertebrae" },
				{ "wife", "wives" },
				{ "was", "were" },
				{ "wolf","wolves" },
				{ "woman","women" }
			};

			// Order matters. Preserved words and existing irregular plurals come back unchanged,
			// and irregular singulars keep the caller's first character ("Wolf" gives "Wolves").
			// Otherwise s, x or ch endings take "es" ("box" gives "boxes"), consonant + y becomes
			// "ies" ("city" gives "cities"), and the rest take "s" ("day" gives "days").
			string lower = value.ToLower();
			// check if its in the list to keep it the same first
			if (preserveWords.Contains(lower) || irregular.ContainsValue(lower)) return value;

			//check for irregular first
			if (irregular.ContainsKey(lower)) return value[0] + irregular[lower].Substring(1);

			//if the end letter is s, x, or the end letters are ch, then append es
			string formattingAfterLastLetter = "s";
			string lastLetter = value.Substring(value.Length-1);
			if (lastLetter == "s" || lastLetter == "x" || (value.Length > 1 && lower.Substring(value.Length-2, 2) == "ch")) formattingAfterLastLetter = "es";
			if (lastLetter == "y" && value.Length > 1 && !value[value.Length - 2].IsVowel())
			{
				value = value.Substring(0, value.Length - 1);
				formattingAfterLastLetter = "ies";
			}
			return value + formattingAfterLastLetter;
		}
		public static string Possessive(this string input)
		{
			// Matching is exact and case-sensitive; anything else gets "'s", e.g. "knight" becomes
			// "knight's".
			switch (input)
			{
				case "he":
					return "his";
				case "she":
					return "hers";
				case "me":
				case "I":
					return "mine";
				case "us":
					return "our";
				case "them":
					return "their";
				default:
					return input + "'s";

			}
		}
		public static bool IsMultiline(this string input)
		{
			// A lone '\r' or '\n' is enough to count.
			return input.Contains('\n') || input.Contains('\r') || input.Contains("\r\n");
		}
		public static int Count( this string text, string substring )
		{
			// Each search resumes after the previous match, so occurrences are not overlapped:
			// "aaaa".Count("aa") gives 2.
			int minIndex = text.IndexOf( substring, 0 );
			int count = 0;
			utility.While( () => minIndex != -1, () =>
			{
				minIndex = text.IndexOf( substring, minIndex + substring.Length );
				count++;
			} );
			return count;
		}
		public static List<string> Split(this string input, params string[] separators)
		{
			// StringSplitOptions.None keeps empty entries, so splitting "a,,b" on "," gives "a",
			// "" and "b".
			return input.Split(separators, StringSplitOptions.None).ToList();
		}
		public static string ZipAndEncodeBase64(this string s)
		{
			byte[] stringBytes = null;
			using ( var stringStream = new MemoryStream() )
			{
				// The writer and deflate stream are disposed before ToArray, which flushes the
				// compressed data; ToArray still works on the closed MemoryStream.
				using ( var deflateStream = new DeflateStream( stringStream, CompressionLevel.Optimal ) )
				using ( var textWriter = new StreamWriter( deflateStream, Encoding.UTF8 ) )
					textWriter.Write( s );
				stringBytes = stringStream.ToArray();
			}
			return Convert.ToBase64String(stringBytes);
		}
		public static string DecodeBase64AndUnzip(this string s)
		{
			// Any failure, such as input that is not Base64 or not deflate data, returns the input
			// unchanged, so plain text passes through.
			try
			{
				var bytes = Convert.FromBase64String(s);
				using ( var resultStream = new MemoryStream() )
				using ( var resultReader = new StreamReader( resultStream ) )
				using ( var stream = new MemoryStream( bytes ) )
				using ( var inputStream = new DeflateStream( stream, CompressionMode.Decompress ) )
				{
					inputStream.CopyTo( resultStream );
					// Rewinds the filled stream so the reader starts from the beginning of the
					// decompressed bytes.
					resultStream.Position = 0;
					return resultReader.ReadToEnd();
				}
			}
			catch ( Exception )
			{
				return s;
			}
		}
	}
}
