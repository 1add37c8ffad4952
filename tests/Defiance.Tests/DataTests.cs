/*
 * Tests the data helpers on fixture classes declared here: a cache of value pairs looked up from
 * either side, conversion between types whose fields share names, reflection on members, parsing
 * text to value types, and type lookup by namespace, base type and assembly. The Saves namespace
 * repeats Item and Sword by name so conversion and lookup can be seen to match by name. Tests here
 * hook the static DLogger.OnWriteLog, and the DLogger collection keeps xUnit from running them in
 * parallel with the other tests in it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Defiance;
using Xunit;

namespace Defiance.Tests
{
    /// <summary>
    /// Carries a private field with a set value, readable only through Secret, and a list field for
    /// the list-reading helpers.
    /// </summary>
    public class Hero
    {
        public string name;
        public int level;
        private string secret = "hidden";
        public List<Item> items = new List<Item>();
        public string Title { get; set; }
        public int GetLevel() { return level; }
        public string Secret => secret;
    }

    /// <summary>
    /// Shares field names with Hero, the private secret included, without being related to it, so a
    /// Hero reaches it only by name matching.
    /// </summary>
    public class HeroRecord
    {
        public string name;
        public int level;
        private string secret;
        public string Secret => secret;
    }

    public class Veteran : Hero { }

    public class Item { public string label; }
    public class Sword : Item { public int damage; }
    public abstract class Relic : Item { }
    /// <summary>
    /// Has no parameterless constructor, and its initializer value 5 lets a test see whether
    /// initializers ran.
    /// </summary>
    public class NoDefaultConstructor { public int value = 5; public NoDefaultConstructor(int value) { } }
}

namespace Defiance.Tests.Saves
{
    public class Item { public string label; }
    public class Sword : Item { public int damage; }
}

namespace Defiance.Tests
{
    [Collection("DLogger")]
    public class DataTests
    {
        [Fact]
        public void CacheHelper_finds_value_pairs_both_ways_and_follows_its_add_rules()
        {
            var cache = new CacheHelper<int, string>();
            cache.Add(1, "one");
            // Built at run time, so the later lookups by the literal "two" show that values match
            // by equality, not by reference.
            string built = new string('t', 1) + "wo";

            Assert.True(cache.ContainsA(1));
            Assert.Equal("one", cache.GetBByA(1));
            Assert.Equal(1, cache.GetBy("one"));
            Assert.True(cache.TryAddIfNeitherExists(2, built));
            Assert.Equal(2, cache.GetAByB("two"));
            // Refused because "two" is already a value, though 3 is a new key.
            Assert.False(cache.TryAddIfNeitherExists(3, "two"));
            Assert.False(cache.TryAddIfANotExists(1, "uno"));
            // Only the key is checked, so a second pair with the value "one" goes in, yet GetAByB
            // still gives 1, the key of the first pair holding it.
            Assert.True(cache.TryAddIfANotExists(3, "one"));
            Assert.Equal(1, cache.GetAByB("one"));
            Assert.False(cache.TryAddIfBNotExists(4, "one"));
            // Only the value is checked, so key 1 gains a second pair; the pairs now run (1, one),
            // (2, two), (3, one), (1, three), which puts "two" at index 1.
            Assert.True(cache.TryAddIfBNotExists(1, "three"));
            Assert.Equal(1, cache.IndexOfB("two"));

            int calls = 0;
            Assert.Equal("ten", cache.GetOrAdd(10, a => { calls++; return "ten"; }));
            Assert.Equal("ten", cache.GetOrAdd(10, a => { calls++; return "other"; }));
            Assert.Equal(1, calls);

            cache.Clear();
            Assert.False(cache.Contains(1));
            // Assert.Throws matches the exact type, so the test expects the base Exception itself
            // for a key that is gone.
            Assert.Throws<Exception>(() => cache.GetBByA(1));
        }

        [Fact]
        public void CastingHelper_copies_fields_by_name_and_lists_element_by_element()
        {
            var hero = new Hero { name = "Ayla", level = 7 };
            // Converting by type name returns both ends; the new HeroRecord gets name, level and
            // the private secret copied by field name.
            var (from, to) = CastingHelper.Instance.Convert(hero, "HeroRecord");
            var record = Assert.IsType<HeroRecord>(to);
            Assert.Same(hero, from);
            Assert.Equal(("Ayla", 7, "hidden"), (record.name, record.level, record.Secret));
            Assert.Same(hero, CastingHelper.Instance.Convert(hero, typeof(Hero)).to);

            // Private fields of a base class are copied by name, or as they are to a class that shares that base.
            Assert.Equal("hidden", ((HeroRecord)CastingHelper.Instance.Convert(new Veteran(), typeof(HeroRecord)).to).Secret);
            // Changes the private field so the next conversion can show that Veteran receives the
            // current value, not the initializer's.
            typeof(Hero).GetField("secret", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(hero, "told");
            Assert.Equal("told", ((Veteran)CastingHelper.Instance.Convert(hero, typeof(Veteran)).to).Secret);

            var items = new List<Item> { new Sword { label = "edge", damage = 4 }, new Item { label = "rope" } };
            // The list is rebuilt element by element, each element going to the same-named type in
            // the target namespace, so the Sword stays a Sword and keeps its damage.
            var saved = (List<Saves.Item>)CastingHelper.Instance.Convert(items, typeof(List<Saves.Item>)).to;
            var sword = Assert.IsType<Saves.Sword>(saved[0]);
            Assert.Equal(("edge", 4), (sword.label, sword.damage));
            Assert.Equal("rope", Assert.IsType<Saves.Item>(saved[1]).label);

            Assert.Equal(5, CastingHelper.Instance.GetValueAsType<int>("5"));
            Assert.Equal(ProcessTag.Saving, CastingHelper.Instance.GetValueAsType<ProcessTag>(9));
            Assert.Equal("", CastingHelper.Instance.GetValueAsType<string>(null));
            Assert.Equal("edge", CastingHelper.Instance.GetValueAsType<Saves.Sword>(items[0]).label);
        }

        [Fact]
        public void CastingHelper_lists_the_concrete_types_of_a_base_type()
        {
            Assert.Equal(new[] { typeof(Item), typeof(Sword) }, CastingHelper.Instance.GetCastableTypes(typeof(Item)).OrderBy(x => x.Name));
            Assert.Equal(new[] { "Item", "Sword" }, CastingHelper.Instance.GetCastableTypeNames(typeof(Item)).OrderBy(x => x));
            Assert.Equal(typeof(Sword), CastingHelper.Instance.GetCastableTypeByName(typeof(Item), "Sword"));

            var seen = new List<LogData>();
            DLogger.OnWriteLog += seen.Add;
            // Relic is abstract and so not castable: the lookup gives null and logs code 317,
            // caught by the temporary handler.
            Assert.Null(CastingHelper.Instance.GetCastableTypeByName(typeof(Item), "Relic"));
            DLogger.OnWriteLog -= seen.Add;
            Assert.Contains(seen, x => x.code == 317);
        }

        [Fact]
        public void UtilityReflection_reads_and_writes_members_and_finds_types()
        {
            var hero = new Hero { level = 3, items = new List<Item> { new Item() } };
            FieldInfo level = typeof(Hero).GetField("level");
            PropertyInfo title = typeof(Hero).GetProperty("Title");

            // GetFieldType gives a field's type, a property's type and a method's return type, and
            // throws ArgumentException for a constructor.
            Assert.Equal(typeof(int), level.GetFieldType());
            Assert.Equal(typeof(string), title.GetFieldType());
            Assert.Equal(typeof(int), typeof(Hero).GetMethod("GetLevel").GetFieldType());
            Assert.Throws<ArgumentException>(() => typeof(Hero).GetConstructor(Type.EmptyTypes).GetFieldType());

            Assert.Equal(3, level.GetFieldValueOrDefault(hero));
            Assert.Null(level.GetFieldValueOrDefault(null));
            Assert.Equal(3, level.GetFieldValueOrDefault<int>(hero));
            Assert.Single(typeof(Hero).GetField("items").GetFieldList(hero));
            Assert.Null(level.GetFieldList(hero));

            level.SetField(hero, 9);
            title.SetField(hero, (object)"Sir");
            Assert.Equal((9, "Sir"), (hero.level, hero.Title));
            Assert.Throws<ArgumentException>(() => typeof(Hero).GetMethod("GetLevel").SetField(hero, 1));

            Assert.True(typeof(List<string>).IsIList(out Type element));
            Assert.Equal(typeof(string), element);
            Assert.False(typeof(string).IsIList());

            Assert.True(typeof(Hero).CanBeConstructed());
            Assert.False(typeof(Relic).CanBeConstructed());
            Assert.IsType<Hero>(typeof(Hero).Construct());
            Assert.Null(typeof(NoDefaultConstructor).Construct());
        }

        [Fact]
        public void ParseToValueType_parses_each_value_type_and_gives_0_for_bad_text()
        {
            Assert.Equal(-5, "-5".ParseToValueType(typeof(int)));
            // Text that doesn't parse gives 0 of the target type, as do out-of-range values such
            // as "-9" as ulong and "300" as byte.
            Assert.Equal(0, "five".ParseToValueType(typeof(int)));
            Assert.Equal(7u, "7".ParseToValueType(typeof(uint)));
            Assert.Equal(2.5f, "2.5".ParseToValueType(typeof(float)));
            Assert.Equal(0.25, "0.25".ParseToValueType(typeof(double)));
            Assert.Equal(-9L, "-9".ParseToValueType(typeof(long)));
            Assert.Equal(0ul, "-9".ParseToValueType(typeof(ulong)));
            Assert.Equal((short)3, "3".ParseToValueType(typeof(short)));
            Assert.Equal((ushort)0, "x".ParseToValueType(typeof(ushort)));
            Assert.Equal((byte)0, "300".ParseToValueType(typeof(byte)));
            Assert.Equal((sbyte)-1, "-1".ParseToValueType(typeof(sbyte)));
            Assert.Equal(true, "yes".ParseToValueType(typeof(bool)));
            Assert.Equal(ProcessTag.Core, "Core".ParseToValueType(typeof(ProcessTag)));
            Assert.Equal("text", "text".ParseToValueType(typeof(string)));
            // The word "null" gives null even for int, and a class such as Hero gets the text back
            // unchanged.
            Assert.Null("null".ParseToValueType(typeof(int)));
            Assert.Equal("{}", "{}".ParseToValueType(typeof(Hero)));
        }

        [Fact]
        public void UtilityReflection_finds_types_by_namespace_inheritance_and_assembly()
        {
            string assembly = typeof(Hero).Assembly.GetName().Name;
            // Only the two types in Defiance.Tests.Saves match, not those of Defiance.Tests, and
            // an unknown assembly name gives an empty result.
            Assert.Equal(new[] { typeof(Saves.Item), typeof(Saves.Sword) },
                UtilityReflection.GetAllTypesInNamespace("Defiance.Tests.Saves", assembly).OrderBy(x => x.Name));
            Assert.Empty(UtilityReflection.GetAllTypesInNamespace("Defiance.Tests.Saves", "NoSuchAssembly"));
            // Unlike GetCastableTypes, this includes abstract Relic and Item itself; the Saves
            // types share names but not the base.
            Assert.Equal(new[] { typeof(Item), typeof(Relic), typeof(Sword) },
                UtilityReflection.GetAllInheritingTypes(typeof(Item)).OrderBy(x => x.Name));
            Assert.Same(typeof(Hero).Assembly, UtilityReflection.GetAssemblyByName(assembly));
            Assert.Null(UtilityReflection.GetAssemblyByName(null));
        }
    }
}
