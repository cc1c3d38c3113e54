/*
 * Builds a ribbon mesh of skid marks that trails a source transform. Each time the source moves
 * farther than the vertex spacing, LateUpdate writes a left/right vertex pair into a fixed ring
 * buffer, rebuilds the quad index list for the live window and uploads it to a mesh made in Awake
 * and destroyed in OnDestroy. Once the ring is full, each new segment pushes out the oldest one.
 * Turning Emitting off, or calling Reset, starts a new strip that is not joined to the old one.
 */
using UnityEngine;

namespace Game.Behaviours
{
	public class SkidMarkBehaviour : MonoBehaviour
	{
		[SerializeField]
		private float _width = 0.4f;
		[SerializeField]
		private float _vertexSpacing = 0.5f;
		[SerializeField]
		private float _maxDistance = 100f;
		[SerializeField]
		private float _tilevPerUnit = 1.0F;
		[SerializeField]
		private Transform _source;
		[SerializeField]
		private Vector3 _localOffset;

		private bool _emitting = true;
		private MeshRenderer _renderer;
		private MeshFilter _meshFilter;
		private Mesh _mesh;
		private Vector2[] _mapping;
		private Vector3[] _vertices;
		private int[] _indices;
		private bool[] _skips;

		/// <summary>
		/// Number of quads the ring can hold; the buffers hold one more vertex pair than this. With
		/// the defaults, 100 / 0.5 gives 200 quads and 201 pairs (402 vertices).
		/// </summary>
		private int _segmentCountMax;
		/// <summary>
		/// Slot that the next vertex pair is written to.
		/// </summary>
		private int _currentSegmentIndex;
		/// <summary>
		/// Oldest slot still joined into the drawn quads.
		/// </summary>
		private int _currentSegmentIndexStart;
		private Vector3 _lastPosAdded;
		/// <summary>
		/// When set, the next pair begins a new strip, and no quad joins it to the previous pair.
		/// </summary>
		private bool _isFirst;

		/// <summary>
		/// Distance travelled along the strip. It drives the V texture coordinate, and Reset does
		/// not clear it.
		/// </summary>
		private float _currentDistance;

		public bool Emitting
		{
			get { return _emitting; }
			set
			{
				// Stopping emission arms a new strip and records the current position, so after
				// re-enabling, the spacing is measured from where emission stopped.
				if (!value)
				{
					_isFirst = true;
					_lastPosAdded = _source == null ? transform.position : _source.position;
				}
				_emitting = value;
			}
		}

		private void Awake()
		{
			// The cast truncates, so 100 / 0.3 = 333.3 gives 333 quads.
			_segmentCountMax = (int)(_maxDistance / _vertexSpacing);
			_currentSegmentIndex = 0;
			_currentSegmentIndexStart = 0;

			_mesh = new Mesh();
			_mapping = new Vector2[(_segmentCountMax + 1) * 2];
			_vertices = new Vector3[(_segmentCountMax + 1) * 2];
			_indices = null;
			_skips = new bool[_segmentCountMax + 1];
			_isFirst = true;

			_meshFilter = gameObject.GetComponent<MeshFilter>();
			_renderer = gameObject.GetComponent<MeshRenderer>();
			_meshFilter.sharedMesh = _mesh;
		}

		private void OnDestroy()
		{
			Destroy(_mesh);
		}

		private void Update()
		{

		}

