// Stand-in for the Unity engine: Rigidbody integrator, box/sphere colliders and collision/trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's rigidbody physics with one simple step. Bodies integrate their own forces
	/// first. Each pair of enabled colliders is then tested as world axis-aligned boxes.
	/// Overlapping solid pairs are pushed apart along the axis of least overlap and lose their
	/// approaching velocity. Enter and exit messages are queued and sent once the step is done.
	/// </summary>
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezeRotation = 112, FreezeAll = 126
	}

	public class Rigidbody : Component
	{
		public float mass = 1f, drag, angularDrag = 0.05f;
		public bool useGravity = true, isKinematic;
		public Vector3 centerOfMass;
		public RigidbodyConstraints constraints;
		internal Vector3 v, w, acc, dv, angAcc, dw;
		float sleepTime;

		public Vector3 velocity
		{
			get { return v; }
			set
			{
				v = value;
				WakeUp();
			}
		}

		public Vector3 angularVelocity
		{
			get { return w; }
			set
			{
				w = value;
				WakeUp();
			}
		}

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public Vector3 worldCenterOfMass
		{
			get { return transform.TransformPoint(centerOfMass); }
		}

		public void MoveRotation(Quaternion q)
		{
			rotation = q;
			WakeUp();
		}

		/// <summary>Asleep once it has been nearly still for 0.4 s; any push wakes it.</summary>
		public bool IsSleeping()
		{
			return sleepTime >= 0.4f;
		}

		public void WakeUp()
		{
			sleepTime = 0f;
		}

		public void AddForce(Vector3 f)
		{
			AddForce(f, ForceMode.Force);
		}

		public void AddForce(Vector3 f, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force:
					acc += f / mass;
					break;
				case ForceMode.Acceleration:
					acc += f;
					break;
				case ForceMode.Impulse:
					dv += f / mass;
					break;
				default:
					dv += f;
					break;
			}
			WakeUp();
		}

		public void AddTorque(Vector3 t)
		{
			AddTorque(t, ForceMode.Force);
		}

		public void AddTorque(Vector3 t, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force:
					angAcc += ByInertia(t);
					break;
				case ForceMode.Acceleration:
					angAcc += t;
					break;
				case ForceMode.Impulse:
					dw += ByInertia(t);
					break;
				default:
					dw += t;
					break;
			}
			WakeUp();
		}

		public void AddForceAtPosition(Vector3 f, Vector3 p)
		{
			AddForceAtPosition(f, p, ForceMode.Force);
		}

		public void AddForceAtPosition(Vector3 f, Vector3 p, ForceMode mode)
		{
			AddForce(f, mode);
			AddTorque(Vector3.Cross(p - worldCenterOfMass, f), mode);
		}

		/// <summary>Divides a world torque by a diagonal inertia taken from the box or sphere collider (a unit cube without one).</summary>
		Vector3 ByInertia(Vector3 t)
		{
			Vector3 i = Vector3.one * (mass / 6f);
			BoxCollider b = GetComponent<BoxCollider>();
			SphereCollider s = GetComponent<SphereCollider>();
			if (b != null)
			{
				Vector3 z = Vector3.Scale(b.size, transform.lossyScale);
				z = Vector3.Scale(z, z);
				i = new Vector3(z.y + z.z, z.x + z.z, z.x + z.y) * (mass / 12f);
			}
			else if (s != null) i = Vector3.one * (0.4f * mass * s.radius * s.radius);
			Quaternion r = rotation;
			Vector3 l = Quaternion.Inverse(r) * t;
			return r * new Vector3(l.x / Mathf.Max(i.x, 1e-4f), l.y / Mathf.Max(i.y, 1e-4f), l.z / Mathf.Max(i.z, 1e-4f));
		}

		internal Vector3 LockMove(Vector3 d)
		{
			if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) d.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) d.y = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) d.z = 0f;
			return d;
		}

		internal void Integrate(float dt)
		{
			if (!isKinematic && !IsSleeping())
			{
				v += (useGravity ? Physics.gravity + acc : acc) * dt + dv;
				v = LockMove(v * Mathf.Max(0f, 1f - drag * dt));
				w = (w + angAcc * dt + dw) * Mathf.Max(0f, 1f - angularDrag * dt);
				if (w.magnitude > 7f) w = w.normalized * 7f;
				if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
				if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
				if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
				position += v * dt;
				if (w.sqrMagnitude > 0f) rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * rotation;
			}
			acc = dv = angAcc = dw = Vector3.zero;
		}

		internal void UpdateSleep(float dt)
		{
			if (0.5f * (v.sqrMagnitude + w.sqrMagnitude) < 0.005f) sleepTime += dt;
			else sleepTime = 0f;
		}
	}

	public class Collider : Component
	{
		public bool isTrigger, enabled = true;

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody r = t.GetComponent<Rigidbody>();
					if (r != null) return r;
				}
				return null;
			}
		}

		/// <summary>World-space box around the collider.</summary>
		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		protected Bounds Box(Vector3 center, Vector3 size)
		{
			Vector3 e = Vector3.Scale(size * 0.5f, transform.lossyScale);
			Quaternion q = transform.rotation;
			Vector3 a = q * new Vector3(e.x, 0f, 0f), b = q * new Vector3(0f, e.y, 0f), c = q * new Vector3(0f, 0f, e.z);
			Vector3 w = new Vector3(Math.Abs(a.x) + Math.Abs(b.x) + Math.Abs(c.x), Math.Abs(a.y) + Math.Abs(b.y) + Math.Abs(c.y), Math.Abs(a.z) + Math.Abs(b.z) + Math.Abs(c.z));
			return new Bounds(transform.TransformPoint(center), w * 2f);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;

		public override Bounds bounds
		{
			get { return Box(center, size); }
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Mathf.Max(Math.Abs(s.x), Mathf.Max(Math.Abs(s.y), Math.Abs(s.z)));
				return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
			}
		}
	}

	public struct ContactPoint
	{
		public Vector3 point, normal;

		public ContactPoint(Vector3 point, Vector3 normal)
		{
			this.point = point;
			this.normal = normal;
		}
	}

	/// <summary>What the receiver of OnCollisionEnter learns about the other side.</summary>
	public class Collision
	{
		public Collider collider { get; set; }
		public Rigidbody rigidbody { get; set; }
		public Vector3 relativeVelocity { get; set; }
		ContactPoint[] contactPoints = new ContactPoint[0];

		public ContactPoint[] contacts
		{
			get { return contactPoints; }
			set { contactPoints = value; }
		}

		public GameObject gameObject
		{
			get { return rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null; }
		}

		public Transform transform
		{
			get
			{
				GameObject g = gameObject;
				return g != null ? g.transform : null;
			}
		}
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>(), touching = new HashSet<(Collider, Collider)>();

		static (Collider, Collider) Key(Collider a, Collider b)
		{
			return a.GetHashCode() <= b.GetHashCode() ? (a, b) : (b, a);
		}

		public static void IgnoreCollision(Collider a, Collider b, bool ignore)
		{
			if (a == null || b == null) return;
			if (ignore)
			{
				ignored.Add(Key(a, b));
				touching.Remove(Key(a, b));
			}
			else ignored.Remove(Key(a, b));
		}

		static bool Moves(Rigidbody r)
		{
			return r != null && !r.isKinematic;
		}

		static float InvMass(Rigidbody r)
		{
			return Moves(r) ? 1f / Mathf.Max(r.mass, 1e-4f) : 0f;
		}

		static Vector3 Vel(Rigidbody r)
		{
			return r != null ? r.v : Vector3.zero;
		}

		static void Send(Collider c, string msg, object arg)
		{
			c.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody r = c.attachedRigidbody;
			if (r != null && r.gameObject != c.gameObject) r.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>One fixed step: moves the bodies, then finds touching colliders, parts solid ones and sends the messages of new and ended contacts.</summary>
		internal static void Step(float dt)
		{
			Object[] bodies = Object.FindObjectsOfType(typeof(Rigidbody));
			foreach (Rigidbody r in bodies) r.Integrate(dt);
			List<Collider> cols = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider))) if (c.enabled) cols.Add(c);
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			List<Action> events = new List<Action>();
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
				{
					Collider a = cols[i], b = cols[j];
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					bool trig = a.isTrigger || b.isTrigger;
					if (ra == rb || (trig ? ra == null && rb == null : !Moves(ra) && !Moves(rb))) continue;
					var key = Key(a, b);
					if (ignored.Contains(key)) continue;
					bool had = touching.Contains(key);
					// Every collider is tested as its world axis-aligned bounding box, so rotated
					// boxes and spheres touch sooner than in Unity, which tests the real shapes.
					Bounds A = a.bounds, B = b.bounds, E = A;
					if (had) E.extents += Vector3.one * 0.01f;
					if (!E.Intersects(B)) continue;
					now.Add(key);
					if (trig)
					{
						if (!had)
						{
							events.Add(() =>
							{
								Send(a, "OnTriggerEnter", b);
								Send(b, "OnTriggerEnter", a);
							});
						}
						continue;
					}
					// Contact is one point at the middle of the box overlap, with a normal along a
					// single world axis, and no friction or bounce is applied; Unity's contacts
					// come from the true shapes.
					Vector3 lo = Vector3.Max(A.min, B.min), hi = Vector3.Min(A.max, B.max), o = hi - lo, n = Vector3.zero;
					int k = o.x <= o.y && o.x <= o.z ? 0 : o.y <= o.z ? 1 : 2;
					n[k] = A.center[k] >= B.center[k] ? 1f : -1f;
					Vector3 va = Vel(ra), vb = Vel(rb);
					if (!had)
					{
						ContactPoint[] cp = { new ContactPoint((lo + hi) * 0.5f, n) };
						Collision ca = new Collision { collider = b, rigidbody = rb, relativeVelocity = vb - va, contacts = cp };
						Collision cb = new Collision { collider = a, rigidbody = ra, relativeVelocity = va - vb, contacts = new[] { new ContactPoint(cp[0].point, -n) } };
						events.Add(() =>
						{
							Send(a, "OnCollisionEnter", ca);
							Send(b, "OnCollisionEnter", cb);
						});
					}
					float ia = InvMass(ra), ib = InvMass(rb), sum = ia + ib, vn = Vector3.Dot(va - vb, n);
					if (o[k] > 0f)
					{
						if (ia > 0f) ra.position += ra.LockMove(n * (o[k] * ia / sum));
						if (ib > 0f) rb.position -= rb.LockMove(n * (o[k] * ib / sum));
					}
					if (vn < 0f)
					{
						if (ia > 0f) ra.v = ra.LockMove(ra.v - n * (vn * ia / sum));
						if (ib > 0f) rb.v = rb.LockMove(rb.v + n * (vn * ib / sum));
					}
				}
			HashSet<Collider> live = new HashSet<Collider>(cols);
			foreach (var p in touching)
				if (!now.Contains(p) && (p.Item1.isTrigger || p.Item2.isTrigger) && live.Contains(p.Item1) && live.Contains(p.Item2))
				{
					Collider a = p.Item1, b = p.Item2;
					events.Add(() =>
					{
						Send(a, "OnTriggerExit", b);
						Send(b, "OnTriggerExit", a);
					});
				}
			touching.Clear();
			touching.UnionWith(now);
			foreach (Rigidbody r in bodies) r.UpdateSleep(dt);
			// Only OnTriggerEnter, OnTriggerExit and OnCollisionEnter are ever sent here; Unity
			// also sends OnTriggerStay, OnCollisionStay and OnCollisionExit.
			foreach (Action e in events) e();
		}
	}
}
