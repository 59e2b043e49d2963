using UnityEngine;

// Helpers that Unity 4 does not have.
public static class Extensions {
	
	public static Vector2 ToVector2(this Vector3 vector) {
		return new Vector2(vector.x, vector.y);
	}
	
	// Unity 4's Rigidbody2D only takes a force; an acceleration is that force times the mass.
	public static void AddForce(this Rigidbody2D rigidbody, Vector2 force, ForceMode mode) {
		if(mode == ForceMode.Acceleration) {
			force *= rigidbody.mass;
		}
		rigidbody.AddForce(force);
	}
}
