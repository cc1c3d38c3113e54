/*
 * Positions the race camera each frame through UpdateCamera, using a view mode chosen by the link
 * and start methods: behind the car with smoothing and noise, a side take that slides forward, a
 * fixed point looking at the car, or a pass-by travelling along a line. Shake, a drift push and
 * drift noise are layered on top of the view's pose. Most link methods set _car and _view before
 * calling Reset, so Reset snaps the camera to DesiredCameraPos and DesiredCameraRot for the new
 * view. While time scale is 1, the camera's pose relative to the car is recorded. Otherwise, the
 * behind and side views are pinned to that recorded pose.
 */
using TaldeNor.Audio;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using TaldeNor.Instancing;
using UnityEngine;
using TaldeNor.Utils;

namespace Game.Behaviours
{
    public class RaceCameraBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Camera _camera;

        public Camera Camera { get { return _camera; } }

        private CarBehaviour _car;

        /// <summary>
        /// Holds the smoothed position that the behind view's SmoothDamp carries between frames,
        /// and the fixed position for FixedLookAtCar.
        /// </summary>
        private Vector3 _cameraPos;
        /// <summary>
        /// Velocities owned by SmoothDamp and SmoothDampAngle; Reset zeroes them.
        /// </summary>
        private Vector3 _cameraDampVelocity;
        private float _cameraAngleDampVelocityX;
        private float _cameraAngleDampVelocityY;
        private float _cameraAngleDampVelocityZ;

        private enum View
        {
            None,
            BehindCar,
            SideCar,
            FixedLookAtCar,
            PassBy
        }
        private View _view;

        /// <summary>
        /// Captured in StartCarPassBy and then only read while the PassBy view is active.
        /// </summary>
        private float _passByCameraSpeed;
        private Vector3 _passByCameraStart;
        private Vector3 _passByCameraDir;
        private Quaternion _passByCameraRot;
        private bool _passByCameraShaken;

        /// <summary>
        /// The flags set direction only; each intensity ramps toward 1 or 0 at 5 per second, so a
        /// full fade takes 0.2 seconds.
        /// </summary>
        private bool _driftEnabled;
        private bool _uberNitroEnabled;
        private float _driftEffectIntensity;
        private float _uberNitroEffectIntensity;

        /// <summary>
        /// Camera pose in the car's local space, reused to pin the camera when time scale is not 1.
        /// </summary>
        Vector3 _cameraPosLocalCar;
        Quaternion _cameraRotLocalCar;
        /// <summary>
        /// Offsets added at the end of every UpdateCamera; they persist until a view, a shake or
        /// Reset overwrites them.
        /// </summary>
        private Vector3 _camShakePosAdd;
        private Quaternion _camShakeRotAdd;

        private float _shakeTimer;
        private float _shakeFrequency;
        private float _shakeDuration;
        private float _shakeAmplitudePos;
        private float _shakeAmplitudeRot;

        /// <summary>
        /// Seconds since the last Reset; it drives the side-take slide and the pass-by travel.
        /// </summary>
        private float _takeTimer;

        /// <summary>
        /// Advances only at time scale 1, so camera noise freezes during slow motion or pause.
        /// </summary>
        private float _perlinTimer;

        /// <summary>
        /// _car is still null here, so Reset's desired pose is the camera's current transform and
        /// the camera stays put.
        /// </summary>
        void Awake()
        {
            Reset();
            _cameraPos = _camera.transform.position;
            _view = View.None;
            _takeTimer = 0f;
        }

