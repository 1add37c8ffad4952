/*
 * Checks deterministic helpers: SquirrelNoise5 hashing, the seeded RandomSquirrelNoise and its
 * range extensions, the RegionalInfo culture snapshot and ZipUtility. Noise overloads are compared
 * against the folding they are expected to follow. Extra coordinates fold into one index by adding
 * each coordinate times a prime, and the index and seed then go to Generate. Random output is
 * checked for ranges and for repeatability under one seed, not for exact values, except for one
 * seed whose first value is known. Zip tests build a temporary folder and delete it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Defiance;
using SquirrelNoise5;
using Xunit;
using Noise = SquirrelNoise5.SquirrelNoise5;

namespace Defiance.Tests
{
    public class RandomAndOtherTests
    {
        [Fact]
        public void SquirrelNoise5_folds_dimensions_into_one_index_and_scales_to_zero_to_one()
        {
            // Generate(index, seed) is the base function. The int and uint seed overloads agree,
            // and an int index is taken as its uint bits, so -1 matches uint.MaxValue.
            Assert.Equal(Noise.Generate(5, 9), Noise.GetNoiseUint(5, 9u));
            Assert.Equal(Noise.GetNoiseUint(5, uint.MaxValue), Noise.GetNoiseUint(5, -1));
            Assert.NotEqual(Noise.GetNoiseUint(5, 1), Noise.GetNoiseUint(5, 2));
            Assert.NotEqual(Noise.GetNoiseUint(5, 1), Noise.GetNoiseUint(6, 1));
            // Two dimensions fold as x + PRIME1*y, so (2, 3) becomes 2 + PRIME1*3. Three and four
            // dimensions add PRIME2*z and PRIME3*w, with unchecked letting the sums wrap as uint
            // arithmetic does.
            Assert.Equal(Noise.Generate((uint)(2 + Noise.PRIME1 * 3), 9), Noise.GetNoiseUint(2, 3, 9u));
            Assert.Equal(Noise.GetNoiseUint(2, 3, 9u), Noise.GetNoiseUint(2, 3, 9));
            Assert.Equal(Noise.Generate(unchecked((uint)(2 + Noise.PRIME1 * 3 + Noise.PRIME2 * 4)), 9), Noise.GetNoiseUint(2, 3, 4, 9));
            Assert.Equal(Noise.GetNoiseUint(2, 3, 4, 9u), Noise.GetNoiseUint(2, 3, 4, 9));
            Assert.Equal(Noise.Generate(unchecked((uint)(2 + Noise.PRIME1 * 3 + Noise.PRIME2 * 4 + Noise.PRIME3 * 5)), 9), Noise.GetNoiseUint(2, 3, 4, 5, 9u));
            Assert.Equal(Noise.GetNoiseUint(2, 3, 4, 5, 9u), Noise.GetNoiseUint(2, 3, 4, 5, 9));

            // Zero-to-one divides the uint by 2^32, so values fall in [0, 1); six decimal places
            // of precision allow for float rounding.
            Assert.Equal(Noise.GetNoiseUint(7, 9) / 4294967296.0, Noise.GetNoiseZeroToOne(7, 9), 6);
            Assert.Equal(Noise.GetNoiseUint(7, 8, 9) / 4294967296.0, Noise.GetNoiseZeroToOne(7, 8, 9u), 6);
            var values = new List<float>();
            for (int i = 0; i < 500; i++)
            {
                values.Add(Noise.GetNoiseZeroToOne(i, 3u));
                values.Add(Noise.GetNoiseZeroToOne(i, i, 3));
                values.Add(Noise.GetNoiseZeroToOne(i, 1, 2, 3u));
                values.Add(Noise.GetNoiseZeroToOne(i, 1, 2, 3));
                values.Add(Noise.GetNoiseZeroToOne(i, 1, 2, 3, 4u));
                values.Add(Noise.GetNoiseZeroToOne(i, 1, 2, 3, 4));
            }
            Assert.All(values, x => Assert.InRange(x, 0f, 1f));
            // 3000 samples averaging between 0.45 and 0.55 is a coarse check that the values are
            // spread evenly.
            Assert.InRange(values.Average(), 0.45, 0.55);
        }

        [Fact]
        public void RandomSquirrelNoise_repeats_for_a_seed()
        {
            // Two instances with the same seed produce the same stream.
            var a = new RandomSquirrelNoise(42);
            var b = new RandomSquirrelNoise(42);
            Assert.Equal(Enumerable.Range(0, 5).Select(x => a.Next()), Enumerable.Range(0, 5).Select(x => b.Next()));
            Assert.Equal(a.NextDouble(), b.NextDouble());
            Assert.InRange(a.NextDouble(), 0.0, 1.0);
            // Next never returns a negative number.
            Assert.All(Enumerable.Range(0, 100).Select(x => a.Next()), x => Assert.True(x >= 0));
            // The first noise value of this seed is int.MinValue, which has no positive counterpart.
            Assert.Equal(int.MaxValue, new RandomSquirrelNoise(1337238937).Next());
            // Generate and GeneratePercent pass the instance's seed as the last argument to the
            // static noise, so with seed 42, Generate(3, 4) equals GetNoiseUint(3, 4, 42).
            Assert.Equal((int)Noise.GetNoiseUint(3, 4, 42), a.Generate(3, 4));
            Assert.Equal(a.Generate(3, 4, 5), b.Generate(3, 4, 5));
            Assert.Equal(Noise.GetNoiseZeroToOne(3, 4, 42), a.GeneratePercent(3, 4));
            Assert.Equal(Noise.GetNoiseZeroToOne(3, 42), a.GeneratePercent(3));
            Assert.Equal(Noise.GetNoiseZeroToOne(3, 4, 5, 42), a.GeneratePercent(3, 4, 5));
            Assert.NotEqual(a.Generate(1), new RandomSquirrelNoise(43).Generate(1));

            // StringToInt depends only on the string's content, and the string constructor equals
            // seeding with StringToInt.
            Assert.Equal(RandomSquirrelNoise.StringToInt("orc"), RandomSquirrelNoise.StringToInt("o" + "rc"));
            Assert.NotEqual(RandomSquirrelNoise.StringToInt("orc"), RandomSquirrelNoise.StringToInt("ork"));
            Assert.Equal(new RandomSquirrelNoise(RandomSquirrelNoise.StringToInt("orc")).Generate(8), new RandomSquirrelNoise("orc").Generate(8));
        }

        [Fact]
        public void RandomSquirrelNoise_extensions_stay_in_their_ranges()
        {
            var r = new RandomSquirrelNoise("dungeon");
            for (int x = 0; x < 300; x++)
            {
                // InRange is inclusive, so these asserts only bound the values: Random(6) within 0
                // to 6, d20 within 1 to 20 and RandomRange(3, 5) within 3 to 5.
                Assert.InRange(r.Random(6), 0, 6);
                Assert.InRange(r.Random(6, x), 0, 6);
                Assert.InRange(r.Random(6, x, 2), 0, 6);
                Assert.InRange(r.d20(x), 1, 20);
                Assert.InRange(r.RandomRange(3, 5), 3, 5);
                Assert.InRange(r.RandomRange(3, 5, x), 3, 5);
                Assert.InRange(r.RandomRange(3, 5, x, 2), 3, 5);
                // Roll(100, ...) succeeds at all 300 positions, while Roll(50, ...) fails at least
                // once.
                Assert.True(r.Roll(100, x));
                Assert.True(r.Roll(100, x, 2));
            }
            Assert.Equal(r.Random(6, 11), new RandomSquirrelNoise("dungeon").Random(6, 11));
            // 2000 d20 draws hit every face from 1 to 20.
            Assert.Equal(Enumerable.Range(1, 20), Enumerable.Range(0, 2000).Select(r.d20).Distinct().OrderBy(x => x));
            Assert.Contains(false, Enumerable.Range(0, 300).Select(x => r.Roll(50, x, 1)));

            IReadOnlyCollection<string> names = new[] { "a", "b", "c" };
            Assert.Contains(RandomSquirrelNoiseExtensions.ChooseOne(names, r), names);
            Assert.Contains(names.ChooseOne(r, 4), names);
            Assert.Equal(names.ChooseOne(r, 4, 5), names.ChooseOne(new RandomSquirrelNoise("dungeon"), 4, 5));
            // ChooseOne on an empty collection returns null.
            Assert.Null(new string[0].ChooseOne(r, 1));
            // GetHashSQN5 on an int hashes its decimal text, so 123 gives StringToInt("123").
            Assert.Equal(RandomSquirrelNoise.StringToInt("123"), 123.GetHashSQN5());
        }

        [Fact]
        public void RegionalInfo_snapshots_the_current_culture()
        {
            // CurrentInfo mirrors CultureInfo.CurrentCulture: ToString gives the culture name,
            // ToDataDictionary holds 13 entries with group sizes written like "(3)", and ToDebug
            // starts with a header followed by tab-indented fields.
            RegionalInfo info = RegionalInfo.CurrentInfo;
            Assert.Equal(CultureInfo.CurrentCulture.Name, info.ToString());
            Dictionary<string, string> data = info.ToDataDictionary();
            Assert.Equal(13, data.Count);
            Assert.Equal(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, data["Decimal Separator"]);
            Assert.Equal("(" + string.Join(",", CultureInfo.CurrentCulture.NumberFormat.NumberGroupSizes) + ")", data["Digit Grouping Scheme"]);
            Assert.StartsWith($"System Regional Info:\n\tName: {info.name}\n\tNative Name: ", info.ToDebug());
        }

        [Fact]
        public void ZipUtility_packs_a_folder_or_files_flat()
        {
            // Each run gets its own temporary folder, and the sub-folder checks that nested files
            // are left out.
            string folder = Path.Combine(Path.GetTempPath(), "zip-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(folder, "b.txt"), "beta");
            File.WriteAllText(Path.Combine(folder, "sub", "c.txt"), "gamma");
            try
            {
                // The folder zip holds only top-level files, stored by name; a trailing separator
                // gives the same two entries.
                using (var archive = new ZipArchive(ZipUtility.GetFolderAsZipStream(folder)))
                {
                    Assert.Equal(new[] { "a.txt", "b.txt" }, archive.Entries.Select(x => x.FullName).OrderBy(x => x));
                    using (var reader = new StreamReader(archive.GetEntry("b.txt").Open()))
                        Assert.Equal("beta", reader.ReadToEnd());
                }
                using (var archive = new ZipArchive(ZipUtility.GetFolderAsZipStream(folder + Path.DirectorySeparatorChar)))
                    Assert.Equal(2, archive.Entries.Count);

                string output = Path.Combine(folder, "picked.zip");
                // GetFilesAsZipStream writes to the given output path, keeps the argument order
                // and stores each file under its bare name.
                using (var archive = new ZipArchive(ZipUtility.GetFilesAsZipStream(output, Path.Combine(folder, "sub", "c.txt"), Path.Combine(folder, "a.txt"))))
                {
                    Assert.Equal(new[] { "c.txt", "a.txt" }, archive.Entries.Select(x => x.FullName));
                    using (var reader = new StreamReader(archive.GetEntry("c.txt").Open()))
                        Assert.Equal("gamma", reader.ReadToEnd());
                }
            }
            finally
            {
                Directory.Delete(folder, true);
                // folder + ".zip" is deleted too, as the file the folder zips are expected to
                // leave behind.
                File.Delete(folder + ".zip");
            }
        }
    }
}
