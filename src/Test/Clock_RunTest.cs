/*
 * Play-mode test of ClockView's show and hide cycle. It loads the Clock_Test scene, gets the clock
 * through ClockViewRef, and checks isShown, isVisible, isFullyVisible and isFullyHidden at each
 * stage. Setting isShown takes effect at once, visibility changes one frame later, and the fully
 * shown or hidden state is expected within 2 real-time seconds.
 */
using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using UnityEngine.UI;
using GameViews;

namespace Test
{
    public class Clock_RunTest
    {
        [UnityTest]
        public IEnumerator RunTest()
        {
            try
            {
                Debug.Log("Loading Clock_Test Scene...");
                SceneManager.LoadScene("Clock_Test", LoadSceneMode.Additive);

                // LoadScene completes on the next frame, so the scene's objects can only be found
                // after this yield.
                yield return null;

                GameObject gameObject = Utils.GameObject.FindRootObjectWithName("ClockViewRef");
                Assert.IsNotNull(gameObject);
                ClockViewRef clockViewRef = gameObject.GetComponent<ClockViewRef>();
                Assert.IsNotNull(clockViewRef);

                ClockView clockView = clockViewRef.clockView;
                Assert.IsNotNull(clockView);
                // A freshly loaded clock starts fully hidden.
                Assert.IsFalse(clockView.isShown);
                Assert.IsTrue(clockView.isFullyHidden);
                Assert.IsFalse(clockView.isFullyVisible);
                Assert.IsFalse(clockView.isVisible);

                // Waiting without showing confirms the clock does not reveal itself.
                yield return new WaitForSecondsRealtime(2f);

                Assert.IsFalse(clockView.isShown);
                Assert.IsTrue(clockView.isFullyHidden);
                Assert.IsFalse(clockView.isFullyVisible);
                Assert.IsFalse(clockView.isVisible);

                Debug.Log("Reveal clock...");
                clockView.isShown = true;

                // In the same frame, isShown has flipped but the view is still fully hidden.
                Assert.IsTrue(clockView.isShown);
                Assert.IsTrue(clockView.isFullyHidden);
                Assert.IsFalse(clockView.isFullyVisible);
                Assert.IsFalse(clockView.isVisible);

                yield return null;

                // One frame later the view has started appearing: it is visible but not yet fully
                // visible.
                Assert.IsTrue(clockView.isShown);
                Assert.IsFalse(clockView.isFullyHidden);
                Assert.IsFalse(clockView.isFullyVisible);
                Assert.IsTrue(clockView.isVisible);

                // WaitForSecondsRealtime ignores Time.timeScale, so 2 s here is real time even if
                // the scene changes the scale.
                yield return new WaitForSecondsRealtime(2f);

                Assert.IsTrue(clockView.isShown);
                Assert.IsFalse(clockView.isFullyHidden);
                Assert.IsTrue(clockView.isFullyVisible);
                Assert.IsTrue(clockView.isVisible);
                
                Debug.Log("Hide clock...");
                clockView.isShown = false;

                // Hiding mirrors showing: the clock is still fully visible this frame, partly
                // visible next frame, and fully hidden after 2 s.
                Assert.IsFalse(clockView.isShown);
                Assert.IsFalse(clockView.isFullyHidden);
                Assert.IsTrue(clockView.isFullyVisible);
                Assert.IsTrue(clockView.isVisible);
                
                yield return null;

                Assert.IsFalse(clockView.isShown);
                Assert.IsFalse(clockView.isFullyHidden);
                Assert.IsFalse(clockView.isFullyVisible);
                Assert.IsTrue(clockView.isVisible);

                yield return new WaitForSecondsRealtime(2f);

                Assert.IsFalse(clockView.isShown);
                Assert.IsTrue(clockView.isFullyHidden);
                Assert.IsFalse(clockView.isFullyVisible);
                Assert.IsFalse(clockView.isVisible);

                Debug.Log("Done.");
                
            } finally {
                // Runs in finally, so a failed assertion still restores timeScale and unloads the
                // scene.
                Time.timeScale = 1f;
                SceneManager.UnloadSceneAsync("Clock_Test");
            }
        }
    }
}