        /// <summary>
        /// Timers use Time.deltaTime, while noise and smoothing use incSeconds.
        /// </summary>
        public void UpdateCamera(float incSeconds, RaceManager.RaceState userRaceState)
        {
            _takeTimer += Time.deltaTime;
            _shakeTimer -= Time.deltaTime;
            // At 60 fps each frame adds or removes about 0.083, reaching 1 from 0 in about 12
            // frames.
            _driftEffectIntensity = Mathf.Clamp01(_driftEffectIntensity + 5f * Time.deltaTime * (_driftEnabled ? 1f : -1f));
            _uberNitroEffectIntensity = Mathf.Clamp01(_uberNitroEffectIntensity + 5f * Time.deltaTime * (_uberNitroEnabled ? 1f : -1f));
            if (Mathf.Approximately(Time.timeScale, 1))
            {
                _perlinTimer = _perlinTimer + incSeconds;
            }

            if (_car != null)
            {
                // Separate from the chain below, so the None view just parks the camera at the
                // origin.
                if (_view == View.None)
                {
                    _camera.transform.position = Vector3.zero;
                    _camera.transform.rotation = Quaternion.identity;

                }
                if (_view == View.FixedLookAtCar)
                {
                    _camera.transform.position = _cameraPos;
                    _camera.transform.LookAt(_car.transform.position);
                }
                else if (_view == View.SideCar)
                {
                    // Starts 2.5 units to the car's right and 1 unit up, then slides along the
                    // car's forward axis by 1 unit per second of take.
                    _camera.transform.position = DesiredCameraPos + _car.transform.forward * _takeTimer * 1f;
                    _camera.transform.LookAt(_car.transform.position);

                    _camShakePosAdd = TaldeNor.Utils.Math.Perlin3(_perlinTimer, 0.01f, 40, .04f);
                }
                else if (_view == View.BehindCar)
                {
                    Vector3 position = DesiredCameraPos;
                    Vector3 angOffset = Vector3.zero;

                    // Idle wobble is scaled by 1 − drift intensity, so a full drift removes it.
                    // angOffset stays zero.
                    Vector3 posAdd = TaldeNor.Utils.Math.Perlin3(_perlinTimer, 2f, 0.15f, .04f);
                    posAdd *= 1 - _driftEffectIntensity;

                    angOffset *= 1 - _driftEffectIntensity;

                    // Noise is applied at full weight sideways and 0.3 on the up and forward axes.
                    position += _car.transform.right * posAdd.x * 1f + _car.transform.up * posAdd.y * .3f + _car.transform.forward * posAdd.z * 0.3f;

                    // Smooths from the stored position, not the shaken one, so shake and the drift
                    // push never feed back into the smoothing.
                    _camera.transform.position = Vector3.SmoothDamp(_cameraPos, position, ref _cameraDampVelocity, .1f, float.PositiveInfinity, incSeconds);
                    _cameraPos = _camera.transform.position;

                    Vector3 angles = _camera.transform.rotation.eulerAngles;
                    Vector3 targetAngles = DesiredCameraRot.eulerAngles;
                    // Roll follows 0.3 × the drift angle (20° of drift gives 6° of roll) and
                    // settles more slowly (0.6 s) than pitch and yaw (0.2 s).
                    targetAngles.z = _car.DriftAngle * .3f;
                    targetAngles += angOffset;
                    angles.x = Mathf.SmoothDampAngle(angles.x, targetAngles.x, ref _cameraAngleDampVelocityX, 0.2f, float.PositiveInfinity, incSeconds);
                    angles.y = Mathf.SmoothDampAngle(angles.y, targetAngles.y, ref _cameraAngleDampVelocityY, 0.2f, float.PositiveInfinity, incSeconds);
                    angles.z = Mathf.SmoothDampAngle(angles.z, targetAngles.z, ref _cameraAngleDampVelocityZ, 0.6f, float.PositiveInfinity, incSeconds);
                    _camera.transform.rotation = Quaternion.Euler(angles);

                    // Applied after _cameraPos is stored, so this forward push of up to 1 unit
                    // along Camera01 lasts for one frame only.
                    if (_driftEffectIntensity > 0f)
                    {
                        _camera.transform.position += _car.Camera01.forward * 1f * _driftEffectIntensity;
                        _camShakePosAdd = TaldeNor.Utils.Math.Perlin3(_perlinTimer, _driftEffectIntensity * .05f, 40, .04f);
                        _camShakeRotAdd = Quaternion.Euler(TaldeNor.Utils.Math.Perlin3(_perlinTimer, _driftEffectIntensity * .4f, 40, 2f));
                    }

                }
                else if (_view == View.PassBy)
                {
                    // GetSide is true when the car lies on the camera's facing side; the flag
                    // makes the shake and sound fire once per pass-by.
                    Plane viewPlane = new Plane(_camera.transform.forward, _camera.transform.position);
                    if (viewPlane.GetSide(_car.transform.position) && !_passByCameraShaken)
                    {
                        Shake(5f, 0.6f, 0.15f, 10f);
                        _passByCameraShaken = true;

                        Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioStartPassBy, false, 1f, 0f);
                    }

                    // The camera moves in a straight line from the start point at the given speed,
                    // with its rotation frozen.
                    _camera.transform.position = _passByCameraStart + _passByCameraDir * _passByCameraSpeed * _takeTimer;
                    _camera.transform.rotation = _passByCameraRot;
                }
            }

            if (_shakeTimer > 0)
            {
                // Amplitude decays linearly over the shake. For example, with a 0.6 s duration and
                // 0.3 s left, it runs at half strength. While active, it replaces any view noise.
                float factor = _shakeTimer / _shakeDuration;
                _camShakePosAdd = TaldeNor.Utils.Math.Perlin3(_perlinTimer, _shakeAmplitudePos * factor, _shakeFrequency, 0);
                _camShakeRotAdd = Quaternion.Euler(TaldeNor.Utils.Math.Perlin3(_perlinTimer, _shakeAmplitudeRot * factor, _shakeFrequency, 2));
            }
            _camera.transform.position += _camShakePosAdd;
            _camera.transform.rotation *= _camShakeRotAdd;


