/*
 * Settings menu view, shown and hidden through an Animator on its "SettingsView" child. While
 * shown it pauses the game clock on the ExternalPause layer, and hiding cancels only that layer's
 * command. Its buttons play a click sound when a game exists and open the settings subview, the
 * credits, or confirmation questions for restart, exit and feedback. The restart and exit answers
 * fade the screen out before acting. Feedback opens a prefilled mail, optionally after uploading
 * the latest save with Parse on a worker thread and waiting for the resulting reference.
 */
using System;
using System.Collections.Generic;
using Game;
using GameData;
using GameViews.FullScreenQuestion;
using GameViews.Story;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using GameObject = UnityEngine.GameObject;
using Parse;
using System.Threading.Tasks;
using GameData.Multiplayer.Parse;
using TMPro;

namespace GameViews.Settings
{
	public class SettingsView : ShowHideViewUsingAnimatorBase, ISettingsView
	{
		#region Inspector

		public LastSavedTimeText lastSavedTime;
		public TMP_Text seedStringText;
		public TMP_Text gameVersionText;
		public SettingsCog settingsCog;
		public Impl.SettingsSubview settingsSubview;

		#endregion



		#region Public properties

		/// <summary>
		/// Passes straight through to the cog component's isShown.
		/// </summary>
		public bool showSettingsCog {
			get { return settingsCog.isShown; }
			set { settingsCog.isShown = value; }
		}
		
#endregion



#region Public methods

        public void PressEnterKey()
        {
        
        }
        
        /// <summary>
        /// Back closes the settings subview if it is open and otherwise the whole view, so one
        /// press backs out one level.
        /// </summary>
        public void PressBackKey()
        {
			if(game != null)
			{
            	game.gameAudio.sfxController.PlayUIClickSFX();
			}

            if (settingsSubview.isShown)
            {
                settingsSubview.Hide();
            }
            else
            {
                Hide();
            }
        }
        
#endregion


		
#region Overrides of ShowHideViewBase

		/// <summary>
		/// Runs once the hide has completed; the last-saved label is refreshed then rather than
		/// while it is visible.
		/// </summary>
		protected override void OnFullyHiddenEnd()
		{
			base.OnFullyHiddenEnd();
			lastSavedTime.Refresh();
		}
		
		protected override void OnFullyHiddenBegin()
		{
			base.OnFullyHiddenBegin();
			// Hides the subview as the hide begins, so the next show opens on the main menu.
			settingsSubview.Hide();
		}

		protected override void OnShownValueChanged()
		{
			base.OnShownValueChanged();
			if (isShown)
			{
				// Uses its own clock layer, so closing the view cancels only this pause and leaves
				// other layers' commands in place.
				clock.PauseTime(ClockLayer.ExternalPause);
			}
			else
			{
				clock.CancelTimeCommandForLayer(ClockLayer.ExternalPause);
			}
		}
		
		#endregion
		


#region Event handlers

        public void OnClickedBackground()
		{
			if(game != null)
			{
            	game.gameAudio.sfxController.PlayUIClickSFX();
			}
			
			// Closes through the game controller rather than calling Hide() directly; the globe
			// camera event takes the same route.
			gameController.HideSettingsView();
		}
		
		public void OnClickedClose()
		{
			if(game != null)
			{
            	game.gameAudio.sfxController.PlayUIClickSFX();
			}
		
			gameController.HideSettingsView();
		}
		
		public void OnClickedCredits()
		{
			if(game != null)
			{
            	game.gameAudio.sfxController.PlayUIClickSFX();
			}
			
			// Credits open over this view, which stays shown.
			creditsView.isShown = true;
		}
		
		public void OnClickedRestartGame()
		{
			if(game != null)
			{
            	game.gameAudio.sfxController.PlayUIClickSFX();
			}

			// Show the confirmation alert
			QuestionData question = default(QuestionData);
			// Each response pairs a label with a callback; the question view stays open until a
			// callback sets isShown to false.
			question.titleText = "Restart Game?";
			question.contentText = "Are you sure you want to abandon this trip around the world? You will return to London and lose all progress.";
			question.possibleResponses = new List<PossibleResponseData>() {
				new PossibleResponseData("Restart", () => {
					// Restart the game

					// Hide this view
					Hide();
	
					// Hide the confirm question
					fullScreenQuestionView.isShown = false;

					// Show a loading screen (which will wait until the game is restarted before hiding itself)
					fadeOutView.ShowAndThenDoAction(() => {
						// With no game there is nothing to restart, so the fade is undone and the
						// screen returns to view.
						if(game != null)
						{
							game.gameAudio.sfxController.PlayUIClickSFX();
							game.Restart();
						}
						else
						{
							fadeOutView.isShown = false;
						}
					});
				}),
				new PossibleResponseData("Cancel", () => {
					// Cancel
					fullScreenQuestionView.isShown = false;

					if(game != null)
					{
						game.gameAudio.sfxController.PlayUIClickSFX();
					}
				})
			};
			fullScreenQuestionView.ShowWithQuestion(question);
		}
		
