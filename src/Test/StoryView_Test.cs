/*
 * Smoke test that loads the StoryView_Test scene additively, runs it for 5 real-time seconds, then
 * resets timeScale and unloads it even on failure.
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
    public class StoryView_Test
    {
        [UnityTest]
        public IEnumerator RunTest()
        {
            try
            {
                Debug.Log("Loading StoryView_Test Scene...");
                SceneManager.LoadScene("StoryView_Test", LoadSceneMode.Additive);
                yield return new WaitForSecondsRealtime(5f);
                
            }
            finally
            {
                Time.timeScale = 1f;
                SceneManager.UnloadSceneAsync("StoryView_Test");
            }
        }
    }
}
