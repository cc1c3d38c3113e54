/*
 * Builds and animates a flat guide strip that covers one half of a lane. CreateNew instantiates
 * the prefab, places it halfway between the first and last vertex pairs of the given lane span,
 * parents it to the pattern and generates its mesh in the strip's local space. A caller feeds
 * NotifyCarDistance the car's signed distance to the strip. The first time the car comes within a
 * speed-dependent range, that range is latched. From then on the strip slides in, shrinks, fades
 * in and brightens as the distance shrinks, and the latch resets only once the car is far past.
 */
using System.Collections.Generic;
using UnityEngine;

using TaldeNor.Instancing;
using TaldeNor.UI;
using TaldeNor.DesignPatterns;
using Game.Managers;

namespace Game.Behaviours
{
	public class DriftLaneLockBehaviour : MonoBehaviour
	{
		[SerializeField]
		private float _arrowOffsetFar;
		[SerializeField]
		private float _thickness;

		#region FIELDS
		/// <summary>
		/// Side of the lane the mesh was built on; it picks the slide direction in
		/// SetNormalizedDistance.
		/// </summary>
		private bool _isLeft;
		/// <summary>
		/// Latched start distance of the approach animation; -1 while unlatched.
		/// </summary>
		private float _carDistanceArrowsFar;
		private MeshRenderer _meshRenderer;
		private Vector3 _position;
		/// <summary>
		/// Per-vertex colour buffer reused by SetColors.
		/// </summary>
		private Color32[] _colors;
		private Mesh _mesh;
		#endregion
		
		#region PROPERTIES
		public Material MaterialTapGuide
		{
			set
			{
				GetComponent<Renderer>().sharedMaterial = value;
			}
		}
		public float TrackPos
		{
			get;
			set;
		}
		#endregion
		
		/// <summary>
		/// laneVertices holds lane edges as consecutive pairs from laneVertexIndexStart onward, in
		/// pattern space. vertexSpacing only spreads the v texture coordinate along the strip.
		/// </summary>
		public static DriftLaneLockBehaviour CreateNew(ScreenController screenController, PatternBehaviour pattern, string prefab, float trackPos, 
		                                              Quaternion rot, List<Vector3> laneVertices, int laneVertexIndexStart, float vertexSpacing, bool isLeftSide)
		{
			DriftLaneLockBehaviour driftLaneLock = Singleton<InstanceManager>.Instance.Instantiate(screenController.gameObject, null, prefab, false)
		                                                                                    .GetComponent<DriftLaneLockBehaviour>();

			driftLaneLock.TrackPos = trackPos;
			// Centre of the first pair and centre of the last pair; the strip sits halfway between
			// them.
			Vector3 p1 = (pattern.transform.TransformPoint(laneVertices[laneVertexIndexStart]) 
			              + pattern.transform.TransformPoint(laneVertices[laneVertexIndexStart + 1])) * 0.5f;
			Vector3 p2 = (pattern.transform.TransformPoint(laneVertices[laneVertices.Count - 1]) 
			              + pattern.transform.TransformPoint(laneVertices[laneVertices.Count - 2])) * 0.5f;
			driftLaneLock.transform.position = (p1 + p2) * 0.5f;
			driftLaneLock.transform.rotation = rot;
			// Position and rotation are set before the mesh is built, because the vertices are
			// later converted into this transform's local space.
			driftLaneLock.transform.parent = pattern.transform;
			MeshFilter meshFilter = driftLaneLock.GetComponent<MeshFilter>();
			MeshRenderer meshRenderer = driftLaneLock.GetComponent<MeshRenderer>();

			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<int> triangles = new List<int>();

			driftLaneLock._mesh = new Mesh();
			// One row of two vertices per pair; an odd leftover vertex is ignored.
			int steps = (laneVertices.Count - laneVertexIndexStart) / 2;
			for (int i = 0; i < steps; i++)
			{
				Vector3 p0 = pattern.transform.TransformPoint(laneVertices[laneVertexIndexStart + i * 2]);
				Vector3 p1s = pattern.transform.TransformPoint(laneVertices[laneVertexIndexStart + i * 2 + 1]);
				Vector3 normal = (p1s - p0).normalized;
				// v of this row runs from thickness/(spacing·(steps−1)+thickness) at the first
				// pair to 1 at the last. For example, spacing 1, thickness 0.5 and 5 steps give
				// 0.11, 0.33, 0.56, 0.78, 1.
				float tCork = (vertexSpacing * i + driftLaneLock._thickness) / (vertexSpacing * (steps - 1) + driftLaneLock._thickness);

				if (isLeftSide)
				{
					// The first pair also gets a cap row pushed back by thickness along forward at
					// v = 0, so every iteration has a previous row to join.
					if (vertices.Count == 0)
					{
						Vector3 v0 = driftLaneLock.transform.forward * driftLaneLock._thickness;
						vertices.Add(p0 - normal * driftLaneLock._thickness - v0);
						vertices.Add((p0 + p1s) * 0.5f - v0);

						uvs.Add(new Vector2(0f, 0f));
						uvs.Add(new Vector2(0.5f, 0f));
					}
					// The left strip spans from the first point, pushed outward by thickness, to
					// the lane centre; u runs 0 to 0.5.
					vertices.Add(p0 - normal * driftLaneLock._thickness);
					vertices.Add((p0 + p1s) * 0.5f);

					uvs.Add(new Vector2(0f, tCork));
					uvs.Add(new Vector2(0.5f, tCork));
				}
				else
				{
					if (vertices.Count == 0)
					{
						Vector3 v0 = driftLaneLock.transform.forward * driftLaneLock._thickness;
						vertices.Add((p0 + p1s) * 0.5f - v0);
						vertices.Add(p1s + normal * driftLaneLock._thickness - v0);

						uvs.Add(new Vector2(0.5f, 0f));
						uvs.Add(new Vector2(1f, 0f));
					}

					// The right strip mirrors it, from the centre to the second point pushed
					// outward; u runs 0.5 to 1.
					vertices.Add((p0 + p1s) * 0.5f);
					vertices.Add(p1s + normal * driftLaneLock._thickness);

					uvs.Add(new Vector2(0.5f, tCork));
					uvs.Add(new Vector2(1f, tCork));
				}

				// Two triangles join the previous row (Count−4, Count−3) to the new one (Count−2,
				// Count−1).
				triangles.Add(vertices.Count - 2);
				triangles.Add(vertices.Count - 3);
				triangles.Add(vertices.Count - 4);

				triangles.Add(vertices.Count - 2);
				triangles.Add(vertices.Count - 1);
				triangles.Add(vertices.Count - 3);
			}

			driftLaneLock._colors = new Color32[vertices.Count];
			for (int i = 0; i < vertices.Count; i++)
			{
				// Vertices were built in world space; converting them makes the mesh follow the
				// strip's transform.
				vertices[i] = driftLaneLock.transform.InverseTransformPoint(vertices[i]);
				driftLaneLock._colors[i] = new Color32(255, 255, 255, 255);
			}
			driftLaneLock._mesh.vertices = vertices.ToArray();
			driftLaneLock._mesh.uv = uvs.ToArray();
			driftLaneLock._mesh.triangles = triangles.ToArray();
			driftLaneLock._mesh.colors32 = driftLaneLock._colors;
			meshFilter.sharedMesh = driftLaneLock._mesh;
			driftLaneLock._isLeft = isLeftSide;
			// Rest position that the slide animation offsets from.
			driftLaneLock._position= driftLaneLock.transform.localPosition;

			return driftLaneLock;
		}

