/*
 * Turns the needle clockwise in proportion to speed over MaxSpeed: half speed gives -90°, full
 * speed -180°.
 */
using UnityEngine;

public class SpeedometerNeedle : MonoBehaviour {
	
	public GameObject planeObject;
	private PlaneController plane;
	
	private void Awake() {
		plane = planeObject.GetComponent<PlaneController>();
	}
	
	private void Update () {
		transform.rotation = Quaternion.Euler(new Vector3(0, 0, planeObject.rigidbody2D.velocity.magnitude / plane.MaxSpeed * -180f));
	}
}
