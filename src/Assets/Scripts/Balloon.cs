using UnityEngine;
using System.Collections;

/// <summary>
/// Pooled balloon that floats up until hit fast enough, then drops on a parachute. Type and colour
/// are re-rolled every time the pool enables it.
/// </summary>
public class Balloon : MonoBehaviour {

	public Color ammoColour;
	public Color timeColour;
	
	private bool ammoBalloon = false;
	private bool timeBalloon = false;

	private bool balloonActive = false;
	private bool parachuteActive = false;
	private bool gameStarted = false;

	private Game gameController;
	private PlaneController plane;

	private ObjectPooler balloonPopTextPool;
	
	private float punctureSpeed = 13f;
	private static float chanceOfAmmo = 0.2f;
	private static float chanceOfTime = 0.3f;
	
	private void Start() {
		gameController = GameObject.FindGameObjectWithTag("GameController").GetComponent<Game>();
		plane = GameObject.FindGameObjectWithTag("Plane").GetComponent<PlaneController>();
		balloonPopTextPool = GameObject.FindGameObjectWithTag("BalloonPopTextPool").GetComponent<ObjectPooler>();
	}
	
	private void OnEnable() {
		ammoBalloon = false;
		timeBalloon = false;
		
		// One roll picks the type: below 0.2 is ammo, 0.2 up to 0.5 is time, the rest plain. That
		// gives 20% ammo, 30% time and 50% plain.
		float randomValue = Random.value;
		if(randomValue < chanceOfAmmo) {
			ammoBalloon = true;
			GetComponentInChildren<SpriteRenderer>().color = ammoColour;
		} else if(randomValue < chanceOfAmmo + chanceOfTime) {
			timeBalloon = true;
			GetComponentInChildren<SpriteRenderer>().color = timeColour;
		} else {
			GetComponentInChildren<SpriteRenderer>().color = Color.white;
		}
		
		// Pooled objects keep their last velocity and rotation, so each reuse starts again from a
		// gentle rise and upright.
		rigidbody2D.velocity = Vector2.up * 0.5f;
		rigidbody2D.angularVelocity = 0f;
		transform.rotation = Quaternion.identity;

		SetBalloonStatus(true);
		SetParachuteStatus(false);

		// Keep non-moving until game has been initiated.
		if(!gameStarted) {
			rigidbody2D.isKinematic = true;
		}
	}
	
	private void SetBalloonStatus(bool status) {
		balloonActive = status;
		GetComponent<CircleCollider2D>().enabled = status;
		transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = status;
	}

	private void SetParachuteStatus(bool status) {
		parachuteActive = status;
		transform.GetChild(2).GetComponent<SpriteRenderer>().enabled = status;
	}
	
	private void FixedUpdate() {
		if(gameStarted) {
			if(balloonActive) {
				rigidbody2D.AddForce(Vector2.up * 5f);
			} else if(parachuteActive) {
				// Slow parachute descent.
				if(rigidbody2D.velocity.y < -0.6f) {
					rigidbody2D.velocity = Vector2.up * -0.6f;
				}
			}
			
			// Torque is applied whenever the angle is anything but exactly 0. Angles up to 180
			// turn back with -1, larger ones with +1.
			if ((balloonActive || parachuteActive) && ((transform.rotation.eulerAngles.z <= 180f && transform.rotation.eulerAngles.z > 0f) || (transform.rotation.eulerAngles.z > 180f))) {
				// Use torque to keep the balloon/parachute upright.
				// Compares most-efficient direction to rotate and applies torque in that direction.
				int rightFactor = transform.rotation.eulerAngles.z <= 180f ? -1 : 1;
				rigidbody2D.AddTorque(rightFactor);
			} 
		}
	}
	
	private void OnTriggerEnter2D(Collider2D other) {
		// Puncture condition: velocity of colliding object > puncture speed.
		if(other.attachedRigidbody.velocity.sqrMagnitude > punctureSpeed * punctureSpeed) {
			PopBalloon(other.gameObject.CompareTag("Plane"));
		}
	}

	private void PopBalloon(bool poppedByPlane) {
		// Balloon cannot be called through Update, since it is a currently
		// updated list which cannot be remodified during updating.
		SetBalloonStatus(false);
		// The parachute opens one second after the pop. Until then the body has neither lift nor
		// descent limit.
		Invoke("ActivateParachute", 1f);

		// Display 'balloon popped' fading text
		GameObject balloonPopText = balloonPopTextPool.GetPooledObject();
		// The pop text is a GUIText, which is positioned in viewport space, so the world position
		// is converted.
		balloonPopText.transform.position = Camera.main.WorldToViewportPoint(transform.position);
		balloonPopText.SetActive(true);
		string balloonPopTextString = string.Empty;

		int scoreBonus = 5;
		
		// Bonus points if hit while the plane is going across at supersonic speeds (wooo)
		if(poppedByPlane) {
			scoreBonus = 15;
		}
		
		// Update game's score
		gameController.AddScore(scoreBonus);
		balloonPopTextString += "+" + scoreBonus;

		if(ammoBalloon) {
			plane.AddAmmo(40);
			balloonPopTextString +=  "\n\n+40 Ammo!";
		} else if(timeBalloon) {
			gameController.AddTime(7);
			balloonPopTextString +=  "\n\n+7 Seconds!";
		}

		balloonPopText.GetComponent<GUIText>().text =  balloonPopTextString;

		StartCoroutine("KeepTextInPositionAndTerminate", balloonPopText);
	}
	
	private IEnumerator KeepTextInPositionAndTerminate(GameObject balloonPopText) {
		float time = 0f;
		// Stores the pop point in world space and re-projects it each frame, so the text stays
		// over that spot while the camera moves.
		Vector3 position = Camera.main.ViewportToWorldPoint(balloonPopText.transform.position);
		
		while(time < 1f) {
			time += Time.deltaTime;
			// Make sure the text is always in vertically the same position on the screen, so that it doesn't go flying off the screen when the plane moves.
			balloonPopText.transform.position = Camera.main.WorldToViewportPoint(position);
			yield return null;
		}
		balloonPopText.SetActive(false);
	}
	
	private void ActivateParachute() {
		// Spin parachutes for a second.
		rigidbody2D.AddTorque(100f);
		SetParachuteStatus(true);
	}
	
	private void OnTriggerStay2D(Collider2D other) {
		// Pushes plane and balloon away from each other on collision.
		other.attachedRigidbody.AddForce((other.gameObject.transform.position - transform.position).normalized * 25f);
		// Offset for torque, else one of them will usually flip instead of both going in the same direction.
		rigidbody2D.AddForceAtPosition((transform.position - other.gameObject.transform.position).normalized * 5f, other.gameObject.transform.position);
	}

	/// <summary>
	/// Keeps the balloon frozen until StartGame. Balloons enabled while this is false also start
	/// kinematic.
	/// </summary>
	public void Reset() {
		rigidbody2D.isKinematic = true;
		gameStarted = false;
	}

	public void StartGame() {
		rigidbody2D.isKinematic = false;
		gameStarted = true;
	}
}