		public void OnClickedExit()
		{
			if(game != null)
			{
            	game.gameAudio.sfxController.PlayUIClickSFX();
			}
			
			// Show the confirmation alert
			QuestionData question = default(QuestionData);
			question.titleText = "Exit Game?";
			question.contentText = "Are you sure you want to exit the game?";
			question.possibleResponses = new List<PossibleResponseData>() {
				new PossibleResponseData("Yes", () => {
					// Exit the game

					// Hide this view
					Hide();
	
					// Hide the confirm question
					fullScreenQuestionView.isShown = false;
	
					if(game != null)
					{
						game.gameAudio.sfxController.PlayUIClickSFX();
					}

					// Show a loading screen
					fadeOutView.ShowAndThenDoAction(() => {
						if(game != null)
						{
							// Exit runs only after the fade has finished showing.
							game.Exit();
						}
						else
						{
							fadeOutView.isShown = false;
						}
					});
				}),
				new PossibleResponseData("No", () => {
					// Cancel
					fullScreenQuestionView.isShown = false;

					if(game != null)
					{
						game.gameAudio.sfxController.PlayUIClickSFX();
					}
				})
			};
			fullScreenQuestionView.ShowWithQuestion(question);
		}

		public void OnClickedSettingsButton()
		{
			if(game != null)
			{
            	game.gameAudio.sfxController.PlayUIClickSFX();
			}
			
			settingsSubview.Show();
		}

		public void OnClickedSendFeedback()
		{
			if(game != null)
			{
            	game.gameAudio.sfxController.PlayUIClickSFX();
			}

			// Show the confirmation alert
			QuestionData question = default(QuestionData);
			question.titleText = "Send save file?";
			question.contentText = "Would you like to upload your current save along with this email? If you're reporting a problem, uploading will help us resolve it.";
			question.possibleResponses = new List<PossibleResponseData>() {
				new PossibleResponseData("Attach save file", () => {
					// Both send choices hide this view before the mail is prepared, so the upload
					// question can appear on its own.
					Hide();
					DoSendFeedback(true);
					fullScreenQuestionView.isShown = false;
				}),
				new PossibleResponseData("Message only", () => {
					Hide();
					DoSendFeedback(false);
					fullScreenQuestionView.isShown = false;
				}),
				new PossibleResponseData("Cancel", () => {
					// Cancel
					Hide();
					fullScreenQuestionView.isShown = false;
				})
			};
			fullScreenQuestionView.ShowWithQuestion(question);
		}

		public void OnClickedPostersAndMore()
		{
			if(game != null)
			{
            	game.gameAudio.sfxController.PlayUIClickSFX();
			}
			
			// Opens a fixed web page with the platform's URL handler.
			Application.OpenURL("http://www.studio.example/store");
		}

        #endregion



		#region System messages
		
	    void Awake()
	    {
			GameObject canvas = gameObject.FindChildWithName("Canvas");
			GameObject settingsView = canvas.FindChildWithName("SettingsView");
			// The child must exist under "Canvas"; the animator is set here, before Start.
			showHideAnimator = settingsView.GetComponent<Animator>();

			// Registered here and removed in OnDestroy, so a destroyed view no longer reacts to
			// camera interaction.
			_eventHelper.AddListener("UserInteractedWithGlobeCamera", (object src, DynamicEvent.Args data) => OnUserInteractedWithGlobeCamera());
	    }
	    
	    void Start()
	    {
			seedStringText.text = seedStringInfoString;
			// With no version number the label text becomes null instead of showing "Version: ".
			gameVersionText.text = appVersionNumber != null ? "Version: " + appVersionNumber.versionNumberString : null;
	    }
	    
	    void OnDestroy()
	    {
			// Called just before the gameObject is removed from the scene
			_eventHelper.RemoveAllListeners();
		}

		#endregion


		
		string seedStringInfoString {
			get
			{
				// The seed text is empty when no random source exists.
				return "This playthrough's seed:\n" + (GameData.Static.random != null ? GameData.Static.random.currentSeedString : "");
			}
		}


		static IMutableClock clock
		{
			get
			{
				return GameData.Static.clock;
			}
		}
		
		static IFullScreenQuestionView fullScreenQuestionView
		{
			get
			{
				return Static.fullScreenQuestionView;
			}
		}
		
		static Credits.ICreditsView creditsView
		{
			get
			{
				return Static.creditsView;
			}
		}
		
		static IShowHideView fadeOutView
		{
			get
			{
				return Static.fadeOutView;
			}
		}
		
		/// <summary>
		/// May be null, so every click sound is guarded by a check on it.
		/// </summary>
		static IGame game
		{
			get
			{
				return Game.Static.game;
			}
		}
		
