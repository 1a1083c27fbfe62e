/*
 * Shows a horizontally scrolling strip of info cards and keeps one card centred. Assigning
 * infoCards rebuilds the strip only when the list actually changes. UpdateView destroys the old
 * views, instantiates one prefab per displayable card, subscribes to its OnClick and parents it
 * under the Info Cards container. Positioning tweens the PositionTween content so that a chosen
 * card's local x moves to the content origin. Bookends are sized so that the first and last cards
 * can reach the canvas centre. The target is the best card after a rebuild or full hide, the
 * nearest card after a drag ends, or the clicked card.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game;
using GameData;
using GameData.Clues;
using GameData.Multiplayer;
using TMPro;

namespace GameViews.InfoCard {
	public interface IInfoCardsView : IShowHideView {
		string title { get; set; }
		bool hasInfoCards { get; }
		IList<InfoCard> infoCards { get; set; }
		int numInfoCardSubviews { get; }
		int centreInfoCardIndex { get; set; }
	}
	
	
	public class InfoCardsView : ShowHideViewUsingAnimatorBase, IInfoCardsView {

        public ClueCardView clueCardPrefab;
        public EmbarkCardView embarkCardPrefab;
        public DepartureCardView departureCardPrefab;
        public GhostCardView ghostCardPrefab;

		/// <summary>
		/// Holds one view per displayable entry of infoCards, in order; skipped cards leave no
		/// view, so indexes in the two lists can differ.
		/// </summary>
		private IList<InfoCardView> infoCardViews = new List<InfoCardView>();
        private int _centreInfoCardIndex = 0;
        private Canvas canvas;
        private HorizontalLayoutGroup infoCardsLayoutGroup;
        private PositionTween positionTween;
        private RectTransform infoCardContainer;
        private LayoutElement leftBookend; //only exists to push content so info card 0 starts in the centre
        private LayoutElement rightBookend; //only exists to push content so info n ends in the centre
        
        // ---------------------------------------------------------------------
        // PROPERTIES
        // ---------------------------------------------------------------------

        private IList<InfoCard> _infoCards;
        public IList<InfoCard> infoCards {
	        get => _infoCards;
	        // Rebuilds when the list goes from null to non-null or back, or when the contents
	        // differ element by element under SequenceEqual's Equals. An equal list is still
	        // stored, but no views are rebuilt.
	        set {
		        if ((_infoCards != null) != (value != null) ||
		            (_infoCards != null && !_infoCards.SequenceEqual(value))) {
			        _infoCards = value;
			        UpdateView();
		        } else {
			        _infoCards = value;
		        }
	        }
        }

        public int numInfoCardSubviews => infoCardViews.Count;

        /// <summary>
        /// The centring maths uses the clue prefab's preferred width for every card type.
        /// </summary>
        private float infoCardWidth => clueCardPrefab.GetComponent<LayoutElement>().preferredWidth;

        /// <summary>
        /// Clamps down to the last valid index of both lists; for example, a stored 5 with 3 views
        /// and 4 cards returns 2. It never clamps below zero, so empty lists give -1, and reading
        /// it throws while infoCards is null.
        /// </summary>
        public int centreInfoCardIndex {
	        get {
		        return Mathf.Min(_centreInfoCardIndex, 
			        infoCardViews.Count - 1, 
			        infoCards.Count - 1);
	        }
	        set {
		        _centreInfoCardIndex = value;
	        }
        }
        
        private TMP_Text _titleText;
        public string title {
	        get => _titleText.text;
	        set => _titleText.text = value;
        }

        public bool hasInfoCards => infoCards != null && infoCards.Count > 0;

        // ---------------------------------------------------------------------
        // HIDDEN
        // ---------------------------------------------------------------------

        protected override void OnFullyHiddenEnd() {
	        // Once hiding finishes, the strip jumps instantly to the best target card, so it is
	        // already in place when the view is next shown.
	        base.OnFullyHiddenEnd();
	        InfoCardView targetCard = GetBestTargetCard();
	        if (targetCard == null) { return; }
	        TweenToCardView(targetCard, 0f);
        }
        
        
        
        // ---------------------------------------------------------------------
        // INPUT
        // ---------------------------------------------------------------------

        private void Awake() {
	        GameObject canvasObj = gameObject.FindChildWithName("InfoCardCanvas");
	        canvas = canvasObj.GetComponent<Canvas>();
	        
	        GameObject infoCardView = canvasObj.FindChildWithName("InfoCardView");
	        GameObject infoCardContainer = infoCardView
		        .FindChildWithName("ScrollView")
		        .FindChildWithName("ScrollContents");
	        
	        positionTween = infoCardContainer.GetComponent<PositionTween>();
	        
	        infoCardsLayoutGroup = infoCardContainer.GetComponent<HorizontalLayoutGroup>();
	        
	        //Show/Hide
	        showHideAnimator = infoCardView.GetComponent<Animator>();
	        
	        // The local GameObject named infoCardContainer shadows the field, so this. is needed
	        // to store the RectTransform of the Info Cards child.
	        this.infoCardContainer = infoCardContainer.FindChildWithName("Info Cards").GetComponent<RectTransform>();
	        leftBookend = infoCardContainer.FindChildWithName("Left Bookend").GetComponent<LayoutElement>();
	        rightBookend = infoCardContainer.FindChildWithName("Right Bookend").GetComponent<LayoutElement>();
	        
	        GameObject titleObj = infoCardView.FindChildWithName("TitleText");
	        _titleText = titleObj.GetComponent<TMP_Text>();
        }

        public void Drag() {
        }

        /// <summary>
        /// A finished drag snaps to whichever card is nearest the canvas centre.
        /// </summary>
        public void EndDrag() {
	        TweenToCentermostCardView();
        }




        // ---------------------------------------------------------------------
        // CONTENT
        // ---------------------------------------------------------------------

        protected override void OnViewUpdate() {
	        // Bookends are resized before the base view update, so their widths follow the current
	        // canvas width.
	        RefreshBookends();
	        base.OnViewUpdate();
        }

        private void RefreshBookends() {
	        float canvasWidth = canvas.transform.GetComponent<RectTransform>().rect.width;
	        float infoCardSpacing = infoCardsLayoutGroup.spacing;
	        // Example: a canvas 1080 wide, cards 600 wide and spacing of 20 give 540 - (300 + 20)
	        // = 220 per bookend. Bookend 220 plus spacing 20 plus half a card 300 puts the first
	        // card's centre at 540, the canvas centre.
	        float sideBookendWidth = (canvasWidth * 0.5f) - ((infoCardWidth * 0.5f) + infoCardSpacing);
	        leftBookend.preferredWidth = sideBookendWidth;
	        rightBookend.preferredWidth = sideBookendWidth;
        }

        

        // ---------------------------------------------------------------------
        // REPOSITIONING
        // ---------------------------------------------------------------------

        private void TweenToCentermostCardView() {
	        InfoCardView targetCard = GetCentermostCard();
	        if(targetCard == null) { return; }
	        TweenToCardView(targetCard);
        }

        private InfoCardView GetCentermostCard() {
	        if (infoCardViews.Count == 0) { return null; }
	        
	        float canvasCentreX = canvas.transform.GetComponent<RectTransform>().rect.width * 0.5f;
	        
	        // The minimum is seeded with the first card. The loop revisits that card harmlessly
	        // and replaces the target only on a strictly smaller distance, so ties keep the
	        // earlier card.
	        InfoCardView targetCard = infoCardViews[0];
	        
	        float cardScreenPosX = GetScreenPosition(infoCardViews[0]);
	        float distFromCentreX = Mathf.Abs(canvasCentreX - cardScreenPosX);
	        float minDistFromCentreX = Mathf.Abs(canvasCentreX - cardScreenPosX);

	        foreach (var infoCardView in infoCardViews) {
		        cardScreenPosX = GetScreenPosition(infoCardView);
		        distFromCentreX = Mathf.Abs(canvasCentreX - cardScreenPosX);
		        if (distFromCentreX < minDistFromCentreX) {
			        minDistFromCentreX = distFromCentreX;
			        targetCard = infoCardView;
		        }
	        }
	        
	        return targetCard;
	        
        }

        private float GetScreenPosition(InfoCardView infoCardView) {
	        // Adds the card's x inside the content, the content's scroll offset and half the
	        // canvas width. This gives a value comparable with canvasCentreX.
	        return infoCardView.transform.localPosition.x +
	               positionTween.content.transform.localPosition.x + (canvas.transform.GetComponent<RectTransform>().rect.width * 0.5f);
        }

        private void TweenToCardView(InfoCardView infoCardView, float time = 0.4f) {
	        // Moving the content by minus the card's local x brings that card to the content's x
	        // origin. The y position is kept, so only horizontal scrolling happens.
	        float targetX = -infoCardView.GetComponent<RectTransform>().localPosition.x;
	        Vector2 targetPosition = new Vector2(targetX, positionTween.content.localPosition.y);
	        TweenToPosition(targetPosition, time);
        }

        private void TweenToPosition(Vector2 targetPosition, float time = 0.4f) {
	        // A zero time stops any running tween and writes the target to both the content and
	        // the tween's currentValue, keeping the two in step.
	        if (time == 0f) {
		        positionTween.tween.Stop();
		        positionTween.tween.currentValue = positionTween.content.localPosition = targetPosition;
		        return;
	        }
	        positionTween.tween.Tween(positionTween.content.localPosition, targetPosition, time, AnimationCurveX.easeOut);
        }


        
        // ---------------------------------------------------------------------
        // INFO CARDS
        // ---------------------------------------------------------------------

        private void OnClickClueCard(InfoCardView infoCardView) {
	        // Subscribed to every card type in CreateInfoCardViews, not just clue cards; it
	        // scrolls to the card that was clicked.
	        TweenToCardView(infoCardView);
        }

        private void UpdateView() {
            // Count and scroll position are captured before clearing, so that a rebuild with the
            // same number of cards can restore the scroll position.
            int lastCardCount = infoCardViews.Count;
            Vector2 lastContentPosition = positionTween.content.localPosition;

            ClearCardEntries();

            if (infoCards != null) {
                CreateInfoCardViews();
            }
            
            // When the counts match, the old scroll offset is restored instantly and no
            // retargeting happens, even if the cards themselves changed.
            if (lastCardCount == infoCardViews.Count) { //to stop animation resetting after infocard visited
	            TweenToPosition(lastContentPosition, 0f);
	            return;
            }

            if (!infoCardViews.IsNullOrEmpty()) {
	            // Retargeting waits one frame so that the HorizontalLayoutGroup can position the
	            // newly parented views before their local x is read.
	            CoroutineHelper.DelayFrame(() => {
					TweenToCardView(GetBestTargetCard(), 0f);
	            });
            }
        }

        private void ClearCardEntries() {
	        foreach(var cardView in infoCardViews) {
		        // Destroy only takes effect at the end of the frame, so each view is deactivated
		        // first; otherwise old cards would stay visible and in the layout until then.
		        cardView.gameObject.SetActive(false);
		        Destroy(cardView.gameObject);
	        }
	        infoCardViews.Clear();
        }

        private InfoCardView GetBestTargetCard() {
	        if (infoCardViews.IsNullOrEmpty()) { return null; }
	        
	        //Journey
	        InfoCardView target = null;
	        // The first departure or embark view wins immediately. A ghost view wins only if it is
	        // the view at centreInfoCardIndex. Otherwise the middle view is used: FloorToInt(5 /
	        // 2f) = 2 for 5 views, and also 2 for 4 views.
	        foreach (var infoCardView in infoCardViews) {
		        if (infoCardView is DepartureCardView departureCardView) {
			        target = infoCardView;
			        break;
		        }
		        if (infoCardView is EmbarkCardView embarkCardView) {
			        target = infoCardView;
			        break;
		        }
		        if (infoCardView == infoCardViews[centreInfoCardIndex] && infoCardView is GhostCardView ghostCardView) {
			        target = infoCardView;
		        }
	        }
	        if (target == null) {
		        target = infoCardViews[Mathf.FloorToInt(infoCardViews.Count / 2f)];
	        }
	        
	        return target;
        }

        private void CreateInfoCardViews() {
	        // Cards rejected by CreateInfoCardSubview get no view and no click subscription.
	        foreach (InfoCard infoCard in infoCards) {
		        InfoCardView infoCardView = CreateInfoCardSubview(infoCard);
		        if(infoCardView != null) {
			        infoCardView.OnClick += OnClickClueCard;
				    infoCardView.transform.SetParentKeepingLocalTransform(infoCardContainer.transform);
					infoCardViews.Add(infoCardView);
			    }
            } 
        }
        
        private InfoCardView CreateInfoCardSubview(InfoCard currCard) {
	        ClueInfoCard clueCard = currCard as ClueInfoCard;
	        DepartureInfoCard departureCard = currCard as DepartureInfoCard;
	        GhostInfoCard ghostCard = currCard as GhostInfoCard;
	        // A clue card with null or empty text is dropped, a departure card needs a journey,
	        // and a ghost card is always shown. Any other InfoCard type returns null and is
	        // skipped.
	        if(clueCard != null && !String.IsNullOrEmpty(clueCard.clue.text)) {
		        return CreateClueCardSubview(clueCard);
	        } else if (departureCard != null && departureCard.journey != null) {
		        return CreateDepartureCardSubview(departureCard);
	        } else if(ghostCard != null) {
		        return CreateGhostCardSubview(ghostCard);
	        }
	        
	        return null;
        }
        
        private InfoCardView CreateClueCardSubview(ClueInfoCard clueCard) {
	        // If the prefab is active, Awake runs inside Instantiate, so the text fields are
	        // cached before the card is set. Setting the card marks it dirty, and it is drawn on
	        // its first Update.
	        ClueCardView newCard = Instantiate (clueCardPrefab);
	        newCard.infoCard = clueCard;
	        return newCard;
        }

        private InfoCardView CreateDepartureCardSubview(DepartureInfoCard departureCard) {
	        // hasEmbarkButton chooses between the embark prefab, which has a button, and the plain
	        // departure prefab; both take the same DepartureInfoCard.
	        if (departureCard.hasEmbarkButton) {
		        EmbarkCardView newCard = Instantiate(embarkCardPrefab);
		        newCard.infoCard = departureCard;
		        return newCard;	
	        }
	        
	        DepartureCardView newCard2 = Instantiate (departureCardPrefab);
	        newCard2.infoCard = departureCard;
	        return newCard2;
        }

        private InfoCardView CreateGhostCardSubview(GhostInfoCard ghostCard) {
	        GhostCardView newCard = Instantiate(ghostCardPrefab);
	        newCard.infoCard = ghostCard;
	        return newCard;
        }
	}
}
