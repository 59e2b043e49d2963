// Stand-in for Unity's engine (UnityEngine), not Unity: the frame loop with its simple physics, input,
// time, screen and log. Engine is the small host-facing part, in place of Unity's player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	// Host-facing, not Unity API: start a scene, define the input axes, hold keys, step frames.
	public static class Engine {
		private class Routine {
			public MonoBehaviour owner;
			public IEnumerator steps;
			public float due;
			public bool endOfFrame, done;
		}

		internal static List<GameObject> objects = new List<GameObject>();
		internal static bool running;
		internal static float time;
		private static int frame;
		private static List<Routine> routines = new List<Routine>();
		private static List<(MonoBehaviour owner, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
		private static HashSet<(CircleCollider2D, CircleCollider2D)> touching = new HashSet<(CircleCollider2D, CircleCollider2D)>();
		private static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		// Drops the last scene, builds a new one, then wakes its active objects as Unity does at load.
		public static void Start(Action buildScene) {
			running = false;
			objects.Clear();
			routines.Clear();
			invokes.Clear();
			touching.Clear();
			Input.held.Clear();
			Input.last.Clear();
			time = frame = 0;
			buildScene();
			running = true;
			foreach(GameObject o in objects.ToList()) {
				if(o.transform.parent == null && o.activeSelf) {
					o.Activate();
				}
			}
			foreach(Camera camera in Components<Camera>()) {
				camera.lastPosition = camera.transform.position;
			}
		}

		// Keys, space-separated, that move the axis (or press the button) one way or the other.
		public static void Axis(string name, string negativeKeys, string positiveKeys) {
			Input.axes[name] = (negativeKeys.Split(' ', StringSplitOptions.RemoveEmptyEntries), positiveKeys.Split(' ', StringSplitOptions.RemoveEmptyEntries));
		}

		public static void Hold(params string[] keys) {
			Input.held = new HashSet<string>(keys);
		}

		public static void Step(int frames) {
			for(int i = 0; i < frames; i++) {
				foreach(MonoBehaviour behaviour in Components<MonoBehaviour>()) {
					if(!behaviour.started && behaviour.enabled) {
						behaviour.started = true;
						Send(behaviour, "Start");
					}
				}
				// FixedUpdate and Update run once each per frame here, both over the same fixed
				// step; Unity may run FixedUpdate zero or several times per frame.
				SendAll("FixedUpdate");
				Physics();
				SendAll("Update");
				foreach(var call in invokes.ToList()) {
					if(time + 1e-4f >= call.due) {
						invokes.Remove(call);
						Send(call.owner, call.method);
					}
				}
				Resume(false);
				Resume(true);
				foreach(Camera camera in Components<Camera>()) {
					camera.velocity = (camera.transform.position - camera.lastPosition) * (1 / Time.deltaTime);
					camera.lastPosition = camera.transform.position;
				}
				Input.last = Input.held;
				time = ++frame * Time.deltaTime;
			}
		}

		internal static List<T> Components<T>() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();

		private static void SendAll(string message) {
			foreach(MonoBehaviour behaviour in Components<MonoBehaviour>()) {
				if(behaviour.started && behaviour.enabled && behaviour.gameObject.activeInHierarchy) {
					Send(behaviour, message);
				}
			}
		}

		private static MethodInfo Method(Type type, string name) {
			if(!methods.TryGetValue((type, name), out MethodInfo method)) {
				methods[(type, name)] = method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			}
			return method;
		}

		// Calls the message if the script has it; like Unity, an exception is logged and the game goes on.
		internal static void Send(MonoBehaviour behaviour, string message, params object[] args) {
			try {
				Method(behaviour.GetType(), message)?.Invoke(behaviour, args);
			} catch(TargetInvocationException e) {
				Console.Error.WriteLine(e.InnerException);
			}
		}

		internal static void Invoke(MonoBehaviour owner, string method, float delay) {
			invokes.Add((owner, method, time + delay));
		}

		internal static void StartCoroutine(MonoBehaviour owner, string method, object value) {
			MethodInfo start = Method(owner.GetType(), method);
			Routine routine = new Routine { owner = owner, steps = (IEnumerator)start.Invoke(owner, start.GetParameters().Length == 0 ? null : new[] { value }) };
			routines.Add(routine);
			Run(routine);
		}

		private static void Run(Routine routine) {
			try {
				if(!routine.steps.MoveNext()) {
					routine.done = true;
					return;
				}
			} catch(Exception e) {
				Console.Error.WriteLine(e);
				routine.done = true;
				return;
			}
			object wait = routine.steps.Current;
			routine.endOfFrame = wait is WaitForEndOfFrame;
			// null waits for the next frame.
			routine.due = time + (wait is WaitForSeconds seconds ? seconds.seconds : Time.deltaTime / 2);
		}

		private static void Resume(bool endOfFrame) {
			foreach(Routine routine in routines.ToList()) {
				if(!routine.done && routine.endOfFrame == endOfFrame && (endOfFrame || time + 1e-4f >= routine.due)) {
					Run(routine);
				}
			}
			routines.RemoveAll(r => r.done);
		}

		// Moves each dynamic body, then calls the trigger messages of the circles that touch.
		private static void Physics() {
			float dt = Time.deltaTime;
			foreach(Rigidbody2D body in Components<Rigidbody2D>()) {
				if(!body.isKinematic) {
					body.velocity += (new Vector2(0, -9.81f) * body.gravityScale + body.force * (1 / body.mass)) * dt;
					body.angularVelocity += body.torque / body.mass * dt;
					body.transform.position += (Vector3)(body.velocity * dt);
					body.transform.rotation = new Quaternion(body.transform.rotation.angle + body.angularVelocity * dt);
				}
				body.force = Vector2.zero;
				body.torque = 0;
			}
			// Every touching pair below gets trigger messages and no body is pushed apart, as if
			// all colliders were triggers; in Unity solid colliders collide and get
			// OnCollisionEnter2D instead.
			HashSet<(CircleCollider2D, CircleCollider2D)> now = new HashSet<(CircleCollider2D, CircleCollider2D)>();
			List<CircleCollider2D> circles = Components<CircleCollider2D>();
			for(int i = 0; i < circles.Count; i++) {
				for(int j = i + 1; j < circles.Count; j++) {
					CircleCollider2D a = circles[i], b = circles[j];
					Vector2 gap = a.transform.position - b.transform.position;
					if(a.enabled && b.enabled && (a.attachedRigidbody != null || b.attachedRigidbody != null) && gap.magnitude < a.radius + b.radius) {
						now.Add((a, b));
					}
				}
			}
			foreach(var pair in now) {
				string message = touching.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
				foreach(var (self, other) in new[] { pair, (pair.Item2, pair.Item1) }) {
					foreach(MonoBehaviour behaviour in self.gameObject.components.OfType<MonoBehaviour>().ToList()) {
						Send(behaviour, message, other);
					}
				}
			}
			// Pairs that stop touching are dropped without a message, where Unity would send
			// OnTriggerExit2D.
			touching = now;
		}
	}

	public static class Input {
		internal static Dictionary<string, (string[] negative, string[] positive)> axes = new Dictionary<string, (string[], string[])>();
		internal static HashSet<string> held = new HashSet<string>(), last = new HashSet<string>();

		public static bool GetButton(string name) => axes[name].positive.Any(held.Contains);
		public static bool GetButtonDown(string name) => axes[name].positive.Any(k => held.Contains(k) && !last.Contains(k));
		public static float GetAxisRaw(string name) => (GetButton(name) ? 1 : 0) - (axes[name].negative.Any(held.Contains) ? 1 : 0);
	}

	public static class Time {
		/// <summary>
		/// A fixed step every frame, so runs repeat exactly; Unity's deltaTime varies with the
		/// frame rate.
		/// </summary>
		public static float deltaTime => 0.02f;
		public static float time => Engine.time;
	}

	public static class Screen {
		public static int width, height;
	}

	public static class Debug {
		public static void LogError(object message, Object context) => Console.Error.WriteLine(message);

		// The editor's drawing: the stand-in has none.
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default) { }
	}
}
