using UnityEngine;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;
using QFSW.QC;
using Defiance;
using Newtonsoft.Json;


namespace Defiance
{
	/// <summary>
	/// An ErrorSeverity value is supposed to represent how important it is that a given problem is addressed.
	/// </summary>
	public enum ErrorSeverity
	{
		/// <summary>
		/// Values skip numbers, leaving gaps between levels; compare by value, not by position.
		/// </summary>
		None = 0,
		Benign = 1,
		Risky = 3,
		Critical = 5,
	}
	
	/// <summary>
	/// A ProcessTag value is one of the core processes used by log system to filter through noise.
	/// </summary>
	public enum ProcessTag
	{
		/// <summary>
		/// Starts at 1, so a default ProcessTag of 0 matches no member.
		/// </summary>
		Error = 1,
		Tracker,
		Logger,
		
		/// <summary>
		/// Obsolete members keep their slots so later values do not shift.
		/// </summary>
		[Obsolete]
		Exception,
		[Obsolete]
		Warning,
		
		Assert,
		AlwaysDisplay,
		/// <summary>
		/// Explicitly pinned to 9 so everything after keeps fixed numbers; adding members above it
		/// must not push past 8.
		/// </summary>
		Saving = 9,
		Loading,
		Serialization,
		Combat,
		Facts,
		WorldGen,
		HistoryGen,
		TextGen,
		JIT,
		SimulationReports,
		Archopedia,
		Files,
		GeneratingDefaultInstance,
		Dungeon,
		Travel,
		BugReporting,
		Town,
		Building,
		Ruins,
		GUI,
		AI,
		Merchant,
		EventLog,
		LoggerEx,
		SpriteCache,
		Input,
		Spells,
		Personality,
		Conversation,
		Heroes,
		Job,
		Messenger,
		SearchSystem,
		Core,
		World,
		VideoCapture,
		Inventory,
		BirdsEyeView,
		Item,
		ObjectDataAccessor,
		TODO,
		DesignData,
		CodeGenerator,
		FormulaParser,
		Battle,
		Quests,
		Encounters,
		GameOver,
		Audio,
		Settings,
		Animation,
		RefillableCache,
		Stats,
		Location,
		Buffs,
		DeveloperTools,
		ServerRequest,
		Analytics,
		SteamAPI,
		TownTheme,
	}
}
