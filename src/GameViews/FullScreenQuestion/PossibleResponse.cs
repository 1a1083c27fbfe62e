/*
 * A single clickable answer in the full-screen question. A click is forwarded to the owning view,
 * which decides whether the action runs, and setting the label also renames the GameObject.
 */
using System;
using TMPro;
using UnityEngine;

namespace GameViews.FullScreenQuestion
{
    public class PossibleResponse : MonoBehaviour
    {
        public Action responseAction;
        public FullScreenQuestionView owner;
        
        private TMP_Text _responseText;
        
        public string responseText
        {
            get => _responseText.text;
            set
            {
                _responseText.text = value;
                UpdateName();
            }
        }
        
        public void OnClicked()
        {
            owner.DoResponseAction(this);
        }

        private void Awake()
        {
            _responseText = gameObject.FindChildWithName("Text").GetComponent<TMP_Text>();
        }

        private void UpdateName()
        {
            // An empty label yields "(Unnamed)_Response"; the label "Yes" yields "Yes_Response".
            var newName = responseText == "" ? "(Unnamed)" : responseText;
            gameObject.name = newName + "_Response";
        }
    }
}
