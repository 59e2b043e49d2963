// Stand-in for Unity's engine (UnityEngine), not Unity: the objects and components the game's scripts
// call. No renderer: sprites, texts and the screen hold their values and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		// A deep copy of a GameObject: children, components and their fields; references inside the
		// copied hierarchy point at the copies.
		public static Object Instantiate(Object original) {
			Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
			// Only a GameObject can be copied here: any other Object fails this cast, while
			// Unity's Instantiate also copies a lone component along with its object.
			GameObject copy = ((GameObject)original).Copy(copies);
			foreach(Object o in copies.Values) {
				for(Type t = o.GetType(); t != null; t = t.BaseType) {
					foreach(FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if(field.GetValue(o) is Object value && copies.TryGetValue(value, out Object mapped)) {
							field.SetValue(o, mapped);
						}
					}
				}
			}
			if(Engine.running && copy.activeInHierarchy) {
				copy.Activate();
			}
			return copy;
		}

		// Only textures are destroyed, and the garbage collector frees them.
		public static void Destroy(Object obj) { }

		public static T[] FindObjectsOfType<T>() where T : Component => Engine.Components<T>().ToArray();

		internal Object Clone() => (Object)MemberwiseClone();
	}

	public class GameObject : Object {
		public string name;
		public string tag = "Untagged";
		internal List<Component> components = new List<Component>();
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name) {
			this.name = name;
			AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public Transform transform => (Transform)components[0];
		public Rigidbody2D rigidbody2D => GetComponent<Rigidbody2D>();
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public bool CompareTag(string tag) => this.tag == tag;
		/// <summary>
		/// A tag with no match, or one never defined, gives null here; Unity throws for a tag that
		/// is not defined.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) => Engine.objects.FirstOrDefault(o => o.tag == tag && o.activeInHierarchy);

		public T AddComponent<T>() where T : Component, new() {
			// A component added to an active object while the engine runs gets no Awake or
			// OnEnable until the object is activated again, unlike Unity, which wakes it at once.
			T component = new T { gameObject = this };
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

		public T GetComponentInChildren<T>() where T : Component {
			if(!activeInHierarchy) {
				return null;
			}
			return GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
		}

		/// <summary>
		/// Turning an object off sends no OnDisable, which Unity would send to its enabled scripts.
		/// </summary>
		public void SetActive(bool value) {
			bool was = activeInHierarchy;
			activeSelf = value;
			if(Engine.running && !was && activeInHierarchy) {
				Activate();
			}
		}

		// Awake (once) and OnEnable, here and in the active children.
		internal void Activate() {
			foreach(MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList()) {
				if(!behaviour.awoken) {
					behaviour.awoken = true;
					Engine.Send(behaviour, "Awake");
				}
				if(behaviour.enabled) {
					Engine.Send(behaviour, "OnEnable");
				}
			}
			foreach(Transform child in transform.children.ToList()) {
				if(child.gameObject.activeSelf) {
					child.gameObject.Activate();
				}
			}
		}

		internal GameObject Copy(Dictionary<Object, Object> copies) {
			GameObject copy = (GameObject)Clone();
			copies[this] = copy;
			Engine.objects.Add(copy);
			copy.components = components.ConvertAll(c => {
				Component component = (Component)c.Clone();
				copies[c] = component;
				if(component is MonoBehaviour behaviour) {
					behaviour.awoken = behaviour.started = false;
				}
				return component;
			});
			copy.transform.children = transform.children.ConvertAll(t => t.gameObject.Copy(copies).transform);
			return copy;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public Rigidbody2D rigidbody2D => gameObject.rigidbody2D;
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
	}

	public class Transform : Component {
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		internal float localAngle;

		// A new parent keeps the world position and rotation.
		public Transform parent {
			get => parentTransform;
			set {
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				parentTransform?.children.Remove(this);
				parentTransform = value;
				parentTransform?.children.Add(this);
				position = worldPosition;
				rotation = worldRotation;
			}
		}

		public Vector3 position {
			get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
			set => localPosition = parent == null ? value : new Quaternion(-parent.rotation.angle) * (value - parent.position);
		}

		public Quaternion rotation {
			get => new Quaternion(parent == null ? localAngle : parent.rotation.angle + localAngle);
			set => localAngle = value.angle - (parent == null ? 0 : parent.rotation.angle);
		}

		public Vector3 up => rotation * Vector3.up;
		public Transform GetChild(int index) => children[index];
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;
		public void StartCoroutine(string methodName, object value = null) => Engine.StartCoroutine(this, methodName, value);
		public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);
	}

	public class Rigidbody2D : Component {
		public Vector2 velocity;
		public float angularVelocity;
		public bool isKinematic;
		public float gravityScale = 1;
		public float mass = 1;
		internal Vector2 force;
		internal float torque;

		public void AddForce(Vector2 force) => this.force += force;
		public void AddTorque(float torque) => this.torque += torque;

		public void AddForceAtPosition(Vector2 force, Vector2 position) {
			Vector2 arm = position - (Vector2)transform.position;
			AddForce(force);
			AddTorque(arm.x * force.y - arm.y * force.x);
		}
	}

	public class Collider2D : Behaviour {
		public Rigidbody2D attachedRigidbody => rigidbody2D;
	}

	public class CircleCollider2D : Collider2D {
		public float radius = 0.5f;
	}

	public class Renderer : Component {
		public bool enabled = true;
	}

	public class SpriteRenderer : Renderer {
		public Color color = Color.white;
	}

	public class GUIText : Behaviour {
		public string text = "";
	}

	// Orthographic, looking along +z; its aspect is the screen's.
	public class Camera : Behaviour {
		public float orthographicSize = 5;
		public Vector3 velocity { get; internal set; }
		internal Vector3 lastPosition;

		public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
		private Vector3 view => new Vector3(2 * orthographicSize * Screen.width / Screen.height, 2 * orthographicSize);

		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 offset = position - transform.position;
			return new Vector3(offset.x / view.x + 0.5f, offset.y / view.y + 0.5f, offset.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position) => transform.position + new Vector3((position.x - 0.5f) * view.x, (position.y - 0.5f) * view.y, position.z);
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
	}

	public enum TextureFormat { RGB24 }

	public class Texture2D : Object {
		private readonly int width, height;

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
			this.width = width;
			this.height = height;
		}

		// The stand-in's screen is blank, as a new texture already is.
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
		public byte[] EncodeToPNG() => BigGustave.PngBuilder.Create(width, height, false).Save();
	}

	public enum ForceMode { Acceleration }

	public class RangeAttribute : Attribute {
		public RangeAttribute(float min, float max) { }
	}

	public class HideInInspector : Attribute { }

	public class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForEndOfFrame { }
}
