/*
 * Describes one turn of the track as a set of box colliders, with reference speeds and drift
 * angles for normal and slow driving, all exposed read-only. The box colliders are an entry, an
 * exit, and lists of no-drift and slow zones. Each query reports whether a world point falls in
 * the matching box, or in any box of a list, and delegates the containment test to
 * Math.PointInsideBox.
 */
using TaldeNor.DesignPatterns;
using TaldeNor.Utils;
using UnityEngine;

namespace Game.Behaviours
{
    public class TurnBehaviour : MonoBehaviour
    {
        [SerializeField]
        private BoxCollider _begin;
        [SerializeField]
        private BoxCollider _end;
        [SerializeField]
        private BoxCollider[] _noDriftZones;
        [SerializeField]
        private BoxCollider[] _slowZones;

        [SerializeField]
        private float _referenceSpeedKmh;
        [SerializeField]
        private float _slowReferenceSpeedKmh;
        [SerializeField]
        private float _referenceDriftAngle;
        [SerializeField]
        private float _slowReferenceDriftAngle;
        
        public BoxCollider Begin { get { return _begin; } }
        public BoxCollider End { get { return _end; } }
        public float ReferenceSpeedKmh { get { return _referenceSpeedKmh; } }
        public float SlowReferenceSpeedKmh { get { return _slowReferenceSpeedKmh; } }
        public float ReferenceDriftAngle { get { return _referenceDriftAngle; } }
        public float SlowReferenceDriftAngle { get { return _slowReferenceDriftAngle; } }

        public bool IsPointInsideStart(Vector3 point)
        {
            return TaldeNor.Utils.Math.PointInsideBox(point, _begin);
        }

        public bool IsPointInsideExit(Vector3 point)
        {
            return TaldeNor.Utils.Math.PointInsideBox(point, _end);
        }

        /// <summary>
        /// Returns true as soon as any zone contains the point. A null or empty list means there is
        /// no zone, so the result is false.
        /// </summary>
        public bool IsPointInsideNoDriftZone(Vector3 point)
        {
            if (_noDriftZones == null)
                return false;

            for (int i = 0; i < _noDriftZones.Length; ++i)
            {
                if (TaldeNor.Utils.Math.PointInsideBox(point, _noDriftZones[i])) return true;
            }

            return false;
        }

        /// <summary>
        /// Follows the same rule as the no-drift check: the first containing box gives true, and a
        /// null or empty list gives false.
        /// </summary>
        public bool IsPointInsideSlowZone(Vector3 point)
        {
            if (_slowZones == null)
                return false;

            for (int i = 0; i < _slowZones.Length; ++i)
            {
                if (TaldeNor.Utils.Math.PointInsideBox(point, _slowZones[i])) return true;
            }

            return false;
        }
    }

}
