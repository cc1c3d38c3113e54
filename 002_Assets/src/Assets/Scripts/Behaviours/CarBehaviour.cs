using System.Collections.Generic;
using UnityEngine;

using TaldeNor.DesignPatterns;
using TaldeNor.Instancing;
using TaldeNor.UI;

namespace Game.Behaviours
{
	/// <summary>
	/// A car of the race and of the menus' showroom (the prefab "Cars/ClassId"): its speed with the drift and
	/// uber-nitro boosts, its drift angle and fish-tail, its pose on the track and its visual effects.
	/// The hierarchy is root -> drift pivot -> chassis (the body), with the wheels and the points under them.
	/// </summary>
	public class CarBehaviour : MonoBehaviour
	{
		[SerializeField]
		private Transform _pointFront;
		[SerializeField]
		private Transform _camera01;
		[SerializeField]
		private Transform _driftPivot;
		[SerializeField]
		private Transform _chassis;
		[SerializeField]
		private Transform _wheelFrontLeft;
		[SerializeField]
		private Transform _wheelFrontRight;
		[SerializeField]
		private Transform _wheelRearLeft;
		[SerializeField]
		private Transform _wheelRearRight;
		[SerializeField]
		private float _wheelRadius = 0.35f;
		[SerializeField]
		private float _chassisForceDegrees = 5f;
		[SerializeField]
		private GameObject[] _brakeLights;
		[SerializeField]
		private ParticleSystem[] _patternLaneNitroParticles;
		[SerializeField]
		private ParticleSystem[] _patternLaneUberNitroParticles;
		[SerializeField]
		private Sprite _thumbnail;

		#region FIELDS
		private float _speedKmh;
		private float _steeringDegrees;
		private bool _skidVisualFXEnabled;
		private bool _brakeLightsEnabled;
		private bool _patternLaneNitroParticlesEnabled;
		private bool _patternLaneUberNitroParticlesEnabled;

		private float _fishTailTimer;
		private float _fishTailDuration;
		private float _fishTailStartAngle;
		private float _fishTailAmplitude;
		private float _fishTailFrequency;

		private Quaternion _outOfControlRotation = Quaternion.identity;
		private float _chassisTilt;
		private float _chassisRoll;
		private float _chassisReleaseSeconds;

		private float _skidAngleThreshold;
		private List<ParticleSystem> _skidParticles = new List<ParticleSystem>();
		private List<SkidMarkBehaviour> _skidMarks = new List<SkidMarkBehaviour>();
		#endregion

		#region PROPERTIES
		public float SpeedKmh
		{
			get { return _speedKmh + BoostDriftKmh + BoostUberNitroKmh; }
			set { _speedKmh = value; }
		}
		public float SpeedKmhNoBoost
		{
			get { return _speedKmh; }
		}
		public float BoostDriftKmh { get; set; }
		public float BoostUberNitroKmh { get; set; }
		public float DriftAngle { get; set; }
		public float DriftAngleNoise { get; set; }
		public bool HasFishTailActive
		{
			get { return _fishTailTimer < _fishTailDuration; }
		}
		public float FishTailAngle
		{
			get
			{
				float t = Mathf.Clamp01(_fishTailTimer / _fishTailDuration);
				float angle = _fishTailStartAngle * (1f - t) * Mathf.Cos(2f * Mathf.PI * _fishTailFrequency * _fishTailTimer);
				return Mathf.Clamp(angle, -_fishTailAmplitude, _fishTailAmplitude);
			}
		}
		public bool SkidVisualFXEnabled
		{
			get { return _skidVisualFXEnabled; }
			set
			{
				_skidVisualFXEnabled = value;
				UpdateSkidVisualFX();
			}
		}
		public bool BrakeLightsEnabled
		{
			get { return _brakeLightsEnabled; }
			set
			{
				_brakeLightsEnabled = value;
				for (int i = 0; i < _brakeLights.Length; i++)
				{
					_brakeLights[i].SetActive(value);
				}
			}
		}
		public bool PatternLaneNitroParticlesEnabled
		{
			get { return _patternLaneNitroParticlesEnabled; }
			set
			{
				_patternLaneNitroParticlesEnabled = value;
				EnableParticles(_patternLaneNitroParticles, value);
			}
		}
		public bool PatternLaneUberNitroParticlesEnabled
		{
			get { return _patternLaneUberNitroParticlesEnabled; }
			set
			{
				_patternLaneUberNitroParticlesEnabled = value;
				EnableParticles(_patternLaneUberNitroParticles, value);
			}
		}
		public float WheelsAngleFrontLeft { get; set; }
		public float WheelsAngleFrontRight { get; set; }
		public float WheelsAngleRearLeft { get; set; }
		public float WheelsAngleRearRight { get; set; }
		public Transform PointFront
		{
			get { return _pointFront; }
		}
		public Transform Camera01
		{
			get { return _camera01; }
		}
		public Transform DriftPivot
		{
			get { return _driftPivot; }
		}
		public Sprite Thumbnail
		{
			get { return _thumbnail; }
		}
		#endregion

