/*
 * Shows a chosen story chunk with a chosen skin. Each time the view reports completion, it hides
 * the view, resets story chunks while keeping logic state, clears it, and replays after one
 * second, looping for testing. The polar_death entry loads read_final_newspaper instead, after
 * seeding a read count and setting youre_dead to 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameViews.Story {
	public class StoryViewTester : MonoBehaviour {
		
		public GameObject storyView;
		
		public enum ContentToTest {
			london,
			paris_first_time,
			nice,
			alexandria,
			amsterdam,
			batavia_intro,
			beijing,
			belem_day,
			bloemfontein,
			burlington,
			cambridge_night,
			paris_to_amsterdam,
			copenhagen,
			prologue,
			nice_to_rome,
			read_newspaper,
			polar_death,
			generic_explore_content,
			novorossiysk,
			ending_text
		}

		private StoryView _storyView;
		
		public ContentToTest contentToTest;
		public StorySkin skin;
		
		
		void Start () {
			_storyView = storyView.GetComponent<StoryView> ();
			
			ShowStory ();
			
			// StoryViewContents.OnContinueSelected raises this event when the continue element is
			// chosen.
			DynamicEvent.AddListener("StoryViewDidComplete", delegate {
				
				_storyView.HideAndThenDoAction(() => {
                    _storyView.story.state.ResetChunksPreservingLogic();
					_storyView.ClearStory();
					
					AfterDelay(1.0f, ShowStory);
				});
				
			});
		}

		void AfterDelay(float delayTime, Action action) {
			StartCoroutine (AfterDelayCoroutine (delayTime, action));
		}

		IEnumerator AfterDelayCoroutine(float delay, Action action) {
			yield return new WaitForSeconds (delay);
			action ();
		}

		private void ShowStory() {
			var contentName = contentToTest.ToString();
			if (contentName == "polar_death") {
				contentName = "read_final_newspaper";
				_storyView.story.state.CurrentLogicContext.ReadCounts[":foggdies_polar:__default_paragraph_0"] = 1;
				_storyView.story.state.SetVariable("youre_dead", 1);
			}
			_storyView.SetupStory (contentName, skin);
			_storyView.Show ();

			// The prologue skin also needs the scene's /Background/Panel image turned on.
			if (skin == StorySkin.Prologue) {
				GameObject.Find("/Background/Panel").GetComponent<UnityEngine.UI.Image>().enabled = true;
			}
			
		}
		
		void Update () {
		}
	}
}
