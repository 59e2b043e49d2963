/*
 * Runs the round loop. Reset restores the score, timer, plane, active balloons and pop texts, then
 * waits for the Thruster button, after which StartGame unfreezes the plane and the active
 * balloons. Update counts the timer down and calls GameOver once it drops below zero, which shows
 * the final score and resets again. Balloons add to the score and time through AddScore and
 * AddTime, and the plane's x is checked against the balloon manager's OperationalBoundary to show
 * a warning.
 */
using UnityEngine;
using System.Collections;

public class Game : MonoBehaviour {
	
	public GameObject planeObject;
	private PlaneController plane;
	
	public GameObject balloonManagerObject;
	private DynamicObjectManager balloonManager;
	
	public GameObject starManagerObject;
	private DynamicObjectManager starManager;
	
	public GameObject balloonPopTextPoolObject;
	private ObjectPooler balloonPopTextPool;
	
	public GameObject scoreTextObject;
	private GUIText scoreText;
	
	public GameObject timeTextObject;
	private GUIText timeText;

	public GameObject splashTextObject;
	private GUIText splashText;
	
	private float startTimeRemaining = 30f;
	private float currentTimeRemaining;
	
	private int score;
	private bool gameStarted = false;
	
	/// <summary>
	/// There is no upper limit, and the time text picks up the change on the next Update.
	/// </summary>
	public void AddTime(float amount) {
		currentTimeRemaining += amount;
	}
	
	/// <summary>
	/// The text is refreshed here, so the displayed score always matches the field.
	/// </summary>
	public void AddScore(int amount) {
		score += amount;
		scoreText.text = "Score: " + score;
	}
	
	/// <summary>
	/// Components are cached in Awake so they exist before Start calls Reset, which uses scoreText
	/// and plane.
	/// </summary>
	private void Awake() {
		plane = planeObject.GetComponent<PlaneController>();
		balloonManager = balloonManagerObject.GetComponent<DynamicObjectManager>();
		starManager = starManagerObject.GetComponent<DynamicObjectManager>();
		balloonPopTextPool = balloonPopTextPoolObject.GetComponent<ObjectPooler>();
		scoreText = scoreTextObject.GetComponent<GUIText>();
		timeText = timeTextObject.GetComponent<GUIText>();
		splashText = splashTextObject.GetComponent<GUIText>();
	}
	
	private void Start() {
		splashText.text = "www.planegame.example\n\nControl the plane with arrow keys or wasd\n\nPress x or m to fire\n\nPop the balloons to stop evil bad guys stealing all the world's puppies\n\nDon't worry, baskets have backup parachutes attached\n\nLook out for special balloons for time (blue) and ammo (green) bonuses\n\nWhen going at an orange speed or higher, balloons can be popped by flying into them for bonus points\n\nPress up or w to start";
		Reset();
	}
	
	private void Update() {
		if(gameStarted) {
			// The timer only falls during play, but the text below is rewritten every frame, so
			// after a reset it shows the full start time straight away.
			currentTimeRemaining -= Time.deltaTime;

			// Warn the player for flying far from the operational area.
			if(plane.transform.position.x < -balloonManager.OperationalBoundary.x) {
				splashText.text = "You're straying from the launch site! Return East ->";
			} else if(plane.transform.position.x > balloonManager.OperationalBoundary.x) {
				splashText.text = "You're straying from the launch site! Return West <-";
			} else {
				splashText.text = string.Empty;
			}
			
			// GameOver calls Reset, which clears gameStarted, so this fires once per round.
			if(currentTimeRemaining < 0) {
				GameOver();
			}
		}
		
		timeText.text = "Time: " + currentTimeRemaining;		
	}

	private void GameOver() {
		splashText.text = "www.planegame.example\n\nCongratulations! Your score was " + score + "\n\nHit up or w to try again.";
		Reset();
	}

	private void Reset() {
		// Keep set seed for the random mountain range, so it doesn't change mountains after an
		// unsuccessful time run.
		Random.seed = 2;

		currentTimeRemaining = startTimeRemaining;

		score = 0;
		scoreText.text = "Score: " + score;
		
		plane.Reset();
		
		// Waiting for 0.1 seconds so that the very first spawns will be immediately
		// removed out of the screen. Otherwise, without this delay, they don't get removed.
		StartCoroutine("ResetObjectManagers");
		
		balloonPopTextPool.DisableAll();
		
		// Only balloons active at this moment are frozen, before the delayed manager reset
		// respawns them.
		foreach(GameObject balloon in balloonManager.Pool.GetActiveObjects()) {
			balloon.GetComponent<Balloon>().Reset();
		}
		
		gameStarted = false;
		StartCoroutine("WaitForInputToStart");
	}

	// Waiting so that the very first spawns will be immediately removed out of the screen.
	private IEnumerator ResetObjectManagers() {
		yield return new WaitForSeconds(0.1f);
		balloonManager.Reset();
		starManager.Reset();
	}
	
	private IEnumerator WaitForInputToStart() {
		// Input is ignored for 1.5 s, then polled every frame, and a fresh press is needed because
		// GetButtonDown only fires on the frame the button goes down.
		yield return new WaitForSeconds(1.5f);
		while(!Input.GetButtonDown("Thruster")) {
			yield return null;
		}
		StartGame();
	}
	
	private void StartGame() {
		plane.StartGame();
		foreach(GameObject balloon in balloonManager.Pool.GetActiveObjects()) {
			balloon.GetComponent<Balloon>().StartGame();
		}
		gameStarted = true;
		splashText.text = string.Empty;
	}
}
