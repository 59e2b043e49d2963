using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps `density` pooled objects active in a box around the camera, disabling those that leave it
/// and spawning replacements off screen.
/// </summary>
public class DynamicObjectManager : MonoBehaviour {

	// Smaller spawn area that improves performance
	[Range(1.5f, 100f)]
	public float newSpawnAreaProportionalToScreen = 3;

	[Range(1.5f, 100f)]
	public float newSpawnMinAreaProportionalToScreen = 1.5f;

	// Independent of manager
	public int density = 20;
	// Used for boundary checking
	public Vector2 OperationalBoundary = Vector2.zero;

	public GameObject poolObject;

	[HideInInspector]
	public ObjectPooler Pool;

	private Vector2 cameraArea;
	private Vector2 spawnArea;
	private Vector2 minArea;

	private Vector2 lowerBounds;
	private Vector2 upperBounds;

	private Vector2 lowerMinBounds;
	private Vector2 upperMinBounds;

	private void Awake() {
		// The min area must fit inside the spawn area, or objects could spawn on screen.
		if(newSpawnAreaProportionalToScreen < newSpawnMinAreaProportionalToScreen) {
			Debug.LogError("Area size must be greater than new spawn area size!", this);
		}

		Pool = poolObject.GetComponent<ObjectPooler>();
		
		// Size of the camera's view in world units.
		cameraArea = Camera.main.ViewportToWorldPoint(Vector3.one) - Camera.main.ViewportToWorldPoint(Vector3.zero);

		spawnArea = cameraArea;
		minArea = cameraArea;
		// Halved because the bounds are extents either side of the camera centre. A factor of 3
		// with a 20-unit-wide view gives ±30, a box three screens wide.
		spawnArea *= newSpawnAreaProportionalToScreen * 0.5f;
		minArea *= newSpawnMinAreaProportionalToScreen * 0.5f;

		lowerBounds = new Vector2(0f, 0f);
		upperBounds = new Vector2();

		lowerMinBounds = new Vector2();
		upperMinBounds = new Vector2();
	}

	/// <summary>
	/// The box is shifted inward, not clipped, so it keeps its full size. A zero
	/// OperationalBoundary component turns the clamp off on that axis.
	/// </summary>
	private void CalculateBounds() {
		// Calculate the bounds the object should be spawned into.
		lowerBounds.x = Camera.main.transform.position.x - spawnArea.x;
		upperBounds.x = Camera.main.transform.position.x + spawnArea.x;
		if(OperationalBoundary.x > 0f) {
			// Don't have any spawn zones outside the operational boundaries.
			if(lowerBounds.x < -OperationalBoundary.x) {
				// Example: boundary 100 and lower bound -110 give an overshoot of 10, so the box
				// moves right until its lower edge sits at -100.
				float overshoot = -lowerBounds.x - OperationalBoundary.x;
				lowerBounds.x += overshoot;
				upperBounds.x += overshoot;
			} else if(upperBounds.x > OperationalBoundary.x) {
				float overshoot = upperBounds.x - OperationalBoundary.x;
				lowerBounds.x -= overshoot;
				upperBounds.x -= overshoot;
			}
		}

		lowerBounds.y = Camera.main.transform.position.y - spawnArea.y;
		upperBounds.y = Camera.main.transform.position.y + spawnArea.y;
		if(OperationalBoundary.y > 0f) {
			if(lowerBounds.y < -OperationalBoundary.y) {
				float overshoot = -lowerBounds.y - OperationalBoundary.y;
				lowerBounds.y += overshoot;
				upperBounds.y += overshoot;
			} else if(upperBounds.y > OperationalBoundary.y) {
				float overshoot = upperBounds.y - OperationalBoundary.y;
				lowerBounds.y -= overshoot;
				upperBounds.y -= overshoot;
			}
		}
	}
	
