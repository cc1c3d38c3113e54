/*
 * Samples a circuit's first spline to turn track distances into world positions, orientations and
 * bend direction, and tests car positions against turn boxes. Track positions are distances along
 * the spline, and methods divide them by the spline length to get the normalized 0–1 parameter
 * that evaluation takes. The full EvaluateSplineNormalized does the work, and both the
 * three-argument overload and IsCarAtTurnBeginDistance route through it. Reverse circuits flip the
 * parameter and the look-ahead sign, and loop circuits wrap parameters instead of clamping them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using TaldeNor.Audio;
using TaldeNor.DesignPatterns;
using TaldeNor.Instancing;
using TaldeNor.UI;

using Game.Behaviours;
using Game.Managers;

namespace Game.Behaviours
{
	public class CircuitBehaviour : MonoBehaviour 
	{
		[SerializeField]
		private string _name;
		[SerializeField]
		private RaceCameraBehaviour _camera;
		[SerializeField]
		private MegaShapeArc _shape;
		[SerializeField]
		private bool _isReverse;
		[SerializeField]
		private bool _isLoop;
		[SerializeField]
		private float _splineStartPercentage;
		[SerializeField]
		private float _splineFinishPercentage;
		[SerializeField]
		private TurnBehaviour[] _turns;

		#region FIELDS
		/// <summary>
		/// Negative means not yet measured; Length fills it on first read.
		/// </summary>
		private float _length = -1f;
		#endregion

		#region PROPERTIES
		public string Name
		{
			get { return _name; }
		}
		public RaceCameraBehaviour CircuitCamera
		{
			get { return _camera; }
		}
		public MegaShapeArc Shape
		{
			get { return _shape; }
		}
		public bool IsReverse
		{
			get { return _isReverse; }
		}
		public bool IsLoop
		{
			get { return _isLoop; }
		}
		public float Length
		{
			get
			{
				// The spline is measured once with 10000 samples and the result is kept for later
				// reads.
				if (_length < 0f)
				{
					_length = _shape.splines[0].CalcLength(10000);
				}
				return _length;
			}
		}
		public float SplineStartPercentage
		{
			get { return _splineStartPercentage; }
		}
		public float SplineFinishPercentage
		{
			get { return _splineFinishPercentage; }
		}
		public float TrackStartPos
		{
			// The percentage runs 0–100, so 0.01 turns it into a fraction: 25 on a 1000-unit
			// spline gives 250.
			get { return _splineStartPercentage * 0.01f * _length; }
		}
		public float TrackFinishPos
		{
			get { return _splineFinishPercentage * 0.01f * _length; }
		}
		public TurnBehaviour[] Turns
		{
			get { return _turns; }
		}
		#endregion

		/// <summary>
		/// Samples ten points from carTrackPos + distance back down to carTrackPos (tCork runs 1,
		/// 0.89, … 0). Each point is lifted 0.5 above the spline, and the method returns true at
		/// the first one inside the turn's Begin box. turnIndex must index _turns.
		/// </summary>
		public bool IsCarAtTurnBeginDistance(float carTrackPos, float distance, int turnIndex)
		{
			// determine if we are near turn by displaced boxes
			const int SubBoxCount = 10;
			for (int i = 0; i < SubBoxCount; i++)
			{
				float tCork = 1f - (float)i / (SubBoxCount - 1);
				Vector3 point = EvaluateSplineNormalized(
					(carTrackPos + distance * tCork) / _length, 0f, 0f);

				if (TaldeNor.Utils.Math.PointInsideBox(point + Vector3.up * 0.5f, _turns[turnIndex].Begin))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Compares against the fraction of the spline length, so t is normalized: with length
		/// 1000, trackPos 600 passes t = 0.5.
		/// </summary>
		public bool HasTrackPosSurpassed(float trackPos, float t)
		{
			return trackPos / _length >= t;
		}

		#region CURVE
		/// <summary>
		/// t is normalized. directionDistance lengthens the look-ahead used for the bend test, and
		/// the offsets move the result across and above the spline. direction comes out as 1 or -1
		/// for the two bend sides, and as 0 when the chords are collinear.
		/// </summary>
		public void EvaluateSplineNormalized(float t, float directionDistance, float rightOffset, float upOffset, out Vector3 position, out Quaternion rotation, out float direction)
		{
			if (_isLoop)
			{
				t = Mathf.Repeat(t, 1f);
			}
			int mintangent = 0;
			float tangent = 0f;
			// Look-ahead in track units (1 + directionDistance), with its sign flipped on reverse
			// circuits so it points the way of travel.
			float directionT = (1f + directionDistance) * ReverseFactor;
			float directionTMin = 1f * ReverseFactor;
			// Reverse circuits read the spline from its end; from here on t is the raw spline
			// parameter.
			t = Mathf.Clamp01(ReverseFactor < 0f ? 1f - t : t);
			// Dividing by length turns unit offsets into parameter steps. On a 1000-unit spline, t
			// = 0.5 with directionDistance 0 gives t0 = t_1 = 0.501, or 0.499 on a reverse
			// circuit.
			float t0 = t + directionT / _length;
			float t_1 = t + directionTMin / _length;
			if (_isLoop)
			{
				t0 = Mathf.Repeat(t0, 1f);
				t_1 = Mathf.Repeat(t_1, 1f);
			}
			Vector3 direct = Vector3.forward;
			Vector3 pos = _shape.splines[0].Interpolate(t, true, ref mintangent, ref tangent);
			pos = _shape.transform.TransformPoint(pos);
			float turnDirection = 0f;
			// Near an end of a non-loop spline the look-ahead leaves [0,1], so points are taken
			// behind t instead and the vectors are flipped to keep the same sense.
			if (t0 >= 1f || t0 <= 0f)
			{
				float t_2 = t - directionT / _length;
				float t_1Minimum = t - directionTMin / _length;
				Vector3 j0 = _shape.splines[0].Interpolate(t_2, true, ref mintangent);
				Vector3 j_1 = _shape.splines[0].Interpolate(t_1Minimum, true, ref mintangent);
				Vector3 j0Alt = _shape.splines[0].Interpolate((t_2 + t) * 0.5f, true, ref mintangent);
				j0 = _shape.transform.TransformPoint(j0);
				j_1 = _shape.transform.TransformPoint(j_1);
				j0Alt = _shape.transform.TransformPoint(j0Alt);
				direct = (pos - j_1).normalized;
				turnDirection = Vector3.Cross(pos - j0, j0Alt - j0).y;
			}
			else
			{
				Vector3 j0 = _shape.splines[0].Interpolate(t0, true, ref mintangent);
				Vector3 j_1 = _shape.splines[0].Interpolate(t_1, true, ref mintangent);
				Vector3 j0Alt = _shape.splines[0].Interpolate((t0 + t) * 0.5f, true, ref mintangent);
				j0 = _shape.transform.TransformPoint(j0);
				j_1 = _shape.transform.TransformPoint(j_1);
				j0Alt = _shape.transform.TransformPoint(j0Alt);
				direct = (j_1 - pos).normalized;
				// The y of the cross product of the chord to the far point and the chord to the
				// halfway point shows which side the curve bends to.
				turnDirection = Vector3.Cross(j0 - pos, j0Alt - pos).y;
			}
			// Builds a frame around the travel direction. planeNormal is horizontal and
			// perpendicular to it, rolled by the tangent angle Interpolate returned, and
			// planeNormalUp completes the frame. rightOffset moves along planeNormal and upOffset
			// along planeNormalUp.
			Vector3 planeNormal = Vector3.Cross(direct, Vector3.up);
			Quaternion rotationDirect = Quaternion.AngleAxis(tangent, direct);
			planeNormal = rotationDirect * planeNormal;
			Vector3 planeNormalUp = Vector3.Cross(planeNormal, direct);

			position = pos + planeNormal * rightOffset + planeNormalUp * upOffset;
			rotation = Quaternion.LookRotation(direct, planeNormalUp);

			// A near-zero cross product counts as straight.
			if (Mathf.Approximately(turnDirection, 0f))
			{
				direction = 0f;
			}
			else
			{
				direction = turnDirection < 0f ? 1f : -1f;
			}
		}

		public Vector3 EvaluateSplineNormalized(float t, float rightOffset, float upOffset)
		{
			Vector3 position;
			Quaternion rotation;
			float direction;

			EvaluateSplineNormalized(t, 0f, rightOffset, upOffset, out position, out rotation, out direction);
			return position;
		}

		/// <summary>
		/// 1 on normal circuits and -1 on reverse ones; it scales the look-ahead offsets.
		/// </summary>
		private float ReverseFactor
		{
			get { return _isReverse ? -1f : 1f; }
		}
		#endregion
	}
}
