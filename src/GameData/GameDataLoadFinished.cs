/*
 * Combines the load tasks of the map, fact and conversation data and the market generation into
 * one task, which GameData exposes. In synchronous load mode, Awake blocks until all of them
 * finish. Both resource instances must already exist when Awake runs.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace GameData {
	public class GameDataLoadFinished : MonoBehaviour {
		public bool hasFinishedLoading {
			get {
				return _asyncLoadTask.IsCompleted;
			}
		}

		public Task asyncLoadTask {
			get {
				return _asyncLoadTask;
			}
		}

		void Awake() {
			_asyncLoadTask = Task.WhenAll(new Task[]
			{
				gameResources.mapData.asyncLoadTask,
				gameResources.factData.asyncLoadTask,
				gameResources.conversationData.asyncLoadTask,
				gameData.markets.asyncLoadTask,
			});
			if (Static.dataLoadMode == DataLoadMode.Synchronous) {
				_asyncLoadTask.Wait();
			}
		}

		private static GameResources.IGameResources gameResources => GameResources.GameResources.instance;

		private static IGameData gameData => GameData.instance;

		private Task _asyncLoadTask;
	}
}
