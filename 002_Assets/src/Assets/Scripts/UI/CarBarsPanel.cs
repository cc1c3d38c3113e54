/*
 * Drives five stat bars for a car (speed, acceleration, drifting, handling, nitro at bar indexes 0
 * to 4) and their compare icons. The public transition calls cast game values to CarBarsValues and
 * hand them to MakePanelTransition, which splits each stat into base, downgrade and upgrade fill
 * targets and tweens that bar's three fills through TweenManager over _transitionSeconds.
 * SetCompareIcons colors each icon by comparing two cars. _bars must hold at least five entries in
 * that order.
 */
using UnityEngine;
using TaldeNor.UI;
using Game.Documents;
using TaldeNor.DesignPatterns;
using UnityEngine.UI;

namespace Game.UI 
{
    public class CarBarsPanel : MonoBehaviour
    {
        private const int BarSpeed = 0;
        private const int BarAcceleration = 0;
        private const int BarDrifting = 0;
        private const int BarHandling = 0;
        private const int BarNitro = 0;

        [SerializeField]
        private float _transitionSeconds;

        [SerializeField]
        private Bar[] _bars;

        [SerializeField]
        private Sprite _spriteCompareUp;

        [SerializeField]
        private Sprite _spriteCompareDown;

        [SerializeField]
        private Sprite _spriteCompareEqual;


        [SerializeField]
        private Color _colorCompareUp;

        [SerializeField]
        private Color _colorCompareDown;

        [SerializeField]
        private Color _colorCompareEqual;


        [SerializeField]
        private Text _textCarName;


        /// <summary>
        /// One stat row: three layered fills (base, downgrade, upgrade) plus a compare icon and its
        /// background.
        /// </summary>
        [System.Serializable]
        private class Bar
        {
            public Image _progressFill;
            public Image _progressDowngradeFill;
            public Image _progressUpgradeFill;
            public Image _compareIcon;
            public Image _compareIconBackground;
        }

        private CarBarsValues _carBarsValues;

        /// <summary>
        /// Gives every bar starting fills of 0.7, 0.8 and 0.9, which the first transition animates
        /// from, since tweens start at the current fillAmount.
        /// </summary>
        public void Start()
        {
            if (_bars != null)
            {
                for (int i = 0; i < _bars.Length; i++)
                {
                    _bars[i]._progressFill.fillAmount = 0.7f;
                    _bars[i]._progressDowngradeFill.fillAmount = 0.8f;
                    _bars[i]._progressUpgradeFill.fillAmount = 0.9f;
                }
            }
        }

        /// <summary>
        /// Shows a car's plain values: the downgrade and upgrade fills are tweened to zero, leaving
        /// only the base fill.
        /// </summary>
        public void TransitionToCarGameValues(CarGameValues carGameValues)
        {
            _carBarsValues = (CarBarsValues)carGameValues;
            MakePanelTransition(_carBarsValues);
        }

        /// <summary>
        /// Previews one upgrade by pairing the current values with the values after upgradeName
        /// rises one level, each pair split by the three-float MakeBarTransition.
        /// </summary>
        public void TransitionToUpgrade(CarInstance carInstance, string upgradeName)
        {
            _carBarsValues = (CarBarsValues)carInstance.GetCarGameValuesWithCurrentUpgrades();
            CarBarsValues carBarsValuesWithUpgradeNextLevel = (CarBarsValues)carInstance.GetCarGameValuesWithUpgradeNextLevel(upgradeName);
            MakePanelTransition(_carBarsValues, carBarsValuesWithUpgradeNextLevel);
        }

        /// <summary>
        /// Shows or hides only the icon backgrounds; the sprites and colors are set by
        /// SetCompareIcons.
        /// </summary>
        public void ActivateCompareIcons(bool activate)
        {
            for (int i = 0; i < _bars.Length; i++)
            {
                _bars[i]._compareIconBackground.gameObject.SetActive(activate);
            }
        }

        /// <summary>
        /// Each stat of the first car is compared with the second, so Up means the first car's
        /// value is higher.
        /// </summary>
        public void SetCompareIcons(CarGameValues carGameValues1, CarGameValues carGameValues2)
        {
            CarBarsValues carBarsValues1 = (CarBarsValues)carGameValues1;
            CarBarsValues carBarsValues2 = (CarBarsValues)carGameValues2;

            SetCompareIcon(0, carBarsValues1.MaxSpeed, carBarsValues2.MaxSpeed);
            SetCompareIcon(1, carBarsValues1.Acceleration, carBarsValues2.Acceleration);
            SetCompareIcon(2, carBarsValues1.Drifting, carBarsValues2.Drifting);
            SetCompareIcon(3, carBarsValues1.Handling, carBarsValues2.Handling);
            SetCompareIcon(4, carBarsValues1.Nitro, carBarsValues2.Nitro);
        }

