/*
 * Writes one tagged log entry and one coded error through DLogger, prints where log files go, then
 * prints three seeded d20 rolls and a line built by the string, number and enum extensions.
 */
using System;
using Defiance;
using SquirrelNoise5;

// A game's code logging, rolling dice and formatting text through the library.
DLogger.Log("The example has started.", ProcessTag.Core, ProcessTag.AlwaysDisplay);
DLogger.Error(101, "The quest giver could not be found.", ProcessTag.Quests);
Console.WriteLine("Log files are written to " + DLogger.FolderPath);

var random = new RandomSquirrelNoise("example-seed");
Console.WriteLine("Three seeded d20 rolls: " + new[] { random.d20(1), random.d20(2), random.d20(3) }.ToStringList());
Console.WriteLine($"Found {"wolf".Pluralize()}, {"apple".WithPreposition()} and {3.ToStringPlusMinus()} {ProcessTag.GameOver.ToSpacedString()} points.");
