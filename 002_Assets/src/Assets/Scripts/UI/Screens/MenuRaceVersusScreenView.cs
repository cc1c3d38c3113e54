/*
 * Animates the versus screen's bottom button bar and shows the race's fuel cost. It caches the
 * bar's resting position on start, moves the bar one bar height lower during setup, tweens it up
 * on entry and back down on exit, and polls the tween manager each frame. The exit callback fires
 * once after no tweens remain active.
 */
using UnityEngine;
using UnityEngine.UI;
using TaldeNor.Audio;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using Game.Documents;

namespace Game.UI
{
	// MenuRaceVersusScreenView ----------------------------------------------
	public class MenuRaceVersusScreenView : ScreenView
	{
		// Delegates ------------------------------------------------

		public delegate void					ExitTweensFinishedDelegate();

		// Properties -----------------------------------------------

		public ControlInput PanelSkip { get { return _panelSkip; } }
		public ControlInput ButtonUpgrade { get { return _buttonUpgrade; } }
		public ControlInput ButtonBack { get { return _buttonBack; } }
		public ControlInput ButtonOK { get { return _buttonOK; } }

		// MonoBehaviour Overrides ----------------------------------

		private void Start()
		{
			// Initial position
			_bottomButtonsRootPos = _bottomButtonsRoot.rectTransform.anchoredPosition;
		}

		private void Update()
		{
			// Completion is judged by the tween manager having no active tweens at all, so the
			// callback waits for every running tween, not only the exit tween.
			if(_exitTweensStarted && !Singleton<TweenManager>.Instance.HasTweensActive)
			{
				_exitTweensStarted = false;

				if (_onExitTweens != null)
				{
					_onExitTweens();
				}
			}
		}

		// Interface Methods ----------------------------------------

		public void Setup(TournamentRace race)
		{
			// The offset equals the bar's own height; for example, a resting y of 0 with a height
			// of 120 puts the bar at -120. This relies on Start having already cached the resting
			// position.
			_bottomButtonsRoot.rectTransform.anchoredPosition = _bottomButtonsRootPos - Vector3.up * _bottomButtonsRoot.rectTransform.rect.height;
			
			// Fuel cost
			_textFuelCost.text = "X" + race.FuelCost;
		}

		public void StartTweens()
		{
			// Clearing the flag keeps Update from firing an exit callback left armed by an earlier
			// exit.
			_exitTweensStarted = false;

			Singleton<TweenManager>.Instance.NewPositionCurve(	_bottomButtonsRoot,
																_bottomButtonsRootPos - Vector3.up * _bottomButtonsRoot.rectTransform.rect.height,
																_bottomButtonsRootPos,
																0.4f, TweenManager.Easing.EaseOutQuad, 0.0f, TweenManager.LoopMode.None);
		}

		public void StartExitTweens(ExitTweensFinishedDelegate onExitTweens)
		{
			// Stores the callback and arms the flag; Update calls the callback and disarms the
			// flag on the first frame with no tweens active.
			_onExitTweens = onExitTweens;
			_exitTweensStarted = true;


			Singleton<TweenManager>.Instance.NewPositionCurve(	_bottomButtonsRoot,
																_bottomButtonsRootPos,
																_bottomButtonsRootPos - Vector3.up * _bottomButtonsRoot.rectTransform.rect.height,
																0.4f, TweenManager.Easing.EaseOutQuad, 0.0f, TweenManager.LoopMode.None);
		}

		// Members --------------------------------------------------

		[SerializeField]
		private Graphic					_bottomButtonsRoot;
		[SerializeField]
		private ControlInput			_panelSkip;
		[SerializeField]
		private ControlInput			_buttonOK;
		[SerializeField]
		private ControlInput			_buttonBack;
		[SerializeField]
		private ControlInput			_buttonUpgrade;
		[SerializeField]
		private Text					_textFuelCost;

		/// <summary>
		/// Resting anchored position cached in Start; Setup and both tweens offset from it.
		/// </summary>
		private Vector3					_bottomButtonsRootPos;

		private ExitTweensFinishedDelegate	_onExitTweens;
		private bool					_exitTweensStarted;
	}
}
