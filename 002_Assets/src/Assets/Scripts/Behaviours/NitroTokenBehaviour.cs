/*
 * Drives a track token and its two guide arrows. Awake caches the token and arrow meshes and
 * builds white colour buffers. Hit disables the collider and dims the token, and unless
 * consumeMode is set, Revive restores it three seconds later. While the token is live and
 * _useProximity is on, NotifyCarDistance runs a latched approach animation: the arrows shrink
 * toward their rest spots and fade in as the car nears, and the token brightens. Once the car
 * passes, the token shows the skipped material until it is well behind.
 */
using System.Collections.Generic;
using UnityEngine;

using Game.Managers;
using TaldeNor.Audio;
using TaldeNor.Instancing;
using TaldeNor.UI;
using TaldeNor.DesignPatterns;

namespace Game.Behaviours
{
	public class NitroTokenBehaviour : MonoBehaviour
	{
		[SerializeField]
		private bool _useProximity;
		[SerializeField]
		private float _arrowOffsetFar;
		[SerializeField]
		private MeshRenderer _meshRenderer;
		[SerializeField]
		private Material _materialSkipped;
		[SerializeField]
		private GameObject _arrowLeft;
		[SerializeField]
		private GameObject _arrowRight;

		#region FIELDS
		/// <summary>
		/// Rest positions of the arrows; the spread animation offsets from these.
		/// </summary>
		private Vector3 _posArrowLeft;
		private Vector3 _posArrowRight;
		private Mesh _meshToken;
		private Mesh _meshGuideLeft;
		private Mesh _meshGuideRight;
		private Color32[] _colorsToken;
		private Color32[] _colorsGuideLeft;
		private Color32[] _colorsGuideRight;
		private Material _materialNormal;
		/// <summary>
		/// Latched start distance of the arrow animation; -1 while unlatched.
		/// </summary>
		private float _carDistanceArrowsFar;
		private Collider _collider;
		#endregion
		
		#region PROPERTIES
		public int Index
		{
			get;
			set;
		}
		public float TrackPos
		{
			get;
			set;
		}
		public MeshRenderer Renderer
		{
			get { return _meshRenderer; }
		}
		public Material Material
		{
			// The normal material is always remembered but applied only when the token isn't
			// showing the skipped look; NotifyCarDistance or Revive switches to it later.
			set
			{
				_materialNormal = value;
				if (Renderer.sharedMaterial != _materialSkipped)
				{
					Renderer.sharedMaterial = value;	
				}
			}
		}
		public Material MaterialTapGuide
		{
			set
			{
				_arrowLeft.GetComponent<Renderer>().sharedMaterial = value;
				_arrowRight.GetComponent<Renderer>().sharedMaterial = value;
			}
		}
		/// <summary>
		/// True while the collider is enabled, which Start and Revive set and Hit clears.
		/// </summary>
		public bool Pressed
		{
			get
			{
				return _collider.enabled;
			}
		}
		#endregion

		#region UNITY
		private void Awake()
		{
			_collider = gameObject.GetComponent<MeshCollider>();
			_posArrowLeft = _arrowLeft.transform.localPosition;
			_posArrowRight = _arrowRight.transform.localPosition;
			// MeshFilter.mesh gives per-object copies, so colour changes affect only this token
			// and its arrows.
			_meshToken = gameObject.GetComponent<MeshFilter>().mesh;
			_meshGuideLeft = _arrowLeft.GetComponent<MeshFilter>().mesh;
			_meshGuideRight = _arrowRight.GetComponent<MeshFilter>().mesh;
			// Both arrow buffers take the left arrow's vertex count.
			List<Color32> allWhiteColor = new List<Color32>();
			for (int i = 0; i < _meshToken.vertexCount; i++)
			{
				allWhiteColor.Add(new Color32(255, 255, 255, 255));
			}
			_colorsToken = allWhiteColor.ToArray();
			allWhiteColor.Clear();
			for (int i = 0; i < _meshGuideLeft.vertexCount; i++)
			{
				allWhiteColor.Add(new Color32(255, 255, 255, 255));
			}
			_colorsGuideLeft = allWhiteColor.ToArray();
			_colorsGuideRight = allWhiteColor.ToArray();
			// Whatever material the renderer starts with counts as the normal one.
			_materialNormal = _meshRenderer.sharedMaterial;
			_carDistanceArrowsFar = -1f;
		}
		
		private void Start()
		{
			_collider.enabled = true;
			_arrowLeft.SetActive(false);
			_arrowRight.SetActive(false);
			// Full alpha at half brightness is the resting look; the approach raises brightness
			// toward full.
			SetTokenColors(1f, 0.5f);
		}
		#endregion

		public void Hit(Vector3 position, CarBehaviour car, bool consumeMode)
		{
			// A disabled collider marks the token as taken: NotifyCarDistance ignores it and
			// Pressed reads false until Revive.
			_collider.enabled = false;
			SetTokenColors(0.5f, 0.5f);
			_arrowLeft.SetActive(false);
			_arrowRight.SetActive(false);
			
			if (!consumeMode)
			{
				// Invoke finds Revive by name, so renaming that method breaks the timer.
				Invoke("Revive", 3f);
			}
		}

