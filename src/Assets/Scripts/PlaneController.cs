/*
 * Flies the plane with Rigidbody2D physics. Update reads input only after StartGame, and
 * FixedUpdate turns thrust, a lift that depends on speed and angle, pushes away from the top and
 * bottom edges, a speed cap and the rudder into forces and velocities. Firing alternates between
 * two gun positions, takes bullets from a pool, hides each one after bulletLifeTime and allows at
 * most one shot per fireTimer. Reset freezes the plane at the origin with full ammo until
 * StartGame.
 */
using UnityEngine;
using System.Collections;
	
public class PlaneController : MonoBehaviour {
	
	public GameObject ammoTextObject;
	private GUIText ammoText;
	
	/// <summary>
	/// Besides capping speed here, this is read by the camera and the speedometer needle to scale
	/// their effects.
	/// </summary>
	public float MaxSpeed = 40f;
	
	private float acceleration = 10f;
	
	[HideInInspector]
	public bool ThrustersOn { get; private set; }
	
	/// <summary>
	/// The lift reaches full strength once the absolute x speed reaches maxLiftThresholdSpeed, and
	/// it is scaled further by gravityScale.
	/// </summary>
	private float maxLift = 3.8f;
	private float maxLiftThresholdSpeed = 18f;
	
	private float rudder;
	
	public GameObject bulletPoolObject;
	private ObjectPooler bulletPool;
	private bool canFire;
	private float bulletLifeTime = 0.5f;
	private float fireTimer = 0.05f;
	public GameObject leftGunObject;
	public GameObject rightGunObject;
	private bool currentGunIsLeft;
	private int ammo;
	
	private int startAmmo = 60;
	
	private bool gameStarted = false;

	private void Awake() {
		ammoText = ammoTextObject.GetComponent<GUIText>();
		bulletPool = bulletPoolObject.GetComponent<ObjectPooler>();
	}

	private void Start() {
		Reset();
	}

	public void Reset() {
		canFire = true;
		currentGunIsLeft = true;

		bulletPool.DisableAll();

		transform.position = Vector2.zero;
		transform.rotation = Quaternion.identity;

		ammo = startAmmo;

		gameStarted = false;

		rigidbody2D.velocity = Vector2.zero;
		rigidbody2D.angularVelocity = 0;

		// Keep non-moving until game has been initiated.
		rigidbody2D.isKinematic = true;
	}

	public void StartGame() {
		gameStarted = true;
		rigidbody2D.isKinematic = false;
	}

	private void Update() {
		if(gameStarted) {
			ThrustersOn = Input.GetButton("Thruster");
			rudder = Input.GetAxisRaw("Rudder");

			// canFire is cleared and then restored by Invoke after fireTimer, so holding Fire
			// gives at most one bullet per 0.05 s until ammo reaches zero.
			if(Input.GetButton("Fire") && ammo > 0 && canFire) {
				Fire();
				canFire = false;
				Invoke("ResetCanFire", fireTimer);
			}
		}

		ammoText.text = "Ammo: " + ammo;
	}

	private void Fire() {
		GameObject bullet = bulletPool.GetPooledObject();
		bullet.transform.rotation = transform.rotation;
		bullet.transform.position = currentGunIsLeft ? leftGunObject.transform.position :  rightGunObject.transform.position;
		currentGunIsLeft = !currentGunIsLeft;
		bullet.SetActive(true);
		bullet.rigidbody2D.angularVelocity = 0;
		// The bullet keeps the plane's velocity and adds 20 along its own facing, so it always
		// leaves faster than the plane.
		bullet.rigidbody2D.velocity = rigidbody2D.velocity + bullet.transform.up.ToVector2() * 20f;
		StartCoroutine("DestroyBullet", bullet);

		--ammo;
	}

	private IEnumerator DestroyBullet(GameObject bullet) {
		yield return new WaitForSeconds(bulletLifeTime);
		bullet.SetActive(false);
	}

	private void ResetCanFire() {
		canFire = true;
	}
	
	private void FixedUpdate() {
		if(ThrustersOn) {
			// Increases speed to start off with, but faster-flying planes are less maneouvrable.
			rigidbody2D.gravityScale = 0.1f;
			rigidbody2D.AddForce(transform.up * acceleration, ForceMode.Acceleration);
		} else {
			rigidbody2D.gravityScale = 0.5f;
		}

		rigidbody2D.AddForce(GetLiftFromRotationAndSpeed(transform.rotation));
		
		// Force up when get too close to the edge.
		if(transform.position.y < -147f) {
			rigidbody2D.AddForce(Vector2.up * 70f);
			if(transform.position.y < -152f) {
				// Make sure they're not going below the boundary.
				Vector3 pos = transform.position;
				pos.y = -152f;
				transform.position = pos;
				// Give it a good upwards kick as well (less often will they freeze.)
				rigidbody2D.velocity = Vector2.up;
			}
		} else if(transform.position.y > 137f) {
			rigidbody2D.AddForce(Vector2.up * -70f);
			if(transform.position.y > 142f) {
				Vector3 pos = transform.position;
				pos.y = 142f;
				transform.position = pos;
				rigidbody2D.velocity = -Vector2.up;
			}
		}
		
		// For example, a velocity of (30, 40) has a magnitude of 50, which is over 40, so it is
		// scaled to (24, 32) and keeps its direction.
		if(rigidbody2D.velocity.sqrMagnitude > MaxSpeed * MaxSpeed) {
			rigidbody2D.velocity = rigidbody2D.velocity.normalized * MaxSpeed;
		}
		
		// The raw rudder axis runs from -1 to 1 and maps to up to 180 degrees per second, with
		// positive input turning clockwise.
		rigidbody2D.angularVelocity = rudder * -180f;
	}
	
	private Vector3 GetLiftFromRotationAndSpeed(Quaternion rotation) {
		float actualMaxLift = maxLift * (rigidbody2D.gravityScale * 0.5f); // 2 = 1 / 0.5
		float lift = Mathf.Abs(rigidbody2D.velocity.x) / maxLiftThresholdSpeed;
		if(lift > 1f) {
			lift = 1f;
		}
		// The angle factor is 0 at z = 0 or 180 and 1 at z = 90 or 270. For example, when coasting
		// at x speed 9 with z = 90, the upward force is 0.5 × 0.95 × 1 = 0.475.
		return new Vector3(0, lift * actualMaxLift * (0.5f * Mathf.Sin(2 * (rotation.eulerAngles.z * Mathf.Deg2Rad - Mathf.PI / 4)) + 0.5f));
	}
	
	/// <summary>
	/// Ammo has no cap.
	/// </summary>
	public void AddAmmo(int amount) {
		ammo += amount;
	}
}
