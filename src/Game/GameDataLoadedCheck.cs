/*
 * On Awake, if no game data is loaded yet, switches to synchronous loading and adds the "GameData"
 * scene; if data already exists the object destroys itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game {
    public class GameDataLoadedCheck : MonoBehaviour {
        void Awake() {
            if (GameData.Static.gameData == null) {
                GameData.Static.EnableSynchronousDataLoading();
                SceneManager.LoadScene("GameData", LoadSceneMode.Additive);
            }
            else {
                Destroy(gameObject);
            }
        }
    }
}