		public void Revive()
		{
			_collider.enabled = true;
			SetTokenColors(1f, 0.5f);
			gameObject.SetActive(true);
			_arrowLeft.SetActive(false);
			_arrowRight.SetActive(false);
			Renderer.sharedMaterial = _materialNormal;
			// Clearing the latch makes the next approach measure its range again.
			_carDistanceArrowsFar = -1f;
		}
		
		#region METHODS
		public void NotifyCarDistance(float distance, float speed, float threshold)
		{
			// Nothing happens when proximity is off, the object is inactive or the token is
			// already hit.
			if (!_useProximity || !gameObject.activeSelf || !_collider.enabled)
			{
				return;
			}

			if (_carDistanceArrowsFar < 0f)
			{
				float tSpeedLockStart = Mathf.InverseLerp(
					                        DocumentManager.GlobalParameters.NitroLockOnMinSpeed,
					                        DocumentManager.GlobalParameters.NitroLockOnMaxSpeed, speed);
				float distanceLockStart = Mathf.Lerp(
					DocumentManager.GlobalParameters.NitroLockOnMinDistance,
					DocumentManager.GlobalParameters.NitroLockOnMaxDistance, tSpeedLockStart);

				if (distance <= distanceLockStart)
				{
					_carDistanceArrowsFar = distanceLockStart;
				}
			}
			
			// Half the configured token size plus threshold; within this distance either side, the
			// arrows stay at rest.
			float distanceLockEnd = DocumentManager.GlobalParameters.PatternNitroTokenSize * 0.5f + threshold;
			
			if (distance > _carDistanceArrowsFar)
			{
				_arrowLeft.SetActive(false);
				_arrowRight.SetActive(false);
			}
			else if (distance > distanceLockEnd)
			{
				_arrowLeft.SetActive(true);
				_arrowRight.SetActive(true);
				Renderer.sharedMaterial = _materialNormal;
				// 1 at the latched distance and 0 at the lock-end edge; for example, a range of
				// 30, an edge of 5 and distance 17.5 give 0.5.
				float t = (distance - distanceLockEnd) / (_carDistanceArrowsFar - distanceLockEnd);
				SetArrowNormalizedDistance(t);
				SetArrowsColors(Mathf.InverseLerp(1f, 0.9f, t), 0.4f + 0.6f * Mathf.InverseLerp(0.1f, 0.05f, t));
				// The token brightens from half to full as t goes from 0.1 to 0.05.
				SetTokenColors(1f, 0.5f + 0.5f * Mathf.InverseLerp(0.1f, 0.05f, t));
			}
			else if (distance > -distanceLockEnd)
			{
				_arrowLeft.SetActive(true);
				_arrowRight.SetActive(true);
				SetArrowNormalizedDistance(0f);
			}
			else if (distance > -6f)
			{
				_arrowLeft.SetActive(false);
				_arrowRight.SetActive(false);
				Renderer.sharedMaterial = _materialSkipped;
			}
			else
			{
				_arrowLeft.SetActive(false);
				_arrowRight.SetActive(false);
				Renderer.sharedMaterial = _materialNormal;
				_carDistanceArrowsFar = -1f;
			}
		}
		#endregion

		#region HELPERS
		private void SetArrowNormalizedDistance(float t)
		{
			// Arrows move apart along local x by _arrowOffsetFar × t and scale from 1 to 2, so at
			// t = 0 they sit at their rest size and place.
			_arrowLeft.transform.localPosition = _posArrowLeft - Vector3.right * _arrowOffsetFar * t;
			_arrowRight.transform.localPosition = _posArrowRight + Vector3.right * _arrowOffsetFar * t;

			float destScale = Mathf.Lerp(1f, 2f, t);
			Vector3 vScale = new Vector3(destScale, destScale, destScale);
			_arrowLeft.transform.localScale = vScale;
			_arrowRight.transform.localScale = vScale;
		}

		private void SetArrowsColors(float tAlfa, float tValue)
		{
			byte alfaValue = (byte)(tAlfa * 255);
			byte valueValue = (byte)(tValue * 255);
			Color32 newColor = new Color32(valueValue, valueValue, valueValue, alfaValue);
			for (int i = 0; i < _colorsGuideLeft.Length; i++)
			{
				_colorsGuideLeft[i] = newColor;
				_colorsGuideRight[i] = newColor;
			}
			_meshGuideLeft.colors32 = _colorsGuideLeft;
			_meshGuideRight.colors32 = _colorsGuideRight;
		}

		private void SetTokenColors(float tAlfa, float tValue)
		{
			byte alfaValue = (byte)(tAlfa * 255);
			byte valueValue = (byte)(tValue * 255);
			Color32 newColor = new Color32(valueValue, valueValue, valueValue, alfaValue);
			for (int i = 0; i < _colorsToken.Length; i++)
			{
				_colorsToken[i] = newColor;
			}
			_meshToken.colors32 = _colorsToken;
		}
		#endregion
	}
}