		private void LateUpdate()
		{
			if (!_emitting || _source == null)
				return;

			float dist = Vector3.Distance(_lastPosAdded, _source.position);
			if (dist > _vertexSpacing)
			{
				// The last term is localOffset rotated and scaled into world space by the source,
				// so it moves both edges together. The points lie half the width either side of it
				// along the source's right axis.
				Vector3 leftPoint = _source.position - _source.right * _width * 0.5f + (_source.TransformPoint(_localOffset) - _source.position);
				Vector3 rightPoint = _source.position + _source.right * _width * 0.5f + (_source.TransformPoint(_localOffset) - _source.position);


				// Stored in this object's local space because the mesh is drawn with this
				// transform.
				_vertices[_currentSegmentIndex * 2] = gameObject.transform.InverseTransformPoint(leftPoint);
				_vertices[_currentSegmentIndex * 2 + 1] = gameObject.transform.InverseTransformPoint(rightPoint);

				_mapping[_currentSegmentIndex * 2].x = 0f;
				// U is 0 on the left edge and 1 on the right, and V grows with distance. For
				// example, with a tile length of 1, a pair 7.5 units along the strip gets V = 7.5.
				_mapping[_currentSegmentIndex * 2].y = _currentDistance / _tilevPerUnit;
				_mapping[_currentSegmentIndex * 2 + 1].x = 1f;
				_mapping[_currentSegmentIndex * 2 + 1].y = _currentDistance / _tilevPerUnit;

				if (_isFirst)
				{
					_isFirst = false;
					// The first pair of a strip is flagged so the quad from the previous slot to
					// it is skipped, which leaves a gap between strips.
					_skips[LoopedSegmentPos(_currentSegmentIndex)] = true;
				}
				else
				{
					_skips[LoopedSegmentPos(_currentSegmentIndex)] = false;
					// Quads to draw are the slots from the oldest to the current one, or the whole
					// ring once it has wrapped. Start 0 and current 5 give 5 quads; after a wrap
					// (current 0, start 1) the defaults give 200.
					int count = (_currentSegmentIndex > _currentSegmentIndexStart) ? _currentSegmentIndex - _currentSegmentIndexStart : _segmentCountMax;
					_indices = new int[count * 4];
					for (int i = 0; i < count; i++)
					{
						// A skipped quad leaves its four indices at zero, so it collapses onto
						// vertex 0 and covers no area.
						if (_skips[LoopedSegmentPos(_currentSegmentIndexStart + i + 1)])
							continue;
						// Each quad joins pair k+1 to pair k, wrapping through LoopedSegmentPos.
						// After a wrap, start 1 with i = 199 joins slot 0 to slot 200.
						_indices[i * 4] = LoopedSegmentPos(_currentSegmentIndexStart + i + 1) * 2;
						_indices[i * 4 + 1] = LoopedSegmentPos(_currentSegmentIndexStart + i + 1) * 2 + 1;
						_indices[i * 4 + 2] = LoopedSegmentPos(_currentSegmentIndexStart + i) * 2 + 1;
						_indices[i * 4 + 3] = LoopedSegmentPos(_currentSegmentIndexStart + i) * 2;
					}

					_mesh.vertices = _vertices;
					_mesh.uv = _mapping;
					_mesh.SetIndices(_indices, MeshTopology.Quads, 0);
					_mesh.RecalculateBounds();
				}

				_currentSegmentIndex++;
				// Passing the last slot wraps writing to slot 0 and moves the oldest drawn slot to
				// 1, so the slot about to be overwritten drops out of the window.
				if (_currentSegmentIndex > _segmentCountMax)
				{
					_currentSegmentIndex = 0;
					_currentSegmentIndexStart = 1;
				}
				else
				{
					// Once a full ring of quads has been built, each further pair also advances
					// the start, so the window keeps a constant size.
					if ((_indices != null) && (_indices.Length == _segmentCountMax * 4))
					{
						_currentSegmentIndexStart++;
					}
				}

				_lastPosAdded = _source.position;
				_currentDistance += dist;
			}
		}

		public void LinkTo(Transform transform, Vector3 localOffset)
		{
			_source = transform;
			_localOffset = localOffset;
		}

		/// <summary>
		/// Clears the drawn indices and starts a new strip. Vertices, the travelled distance and
		/// the last added position are kept. The null check covers calls made before Awake has
		/// created the mesh, such as Unity invoking a method with this name in the editor.
		/// </summary>
		public void Reset()
		{
			if (_mesh != null)
			{
				_indices = new int[0];
				_mesh.SetIndices(_indices, MeshTopology.Quads, 0);
				_mesh.RecalculateBounds();
			}
			_currentSegmentIndex = 0;
			_currentSegmentIndexStart = 0;
			_isFirst = true;
		}

		/// <summary>
		/// Wraps a non-negative slot number into the ring; with 200 quads, 201 maps to 0.
		/// </summary>
		private int LoopedSegmentPos(int pos)
		{
			if (pos < 0)
			{
				return (_segmentCountMax + pos) % (_segmentCountMax + 1);
			}
			return pos % (_segmentCountMax + 1);
		}
	}
}
