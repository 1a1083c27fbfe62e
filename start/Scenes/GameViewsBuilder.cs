/*
 * Builds the GameViews object tree under a parent transform: a root carrying the GameViews
 * component and, under it, one child per view, each made by its own Build method, which creates
 * the canvases, texts, buttons and prefabs that view needs and stores them in the view's fields.
 * Build calls the market builder first, because the bottom nav's luggage button is wired to a
 * MarketAndLuggageView handler. The views share a few helpers. AnimatedPanel gives a view its
 * canvas and an animated panel. UIPrefab makes prefabs whose transform is a RectTransform. Place,
 * SetAnchors, TopStrip and BottomStrip set RectTransform anchors, pivots and sizes. A few
 * sorting-order constants set the stacking of the menu, question and fade canvases. Several views
 * are returned as an outer object that holds a helper component, with the view itself one level
 * below it.
 */
using System;
using System.Collections.Generic;
using GameViews.BottomNav;
using GameViews.CameraControls;
using GameViews.Cloud;
using GameViews.Converse;
using GameViews.Credits;
using GameViews.Departure;
using GameViews.FullScreenQuestion;
using GameViews.InfoCard;
using GameViews.Intro;
using GameViews.Item;
using GameViews.LargeTitle;
using GameViews.Luggage;
using GameViews.Market;
using GameViews.Overview;
using GameViews.Screenshot;
using GameViews.Settings;
using GameViews.Settings.Impl;
using GameViews.Story;
using GameViews.Tooltip;
using GameViews.UIBackground;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ClockView = GameViews.ClockView;
using ClockUpdater = GameViews.ClockUpdater;
using FadeOutView = GameViews.FadeOutView.FadeOutView;

/// <summary>
/// The GameViews registry and its views, as the Game scene holds them: each view under the child
/// name the registry looks up, with the children, fields, prefabs, animators and button hooks its
/// code reads. The Globe view is added by the Game scene itself.
/// </summary>
public static class GameViewsBuilder
{
	/// <summary>
	/// Stands in for the animation clips that fade a canvas group: the alpha follows the animator's
	/// show/hide state (Hidden 0, Shown 1, the transitions by their normalized time).
	/// </summary>
	public class AnimatedCanvasGroupAlpha : MonoBehaviour
	{
		/// <summary>
		/// Hashes of the state short names, computed once. They are compared with the shortNameHash
		/// of the current state on animator layer 0. A state that is none of Hidden, Shown or Show
		/// is treated as hiding, so its alpha runs from 1 down to 0.
		/// </summary>
		static readonly int kHidden = Animator.StringToHash("Hidden");
		static readonly int kShown = Animator.StringToHash("Shown");
		static readonly int kShow = Animator.StringToHash("Show");

		/// <summary>
		/// Runs after the animator has advanced this frame, so the alpha follows the state the
		/// animator has just reached.
		/// </summary>
		void LateUpdate()
		{
			// Reads the Animator and CanvasGroup from this same object every frame.
			// BuildUIBackgroundView adds a CanvasGroup and calls ShowHideAnimator on the canvas
			// before it adds this component.
			Animator animator = GetComponent<Animator>();
			AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
			float alpha;
			// Worked example: in Show at normalizedTime 0.25 the alpha is 0.25; in any other
			// transition state at 0.25 it is 1 - 0.25 = 0.75. Clamp01 holds the result in 0..1, so
			// a normalizedTime past 1 gives 1 while showing and 0 otherwise.
			if (state.shortNameHash == kHidden)
				alpha = 0f;
			else if (state.shortNameHash == kShown)
				alpha = 1f;
			else if (state.shortNameHash == kShow)
				alpha = Mathf.Clamp01(state.normalizedTime);
			else
				alpha = Mathf.Clamp01(1f - state.normalizedTime);
			// Written every frame, so this overrides any alpha set elsewhere on the same
			// CanvasGroup.
			GetComponent<CanvasGroup>().alpha = alpha;
		}
	}

	/// <summary>
	/// Builds the whole registry and returns its root. The Globe view is not built here; the Game
	/// scene adds it.
	/// </summary>
	public static GameObject Build(Transform parent)
	{
		// The global:: qualifier is required. Inside this class the bare name Build would resolve
		// to this class's own Build method rather than to the Build helper type.
		GameObject root = global::Build.Object("GameViews", parent, typeof(GameViews.GameViews));
		Transform t = root.transform;

		// BuildMarketAndLuggageView returns the plain outer object, while the MarketAndLuggageView
		// sits on its child. GetComponentInChildren also searches children, so it finds it.
		MarketAndLuggageView market = BuildMarketAndLuggageView(t).GetComponentInChildren<MarketAndLuggageView>();
		// The market must exist before this call, because the bottom nav's luggage button takes
		// market.OnLuggageButtonClicked as its handler.
		BuildBottomNavView(t, market);
		BuildClockView(t);
		BuildCloudView(t);
		BuildConversationView(t);
		BuildDepartureView(t);
		BuildFadeOutView(t);
		BuildFullScreenQuestionView(t);
		BuildInfoCardView(t);
		BuildIntroView(t);
		BuildLargeTitleView(t);
		BuildOverviewView(t);
		BuildSettingsView(t);
		BuildCreditsView(t);
		BuildStoryView(t);
		BuildUIBackgroundView(t);
		BuildCameraControlsView(t);
		BuildTooltipManagerView(t);
		BuildScreenshotView(t);
		BuildDebugViews(t);
		return root;
	}

	/// <summary>The debug overlays the console shows by name (ShowDebugView Clock).</summary>
	public static GameObject BuildDebugViews(Transform parent)
	{
		// The DebugViewController sits on the root. Each overlay is a UI object under its own
		// canvas; the clock overlay shows a legacy UI Text rather than a TextMeshPro text.
		GameObject debugViews = global::Build.Object("DebugViews", parent, typeof(Utils.Debug.Views.DebugViewController));
		GameObject canvas = global::Build.Canvas("DebugViewsCanvas", debugViews.transform);
		GameObject clock = global::Build.UI("ClockDebugView", canvas.transform, typeof(ClockDebugView));
		global::Build.UI("Text", clock.transform, typeof(Text));
		return debugViews;
	}

	// Shared pieces

	/// <summary>A view's canvas and, inside it, the object carrying the show/hide animator.</summary>
	static GameObject AnimatedPanel(GameObject view, string canvasName, string panelName)
	{
		// The canvas is the panel's parent. Callers that need the canvas, for example to set its
		// sorting order, reach it from the returned panel with GetComponentInParent<Canvas>.
		GameObject canvas = global::Build.Canvas(canvasName, view.transform);
		GameObject panel = global::Build.UI(panelName, canvas.transform);
		// The show/hide animator goes on the panel, not on the canvas, so showing and hiding
		// animate the panel's contents.
		global::Build.ShowHideAnimator(panel);
		return panel;
	}

	/// <summary>
	/// Prepends RectTransform to the requested component types. Callers cast prefab.transform to
	/// RectTransform to set sizeDelta, and that cast only holds because RectTransform is in the
	/// list. With no components passed, the prefab has a RectTransform alone.
	/// </summary>
	static GameObject UIPrefab(string name, params Type[] components)
	{
		var types = new List<Type> { typeof(RectTransform) };
		types.AddRange(components);
		return global::Build.Prefab(name, types.ToArray());
	}

	/// <summary>Anchors a fixed-size UI object at a point of its parent (0..1 each way), offset in pixels.</summary>
	static void Place(GameObject gameObject, Vector2 anchor, Vector2 offset)
	{
		// The cast throws for an object without a RectTransform, so this is for UI objects only.
		// Equal anchorMin and anchorMax mean the rect does not stretch, and anchoredPosition is
		// then the pixel offset of the pivot from that anchor point. For example, kBottomLeft with
		// offset (90, 30) sets the pivot 90 px right of and 30 px above the parent's bottom-left
		// corner.
		var rect = (RectTransform)gameObject.transform;
		rect.anchorMin = rect.anchorMax = anchor;
		rect.anchoredPosition = offset;
	}

	/// <summary>
	/// Same as the GameObject overload, for callers that hold a component such as a Button or a
	/// text.
	/// </summary>
	static void Place(Component component, Vector2 anchor, Vector2 offset)
	{
		Place(component.gameObject, anchor, offset);
	}

	/// <summary>Makes a UI object a box of this size anchored at a point of its parent.</summary>
	static void Place(GameObject gameObject, Vector2 anchor, Vector2 offset, Vector2 size)
	{
		// The anchors are equal after the call above, so the sizeDelta set here is the box's full
		// width and height in pixels.
		Place(gameObject, anchor, offset);
		((RectTransform)gameObject.transform).sizeDelta = size;
	}

	/// <summary>
	/// Same as the GameObject overload with a size, for callers that hold a component.
	/// </summary>
	static void Place(Component component, Vector2 anchor, Vector2 offset, Vector2 size)
	{
		Place(component.gameObject, anchor, offset, size);
	}

	/// <summary>Stretches a UI object over part of its parent (anchors as fractions of the parent).</summary>
	static void SetAnchors(GameObject gameObject, Vector2 anchorMin, Vector2 anchorMax)
	{
		// With sizeDelta and anchoredPosition both zero, the rect's edges lie exactly on the
		// anchors. For example, anchors (0, 0) to (1, 0.5) make the object cover the bottom half
		// of its parent.
		var rect = (RectTransform)gameObject.transform;
		rect.anchorMin = anchorMin;
		rect.anchorMax = anchorMax;
		rect.sizeDelta = Vector2.zero;
		rect.anchoredPosition = Vector2.zero;
	}