	// Bounds outside of which objects should begin spawning, so that objects
	// do not spawn on screen.
	private void CalculateMinimumBounds() {
		lowerMinBounds.x = Camera.main.transform.position.x - minArea.x;
		upperMinBounds.x = Camera.main.transform.position.x + minArea.x;
		if(OperationalBoundary.x > 0f) {
			if(lowerMinBounds.x < -OperationalBoundary.x) {
				float overshoot = -lowerMinBounds.x - OperationalBoundary.x;
				lowerMinBounds.x += overshoot;
				upperMinBounds.x += overshoot;
			} else if(upperMinBounds.x > OperationalBoundary.x) {
				float overshoot = upperMinBounds.x - OperationalBoundary.x;
				lowerMinBounds.x -= overshoot;
				upperMinBounds.x -= overshoot;
			}
		}
		
		lowerMinBounds.y = Camera.main.transform.position.y - minArea.y;
		upperMinBounds.y = Camera.main.transform.position.y + minArea.y;
		if(OperationalBoundary.y > 0f) {
			if(lowerMinBounds.y < -OperationalBoundary.y) {
				float overshoot = -lowerMinBounds.y - OperationalBoundary.y;
				lowerMinBounds.y += overshoot;
				upperMinBounds.y += overshoot;
			} else if(upperMinBounds.y > OperationalBoundary.y) {
				float overshoot = upperMinBounds.y - OperationalBoundary.y;
				lowerMinBounds.y -= overshoot;
				upperMinBounds.y -= overshoot;
			}
		}
	}

	private void Update() {
		// This is a fresh list each frame. Removing from it does not touch the pool;
		// SetActive(false) is what frees an object.
		List<GameObject> activeObjects = Pool.GetActiveObjects();

		CalculateBounds();

		// Boundary box
		Debug.DrawLine(lowerBounds, new Vector2(lowerBounds.x, upperBounds.y));
		Debug.DrawLine(lowerBounds, new Vector2(upperBounds.x, lowerBounds.y));
		Debug.DrawLine(upperBounds, new Vector2(upperBounds.x, lowerBounds.y));
		Debug.DrawLine(upperBounds, new Vector2(lowerBounds.x, upperBounds.y));

		// Check if objects are outside the specified area.
		// If so, deactivate and remove from active objects list.
		for(int i = activeObjects.Count - 1; i >= 0; --i) {
			if(activeObjects[i].transform.position.x < lowerBounds.x || activeObjects[i].transform.position.x > upperBounds.x || activeObjects[i].transform.position.y < lowerBounds.y || activeObjects[i].transform.position.y > upperBounds.y) {
				activeObjects[i].SetActive(false);
				activeObjects.RemoveAt(i);
			}
		}
		
		// if any spots(balloons) are empty, activate them where there is room.
		if(activeObjects.Count < density) {
			CalculateMinimumBounds();
			
			// Yellow min boundary box
			Debug.DrawLine(lowerMinBounds, new Vector2(lowerMinBounds.x, upperMinBounds.y), Color.yellow);
			Debug.DrawLine(lowerMinBounds, new Vector2(upperMinBounds.x, lowerMinBounds.y), Color.yellow);
			Debug.DrawLine(upperMinBounds, new Vector2(upperMinBounds.x, lowerMinBounds.y), Color.yellow);
			Debug.DrawLine(upperMinBounds, new Vector2(lowerMinBounds.x, upperMinBounds.y), Color.yellow);
			
			// One spawn per missing slot, so the count returns to density in a single frame.
			for(int i = activeObjects.Count; i < density; ++i) {
				SpawnInSpaceBetweenBounds();
			}
		}
	}
	
	public void Reset() {
		// Remove all from play, and respawn them somewhere where they do not collide with the current camera.
		Pool.DisableAll();
		CalculateBounds();
		// Unlike normal refills, this spawns anywhere in the spawn box, including on screen.
		SpawnAllIntoArea();
	}
	
	private void SpawnAllIntoArea() {
		for(int i = 0; i < density; ++i) {
			GameObject pooledObject = Pool.GetPooledObject();
			pooledObject.transform.position = new Vector3(Random.Range(lowerBounds.x, upperBounds.x), Random.Range(lowerBounds.y, upperBounds.y));
			pooledObject.SetActive(true);
		}
	}
	
