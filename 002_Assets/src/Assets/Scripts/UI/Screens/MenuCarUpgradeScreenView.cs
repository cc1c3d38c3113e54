/*
 * Drives the car-upgrade screen: one thumbnail per serialized upgrade entry, a selected upgrade,
 * and a buy button that shows its price. CheckLoad builds the thumbnails once, and Setup then
 * selects the first one, so CheckLoad must run before Setup. Clicking a thumbnail finds it by the
 * index stored in its button Tag, highlights it, and scrolls the strip toward it. Each change in
 * selection updates the buy button and the 3D background. RefreshLabels reads the selected car's
 * current and maximum levels from UserManager, so it must run again after a purchase for the
 * labels to show the new level.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

using TaldeNor.UI;
using TaldeNor.Instancing;
using TaldeNor.DesignPatterns;
using TaldeNor.Audio;

using Game.Managers;




namespace Game.UI
{

	public class MenuCarUpgradeScreenView : ScreenView

	{

		
		#region Inspector

		/// <summary>
		/// Upgrade entries in display order; a list position is the index stored in each
		/// thumbnail's Tag and held in _currentUpgrade.
		/// </summary>
		[SerializeField]
		List<UpgradeInfo> _listDummyUpgrades;
		

		#pragma warning disable 169
		[SerializeField] 
		ControlInput _buttonClose;
		[SerializeField] 
		ControlInput _buttonBuyUpgrade;
		[SerializeField] 
		GameObject _textMaxUpgrade;
		[SerializeField] 
		Text _textButtonBuyUpgrade;
		[SerializeField] 
		Color _colorBuyButtonTextActive;
		[SerializeField] 
		Color _colorBuyButtonTextInactive;
		[SerializeField] 
		Image _imagePanelUpgrades;
		[SerializeField]
		ScrollRect _scrollRectPanelUpgrades;
		[SerializeField]
		RectTransform _rectTransformPanelUpgradesContent;
		[SerializeField]
		CarUpgradeThumbnail _thumbnailPrefab;
		#pragma warning restore 169


		#endregion




		#region Attributes

		/// <summary>
		/// Stays null until CheckLoad runs, which makes the null check there a run-once guard; it
		/// matches _listDummyUpgrades entry for entry.
		/// </summary>
		List<CarUpgradeThumbnail> _listThumbnails;
		

		/// <summary>
		/// Resting position of the panel, captured in Start; both slide tweens start or end 250
		/// units below it.
		/// </summary>
		Vector3 _positionPanelUpgrades;


		int _currentUpgrade; // number inside List<UpgradeInfo> _listDummyUpgrades;
		CarUpgradeThumbnail _currentThumbnail;


		Vector2 _upgradesContentOriginalPosition;
		/// <summary>
		/// Normalized horizontal position that ScrollRectPositionCoroutine eases toward.
		/// </summary>
		float _targetScrollRectPosition;


		[System.Serializable]
		class UpgradeInfo
		{
			public Sprite Icon;
			public string KeyName;
		}

		#endregion




		#region Properties

		public ControlInput ButtonClose { get { return _buttonClose; } }
		public ControlInput ButtonBuyUpgrade { get { return _buttonBuyUpgrade; } }


		#endregion




		#region Flow

		// Use this for initialization
		void Start ()
		{
			_upgradesContentOriginalPosition = _rectTransformPanelUpgradesContent.anchoredPosition;
			_positionPanelUpgrades = _imagePanelUpgrades.rectTransform.anchoredPosition;


		}

		#endregion




		#region Setup
        public void CheckLoad()
        {
            // Builds the thumbnails only on the first call; later calls do nothing.
            if (_listThumbnails == null)
            {
                _listThumbnails = new List<CarUpgradeThumbnail>();
                int count = 0;
                foreach (UpgradeInfo upgradeInfo in _listDummyUpgrades)
                {
                    CarUpgradeThumbnail tempThumb = Instantiate(_thumbnailPrefab);

                    // Setting transform.parent keeps the world scale, so the local scale is reset
                    // to one so the thumbnail is not scaled by the canvas.
                    tempThumb.transform.parent = _rectTransformPanelUpgradesContent.gameObject.transform;
                    tempThumb.transform.localScale = Vector3.one;

                    // Removing the handler before adding it keeps it from being subscribed twice.
                    tempThumb.SelectButton.OnInputClickEvent -= this.OnUpgradeThumbnailClicked;
                    tempThumb.SelectButton.OnInputClickEvent += this.OnUpgradeThumbnailClicked;
                    // The loop index becomes the Tag, which OnUpgradeThumbnailClicked casts back
                    // to an int to find the upgrade.
                    tempThumb.SelectButton.Tag = count;

                    _listThumbnails.Add(tempThumb);
                    count++;
                }

                this.RefreshLabels();
            }
        }

		public void Setup ()
		{
			for (int i = 0; i < _listThumbnails.Count; i++)
			{
				// Only the first thumbnail is active after setup, and _currentUpgrade is reset to
				// match it.
				if (i == 0)
				{
					_currentThumbnail = _listThumbnails [i];
					_currentThumbnail.Activate ();
					_currentUpgrade = 0;
				} 
				else
				{
					_listThumbnails [i].Deactivate ();
				}
			}

			// Zero scrolls the strip back to its left edge, where the first thumbnail sits.
			_scrollRectPanelUpgrades.horizontalNormalizedPosition = 0f;

			this.RefreshLabels ();
		}


		public void RefreshLabels ()
		{
			int count = 0;
			foreach (UpgradeInfo upgradeInfo in _listDummyUpgrades)
			{
                int power = UserManager.Instance.UserSelectedCarInstance.GetUpgradeCurrentLevel(upgradeInfo.KeyName);
                int maxPower = UserManager.Instance.UserSelectedCarInstance.CarClass.GetUpgradeMaxLevel (upgradeInfo.KeyName);
                // The thumbnails are indexed with the same counter as the upgrade list, so the two
                // lists must line up.
                _listThumbnails [count].SetupUpgrade (upgradeInfo.Icon, DocumentManager.Instance.GetLocalizedString(upgradeInfo.KeyName), power, maxPower, _scrollRectPanelUpgrades);
				count++;
			}

            this.UpdateBuyButtonPrice ();
			this.UpdateCarBarsPanel ();
		}


        
        public void StartTweensTransition (bool transitionIn)
		{
			if (transitionIn)
			{
				// Stopping any running tween first keeps the old and new slides from moving the
				// panel at once.
				TweenManager.Instance.TryStopPositionCurve (_imagePanelUpgrades);
				TweenManager.Instance.NewPositionCurve (_imagePanelUpgrades, _positionPanelUpgrades + new Vector3(0f, -250f, 0f), _positionPanelUpgrades, 0.4f, TweenManager.Easing.EaseOutCubic, 0f, TweenManager.LoopMode.None, 100000f, false, false);
			}
			else
			{
				TweenManager.Instance.TryStopPositionCurve (_imagePanelUpgrades);
				TweenManager.Instance.NewPositionCurve (_imagePanelUpgrades, _positionPanelUpgrades, _positionPanelUpgrades + new Vector3(0f, -250f, 0f), 0.4f, TweenManager.Easing.EaseOutCubic, 0f, TweenManager.LoopMode.None, 100000f, false, false);
			}
		}


		public string GetCurrentUpgradeKeyName ()
		{
			return _listDummyUpgrades [_currentUpgrade].KeyName;
		}

		#endregion



		#region Callbacks

		void OnUpgradeThumbnailClicked (IControlInput controlInput, PointerEventData eventData)
		{
			int upgradeClicked = (int)controlInput.Tag;
			// Clicking the upgrade that is already selected does nothing.
			if (_currentUpgrade != upgradeClicked)
			{
				_currentUpgrade = upgradeClicked;

				if (_currentThumbnail != null)
				{
					_currentThumbnail.Deactivate ();
				}

				// The button is a child of the thumbnail, so the thumbnail component is read from
				// the button's parent.
				_currentThumbnail = ((ControlInput)controlInput).transform.parent.GetComponent<CarUpgradeThumbnail> ();
				if (_currentThumbnail != null)
				{
					_currentThumbnail.Activate ();

					// With 4 thumbnails, clicking index 2 gives 2 / 3 ≈ 0.667 and index 3 gives 1,
					// the right end.
					_targetScrollRectPosition = (float)upgradeClicked / (_listThumbnails.Count - 1);
					// Stopping earlier scroll coroutines leaves only one of them moving the scroll
					// rect.
					this.StopAllCoroutines ();
					this.StartCoroutine (ScrollRectPositionCoroutine ());
				}

				this.UpdateBuyButtonPrice ();
				this.UpdateCarBarsPanel ();
			}
		}



		IEnumerator ScrollRectPositionCoroutine ()
		{
			while (Mathf.Abs(_scrollRectPanelUpgrades.horizontalNormalizedPosition - _targetScrollRectPosition) > 0.0001f)
			{
				// Each frame closes the fraction 15 × deltaTime of the remaining gap; at 60 fps
				// that is a quarter of it, until the gap is under 0.0001.
				_scrollRectPanelUpgrades.horizontalNormalizedPosition = Mathf.Lerp (_scrollRectPanelUpgrades.horizontalNormalizedPosition, _targetScrollRectPosition, 15f * Time.deltaTime);

				yield return null;
			}
			yield return null;
		}


		void UpdateBuyButtonPrice ()
		{
			int upgradePrice = UserManager.Instance.UserSelectedCarInstance.GetUpgradeNextLevelPrice (this.GetCurrentUpgradeKeyName ());
			
			// We only need to upgrade if there are more levels to upgrade
			if (upgradePrice >= 0)
			{
				_buttonBuyUpgrade.gameObject.SetActive (true);
				_textMaxUpgrade.gameObject.SetActive (false);

				_textButtonBuyUpgrade.text = "" + upgradePrice;


				// With a price of 500 and 300 coins the button is disabled and its text takes the
				// inactive color; at 500 coins or more it is enabled.
				if (UserManager.Instance.UserCoins >= upgradePrice)
				{
					_buttonBuyUpgrade.Enabled = true;
					_textButtonBuyUpgrade.color = _colorBuyButtonTextActive;
				}
				else
				{
					_buttonBuyUpgrade.Enabled = false;
					_textButtonBuyUpgrade.color = _colorBuyButtonTextInactive;
				}
			}
			// Else --> we don't need to update upgrade (because it's max level lvl!)
			else
			{
				_buttonBuyUpgrade.gameObject.SetActive (false);
				_textMaxUpgrade.gameObject.SetActive (true);
			}
		}


		void UpdateCarBarsPanel ()
		{
			// Tells the 3D background which upgrade of the selected car is now shown.
			MenuBackground3DScreenController.ScreenController.SwitchUpgrade (UserManager.Instance.UserSelectedCarInstance, this.GetCurrentUpgradeKeyName ());
		}

		#endregion

	}

}