	/// <summary>Makes a UI object a strip along the top of its parent: full width, this tall, its top y below the parent's top.</summary>
	static void TopStrip(GameObject gameObject, float top, float height)
	{
		// Anchors span the parent's full width along its top edge, and the pivot is at the top
		// centre. That makes anchoredPosition.y the offset of the strip's own top edge: negative
		// values move it down. A sizeDelta.x of 0 keeps exactly the parent's width.
		var rect = (RectTransform)gameObject.transform;
		rect.anchorMin = new Vector2(0, 1);
		rect.anchorMax = Vector2.one;
		rect.pivot = new Vector2(0.5f, 1);
		// Example: TopStrip(obj, -120, 40) gives a strip from 120 px to 160 px below the parent's
		// top. A height of 0, as for the market and its grid, leaves the height to whatever sets
		// it later.
		rect.sizeDelta = new Vector2(0, height);
		rect.anchoredPosition = new Vector2(0, top);
	}

	/// <summary>Makes a UI object a strip along the bottom of its parent: full width, this tall, its bottom this far up.</summary>
	static void BottomStrip(GameObject gameObject, float bottom, float height)
	{
		// Mirrors TopStrip along the bottom edge: the pivot is at the bottom centre, so
		// anchoredPosition.y is the height of the strip's bottom edge above the parent's bottom.
		var rect = (RectTransform)gameObject.transform;
		rect.anchorMin = Vector2.zero;
		rect.anchorMax = new Vector2(1, 0);
		rect.pivot = new Vector2(0.5f, 0);
		rect.sizeDelta = new Vector2(0, height);
		// Example: BottomStrip(obj, 70, 220) covers 70 px to 290 px above the bottom; the info
		// card title, at 300 px with height 40, then sits just above it.
		rect.anchoredPosition = new Vector2(0, bottom);
	}

	// The game menu and credits show over every other view, a question over them, and the fade over all.
	const int kMenuSortingOrder = 10;
	/// <summary>
	/// Canvas sortingOrder: a higher value draws on top. The question at 20 sits over the menu and
	/// credits at 10, and the fade at 30 over both.
	/// </summary>
	const int kQuestionSortingOrder = 20;
	const int kFadeOutSortingOrder = 30;

	// Screen points for the HUD: corners, edge middles and the centre.
	static readonly Vector2 kTopLeft = new Vector2(0, 1);
	static readonly Vector2 kTopRight = new Vector2(1, 1);
	static readonly Vector2 kBottomLeft = new Vector2(0, 0);
	static readonly Vector2 kBottomRight = new Vector2(1, 0);
	static readonly Vector2 kBottom = new Vector2(0.5f, 0);
	static readonly Vector2 kTop = new Vector2(0.5f, 1);
	static readonly Vector2 kRight = new Vector2(1, 0.5f);
	static readonly Vector2 kCentre = new Vector2(0.5f, 0.5f);

	/// <summary>
	/// Short form of a UI object carrying an Image that returns the Image component rather than the
	/// GameObject.
	/// </summary>
	static Image Image(string name, Transform parent)
	{
		return global::Build.UI(name, parent, typeof(Image)).GetComponent<Image>();
	}

	// Bottom nav (companion panel, luggage button)

	public static GameObject BuildBottomNavView(Transform parent, MarketAndLuggageView market)
	{
		// The BottomNavView component sits on the view object, while its visible contents go under
		// the animated panel inside the canvas.
		GameObject view = global::Build.Object("BottomNavView", parent, typeof(BottomNavView));
		GameObject panel = AnimatedPanel(view, "BottomNavViewCanvas", "BottomNavView");

		// FoggPanelView and a CanvasGroup share the FoggPanel object, and the Fogg button, health
		// display, bubble anchor and speech-bubble prefab are all wired into that view.
		GameObject foggPanel = global::Build.UI("FoggPanel", panel.transform, typeof(CanvasGroup), typeof(FoggPanelView));
		var fogg = foggPanel.GetComponent<FoggPanelView>();
		// The Fogg button sits 90 px right of and 30 px above the bottom-left corner, and clicking
		// it calls FoggPanelView.ClickFogg.
		Place(global::Build.Button("Fogg", foggPanel.transform, fogg.ClickFogg), kBottomLeft, new Vector2(90, 30));
		// Fogg's health beside his button; a picture only, clicks go through it.
		GameObject health = global::Build.UI("Health", foggPanel.transform, new Vector2(60, 40), typeof(Image), typeof(BottomNavViewHealth));
		// Placed 120 px to the right of the Fogg button, on the same 30 px baseline.
		Place(health, kBottomLeft, new Vector2(210, 30));
		health.GetComponent<Image>().raycastTarget = false;
		// The health component's background image is the Image on its own object, and its text is
		// a child of that object.
		fogg.health = health.GetComponent<BottomNavViewHealth>();
		fogg.health.backgroundImage = health.GetComponent<Image>();
		fogg.health.healthText = global::Build.Text("HealthText", health.transform);
		fogg.bubbleAnchor = global::Build.UI("BubbleAnchor", foggPanel.transform);
		// The bubble anchor is a 400 by 200 box placed 300 px right of and 160 px above the
		// bottom-left corner, above the Fogg button.
		Place(fogg.bubbleAnchor, kBottomLeft, new Vector2(300, 160), new Vector2(400, 200));
		fogg.speechBubbleViewPrefab = FoggSpeechBubblePrefab();

		// The luggage button's handler belongs to the market view, not to the bottom nav. This is
		// why Build creates the market first.
		GameObject luggageButton = global::Build.Button("LuggageButton", panel.transform, market.OnLuggageButtonClicked).gameObject;
		Place(luggageButton, kBottomRight, new Vector2(-90, 30));
		// LuggageButtonUpdater, added to the panel, is given this button's CanvasGroup rather than
		// the Button. TooltipInfo is attached to the button as well.
		luggageButton.AddComponent<CanvasGroup>();
		luggageButton.AddComponent<TooltipInfo>();
		panel.AddComponent<LuggageButtonUpdater>().luggageButton = luggageButton.GetComponent<CanvasGroup>();
		return view;
	}

	static FoggSpeechBubbleView FoggSpeechBubblePrefab()
	{
		// The speech bubble is itself a button: any click on it calls
		// FoggSpeechBubbleView.OnClick. It also gets the show/hide animator.
		GameObject prefab = UIPrefab("FoggSpeechBubble", typeof(Image), typeof(Button), typeof(FoggSpeechBubbleView));
		global::Build.ShowHideAnimator(prefab);
		var bubble = prefab.GetComponent<FoggSpeechBubbleView>();
		prefab.GetComponent<Button>().onClick.AddListener(bubble.OnClick);
		bubble.speechText = global::Build.Text("SpeechText", prefab.transform);
		bubble.additionalFundsText = global::Build.Text("AdditionalFundsText", prefab.transform);
		// The funds line and the row of extra contents start inactive, so a fresh bubble shows
		// only its speech text.
		bubble.additionalFundsText.gameObject.SetActive(false);
		// extraContents is a horizontal layout, so answer and bribe buttons placed in it line up
		// side by side.
		bubble.extraContents = global::Build.UI("ExtraContents", prefab.transform, typeof(HorizontalLayoutGroup)).transform;
		bubble.extraContents.gameObject.SetActive(false);

		// The answer and bribe prefabs are stored on the bubble as their view components. Each
		// routes its own Button click to its view's OnClickButton.
		GameObject buttonPrefab = UIPrefab("AnswerButton", typeof(Image), typeof(Button), typeof(FoggSpeechBubbleButtonView));
		var answer = buttonPrefab.GetComponent<FoggSpeechBubbleButtonView>();
		buttonPrefab.GetComponent<Button>().onClick.AddListener(answer.OnClickButton);
		answer.text = global::Build.Text("Text", buttonPrefab.transform);
		bubble.buttonPrefab = answer;

		GameObject bribePrefab = UIPrefab("BribeButton", typeof(Image), typeof(Button), typeof(FoggSpeechBubbleBribeButtonView));
		var bribe = bribePrefab.GetComponent<FoggSpeechBubbleBribeButtonView>();
		bribePrefab.GetComponent<Button>().onClick.AddListener(bribe.OnClickButton);
		bribe.text = global::Build.Text("Text", bribePrefab.transform);
		// The bribe button differs from the answer button in having a second text, DepartureText.
		bribe.departureText = global::Build.Text("DepartureText", bribePrefab.transform);
		bubble.bribeButtonPrefab = bribe;
		return bubble;
	}

	// Clock

	/// <summary>The clock view alone (also for the Clock_Test scene).</summary>
	public static GameObject BuildClockView(Transform parent)
	{
		// ClockView is on the view object, while ClockUpdater goes on the animated Clock panel.
		// The two are linked both ways: updater.clockView points to the view, and the view's
		// button calls the updater.
		GameObject view = global::Build.Object("ClockView", parent, typeof(ClockView));
		var clockView = view.GetComponent<ClockView>();
		GameObject clock = AnimatedPanel(view, "Clock Canvas", "Clock");
		// A 300 by 100 box placed 160 px right of and 60 px below the top-left corner.
		Place(clock, kTopLeft, new Vector2(160, -60), new Vector2(300, 100));

		var updater = clock.AddComponent<ClockUpdater>();
		updater.clockView = clockView;
		updater.dayNumberText = global::Build.Text("DayNumberText", clock.transform);
		updater.timeText = global::Build.Text("TimeText", clock.transform);
		updater.weekdayText = global::Build.Text("WeekdayText", clock.transform);
		updater.moneyText = global::Build.Text("MoneyText", clock.transform);
		// Clicking the clock's button calls ClockUpdater.OnClockButtonClicked.
		clockView.button = global::Build.Button("ClockButton", clock.transform, updater.OnClockButtonClicked);

		// The fast-forward part has its own show/hide animator, driven by the
		// TimeFastForwardShowHideController stored on the updater, so it can show and hide apart
		// from the clock.
		GameObject expander = global::Build.UI("TimeFastForward", clock.transform, typeof(Animator));
		global::Build.ShowHideAnimator(expander);
		updater.timeExpander = expander.AddComponent<TimeFastForwardShowHideController>();
		return view;
	}

