/*
 * Smoke test that loads the GlobeView scene additively, runs it for 3 real-time seconds, then
 * resets timeScale and unloads it even if something throws.
 */
using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using UnityEngine.UI;

namespace Test
{
    public class GlobeView_RunTest
    {
        [UnityTest]
        public IEnumerator RunTest()
        {
            try
            {
                Debug.Log("Loading GlobeView Scene...");
                SceneManager.LoadScene("GlobeView", LoadSceneMode.Additive);

                yield return new WaitForSecondsRealtime(3f);

            } finally {
                Time.timeScale = 1f;
                SceneManager.UnloadSceneAsync("GlobeView");
            }
        }
    }
}
