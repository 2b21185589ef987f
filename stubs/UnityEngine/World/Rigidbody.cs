// Stand-in for UnityEngine (Unity engine): Rigidbody, RigidbodyConstraints, ForceMode, Joint, ConfigurableJoint, ConfigurableJointMotion.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    /// <summary>
    /// Moved by the physics step (<see cref="PhysicsStep"/>) when not kinematic: velocity, gravity, drag and the forces
    /// added since the last step. No solver: a body stops on the face of a static or kinematic collider it runs into.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public float maxAngularVelocity = 7f;
        public RigidbodyConstraints constraints;
        public bool detectCollisions = true;

        // velocity change waiting for the next step (forces are applied by the simulation, as in Unity)
        [NonSerialized] internal Vector3 pendingVelocity;
        [NonSerialized] internal Vector3 impactVelocity;   // the velocity of the last step before it was stopped

        public Rigidbody()
        {
            WorldLoop.Add(WorldLoop.rigidbodies, this);
        }

        public bool freezeRotation
        {
            get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
            set
            {
                if (value) constraints |= RigidbodyConstraints.FreezeRotation;
                else constraints &= ~RigidbodyConstraints.FreezeRotation;
            }
        }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            pendingVelocity += Change(force, mode);
        }

        Vector3 Change(Vector3 f, ForceMode mode)
        {
            float dt = Time.fixedDeltaTime;
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Acceleration: return f * dt;
                case ForceMode.Impulse: return f / m;
                case ForceMode.VelocityChange: return f;
                default: return f * (dt / m);
            }
        }
    }

    public enum ConfigurableJointMotion { Locked, Limited, Free }

    /// <summary>Joints hold their settings; there is no solver, so they do not pull bodies together.</summary>
    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public bool enableCollision;
    }

    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion = ConfigurableJointMotion.Free;
    }
}
