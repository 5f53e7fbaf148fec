// Stand-in for Unity's physics (UnityEngine.Physics): plain 2D bodies that fall, move, spin about z
// and rest on the tops of the colliders under them; collision and trigger messages.
using System.Collections.Generic;
using System.Linq;
using Pair = System.ValueTuple<UnityEngine.Collider, UnityEngine.Collider>;

namespace UnityEngine
{
	public struct ContactPoint
	{
		public Collider thisCollider, otherCollider;
		public Vector3 point, normal;
	}

	public class Collision
	{
		public Collider collider;
		public Rigidbody rigidbody;
		public ContactPoint[] contacts;
		public GameObject gameObject { get { return collider.gameObject; } }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		const float Skin = 0.01f;
		static Dictionary<Pair, Collision> sTouching = new Dictionary<Pair, Collision>();
		static HashSet<Pair> sInside = new HashSet<Pair>();
		static Dictionary<Rigidbody, List<(Collider c, Vector3 p, float r)>> sFeet = new Dictionary<Rigidbody, List<(Collider, Vector3, float)>>();

		/// <summary>
		/// Unity steps its own physics engine; here each body moves by velocity and gravity, turns
		/// only about z, and is stopped only when a foot crosses the upper edge of a box or terrain
		/// quad, never by sides or by spheres.
		/// </summary>
		internal static void Step(float dt)
		{
			List<Collider> all = new List<Collider>(Object.FindObjectsOfType<Collider>());
			all.RemoveAll(c => !c.enabled);
			List<(Collider c, Rigidbody rb, Vector3 a, Vector3 b)> tops = new List<(Collider, Rigidbody, Vector3, Vector3)>();
			foreach (Collider c in all) if (!c.isTrigger) foreach ((Vector3 a, Vector3 b) s in Tops(c)) tops.Add((c, c.attachedRigidbody, s.a, s.b));
			Dictionary<Pair, Collision> touching = new Dictionary<Pair, Collision>();
			HashSet<Pair> inside = new HashSet<Pair>();
			var feet = new Dictionary<Rigidbody, List<(Collider c, Vector3 p, float r)>>();
			foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
			{
				// Unity still moves bodies held by a hinge joint; this stub leaves them where they
				// are.
				if (rb.isKinematic || rb.GetComponent<HingeJoint>() != null) continue;
				List<Collider> own = all.FindAll(c => !c.isTrigger && (c is SphereCollider || c is BoxCollider) && c.attachedRigidbody == rb);
				// Feet start where the last step left them, so that a script's turn is swept too.
				var feet0 = sFeet.TryGetValue(rb, out var last) ? last : Feet(own);
				RigidbodyConstraints k = rb.constraints;
				Vector3 v = rb.velocity + ((rb.useGravity ? gravity : Vector3.zero) + rb.mAccel) * dt;
				rb.mAccel = Vector3.zero;
				if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
				if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
				Transform t = rb.transform;
				t.position += v * dt;
				t.rotation = Quaternion.Euler(0, 0, rb.angularVelocity.z * dt * Mathf.Rad2Deg) * t.rotation;
				// A foot that was above a top and is now below it is lifted out, and loses its speed into it.
				var feet1 = Feet(own);
				if (feet0.Count != feet1.Count) feet0 = feet1;
				float lift = 0;
				for (int i = 0; i < feet1.Count; i++)
				{
					Vector3 p0 = feet0[i].p, p1 = feet1[i].p;
					float r = feet1[i].r;
					foreach (var top in tops)
					{
						if (top.rb == rb || p1.x < top.a.x || p1.x > top.b.x) continue;
						float slope = (top.b.y - top.a.y) / (top.b.x - top.a.x), h1 = top.a.y + slope * (p1.x - top.a.x);
						if (p0.y - r < top.a.y + slope * (p0.x - top.a.x) - Skin || p1.y - r > h1 + Skin) continue;
						lift = Mathf.Max(lift, h1 - p1.y + r);
						Vector3 n = new Vector3(top.a.y - top.b.y, top.b.x - top.a.x, 0).normalized;
						v -= n * Mathf.Min(0, Vector3.Dot(v, n));
						ContactPoint contact = new ContactPoint { thisCollider = feet1[i].c, otherCollider = top.c, point = new Vector3(p1.x, h1, p1.z), normal = n };
						touching[(feet1[i].c, top.c)] = new Collision { collider = top.c, rigidbody = top.rb, contacts = new[] { contact } };
						// Unity keeps a body's spin on contact; here any contact clears the whole
						// angular velocity.
						rb.angularVelocity = Vector3.zero;
					}
				}
				t.position += Vector3.up * lift;
				feet[rb] = feet1.ConvertAll(f => (f.c, f.p + Vector3.up * lift, f.r));
				rb.velocity = v;
				// Only OnTriggerEnter is sent here, and mesh triggers are skipped; Unity also
				// sends OnTriggerStay and OnTriggerExit, which never come from this stub.
				foreach (Collider c in own)
					foreach (Collider g in all)
						if (g.isTrigger && !(g is MeshCollider) && g.attachedRigidbody != rb && Overlap(Bounds(c), Bounds(g), 0) && inside.Add((c, g)) && !sInside.Contains((c, g)))
						{
							rb.gameObject.SendMessage("OnTriggerEnter", g, SendMessageOptions.DontRequireReceiver);
							g.gameObject.SendMessage("OnTriggerEnter", c, SendMessageOptions.DontRequireReceiver);
						}
			}
			foreach (var pair in sTouching) if (!touching.ContainsKey(pair.Key)) Send("OnCollisionExit", pair.Value);
			foreach (var pair in touching) Send(sTouching.ContainsKey(pair.Key) ? "OnCollisionStay" : "OnCollisionEnter", pair.Value);
			sTouching = touching;
			sInside = inside;
			sFeet = feet;
		}