		private void FixedUpdate()
		{
			if (HasFishTailActive)
			{
				_fishTailTimer += Time.deltaTime;
			}
		}

		private void Update()
		{
			if (_chassisReleaseSeconds > 0f)
			{
				float t = Mathf.Clamp01(Time.deltaTime / _chassisReleaseSeconds);
				_chassisReleaseSeconds = Mathf.Max(0f, _chassisReleaseSeconds - Time.deltaTime);
				ApplyChassisForces(Mathf.Lerp(_chassisTilt, 0f, t), Mathf.Lerp(_chassisRoll, 0f, t));
			}

			UpdateWheels();
		}

		#region SPEED
		public void ModifySpeed(float deltaKmh)
		{
			_speedKmh = Mathf.Max(0f, _speedKmh + deltaKmh);
		}

		public void ClampSpeed(float maxKmh)
		{
			_speedKmh = Mathf.Min(_speedKmh, maxKmh);
		}
		#endregion

		#region DRIFT
		/// <summary>
		/// Damped oscillation of the drift angle when leaving a turn: from the start angle to 0 in the given seconds,
		/// swinging at the given frequency (faster with the speed) and never wider than the amplitude.
		/// </summary>
		public void StartDriftFishTail(float seconds, float startAngle, float amplitude, float speedKmh, float frequency)
		{
			_fishTailTimer = 0f;
			_fishTailDuration = seconds;
			_fishTailStartAngle = startAngle;
			_fishTailAmplitude = Mathf.Abs(amplitude);
			_fishTailFrequency = frequency * Mathf.Max(speedKmh, 0f) / 100f;
		}

		public void InterruptDriftFishTail()
		{
			_fishTailDuration = 0f;
			_fishTailTimer = 0f;
		}
		#endregion

		#region POSE
		/// <summary>
		/// Places the car on the track: the drift turns the pivot, the spin-out the chassis, and the wheels roll.
		/// </summary>
		public void MoveTo(Vector3 position, Quaternion rotation, Quaternion driftRotation, Quaternion outOfControlRotation, float incMeters)
		{
			transform.position = position;
			transform.rotation = rotation;
			_driftPivot.localRotation = driftRotation;
			_outOfControlRotation = Quaternion.Inverse(driftRotation) * outOfControlRotation;
			ApplyChassisForces(_chassisTilt, _chassisRoll);
			SpinWheels(incMeters, 1f, 1f);
		}

		/// <summary>
		/// Body pitch (tilt, braking dive) and roll (drift) of the chassis.
		/// </summary>
		public void SetChassisForces(float tilt, float roll)
		{
			_chassisReleaseSeconds = 0f;
			ApplyChassisForces(tilt, roll);
		}

		/// <summary>
		/// Eases the chassis back to rest in the given seconds.
		/// </summary>
		public void ReleaseChassisForces(float seconds)
		{
			_chassisReleaseSeconds = seconds;
			if (seconds <= 0f)
			{
				ApplyChassisForces(0f, 0f);
			}
		}

		public void SetWheelSteeringDegrees(float degrees)
		{
			_steeringDegrees = degrees;
		}

		/// <summary>
		/// Turns the wheels by the distance travelled, times a factor for the front and for the rear wheels.
		/// </summary>
		public void SpinWheels(float meters, float frontFactor, float rearFactor)
		{
			float degrees = meters / (2f * Mathf.PI * _wheelRadius) * 360f;
			WheelsAngleFrontLeft = Mathf.Repeat(WheelsAngleFrontLeft + degrees * frontFactor, 360f);
			WheelsAngleFrontRight = Mathf.Repeat(WheelsAngleFrontRight + degrees * frontFactor, 360f);
			WheelsAngleRearLeft = Mathf.Repeat(WheelsAngleRearLeft + degrees * rearFactor, 360f);
			WheelsAngleRearRight = Mathf.Repeat(WheelsAngleRearRight + degrees * rearFactor, 360f);
			UpdateWheels();
		}

