/*
 * Builds the map's "Nav" object. It holds scene loading, including a delayed load of "ForParents"
 * that starts inactive. A hint can be shown by a timer, by a long idle on "Hold" or by an event,
 * and a tap hides it. BuildPages and BuildWheel return the PageScroll and CarouselButtons whose
 * methods the buttons and the EventCaller call, so they are built before that wiring. The Mega
 * object's click advances the EventCaller through its four named callables. The rest of Nav is
 * widgets: three screens that know each other, screen anchors, a title, a three-point road and a
 * state machine that adds and counts an animation clip.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ICode;
using ICode.Actions.UnityAnimation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// "GameMap/Nav": the scene buttons and the small widgets, wired as the map scene wires them.
	/// </summary>
	private static void BuildMapNavigation(GameObject root)
	{
		var nav = Obj("Nav", root);
		Add<Image>("FadeOut", nav).gameObject.AddComponent<FadeOut>();

		var scenes = Obj("Scenes", nav).AddComponent<AssetsCore.SceneManagerControl>();
		scenes.FadeLoad = true;
		scenes.useGCBefore = true;
		// The delayed loader is configured for "ForParents" with a delay of 2 and then left
		// inactive.
		var delayed = Obj("Delayed", nav).AddComponent<DelayedLoadScene>();
		delayed.SceneName = "ForParents";
		delayed.Delay = 2;
		delayed.gameObject.SetActive(false);

		// Hint: shown by the timer or after 5 s without a touch on "Hold"; a tap hides it.
		var hint = Obj("Hint", nav, 0, 3);
		hint.AddComponent<TextMesh>().text = "Tap a page";
		var hintAnim = hint.AddComponent<Animator>();
		var sensor = hint.AddComponent<EnableStateSensor>();
		// Enabling the hint plays "Show", and disabling it only writes a log line.
		Program.Set(sensor, "_onEnable", Ev(() => hintAnim.Play("Show")));
		Program.Set(sensor, "_onDisable", Ev(() => Debug.Log("Hint hidden")));
		Press(hint, () => hint.SetActive(false));
		// The hint starts hidden, so each later activation reaches the sensor's enable event.
		hint.SetActive(false);
		// The timer's event only shows the hint.
		Program.Set(Obj("Timer", nav).AddComponent<AssetsCore.TimeActuator>(), "_event", Ev(() => hint.SetActive(true)));

		// Both must exist before the lambdas and callables below capture them.
		var pages = BuildPages(nav);
		var wheel = BuildWheel(nav);

		Press(Obj("ToParents", nav, -4, -3), () => scenes.LockerLoadWithoutLoader("ForParents"));
		// The Next button reacts on touch down and advances the pages.
		Press(Obj("Next", nav, 4, -3), pages.Next).UseTouchDown = true;
		var counter = Add<Text>("Counter", nav, 3, 2);
		counter.text = "0";
		var hold = Obj("Hold", nav, 3, -3).AddComponent<AssetsCore.Button>();
		hold.UseTouchDown = true;
		Program.Set(hold, "_longPressedTime", 1f);
		Program.Set(hold, "_longUnpressedTime", 5f);
		// Holding for 1 s adds one to the counter, which goes from "0" to "1". This relies on the
		// text staying an integer, because it is parsed back each time.
		Program.Set(hold, "_longPressed", Ev(() => counter.text = (int.Parse(counter.text) + 1).ToString()));
		// Five seconds without a touch on "Hold" shows the hint.
		Program.Set(hold, "_longUnpressed", Ev(() => hint.SetActive(true)));
		var bar = Obj("Bar", nav, 4, 2);
		bar.AddComponent<tk2dTiledSprite>();
		bar.AddComponent<slice>().Counter = counter;

		var adapterSprite = Obj("AdapterSprite", nav, -2, 2);
		adapterSprite.AddComponent<tk2dSprite>();
		var spriteAdapter = adapterSprite.AddComponent<Solbevel.tk2dAnimationAdapter>();
		// The sprite adapter scales by 1.5 and the text adapter below scales by 2, with z kept at
		// 1.
		spriteAdapter.scale = new Vector3(1.5f, 1.5f, 1);
		var adapterText = Obj("AdapterText", nav, -2, 1.5f);
		adapterText.AddComponent<tk2dTextMesh>().text = "Hello";
		adapterText.AddComponent<Solbevel.tk2dAnimationAdapter>().scale = new Vector3(2, 2, 1);

		var events = Obj("Events", nav).AddComponent<EventCaller>();
		events.Name = "Nav";
		events.CallEventIsSetLastCalled = true;
		// The events are listed in this order: Hint, Next, Wheel and Fade. "Fade" sets the sprite
		// adapter's alpha to 0.
		events.Events = new[]
		{
			Callable("Hint", () => hint.SetActive(true)),
			Callable("Next", pages.Next),
			Callable("Wheel", () => wheel.CircleClick(false)),
			Callable("Fade", () => spriteAdapter.color = new Color(1, 1, 1, 0))
		};
		var mega = Obj("Mega", nav, -3, -3);
		mega.AddComponent<Animator>();
		// Mega's click is wired to CallNext on the EventCaller.
		Program.Set(mega.AddComponent<MyMegaFuckedBUTTON>(), "_onClick", Ev(events.CallNext));
		Obj("Global", nav).AddComponent<GlobalEventCaller>();

		BuildScreens(nav);
		BuildAnchors(nav);

		var title = Obj("Title", nav, 0, -2);
		title.AddComponent<TextMesh>().text = "Map";
		title.AddComponent<TextMechColorScaleOpacity>();
		// The title is drawn at half height.
		title.transform.localScale = new Vector3(1, 0.5f, 1);
		Obj("Platform", nav).AddComponent<tk2dPlatformSwitcher>();
		var scroll = Obj("Scroll", nav, 5, 0);
		scroll.AddComponent<Scrollbar>();
		scroll.AddComponent<ScrollBarHolder>();

		var road = Obj("Road", nav, 0, -1);
		road.AddComponent<MeshFilter>();
		road.AddComponent<MeshRenderer>();
		var line = road.AddComponent<FUCKTHELINE>();
		line.FixedNormal = Vector3.forward;
		// The road runs through (-2,0), (0,1) and (2,0), and its normal is fixed to face forward.
		line.Points = new[] { Obj("P0", road, -2, 0).transform, Obj("P1", road, 0, 1).transform, Obj("P2", road, 2, 0).transform };
		road.AddComponent<HelpToFuckTheLineForever>();

		var fsm = Obj("Fsm", nav, -4, 0);
		fsm.AddComponent<Animation>();
		var machine = fsm.AddComponent<ICodeBehaviour>().stateMachine;
		var count = new FsmInt { Name = "clips" };
		machine.Variables.Add(count);
		var addClip = new AddClip();
		addClip.clip.Value = new AnimationClip { name = "Wave", length = 0.5f };
		addClip._name.Value = "Wave";
		var mix = new AddMixingTransform();
		mix._name.Value = "Wave";
		mix.mix.Value = Obj("Arm", fsm);
		// The actions run in order: add the 0.5 s "Wave" clip, add a mixing transform for "Wave"
		// on "Arm", then store the clip count in the "clips" variable.
		machine.Actions.AddRange(new StateAction[] { addClip, mix, new GetClipCount { store = count } });
	}

	/// <summary>
	/// A PageScroll of three tagged pages with its "Navigation" dots, and a CartoonCarousel of three
	/// slides whose background scrolls with it.
	/// </summary>
	static PageScroll BuildPages(GameObject nav)
	{
		var label = Add<TextMesh>("PageLabel", nav, 0, 0.5f);
		var scroll = Obj("Pages", nav).AddComponent<PageScroll>();
		scroll.MaxSpeed = 2;
		scroll.Pages = new List<PageScroll.Page>();
		var dots = Obj("Navigation", scroll.gameObject, 0, -0.5f);
		for (var i = 0; i < 3; i++)
		{
			// Pages are 6 units apart, at x 0, 6 and 12. Only page 0's dot starts on.
			var page = Obj("Page" + i, scroll.gameObject, i * 6, 0);
			page.tag = "Page";
			page.AddComponent<TextMesh>().text = "Page " + (i + 1);
			scroll.Pages.Add(new PageScroll.Page { GameObject = page });
			Obj("On", Obj("Dot" + i, dots, i * 0.3f, 0)).AddComponent<MeshRenderer>().enabled = i == 0;
		}
		// Both the scroll and the carousel write the current page's name into the same label.
		scroll.OnChange += page => label.text = page.name;

		var carousel = Slides(nav, 1.2f);
		carousel.OnChange += page => label.text = page.name;
		var background = Obj("CarouselBg", nav, 0, 1.2f);
		// A 64x64 texture at 16 pixels per unit gives a 4x4-unit background.
		background.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 16);
		background.AddComponent<CarouselBackgroundScroller>().Carousel = carousel;
		return scroll;
	}

	/// <summary>
	/// A CartoonCarousel of three labelled slides, 4 units apart.
	/// </summary>
	static CartoonCarousel Slides(GameObject parent, float y)
	{
		var carousel = Obj("Carousel", parent, 0, y).AddComponent<CartoonCarousel>();
		carousel.Pages = new List<CartoonCarousel.Page>();
		for (var i = 0; i < 3; i++)
		{
			// Slides sit at x 0, 4 and 8.
			var slide = Obj("Slide" + i, carousel.gameObject, i * 4, 0);
			slide.AddComponent<TextMesh>().text = "Slide " + (i + 1);
			carousel.Pages.Add(new CartoonCarousel.Page { GameObject = slide });
		}
		return carousel;
	}

	/// <summary>
	/// The button wheel: a circle of three buttons (each replaying "Appear" when shown again), its
	/// gear and shadows.
	/// </summary>
	static CarouselButtons BuildWheel(GameObject nav)
	{
		var wheel = Obj("Wheel", nav, -4, 2).AddComponent<CarouselButtons>();
		foreach (var part in new[] { "_gear", "_gearShadow", "_circle", "_circleShadow", "_circleOuterShadow" })
		{
			// The object name comes from the field name: "_gear" becomes "Gear" and
			// "_circleShadow" becomes "CircleShadow". That is why "Circle" can be found by exact
			// name below.
			Program.Set(wheel, part, Obj(char.ToUpper(part[1]) + part.Substring(2), wheel.gameObject));
		}
		var circle = wheel.transform.Find("Circle").gameObject;
		for (var i = 0; i < 3; i++)
		{
			// The angles are 0, 120° and 240°. (sin, cos) then places the buttons at (0,1),
			// (0.87,-0.5) and (-0.87,-0.5).
			var a = i * Mathf.PI * 2 / 3;
			var button = Obj("B" + i, circle, Mathf.Sin(a), Mathf.Cos(a));
			button.AddComponent<Animator>();
			Program.Set(button.AddComponent<CarouselButtonsAnimatorController>(), "_animationName", "Appear");
		}
		return wheel;
	}

	/// <summary>
	/// Three screens, each an AnimateControll knowing the other two; A shows first.
	/// </summary>
	static void BuildScreens(GameObject nav)
	{
		var screens = Obj("Screens", nav, 6, 0);
		var all = new[] { Obj("A", screens), Obj("B", screens), Obj("C", screens) };
		foreach (var screen in all)
		{
			// FindAll leaves the screen itself out, so A gets [B, C], B gets [A, C] and C gets [A,
			// B].
			Program.Set(screen.AddComponent<AnimateControll>(), "_scenes", Array.FindAll(all, s => s != screen));
		}
		// Only A stays active.
		all[1].SetActive(false);
		all[2].SetActive(false);
	}

	/// <summary>
	/// One ScreenAnchor per anchor point on the main camera, and one on a tk2dCamera.
	/// </summary>
	static void BuildAnchors(GameObject nav)
	{
		// AnchorPoint is a non-public nested enum, so its type is reached by reflection.
		// Enum.Parse gives boxed values that Program.Set writes into "_type".
		var type = typeof(Solbevel.ScreenAnchor).GetNestedType("AnchorPoint", BindingFlags.NonPublic);
		var anchors = Obj("Anchors", nav);
		foreach (var name in Enum.GetNames(type))
		{
			// Every anchor object starts at (0.5, 0.5) with a collider.
			var go = Obj(name, anchors, 0.5f, 0.5f);
			go.AddComponent<BoxCollider>();
			Program.Set(go.AddComponent<Solbevel.ScreenAnchor>(), "_type", Enum.Parse(type, name));
		}
		// A separate orthographic camera with size 2 sits at x 20. Only the "Tk2dTopRight" anchor
		// is given it.
		var camera = Obj("Tk2dCamera", nav, 20, 0).AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 2;
		camera.gameObject.AddComponent<tk2dCamera>();
		var tk2d = Obj("Tk2dTopRight", anchors);
		tk2d.AddComponent<BoxCollider>();
		var anchor = tk2d.AddComponent<Solbevel.ScreenAnchor>();
		Program.Set(anchor, "_camera", camera);
		Program.Set(anchor, "_type", Enum.Parse(type, "TopRight"));
	}

	static CallableEvent Callable(string name, UnityAction action)
	{
		// The action is wrapped by Ev and named for lookup by the EventCaller.
		return new CallableEvent { Name = name, CalledEvent = Ev(action) };
	}
}
