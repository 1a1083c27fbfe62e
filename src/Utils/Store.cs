using System;
using StoreSdk;

namespace Utils
{
	/// <summary>
	/// The distribution store the game runs under: sign-in name, the ownership check, stats and
	/// achievements. currentStore is never null.
	/// </summary>
	public static class Store
	{
		/// <summary>
		/// What the ownership check answered.
		/// </summary>
		public enum ValidationResult
		{
			Passed,
			Uncertain,
			Failed,
		}

		/// <summary>
		/// A store service. The getters and setters answer false when the store refuses or
		/// doesn't hold the value.
		/// </summary>
		public interface IStore
		{
			bool isInitialised { get; }
			/// <summary>Null until someone is signed in.</summary>
			string displayName { get; }

			void Initialise();
			void ShutDown();
			/// <summary>Checks that the player owns the game; the answer comes on the main thread.</summary>
			void ValidateAsync(Action<ValidationResult> onValidated);

			bool GetIfHasAchievement(string achievementName, out bool hasAchievement);
			bool GiveAchievement(string achievementName);
			bool ClearAchievement(string achievementName);

			bool GetStat(string statName, out int value);
			bool GetStat(string statName, out float value);
			bool SetStat(string statName, int value);
			bool SetStat(string statName, float value);

			void ResetStatsAndAchievements();
		}

		public static readonly IStore currentStore = new ClientStore();

		/// <summary>
		/// The store behind the store SDK's client.
		/// </summary>
		class ClientStore : IStore
		{
			public bool isInitialised { get { return StoreClient.isInitialised; } }
			public string displayName { get { return StoreClient.signedInUserName; } }

			public void Initialise()
			{
				StoreClient.Init();
			}

			public void ShutDown()
			{
				StoreClient.Shutdown();
			}

			public void ValidateAsync(Action<ValidationResult> onValidated)
			{
				StoreClient.CheckOwnershipAsync(answer =>
				{
					var result = answer == OwnershipAnswer.Owned ? ValidationResult.Passed
						: (answer == OwnershipAnswer.Unknown ? ValidationResult.Uncertain : ValidationResult.Failed);
					UnityEngine.EngineLoop.Post(() => onValidated(result));
				});
			}

			public bool GetIfHasAchievement(string achievementName, out bool hasAchievement)
			{
				hasAchievement = StoreClient.HasAchievement(achievementName);
				return true;
			}

			public bool GiveAchievement(string achievementName)
			{
				return StoreClient.SetAchievement(achievementName);
			}

			public bool ClearAchievement(string achievementName)
			{
				return StoreClient.ClearAchievement(achievementName);
			}

			public bool GetStat(string statName, out int value)
			{
				return StoreClient.GetStat(statName, out value);
			}

			public bool GetStat(string statName, out float value)
			{
				return StoreClient.GetStat(statName, out value);
			}

			public bool SetStat(string statName, int value)
			{
				return StoreClient.SetStat(statName, value);
			}

			public bool SetStat(string statName, float value)
			{
				return StoreClient.SetStat(statName, value);
			}

			public void ResetStatsAndAchievements()
			{
				StoreClient.ResetAllStats(true);
			}
		}
	}
}