	// Cloud (city and travel menus)

	static readonly string[,] kIcons = {
		{ "pack", "Pack", "CityMenuMarketChosen" },
		{ "market", "Market", "CityMenuMarketChosen" },
		{ "bank", "Bank", "CityMenuBankChosen" },
		{ "beg", "Beg", "CityMenuBankChosen" },
		{ "explore", "Explore", "CityMenuExploreChosen" },
		{ "begin", "Begin", "CityMenuExploreChosen" },
		{ "return", "Return", "CityMenuExploreChosen" },
		{ "hotel", "Hotel", "CityMenuHotelChosen" },
		{ "sleep", "Sleep", "CityMenuHotelChosen" },
		{ "depart", "Depart", "CityMenuTravelChosen" },
		{ "plan", "Plan", "CityMenuTravelChosen" },
		{ "wait", "Wait", "TravelMenuNewspaperChosen" },
		{ "converse", "Converse", "TravelMenuConverseChosen" },
		{ "fogg", "Fogg", "TravelMenuAttendToFoggChosen" },
	};

	/// <summary>
	/// The cloud view has two canvases: one for the clouds and the transport picture, one for the
	/// menu icons.
	/// </summary>
	public static GameObject BuildCloudView(Transform parent)
	{
		GameObject view = global::Build.Object("CloudView", parent, typeof(CloudView));

		GameObject cloudsCanvas = global::Build.Canvas("CloudsCanvas", view.transform);
		GameObject clouds = global::Build.UI("Clouds", cloudsCanvas.transform, typeof(CanvasGroup), typeof(Clouds));
		// The Clouds component is given the CanvasGroup on its own object.
		clouds.GetComponent<Clouds>().canvasGroup = clouds.GetComponent<CanvasGroup>();

		// Three nested objects: TransportImage holds the component, its child holds the show/hide
		// animator, and the grandchild holds the Image. The component's _transportImage field is
		// that innermost Image.
		GameObject transport = global::Build.UI("TransportImage", cloudsCanvas.transform, typeof(TransportImage));
		// A 200 by 200 box centred horizontally, 330 px above the bottom: above the icon strip,
		// which is centred 150 px up.
		Place(transport, kBottom, new Vector2(0, 330), new Vector2(200, 200));
		GameObject withShowHide = global::Build.UI("WithShowHideAnimation", transport.transform, typeof(Animator));
		global::Build.ShowHideAnimator(withShowHide);
		GameObject withOffset = global::Build.UI("WithTransportOffset", withShowHide.transform, typeof(Image));
		transport.GetComponent<TransportImage>()._transportImage = withOffset.GetComponent<Image>();
		// A picture only: clicks go through it.
		withOffset.GetComponent<Image>().raycastTarget = false;

		GameObject iconsCanvas = global::Build.Canvas("IconsCanvas", view.transform);
		var icons = global::Build.UI("Icons", iconsCanvas.transform, typeof(CloudViewIcons)).GetComponent<CloudViewIcons>();
		// The icons sit in a row centred on this strip.
		Place(icons, kBottom, new Vector2(0, 150), new Vector2(1000, 130));
		// One IconData for each row of kIcons; GetLength(0) gives 14 rows. In each row, column 0
		// is the icon's name and the key passed to Sprite.Placeholder, column 1 is the display
		// name, and column 2 is the click event name.
		var iconsData = new Icon.IconData[kIcons.GetLength(0)];
		for (int i = 0; i < iconsData.Length; i++)
		{
			// Example: row 1 gives name "market", display name "Market" and event
			// "CityMenuMarketChosen". Row 0 ("pack") raises the same event, so both icons lead to
			// the same handler.
			iconsData[i] = new Icon.IconData {
				name = kIcons[i, 0],
				iconDisplayName = kIcons[i, 1],
				sprite = Sprite.Placeholder(kIcons[i, 0]),
				clickEventName = kIcons[i, 2],
				tooltipText = "",
			};
		}
		icons.iconsData = iconsData;

		// The icon prefab is a 120 by 120 button whose click calls Icon.OnClicked. Its children
		// are Image, Icon, Name and Subtitle, in that order.
		GameObject iconPrefab = UIPrefab("Icon", typeof(Image), typeof(Button), typeof(Icon));
		((RectTransform)iconPrefab.transform).sizeDelta = new Vector2(120, 120);
		iconPrefab.GetComponent<Button>().onClick.AddListener(iconPrefab.GetComponent<Icon>().OnClicked);
		Image("Image", iconPrefab.transform);
		Image("Icon", iconPrefab.transform);
		global::Build.Text("Name", iconPrefab.transform);
		global::Build.Text("Subtitle", iconPrefab.transform);
		icons.iconPrefab = iconPrefab;
		return view;
	}

	// Conversation

	public static GameObject BuildConversationView(Transform parent)
	{
		// Every text and the character picture go straight under the animated panel; the options
		// view is a child that fills the lower half.
		GameObject view = global::Build.Object("ConversationView", parent, typeof(ConversationView));
		var conversation = view.GetComponent<ConversationView>();
		GameObject panel = AnimatedPanel(view, "ConversationViewCanvas", "ConversationView");

		// ConversationCharacter and its Image share one object, and the character's image field
		// points to that same Image.
		conversation.characterImage = global::Build.UI("CharacterImage", panel.transform, typeof(Image), typeof(ConversationCharacter)).GetComponent<ConversationCharacter>();
		conversation.characterImage.image = conversation.characterImage.GetComponent<Image>();
		conversation.characterNameText = global::Build.Text("CharacterNameText", panel.transform);
		conversation.subHeadingText = global::Build.Text("SubHeadingText", panel.transform);
		conversation.characterDialogText = global::Build.Text("CharacterDialogText", panel.transform);
		conversation.playerDialogText = global::Build.Text("PlayerDialogText", panel.transform);
		// The speakers' texts stack down the upper half, the picture at its left.
		Place(conversation.characterImage, kTopLeft, new Vector2(110, -260), new Vector2(200, 200));
		TopStrip(conversation.characterNameText.gameObject, -120, 40);
		TopStrip(conversation.subHeadingText.gameObject, -160, 30);
		TopStrip(conversation.characterDialogText.gameObject, -200, 80);
		TopStrip(conversation.playerDialogText.gameObject, -290, 60);

		// ConversationView and ConverseOptionsView hold references to each other: the view's
		// optionsView field and the options' conversationView field.
		var options = global::Build.UI("Options", panel.transform, typeof(ConverseOptionsView)).GetComponent<ConverseOptionsView>();
		conversation.optionsView = options;
		options.conversationView = conversation;
		options.optionsContainer = global::Build.UI("OptionsContainer", options.transform, typeof(VerticalLayoutGroup)).transform;
		options.infoText = global::Build.Text("InfoText", options.transform);
		// Only the goodbye button's TMP_Text is stored. The layout below reaches the button itself
		// through that text's parent.
		options.goodbyeText = global::Build.Button("GoodbyeButton", options.transform, options.OnClickedGoodbye, "").GetComponentInChildren<TMP_Text>();
		// The options take the lower half: a column of option buttons, the hover text under it
		// and the goodbye button in the corner.
		SetAnchors(options.gameObject, Vector2.zero, new Vector2(1, 0.5f));
		// Relative to the options' lower half: x from 20% to 80% and y from 25% to 100%, which
		// leaves the bottom quarter for the info text and the goodbye button.
		SetAnchors(options.optionsContainer.gameObject, new Vector2(0.2f, 0.25f), new Vector2(0.8f, 1));
		Place(options.infoText, kBottom, new Vector2(0, 50), new Vector2(600, 30));
		Place(options.goodbyeText.transform.parent.gameObject, kBottomRight, new Vector2(-90, 90));

		// Both option prefabs come from OptionButtonPrefab. Their texts go under its Content
		// object, so they fade with that CanvasGroup.
		GameObject linkPrefab = OptionButtonPrefab("LinkOptionButton", typeof(LinkConversationOptionButton));
		var link = linkPrefab.GetComponent<LinkConversationOptionButton>();
		link.textTop = global::Build.Text("TextTop", link.content.transform);
		link.dividerLine = Image("DividerLine", link.content.transform);
		link.textBottom = global::Build.Text("TextBottom", link.content.transform);
		options.linkButtonPrefab = link;

		GameObject itemPrefab = OptionButtonPrefab("ItemOptionButton", typeof(ItemConversationOptionButton));
		var item = itemPrefab.GetComponent<ItemConversationOptionButton>();
		item.text = global::Build.Text("Text", item.content.transform);
		options.itemButtonPrefab = item;
		return view;
	}

