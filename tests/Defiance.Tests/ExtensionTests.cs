/*
 * Tests the extension methods group by group: dictionary and set updates, number formatting and
 * rounding, d100 chance rolls, generic comparisons and conversions, sequence and list picks and
 * edits, type and word helpers, string formatting and compression, and scene helpers built on the
 * UnityEngine stub's GameObject tree and Bounds. Generic hooks the static DLogger.OnWriteLog,
 * which is why the class shares the DLogger collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Defiance;
using UnityEngine;
using Xunit;

namespace Defiance.Tests
{
    [Collection("DLogger")]
    public class ExtensionTests
    {
        [Fact]
        public void Dictionaries_and_sets()
        {
            var counts = new Dictionary<string, int> { ["a"] = 1 };
            // AddAccumulate adds onto an existing value or inserts a missing key: a goes 1 + 2 =
            // 3, b starts at 5, and w goes 1.5 + 1 = 2.5.
            counts.AddAccumulate<string, int>("a", 2);
            counts.AddAccumulate<string, int>("b", 5);
            var weights = new Dictionary<string, float>();
            weights.AddAccumulate<string, float>("w", 1.5f);
            weights.AddAccumulate<string, float>("w", 1f);

            Assert.Equal((3, 5, 2.5f), (counts["a"], counts["b"], weights["w"]));
            Assert.Equal(5, counts.GetIfExists("b", -1));
            Assert.Equal(-1, counts.GetIfExists("z", -1));
            // Merge overwrites keys already present (b 5 → 7) and adds new ones (c).
            counts.Merge(new Dictionary<string, int> { ["b"] = 7, ["c"] = 8 });
            Assert.Equal("[[a, 3], [b, 7], [c, 8]]", counts.ToStringDictionary());
            Assert.Equal("a", counts.SwapKeysAndValues()[3]);
            // Two keys sharing value 0 would both become key 0, which throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new Dictionary<int, int> { [1] = 0, [2] = 0 }.SwapKeysAndValues());

            var set = new HashSet<int> { 1 };
            set.Add(new[] { 1, 2, 3 });
            Assert.Equal(new[] { 1, 2, 3 }, set.OrderBy(x => x));
        }

        [Fact]
        public void Numbers()
        {
            Assert.Equal(0.5f, 50.ToPercent());
            Assert.Equal(0.025f, 2.5f.ToPercent());
            Assert.Equal(new[] { "+3", "-2", "0", "" }, new[] { 3.ToStringPlusMinus(), (-2).ToStringPlusMinus(), 0.ToStringPlusMinus(), 0.ToStringPlusMinus(true) });
            // With toInt the value is rounded before the sign is chosen, so 2.6 → "+3" and -2.6 →
            // "-3"; without it 0.4 keeps its decimals, built here with the same float formatting.
            Assert.Equal(new[] { "+3", "-3", "+" + 0.4f }, new[] { 2.6f.ToStringPlusMinus(toInt: true), (-2.6f).ToStringPlusMinus(toInt: true), 0.4f.ToStringPlusMinus() });
            // Rounding first turns 0.4 into 0, which hideZero then turns into an empty string.
            Assert.Equal("", 0.4f.ToStringPlusMinus(true, true));

            // The candidate closest to 7 wins: 5 is 2 away, 10 is 3 away; with no candidates the
            // value comes back as it is.
            Assert.Equal(5f, 7f.RoundToNearest(0, 5, 10));
            Assert.Equal(7f, 7f.RoundToNearest());
            // Rounding down picks the largest candidate not above 7, here 5; for 2 no candidate is
            // that low and the test expects 5, the lower of the two.
            Assert.Equal(5f, 7f.RoundDownToNearest(10, 5, 0));
            Assert.Equal(5f, 2f.RoundDownToNearest(10, 5));
            // Rounding up picks 10 for 7; for 12 no candidate is that high and the test expects
            // 10, the higher one.
            Assert.Equal(10f, 7f.RoundUpToNearest(0, 10, 5));
            Assert.Equal(10f, 12f.RoundUpToNearest(5, 10));

            Assert.Equal(new[] { 1, -1 }, new[] { 1.9f, -1.7f }.ToIntArray());
            Assert.Equal(new[] { 2f, -3f }, new[] { 2, -3 }.ToFloatArray());
        }

        [Fact]
        public void Rolls_use_d100_from_1_to_100()
        {
            var random = new System.Random(4);
            // A d100 lies in 1 to 100, so chance 0 fails and 100 passes on every one of the 2000
            // tries, for both the int and float overloads.
            for (int i = 0; i < 2000; i++)
            {
                Assert.False(0.Roll(random));
                Assert.True(100.Roll(random));
                Assert.False(0f.Roll());
                Assert.True(100f.Roll(random));
            }
            var results = Enumerable.Range(0, 400).Select(x => 50.Roll(random)).ToList();
            Assert.Contains(true, results);
            Assert.Contains(false, results);
            // Edge chances aren't stuck: 1 passes at least once and 99 fails at least once in 2000
            // tries.
            Assert.True(Enumerable.Range(0, 2000).Any(x => 1.Roll(random)));
            Assert.True(Enumerable.Range(0, 2000).Any(x => !99f.Roll(random)));
        }

        [Fact]
        public void Generic()
        {
            Assert.Equal(new List<string> { "x" }, "x".ToNewList());
            Assert.True(5.Between(1, 10));
            // Both bounds are inclusive, and reversed bounds (10, 1) aren't reordered, so 5 falls
            // outside them.
            Assert.True(10.Between((1, 10)));
            Assert.False(5.Between(10, 1));
            Assert.True(ProcessTag.Core.IsOneOf(ProcessTag.Saving, ProcessTag.Core));
            Assert.False(3.IsOneOf(new List<int> { 1, 2 }));
            Assert.True(3.IsNotOneOf(1, 2));
            Assert.False(1.IsNotOneOf(new List<int> { 1 }));

            // The hash depends on content only: a string built by concatenation hashes like the
            // literal.
            Assert.Equal("abc".GetHashDJB2(), ("ab" + "c").GetHashDJB2());
            Assert.NotEqual("abc".GetHashDJB2(), "abd".GetHashDJB2());

            Assert.Equal(7, new[] { 7 }.ChooseOne());
            // Arrays can't grow, so Add returns a new array holding the old items followed by 2
            // and 3.
            Assert.Equal(new[] { 1, 2, 3 }, new[] { 1 }.Add(2, 3));
            Assert.Equal(1, new[] { "a", "b" }.IndexOf("b"));
            Assert.Equal(-1, new[] { "a" }.IndexOf("z"));

            // The test expects false from null, blank text, "FALSE" and "0", and true from "no"
            // and the number 1.
            Assert.Equal(new[] { false, false, false, false, true, true }, new object[] { null, " ", "FALSE", "0", "no", 1 }.Select(x => x.ToBool()));
            // Names match regardless of case, an enum value boxed as object converts directly, and
            // an unknown name gives the default value.
            Assert.Equal(ProcessTag.Saving, "saving".ToEnum<ProcessTag>());
            Assert.Equal(ProcessTag.Core, ((object)ProcessTag.Core).ToEnum<ProcessTag>());
            Assert.Equal(default(ProcessTag), "bogus".ToEnum<ProcessTag>());

            var seen = new List<LogData>();
            DLogger.OnWriteLog += seen.Add;
            // int isn't an enum, so ToEnum gives 0 and logs code 718, caught by the temporary
            // handler.
            Assert.Equal(0, "1".ToEnum<int>());
            DLogger.OnWriteLog -= seen.Add;
            Assert.Contains(seen, x => x.code == 718);

            Assert.True(5.0m.IsNumber());
            Assert.False("5".IsNumber());
        }

        [Fact]
        public void Sequences()
        {
            // Declared as IEnumerable so the sequence overloads are called, not the list ones.
            IEnumerable<int> numbers = new HashSet<int> { 4 };
            Assert.Equal(new[] { "4!" }, numbers.ToArrayOfStrings(x => x + "!"));
            Assert.Equal(new[] { "4" }, numbers.ToArrayOfStrings());
            Assert.Equal("1; 2", new[] { 1, 2 }.ToStringList("; "));
            Assert.Equal(4, numbers.ChooseOne());
            Assert.Equal(4, numbers.ChooseOne(new System.Random(1)));
            Assert.Equal(0, Enumerable.Empty<int>().ChooseOne());

            Assert.True(((IEnumerable<int>)null).IsEmpty());
            Assert.True(Enumerable.Empty<int>().None());
            Assert.True(numbers.None(x => x > 4));
            Assert.False(numbers.IsEmpty());

            Assert.True(numbers.ContainsAny(1, 4));
            // With nothing to look for, ContainsAny is false and ContainsAll is true; a null
            // sequence contains none of anything.
            Assert.False(numbers.ContainsAny());
            Assert.False(((IEnumerable<int>)null).ContainsAny(4));
            Assert.True(numbers.ContainsAll());
            Assert.False(numbers.ContainsAll(new List<int> { 4, 5 }));
            Assert.True(((IEnumerable<int>)null).ContainsNone(4));
            Assert.False(numbers.ContainsNone(new List<int> { 4 }));
            Assert.True(numbers.ContainsNeither(1, 2));
        }

        [Fact]
        public void Lists_pick_take_and_add_by_their_rules()
        {
            var random = new System.Random(7);
            // Empty lists give null rather than throwing; in utility.Take, r.Next(0) yields 0 and
            // TakeAt returns default before indexing.
            Assert.Null(new List<string>().ChooseOne());
            Assert.Null(new List<string>().ChooseWeighted());
            Assert.Null(new List<string>().Take());
            Assert.Null(new List<string>().TakeFirst());
            Assert.Equal("b", new List<string> { "b" }.ChooseOne(random));

            // With the n - i weights of utility.ChooseWeighted, three items weigh 3, 2 and 1 of 6:
            // rolls 0–2 give a, 3–4 b, 5 c, about 1500, 1000 and 500 of 3000 picks.
            var picks = Enumerable.Range(0, 3000).Select(x => new List<char> { 'a', 'b', 'c' }.ChooseWeighted(random)).ToList();
            int a = picks.Count(x => x == 'a'), b = picks.Count(x => x == 'b'), c = picks.Count(x => x == 'c');
            Assert.True(a > b && b > c && c > 300, $"{a} {b} {c}");
            Assert.Equal('a', new List<char> { 'a' }.ChooseWeighted());

            var list = new List<int> { 1, 2, 3 };
            int taken = list.Take(random);
            Assert.Equal(2, list.Count);
            Assert.DoesNotContain(taken, list);
            int first = list[0];
            Assert.Equal(first, list.TakeFirst());
            Assert.Single(list);

            var ten = Enumerable.Range(0, 10).ToList();
            // ChooseMultiple takes from a copy until it has enough or the copy runs out, so the
            // source keeps all ten, asking for 20 gives all ten, and equal values at two places
            // both count.
            List<int> chosen = ten.ChooseMultiple(random, 5);
            Assert.Equal(5, chosen.Distinct().Count());
            Assert.Equal(10, ten.Count);
            Assert.Equal(ten, ten.ChooseMultiple(20).OrderBy(x => x));
            Assert.Equal(new[] { 1, 1 }, new List<int> { 1, 1 }.ChooseMultiple(2));

            Assert.Equal(2, new List<int> { 1, 2 }.Second());
            Assert.Equal(0, new List<int> { 1 }.Second());
        }

        [Fact]
        public void Lists_change_in_place()
        {
            var list = new List<int> { 1, 2, 1, 3 };
            // Each given value removes its first occurrence: {1, 2, 1, 3} loses its first 1 and
            // its 3, leaving {2, 1}.
            list.Remove(new List<int> { 1, 3 });
            Assert.Equal(new[] { 2, 1 }, list);
            list.Add(4, 5, 6);
            list.AddMany(0, 2);
            Assert.Equal(new[] { 2, 1, 4, 5, 6, 0, 0 }, list);
            list.AddRandom(8, 9);
            Assert.Contains(list.Last(), new[] { 8, 9 });
            Assert.Equal(8, list.Count);

            var distinct = new List<int> { 1 };
            distinct.AddIfDistinct(1);
            distinct.AddIfDistinct(2);
            // 2 is skipped as already present, but both 3s go in, so duplicates within the added
            // range aren't filtered against each other.
            distinct.AddRangeDistinct(new[] { 2, 3, 3 });
            Assert.Equal(new[] { 1, 2, 3, 3 }, distinct);

            var arrays = new List<int[]> { new[] { 1 } };
            List<int[]> clone = arrays.Clone();
            Assert.NotSame(arrays[0], clone[0]);
            Assert.Equal(arrays[0], clone[0]);

            var shuffled = Enumerable.Range(0, 20).ToList();
            shuffled.Shuffle(new System.Random(3));
            Assert.NotEqual(Enumerable.Range(0, 20), shuffled);
            Assert.Equal(Enumerable.Range(0, 20), shuffled.OrderBy(x => x));

            IList items = new List<object> { new Sword(), null, new Item() };
            Assert.True(items.ContainsType<Item>());
            Assert.False(((IList)null).ContainsType(typeof(Item)));
            // Removes only the Sword; the null and the Item keep their order, so the Item ends at
            // index 1.
            items.RemoveType<Sword>();
            Assert.Equal(2, items.Count);
            Assert.IsType<Item>(items[1]);

            var tags = new List<string> { "x" };
            tags.AddOrRemove("x", true);
            tags.AddOrRemove("y", true);
            tags.AddOrRemove("x", false);
            Assert.Equal(new[] { "y" }, tags);
        }

        [Fact]
        public void Types_and_words()
        {
            Assert.Equal("Game Over", ProcessTag.GameOver.ToSpacedString());
            Assert.Equal("Game_Over", ProcessTag.GameOver.ToSpacedString('_'));
            // Two items are joined by "and", three take commas with a final ", and", and none
            // gives "none".
            Assert.Equal(new[] { "none", "a", "a and b", "a, b, and c" },
                new[] { new string[0], new[] { "a" }, new[] { "a", "b" }, new[] { "a", "b", "c" } }.Select(x => x.ToStringHumanReadable()));
            Assert.True('E'.IsVowel());
            Assert.False('y'.IsVowel());
            Assert.True((-4).IsEven());
            Assert.True((-3).IsOdd());
            // Generic arguments are written with full names in angle brackets, and a nested type
            // joins its parent with a dot rather than the runtime's plus sign.
            Assert.Equal("System.Collections.Generic.Dictionary<System.String,System.Collections.Generic.List<System.Int32>>", typeof(Dictionary<string, List<int>>).GetFriendlyName());
            Assert.Equal("Defiance.DLogger.Tracker", typeof(DLogger.Tracker).GetFriendlyName());
            Assert.True(typeof(decimal).IsSimple());
            Assert.False(typeof(string).IsSimple());
            // NoDefaultConstructor's value comes out 0, not its initializer's 5, so that instance
            // is made without running initializers; abstract Relic gives null.
            Assert.Equal("", typeof(string).GetDefaultInstance());
            Assert.IsType<Hero>(typeof(Hero).GetDefaultInstance());
            Assert.Equal(0, ((NoDefaultConstructor)typeof(NoDefaultConstructor).GetDefaultInstance()).value);
            Assert.Null(typeof(Relic).GetDefaultInstance());
        }

        [Fact]
        public void Strings()
        {
            // Capitalize turns the whole word upper case; null passes through Capitalize but
            // becomes "" in ToTitleCase.
            Assert.Equal(("HELLO", "hello", "The Great War"), ("hELLO".Capitalize(), "Hello".Lowercase(), "the GREAT war".ToTitleCase()));
            Assert.Equal((null, "", ""), (((string)null).Capitalize(), "".Lowercase(), ((string)null).ToTitleCase()));
            Assert.Equal(2, "<b>hi</b>".LengthNoHTMLTags());
            Assert.Equal("cde", "abcdefg".Slice(2, 4));
            Assert.True(" \t".IsEmpty());
            Assert.True("x".IsContent());
            Assert.Equal("my_save-1txt", "my_save-1 /?.txt".SanitizeForFileName());
            Assert.Equal(12, "<b>bold</b> text here".GetStringLengthNoHTMLTags(6));
            Assert.Equal(22, "<b>bold</b> text here".GetStringLengthNoHTMLTags(20));

            string replaced = "X and X".Replace("X", "cats", "dogs");
            Assert.Contains(replaced, new[] { "cats and cats", "dogs and dogs" });

            Assert.Equal("My Enum Value", "MyEnumValue".SpaceByCapitals());
            // Hyphens, underscores and spaces are dropped and the next letter raised; the test
            // expects the first letter to stay lower case and a trailing separator to vanish.
            Assert.Equal("fireBallSpell", "fire-ball__spell".ToPascalCase());
            Assert.Equal("fireBall", "fire ball_".ToPascalCase());
            Assert.True("apple".StartsWithVowel());
            Assert.False("".StartsWithVowel());
            Assert.Equal(("an apple", "a sword"), ("apple".WithPreposition(), "sword".WithPreposition()));
            Assert.Equal("(x)", "x".WrapParentheses());

            // Consonant + y → ies, vowel + y → s, x and ch → es, f → ves, and irregular words keep
            // their case (Child → Children) or stay as they are.
            Assert.Equal(new[] { "cities", "days", "boxes", "churches", "wolves", "Children", "sheep", "mice", "swords" },
                new[] { "city", "day", "box", "church", "wolf", "Child", "sheep", "mice", "sword" }.Select(x => x.Pluralize()));
            // Pronouns map to possessives, and the test expects the capitalized "He" to get "'s".
            Assert.Equal(new[] { "his", "mine", "He's" }, new[] { "he", "I", "He" }.Select(x => x.Possessive()));
            Assert.True("a\nb".IsMultiline());
            Assert.False("ab".IsMultiline());
            Assert.Equal((2, 0, 3), ("aaaa".Count("aa"), "abc".Count("x"), "a,b,c,".Count(",")));
            // Several separators split at once, and the trailing "::" leaves an empty last piece.
            Assert.Equal(new List<string> { "a", "b", "" }, "a--b::".Split("--", "::"));

            string text = "a long line, a long line, a long line";
            string zipped = text.ZipAndEncodeBase64();
            Assert.NotEqual(text, zipped);
            Assert.Equal(text, zipped.DecodeBase64AndUnzip());
            Assert.Equal("plain text", "plain text".DecodeBase64AndUnzip());
        }

        [Fact]
        public void Scene_helpers_measure_bounds_and_place_the_camera()
        {
            Assert.Equal("Saving", ProcessTag.Saving.AsText());

            var root = new GameObject("root");
            root.AddComponent<Renderer>().bounds = new Bounds(new Vector3(0, 0, 0), new Vector3(2, 2, 2));
            var child = new GameObject("child");
            child.transform.parent = root.transform;
            child.AddComponent<Renderer>().bounds = new Bounds(new Vector3(4, 0, 0), new Vector3(2, 2, 2));
            var hidden = new GameObject("hidden");
            hidden.transform.parent = child.transform;
            Renderer hiddenRenderer = hidden.AddComponent<Renderer>();
            hiddenRenderer.bounds = new Bounds(new Vector3(100, 0, 0), new Vector3(2, 2, 2));
            hiddenRenderer.enabled = false;

            // Root's box spans x -1..1 and the child's 3..5; the disabled renderer at 100 is
            // skipped, so the union is -1..5, centre 2 with extent 3, while y and z keep extent 1.
            Bounds bounds = root.GetBoundsWithChildren();
            Assert.Equal((2f, 0f, 0f), (bounds.center.x, bounds.center.y, bounds.center.z));
            Assert.Equal((3f, 1f, 1f), (bounds.extents.x, bounds.extents.y, bounds.extents.z));

            var empty = new GameObject("empty");
            // Setting parent removes the child from root's list; empty has no renderer, so its
            // bounds come from the child alone, centred at 4.
            child.transform.parent = empty.transform;
            Assert.Equal(4f, empty.GetBoundsWithChildren().center.x);

            var target = new GameObject("target");
            target.transform.position = new Vector3(1, 2, 3);
            target.AddComponent<Renderer>().bounds = new Bounds(new Vector3(1, 2, 3), new Vector3(2, 0, 0));
            // The camera keeps the target's x and y and ends 2 units back along z, from 3 to 1; z
            // is compared to 4 decimal places.
            Vector3 place = new GameObject("camera").AddComponent<Camera>().FocusOn(target, 1f);
            Assert.Equal(1f, place.x);
            Assert.Equal(2f, place.y);
            Assert.Equal(1f, place.z, 4);
        }
    }
}