        public void SetCarNameText(string carName)
        {
            if (_textCarName != null)
                _textCarName.text = carName;
        }

        /// <summary>
        /// With no upgraded values, the four-argument overload is called directly with zero
        /// downgrade and upgrade, so both extra fills empty.
        /// </summary>
        private void MakePanelTransition(CarBarsValues carBarsValues, CarBarsValues upgradedCarBarsValues = null)
        {
            if (upgradedCarBarsValues == null)
            {
                MakeBarTransition(0, carBarsValues.MaxSpeed, 0f,0f);
                MakeBarTransition(1, carBarsValues.Acceleration, 0f,0f);
                MakeBarTransition(2, carBarsValues.Drifting, 0f,0f);
                MakeBarTransition(3, carBarsValues.Handling, 0f,0f);
                MakeBarTransition(4, carBarsValues.Nitro, 0f,0f);
            }
            else
            {
                MakeBarTransition(0, carBarsValues.MaxSpeed, upgradedCarBarsValues.MaxSpeed);
                MakeBarTransition(1, carBarsValues.Acceleration, upgradedCarBarsValues.Acceleration);
                MakeBarTransition(2, carBarsValues.Drifting, upgradedCarBarsValues.Drifting);
                MakeBarTransition(3, carBarsValues.Handling, upgradedCarBarsValues.Handling);
                MakeBarTransition(4, carBarsValues.Nitro, upgradedCarBarsValues.Nitro);
            }
        }

        /// <summary>
        /// Splits a before/after pair into fill targets. Rising 0.5 to 0.6 gives base 0.5,
        /// downgrade 0, upgrade 0.6; falling 0.6 to 0.5 gives base 0.5, downgrade 0.6, upgrade 0.
        /// Equal values take the second path, with the downgrade equal to the base.
        /// </summary>
        private void MakeBarTransition(int barIndex, float leftValue, float rightValue)
        {
            if (leftValue < rightValue)
            {
                MakeBarTransition(barIndex, leftValue, 0f, rightValue);
            }
            else
            {
                MakeBarTransition(barIndex, rightValue, leftValue, 0f);
            }
        }

        /// <summary>
        /// Stops any running fill curve on the bar's three images first, then starts new ones from
        /// each image's current fillAmount, so an interrupted transition continues from where it
        /// stopped.
        /// </summary>
        private void MakeBarTransition(int barIndex, float value, float downGrade, float upgrade)
        {

            TweenManager.Instance.TryStopFillCurve(_bars[barIndex]._progressFill);
            TweenManager.Instance.TryStopFillCurve(_bars[barIndex]._progressDowngradeFill);
            TweenManager.Instance.TryStopFillCurve(_bars[barIndex]._progressUpgradeFill);

            TweenManager.Instance.NewFillCurve(_bars[barIndex]._progressFill, _bars[barIndex]._progressFill.fillAmount, value, _transitionSeconds, TweenManager.Easing.EaseOutCubic);
            TweenManager.Instance.NewFillCurve(_bars[barIndex]._progressDowngradeFill, _bars[barIndex]._progressDowngradeFill.fillAmount, downGrade, _transitionSeconds, TweenManager.Easing.EaseOutCubic);
            TweenManager.Instance.NewFillCurve(_bars[barIndex]._progressUpgradeFill, _bars[barIndex]._progressUpgradeFill.fillAmount, upgrade, _transitionSeconds, TweenManager.Easing.EaseOutCubic);
        }

        /// <summary>
        /// Values closer than 0.001 count as equal, so 0.5 against 0.4995 shows Equal; otherwise
        /// the sign of v1 minus v2 picks the icon, e.g. 0.6 against 0.5 shows Up.
        /// </summary>
        private void SetCompareIcon(int barIndex, float v1, float v2)
        {
            float precision = 0.001f;
            float difference = v1 - v2;
            if (System.Math.Abs(difference) < precision)
            {
                SetCompareIconEqual(barIndex);
            }
            else if (difference > 0)
            {
                SetCompareIconUp(barIndex);
            }
            else
            {
                SetCompareIconDown(barIndex);
            }
        }


        /// <summary>
        /// Each compare state sets the icon's override sprite and tints its background with the
        /// matching color.
        /// </summary>
        private void SetCompareIconUp(int barIndex)
        {
            _bars[barIndex]._compareIcon.overrideSprite= _spriteCompareUp;
            _bars[barIndex]._compareIconBackground.color = _colorCompareUp;
        }

        private void SetCompareIconDown(int barIndex)
        {
            _bars[barIndex]._compareIcon.overrideSprite = _spriteCompareDown;
            _bars[barIndex]._compareIconBackground.color = _colorCompareDown;
        }

        private void SetCompareIconEqual(int barIndex)
        {
            _bars[barIndex]._compareIcon.overrideSprite = _spriteCompareEqual;
            _bars[barIndex]._compareIconBackground.color = _colorCompareEqual;
        }

    }
}
