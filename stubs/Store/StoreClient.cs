// Stand-in for the distribution store's SDK (sign-in, ownership check, stats and achievements).
// Nobody is signed in and the ownership check always answers Failed. Stats and achievements are
// held in memory for the run.
using System;
using System.Collections.Generic;

namespace StoreSdk
{
	public enum OwnershipAnswer
	{
		Owned,
		Unknown,
		Failed,
	}

	public static class StoreClient
	{
		static bool _initialised;
		static string _signedInUserName;
		static readonly Dictionary<string, int> _intStats = new Dictionary<string, int>();
		static readonly Dictionary<string, float> _floatStats = new Dictionary<string, float>();
		static readonly HashSet<string> _achievements = new HashSet<string>();

		public static bool isInitialised { get { return _initialised; } }

		/// <summary>Null while nobody is signed in.</summary>
		public static string signedInUserName { get { return _initialised ? _signedInUserName : null; } }

		public static bool Init()
		{
			_initialised = true;
			return true;
		}

		public static void Shutdown()
		{
			_initialised = false;
		}

		/// <summary>Answers Failed, always, on a worker thread.</summary>
		public static void CheckOwnershipAsync(Action<OwnershipAnswer> onAnswer)
		{
			System.Threading.Tasks.Task.Run(() => onAnswer(OwnershipAnswer.Failed));
		}

		public static bool GetStat(string name, out int value)
		{
			return _intStats.TryGetValue(name, out value);
		}

		public static bool GetStat(string name, out float value)
		{
			return _floatStats.TryGetValue(name, out value);
		}

		public static bool SetStat(string name, int value)
		{
			_intStats[name] = value;
			return true;
		}

		public static bool SetStat(string name, float value)
		{
			_floatStats[name] = value;
			return true;
		}

		public static bool HasAchievement(string name)
		{
			return _achievements.Contains(name);
		}

		public static bool SetAchievement(string name)
		{
			_achievements.Add(name);
			return true;
		}

		public static bool ClearAchievement(string name)
		{
			_achievements.Remove(name);
			return true;
		}

		public static void ResetAllStats(bool includingAchievements)
		{
			_intStats.Clear();
			_floatStats.Clear();
			if (includingAchievements)
			{
				_achievements.Clear();
			}
		}
	}
}
