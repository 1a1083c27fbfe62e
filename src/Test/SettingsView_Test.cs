/*
 * Smoke test that loads the SettingsView_Test scene and runs it for a fixed number of frames
 * rather than seconds, then resets timeScale and unloads it.
 */
using System.Collections;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using UnityEngine.UI;

namespace Test
{
    public class SettingsView_Test
    {
        [UnityTest]
        public IEnumerator RunTest()
        {
            try
            {
                Debug.Log("Loading SettingsView_Test Scene...");
                SceneManager.LoadScene("SettingsView_Test", LoadSceneMode.Additive);
                int waitFrame = 0;
                // An int compared with 90f: the body runs 90 times, for waitFrame 0 through 89.
                while (waitFrame < 90f)
                {
                    yield return null;
                    waitFrame++;
                }
            }
            finally
            {
                Time.timeScale = 1f;
                SceneManager.UnloadSceneAsync("SettingsView_Test");
            }
        }
    }
}
