/*
 * Smoke test that loads the Animatable_Test scene additively and lets it run for 3 real-time
 * seconds. It passes unless something throws.
 */
using NUnit.Framework;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;

namespace Test
{
    public class Animatable_RunTest
    {
        [UnityTest]
        public IEnumerator RunTest()
        {
            try
            {
                Debug.Log("Loading Animatable_Test Scene...");
                SceneManager.LoadScene("Animatable_Test", LoadSceneMode.Additive);
                yield return new WaitForSecondsRealtime(3f);
            }
            finally
            {
                // Restored in finally so a scene that changed timeScale cannot slow later tests.
                Time.timeScale = 1f;
                SceneManager.UnloadSceneAsync("Animatable_Test");
            }
        }
    }
}
