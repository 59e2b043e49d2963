// The host: does Unity's part for the game. It builds the scene Unity would load from the scene file,
// maps typed keys to the input axes, runs frames and prints what the player sees.
using System;
using System.Linq;
using UnityEngine;

public class Scene {
	// Input axes: name, negative keys, positive keys.
	private static readonly string[][] axes = {
		new[] { "Thruster", "", "up w" },
		new[] { "Rudder", "left a", "right d" },
		new[] { "Fire", "", "x m" },
		new[] { "Screenshot", "", "p" },
	};
	/// <summary>
	/// Every key name from both sides of every axis, flattened; RemoveEmptyEntries drops the blank
	/// left by an axis with no negative keys, so this holds up, w, left, a, right, d, x, m and p.
	/// </summary>
	private static readonly string[] keys = axes.SelectMany(a => (a[1] + " " + a[2]).Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToArray();

	public GameObject cameraObject, planeObject, balloonManagerObject, speedometerObject, needleObject;

	public Scene() {
		// Engine.Start clears any earlier scene, calls Build to fill this instance's fields, and
		// only then wakes the root objects, so every reference Build assigns is in place before
		// any script's Awake.
		Engine.Start(Build);
	}

	public static void Main() {
		Scene scene = new Scene();
		string line;
		// Reads until end of input, where ReadLine returns null; Run already ends each report line
		// with a newline.
		while((line = Console.ReadLine()) != null) {
			Console.Write(scene.Run(line));
		}
	}

	// One typed line: a frame count, then the keys held for those frames. Returns what the player
	// sees; a bad line is reported on stderr and skipped.
	public string Run(string line) {
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string unknown = words.Skip(1).FirstOrDefault(k => !keys.Contains(k));
		// A blank line, a count that is not a whole non-negative number (say -3 or 2.5), or any
		// key outside keys rejects the line; "50 up x" passes and runs 50 frames with up and x
		// held.
		if(words.Length == 0 || !uint.TryParse(words[0], out uint frames) || unknown != null) {
			Console.Error.WriteLine("skipped '" + line + "': want a frame count, then keys from: " + string.Join(" ", keys));
			return "";
		}
		// Hold replaces the held set, so a key left off this line is released; since Input
		// compares each frame with the one before, x held on two lines in a row counts as one
		// press of Fire, not two.
		Engine.Hold(words.Skip(1).ToArray());
		Engine.Step((int)frames);
		Vector2 position = planeObject.transform.position;
		// Time.time is frames stepped times 0.02, so after a first line of 50 frames the report
		// shows time 1.00; speed is the length of the velocity.
		string report = string.Format("time {0:0.00}  plane ({1:0.0}, {2:0.0})  speed {3:0.0}\n", Time.time, position.x, position.y, planeObject.rigidbody2D.velocity.magnitude);
		foreach(GUIText text in UnityEngine.Object.FindObjectsOfType<GUIText>()) {
			// Empty texts are left out; a double newline becomes " | ", so a text broken only that
			// way stays on one report line.
			if(text.text != "") {
				report += "  " + text.text.Replace("\n\n", " | ") + "\n";
			}
		}
		return report;
	}

	private void Build() {
		// Camera views take their aspect from these: with orthographicSize 10 the view is 20 world
		// units high and 20 × 800 / 600 ≈ 26.7 wide.
		Screen.width = 800;
		Screen.height = 600;
		foreach(string[] axis in axes) {
			Engine.Axis(axis[0], axis[1], axis[2]);
		}

		cameraObject = Make("Main Camera", null, 0, 0, -10);
		cameraObject.tag = "MainCamera";
		cameraObject.AddComponent<Camera>().orthographicSize = 10;
		CameraController cameraController = cameraObject.AddComponent<CameraController>();
		cameraObject.AddComponent<ScreenCapture>();

		planeObject = Make("Plane");
		planeObject.tag = "Plane";
		planeObject.AddComponent<Rigidbody2D>();
		planeObject.AddComponent<CircleCollider2D>().radius = 1;
		PlaneController plane = planeObject.AddComponent<PlaneController>();
		// Make sets the parent before the local position, so the guns sit 0.5 to each side and 1
		// along the plane's local up, and turn with it.
		plane.leftGunObject = Make("LeftGun", planeObject, -0.5f, 1);
		plane.rightGunObject = Make("RightGun", planeObject, 0.5f, 1);
		cameraController.planeObject = planeObject;

		// Prefab templates, out of play.
		GameObject bullet = Make("Bullet");
		bullet.AddComponent<Rigidbody2D>().gravityScale = 0;
		bullet.AddComponent<CircleCollider2D>().radius = 0.2f;
		GameObject balloonObject = Make("Balloon");
		Balloon balloon = balloonObject.AddComponent<Balloon>();
		balloon.ammoColour = Color.green;
		balloon.timeColour = Color.blue;
		balloonObject.AddComponent<Rigidbody2D>().gravityScale = 0.5f;
		balloonObject.AddComponent<CircleCollider2D>().radius = 1;
		foreach(string part in new[] { "balloon", "basket", "parachute" }) {
			Make(part, balloonObject).AddComponent<SpriteRenderer>();
		}
		GameObject star = Make("Star");
		star.AddComponent<SpriteRenderer>();
		GameObject popText = Make("PopText");
		popText.AddComponent<GUIText>();
		// The templates are switched off before the engine runs, so they never wake, move, collide
		// or show in FindObjectsOfType, and their balloon parts go inactive with them; copies of
		// them start inactive too until set active.
		foreach(GameObject template in new[] { bullet, balloonObject, star, popText }) {
			template.SetActive(false);
		}

		plane.bulletPoolObject = Pool("BulletPool", bullet);
		GameObject popTextPool = Pool("BalloonPopTextPool", popText);
		popTextPool.tag = "BalloonPopTextPool";
		balloonManagerObject = Manager("BalloonManager", Pool("BalloonPool", balloonObject), 20, new Vector2(200, 150));
		GameObject starManager = Manager("StarManager", Pool("StarPool", star), 50, Vector2.zero);

		plane.ammoTextObject = Text("AmmoText");
		GameObject gameObject = Make("GameController");
		gameObject.tag = "GameController";
		Game game = gameObject.AddComponent<Game>();
		game.planeObject = planeObject;
		game.balloonManagerObject = balloonManagerObject;
		game.starManagerObject = starManager;
		game.balloonPopTextPoolObject = popTextPool;
		game.scoreTextObject = Text("ScoreText");
		game.timeTextObject = Text("TimeText");
		game.splashTextObject = Text("SplashText");

		speedometerObject = Make("Speedometer");
		speedometerObject.AddComponent<Speedometer>();
		needleObject = Make("Needle", speedometerObject);
		needleObject.AddComponent<SpeedometerNeedle>().planeObject = planeObject;
	}

	/// <summary>
	/// The parent is set first because assigning a parent keeps the world position; the
	/// localPosition set after it then places the object relative to that parent, or in world space
	/// for a root.
	/// </summary>
	private static GameObject Make(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0) {
		GameObject made = new GameObject(name);
		made.transform.parent = parent == null ? null : parent.transform;
		made.transform.localPosition = new Vector3(x, y, z);
		return made;
	}

	private static GameObject Pool(string name, GameObject template) {
		GameObject pool = Make(name);
		pool.AddComponent<ObjectPooler>().pooledObject = template;
		return pool;
	}

	private static GameObject Manager(string name, GameObject pool, int density, Vector2 boundary) {
		GameObject manager = Make(name);
		DynamicObjectManager objectManager = manager.AddComponent<DynamicObjectManager>();
		objectManager.poolObject = pool;
		objectManager.density = density;
		objectManager.OperationalBoundary = boundary;
		return manager;
	}

	private static GameObject Text(string name) {
		GameObject text = Make(name);
		text.AddComponent<GUIText>();
		return text;
	}
}
