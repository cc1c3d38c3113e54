/*
 * Drives the 3D menu backdrop: a rotating car platform, a camera that moves between preset angles,
 * slide-in UI panels, and a 2D background that can cross-fade over the 3D scene. Load instantiates
 * one car per car class, and the public Show, Switch and Move methods then set timers, start
 * positions and flags. Update advances each timer every frame and snaps objects to their final
 * pose when a timer runs out. A timer value of -1 means idle, and Update only animates while a
 * timer is above zero. Cars for the player, the switch target and the versus opponent share
 * _carBehaviours, except when the player's class is also the opponent's class.
 */
using System.Collections.Generic;
using Game.Behaviours;
using Game.Documents;
using Game.Managers;
using TaldeNor.DesignPatterns;
using TaldeNor.Instancing;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.UI
{
	public class MenuBackground3DScreenView : ScreenView
	{
		/// <summary>
		/// Serialized entry for one race difficulty, pairing a localization key with the sprite
		/// drawn behind the difficulty text.
		/// </summary>
		[System.Serializable]
		private class Difficulty
		{
			public string Name;

			public Sprite SpriteBackground;
		}

		[SerializeField]
		private Camera _camera;

		/// <summary>
		/// Camera poses indexed by casting a CameraAngle value to int, so their order must match
		/// that enum.
		/// </summary>
		[SerializeField]
		private Transform[] _cameraAngles;

		[SerializeField]
		private GameObject _background2D;

		[SerializeField]
		private Image _imageBackgroundMiddlePanel;

		[SerializeField]
		private CanvasGroup _canvasGroupBackGround2D;

		[SerializeField]
		private ControlInput _panelDrag;

		[SerializeField]
		private Image _imagePanelCarName;

		[SerializeField]
		private Text _textPanelCarName;

		[SerializeField]
		private CarBarsPanel _carBarsPanel;

		[SerializeField]
		private Image _imagePanelCarBars;

		[SerializeField]
		private Image _imageVS;

		[SerializeField]
		private Graphic _panelCar1;

		[SerializeField]
		private Graphic _panelCar2;

		[SerializeField]
		private CarBarsPanel _barsPanelCar1;

		[SerializeField]
		private CarBarsPanel _barsPanelCar2;

		[SerializeField]
		private Image _imageRaceInfo;

		[SerializeField]
		private GameObject _objectRaceInfoBox;

		[SerializeField]
		private Text _textTournamentRaceNumber;

		[SerializeField]
		private Image _imageDifficultyBackground;

		[SerializeField]
		private Text _textDifficulty;

		/// <summary>
		/// Spot where the selected car rests on the platform; switch and drive transitions are
		/// offsets from it.
		/// </summary>
		[SerializeField]
		private Transform _carInstancePosition;

		/// <summary>
		/// Resting spot for the versus opponent car, approached from the opposite direction to the
		/// player's car.
		/// </summary>
		[SerializeField]
		private Transform _carInstancePositionVS;

		[SerializeField]
		private Transform _carPlatformRoot;

		[SerializeField]
		private GameObject _carPlatformMeshesRoot;

		/// <summary>
		/// Indexed directly by the current race's Difficulty value, so it needs one entry per
		/// possible value, in order.
		/// </summary>
		[SerializeField]
		private List<Difficulty> _difficulties;

		/// <summary>
		/// Sideways distance between the outgoing and incoming car during a car switch.
		/// </summary>
		[SerializeField]
		private float _carSwitchDistance = 15f;

		/// <summary>
		/// Distance a car travels along the forward axis when it drives in or out for the versus
		/// view.
		/// </summary>
		[SerializeField]
		private float _carVersusDistance = 50f;

		/// <summary>
		/// Target pose for the camera transition; Update reads it every frame until the timer ends.
		/// </summary>
		private MenuBackground3DScreenController.CameraAngle _currentCameraAngle;

		/// <summary>
		/// Parallel to _carInstances: the same index refers to the same car class in both lists.
		/// </summary>
		private List<CarBehaviour> _carBehaviours;

		private List<CarInstance> _carInstances;

		private bool _showingCarNamePanel;

		private CarBehaviour _currentCar;

		/// <summary>
		/// Incoming car while a switch runs; it is non-null only between SwitchCar and the end of
		/// the switch timer.
		/// </summary>
		private CarBehaviour _switchCar;

		/// <summary>
		/// Opponent car in the versus view, either shared from _carBehaviours or a separate
		/// instance of the player's class.
		/// </summary>
		private CarBehaviour _currentCarVS;

		/// <summary>
		/// Rotation captured in Start; camera switches that reset the platform return it here.
		/// </summary>
		private Quaternion _initialCarPlatformRotation;

		private Vector3 _positionPanelCarName;

		private Vector3 _positionPanelCarBars;

		private Vector3 _positionPanelCarModels;

		private Vector3 _positionTextCarModel;

		private Vector3 _posVS;

		private Vector3 _posPanelCar1;

		private Vector3 _posPanelCar2;

		private Vector3 _posRaceInfo;

		/// <summary>
		/// Seconds left in the 0.6 s camera move; negative when idle.
		/// </summary>
		private float _cameraSwitchTransitionTimer;

		private Vector3 _cameraSwitchPosFrom;

		private Quaternion _cameraSwitchRotFrom;

		private Quaternion _carPlatformRotFrom;

		private bool _resetCarPlatform;

		private float _carSwitchTransitionTimer;

		/// <summary>
		/// When true, the outgoing car slides left and the incoming one comes from the right;
		/// otherwise the reverse.
		/// </summary>
		private bool _switchForward;

		private float _carVSTransitionTimer;

		private bool _carVSTransitionIn;

		private float _carTransitionTimer;

		private bool _carTransitionIn;

		/// <summary>
		/// Automatic platform spin in degrees per second; drag input replaces it with the last
		/// release speed.
		/// </summary>
		private float _rotationSpeed;

		private float _rotationSpeedRelease;

		private float _background2DShowTimer;

		/// <summary>
		/// Total fade length, kept so Update can turn the remaining time into an alpha fraction.
		/// </summary>
		private float _background2DShowDuration;

		private bool _background2DShow;

		/// <summary>
		/// Read-only wrappers over the lists built by Load; before Load runs the lists are null and
		/// these throw.
		/// </summary>
		public IList<CarBehaviour> CarBehaviours => _carBehaviours.AsReadOnly();

		public IList<CarInstance> CarInstances => _carInstances.AsReadOnly();

		public Camera CameraCarAnd2D => _camera;

		/// <summary>
		/// Captures the authored UI positions as home positions for later tweens, then puts every
		/// panel in its initial state.
		/// </summary>
		private void Start()
		{
			_initialCarPlatformRotation = _carPlatformRoot.transform.rotation;
			_rotationSpeed = 3f;
			// Removing each handler before adding it keeps every drag handler attached only once.
			_panelDrag.OnBeginDragEvent -= OnDragPanelBeginDrag;
			_panelDrag.OnBeginDragEvent += OnDragPanelBeginDrag;
			_panelDrag.OnDragEvent -= OnDragPanelDrag;
			_panelDrag.OnDragEvent += OnDragPanelDrag;
			_panelDrag.OnEndDragEvent -= OnDragPanelEndDrag;
			_panelDrag.OnEndDragEvent += OnDragPanelEndDrag;
			_positionPanelCarName = _imagePanelCarName.rectTransform.anchoredPosition;
			_positionPanelCarBars = _imagePanelCarBars.rectTransform.anchoredPosition;
			// -1 marks the car switch, versus and drive timers as idle, so Update skips them.
			_carSwitchTransitionTimer = -1f;
			_carVSTransitionTimer = -1f;
			_carTransitionTimer = -1f;
			_posVS = _imageVS.rectTransform.anchoredPosition;
			_posPanelCar1 = _panelCar1.rectTransform.anchoredPosition;
			_posPanelCar2 = _panelCar2.rectTransform.anchoredPosition;
			_posRaceInfo = _imageRaceInfo.rectTransform.anchoredPosition;
			ShowBackGround2D(show: false, showMiddlePanel: false);
			// _showingCarNamePanel starts false, so this call always animates the name panel in.
			ShowCarNamePanel(show: true, useTransition: true);
			ShowCarBarsPanel(show: false, useTransition: false);
			ShowCarVersusPanels(show: false, useTransition: false);
		}

		/// <summary>
		/// Advances, in fixed order, the platform spin, car switch, player drive, versus drive,
		/// camera move and 2D fade. Several can run in the same frame.
		/// </summary>
		private void Update()
		{
			Vector3 eulerAngles = _carPlatformRoot.rotation.eulerAngles;
			// Spin by speed times frame time; at 3 degrees per second and 60 fps that is 0.05
			// degrees per frame.
			eulerAngles.y += _rotationSpeed * Time.deltaTime;
			_carPlatformRoot.rotation = Quaternion.Euler(eulerAngles);
			if (_carSwitchTransitionTimer > 0f)
			{
				_carSwitchTransitionTimer -= Time.deltaTime;
				// Once the switch ends, the new car snaps to the rest spot, is parented to the
				// platform so it spins, and the old car is hidden.
				if (_carSwitchTransitionTimer < 0f)
				{
					_switchCar.transform.position = _carInstancePosition.position;
					_switchCar.transform.rotation = _carInstancePosition.rotation;
					_switchCar.transform.SetParent(_carPlatformRoot);
					_currentCar.gameObject.SetActive(false);
					_currentCar = _switchCar;
					_switchCar = null;
					_carSwitchTransitionTimer = -1f;
				}
				else
				{
					// Normalized progress over 0.2 s with a quadratic ease-out: at 0.1 s left, raw
					// 0.5 becomes 1-0.25 = 0.75.
					float switchProgress = 1f - _carSwitchTransitionTimer / 0.2f;
					switchProgress = 1f - (1f - switchProgress) * (1f - switchProgress);
					// With distance 15 and eased 0.75, the current car sits 11.25 to the right and
					// the incoming car at 11.25-15 = -3.75, so together they slide as a pair.
					Vector3 currentCarOffset = Vector3.right * _carSwitchDistance * switchProgress;
					Vector3 switchCarOffset = currentCarOffset - Vector3.right * _carSwitchDistance;
					if (_switchForward)
					{
						// Forward mirrors the motion: the current car goes to -11.25 and the
						// incoming one to -11.25+15 = 3.75.
						currentCarOffset = -currentCarOffset;
						switchCarOffset = currentCarOffset + Vector3.right * _carSwitchDistance;
					}
					_switchCar.transform.position = _carInstancePosition.position + switchCarOffset;
					_switchCar.transform.rotation = _carInstancePosition.rotation;
					_currentCar.transform.position = _carInstancePosition.position + currentCarOffset;
					_currentCar.transform.rotation = _carInstancePosition.rotation;
				}
			}
			if (_carTransitionTimer > 0f)
			{
				_carTransitionTimer -= Time.deltaTime;
				// Drive finished: a car driving in is set exactly on its spot and its chassis
				// forces are released, and a car driving out is hidden.
				if (_carTransitionTimer < 0f)
				{
					if (_carTransitionIn)
					{
						_currentCar.transform.position = _carInstancePosition.position;
						_currentCar.transform.rotation = _carInstancePosition.rotation;
						_currentCar.ReleaseChassisForces(0.3f);
					}
					else
					{
						_currentCar.gameObject.SetActive(false);
					}
					_carTransitionTimer = -1f;
				}
				else
				{
					// Two-second drive: driving in eases out (quartic) to slow near the spot, and
					// driving out eases in (quadratic) to speed away.
					float carProgress = 1f - _carTransitionTimer / 2f;
					carProgress = ((!_carTransitionIn) ? TweenManager.GetPositionCurve(Vector4.zero, Vector4.one, carProgress, TweenManager.Easing.EaseInQuad).x : TweenManager.GetPositionCurve(Vector4.zero, Vector4.one, carProgress, TweenManager.Easing.EaseOutQuart).x);
					Vector3 carOffset = Vector3.forward * _carVersusDistance * carProgress;
					float previousZ = _currentCar.transform.position.z;
					if (_carTransitionIn)
					{
						// Driving in starts one full _carVersusDistance behind the spot and closes
						// the gap as progress goes to 1. Local space is used because the car is
						// parented to the platform.
						_currentCar.transform.localPosition = _carInstancePosition.localPosition - Vector3.forward * _carVersusDistance + carOffset;
						float chassisForceStart = 0.96f;
						// Only the last 4% of travel loads the chassis. At progress 0.98 the ramp
						// is 0.5, giving 0.5^4*0.8 = 0.05, and it reaches 0.8 at the spot.
						if (carProgress > chassisForceStart)
						{
							float chassisForceProgress = (carProgress - chassisForceStart) / (1f - chassisForceStart);
							_currentCar.SetChassisForces(Mathf.Pow(chassisForceProgress, 4f) * 0.8f, 0f);
						}
					}
					else
					{
						_currentCar.transform.localPosition = _carInstancePosition.localPosition + carOffset;
					}
					// Wheels spin by this frame's change in world z, so their rotation matches the
					// distance driven.
					_currentCar.SpinWheels(previousZ - _currentCar.transform.position.z, 1f, 1f);
				}
			}
			if (_carVSTransitionTimer > 0f)
			{
				_carVSTransitionTimer -= Time.deltaTime;
				if (_carVSTransitionTimer < 0f)
				{
					if (_carVSTransitionIn)
					{
						_currentCarVS.transform.position = _carInstancePositionVS.position;
						_currentCarVS.transform.rotation = _carInstancePositionVS.rotation;
						_currentCarVS.ReleaseChassisForces(0.3f);
					}
					else
					{
						_currentCarVS.gameObject.SetActive(false);
						// Only a versus car created separately for a matching class goes back to
						// InstanceManager; shared cars from _carBehaviours are just hidden.
						if (Singleton<UserManager>.Instance.UserSelectedCarInstance.CarClassId == Singleton<RaceManager>.Instance.CurrentRace.OpponentCar.ClassId)
						{
							Singleton<InstanceManager>.Instance.Release(_currentCarVS.gameObject);
						}
						_currentCarVS = null;
					}
					_carVSTransitionTimer = -1f;
				}
				else
				{
					float versusProgress = 1f - _carVSTransitionTimer / 2f;
					versusProgress = ((!_carVSTransitionIn) ? TweenManager.GetPositionCurve(Vector4.zero, Vector4.one, versusProgress, TweenManager.Easing.EaseInQuad).x : TweenManager.GetPositionCurve(Vector4.zero, Vector4.one, versusProgress, TweenManager.Easing.EaseOutQuart).x);
					// The versus car moves along -forward, the opposite direction to the player's
					// car, and uses world positions.
					Vector3 versusCarOffset = -Vector3.forward * _carVersusDistance * versusProgress;
					float previousVersusZ = _currentCarVS.transform.position.z;
					if (_carVSTransitionIn)
					{
						// Driving in starts _carVersusDistance ahead of the versus spot and comes
						// back toward it.
						_currentCarVS.transform.position = _carInstancePositionVS.position + Vector3.forward * _carVersusDistance + versusCarOffset;
						float versusChassisForceStart = 0.96f;
						if (versusProgress > versusChassisForceStart)
						{
							float versusChassisForceProgress = (versusProgress - versusChassisForceStart) / (1f - versusChassisForceStart);
							_currentCarVS.SetChassisForces(Mathf.Pow(versusChassisForceProgress, 4f) * 0.8f, 0f);
						}
					}
					else
					{
						_currentCarVS.transform.position = _carInstancePositionVS.position + versusCarOffset;
					}
					_currentCarVS.SpinWheels(previousVersusZ - _currentCarVS.transform.position.z, 1f, 1f);
				}
			}
			if (_cameraSwitchTransitionTimer > 0f)
			{
				_cameraSwitchTransitionTimer -= Time.deltaTime;
				// On completion the camera snaps exactly onto the target pose, removing any easing
				// remainder.
				if (_cameraSwitchTransitionTimer < 0f)
				{
					_camera.transform.position = _cameraAngles[(int)_currentCameraAngle].position;
					_camera.transform.rotation = _cameraAngles[(int)_currentCameraAngle].rotation;
					if (_resetCarPlatform)
					{
						_carPlatformRoot.transform.rotation = _initialCarPlatformRotation;
					}
				}
				else
				{
					// 0.6 s move with cubic ease-in-out. Position is lerped and rotation slerped
					// from the pose captured when the switch began.
					float cameraProgress = 1f - _cameraSwitchTransitionTimer / 0.6f;
					cameraProgress = TweenManager.GetPositionCurve(Vector4.zero, Vector4.one, cameraProgress, TweenManager.Easing.EaseInOutCubic).x;
					_camera.transform.position = Vector3.Lerp(_cameraSwitchPosFrom, _cameraAngles[(int)_currentCameraAngle].position, cameraProgress);
					_camera.transform.rotation = Quaternion.Slerp(_cameraSwitchRotFrom, _cameraAngles[(int)_currentCameraAngle].rotation, cameraProgress);
					if (_resetCarPlatform)
					{
						// The platform is brought back to its initial rotation over the same
						// curve, overriding this frame's spin.
						_carPlatformRoot.transform.rotation = Quaternion.Slerp(_carPlatformRotFrom, _initialCarPlatformRotation, cameraProgress);
					}
				}
			}
			if (_background2DShowTimer > 0f)
			{
				_background2DShowTimer -= Time.deltaTime;
				// At the end of a fade-in the 3D meshes are hidden under the opaque 2D layer; at
				// the end of a fade-out the 2D object is disabled.
				if (_background2DShowTimer < 0f)
				{
					if (_background2DShow)
					{
						_carPlatformMeshesRoot.SetActive(value: false);
						_canvasGroupBackGround2D.alpha = 1f;
					}
					else
					{
						_background2D.SetActive(value: false);
						_canvasGroupBackGround2D.alpha = 0f;
					}
				}
				else
				{
					// Remaining fraction of the fade. With a 0.5 s fade and 0.2 s left it is 0.4,
					// so a fade-in shows alpha 0.6 and a fade-out shows 0.4.
					float fadeRemaining = Mathf.Clamp01(_background2DShowTimer / _background2DShowDuration);
					_canvasGroupBackGround2D.alpha = (_background2DShow ? (1f - fadeRemaining) : fadeRemaining);
				}
			}
		}

		/// <summary>
		/// Builds one CarBehaviour and one CarInstance per car class, in DocumentManager order,
		/// keeping both lists index-aligned.
		/// </summary>
		public void Load()
		{
			_carBehaviours = new List<CarBehaviour>();
			_carInstances = new List<CarInstance>();
			_currentCar = null;
			CarBehaviour carBehaviour = null;
			for (int i = 0; i < Singleton<DocumentManager>.Instance.CarClassesList.Count; i++)
			{
				CarClass carClass = Singleton<DocumentManager>.Instance.CarClassesList[i];
				carBehaviour = InstantiateCarBehaviour(carClass.ClassId);
				// Classes the user has not bought get a fresh CarInstance with an empty Guid, so
				// the bars can still show their stats.
				if (!Singleton<UserManager>.Instance.UserBoughtCars.TryGetValue(carClass.ClassId, out var carInstance))
				{
					carInstance = new CarInstance(carClass, System.Guid.Empty);
				}
				_carBehaviours.Add(carBehaviour);
				_carInstances.Add(carInstance);
			}
			// If no class matched the user's model, the last instantiated car becomes current;
			// with no classes at all it stays null.
			if (_currentCar == null)
			{
				_currentCar = carBehaviour;
			}
			_textPanelCarName.text = Singleton<DocumentManager>.Instance.GetCarClass(Singleton<UserManager>.Instance.UserCarModel).DisplayName;
		}

		/// <summary>
		/// Spawns the prefab under "Cars/" plus the class id, names the object after the id so
		/// ShowCarVersus can find it, and places it on the platform.
		/// </summary>
		private CarBehaviour InstantiateCarBehaviour(string carClassId)
		{
			CarBehaviour carBehaviour = Singleton<InstanceManager>.Instance.Instantiate(MenuBackground3DScreenController.ScreenController.gameObject, null, "Cars/" + carClassId, debug: false).GetComponent<CarBehaviour>();
			carBehaviour.name = carClassId;
			// The first car of the user's model becomes current and stays active; every other car
			// starts hidden.
			if (carClassId == Singleton<UserManager>.Instance.UserCarModel && _currentCar == null)
			{
				_currentCar = carBehaviour;
			}
			else
			{
				carBehaviour.gameObject.SetActive(value: false);
			}
			// Race-only effects are turned off for display cars.
			carBehaviour.PatternLaneNitroParticlesEnabled = false;
			carBehaviour.PatternLaneUberNitroParticlesEnabled = false;
			carBehaviour.SkidVisualFXEnabled = false;
			carBehaviour.transform.position = _carInstancePosition.position;
			carBehaviour.transform.rotation = _carInstancePosition.rotation;
			carBehaviour.transform.SetParent(_carPlatformRoot);
			return carBehaviour;
		}

		public void ShowUp()
		{
		}

		/// <summary>
		/// The visibility flag makes repeated calls with the same value do nothing, so an ongoing
		/// tween is not restarted.
		/// </summary>
		public void ShowCarNamePanel(bool show, bool useTransition)
		{
			if (show)
			{
				if (!_showingCarNamePanel)
				{
					_showingCarNamePanel = true;
					Singleton<TweenManager>.Instance.TryStopPositionCurve(_imagePanelCarName);
					if (useTransition)
					{
						// Slides in from 960*0.7 = 672 units left of home over 0.4 s.
						Singleton<TweenManager>.Instance.NewPositionCurve(_imagePanelCarName, _positionPanelCarName - Vector3.right * 960f * 0.7f, _positionPanelCarName, 0.4f, TweenManager.Easing.EaseOutCubic);
					}
					else
					{
						_imagePanelCarName.rectTransform.anchoredPosition = _positionPanelCarName;
					}
				}
			}
			else if (_showingCarNamePanel)
			{
				_showingCarNamePanel = false;
				Singleton<TweenManager>.Instance.TryStopPositionCurve(_imagePanelCarName);
				if (useTransition)
				{
					Singleton<TweenManager>.Instance.NewPositionCurve(_imagePanelCarName, _positionPanelCarName, _positionPanelCarName - Vector3.right * 960f * 0.7f, 0.4f, TweenManager.Easing.EaseOutCubic);
				}
				else
				{
					// An instant hide parks the panel a full 960 units left, further than the
					// 672-unit tween offset.
					_imagePanelCarName.rectTransform.anchoredPosition = _positionPanelCarName - Vector3.right * 960f;
				}
			}
		}

		/// <summary>
		/// Unlike the name panel there is no visibility flag, so each call stops and restarts the
		/// tween. It slides in and out on the right side.
		/// </summary>
		public void ShowCarBarsPanel(bool show, bool useTransition)
		{
			if (show)
			{
				Singleton<TweenManager>.Instance.TryStopPositionCurve(_imagePanelCarBars);
				if (useTransition)
				{
					Singleton<TweenManager>.Instance.NewPositionCurve(_imagePanelCarBars, _positionPanelCarBars + Vector3.right * 960f * 0.7f, _positionPanelCarBars, 0.4f, TweenManager.Easing.EaseOutCubic);
				}
				else
				{
					_imagePanelCarBars.rectTransform.anchoredPosition = _positionPanelCarBars;
				}
			}
			else
			{
				Singleton<TweenManager>.Instance.TryStopPositionCurve(_imagePanelCarBars);
				if (useTransition)
				{
					Singleton<TweenManager>.Instance.NewPositionCurve(_imagePanelCarBars, _positionPanelCarBars, _positionPanelCarBars + Vector3.right * 960f * 0.7f, 0.4f, TweenManager.Easing.EaseOutCubic);
				}
				else
				{
					_imagePanelCarBars.rectTransform.anchoredPosition = _positionPanelCarBars + Vector3.right * 960f;
				}
			}
		}

		/// <summary>
		/// Fills and animates the versus layout: both cars' stat bars, names, the difficulty label
		/// and, for tournaments, the race number.
		/// </summary>
		public void ShowCarVersusPanels(bool show, bool useTransition)
		{
			if (show)
			{
				_objectRaceInfoBox.SetActive(Singleton<RaceManager>.Instance.CurrentRace.IsTournament);
				// Shows the next race number: with two races completed it displays "#3".
				int tournamentRaceNumber = Singleton<UserManager>.Instance.GetTournamentHighestCompletedRace(Singleton<UserManager>.Instance.GetCurrentTournamentIndex()) + 1;
				_textTournamentRaceNumber.text = "#" + tournamentRaceNumber;
				object typeOfLastScreenClosed = Singleton<ScreenManager>.Instance.GetTypeOfLastScreenClosed(5);
				// Returning from the upgrade screen in a tournament regenerates the opponent from
				// the upgraded car. This must happen before any opponent values are read below.
				if (typeOfLastScreenClosed == typeof(MenuCarUpgradeScreenController) && Singleton<RaceManager>.Instance.CurrentRace.IsTournament)
				{
					Singleton<RaceManager>.Instance.CurrentRace.GenerateTournamentOpponent(Singleton<UserManager>.Instance.UserSelectedCarInstance);
				}
				int difficulty = Singleton<RaceManager>.Instance.CurrentRace.Race.Difficulty;
				// Throws if the race difficulty falls outside _difficulties.
				_textDifficulty.text = Singleton<DocumentManager>.Instance.GetLocalizedString(_difficulties[difficulty].Name);
				_imageDifficultyBackground.overrideSprite = _difficulties[difficulty].SpriteBackground;
				Singleton<TweenManager>.Instance.TryStopPositionCurve(_panelCar1);
				Singleton<TweenManager>.Instance.TryStopPositionCurve(_panelCar2);
				Singleton<TweenManager>.Instance.TryStopPositionCurve(_imageVS);
				Singleton<TweenManager>.Instance.TryStopPositionCurve(_imageRaceInfo);
				if (useTransition)
				{
					// Car panels come in from the left and right sides, the VS image from above
					// and the race info from below. Each tween gets its own trailing value.
					Singleton<TweenManager>.Instance.NewPositionCurve(_panelCar1, _posPanelCar1 - Vector3.right * 960f, _posPanelCar1, 0.4f, TweenManager.Easing.EaseOutQuint, 0.5f);
					Singleton<TweenManager>.Instance.NewPositionCurve(_panelCar2, _posPanelCar2 + Vector3.right * 960f, _posPanelCar2, 0.4f, TweenManager.Easing.EaseOutQuint, 0.5f);
					Singleton<TweenManager>.Instance.NewPositionCurve(_imageVS, _posVS + Vector3.up * 541f, _posVS, 0.4f, TweenManager.Easing.EaseOutQuint, 0.3f);
					Singleton<TweenManager>.Instance.NewPositionCurve(_imageRaceInfo, _posRaceInfo - 1.2f * Vector3.up * 541f, _posRaceInfo, 0.4f, TweenManager.Easing.EaseOutQuint, 0.7f);
				}
				else
				{
					_panelCar1.rectTransform.anchoredPosition = _posPanelCar1;
					_panelCar2.rectTransform.anchoredPosition = _posPanelCar2;
					_imageVS.rectTransform.anchoredPosition = _posVS;
					_imageRaceInfo.rectTransform.anchoredPosition = _posRaceInfo;
				}
				// The player's car is shown with its current upgrades and the opponent's with
				// none, and each panel's compare icons are measured against the other car.
				_barsPanelCar1.TransitionToCarGameValues(Singleton<UserManager>.Instance.UserSelectedCarInstance.GetCarGameValuesWithCurrentUpgrades());
				_barsPanelCar1.ActivateCompareIcons(activate: true);
				_barsPanelCar1.SetCompareIcons(Singleton<UserManager>.Instance.UserSelectedCarInstance.GetCarGameValuesWithCurrentUpgrades(), Singleton<RaceManager>.Instance.CurrentRace.OpponentCar.GetCarGameValuesWithNoUpgrades());
				_barsPanelCar1.SetCarNameText(Singleton<UserManager>.Instance.UserSelectedCarInstance.CarClass.DisplayName);
				_barsPanelCar2.TransitionToCarGameValues(Singleton<RaceManager>.Instance.CurrentRace.OpponentCar.GetCarGameValuesWithNoUpgrades());
				_barsPanelCar2.ActivateCompareIcons(activate: true);
				_barsPanelCar2.SetCompareIcons(Singleton<RaceManager>.Instance.CurrentRace.OpponentCar.GetCarGameValuesWithNoUpgrades(), Singleton<UserManager>.Instance.UserSelectedCarInstance.GetCarGameValuesWithCurrentUpgrades());
				_barsPanelCar2.SetCarNameText(Singleton<RaceManager>.Instance.CurrentRace.OpponentCar.DisplayName);
			}
			else
			{
				// Hiding reverses the offsets from showing, with a quadratic ease-in so panels
				// speed up as they leave.
				Singleton<TweenManager>.Instance.TryStopPositionCurve(_panelCar1);
				Singleton<TweenManager>.Instance.TryStopPositionCurve(_panelCar2);
				Singleton<TweenManager>.Instance.TryStopPositionCurve(_imageVS);
				Singleton<TweenManager>.Instance.TryStopPositionCurve(_imageRaceInfo);
				if (useTransition)
				{
					Singleton<TweenManager>.Instance.NewPositionCurve(_panelCar1, _posPanelCar1, _posPanelCar1 - Vector3.right * 960f, 0.4f, TweenManager.Easing.EaseInQuad, 0.2f);
					Singleton<TweenManager>.Instance.NewPositionCurve(_panelCar2, _posPanelCar2, _posPanelCar2 + Vector3.right * 960f, 0.4f, TweenManager.Easing.EaseInQuad, 0.2f);
					Singleton<TweenManager>.Instance.NewPositionCurve(_imageVS, _posVS, _posVS + Vector3.up * 541f, 0.4f, TweenManager.Easing.EaseInQuad, 0.4f);
					Singleton<TweenManager>.Instance.NewPositionCurve(_imageRaceInfo, _posRaceInfo, _posRaceInfo - 1.2f * Vector3.up * 541f, 0.4f, TweenManager.Easing.EaseInQuad);
				}
				else
				{
					_panelCar1.rectTransform.anchoredPosition = _posPanelCar1 - Vector3.right * 960f;
					_panelCar2.rectTransform.anchoredPosition = _posPanelCar2 + Vector3.right * 960f;
					_imageVS.rectTransform.anchoredPosition = _posVS + Vector3.up * 541f;
					_imageRaceInfo.rectTransform.anchoredPosition = _posRaceInfo - 1.2f * Vector3.up * 541f;
				}
			}
		}

		/// <summary>
		/// With a transition, this only records the start pose and target and Update does the
		/// motion. Without one, the camera and optionally the platform snap at once.
		/// </summary>
		public void SwitchCameraAngle(MenuBackground3DScreenController.CameraAngle newCameraAngle, bool resetPlatformRotation, bool useTransition = true)
		{
			if (useTransition)
			{
				_cameraSwitchTransitionTimer = 0.6f;
				_resetCarPlatform = resetPlatformRotation;
				_cameraSwitchPosFrom = _camera.transform.position;
				_cameraSwitchRotFrom = _camera.transform.rotation;
				_currentCameraAngle = newCameraAngle;
				if (resetPlatformRotation)
				{
					_carPlatformRotFrom = _carPlatformRoot.transform.rotation;
					// Stops the automatic spin so it does not fight the reset. It stays at zero
					// until something sets a speed again.
					_rotationSpeed = 0f;
				}
				return;
			}
			_currentCameraAngle = newCameraAngle;
			_cameraSwitchTransitionTimer = -1f;
			_camera.transform.position = _cameraAngles[(int)_currentCameraAngle].position;
			_camera.transform.rotation = _cameraAngles[(int)_currentCameraAngle].rotation;
			if (resetPlatformRotation)
			{
				_carPlatformRoot.transform.rotation = _initialCarPlatformRotation;
			}
		}

		/// <summary>
		/// Starts a sideways swap to carBehaviour unless a swap is already running, the car is
		/// already shown, or it is null. The stat bars update in every case.
		/// </summary>
		public void SwitchCar(CarBehaviour carBehaviour, CarInstance carInstance, bool forward)
		{
			if (_switchCar == null && carBehaviour != _currentCar && carBehaviour != null)
			{
				_carSwitchTransitionTimer = 0.2f;
				_switchCar = carBehaviour;
				_switchForward = forward;
				// This start position only applies for the current frame; Update sets the real
				// offset from the first tick.
				_switchCar.transform.position = _carInstancePosition.position + Vector3.right * _carSwitchDistance;
				_switchCar.gameObject.SetActive(value: true);
				if (carInstance != null)
				{
					_textPanelCarName.text = carInstance.CarClass.DisplayName;
				}
			}
			if (carInstance != null)
			{
				_carBarsPanel.TransitionToCarGameValues(carInstance.GetCarGameValuesWithCurrentUpgrades());
			}
			else
			{
				// A null instance makes the bars show the user's selected car with its upgrades.
				_carBarsPanel.TransitionToCarGameValues(Singleton<UserManager>.Instance.UserSelectedCarInstance.GetCarGameValuesWithCurrentUpgrades());
			}
			_carBarsPanel.ActivateCompareIcons(activate: false);
		}

		public void SwitchUpgrade(CarInstance car, string upgradeName)
		{
			_carBarsPanel.TransitionToUpgrade(car, upgradeName);
			_carBarsPanel.ActivateCompareIcons(activate: false);
		}

		/// <summary>
		/// Sends any current versus car out, then brings in the car for carClass. A null class only
		/// removes the current one.
		/// </summary>
		public void ShowCarVersus(CarClass carClass)
		{
			if (_currentCarVS != null)
			{
				MoveVersusCar(goIn: false);
			}
			if (carClass != null)
			{
				// The player's own class gets a separate instance because the shared one is
				// already on the platform as the player's car.
				if (carClass.ClassId == Singleton<UserManager>.Instance.UserSelectedCarInstance.CarClassId)
				{
					_currentCarVS = InstantiateCarBehaviour(carClass.ClassId);
					MoveVersusCar(goIn: true);
				}
				else
				{
					for (int i = 0; i < _carBehaviours.Count; i++)
					{
						// Matches by object name, which InstantiateCarBehaviour set to the class
						// id.
						if (carClass.ClassId == _carBehaviours[i].name)
						{
							_currentCarVS = _carBehaviours[i];
							MoveVersusCar(goIn: true);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the versus car at once, without the drive-out, and cancels its timer.
		/// </summary>
		public void RemoveCarVersus()
		{
			if (_currentCarVS != null)
			{
				_currentCarVS.gameObject.SetActive(value: false);
				if (Singleton<UserManager>.Instance.UserSelectedCarInstance.CarClassId == Singleton<RaceManager>.Instance.CurrentRace.OpponentCar.ClassId)
				{
					Singleton<InstanceManager>.Instance.Release(_currentCarVS.gameObject);
				}
				_currentCarVS = null;
				_carVSTransitionTimer = -1f;
			}
		}

		/// <summary>
		/// Sets the automatic spin speed and shows or hides the drag surface that lets the user
		/// turn the platform.
		/// </summary>
		public void EnableCarRotationDragInput(bool enable, float rotationSpeed)
		{
			_rotationSpeed = rotationSpeed;
			_panelDrag.gameObject.SetActive(enable);
		}

		/// <summary>
		/// Starts a timed cross-fade between the 2D background and the 3D platform; Update ends it
		/// by disabling whichever layer became hidden.
		/// </summary>
		public void ShowBackGround2D(bool show, bool showMiddlePanel, float transitionDuration)
		{
			_background2DShow = show;
			_background2DShowTimer = transitionDuration;
			_background2DShowDuration = transitionDuration;
			_imageBackgroundMiddlePanel.gameObject.SetActive(showMiddlePanel);
			// Both layers are active during the fade. With a duration of zero or less Update never
			// runs the fade, so this starting alpha remains.
			if (show)
			{
				_background2D.SetActive(value: true);
				_canvasGroupBackGround2D.alpha = 0f;
			}
			else
			{
				_carPlatformMeshesRoot.SetActive(value: true);
				_canvasGroupBackGround2D.alpha = 1f;
			}
		}

		/// <summary>
		/// Switches layers instantly and cancels any fade still running.
		/// </summary>
		public void ShowBackGround2D(bool show, bool showMiddlePanel)
		{
			_background2DShowTimer = -1f;
			_imageBackgroundMiddlePanel.gameObject.SetActive(showMiddlePanel);
			if (show)
			{
				_background2D.SetActive(value: true);
				_canvasGroupBackGround2D.alpha = 1f;
				_carPlatformMeshesRoot.SetActive(value: false);
			}
			else
			{
				_background2D.SetActive(value: false);
				_canvasGroupBackGround2D.alpha = 0f;
				_carPlatformMeshesRoot.SetActive(value: true);
			}
		}

		/// <summary>
		/// Starts the 2 s drive of the current car, either in from behind its spot or out from it.
		/// Update ends by releasing chassis forces or hiding the car.
		/// </summary>
		public void MoveCar(bool goIn)
		{
			_carTransitionTimer = 2f;
			_carTransitionIn = goIn;
			_currentCar.gameObject.SetActive(value: true);
			// Chassis forces are cleared first; Update builds them up again only near the end of a
			// drive-in.
			_currentCar.SetChassisForces(0f, 0f);
			if (goIn)
			{
				_currentCar.transform.localPosition = _carInstancePosition.localPosition - Vector3.forward * _carVersusDistance;
				_currentCar.transform.rotation = _carInstancePosition.rotation;
			}
			else
			{
				_currentCar.transform.position = _carInstancePosition.position;
				_currentCar.transform.rotation = _carInstancePosition.rotation;
			}
		}

		/// <summary>
		/// Puts the current car back on its spot, visible, and cancels any switch or drive still
		/// running.
		/// </summary>
		public void ResetSelectedCar()
		{
			if (_currentCar != null)
			{
				_currentCar.gameObject.SetActive(value: true);
				_currentCar.transform.position = _carInstancePosition.position;
				_currentCar.transform.rotation = _carInstancePosition.rotation;
				_carSwitchTransitionTimer = -1f;
				_carTransitionTimer = -1f;
			}
		}

		/// <summary>
		/// Touching the panel stops the automatic spin so the platform follows only the finger.
		/// </summary>
		private void OnDragPanelBeginDrag(IControlInput controlInput, PointerEventData eventData)
		{
			_rotationSpeed = 0f;
		}

		private void OnDragPanelDrag(IControlInput controlInput, PointerEventData eventData)
		{
			// Turns the platform by 0.3 degrees per pixel against the drag direction; a 20-pixel
			// drag right turns it -6 degrees.
			_carPlatformRoot.Rotate(0f, (0f - eventData.delta.x) * 0.3f, 0f);
			// The release spin is ten times the per-frame turn, in degrees per second, clamped to
			// ±180. A 20-pixel move gives -60, and 100 pixels would give -300, clamped to -180.
			_rotationSpeedRelease = (0f - eventData.delta.x) * 3f;
			_rotationSpeedRelease = Mathf.Clamp(_rotationSpeedRelease, -180f, 180f);
		}

		/// <summary>
		/// The platform keeps spinning at the speed from the last drag frame.
		/// </summary>
		private void OnDragPanelEndDrag(IControlInput controlInput, PointerEventData eventData)
		{
			_rotationSpeed = _rotationSpeedRelease;
		}

		/// <summary>
		/// Starts a 2 s drive of _currentCarVS in or out. If a versus drive is pending and it was a
		/// drive-out, this ends it at once on the current _currentCarVS and returns without
		/// starting a new drive.
		/// </summary>
		private void MoveVersusCar(bool goIn)
		{
			// A timer of zero or more counts as pending, since an idle timer is -1.
			if (_carVSTransitionTimer >= 0f)
			{
				_carVSTransitionTimer = -1f;
				if (!_carVSTransitionIn)
				{
					_currentCarVS.gameObject.SetActive(value: false);
					if (Singleton<UserManager>.Instance.UserSelectedCarInstance.CarClassId == Singleton<RaceManager>.Instance.CurrentRace.OpponentCar.ClassId)
					{
						Singleton<InstanceManager>.Instance.Release(_currentCarVS.gameObject);
					}
					return;
				}
			}
			_carVSTransitionTimer = 2f;
			_carVSTransitionIn = goIn;
			_currentCarVS.gameObject.SetActive(value: true);
			_currentCarVS.SetChassisForces(0f, 0f);
			if (goIn)
			{
				_currentCarVS.transform.position = _carInstancePositionVS.position + Vector3.forward * _carVersusDistance;
				_currentCarVS.transform.rotation = _carInstancePositionVS.rotation;
			}
			else
			{
				_currentCarVS.transform.position = _carInstancePositionVS.position;
				_currentCarVS.transform.rotation = _carInstancePositionVS.rotation;
			}
		}
	}
}
