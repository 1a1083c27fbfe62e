/*
 * Drives the Fogg speech-bubble panel. It queues FoggBubbleItems and shows one at a time by
 * instantiating a prefab under an anchor, advancing when the bubble body is clicked. It also runs
 * a negotiation flow for journeys that leave later. Selecting a city on the globe checks whether a
 * bribe is possible. Button presses then move bribeState from Initial to Items to Confirm, ending
 * with bribe buttons that call the player's bribe method. Awake subscribes three DynamicEvent
 * handlers, which OnDestroy removes. Update fades the panel's CanvasGroup alpha toward 0 or 1
 * depending on whether the player is without Fogg.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Game;
using Game.UserInput;
using Game.Player;
using GameData;
using GameResources.MapData;
using Utils;
using GameObject = UnityEngine.GameObject;

using Constants = Game.Player.Constants;

namespace GameViews.BottomNav
{
    public class FoggPanelView : MonoBehaviour, IFoggPanelView
    {
        //PUBLIC
        public float foggFadeSpeed = 2f;
        /// <summary>
        /// Seconds to wait through WaitForSeconds before a bribe or can't-bribe bubble appears.
        /// </summary>
        public float pauseBeforeBribeOptions = 0.4f;

        public BottomNavViewHealth health;
        public FoggSpeechBubbleView speechBubbleViewPrefab;
        /// <summary>
        /// Null when no bubble is on screen. showingSpeechBubble is derived from it.
        /// </summary>
        FoggSpeechBubbleView currentSpeechBubbleView;
        /// <summary>
        /// Created in Awake. Any queue method called before Awake would hit null.
        /// </summary>
        List<FoggBubbleItem> foggBubbleQueue;

        public GameObject bubbleAnchor;

        /// <summary>
        /// The journey under negotiation. It is cleared when the player cannot afford it or selects
        /// another city.
        /// </summary>
        IJourneyInfo journeyForBribe;

        EventHandler<DynamicEvent.Args> _mouseDownHandler;

        //PRIVATE
        private static IGame game { get { return Game.Static.game; } }
        private GameData.IGameData gameData { get { return GameData.Static.gameData; } }
        private IPlayer player { get { return game.player; } }
        private static GameController gameController { get { return Game.Static.gameController; } }

        //CALLBACK ASSIGNMENT
        // UI callback functions convention, start with "Click..."

        public void ClickFogg()
        {
            game.globeControls.FocusOnPlayer();
        }

        public void ClearFoggBubbles()
        {
            // Drops pending bubbles and hides the current one without advancing to another.
            foggBubbleQueue.Clear();
            HideCurrentFoggBubble();
        }

        public bool AddFoggBubble(FoggBubbleItem data)
        {
            // While the player is without Fogg, nothing is queued and the caller gets false.
            if (player.withoutFogg)
            {
                return false;
            }

            // An invalid item is dropped, but the queue still advances and the method still
            // returns true.
            if (data.IsValid())
            {
                foggBubbleQueue.Add(data);
            }

            // Advance to the next bubble if none are showing
            if (currentSpeechBubbleView == null)
            {
                AdvanceFoggBubbleQueue();
            }

            return true;
        }

        public void AdvanceFoggBubbleQueue()
        {
            HideCurrentFoggBubble();

            if (foggBubbleQueue.Count > 0)
            {
                ShowFoggBubble(foggBubbleQueue[0]);
                // The head is removed only after it is shown. ShowFoggBubble never reads the
                // queue, so the order does not matter.
                foggBubbleQueue.RemoveAt(0);
            }
        }

        FoggSpeechBubbleView ShowFoggBubble(FoggBubbleItem data)
        {
            // Each bubble is a new prefab instance, and the click handlers are attached to that
            // instance.
            currentSpeechBubbleView = Instantiate(speechBubbleViewPrefab);
            currentSpeechBubbleView.transform.SetParent(bubbleAnchor.transform, false);
            currentSpeechBubbleView.Show();
            currentSpeechBubbleView.SetData(data);
            currentSpeechBubbleView.OnClickSpeechBubble += HandleOnClickSpeechBubble;
            currentSpeechBubbleView.OnClickButton += HandleOnClickButton;

            return currentSpeechBubbleView;
        }

        void HandleOnClickSpeechBubble(FoggSpeechBubbleView bubbleView)
        {
            AdvanceFoggBubbleQueue();

            // Clicking the bubble body rather than a button abandons any negotiation in progress.
            if (bribeState != BribeState.BribeStateNone)
            {
                bribeState = BribeState.BribeStateNone;
            }
        }

        void HandleOnClickButton(FoggSpeechBubbleButtonView buttonView)
        {
            // If the button was a bribe button: No further bribes allowed
            if (buttonView.GetType() == typeof(FoggSpeechBubbleBribeButtonView))
            {
                HandleOnClickBribeButton((FoggSpeechBubbleBribeButtonView)buttonView);
            }
            // If a standard button was pressed move on to the next string of bribe interaction
            else if (bribeState == BribeState.BribeStateInitial)
            {
                ShowBribeItemHelpBubble();
            }
            else if (bribeState == BribeState.BribeStateItems || bribeState == BribeState.BribeStateConfirm)
            {
                ShowBribeConfirmBubble();
            }
        }

        void HandleOnClickBribeButton(FoggSpeechBubbleBribeButtonView buttonView)
        {
            // Spends the bribe for the number of days on the pressed button, then clears every
            // bubble.
            player.BribeJourneyNumberOfDays(journeyForBribe, buttonView.days);
            ClearFoggBubbles();
        }

        #region Bubbles with bribes

        FoggSpeechBubbleView ShowFoggBubbleWithBribes(string text, IList<BribeChoice> bribeChoices, int additionalFundsRequired)
        {
            var foggBubble = ShowFoggBubbleWithBribes(text, bribeChoices);
            // Adds the extra-funds line using the whole-pound ticket cost passed in.
            foggBubble.ShowAdditionalFundsText(additionalFundsRequired);
            return foggBubble;
        }

        FoggSpeechBubbleView ShowFoggBubbleWithBribes(string text, IList<BribeChoice> bribeChoices)
        {
            // The bubble is shown directly, bypassing both the queue and the without-Fogg check.
            // The caller hides any current bubble first.
            var foggBubble = ShowFoggBubble(new FoggBubbleItem(text));

            for (int i = 0; i < bribeChoices.Count; i++)
            {
                foggBubble.AddBribeButton(bribeChoices[i]);
            }

            return foggBubble;
        }

        #endregion

        // Hides the current fogg bubble
        void HideCurrentFoggBubble()
        {
            if (currentSpeechBubbleView != null)
            {
                currentSpeechBubbleView.Hide();
                currentSpeechBubbleView = null;
            }
        }

#region Bribes

        void OnGlobeSelectedCity(ICityInfo destinationCity)
        {
            // Any city selection cancels a pending negotiation. A null city or a story in progress
            // stops here.
            ClearBribeBubblesFromQueue();

            if (destinationCity != null && !gameController.storyIsInProgress)
            {
                IJourneyInfo journey = player.CurrentAvailableJourneyFor(destinationCity);
                if (journey != null)
                {
                    CheckForBribeOnJourney(journey);
                }
            }
        }

        BribeState bribeState = BribeState.BribeStateNone;

        enum BribeState
        {
            BribeStateNone,
            BribeStateInitial,
            BribeStateItems,
            BribeStateConfirm,
        }

        void CheckForBribeOnJourney( IJourneyInfo journey )
        {
            // Only journeys the player can take on a later sailing can be negotiated.
            if ( !player.journeysAvailableToLeaveLater.Contains(journey) )
            {
                return;
            }

            int daysUntilJourneyLeaves = player.DaysUntilNextSailingOf(journey);
            Utils.Time timeOfDay = gameData.clock.currentTimeOfDay;

            journeyForBribe = journey;

            // A bribe is offered if the next sailing is more than a day away. Otherwise the
            // current time must fall between the morning constant and the journey's departure
            // time. Example: with 2 days to go, a bribe is offered at any hour; with 1 day to go,
            // it is offered only inside that time window.
            if (( timeOfDay >= Constants.kPlayerMorningTime && timeOfDay < journey.info.departureTime ) || daysUntilJourneyLeaves > 1 )
            {
                // The delayed bubble checks journeyForBribe again after the wait, so a selection
                // that clears it meanwhile suppresses the bubble.
                StartCoroutine(ShowBribeBubbleAfterDelay(pauseBeforeBribeOptions));
            }
            else
            {
                StartCoroutine(ShowCantBribeBubbleAfterDelay(pauseBeforeBribeOptions));
            }
        }

        IEnumerator ShowCantBribeBubbleAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            ShowCantBribeBubble();
        }

        void ShowCantBribeBubble()
        {
            if (journeyForBribe != null )
            {
                // The text comes from the ink content. It is raised as an event so it passes
                // through the same queueing handler as other bubbles. Empty or whitespace text
                // shows nothing.
                string text = TextMarkup.Parse(game.TextFromInkAt(":fogg_route_cant_be_bribed"));

                if (!text.IsNullOrWhiteSpace())
                {
                    ClearFoggBubbles();

                    DynamicEvent.Raise(
                        "AddFoggSpeechBubbleToQueue",
                        new Dictionary<string, object>
                        {
                            { "string", text }
                        }
                    );
                }
            }
        }

        IEnumerator ShowBribeBubbleAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            ShowBribeBubble();
        }

        void ShowBribeBubble()
        {
            if (journeyForBribe != null)
            {
                string bribeSuggestionText = TextGen.NegotiateSuggestion();
                ClearFoggBubbles();
                AddFoggBubble(new FoggBubbleItem(bribeSuggestionText, "Negotiate!"));

                // Sets the Initial state, so the bubble's standard button leads to the item-help
                // step.
                bribeState = BribeState.BribeStateInitial;
            }
        }

        void ShowBribeItemHelpBubble()
        {
            string bribeTextForPlayer = TextGen.NegotiateItemAidTextForJourneyOnDay( journeyForBribe, (int)player.dayOfWeek );
            // Without item help text, the flow goes straight to the confirm step.
            if (bribeTextForPlayer == "")
            {
                ShowBribeConfirmBubble();
                return;
            }
            
            ClearFoggBubbles();
            AddFoggBubble(new FoggBubbleItem(bribeTextForPlayer, "Continue..."));

            // Sets the Items state, so the Continue button leads to the confirm step.
            bribeState = BribeState.BribeStateItems;
        }

        void ShowBribeConfirmBubble()
        {
            AddBribeConfirmBubbleToQueue();

            bribeState = BribeState.BribeStateConfirm;
        }

        void AddBribeConfirmBubbleToQueue()
        {
            foggBubbleQueue.Clear();
            HideCurrentFoggBubble();

            IList<BribeChoice> bribeChoices = player.BribeChoicesForJourney(journeyForBribe);
            // The first choice's price decides affordability, so the list must hold at least one
            // choice.
            MoneyValue bribeCost = bribeChoices[0].price;
            MoneyValue ticketCost = gameData.journeyData.CostOfTicketForJourney(journeyForBribe);

            // Show "can't afford bribe"
            if (bribeCost + ticketCost > player.money)
            {
                string text = "";
                if (ticketCost > player.money)
                {
                    text = $"We can't afford the ticket, let alone anything more!";
                }
                else if (bribeCost > player.money)
                {
                    text = $"They're asking for {TextGen.Money.PriceInPounds(bribeCost)}: more than we can pay.";
                }
                else
                {
                    text = $"They're asking for {TextGen.Money.PriceInPounds(bribeCost)}, which would leave us with too little to afford the ticket.";
                }

                AddFoggBubble(new FoggBubbleItem(text));
                // Clearing the journey stops any later step from acting on it.
                journeyForBribe = null;
            }

            // Otherwsie, show "ticket expensive" bubble if applicable
            else if (ticketCost.pounds > 0)
            {
                ShowFoggBubbleWithBribes(bribeChoices[0].labelText, bribeChoices, (int)ticketCost.pounds);
            }

            // Otherwise, show normal "sounds reasonable" bubble
            else
            {
                ShowFoggBubbleWithBribes(bribeChoices[0].labelText, bribeChoices);
            }
        }

        public void ClickBackground()
        {
            // A background click ends the negotiation and hides the bubble but keeps queued
            // bubbles.
            bribeState = BribeState.BribeStateNone;
            HideCurrentFoggBubble();
        }

        void ClearBribeBubblesFromQueue()
        {
            foggBubbleQueue.Clear();
            bribeState = BribeState.BribeStateNone;
            journeyForBribe = null;
        }

#endregion

        //UNITY METHODS

        EventHandler<DynamicEvent.Args> _addFoggSpeechBubbleToQueueHandler;
        EventHandler<DynamicEvent.Args> _clickCityOnGlobeButtonHandler;

        // Awake is called when the script instance is being loaded.
        void Awake()
        {
            // The panel needs a CanvasGroup on the same GameObject, because Update and
            // InitialiseFoggAlpha use it.
            foggPanelCanvasGroup = GetComponent<CanvasGroup>();

            _addFoggSpeechBubbleToQueueHandler = DynamicEvent.AddListener(
                "AddFoggSpeechBubbleToQueue",
                (src, args) =>
                {
                    // The event data must carry the bubble text under the key "string".
                    string fogg_text = (string)args.data["string"];
                    AddFoggBubble(new FoggBubbleItem(fogg_text));
                    // Advance to the next bubble if none are showing
                    if (!showingSpeechBubble)
                    {
                        AdvanceFoggBubbleQueue();
                    }
                });

            _clickCityOnGlobeButtonHandler = DynamicEvent.AddListener(
                "GlobeSelectedCity",
                (src, args) =>
                {
                    OnGlobeSelectedCity((ICityInfo)args.data["city"]);
                });

            _mouseDownHandler = DynamicEvent.AddListener(
                Game.UserInput.Constants.kEvent_UserAnyHeldMouse_Begin,
                (src, args) =>
                {
                    // A press anywhere except on the hovered bubble clears the queue and the
                    // current bubble.
                    if (this.showingSpeechBubble && !currentSpeechBubbleView.hovering)
                    {
                        ClearFoggBubbles();
                    }
                });

            foggBubbleQueue = new List<FoggBubbleItem>();
        }

        public bool showingSpeechBubble { get { return currentSpeechBubbleView != null; } }

        // Use this for initialization
        void Start()
        {
            InitialiseFoggAlpha();
        }

        CanvasGroup foggPanelCanvasGroup;

        // Update is called every frame, if the MonoBehaviour is enabled.
        void Update()
        {
            // The alpha moves by at most speed times frame time per frame. At speed 2, a full fade
            // from 0 to 1 takes half a second.
            foggPanelCanvasGroup.alpha = Utils.Maths.MoveTowards(foggPanelCanvasGroup.alpha, targetFoggAlpha, foggFadeSpeed * UnityEngine.Time.deltaTime);
        }

        /// <summary>
        /// The target is 0 when there is no player or the player is without Fogg, and 1 otherwise.
        /// </summary>
        float targetFoggAlpha { get { return Game.Static.player == null ? 0 : Game.Static.player.withoutFogg ? 0f : 1f; } }

        public void InitialiseFoggAlpha()
        {
            // Snaps straight to the target so the panel does not fade in on start.
            foggPanelCanvasGroup.alpha = targetFoggAlpha;
        }

        private void OnDestroy()
        {
            // Unsubscribing stops the event system from calling handlers on a destroyed view.
            DynamicEvent.RemoveListener("AddFoggSpeechBubbleToQueue", _addFoggSpeechBubbleToQueueHandler);
            DynamicEvent.RemoveListener(Game.UserInput.Constants.kEvent_UserAnyHeldMouse_Begin, _mouseDownHandler);
            DynamicEvent.RemoveListener("GlobeSelectedCity", _clickCityOnGlobeButtonHandler);
        }
	}
}
