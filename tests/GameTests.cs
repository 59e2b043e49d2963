// Plays the scene the host builds, with held keys and frames, and checks what the player sees.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The engine's state is global: one scene at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests : IDisposable {
	private readonly Scene scene;
	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets its own temporary folder, and
	/// Dispose removes it with all its screenshots.
	/// </summary>
	private readonly string folder = Directory.CreateTempSubdirectory("planegame").FullName;

	public GameTests() {
		// Scenes started in the same second would share a screenshot folder: each gets its own.
		Directory.SetCurrentDirectory(folder);
		// Built after the directory change, so anything the scene writes by relative path lands in
		// this test's folder.
		scene = new Scene();
	}

	public void Dispose() {
		Directory.Delete(folder, true);
	}

	private GameObject plane => scene.planeObject;
	/// <summary>
	/// Read afresh on each access, so it always lists the balloons that are active right now, not
	/// those of an earlier frame.
	/// </summary>
	private List<GameObject> balloons => scene.balloonManagerObject.GetComponent<DynamicObjectManager>().Pool.GetActiveObjects();
	private ObjectPooler bullets => plane.GetComponent<PlaneController>().bulletPoolObject.GetComponent<ObjectPooler>();

	/// <summary>
	/// 75 frames of splash, then one frame holding w to start the flight; the first test shows the
	/// same press does nothing during the splash.
	/// </summary>
	private void Start() {
		scene.Run("75");
		scene.Run("1 w");
	}

	private static float Hud(string report, string label) {
		// Takes the number after "label: ", allowing a minus sign and a decimal point, and parses
		// it with the invariant culture so the point is read the same on any locale; a missing
		// label leaves an empty group and float.Parse throws.
		return float.Parse(Regex.Match(report, label + ": (-?[0-9.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
	}

	// One shot from the left gun at a balloon put just ahead of it.
	private string Shoot(GameObject balloon) {
		// The first shot leaves from the left gun and climbs straight up while the nose points up,
		// so a balloon half a unit left and five units up lies in its path.
		balloon.transform.position = plane.transform.position + new Vector3(-0.5f, 5);
		scene.Run("1 x");
		// Returns the report of the sixteenth frame after the move, long enough for the bullet to
		// cover the five units.
		return scene.Run("15");
	}

	private GameObject Balloon(Color colour) {
		// Matches the exact colour of the first child's sprite; First throws if no active balloon
		// has it.
		return balloons.First(b => b.transform.GetChild(0).GetComponent<SpriteRenderer>().color.Equals(colour));
	}

	[Fact]
	public void StartShowsTheInstructionsAndWaitsForThrusterAfterOneAndAHalfSeconds() {
		string splash = scene.Run("10 w");
		Assert.Contains("Press up or w to start", splash);
		Assert.Contains("Score: 0", splash);
		Assert.Contains("Time: 30", splash);
		Assert.Contains("Ammo: 60", splash);
		Vector3 balloon = balloons[0].transform.position;
		// After 10 plus 65 frames the splash is over, the plane is still at rest and the prompt
		// stays up; the held w from the splash did not start the game.
		Assert.Contains("plane (0.0, 0.0)  speed 0.0\n  Ammo: 60\n  Score: 0\n  Time: 30\n  www.", scene.Run("65"));
		Assert.Equal(balloon, balloons[0].transform.position);
		Assert.DoesNotContain("www.", scene.Run("1 w"));
		Assert.DoesNotContain("speed 0.0", scene.Run("10"));
		Assert.NotEqual(balloon, balloons[0].transform.position);
	}

	[Fact]
	public void RudderTurnsTheNoseAndThrusterPushesAlongItUpToMaxSpeed() {
		Start();
		scene.Run("25 d");
		scene.Run("200 w");
		// 25 frames of right rudder swing the nose from 0 to 270 degrees, so the next 200 frames
		// of thrust carry the plane toward +x.
		Assert.Equal(270, plane.transform.rotation.eulerAngles.z, 2);
		Assert.True(plane.transform.position.x > 50);
		Assert.InRange(plane.rigidbody2D.velocity.magnitude, 39, 40.5f);
	}

	[Fact]
	public void FireShootsFromEachGunInTurnAtMostEveryFiftiethOfASecond() {
		Start();
		scene.Run("1 x");
		scene.Run("3 x");
		// Five frames of fire over three runs give just two shots, left gun then right, taking
		// ammo from 60 to 58.
		Assert.Equal(58, Hud(scene.Run("1 x"), "Ammo"));
		List<GameObject> shots = bullets.GetActiveObjects();
		Assert.Equal(2, shots.Count);
		Assert.True(shots[0].transform.position.x < plane.transform.position.x);
		Assert.True(shots[1].transform.position.x > plane.transform.position.x);
		// A bullet carries the plane's velocity plus 20 along the nose.
		Assert.Equal(plane.rigidbody2D.velocity.y + 20, shots[1].rigidbody2D.velocity.y, 1);
		scene.Run("21");
		// 21 frames later the earlier bullet has gone back to the pool and only the second is
		// active.
		Assert.Single(bullets.GetActiveObjects());
		Assert.InRange(Hud(scene.Run("50 x"), "Ammo"), 40, 50);
	}

	[Fact]
	public void ABulletPopsABalloonForFivePointsAndItsBasketFallsUnderAParachute() {
		Start();
		GameObject balloon = Balloon(Color.white);
		string popped = Shoot(balloon);
		Assert.Contains("Score: 5", popped);
		Assert.Contains("  +5\n", popped);
		scene.Run("40");
		// Forty frames after the pop the basket falls faster than 3 units a second; twenty more
		// and its popup is gone and the parachute holds it between 0.6 and 0.7.
		Assert.True(balloon.rigidbody2D.velocity.y < -3);
		Assert.DoesNotContain("+5", scene.Run("20"));
		Assert.InRange(balloon.rigidbody2D.velocity.y, -0.7f, -0.6f);
		float tilt = balloon.transform.rotation.eulerAngles.z;
		// eulerAngles lies in [0, 360), so an upright basket shows near 0 or near 360.
		Assert.True(tilt < 5 || tilt > 355);
	}

	[Fact]
	public void TheSkyKeepsItsBalloonsAroundTheCameraAndNewOnesComeOutOfView() {
		Start();
		GameObject gone = balloons[0];
		gone.transform.position = new Vector3(100, 100);
		// One frame is enough for the manager to notice the far balloon and put it back; the count
		// stays at 20.
		scene.Run("1");
		Assert.Equal(20, balloons.Count);
		Vector3 camera = scene.cameraObject.transform.position;
		Assert.All(balloons, b => Assert.True(Math.Abs(b.transform.position.x - camera.x) <= 40 && Math.Abs(b.transform.position.y - camera.y) <= 30));
		// Put away, then spawned anew outside the view.
		Vector3 spawned = gone.transform.position - camera;
		Assert.True(Math.Abs(spawned.x) > 13.4f || Math.Abs(spawned.y) > 10);
	}

	[Fact]
	public void PoolsGrowToTheDensityAndSafeDisableAllWaitsForTheEndOfTheFrame() {
		Start();
		// The star manager is told apart by its density of 50; Single throws unless exactly one
		// manager has it.
		ObjectPooler starPool = UnityEngine.Object.FindObjectsOfType<DynamicObjectManager>().Single(m => m.density == 50).Pool;
		Assert.Equal(50, starPool.GetActiveObjects().Count);
		starPool.SafeDisableAll();
		// SafeDisableAll only queues the work: the stars stay active until the frame ends.
		Assert.Equal(50, starPool.GetActiveObjects().Count);
		Engine.Step(1);
		Assert.Empty(starPool.GetActiveObjects());
	}

	[Fact]
	public void TheTimerRunsOutIntoTheScoreAndUpStartsANewGame() {
		Start();
		string report = scene.Run("50");
		// 50 frames take one second off the 30 second timer.
		Assert.Equal(29, Hud(report, "Time"), 1);
		string last = report;
		while(!(report = scene.Run("50")).Contains("Congratulations")) {
			last = report;
		}
		// The final score is read from the last report before the end, since the end report
		// already shows the reset score of 0.
		Assert.Contains("Congratulations! Your score was " + Hud(last, "Score"), report);
		Assert.Contains("Score: 0", report);
		Assert.Contains("Time: 30", report);
		// Another 76 frames wait out the splash before a w press can start the next game.
		scene.Run("76");
		Assert.DoesNotContain("Congratulations", scene.Run("1 w"));
		Assert.Equal(29, Hud(scene.Run("50"), "Time"), 1);
	}

	[Fact]
	public void TheCameraLeadsAFastPlaneByFiveUnits() {
		Start();
		Assert.Equal(new Vector3(0, 0, -10), scene.cameraObject.transform.position);
		scene.Run("25 d");
		scene.Run("200 w");
		Vector3 lead = scene.cameraObject.transform.position - plane.transform.position;
		// The cast turns the unit velocity into a Vector3 so it can be scaled and given the
		// camera's z of -10.
		Vector3 expected = (Vector3)plane.rigidbody2D.velocity.normalized * 5 + new Vector3(0, 0, -10);
		Assert.Equal(expected.x, lead.x, 3);
		Assert.Equal(expected.y, lead.y, 3);
	}

	[Fact]
	public void TheSpeedometerStaysOnScreenAndItsNeedleShowsTheSpeed() {
		Start();
		scene.Run("100 w");
		Vector3 onScreen = Camera.main.WorldToViewportPoint(scene.speedometerObject.transform.position);
		// Viewport coordinates times an 800 by 600 screen put the speedometer 110 pixels from the
		// left and 100 from the bottom.
		Assert.Equal(110, onScreen.x * 800, 2);
		Assert.Equal(100, onScreen.y * 600, 2);
		// The needle turns half a circle over 40 units of speed: at 20 it reads 360 - 90 = 270.
		Assert.Equal(360 - 180 * plane.rigidbody2D.velocity.magnitude / 40, scene.needleObject.transform.rotation.eulerAngles.z, 0);
	}

	[Fact]
	public void ScreenshotsEveryOneAndAHalfSecondsAndOnP() {
		scene.Run("75");
		string captures = Directory.GetDirectories("ScreenCaptures").Single();
		Assert.Empty(Directory.GetFiles(captures));
		scene.Run("1 p");
		// The 1.5 second timer and the p press give one capture each, numbered in order from 0.
		Assert.Equal(new[] { "0.png", "1.png" }, Directory.GetFiles(captures).Select(Path.GetFileName).OrderBy(f => f));
		// The first four bytes are the start of the PNG signature.
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(Path.Combine(captures, "0.png")).Take(4));
	}

	[Fact]
	public void Popping_needsMoreThanThirteenAndTheRammingPlaneScoresFifteen() {
		Start();
		GameObject balloon = balloons[0];
		balloon.transform.position = plane.transform.position;
		// A balloon sitting on a plane at rest is not popped: contact alone scores nothing.
		Assert.Contains("Score: 0", scene.Run("10"));
		scene.Run("150 w");
		// Only a balloon whose collider is still enabled can be rammed.
		balloon = balloons.First(b => b.GetComponent<CircleCollider2D>().enabled);
		// Placed three units ahead along the flight path, so the fast plane meets it within the
		// next ten frames.
		balloon.transform.position = plane.transform.position + (Vector3)plane.rigidbody2D.velocity.normalized * 3;
		string rammed = scene.Run("10 w");
		Assert.Contains("Score: 15", rammed);
		Assert.Contains("  +15", rammed);
	}

	[Fact]
	public void BonusBalloons_greenGivesFortyAmmoAndBlueSevenSeconds() {
		Start();
		string ammo = Shoot(Balloon(Color.green));
		Assert.Contains("+5 | +40 Ammo!", ammo);
		// 60 ammo, minus one shot, plus 40 gives 99.
		Assert.Equal(99, Hud(ammo, "Ammo"));
		float before = Hud(scene.Run("1"), "Time");
		string time = Shoot(Balloon(Color.blue));
		Assert.Contains("+5 | +7 Seconds!", time);
		// Shoot runs 16 frames of 0.02 seconds, so the timer shows before - 0.32 + 7.
		Assert.Equal(before - 16 * 0.02f + 7, Hud(time, "Time"), 2);
	}

	[Fact]
	public void Fire_stopsAtNoAmmo() {
		Start();
		Assert.Equal(0, Hud(scene.Run("300 x"), "Ammo"));
		scene.Run("30 x");
		// With no ammo, 30 more frames of fire leave no bullet active.
		Assert.Empty(bullets.GetActiveObjects());
	}

	[Fact]
	public void Straying_warnsToTurnBackBothWays() {
		Start();
		plane.transform.position = new Vector3(201, 0);
		Assert.Contains("Return West <-", scene.Run("1"));
		plane.transform.position = new Vector3(-201, 0);
		Assert.Contains("Return East ->", scene.Run("1"));
		plane.transform.position = Vector3.zero;
		// Back at the origin the report carries no straying warning.
		Assert.DoesNotContain("straying", scene.Run("1"));
	}

	[Fact]
	public void Edges_holdThePlaneInsideAndClampTheCamera() {
		Start();
		plane.transform.position = new Vector3(0, -200);
		scene.Run("1");
		// In one frame the plane is pushed back from -200 to -152, and the camera stops at -140
		// rather than following it.
		Assert.Equal(-152, plane.transform.position.y, 1);
		Assert.Equal(-140, scene.cameraObject.transform.position.y, 3);
		plane.transform.position = new Vector3(0, 200);
		scene.Run("1");
		Assert.Equal(142, plane.transform.position.y, 1);
		Assert.Equal(130, scene.cameraObject.transform.position.y, 3);
	}

	[Fact]
	public void Pool_thatWillNotGrowRunsOutWithNull() {
		ObjectPooler pool = GameObject.FindGameObjectWithTag("BalloonPopTextPool").GetComponent<ObjectPooler>();
		// With growth off, the pool can hand out only its pooledAmount objects; each is activated
		// so it is not given out again.
		pool.willGrow = false;
		for(int i = 0; i < pool.pooledAmount; i++) {
			pool.GetPooledObject().SetActive(true);
		}
		Assert.Null(pool.GetPooledObject());
	}

	[Fact]
	public void Manager_logsASpawnAreaSmallerThanItsMinimum() {
		StringWriter errors = new StringWriter();
		TextWriter stderr = Console.Error;
		// Errors are caught from Console.Error, and the finally restores the real stream even if
		// setup throws.
		Console.SetError(errors);
		try {
			GameObject managerObject = new GameObject("Manager");
			// The object stays inactive while its fields are set, so the manager starts up only
			// once the area sizes are in place.
			managerObject.SetActive(false);
			DynamicObjectManager manager = managerObject.AddComponent<DynamicObjectManager>();
			manager.poolObject = scene.balloonManagerObject.GetComponent<DynamicObjectManager>().poolObject;
			manager.newSpawnAreaProportionalToScreen = 2;
			// A minimum area of 3 against a spawn area of 2 is the invalid case that should be
			// logged.
			manager.newSpawnMinAreaProportionalToScreen = 3;
			managerObject.SetActive(true);
		} finally {
			Console.SetError(stderr);
		}
		Assert.Contains("Area size must be greater than new spawn area size!", errors.ToString());
	}
}
