/*
 * Keeps this object at screen pixel (110, 100) every frame.
 */
using UnityEngine;

public class Speedometer : MonoBehaviour {
	
	private void Update () {
		transform.position = Camera.main.ScreenToWorldPoint(new Vector2(110, 100));
	}
}
