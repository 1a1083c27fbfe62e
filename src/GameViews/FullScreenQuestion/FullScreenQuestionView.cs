/*
 * Shows a modal question with a title, body text and one spawned button for each possible
 * response, and pauses the game clock while it is up. ShowWithQuestion fills in the texts,
 * rebuilds the buttons from the question's list, re-arms the one-shot guard and then sets isShown.
 * Each PossibleResponse button reports its click back through DoResponseAction, which runs only
 * the first chosen action for each showing. Awake must have cached the text objects and the
 * contents container before any of these calls.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace GameViews.FullScreenQuestion
{
    /// <summary>
    /// Immutable pair of a response label and the callback to run when that response is chosen.
    /// </summary>
    public struct PossibleResponseData
    {
        private string _responseText;
        private Action _responseAction;
        
        public PossibleResponseData(string text, Action action)
        {
            _responseText = text;
            _responseAction = action;
        }
        
        public string responseText => _responseText;
        
        public Action responseAction => _responseAction;
    }


    public class FullScreenQuestionView : ShowHideViewUsingAnimatorBase, IFullScreenQuestionView
    {
        public PossibleResponse possibleResponsePrefab;

        /// <summary>
        /// Live button instances parented under the contents object; ClearPossibleResponses
        /// destroys them and empties the list before each rebuild.
        /// </summary>
        private IList<PossibleResponse> _possibleResponses = new List<PossibleResponse>();
        /// <summary>
        /// One-shot guard: the first handled click sets it, and only ShowWithQuestion resets it.
        /// </summary>
        private bool _hasActionBeenPerformed;

        private GameObject _contentsObj;
        private TMP_Text _titleText;
        private TMP_Text _contentText;
        
        public void ShowWithQuestion(QuestionData question)
        {
            titleText = question.titleText;
            contentText = question.contentText;
            possibleResponses = question.possibleResponses;
            
            _hasActionBeenPerformed = false;
            
            isShown = true;
        }

        protected override void OnShownValueChanged()
        {
            base.OnShownValueChanged();
            
            // While shown, the clock is paused under the FullScreenQuestionPause layer; hiding
            // cancels the command for that same layer.
            if (isShown)
            {
                GameData.Static.clock.PauseTime(GameData.ClockLayer.FullScreenQuestionPause);
            }
            else
            {
                GameData.Static.clock.CancelTimeCommandForLayer(GameData.ClockLayer.FullScreenQuestionPause);
            }
        }

        public string titleText
        {
            get => _titleText.text;
            set => _titleText.text = value;
        }
        
        public string contentText
        {
            get => _contentText.text;
            set => _contentText.text = value;
        }
        
        public IList<PossibleResponseData> possibleResponses
        {
            // Builds fresh data copies from the live buttons, so editing the returned list does
            // not change the displayed buttons.
            get
            {
                IList<PossibleResponseData> retval = new List<PossibleResponseData>();

                foreach (var response in _possibleResponses)
                {
                    retval.Add(new PossibleResponseData(response.responseText, response.responseAction));
                }
                
                return retval;
            }

            set
            {
                // Existing buttons are always destroyed first; a null value leaves the view with
                // no responses.
                ClearPossibleResponses();
                
                if (value != null)
                {
                    foreach (var valueStruct in value)
                    {
                        AddPossibleResponse(valueStruct);
                    }
                }
            }
        }

        private void Awake()
        {
            var canvas = gameObject.FindChildWithName("Canvas").FindChildWithName("FullScreenQuestionView");
            showHideAnimator = canvas.GetComponent<Animator>();
            
            _contentsObj = canvas.FindChildWithName("Contents");
            
            _titleText = _contentsObj.FindChildWithName("TitleText").GetComponent<TMP_Text>();
            _contentText = _contentsObj.FindChildWithName("ContentsText").GetComponent<TMP_Text>();
        }

        private void ClearPossibleResponses()
        {
            foreach (var possibleResponse in _possibleResponses)
            {
                // Unity defers Destroy until the end of the frame, but the list is cleared at once
                // so later adds start from empty.
                Destroy(possibleResponse.gameObject);
            }
            
            _possibleResponses.Clear();
        }

        private void AddPossibleResponse(PossibleResponseData responseData)
        {
            var newResponse = Instantiate(possibleResponsePrefab);
            newResponse.transform.SetParentKeepingLocalTransform(_contentsObj.transform);
            
            // owner must be set so the button's click can reach DoResponseAction.
            newResponse.owner = this;
            newResponse.responseText = responseData.responseText;
            newResponse.responseAction = responseData.responseAction;
            
            _possibleResponses.Add(newResponse);
        }

        internal void DoResponseAction(PossibleResponse response)
        {
            // Later clicks, including clicks on other buttons, are ignored until the next
            // ShowWithQuestion.
            if (!_hasActionBeenPerformed)
            {
                _hasActionBeenPerformed = true;
                
                response.responseAction();
            }
        }
    }
}