	private void SpawnInSpaceBetweenBounds() {
		GameObject pooledObject = Pool.GetPooledObject();
		
		Vector2 position = new Vector2();
		
		// Depending on camera's velocity, preferentially spawn some balloons for stars ahead of/behind the camera. Else, just spawn them randomly.
		if(Random.Range(0, Mathf.Abs(Camera.main.velocity.x) + Mathf.Abs(Camera.main.velocity.y)) < Mathf.Abs(Camera.main.velocity.x)) {
			// Balloon will appear in horizontal direction and has horizontal velocity
			position.y = Random.Range(lowerBounds.y, upperBounds.y);
			float firstLowerBound;
			float secondUpperBound;
			
			// If operational boundaries are (0, 0) (ie, unuseable anyway), or if no part of the spawn zone is outside the operational boundaries (remember, x=(a, b) and x=(b, a) may both be true meaning a wide spawn zone will still enter it), then use the min boundaries.
			if(OperationalBoundary.x == 0f || lowerBounds.x > -OperationalBoundary.x && upperBounds.x < OperationalBoundary.x) {
				if(position.y < lowerMinBounds.y || position.y > upperMinBounds.y) {
					// If in the top or bottom strip of the spawn zone, where balloon could spawn to the left or right of the camera.
					firstLowerBound = Camera.main.transform.position.x;
					// Both bounds sit at the camera centre, so in the top or bottom strips spawns
					// land anywhere on the half ahead of travel.
					secondUpperBound = Camera.main.transform.position.x;
				} else {
					// If in the centre strip of the spawn zone, where balloons shouldn't spawn in front of the camera.
					// Keep in mind that these cordinates are in world space
					firstLowerBound = upperMinBounds.x;
					// These come from opposite sides of the min box, so the spawn lands past its
					// edge on the side of travel.
					secondUpperBound = lowerMinBounds.x;
				}

				// Moving right spawns on the right half. Zero or leftward velocity spawns on the
				// left.
				position.x = Camera.main.velocity.x > 0f ? Random.Range(firstLowerBound, upperBounds.x) : Random.Range(lowerBounds.x, secondUpperBound);
			} else {
				// If some part of spawn zone is outside one of the operational boundaries then spawn in the strip between the spawn zone limit and the min boundaries
				if(lowerBounds.x == -OperationalBoundary.x) {
					// If the edge of the spawn zone on the horizontal axis reaches over lower operational boundary, signalled if they're numerically the same, then spawn right of the camera.
					// Keep in mind that these cordinates are in world space
					firstLowerBound = upperMinBounds.x;
					secondUpperBound = upperBounds.x;
				} else {
					// Or else spawn on the left
					firstLowerBound = lowerBounds.x;
					secondUpperBound = lowerMinBounds.x;
				}
				position.x = Random.Range(firstLowerBound, secondUpperBound);
			}
		} else {
			// Balloon will appear in vertical direction and has vertical velocity
			position.x = Random.Range(lowerBounds.x, upperBounds.x);
			float firstLowerBound;
			float secondUpperBound;
			
			// Same as the horizontal case, on the y axis.
			if(OperationalBoundary.y == 0f || lowerBounds.y > -OperationalBoundary.y && upperBounds.y < OperationalBoundary.y) {
				if(position.x < lowerMinBounds.x || position.x > upperMinBounds.x) {
					firstLowerBound = Camera.main.transform.position.y;
					secondUpperBound = Camera.main.transform.position.y;
				} else {
					firstLowerBound = upperMinBounds.y;
					secondUpperBound = lowerMinBounds.y;
				}
				
				position.y = Camera.main.velocity.y > 0f ? Random.Range(firstLowerBound, upperBounds.y) : Random.Range(lowerBounds.y, secondUpperBound);
			} else {
				if(lowerBounds.y == -OperationalBoundary.y) {
					firstLowerBound = upperMinBounds.y;
					secondUpperBound = upperBounds.y;
				} else {
					firstLowerBound = lowerBounds.y;
					secondUpperBound = lowerMinBounds.y;
				}
				
				position.y = Random.Range(firstLowerBound, secondUpperBound);
			}
		}
		
		pooledObject.transform.position = position;
		pooledObject.SetActive(true);
	}
}
