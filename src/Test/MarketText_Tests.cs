/*
 * Checks that market item data loads. It opens the GameData scene synchronously if it isn't
 * already loaded, then reads GameResources.Static.itemData.items; the test fails only if that read
 * throws.
 */
using System.Collections;
using System.Collections.Generic;
using GameResources;
using GameResources.Items;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;
using GameData;

namespace Test
{
    public class MarketText_Tests
    {
        const string gameDataSceneName = "GameData";

        [UnityEngine.TestTools.UnityTest]
        public IEnumerator Test()
        {
            try
            {
                UserData.debugTestModeEnabled = true;
                // Skips loading when GameData is already open, since additively loading it again
                // would add a second copy.
                if (!SceneManager.GetSceneByName(gameDataSceneName).isLoaded)
                {
                    Debug.Log("Loading GameData Scene...");
                    GameData.Static.EnableSynchronousDataLoading();
                    SceneManager.LoadScene(gameDataSceneName, LoadSceneMode.Additive);
                    yield return null;
                }

                // The value is discarded; only an exception from the read matters. The GameData
                // scene is left loaded.
                _ = GameResources.Static.itemData.items;
            }
            finally { UserData.debugTestModeEnabled = false; }

            yield return null;
        }
    }
}