		/// <summary>
		/// Unity tests the true shapes; here a sphere or box collider matches when its xy bounding
		/// box, widened by Skin, meets the sphere's bounding square, and a mesh collider only when
		/// one of its top segments lies within radius plus Skin.
		/// </summary>
		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			Vector3 r = Vector3.one * radius;
			return Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (c is MeshCollider ? Tops(c).Any(s => Dist(s.a, s.b, position) <= radius + Skin)
				: Overlap(Bounds(c), (position - r, position + r), Skin))).ToArray();
		}

		static float Dist(Vector2 a, Vector2 b, Vector2 p)
		{
			Vector2 d = b - a;
			return Vector2.Distance(p, a + d * Mathf.Clamp01(Vector2.Dot(p - a, d) / Vector2.Dot(d, d)));
		}

		static bool Overlap((Vector2 lo, Vector2 hi) a, (Vector2 lo, Vector2 hi) b, float skin)
		{
			return a.lo.x <= b.hi.x + skin && b.lo.x <= a.hi.x + skin && a.lo.y <= b.hi.y + skin && b.lo.y <= a.hi.y + skin;
		}

		// The xy box around a sphere or box collider.
		static (Vector2 lo, Vector2 hi) Bounds(Collider c)
		{
			if (c is SphereCollider s)
			{
				Vector3 o = c.transform.TransformPoint(s.center), r = Vector3.one * s.radius * c.transform.lossyScale.x;
				return (o - r, o + r);
			}
			List<Vector3> ps = Corners((BoxCollider)c).ToList();
			return (new Vector2(ps.Min(p => p.x), ps.Min(p => p.y)), new Vector2(ps.Max(p => p.x), ps.Max(p => p.y)));
		}

		static void Send(string message, Collision c)
		{
			ContactPoint p = c.contacts[0];
			Rigidbody rb = p.thisCollider.attachedRigidbody;
			if (rb) rb.gameObject.SendMessage(message, c, SendMessageOptions.DontRequireReceiver);
			if (p.otherCollider) p.otherCollider.gameObject.SendMessage(message, new Collision { collider = p.thisCollider, rigidbody = rb, contacts = new[] { new ContactPoint { thisCollider = p.otherCollider, otherCollider = p.thisCollider, point = p.point, normal = -p.normal } } }, SendMessageOptions.DontRequireReceiver);
		}

		// Spheres are feet of their radius at the centre; boxes are feet of no radius at each corner.
		static List<(Collider c, Vector3 p, float r)> Feet(List<Collider> own)
		{
			List<(Collider, Vector3, float)> feet = new List<(Collider, Vector3, float)>();
			foreach (Collider c in own)
				if (c is SphereCollider s) feet.Add((c, c.transform.TransformPoint(s.center), s.radius * c.transform.lossyScale.x));
				else foreach (Vector3 p in Corners((BoxCollider)c)) feet.Add((c, p, 0));
			return feet;
		}

		static IEnumerable<Vector3> Corners(BoxCollider b)
		{
			for (int i = 0; i < 8; i++)
				yield return b.transform.TransformPoint(b.center + Vector3.Scale(b.size, new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f)));
		}

		// A terrain quad's top runs from its vertex 0 to its vertex 2; a box's top is its upper edge.
		static IEnumerable<(Vector3 a, Vector3 b)> Tops(Collider c)
		{
			List<Vector3> ends = new List<Vector3>();
			Vector3[] v = c is MeshCollider m ? m.mCooked : new Vector3[0];
			for (int i = 0; i + 3 < v.Length; i += 4) { ends.Add(c.transform.TransformPoint(v[i])); ends.Add(c.transform.TransformPoint(v[i + 2])); }
			if (c is BoxCollider b)
			{
				ends.Add(b.transform.TransformPoint(b.center + Vector3.Scale(b.size, new Vector3(-0.5f, 0.5f, 0))));
				ends.Add(b.transform.TransformPoint(b.center + Vector3.Scale(b.size, new Vector3(0.5f, 0.5f, 0))));
			}
			for (int i = 0; i < ends.Count; i += 2)
				if (ends[i].x != ends[i + 1].x) yield return ends[i].x < ends[i + 1].x ? (ends[i], ends[i + 1]) : (ends[i + 1], ends[i]);
		}
	}
}
