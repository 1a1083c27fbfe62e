/*
 * End-to-end startup test. It loads the splash screen scene, waits up to 60 real-time seconds for
 * the Game scene to be loaded, then lets the game run 5 more seconds. The finally block resets
 * timeScale, unloads whichever of the two scenes is loaded, and turns debug test mode off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using NUnit.Framework;
using GameData;
using Utils;
using Time = UnityEngine.Time;

namespace Test
{
    public class SplashScreen_RunTest
    {
        const string splashScreenSceneName = "SplashScreen";
        const string gameSceneName = "Game";
        const float maxWaitForGameLoadSeconds = 60f;
        const float thenWaitForSeconds = 5;

        [UnityTest]
        public IEnumerator RunTest()
        {
            try
            {
                UserData.debugTestModeEnabled = true;

                Debug.Log("Loading SplashScreen Scene...");
                SceneManager.LoadScene(splashScreenSceneName, LoadSceneMode.Additive);

                // The deadline is in real time: starting 10 s after startup gives 70 s. The assert
                // inside the loop fails the test once the deadline passes.
                float waitUntilTime = Time.realtimeSinceStartup + maxWaitForGameLoadSeconds;
                while (!SceneManager.GetSceneByName(gameSceneName).isLoaded)
                {
                    Assert.IsTrue(Time.realtimeSinceStartup <= waitUntilTime);
                    yield return null;
                }

                Debug.Log("Game Scene Has Started...");
                Assert.IsTrue(SceneManager.GetSceneByName(gameSceneName).isLoaded);
                yield return new WaitForSecondsRealtime(thenWaitForSeconds);
                
            } finally {
                Time.timeScale = 1f;

                // Each unload is guarded because an early failure can leave either scene not
                // loaded.
                if (SceneManager.GetSceneByName(gameSceneName).isLoaded)
                {
                    Debug.Log("Unloading Game Scene...");
                    SceneManager.UnloadSceneAsync(gameSceneName);
                }
                
                if (SceneManager.GetSceneByName(splashScreenSceneName).isLoaded)
                {
                    Debug.Log("Unloading SplashScreen Scene...");
                    SceneManager.UnloadSceneAsync(splashScreenSceneName);
                }

                UserData.debugTestModeEnabled = false;
            }
        }
    }
}
