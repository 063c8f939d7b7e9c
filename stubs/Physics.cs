// Stand-in for the game engine's physics (UnityEngine); not the real engine: no collision detection, the host reports contacts.
using System;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force,
		VelocityChange
	}

	public class Rigidbody : Component
	{
		public float mass = 1;
		public float drag;
		public float angularDrag = 0.05f;
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public Vector3 centerOfMass;

		public void AddForce (Vector3 force, ForceMode mode = ForceMode.Force)
		{
			velocity += mode == ForceMode.Force ? force * (Time.fixedDeltaTime / mass) : force;
		}

		public void AddTorque (Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			// Torque is scaled by fixedDeltaTime over mass, whereas Unity divides it by the body's
			// inertia tensor.
			angularVelocity += mode == ForceMode.Force ? torque * (Time.fixedDeltaTime / mass) : torque;
		}

		public void AddRelativeTorque (Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			AddTorque (transform.rotation * torque, mode);
		}

		/// Moves the body by its velocities with gravity and drag; a grounded wheel of its own stops it sinking.
		internal void Step (float deltaTime)
		{
			velocity = (velocity + Physics.gravity * deltaTime) * Mathf.Clamp01 (1 - drag * deltaTime);
			angularVelocity = angularVelocity * Mathf.Clamp01 (1 - angularDrag * deltaTime);
			foreach (GameObject go in GameObject.all)
			{
				WheelCollider wheel = go.GetComponent<WheelCollider> ();
				if (wheel && go.transform.root == transform && velocity.y < 0 && wheel.isGrounded)
				{
					// A grounded wheel only zeroes sinking velocity; unlike Unity's WheelCollider,
					// nothing here applies suspension, friction or brakeTorque.
					velocity.y = 0;
				}
			}
			transform.position += velocity * deltaTime;
			transform.rotation = Quaternion.AngleAxis (angularVelocity.magnitude * deltaTime * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public struct WheelFrictionCurve
	{
		public float stiffness;
	}

	public class WheelCollider : Collider
	{
		public float radius = 0.5f;
		public float suspensionDistance = 0.3f;
		public float brakeTorque;
		public WheelFrictionCurve sidewaysFriction;

		/// A collider of another root lies within radius plus suspensionDistance below the wheel.
		public bool isGrounded
		{
			get
			{
				RaycastHit hit;
				return enabled && gameObject.activeInHierarchy && Physics.Cast (transform.position, -transform.up, out hit, radius + suspensionDistance, -1, transform.root);
			}
		}
	}

	public struct LayerMask
	{
		public int value;

		public static implicit operator LayerMask (int value)
		{
			return new LayerMask { value = value };
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
	}

	public struct ContactPoint
	{
		public Collider thisCollider;
		public Collider otherCollider;
	}

	public class Collision
	{
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts;
	}

	public static class Physics
	{
		internal static Vector3 gravity = new Vector3 (0, -9.81f, 0);

		public static bool Raycast (Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			RaycastHit hitInfo;
			return Cast (origin, direction, out hitInfo, maxDistance, layerMask, null);
		}

		public static bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Cast (origin, direction, out hitInfo, maxDistance, layerMask, null);
		}

		/// The nearest BoxCollider on the masked layers, outside ignoredRoot, that the ray enters within maxDistance.
		internal static bool Cast (Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, Transform ignoredRoot)
		{
			hitInfo = new RaycastHit { distance = float.MaxValue };
			Vector3 dir = direction.normalized;
			// Only BoxColliders are tested, whereas Unity's raycasts hit colliders of any shape.
			foreach (GameObject go in GameObject.all)
			{
				BoxCollider box = go.GetComponent<BoxCollider> ();
				if (!box || !box.enabled || !go.activeInHierarchy || (layerMask & 1 << go.layer) == 0 || go.transform.root == ignoredRoot)
				{
					continue;
				}
				Quaternion inverse = Quaternion.Inverse (go.transform.rotation);
				Vector3 o = inverse * (origin - go.transform.position) - box.center;
				Vector3 d = inverse * dir;
				float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, half = { box.size.x / 2, box.size.y / 2, box.size.z / 2 };
				float near = 0, far = maxDistance;
				int axis = -1;
				for (int i = 0; i < 3; i++)
				{
					if (Math.Abs (ds[i]) < 1e-7f)
					{
						far = Math.Abs (os[i]) > half[i] ? -1 : far;
						continue;
					}
					float t1 = (-half[i] - os[i]) / ds[i], t2 = (half[i] - os[i]) / ds[i];
					if (Math.Min (t1, t2) > near)
					{
						near = Math.Min (t1, t2);
						axis = i;
					}
					far = Math.Min (far, Math.Max (t1, t2));
				}
				if (axis < 0 || near > far || near >= hitInfo.distance)
				{
					continue;
				}
				float[] n = new float[3];
				n[axis] = -Math.Sign (ds[axis]);
				hitInfo.distance = near;
				hitInfo.point = origin + dir * near;
				hitInfo.normal = go.transform.rotation * new Vector3 (n[0], n[1], n[2]);
			}
			return hitInfo.distance <= maxDistance;
		}

		internal static void Simulate (float deltaTime)
		{
			foreach (GameObject go in GameObject.all.ToArray ())
			{
				Rigidbody body = go.GetComponent<Rigidbody> ();
				if (body && go.activeInHierarchy)
				{
					body.Step (deltaTime);
				}
			}
		}
	}
}