		#region METHODS
		/// <summary>
		/// distance is the car's signed distance to the strip, with negative values treated as past
		/// it. threshold widens the zone where the strip stays at rest.
		/// </summary>
		public void NotifyCarDistance(float distance, float speed, float threshold)
		{
			if (_carDistanceArrowsFar < 0f)
			{
				// Speed picks the latch range. With lock-on speeds 10–30 and distances 20–40,
				// speed 20 gives t = 0.5 and a 30-unit range. InverseLerp clamps speeds outside
				// that band.
				float tSpeedLockStart = Mathf.InverseLerp(
					DocumentManager.GlobalParameters.NitroLockOnMinSpeed,
					DocumentManager.GlobalParameters.NitroLockOnMaxSpeed, speed);
				float distanceLockStart = Mathf.Lerp(
					DocumentManager.GlobalParameters.NitroLockOnMinDistance,
					DocumentManager.GlobalParameters.NitroLockOnMaxDistance, tSpeedLockStart);
				// The range latches only once the car is inside it, so later speed changes don't
				// move the start point.
				if (distance <= distanceLockStart)
				{
					_carDistanceArrowsFar = distanceLockStart;
				}
			}
			
			float distanceLockEnd = DocumentManager.GlobalParameters.PatternNitroTokenSize * 0.5f + threshold;
			if (distance > _carDistanceArrowsFar)
			{
				_meshRenderer.enabled = false;
			}
			else if (distance > distanceLockEnd)
			{
				_meshRenderer.enabled = true;
				// 1 at the latched distance and 0 at the lock-end edge.
				float t = (distance - distanceLockEnd) / (_carDistanceArrowsFar - distanceLockEnd);
				SetNormalizedDistance(t);
				// Alpha fades in from 0 at t = 1 to full by t = 0.9. Brightness holds at 0.4 until
				// t = 0.1, then rises to 1 by t = 0.05.
				SetColors(Mathf.InverseLerp(1f, 0.9f, t), 0.4f + 0.6f * Mathf.InverseLerp(0.1f, 0.05f, t));
			}
			else if (distance > -distanceLockEnd)
			{
				_meshRenderer.enabled = true;
				SetNormalizedDistance(0f);
			}
			else if (distance > -20f)
			{
				_meshRenderer.enabled = false;
			}
			else
			{
				_meshRenderer.enabled = false;
				_carDistanceArrowsFar = -1f;
			}
		}
		#endregion
		
		#region HELPERS
		private void Awake()
		{
			_carDistanceArrowsFar = -1f;
			_meshRenderer = GetComponent<MeshRenderer>();
		}

		/// <summary>
		/// t = 1 pushes the strip outward to its own side and back by _arrowOffsetFar and doubles
		/// its size; t = 0 restores the rest pose.
		/// </summary>
		private void SetNormalizedDistance(float t)
		{
			if(!_isLeft)
				transform.localPosition = _position + transform.right * _arrowOffsetFar * t - transform.forward * _arrowOffsetFar * t;
			else
				transform.localPosition = _position - transform.right * _arrowOffsetFar * t - transform.forward * _arrowOffsetFar * t;

			float scaleFactor = Mathf.Lerp(1f, 2f, t);
			Vector3 localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
			transform.localScale = localScale;
		}

		/// <summary>
		/// Writes one colour to every vertex, then reassigns the array, because that assignment is
		/// what updates the mesh. Callers pass values already within 0–1.
		/// </summary>
		private void SetColors(float tAlfa, float tValue)
		{
			byte alfaValue = (byte)(tAlfa * 255);
			byte valueValue = (byte)(tValue * 255);
			Color32 newColor = new Color32(valueValue, valueValue, valueValue, alfaValue);
			for (int i = 0; i < _colors.Length; i++)
			{
				_colors[i] = newColor;
			}
			_mesh.colors32 = _colors;
		}
		#endregion
	}
}
