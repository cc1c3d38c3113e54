/*
 * Draws the HUD fuel bar and coin counter. The fuel bar has a left part for filled units and a
 * right part for empty ones, each sized as a whole number of sprite widths. Fuel changes resize
 * both parts and spawn one pooled effect per unit gained or lost. The coin text is either set at
 * once or tweened between values.
 */
using UnityEngine;
using UnityEngine.UI;

using TaldeNor.UI;
using TaldeNor.Instancing;
using TaldeNor.DesignPatterns;
using TaldeNor.Audio;

using Game.Managers;



namespace Game.UI
{
	public class MenuHUDScreenView : ScreenView
	{

		
		#pragma warning disable 169
		[SerializeField]
		ControlInput _buttonFuel;
		[SerializeField]
		Text _textCoins;
		[SerializeField]
		RectTransform _fuelContainer;
		[SerializeField]
		RectTransform _fuelLeft;
		[SerializeField]
		RectTransform _fuelRight;
		[SerializeField]
		Sprite _fuelAddUnitSprite;
		[SerializeField]
		Sprite _fuelRemoveUnitSprite;
		[SerializeField]
		GameObject _fuelEffectPrefab;
		#pragma warning restore 169



		/// <summary>
		/// Size of one fuel unit in UI pixels, taken from the sprite; every fuel width and position
		/// is a multiple of it.
		/// </summary>
		Vector2 _fuelSpriteSizeInPixels;



		public ControlInput ButtonFuel { get { return _buttonFuel; } }



		void Awake ()
		{
			// World bounds times pixelsPerUnit gives the sprite's size in pixels.
			_fuelSpriteSizeInPixels = new Vector2 (
				_fuelAddUnitSprite.bounds.size.x * _fuelAddUnitSprite.pixelsPerUnit,
				_fuelAddUnitSprite.bounds.size.y * _fuelAddUnitSprite.pixelsPerUnit);

			// Caches three effect instances in advance, loaded from "UI/" plus the prefab name,
			// under the HUD controller's object.
			InstanceManager.Instance.PreCacheByResources (MenuHUDScreenController.ScreenController.gameObject, string.Format ("UI/" + _fuelEffectPrefab.name), 3);
		}



		public void Setup (int currentFuel, int currentCoins)
		{
			this.SetFuelInitialWidth ();
			this.SetFuelUnits (currentFuel);

			_textCoins.text = currentCoins.ToString ();
		}



		public void FuelChange (int oldValue, int newValue)
		{
			this.SetFuelUnits (newValue);
			this.AnimateFuelUnits (oldValue, newValue);
		}



		public void CoinsChange (int oldValue, int newValue)
		{
			this.AnimateCoinsChange (oldValue, newValue);
		}
		


		public void UpdateCoins (int newValue, float delaySeconds = -1f)
		{
			// The shown text is parsed as the old value, so it must hold a plain integer.
			this.AnimateCoinsChange (int.Parse (_textCoins.text), newValue, delaySeconds);
		}



		void SetFuelInitialWidth ()
		{
			// Example: a 32-pixel sprite and MaxFuel 5 give a 160-pixel container, which starts
			// fully empty.
			_fuelContainer.sizeDelta = new Vector2 (_fuelSpriteSizeInPixels.x * DocumentManager.GlobalParameters.MaxFuel, _fuelSpriteSizeInPixels.y);
			_fuelLeft.sizeDelta = new Vector2 (0f, _fuelSpriteSizeInPixels.y);
			_fuelRight.sizeDelta = new Vector2 (_fuelSpriteSizeInPixels.x * DocumentManager.GlobalParameters.MaxFuel, _fuelSpriteSizeInPixels.y);
		}

		void SetFuelUnits (int numFuelUnits)
		{
			// Clamps fuel to the range 0 to MaxFuel so both parts keep a width of zero or more.
			if (numFuelUnits > DocumentManager.GlobalParameters.MaxFuel)
			{
				numFuelUnits = DocumentManager.GlobalParameters.MaxFuel;
			}
			else if (numFuelUnits < 0)
			{
				numFuelUnits = 0;
			}

			// With 32-pixel units, MaxFuel 5 and 3 fuel, the left part is 96 pixels and the right
			// part is 64.
			_fuelLeft.sizeDelta = new Vector2 (_fuelSpriteSizeInPixels.x * numFuelUnits, _fuelSpriteSizeInPixels.y);
			_fuelRight.sizeDelta = new Vector2 (_fuelSpriteSizeInPixels.x * (DocumentManager.GlobalParameters.MaxFuel - numFuelUnits), _fuelSpriteSizeInPixels.y);
		}



		void AnimateFuelUnits (int oldValue, int newValue)
		{
			if (newValue > DocumentManager.GlobalParameters.MaxFuel)
			{
				newValue = DocumentManager.GlobalParameters.MaxFuel;
			}
			else if (newValue < 0)
			{
				newValue = 0;
			}

			int difference = Mathf.Abs (newValue - oldValue);
			// One effect per changed unit; the new value is clamped first, so only slots inside
			// the bar get an effect.
			for (int i = 0; i < difference; i++)
			{
				bool add = newValue > oldValue;
				GameObject o = InstanceManager.Instance.Instantiate (MenuHUDScreenController.ScreenController.gameObject, null, string.Format ("UI/" + _fuelEffectPrefab.name), false);
				o.transform.SetParent(_fuelLeft.transform);

				var image = o.GetComponent<Image>();
				image.rectTransform.localScale = Vector2.one;
				image.rectTransform.anchorMin = Vector2.zero;
				image.rectTransform.anchorMax = Vector2.zero;

				if (add)
				{
					// Gaining from 1 to 3 puts effects at the centers of slots 1 and 2, 1.5 and
					// 2.5 unit widths from the left edge.
					image.rectTransform.anchoredPosition = Vector2.zero + _fuelSpriteSizeInPixels / 2f + (oldValue + i) * new Vector2 (_fuelSpriteSizeInPixels.x, 0f);
				}
				else
				{
					// When losing fuel, the effects start at the new value's slot and cover the
					// slots that were emptied.
					image.rectTransform.anchoredPosition = Vector2.zero + _fuelSpriteSizeInPixels / 2f + (newValue + i) * new Vector2 (_fuelSpriteSizeInPixels.x, 0f);
				}

				var effect = o.GetComponent<FuelEffect> ();
				effect.StartEffect (add);
			}
		}



		void AnimateCoinsChange (int oldValue, int newValue, float delaySeconds = -1f)
		{
			// A negative delay writes the new value at once, with no tween and no sound.
			if (delaySeconds < 0f)
			{
				_textCoins.text = newValue.ToString ();
			}
			else
			{
				TweenManager.Instance.TryStopTextContentCurve (_textCoins);

				// Counts the text from old to new over 0.3 seconds after the delay, formatted with
				// at least two digits.
				TweenManager.Instance.NewTextContentCurve (_textCoins, 0.3f, TweenManager.Easing.Linear, delaySeconds, TweenManager.LoopMode.None, 0f, false, false, null, "{0:00}", oldValue, newValue);

				// The coin sound plays only when the total goes up.
				if (oldValue < newValue)
				{
					AudioManager.Instance.PlayAudio (Sounds.AudioResultCoins, false, 1f, delaySeconds);
				}
			}
		}
		
	}

}
