// Stands in for Unity's physics, kept plain: a Rigidbody moves its transform (MovePosition/MoveRotation at once,
// velocities applied each FixedUpdate while not kinematic); SphereColliders that overlap, one of them a trigger,
// send OnTriggerEnter/OnTriggerExit(Collider) to the scripts of both objects, checked once a frame after FixedUpdate.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public class Rigidbody : Component
    {
        public bool useGravity = true;
        public bool isKinematic;
        public float linearDamping;
        public float angularDamping = 0.05f;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;   // radians per second


        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;

        /// <summary>
        /// Velocity is applied exactly as set, with useGravity, linearDamping and angularDamping
        /// ignored. Unity accelerates a non-kinematic body by gravity and damps its velocities each
        /// physics step, and it also resolves collisions between non-trigger colliders, which never
        /// happens here.
        /// </summary>
        internal void Integrate(float dt)
        {
            if (isKinematic) return;
            Vector3 v = linearVelocity;
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            if (v.sqrMagnitude > 0f) transform.position += v * dt;
            float w = angularVelocity.magnitude;
            if (w > 0f && (constraints & RigidbodyConstraints.FreezeRotation) != RigidbodyConstraints.FreezeRotation)
                transform.rotation = Quaternion.AngleAxis(w * Mathf.Rad2Deg * dt, angularVelocity) * transform.rotation;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal Vector3 WorldCenter => transform.position;

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    public static class Physics
    {
        static Dictionary<(int, int), (SphereCollider a, SphereCollider b)> touching =
            new Dictionary<(int, int), (SphereCollider, SphereCollider)>();

        internal static void ResetAll() => touching.Clear();

        // After FixedUpdate: apply velocities, then the trigger checks.
        internal static void Step(float dt)
        {
            var spheres = new List<SphereCollider>();
            foreach (GameObject go in UnityHost.SceneObjectsInHierarchyOrder())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (c is Rigidbody rb) rb.Integrate(dt);
                    else if (c is SphereCollider sc && sc.enabled) spheres.Add(sc);
                }
            }

            var now = new Dictionary<(int, int), (SphereCollider, SphereCollider)>();
            for (int i = 0; i < spheres.Count; i++)
                for (int j = i + 1; j < spheres.Count; j++)
                {
                    SphereCollider a = spheres[i], b = spheres[j];
                    // A pair is tested even when neither object has a Rigidbody. Unity sends
                    // trigger messages only when at least one of the two objects has a Rigidbody.
                    if (a.gameObject == b.gameObject || !(a.isTrigger || b.isTrigger)) continue;
                    if (Vector3.Distance(a.WorldCenter, b.WorldCenter) <= a.WorldRadius + b.WorldRadius)
                        now[Key(a, b)] = (a, b);
                }

            var before = touching;
            touching = now;
            foreach (var pair in now)
                if (!before.ContainsKey(pair.Key)) SendPair("OnTriggerEnter", pair.Value.Item1, pair.Value.Item2);
            foreach (var pair in before)
            {
                // A collider gone or switched off leaves without a message, as in Unity.
                var (a, b) = pair.Value;
                if (now.ContainsKey(pair.Key) || !Alive(a) || !Alive(b)) continue;
                SendPair("OnTriggerExit", a, b);
            }
        }

        static (int, int) Key(Collider a, Collider b) =>
            a.instanceId < b.instanceId ? (a.instanceId, b.instanceId) : (b.instanceId, a.instanceId);

        static bool Alive(SphereCollider c) => c && c.enabled && c.gameObject.activeInHierarchy;

        static void SendPair(string message, Collider a, Collider b)
        {
            SendTo(a, message, b);
            SendTo(b, message, a);
        }

        static void SendTo(Collider self, string message, Collider other)
        {
            if (!self) return;
            foreach (Component c in self.gameObject.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken) Messages.Send(mb, message, other);
        }
    }
}