		static GameController gameController
		{
			get
			{
				return Game.Static.gameController;
			}
		}

		static IVersionNumber appVersionNumber
		{
			get
			{
				return GameData.Static.appVersionNumber;
			}
		}
		
		void OnUserInteractedWithGlobeCamera()
		{
			gameController.HideSettingsView();
		}


        void DoSendFeedback(bool sendSaveFile)
        {
            // Builds and opens the mail. saveDataRef is null when no upload took place; otherwise
            // it holds an object id or a failure message.
            Action<string> openEmailAction = saveDataRef => {
                string subject = "80 Days Feedback";
                string body = " Version Number: " + GameData.Static.appVersionNumber.versionNumberString + "\n";
                if (saveDataRef != null)
                {
                    // A null ref adds no line; after an upload the id or failure text follows the
                    // label.
                    body += (sendSaveFile ? " Save Upload Ref: " + saveDataRef : "") + "\n";
                }

                IStoryView storyView = global::GameViews.Static.storyView;
                if (storyView != null && storyView.hasStory)
                {
                    body += "\n Current Story Content (remove if not relevant):\n\n";
                    String textToInclude = storyView.currentText;
                    const int characterLimit = 1000;
                    // Keeps only the last 1000 characters; e.g. 1500 characters of story become
                    // "<snip> " plus the final 1000, 1007 characters in all.
                    if (textToInclude.Length > characterLimit)
                    {
                        textToInclude = "<snip> " + textToInclude.Substring(textToInclude.Length - characterLimit);
                    }
                    body += textToInclude;
                    body += "\n";
                }

                body += "\n Please add your feedback:";

                string recipient = "80days-feedback-desktop@studio.example";

                string mailToLink = "mailto:" + recipient + "?subject=" + Utils.WWW.EscapeURL(subject);
                if (body != null)
                    mailToLink += "&body=" + Utils.WWW.EscapeURL(body);

                // Only the subject and body values go through the escape call; the mailto prefix
                // and separators stay as they are.
                Application.OpenURL(mailToLink);
            };

            if (sendSaveFile) {
                    // With no save data the upload is skipped and the mail opens without a
                    // reference, as for "Message only".
                    byte[] saveData = game != null ? game.latestSaveData : null;
                    if (saveData != null) {
                    // Show a loading screen while we're uploading
                    QuestionData question = default(QuestionData);
                    question.titleText = "Uploading Save";
                    question.contentText = "Please wait while we upload your current save...";
                    // Shown with no responses, as a waiting screen that closes only when the mail
                    // opens.
                    fullScreenQuestionView.ShowWithQuestion(question);

                    // Each upload outcome handled below completes it with a string: the object id
                    // on success, or a failure message.
                    TaskCompletionSource<string> saveRefTCS = new TaskCompletionSource<string>();
                    Task<string> saveRefTask = saveRefTCS.Task;

                    // Runs off the main thread; the file is uploaded first because the record
                    // below refers to the saved file.
                    Task.Run(() => {
                        ParseFile saveUploadFile = new ParseFile("Save Data", saveData);
                        saveUploadFile.SaveAsync().ContinueWith(task1 => {
                            if (!task1.IsFaulted && !task1.IsCanceled) {
                                ParseObject saveUploadObject = ParseObject.Create("FeedbackSaveUpload");
                                saveUploadObject.ACL = ParseHelpers.defaultACL;
                                saveUploadObject["SaveData"] = saveUploadFile;
                                saveUploadObject["buildVersion"] = appVersionNumber.versionWithTimeStamp;
                                // The trailing Wait holds this continuation until the record's
                                // save has finished and set the result.
                                saveUploadObject.SaveAsync().ContinueWith(task2 => {
                                    if (!task2.IsFaulted && !task2.IsCanceled) {
                                        saveRefTCS.SetResult(saveUploadObject.ObjectId);
                                    }
                                    else {
                                        saveRefTCS.SetResult("Save Object Upload Failed");
                                    }
                                }).Wait();
                            }
                            else {
                                saveRefTCS.SetResult("Save File Upload Failed");
                            }
                        });
                    });

                    // when task completes (on main thread)
                    saveRefTask.ContinueWithOnMainThread(task => {
                        // Runs on the main thread, where Application.OpenURL and the question view
                        // are used.
                        openEmailAction(task.Result);
                        fullScreenQuestionView.Hide();
                    });
                    // Returns so that the mail opens only from the continuation, and not also
                    // immediately below.
                    return;
                }
            }

            openEmailAction(null);
        }

        /// <summary>
        /// Holds the listener added in Awake so OnDestroy can remove it.
        /// </summary>
        DynamicEventHelper _eventHelper = new DynamicEventHelper();

        class UploadFailedException : Exception
        {
            public UploadFailedException(string message) : base(message) { }
        }
	}
}
