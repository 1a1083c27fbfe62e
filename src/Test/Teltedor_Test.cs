/*
 * Waits for LoadSceneAsync to report isDone before looking up the "Teltedor Test" object, since
 * the scene's objects don't exist until then.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using Game;

namespace Test
{
	/// <summary>
	/// Loads the Teltedor test scene and waits until its helper reports it has finished.
	/// </summary>
	public class Teltedor_Test {

		[UnityTest]
		public IEnumerator Test() {
			try
			{
				Debug.Log("Loading Teltedor_Test Scene...");
				AsyncOperation asyncSceneLoad = SceneManager.LoadSceneAsync("Teltedor_Test", LoadSceneMode.Additive);
				while (!asyncSceneLoad.isDone) {
					yield return null;
				}

				GameObject gameObjectOfInklwriterStoryTest = GameObject.Find ("Teltedor Test");
				var testComp = gameObjectOfInklwriterStoryTest.GetComponent<Teltedor.Test.TeltedorTestHelper> ();

				// The wait is capped at 100 frames; reaching the cap ends the loop without failing
				// the test.
				int remainingYields = 100;
				while(!testComp.isFinished && remainingYields > 0)
				{
					remainingYields--;
					yield return null;
				}
			}
			finally 
			{
				// Runs in finally, so timeScale is reset and the scene unloaded however the wait
				// ends.
				Time.timeScale = 1f;
				SceneManager.UnloadSceneAsync("Teltedor_Test");
			}
		}
	}
}
