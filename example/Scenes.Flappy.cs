using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// The trainman stands at (-2, -3); the scene's animation would bring pickups (layer 29) and obstacles (layer 31) into
	/// his path: here they stand in a column above him, a BrickWall between the second and third pickup. The Tap button
	/// calls Tap (call FlappyGame/Trainman TrainmanController Tap); Bonus (StarRnd) shows the reward star at random.
	/// </summary>
	private static GameObject MakeFlappyGame()
	{
		var game = Add<FlappyGame>("FlappyGame");
		var root = game.gameObject;
		var scene = Add<Animator>("Scene", root);

		var trainman = Obj("Trainman", root, -2, -3);
		trainman.AddComponent<Rigidbody>().useGravity = false;
		trainman.AddComponent<BoxCollider>();
		trainman.AddComponent<Animator>();
		trainman.AddComponent<tk2dSpriteAnimator>();
		var arcady = trainman.AddComponent<TrainmanController>();
		arcady.Scene = scene;
		arcady.Game = game;
		arcady.OnHit.AddListener(arcady.Collide);
		arcady.Dust = Add<ParticleSystem>("Dust", trainman);
		arcady.Bricks = Add<ParticleSystem>("Bricks", trainman);
		arcady.Concrete = Add<ParticleSystem>("Concrete", trainman);
		arcady.Wood = Add<ParticleSystem>("Wood", trainman);
		arcady.Car = Add<ParticleSystem>("Car", trainman);
		arcady.Nuts = Add<ParticleSystem>("Nuts", trainman);
		arcady.Bolts = Add<ParticleSystem>("Bolts", trainman);
		arcady.Springs = Add<ParticleSystem>("Springs", trainman);
		foreach (var debris in trainman.GetComponentsInChildren<ParticleSystem>())
		{
			debris.emissionRate = 0;
		}

		Obstacle("Pickup0", root, 29, -1.8f);
		Obstacle("Pickup1", root, 29, -1f);
		Obstacle("Pickup2", root, 29, 0.2f);
		Obstacle("BrickWall", root, 31, -0.4f);

		var bar = Add<FlappyProgressBarController>("Bar", root, 0, 3.4f);
		bar.BackDrop = Add<Image>("BackDrop", bar.gameObject);
		bar.FillSPrite = Add<Image>("Fill", bar.gameObject);

		var numbers = Add<EventCaller>("Numbers", root, 0, 2.6f);
		numbers.Events = new CallableEvent[0];
		numbers.gameObject.AddComponent<TextMesh>();
		numbers.gameObject.AddComponent<Animator>();

		var tap = Obj("Tap", root);
		tap.AddComponent<Button>().onClick.AddListener(arcady.Tap);

		var bonus = Add<StarRnd>("Bonus", root, 3, 0);
		bonus.Game = game;
		Add<SpriteRenderer>("Star", bonus.gameObject);

		game.Arcady = arcady;
		game.Bar = bar;
		game.Numbers = numbers;
		game.Button = tap;
		game.Mixer = new AudioMixer { name = "Flappy" };
		return root;
	}

	private static void Obstacle(string name, GameObject root, int layer, float y)
	{
		var go = Obj(name, root, -2, y);
		go.layer = layer;
		go.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 1);
	}
}
