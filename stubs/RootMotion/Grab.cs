// Stand-in for PuppetMaster's demo Grab (RootMotion.Demos) as modified by this game (ForceGrab, ReleaseGrab, grabbedObject): a hand that holds what it grabbed; no joints.
using System;
using UnityEngine;
using RootMotion.Dynamics;

namespace RootMotion.Demos
{
    /// <summary>
    /// ForceGrab(t) holds t in this hand: each LateUpdate the grabbed point is brought to the hand,
    /// dragging the whole ragdoll when t belongs to a puppet's ragdoll (the PuppetMaster's object moves by the same amount,
    /// and its muscles are not pinned to the character while held).
    /// </summary>
    public class Grab : MonoBehaviour
    {
        [NonSerialized] Transform m_Grabbed;
        [NonSerialized] Vector3 m_LocalPoint;
        [NonSerialized] GameObject m_GrabbedObject;
        [NonSerialized] PuppetMaster m_Puppet;

        /// <summary>What the hand holds, or null.</summary>
        public GameObject grabbedObject { get { return m_GrabbedObject; } }

        /// <summary>Holds t; a puppet held by one of its muscles hangs from the hand, unpinned from its character.</summary>
        public void ForceGrab(Transform t)
        {
            ReleaseGrab();
            if (t == null)
                return;
            m_Grabbed = t;
            m_GrabbedObject = t.gameObject;
            m_LocalPoint = Vector3.zero;
            PuppetMaster puppet = t.GetComponentInParent<PuppetMaster>();
            if (puppet != null && !IsAncestor(puppet.transform, transform)
                && (puppet.targetRoot == null || !IsAncestor(puppet.transform, puppet.targetRoot)))
            {
                m_Puppet = puppet;
                puppet.holds++;
            }
        }

        public void ReleaseGrab()
        {
            if (m_Puppet != null)
                m_Puppet.holds--;
            m_Puppet = null;
            m_Grabbed = null;
            m_GrabbedObject = null;
        }

        void LateUpdate()
        {
            if (m_Grabbed == null)
            {
                if (m_GrabbedObject != null || m_Puppet != null)
                    ReleaseGrab();
                return;
            }
            Vector3 delta = transform.TransformPoint(m_LocalPoint) - m_Grabbed.position;
            Transform mover = m_Puppet != null ? m_Puppet.transform : m_Grabbed;
            mover.position += delta;
            Rigidbody body = m_Grabbed.GetComponent<Rigidbody>();
            if (body != null)
                body.velocity = Vector3.zero;
        }

        static bool IsAncestor(Transform ancestor, Transform t)
        {
            for (Transform p = t; p != null; p = p.parent)
                if (p == ancestor)
                    return true;
            return false;
        }
    }
}
