/*
 * Smoke test that starts the full Game scene with UserData.debugTestModeEnabled on and lets it run
 * 5 real-time seconds. It always unloads the scene and clears the flag afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using NUnit.Framework;
using NUnit.Framework.Constraints;
using GameData;
using Utils;
using UnityEngine.UI;
using Time = UnityEngine.Time;

namespace Test
{
    public class Game_RunTest
    {
        [UnityTest]
        public IEnumerator RunTest()
        {
            try
            {
                // Set before the scene loads, so the game starts in test mode.
                UserData.debugTestModeEnabled = true;

                Debug.Log("Loading Game Scene...");
                SceneManager.LoadScene("Game", LoadSceneMode.Additive);
                yield return null;

                Debug.Log("Initial setup complete. Wait for 5 more seconds...");
                yield return new WaitForSecondsRealtime(5f);
                
            } finally {
                Time.timeScale = 1f;
                SceneManager.UnloadSceneAsync("Game");
                UserData.debugTestModeEnabled = false;
            }
        }
    }
}