	/// <summary>
	/// buttonType must derive from ConversationOptionButton; otherwise the cast below throws. Each
	/// option is 300 by 60, and its Button click calls the option's Click.
	/// </summary>
	static GameObject OptionButtonPrefab(string name, Type buttonType)
	{
		GameObject prefab = UIPrefab(name, typeof(Image), typeof(Button), buttonType);
		((RectTransform)prefab.transform).sizeDelta = new Vector2(300, 60);
		var option = (ConversationOptionButton)prefab.GetComponent(buttonType);
		prefab.GetComponent<Button>().onClick.AddListener(option.Click);
		option.background = prefab.GetComponent<Image>();
		option.outline = Image("Outline", prefab.transform);
		// Content is a CanvasGroup child, and callers place their texts under it.
		option.content = global::Build.UI("Content", prefab.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		return prefab;
	}

	// Departure

	public static GameObject BuildDepartureView(Transform parent)
	{
		GameObject view = global::Build.Object("DepartureView", parent, typeof(DepartureView));
		var departure = view.GetComponent<DepartureView>();
		GameObject panel = AnimatedPanel(view, "DepartureViewCanvas", "DepartureView");
		// A 600 by 400 box at the screen centre.
		Place(panel, kCentre, Vector2.zero, new Vector2(600, 400));

		departure.titleText = global::Build.Text("TitleText", panel.transform);
		departure.infoText = global::Build.Text("InfoText", panel.transform);
		departure.daysText = global::Build.Text("DaysText", panel.transform);
		departure.costText = global::Build.Text("CostText", panel.transform);
		departure.luggageText = global::Build.Text("LuggageText", panel.transform);
		departure.healthText = global::Build.Text("HealthText", panel.transform);
		departure.transportIcon = Image("TransportIcon", panel.transform);
		Place(departure.transportIcon, kTop, new Vector2(0, -60), new Vector2(100, 100));
		departure.embarkButton = global::Build.Button("EmbarkButton", panel.transform, departure.OnClickedEmbark, "Embark");
		// Three buttons share a row 40 px above the panel's bottom: Luggage at -180, Embark at 0
		// and Close at +180.
		Place(departure.embarkButton, kBottom, new Vector2(0, 40));
		Place(global::Build.Button("LuggageButton", panel.transform, departure.OnClickedLuggage, "Luggage"), kBottom, new Vector2(-180, 40));
		Place(global::Build.Button("CloseButton", panel.transform, departure.OnClickedClose, "Close"), kBottom, new Vector2(180, 40));
		return view;
	}

	// Fade out, full-screen question

	public static GameObject BuildFadeOutView(Transform parent)
	{
		GameObject view = global::Build.Object("FadeOutView", parent, typeof(FadeOutView));
		// Only the canvas's sorting order is set here; the canvas is found from the returned
		// panel. At 30, the fade draws over every other view.
		AnimatedPanel(view, "Canvas", "FadeOutView").GetComponentInParent<Canvas>().sortingOrder = kFadeOutSortingOrder;
		return view;
	}

	public static GameObject BuildFullScreenQuestionView(Transform parent)
	{
		GameObject view = global::Build.Object("FullScreenQuestionView", parent, typeof(FullScreenQuestionView));
		GameObject panel = AnimatedPanel(view, "Canvas", "FullScreenQuestionView");
		// At 20, the question draws over the menu and credits canvases, which are at 10.
		panel.GetComponentInParent<Canvas>().sortingOrder = kQuestionSortingOrder;
		GameObject contents = global::Build.UI("Contents", panel.transform, typeof(VerticalLayoutGroup));
		global::Build.Text("TitleText", contents.transform);
		global::Build.Text("ContentsText", contents.transform);

		// Each response is a 200 by 40 button whose click calls PossibleResponse.OnClicked.
		GameObject responsePrefab = UIPrefab("PossibleResponse", typeof(Image), typeof(Button), typeof(PossibleResponse));
		((RectTransform)responsePrefab.transform).sizeDelta = new Vector2(200, 40);
		responsePrefab.GetComponent<Button>().onClick.AddListener(responsePrefab.GetComponent<PossibleResponse>().OnClicked);
		global::Build.Text("Text", responsePrefab.transform);
		// The view keeps the PossibleResponse component as its prefab reference, not the
		// GameObject.
		view.GetComponent<FullScreenQuestionView>().possibleResponsePrefab = responsePrefab.GetComponent<PossibleResponse>();
		return view;
	}

	// Info cards

	public static GameObject BuildInfoCardView(Transform parent)
	{
		GameObject view = global::Build.Object("InfoCardView", parent, typeof(InfoCardsView));
		var cards = view.GetComponent<InfoCardsView>();
		GameObject panel = AnimatedPanel(view, "InfoCardCanvas", "InfoCardView");

		GameObject scrollView = global::Build.UI("ScrollView", panel.transform);
		// The PositionTween moves the rect of its own object. That rect holds the row of left
		// bookend, cards and right bookend.
		GameObject scrollContents = global::Build.UI("ScrollContents", scrollView.transform, typeof(HorizontalLayoutGroup), typeof(PositionTween));
		scrollContents.GetComponent<PositionTween>().content = (RectTransform)scrollContents.transform;
		global::Build.UI("Left Bookend", scrollContents.transform, typeof(LayoutElement));
		global::Build.UI("Info Cards", scrollContents.transform, typeof(HorizontalLayoutGroup));
		global::Build.UI("Right Bookend", scrollContents.transform, typeof(LayoutElement));
		TextMeshProUGUI title = global::Build.Text("TitleText", panel.transform);
		// The strip of cards runs along the bottom of the screen, above the bottom nav, with the
		// title over it.
		BottomStrip(scrollView, 70, 220);
		BottomStrip(title.gameObject, 300, 40);

		// Each card prefab comes from CardPrefab and then gets its own texts and images.
		GameObject clue = CardPrefab("ClueCard", typeof(ClueCardView));
		global::Build.Text("ClueText", clue.transform);
		cards.clueCardPrefab = clue.GetComponent<ClueCardView>();

		GameObject departure = CardPrefab("DepartureCard", typeof(DepartureCardView));
		global::Build.Text("InfoText", departure.transform);
		Image("TransportImage", departure.transform);
		global::Build.Text("LuggageText", departure.transform);
		global::Build.Text("HeartText", departure.transform);
		cards.departureCardPrefab = departure.GetComponent<DepartureCardView>();

		GameObject embark = CardPrefab("EmbarkCard", typeof(EmbarkCardView));
		global::Build.Text("TransportNameText", embark.transform);
		// The embark card has a second click target: a button placed 40 px above the card's bottom
		// that calls EmbarkCardView.OnClickedEmbark. The card's own click still goes to OnClicked.
		Button embarkButton = global::Build.Button("EmbarkButton", embark.transform, embark.GetComponent<EmbarkCardView>().OnClickedEmbark);
		Place(embarkButton, kBottom, new Vector2(0, 40));
		Image("TransportImage", embarkButton.transform);
		global::Build.Text("LuggageText", embarkButton.transform);
		global::Build.Text("HeartText", embarkButton.transform);
		cards.embarkCardPrefab = embark.GetComponent<EmbarkCardView>();

		GameObject ghost = CardPrefab("GhostCard", typeof(GhostCardView));
		Image("Background", ghost.transform);
		global::Build.Text("DayNumbersText", ghost.transform);
		global::Build.Text("WhenUpdatedText", ghost.transform);
		global::Build.Text("MoneyText", ghost.transform);
		// The ghost card's health text sits inside a HealthLayout child rather than directly under
		// the card.
		global::Build.Text("HealthText", global::Build.UI("HealthLayout", ghost.transform).transform);
		cards.ghostCardPrefab = ghost.GetComponent<GhostCardView>();
		return view;
	}

	/// <summary>
	/// cardType must derive from InfoCardView; otherwise the cast throws. preferredWidth matches
	/// the 300 px width, so the cards' horizontal layout keeps each card 300 wide.
	/// </summary>
	static GameObject CardPrefab(string name, Type cardType)
	{
		GameObject prefab = UIPrefab(name, typeof(Image), typeof(Button), typeof(LayoutElement), cardType);
		((RectTransform)prefab.transform).sizeDelta = new Vector2(300, 200);
		prefab.GetComponent<LayoutElement>().preferredWidth = 300;
		prefab.GetComponent<Button>().onClick.AddListener(((InfoCardView)prefab.GetComponent(cardType)).OnClicked);
		return prefab;
	}

	// Intro, large title

	public static GameObject BuildIntroView(Transform parent)
	{
		GameObject view = global::Build.Object("IntroView", parent, typeof(IntroView));
		// The intro has no separate panel: the show/hide animator goes straight on its canvas.
		GameObject canvas = global::Build.Canvas("IntroViewCanvas", view.transform);
		global::Build.ShowHideAnimator(canvas);
		// An empty array rather than null, so the view's elements list has zero entries.
		view.GetComponent<IntroView>().introElements = new IntroView.ElementData[0];
		return view;
	}

	public static GameObject BuildLargeTitleView(Transform parent)
	{
		GameObject view = global::Build.Object("LargeTitleView", parent, typeof(LargeTitleView));
		GameObject canvas = global::Build.Canvas("LargeTitleViewCanvas", view.transform);
		global::Build.UI("LargeTitleView", canvas.transform);

		// Each title element animates on its own with its own show/hide animator.
		GameObject elementPrefab = UIPrefab("LargeTitleElement", typeof(Animator), typeof(LargeTitleElement));
		global::Build.ShowHideAnimator(elementPrefab);
		// _text is filled through Build.Set by field name, not by assigning the field directly as
		// the other views do.
		global::Build.Set(elementPrefab.GetComponent<LargeTitleElement>(), "_text", global::Build.Text("Text", elementPrefab.transform));
		view.GetComponent<LargeTitleView>().titleElementPrefab = elementPrefab.GetComponent<LargeTitleElement>();
		return view;
	}

	// Market and luggage

	public static GameObject BuildMarketAndLuggageView(Transform parent)
	{
		// Returns this plain outer object. The view, with its AssetDatabase, is its child, and
		// Build finds the view with GetComponentInChildren.
		GameObject outer = global::Build.Object("MarketAndLuggageView", parent);
		GameObject view = global::Build.Object("MarketAndLuggageView", outer.transform, typeof(MarketAndLuggageView), typeof(AssetDatabase));
		var market = view.GetComponent<MarketAndLuggageView>();
		// The AssetDatabase on the same object holds the item, label, row, slot and suitcase
		// prefabs; BuildMarketAssets fills it at the end.
		market.assetDatabase = view.GetComponent<AssetDatabase>();
		GameObject canvas = global::Build.Canvas("MarketAndLuggageCanvas", view.transform);
		market.canvas = canvas.GetComponent<Canvas>();
		GameObject panel = global::Build.UI("MarketAndLuggage", canvas.transform);
		global::Build.ShowHideAnimator(panel);

		// The market half: title, subtitle and the item grid.
		GameObject marketObj = global::Build.UI("Market", panel.transform, typeof(CanvasGroup), typeof(MarketView));
		var marketView = marketObj.GetComponent<MarketView>();
		marketView.titleText = global::Build.Text("TitleText", marketObj.transform);
		marketView.subtitleText = global::Build.Text("SubtitleText", marketObj.transform);
		// The grid is a vertical layout with a ContentSizeFitter, so its height follows its rows.
		marketView.marketItemGrid = global::Build.UI("Grid", marketObj.transform, typeof(VerticalLayoutGroup), typeof(ContentSizeFitter), typeof(MarketItemGrid)).GetComponent<MarketItemGrid>();
		// The market's height is its title's, subtitle's and grid's (MarketView sets it): they
		// stack down from its top, and the grid is as tall as its rows.
		TopStrip(marketObj, 0, 0);
		TopStrip(marketView.titleText.gameObject, 0, 50);
		TopStrip(marketView.subtitleText.gameObject, -50, 30);
		TopStrip(marketView.marketItemGrid.gameObject, -80, 0);
		marketView.marketItemGrid.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		market.marketView = marketView;

		// The luggage half: a scrolling strip of suitcases.
		GameObject luggageObj = global::Build.UI("Luggage", panel.transform, typeof(Animator), typeof(LuggageViewShowHideController), typeof(LuggageView));
		// The luggage half has its own show/hide animator and controller, apart from the panel's,
		// so it can show and hide on its own.
		global::Build.ShowHideAnimator(luggageObj);
		var luggageView = luggageObj.GetComponent<LuggageView>();
		GameObject scrollView = global::Build.UI("ScrollView", luggageObj.transform, typeof(ScrollRect));
		GameObject suitcases = global::Build.UI("Suitcases", scrollView.transform, typeof(HorizontalLayoutGroup), typeof(PositionTween));
		// A centred row of suitcases at their own size (LuggageView centres it by whole cases); when it is
		// wider than the screen, the scroll buttons move it.
		var row = suitcases.GetComponent<HorizontalLayoutGroup>();
		row.childAlignment = TextAnchor.MiddleCenter;
		// All child-control and force-expand flags are off, so each suitcase keeps its own 480 px
		// width and the row is as wide as its cases.
		row.childControlWidth = row.childControlHeight = row.childForceExpandWidth = row.childForceExpandHeight = false;
		suitcases.GetComponent<PositionTween>().content = (RectTransform)suitcases.transform;
		// The same RectTransform is the ScrollRect's content, the PositionTween's target and the
		// LuggageView's suitcaseContainer. Scrolling and the tween therefore both move this one
		// row.
		scrollView.GetComponent<ScrollRect>().content = (RectTransform)suitcases.transform;
		luggageView.scrollRect = scrollView.GetComponent<ScrollRect>();
		luggageView.suitcaseContainer = (RectTransform)suitcases.transform;
		luggageView.positionTween = suitcases.GetComponent<PositionTween>();
		luggageView.leftBookend = global::Build.UI("Left Bookend", luggageObj.transform, typeof(LayoutElement)).GetComponent<LayoutElement>();
		luggageView.rightBookend = global::Build.UI("Right Bookend", luggageObj.transform, typeof(LayoutElement)).GetComponent<LayoutElement>();
		market.luggageView = luggageView;

		// The market fills the top half, the luggage strip the bottom half, with its scroll buttons
		// at its ends; the close button is in the top-right corner.
		SetAnchors(luggageObj, Vector2.zero, new Vector2(1, 0.5f));
		// The two scroll buttons move the row in opposite directions: the left button by +300 px
		// and the right by -300 px. A height of 0.25 puts both at the vertical middle of the
		// luggage strip, which covers 0 to 0.5 of the panel.
		market.leftScrollButton = ScrollButton("LeftScrollButton", panel.transform, luggageView.positionTween, new Vector2(300, 0));
		Place(market.leftScrollButton, new Vector2(0, 0.25f), new Vector2(90, 0));
		market.rightScrollButton = ScrollButton("RightScrollButton", panel.transform, luggageView.positionTween, new Vector2(-300, 0));
		Place(market.rightScrollButton, new Vector2(1, 0.25f), new Vector2(-90, 0));
		// The close button sits 90 px in from the right and 80 px down from the top, the same spot
		// the settings, credits and settings-subview close buttons use.
		Place(global::Build.Button("CloseButton", panel.transform, market.OnCloseButtonClicked, "Close"), kTopRight, new Vector2(-90, -80));

		// Items are parented here while they move between grid and suitcases.
		market.itemContainer = global::Build.UI("Items", panel.transform).transform;
		// The held-item slot is 100 by 100, the same size as the item prefabs. It refers back to
		// the market view, which stores it as heldItemContainer.
		var held = global::Build.UI("HeldItem", panel.transform, new Vector2(100, 100), typeof(LayoutElement), typeof(CursorItemSlot)).GetComponent<CursorItemSlot>();
		held.marketAndLuggageView = market;
		market.heldItemContainer = held;

		// Filled after the view is wired, into the AssetDatabase created on the same object.
		BuildMarketAssets(market.assetDatabase);
		return outer;
	}

	static ScrollButton ScrollButton(string name, Transform parent, PositionTween tween, Vector2 scroll)
	{
		// The button is built with no handler. The ScrollButton component is added afterwards, and
		// its OnPointerDown is attached as the click listener. A Button's onClick fires only on
		// release, so each click runs OnPointerDown once.
		Button button = global::Build.Button(name, parent, null);
		var scrollButton = button.gameObject.AddComponent<ScrollButton>();
		scrollButton.positionTween = tween;
		scrollButton.scrollVector = scroll;
		button.onClick.AddListener(scrollButton.OnPointerDown);
		return scrollButton;
	}

	static void BuildMarketAssets(AssetDatabase assets)
	{
		// Both item views come from ItemPrefab. Only the market item's canvasGroup field is set
		// here, to the CanvasGroup the prefab carries.
		assets.marketItemView = ItemPrefab("Market Item", typeof(MarketItemView)).GetComponent<MarketItemView>();
		assets.marketItemView.canvasGroup = assets.marketItemView.GetComponent<CanvasGroup>();
		assets.inventoryItemView = ItemPrefab("Inventory Item", typeof(InventoryItemView)).GetComponent<InventoryItemView>();

		GameObject marketDescription = LabelPrefab("MarketItemDescription", typeof(MarketItemDescriptionView));
		// GetComponent<ItemDescriptionView> finds a component of a derived type too.
		// DescriptionTexts therefore fills the shared description, effect and price texts on each
		// description prefab.
		DescriptionTexts(marketDescription.GetComponent<ItemDescriptionView>());
		assets.marketItemDescriptionView = marketDescription.GetComponent<MarketItemDescriptionView>();

		GameObject inventoryDescription = LabelPrefab("InventoryItemDescription", typeof(InventoryItemDescriptionView));
		DescriptionTexts(inventoryDescription.GetComponent<ItemDescriptionView>());
		// Only the inventory description gets the extra "Sell for" text.
		inventoryDescription.GetComponent<InventoryItemDescriptionView>().sellForText = global::Build.Text("SellForText", inventoryDescription.transform, "Sell for");
		assets.inventoryItemDescriptionView = inventoryDescription.GetComponent<InventoryItemDescriptionView>();

		GameObject marketSale = LabelPrefab("MarketItemSaleLabel", typeof(MarketItemSaleLabelView));
		// The sale text is set through the base ItemSaleLabelView, and the asset is stored as the
		// derived label type.
		marketSale.GetComponent<ItemSaleLabelView>().saleText = global::Build.Text("SaleText", marketSale.transform);
		assets.marketItemSaleLabelView = marketSale.GetComponent<MarketItemSaleLabelView>();

		GameObject inventorySale = LabelPrefab("InventoryItemSaleLabel", typeof(InventoryItemSaleLabelView));
		inventorySale.GetComponent<ItemSaleLabelView>().saleText = global::Build.Text("SaleText", inventorySale.transform);
		assets.inventoryItemSaleLabelView = inventorySale.GetComponent<InventoryItemSaleLabelView>();

		assets.itemContainerRow = UIPrefab("Row", typeof(HorizontalLayoutGroup), typeof(ItemGridRow)).GetComponent<ItemGridRow>();
		assets.itemSlot = UIPrefab("ItemSlot", typeof(LayoutElement), typeof(ItemSlot)).GetComponent<ItemSlot>();
		assets.suitcaseView = SuitcasePrefab();
	}

	/// <summary>
	/// itemType must derive from ItemView; otherwise the cast throws. Each item is 100 by 100 and
	/// is draggable. background is the Image on the item itself, and image is an Image on its
	/// child.
	/// </summary>
	static GameObject ItemPrefab(string name, Type itemType)
	{
		GameObject prefab = UIPrefab(name, typeof(Image), typeof(CanvasGroup), typeof(Draggable), itemType);
		((RectTransform)prefab.transform).sizeDelta = new Vector2(100, 100);
		var item = (ItemView)prefab.GetComponent(itemType);
		item.background = prefab.GetComponent<Image>();
		item.image = global::Build.UI("Image", prefab.transform, typeof(Image), typeof(LayoutElement)).GetComponent<Image>();
		item.nameText = global::Build.Text("NameText", prefab.transform);
		return prefab;
	}

	/// <summary>
	/// Label prefabs have only their component and a show/hide animator; callers add the texts.
	/// </summary>
	static GameObject LabelPrefab(string name, Type labelType)
	{
		GameObject prefab = UIPrefab(name, typeof(Animator), labelType);
		global::Build.ShowHideAnimator(prefab);
		return prefab;
	}

	static void DescriptionTexts(ItemDescriptionView description)
	{
		description.descriptionText = global::Build.Text("DescriptionText", description.transform);
		description.effectText = global::Build.Text("EffectText", description.transform);
		description.priceText = global::Build.Text("PriceText", description.transform);
	}

	static SuitcaseView SuitcasePrefab()
	{
		// Suitcases are 480 by 240, with a preferred width of 480, which is the width the luggage
		// row keeps them at.
		GameObject prefab = UIPrefab("Suitcase", typeof(Image), typeof(LayoutElement), typeof(SuitcaseView));
		((RectTransform)prefab.transform).sizeDelta = new Vector2(480, 240);
		prefab.GetComponent<LayoutElement>().preferredWidth = 480;
		var suitcase = prefab.GetComponent<SuitcaseView>();
		suitcase.itemContainer = global::Build.UI("Items", prefab.transform, typeof(SuitcaseViewItemContainer)).GetComponent<SuitcaseViewItemContainer>();
		// Six state objects, all inactive. Four come from StateView; the ghost idle state is built
		// by hand because its SuitcaseGhostIdleStateView needs its own price text.
		suitcase.purchasedIdleView = StateView("PurchasedIdle", prefab.transform);
		suitcase.purchasedHoveredView = StateView("PurchasedHovered", prefab.transform);
		suitcase.emptyIdleView = StateView("EmptyIdle", prefab.transform);
		suitcase.emptyHoveredView = StateView("EmptyHovered", prefab.transform);
		GameObject ghostIdle = global::Build.UI("GhostIdle", prefab.transform, typeof(SuitcaseGhostIdleStateView));
		ghostIdle.GetComponent<SuitcaseGhostIdleStateView>().priceText = global::Build.Text("PriceText", ghostIdle.transform);
		ghostIdle.SetActive(false);
		suitcase.ghostIdleView = ghostIdle.GetComponent<SuitcaseGhostIdleStateView>();
		suitcase.ghostHoveredView = StateView("GhostHovered", prefab.transform);
		return suitcase;
	}

	/// <summary>
	/// Creates a suitcase state object and deactivates it before returning it.
	/// </summary>
	static SuitcaseStateView StateView(string name, Transform parent)
	{
		GameObject state = global::Build.UI(name, parent, typeof(SuitcaseStateView));
		state.SetActive(false);
		return state.GetComponent<SuitcaseStateView>();
	}

	// Overview

	public static GameObject BuildOverviewView(Transform parent)
	{
		// OverviewView sits on a child of the plain outer object. Its toggle button lives on a
		// second canvas under the outer object, so that button stays outside the animated panel.
		GameObject outer = global::Build.Object("OverviewView", parent);
		GameObject view = global::Build.Object("OverviewView", outer.transform, typeof(OverviewView));
		var overview = view.GetComponent<OverviewView>();
		GameObject panel = AnimatedPanel(view, "OverviewViewCanvas", "OverviewViewView");
		// A CanvasGroup is added to the animated panel as well.
		panel.AddComponent<CanvasGroup>();

		GameObject header = global::Build.UI("Header", panel.transform, typeof(VerticalLayoutGroup));
		global::Build.Text("Around the world in", header.transform);
		global::Build.Text("In X Days", header.transform);
		global::Build.Text("And counting", header.transform);
		GameObject footer = global::Build.UI("Footer", panel.transform);
		global::Build.UI("Stats", footer.transform);

		overview.cancelButton = global::Build.Button("CancelButton", footer.transform, overview.OnClickCancelButton, "Cancel").gameObject;
		overview.shareButton = global::Build.Button("ShareButton", footer.transform, overview.OnClickShareButton, "Share").gameObject;
		overview.continueButton = global::Build.Button("ContinueButton", footer.transform, overview.OnClickContinueButton, "Continue").gameObject;
		// The footer's buttons in a row near the bottom.
		Place(overview.cancelButton, kBottom, new Vector2(-180, 90));
		Place(overview.shareButton, kBottom, new Vector2(0, 90));
		Place(overview.continueButton, kBottom, new Vector2(180, 90));
		overview.loading = global::Build.UI("Loading", footer.transform);
		// The loading object starts inactive.
		overview.loading.SetActive(false);

		// Each statistic is a button with its own show/hide animator, and its click calls
		// OverviewStatistic.OnClicked.
		GameObject statisticPrefab = UIPrefab("OverviewStatistic", typeof(Animator), typeof(Image), typeof(Button), typeof(OverviewStatistic));
		global::Build.ShowHideAnimator(statisticPrefab);
		statisticPrefab.GetComponent<Button>().onClick.AddListener(statisticPrefab.GetComponent<OverviewStatistic>().OnClicked);
		global::Build.Text("Text", statisticPrefab.transform);
		overview.statisticPrefab = statisticPrefab.GetComponent<OverviewStatistic>();

		GameObject buttonCanvas = global::Build.Canvas("OverviewButtonCanvas", outer.transform);
		Button button = global::Build.Button("OverviewButton", buttonCanvas.transform, null);
		// The top-right HUD buttons line up 30 px below the top: the screenshot button at -90, the
		// settings cog at -260 and this button at -430, 170 px apart.
		Place(button, kTopRight, new Vector2(-430, -30));
		global::Build.ShowHideAnimator(button.gameObject);
		overview.overviewButton = button.gameObject.AddComponent<OverviewButton>();
		// The button is built with no handler. The OverviewButton component is added afterwards,
		// and its OnClicked is attached as the listener.
		button.onClick.AddListener(overview.overviewButton.OnClicked);
		return outer;
	}

	// Settings, credits

	/// <summary>The settings view alone (also for the SettingsView_Test scene).</summary>
	public static GameObject BuildSettingsView(Transform parent)
	{
		// PlayerPrefsReader sits on the outer object and is passed to BuildSettingsSubview, where
		// it is given the zoom inversion toggle.
		GameObject outer = global::Build.Object("SettingsView", parent, typeof(PlayerPrefsReader));
		GameObject view = global::Build.Object("SettingsView", outer.transform, typeof(SettingsView));
		var settings = view.GetComponent<SettingsView>();
		GameObject panel = AnimatedPanel(view, "Canvas", "SettingsView");
		// At 10, the same as credits, the menu draws over the ordinary views but under the
		// question and the fade.
		panel.GetComponentInParent<Canvas>().sortingOrder = kMenuSortingOrder;

		// The Background button is not placed, and clicking it calls OnClickedBackground.
		global::Build.Button("Background", panel.transform, settings.OnClickedBackground);
		Place(global::Build.Button("CloseButton", panel.transform, settings.OnClickedClose, "Close"), kTopRight, new Vector2(-90, -80));
		// A centred column 50 px apart from top to bottom: Restart at +150, Exit +100, Credits
		// +50, Settings 0, Feedback -50 and Store -100.
		Place(global::Build.Button("RestartButton", panel.transform, settings.OnClickedRestartGame, "Restart"), kCentre, new Vector2(0, 150));
		Place(global::Build.Button("ExitButton", panel.transform, settings.OnClickedExit, "Exit"), kCentre, new Vector2(0, 100));
		Place(global::Build.Button("CreditsButton", panel.transform, settings.OnClickedCredits, "Credits"), kCentre, new Vector2(0, 50));
		Place(global::Build.Button("SettingsButton", panel.transform, settings.OnClickedSettingsButton, "Settings"), kCentre, new Vector2(0, 0));
		Place(global::Build.Button("FeedbackButton", panel.transform, settings.OnClickedSendFeedback, "Feedback"), kCentre, new Vector2(0, -50));
		Place(global::Build.Button("PostersAndMoreButton", panel.transform, settings.OnClickedPostersAndMore, "Store"), kCentre, new Vector2(0, -100));
		// LastSavedTimeText is put on an object that already carries a TextMeshProUGUI.
		settings.lastSavedTime = global::Build.UI("LastSavedTimeText", panel.transform, typeof(TextMeshProUGUI), typeof(LastSavedTimeText)).GetComponent<LastSavedTimeText>();
		settings.seedStringText = global::Build.Text("SeedStringText", panel.transform);
		settings.gameVersionText = global::Build.Text("GameVersionText", panel.transform);
		// Three 30 px lines stacked up from the bottom: the game version from 30 to 60 px, the
		// seed from 60 to 90, and the last-saved time from 90 to 120.
		BottomStrip(settings.lastSavedTime.gameObject, 90, 30);
		BottomStrip(settings.seedStringText.gameObject, 60, 30);
		BottomStrip(settings.gameVersionText.gameObject, 30, 30);
		settings.settingsSubview = BuildSettingsSubview(panel.transform, outer.GetComponent<PlayerPrefsReader>());

		GameObject cogCanvas = global::Build.Canvas("SettingsCogCanvas", outer.transform);
		Button cog = global::Build.Button("SettingsCog", cogCanvas.transform, null);
		// Sits between the screenshot button at -90 and the overview button at -430.
		Place(cog, kTopRight, new Vector2(-260, -30));
		global::Build.ShowHideAnimator(cog.gameObject);
		settings.settingsCog = cog.gameObject.AddComponent<SettingsCog>();
		cog.onClick.AddListener(settings.settingsCog.OnClicked);
		return outer;
	}

	static SettingsSubview BuildSettingsSubview(Transform parent, PlayerPrefsReader prefsReader)
	{
		// The subview starts at alpha 0, so it is invisible until something raises its CanvasGroup
		// alpha.
		GameObject subview = global::Build.UI("SettingsSubview", parent, typeof(CanvasGroup), typeof(SettingsSubview));
		subview.GetComponent<CanvasGroup>().alpha = 0f;
		var settingsSubview = subview.GetComponent<SettingsSubview>();
		Place(global::Build.Button("CloseButton", subview.transform, settingsSubview.OnCloseClicked, "Close"), kTopRight, new Vector2(-90, -80));
		GameObject contents = global::Build.UI("Contents", global::Build.UI("ScrollContents", subview.transform).transform, typeof(VerticalLayoutGroup));
		// A 300 by 480 column at the centre. It holds the settings rows in this order: text speed,
		// volume, zoom inversion, scroll sensitivity, full screen, resolution, vsync and the Apply
		// button.
		Place(contents, kCentre, Vector2.zero, new Vector2(300, 480));

		GameObject textSpeed = global::Build.UI("TextSpeed", contents.transform, typeof(TextSpeedSlider));
		Slider textSpeedSlider = global::Build.UI("Slider", textSpeed.transform, new Vector2(200, 20), typeof(Slider)).GetComponent<Slider>();
		// The text speed runs from 0.5 to 2. The listener ignores the new value and calls
		// OnSliderChanged, which reads nothing from the lambda.
		textSpeedSlider.minValue = 0.5f;
		textSpeedSlider.maxValue = 2f;
		textSpeedSlider.onValueChanged.AddListener(value => textSpeed.GetComponent<TextSpeedSlider>().OnSliderChanged());

		GameObject volume = global::Build.UI("Volume", contents.transform, typeof(VolumeSlider));
		Slider volumeSlider = global::Build.UI("Slider", volume.transform, new Vector2(200, 20), typeof(Slider)).GetComponent<Slider>();
		// No range is set, so the volume slider keeps the Slider defaults of 0 to 1.
		volumeSlider.onValueChanged.AddListener(value => volume.GetComponent<VolumeSlider>().OnSliderChanged());

		// The zoom inversion and the scroll sensitivity take effect at once.
		GameObject invert = global::Build.UI("InvertCameraZoom", contents.transform, typeof(InvertCameraZoomToggle));
		// The toggle is stored on the PlayerPrefsReader. Its handler is fetched through that same
		// reference.
		prefsReader.invertCameraZoomToggle = invert.GetComponent<InvertCameraZoomToggle>();
		SettingsToggle(invert.transform, prefsReader.invertCameraZoomToggle.OnInvertCameraZoomToggleClicked);

		GameObject scrollSensitivity = global::Build.UI("ScrollSensitivity", contents.transform, typeof(ScrollSensitivitySlider));
		global::Build.Text("ValueText", scrollSensitivity.transform);
		Slider scrollSensitivitySlider = global::Build.UI("Slider", scrollSensitivity.transform, new Vector2(200, 20), typeof(Slider)).GetComponent<Slider>();
		scrollSensitivitySlider.minValue = 0.5f;
		// The scroll sensitivity runs from 0.5 to 5, and ValueText is a separate text in the same
		// row.
		scrollSensitivitySlider.maxValue = 5f;
		scrollSensitivitySlider.onValueChanged.AddListener(value => scrollSensitivity.GetComponent<ScrollSensitivitySlider>().OnSliderValueChanged());

		// Full screen, resolution and vsync wait for Apply.
		GameObject fullScreen = global::Build.UI("FullScreen", contents.transform, typeof(FullScreenToggle));
		var fullScreenToggle = fullScreen.GetComponent<FullScreenToggle>();
		SettingsToggle(fullScreen.transform, fullScreenToggle.OnFullScreenToggleClicked);

		// The resolution select holds the full-screen toggle.
		GameObject resolution = global::Build.UI("ScreenResolution", contents.transform, typeof(ScreenResolutionSelect));
		var resolutionSelect = resolution.GetComponent<ScreenResolutionSelect>();
		resolutionSelect.fullScreenToggle = fullScreenToggle;
		ArrowsAndText(resolution.transform, resolutionSelect.OnLeftArrowClicked, resolutionSelect.OnRightArrowClicked);

		GameObject vSync = global::Build.UI("VSync", contents.transform, typeof(VSyncSettingSelect));
		var vSyncSelect = vSync.GetComponent<VSyncSettingSelect>();
		ArrowsAndText(vSync.transform, vSyncSelect.OnClickLeftArrow, vSyncSelect.OnClickRightArrow);

		// The Apply button is built with its ApplyGraphicsChanges component and then found again
		// by searching contents. It is the only ApplyGraphicsChanges under contents, so the search
		// finds this one.
		global::Build.UI("ApplyButton", contents.transform, new Vector2(160, 40), typeof(Image), typeof(Button), typeof(ApplyGraphicsChanges));
		ApplyGraphicsChanges apply = contents.GetComponentInChildren<ApplyGraphicsChanges>();
		apply.GetComponent<Button>().onClick.AddListener(apply.OnApplySettingsClicked);
		// Apply works over these three containers in this order: full screen, resolution, vsync.
		// Each container's Result is the setting component itself.
		apply.graphicsSettings = new[] {
			new IApplyableGraphicsSettingsContainer { Result = fullScreenToggle },
			new IApplyableGraphicsSettingsContainer { Result = resolutionSelect },
			new IApplyableGraphicsSettingsContainer { Result = vSyncSelect },
		};
		return settingsSubview;
	}

	/// <summary>A settings row's "Toggle", whose change calls the handler.</summary>
	static void SettingsToggle(Transform row, UnityEngine.Events.UnityAction onChanged)
	{
		// A 40 by 40 toggle. The lambda drops the new bool and calls the handler with no argument,
		// so the handler sees only that the toggle changed.
		Toggle toggle = global::Build.UI("Toggle", row, new Vector2(40, 40), typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
		toggle.onValueChanged.AddListener(value => onChanged());
	}

	/// <summary>A settings row's "Text" between its left and right arrow buttons.</summary>
	static void ArrowsAndText(Transform row, UnityEngine.Events.UnityAction onLeft, UnityEngine.Events.UnityAction onRight)
	{
		global::Build.Text("Text", row);
		// The arrows are 40 by 40 and anchored at the middle of the row's left and right edges
		// with no offset. The Text between them is left unplaced.
		Place(global::Build.Button("LeftArrowButton", row, onLeft, "<"), new Vector2(0, 0.5f), Vector2.zero, new Vector2(40, 40));
		Place(global::Build.Button("RightArrowButton", row, onRight, ">"), kRight, Vector2.zero, new Vector2(40, 40));
	}

	public static GameObject BuildCreditsView(Transform parent)
	{
		GameObject view = global::Build.Object("CreditsView", parent, typeof(CreditsView));
		GameObject panel = AnimatedPanel(view, "CreditsViewCanvas", "CreditsView");
		// The credits share the menu's sorting order of 10.
		panel.GetComponentInParent<Canvas>().sortingOrder = kMenuSortingOrder;
		Place(global::Build.Button("CloseButton", panel.transform, view.GetComponent<CreditsView>().OnClickedClose, "Close"), kTopRight, new Vector2(-90, -80));
		// The credits' column (its words were the scene's text), its rows kept apart by spacers.
		GameObject contents = global::Build.UI("Contents", panel.transform, typeof(VerticalLayoutGroup));
		// The column starts with one CreditsViewVerticalSpace spacer.
		global::Build.UI("VSpace", contents.transform, typeof(CreditsViewVerticalSpace));
		return view;
	}

	// Story

	/// <summary>The story view alone (also for the StoryView_Test scene).</summary>
	public static GameObject BuildStoryView(Transform parent)
	{
		// StoryView and StoryViewContents share the view object. StoryView gets the panel
		// background, and StoryViewContents gets every element prefab built below.
		GameObject view = global::Build.Object("StoryView", parent, typeof(StoryView), typeof(StoryViewContents));
		var contents = view.GetComponent<StoryViewContents>();
		GameObject panelRoot = AnimatedPanel(view, "StoryViewCanvas", "StoryView");

		// A 600 by 450 panel. It holds the scroll view and the scroll indicator, and its Image is
		// the StoryView's panelBackground.
		GameObject panel = global::Build.UI("StoryViewPanel", panelRoot.transform, new Vector2(600, 450), typeof(Image), typeof(AnimatableRect), typeof(StoryViewPanelLayoutSelfController));
		view.GetComponent<StoryView>().panelBackground = panel.GetComponent<Image>();
		GameObject scrollView = global::Build.UI("ScrollView", panel.transform, typeof(ScrollRect));
		GameObject scrollContents = global::Build.UI("ScrollContents", scrollView.transform, typeof(AnimatableRect), typeof(StoryTextLayoutController));
		var scrollContentsRect = (RectTransform)scrollContents.transform;
		// The scroll contents are anchored across the top with a top pivot, so they hang from the
		// viewport's top and grow downward as text is added. This is the usual setup for
		// ScrollRect content.
		scrollContentsRect.anchorMin = new Vector2(0, 1);
		scrollContentsRect.anchorMax = Vector2.one;
		scrollContentsRect.pivot = new Vector2(0.5f, 1);
		scrollView.GetComponent<ScrollRect>().content = scrollContentsRect;
		// The 40 by 40 scroll indicator sits 30 px above the panel's bottom. The ScrollIndicator
		// is given the CanvasGroup on its own object.
		GameObject indicator = global::Build.UI("ScrollIndicator", panel.transform, new Vector2(40, 40), typeof(Image), typeof(CanvasGroup), typeof(ScrollIndicator));
		indicator.GetComponent<ScrollIndicator>().canvasGroup = indicator.GetComponent<CanvasGroup>();
		Place(indicator, kBottom, new Vector2(0, 30));

		// A single word prefab is shared by the sentence and choice prefabs.
		GameObject word = UIPrefab("Word", typeof(TextMeshProUGUI), typeof(AnimatableRect));

		GameObject sentence = UIPrefab("StorySentence", typeof(AnimatableRect), typeof(SentenceLayoutController), typeof(StorySentenceElement));
		sentence.GetComponent<StorySentenceElement>().wordPrefab = word.GetComponent<TMP_Text>();
		contents.storySentenceElementPrefab = sentence.GetComponent<StorySentenceElement>();

		// A choice carries both StorySentenceElement, which lays out its words, and
		// StoryChoiceElement. The choice prefab is stored as its StoryChoiceElement.
		GameObject choice = UIPrefab("StoryChoice", typeof(Image), typeof(AnimatableRect), typeof(SentenceLayoutController), typeof(StorySentenceElement), typeof(StoryChoiceElement));
		choice.GetComponent<StorySentenceElement>().wordPrefab = word.GetComponent<TMP_Text>();
		contents.storyChoiceElementPrefab = choice.GetComponent<StoryChoiceElement>();

		contents.storyChoiceDividerElementPrefab = UIPrefab("StoryChoiceDivider", typeof(Image), typeof(LayoutElement), typeof(StoryViewElement));
		// A divider is at least 2 px high, and a continue element at least 40 px.
		contents.storyChoiceDividerElementPrefab.GetComponent<LayoutElement>().minHeight = 2;

		GameObject continueButton = UIPrefab("StoryContinue", typeof(Image), typeof(LayoutElement), typeof(StoryContinueElement));
		continueButton.GetComponent<LayoutElement>().minHeight = 40;
		var continueElement = continueButton.GetComponent<StoryContinueElement>();
		continueElement.background = continueButton.GetComponent<Image>();
		continueElement.label = global::Build.Text("Label", continueButton.transform, "Continue");
		contents.storyContinueElementPrefab = continueElement;

		// The story heading, newspaper title and newspaper headline are three separate prefabs
		// built the same way, differing only in name.
		contents.headingElementPrefab = HeadingPrefab("StoryHeading");
		contents.newspaperTitlePrefab = HeadingPrefab("NewspaperTitle");
		contents.newspaperHeadlinePrefab = HeadingPrefab("NewspaperHeadline");
		return view;
	}

	/// <summary>
	/// Each heading is at least 40 px high, and its text component is a child named Text.
	/// </summary>
	static StoryHeadingElement HeadingPrefab(string name)
	{
		GameObject prefab = UIPrefab(name, typeof(LayoutElement), typeof(StoryHeadingElement));
		prefab.GetComponent<LayoutElement>().minHeight = 40;
		prefab.GetComponent<StoryHeadingElement>().textComponent = global::Build.Text("Text", prefab.transform);
		return prefab.GetComponent<StoryHeadingElement>();
	}

	// UI background, camera controls, tooltips, screenshots

	public static GameObject BuildUIBackgroundView(Transform parent)
	{
		GameObject view = global::Build.Object("UIBackgroundView", parent, typeof(UIBackgroundView));
		GameObject canvas = global::Build.Canvas("UIBackgroundViewCanvas", view.transform);
		// The canvas starts at alpha 0. AnimatedCanvasGroupAlpha then sets the alpha every frame
		// from the canvas's show/hide state.
		canvas.AddComponent<CanvasGroup>().alpha = 0f;
		global::Build.ShowHideAnimator(canvas);
		canvas.AddComponent<AnimatedCanvasGroupAlpha>();
		return view;
	}

	public static GameObject BuildCameraControlsView(Transform parent)
	{
		GameObject view = global::Build.Object("CameraControlsView", parent, typeof(CameraControlsView));
		var controls = view.GetComponent<CameraControlsView>();
		// The three buttons are stacked by a vertical layout in a 160 by 140 panel, placed 90 px
		// in from the middle of the right edge.
		GameObject panel = AnimatedPanel(view, "CameraControlsViewCanvas", "CameraControlsView");
		GameObject buttons = global::Build.UI("CameraControlsPanel", global::Build.UI("CameraControlsPanelContainer", panel.transform).transform, typeof(VerticalLayoutGroup));
		Place(buttons, kRight, new Vector2(-90, 0), new Vector2(160, 140));
		// A click is a press and a release, which zooms one step.
		global::Build.Button("Zoom In Button", buttons.transform, () => { controls.ZoomInPressed(); controls.ZoomInReleased(); }, "+");
		global::Build.Button("Zoom Out Button", buttons.transform, () => { controls.ZoomOutPressed(); controls.ZoomOutReleased(); }, "-");
		global::Build.Button("Focus On Player Button", buttons.transform, controls.FocusOnPlayer, "Focus");
		return view;
	}

	public static GameObject BuildTooltipManagerView(Transform parent)
	{
		GameObject view = global::Build.Object("TooltipManagerView", parent, typeof(TooltipManagerView));
		global::Build.Canvas("TooltipCanvas", view.transform);

		// The tooltip container is the tooltip's own rect, a horizontal layout. Its text is a
		// legacy UI Text child.
		GameObject prefab = UIPrefab("Tooltip", typeof(Animator), typeof(HorizontalLayoutGroup), typeof(TooltipView));
		global::Build.ShowHideAnimator(prefab);
		prefab.GetComponent<TooltipView>().container = (RectTransform)prefab.transform;
		global::Build.UI("Text", prefab.transform, typeof(Text));
		view.GetComponent<TooltipManagerView>().tooltipPrefab = prefab.GetComponent<TooltipView>();
		return view;
	}

	public static GameObject BuildScreenshotView(Transform parent)
	{
		// ScreenshotShortcutListener sits on the outer object. ScreenshotView sits on its child,
		// and the screenshot button and flash live on a second canvas under the outer object.
		GameObject outer = global::Build.Object("ScreenshotView", parent, typeof(ScreenshotShortcutListener));
		GameObject view = global::Build.Object("ScreenshotView", outer.transform, typeof(ScreenshotView));
		var screenshot = view.GetComponent<ScreenshotView>();
		GameObject panel = AnimatedPanel(view, "ScreenshotViewCanvas", "ScreenshotView");

		// Three nested rects: the container, the frame inside it and the Image inside the frame.
		screenshot.screenshotImageContainer = (RectTransform)global::Build.UI("ImageContainer", panel.transform).transform;
		screenshot.screenshotImageFrame = (RectTransform)global::Build.UI("ImageFrame", screenshot.screenshotImageContainer).transform;
		screenshot.screenshotImage = Image("Image", screenshot.screenshotImageFrame);
		screenshot.pathText = global::Build.Text("PathText", panel.transform);
		// The folder button is built with no handler. OpenFolderPath is added afterwards, and its
		// OpenPath is attached as the listener.
		Button folder = global::Build.Button("FolderButton", panel.transform, null, "Open folder");
		screenshot.folderPathButton = folder.gameObject.AddComponent<OpenFolderPath>();
		folder.onClick.AddListener(screenshot.folderPathButton.OpenPath);
		// Open folder at -90 and Close at +90, both 40 px above the bottom. The path text lies
		// just above them, from 70 to 100 px.
		Place(folder, kBottom, new Vector2(-90, 40));
		Place(global::Build.Button("CloseButton", panel.transform, screenshot.PressCloseButton, "Close"), kBottom, new Vector2(90, 40));
		BottomStrip(screenshot.pathText.gameObject, 70, 30);

		GameObject buttonCanvas = global::Build.Canvas("ScreenshotButtonCanvas", outer.transform);
		Button button = global::Build.Button("ScreenshotButton", buttonCanvas.transform, null);
		// The rightmost of the three top-right HUD buttons.
		Place(button, kTopRight, new Vector2(-90, -30));
		global::Build.ShowHideAnimator(button.gameObject);
		screenshot.screenshotButton = button.gameObject.AddComponent<ScreenshotButton>();
		button.onClick.AddListener(screenshot.screenshotButton.OnClicked);

		var flash = global::Build.UI("Flash", buttonCanvas.transform, typeof(Image), typeof(ScreenshotCameraFlash)).GetComponent<ScreenshotCameraFlash>();
		flash.image = flash.GetComponent<Image>();
		// The flash covers the screen but only shows; clicks go through it.
		flash.image.raycastTarget = false;
		// The flash curve falls in a straight line from 1 at time 0 to 0 at time 0.5. At 0.25, for
		// example, it gives 0.5.
		flash.flashCurve = AnimationCurve.Linear(0f, 1f, 0.5f, 0f);
		screenshot.flash = flash;
		return outer;
	}
}
