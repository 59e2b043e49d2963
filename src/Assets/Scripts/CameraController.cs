using UnityEngine;

public class CameraController : MonoBehaviour {
	
	public GameObject planeObject;
	
	private Vector3 originalZ;
	
	private float maxOffsetAmount = 5f;
	private float maxOffsetSpeedThreshold = 0.6f;

	private void Start() {
		// Only the z is kept, so the camera stays at its original depth while x and y follow the
		// plane.
		originalZ = new Vector3(0, 0, transform.position.z);
	}

	private void Update() {
		// The lead reaches its full 5 units at 60% of MaxSpeed, e.g. 24 of 40. Slower planes get a
		// proportional lead in their direction of travel.
		float speedFraction = planeObject.rigidbody2D.velocity.magnitude / (planeObject.GetComponent<PlaneController>().MaxSpeed * maxOffsetSpeedThreshold);
		if(speedFraction > 1) {
			speedFraction = 1;
		}
		float offsetAmount = speedFraction * maxOffsetAmount;

		// Current max speed of plane, 40.  Slow blue 0 - 4, fine blue 4 - 13, orange 13 - 24, red 24 - 32, purple 32 - 37, palm 37 - 40.
		Vector3 localOffset = planeObject.rigidbody2D.velocity.normalized * offsetAmount;		
		Vector3 newPosition = planeObject.transform.position + localOffset + originalZ;
		
		// Calculate world space height of screen, so the camera does not go beyond the game boundaries.
		float halfHeightWorld = (Camera.main.ViewportToWorldPoint(new Vector2(0, 1)).y - Camera.main.ViewportToWorldPoint(new Vector2(0, 0)).y) * 0.5f;
		// Keeps the screen edges inside the world band from -150 to 140, whatever the view height.
		if(newPosition.y < -150f + halfHeightWorld) {
			// South boundary.
			newPosition.y = -150f + halfHeightWorld;
		} else if (newPosition.y > 140f - halfHeightWorld) {
			// North boundary.
			newPosition.y = 140f - halfHeightWorld;
		}
		
		transform.position = newPosition;
	}
}