		private void ApplyChassisForces(float tilt, float roll)
		{
			_chassisTilt = tilt;
			_chassisRoll = roll;
			_chassis.localRotation = _outOfControlRotation * Quaternion.Euler(tilt * _chassisForceDegrees, 0f, roll * _chassisForceDegrees);
		}

		private void UpdateWheels()
		{
			_wheelFrontLeft.localRotation = Quaternion.Euler(WheelsAngleFrontLeft, _steeringDegrees, 0f);
			_wheelFrontRight.localRotation = Quaternion.Euler(WheelsAngleFrontRight, _steeringDegrees, 0f);
			_wheelRearLeft.localRotation = Quaternion.Euler(WheelsAngleRearLeft, 0f, 0f);
			_wheelRearRight.localRotation = Quaternion.Euler(WheelsAngleRearRight, 0f, 0f);
		}
		#endregion

		#region EFFECTS
		/// <summary>
		/// Creates the tyre smoke and the skid marks of the rear wheels, in the screen's scene. The marks are left
		/// while the skid effects are on and the drift is at least the threshold angle.
		/// </summary>
		public void EnableSkidVisualFX(ScreenController screenController, string prefabSkidParticles, string prefabSkidMark, float skidAngleThreshold)
		{
			_skidAngleThreshold = skidAngleThreshold;
			if (_skidMarks.Count > 0 || _skidParticles.Count > 0)
			{
				return;
			}

			Transform[] wheels = { _wheelRearLeft, _wheelRearRight };
			for (int i = 0; i < wheels.Length; i++)
			{
				if (!string.IsNullOrEmpty(prefabSkidParticles))
				{
					GameObject particles = Singleton<InstanceManager>.Instance.Instantiate(screenController.gameObject, null, prefabSkidParticles, true);
					if (particles != null)
					{
						particles.transform.SetParent(wheels[i], false);
						_skidParticles.Add(particles.GetComponent<ParticleSystem>());
					}
				}
				if (!string.IsNullOrEmpty(prefabSkidMark))
				{
					GameObject skidMark = Singleton<InstanceManager>.Instance.Instantiate(screenController.gameObject, null, prefabSkidMark, true);
					if (skidMark != null)
					{
						SkidMarkBehaviour skidMarkBehaviour = skidMark.GetComponent<SkidMarkBehaviour>();
						skidMarkBehaviour.LinkTo(wheels[i], Vector3.down * _wheelRadius);
						_skidMarks.Add(skidMarkBehaviour);
					}
				}
			}
			UpdateSkidVisualFX();
		}

		/// <summary>
		/// Back to the start of a race: speed, boosts, drift, lights, effects and skid marks.
		/// </summary>
		public void Reset()
		{
			_speedKmh = 0f;
			BoostDriftKmh = 0f;
			BoostUberNitroKmh = 0f;
			DriftAngle = 0f;
			DriftAngleNoise = 0f;
			InterruptDriftFishTail();
			_outOfControlRotation = Quaternion.identity;
			SetChassisForces(0f, 0f);
			SetWheelSteeringDegrees(0f);
			BrakeLightsEnabled = false;
			PatternLaneNitroParticlesEnabled = false;
			PatternLaneUberNitroParticlesEnabled = false;
			SkidVisualFXEnabled = false;
			for (int i = 0; i < _skidMarks.Count; i++)
			{
				_skidMarks[i].Reset();
			}
		}

		private void LateUpdate()
		{
			UpdateSkidVisualFX();
		}

		private void UpdateSkidVisualFX()
		{
			EnableParticles(_skidParticles, _skidVisualFXEnabled);
			bool marks = _skidVisualFXEnabled && Mathf.Abs(DriftAngle) >= _skidAngleThreshold;
			for (int i = 0; i < _skidMarks.Count; i++)
			{
				if (_skidMarks[i].Emitting != marks)
				{
					_skidMarks[i].Emitting = marks;
				}
			}
		}

		private static void EnableParticles(IList<ParticleSystem> particles, bool enable)
		{
			for (int i = 0; i < particles.Count; i++)
			{
				if (particles[i] == null)
				{
					continue;
				}
				ParticleSystem.EmissionModule emission = particles[i].emission;
				emission.enabled = enable;
				if (enable && !particles[i].isPlaying)
				{
					particles[i].Play();
				}
				else if (!enable && particles[i].isPlaying)
				{
					particles[i].Stop();
				}
			}
		}
		#endregion
	}
}