            // While time scale is 1, the camera pose relative to the car is recorded. Otherwise,
            // the behind and side views are forced to the last recorded pose.
            if (_car != null && Mathf.Approximately(Time.timeScale, 1f))
            {
                _cameraPosLocalCar = _car.transform.InverseTransformPoint(_camera.transform.position);
                _cameraRotLocalCar = Quaternion.Inverse(_car.transform.rotation) * _camera.transform.rotation;
            }
            else
            {
                if (_view == View.BehindCar || _view == View.SideCar)
                {
                    _camera.transform.position = _car.transform.TransformPoint(_cameraPosLocalCar);
                    _camera.transform.rotation = _car.transform.rotation * _cameraRotLocalCar;
                }
            }
        }

        /// <summary>
        /// When reset is false, the damp velocities, timers, shake and drift state carry over.
        /// </summary>
        public void LinkToCarBehind(CarBehaviour car, bool reset)
        {
            _car = car;
            _cameraPos = DesiredCameraPos;
            _view = View.BehindCar;
            if (reset)
                Reset();
        }

        public void LinkToCarSideTake(CarBehaviour car, bool reset)
        {
            _car = car;
            _cameraPos = DesiredCameraPos;
            _view = View.SideCar;
            if (reset)
                Reset();
        }

        /// <summary>
        /// pos becomes _cameraPos, which DesiredCameraPos returns for this view, so Reset places
        /// the camera there.
        /// </summary>
        public void FixedLookAtCar(Vector3 pos, CarBehaviour car)
        {
            _car = car;
            _cameraPos = pos;
            _view = View.FixedLookAtCar;
            Reset();
        }

        /// <summary>
        /// The start pose is read before Reset. For PassBy, DesiredCameraPos and DesiredCameraRot
        /// return the current transform, so Reset leaves the camera in place while zeroing
        /// _takeTimer.
        /// </summary>
        public void StartCarPassBy(CarBehaviour car, Vector3 direction, float speed)
        {
            _car = car;
            _passByCameraSpeed = speed;
            _passByCameraDir = direction;
            _passByCameraStart = _camera.transform.position;
            _passByCameraRot = Camera.transform.rotation;
            _passByCameraShaken = false;
            _view = View.PassBy;
            Reset();
        }

        /// <summary>
        /// Restarts any running shake, and the amplitudes fade linearly to zero over the duration.
        /// </summary>
        public void Shake(float frequency, float duration, float amplitudePos, float amplitudeRot)
        {
            _shakeFrequency = frequency;
            _shakeDuration = duration;
            _shakeAmplitudePos = amplitudePos;
            _shakeAmplitudeRot = amplitudeRot;
            _shakeTimer = duration;
        }

        public void StartDriftEffect()
        {
            _driftEnabled = true;
        }

        public void EndDriftEffect()
        {
            _driftEnabled = false;
        }

        public void SetUberNitroMode(bool enabled)
        {
            _uberNitroEnabled = enabled;
        }

        void Reset()
        {
            _cameraDampVelocity = Vector3.zero;
            _cameraAngleDampVelocityX = 0;
            _cameraAngleDampVelocityY = 0;
            _cameraAngleDampVelocityZ = 0;
            _shakeTimer = -1f;
            _takeTimer = 0f;
            _perlinTimer = 0f;
            _driftEnabled = false;
            _uberNitroEnabled = false;
            _driftEffectIntensity = 0f;
            _uberNitroEffectIntensity = 0f;
            // Snaps to the desired pose and syncs _cameraPos, so smoothing starts from here with
            // zero velocity.
            _camera.transform.position = DesiredCameraPos;
            _cameraPos = _camera.transform.position;
            _camera.transform.rotation = DesiredCameraRot;
            _camShakePosAdd = Vector3.zero;
            _camShakeRotAdd = Quaternion.identity;
        }

        /// <summary>
        /// Falls back to the current position when there is no car or the view is None or PassBy.
        /// </summary>
        Vector3 DesiredCameraPos
        {
            get
            {
                if (_car != null)
                {
                    if (_view == View.FixedLookAtCar)
                        return _cameraPos;
                    else if (_view == View.SideCar)
                        return _car.transform.position + _car.transform.right * 2.5f + _car.transform.up * 1f;
                    else if (_view == View.BehindCar)
                        return _car.transform.TransformPoint(_car.Camera01.localPosition) + _car.Camera01.transform.forward * 2f + _car.Camera01.transform.up;
                }
                return _camera.transform.position;
            }
        }

        Quaternion DesiredCameraRot
        {
            get
            {
                if (_car != null)
                {
                    if (_view == View.FixedLookAtCar || _view == View.SideCar)
                    {
                        // Computes a look-at rotation by turning the camera temporarily and
                        // restoring it, so reading this property leaves the transform unchanged.
                        Quaternion rotation = _camera.transform.rotation;
                        _camera.transform.LookAt(_car.transform.position);
                        Quaternion newRotation = _camera.transform.rotation;
                        _camera.transform.rotation = rotation;
                        return newRotation;
                    }
                    if (_view == View.BehindCar)
                        return _car.transform.rotation * _car.Camera01.localRotation;
                }
                return _camera.transform.rotation;
            }
        }
    }
}
