/*
 * Presentation half of the fuel popup. It exposes the video and close buttons to the controller,
 * which subscribes to them, and it formats the refill countdown and the explanation text that the
 * controller pushes each frame. It also toggles whether the video button is enabled.
 */
namespace Game.UI
{
    using TaldeNor.UI;
    using System;
    using UnityEngine.UI;
    using UnityEngine;

    public class MenuBuyFuelScreenView : ScreenView
    {
        // Props.
        [SerializeField]
        private ControlInput _buttonVideo;

        [SerializeField]
        private ControlInput _buttonClose;

        [SerializeField]
        private Text _textNextRefillTime;

        [SerializeField]
        private Text _textExplanation;

        public ControlInput ButtonVideo
        {
            get
            {
                return _buttonVideo;
            }
        }

        public ControlInput ButtonClose
        {
            get
            {
                return _buttonClose;
            }
        }

        /// <summary>
        /// Builds the countdown from parts, and a part is left out only while every larger part is
        /// zero. For example, 1h 0m 7s becomes "1"+H+" 0"+M+" 7"+S, while 0h 0m 42s shows seconds
        /// alone. TimeSpan.Hours excludes whole days. Any negative span shows the full text
        /// instead.
        /// </summary>
        public void UpdateNextRefillTimeText(TimeSpan timespan)
        {
            if (timespan >= TimeSpan.Zero)
            {
                _textNextRefillTime.text =
                    (timespan.Hours > 0 ? timespan.Hours + GlobalConstants.Text_MenuBuyFuel_TimeFormat_H + " " : string.Empty) +
                    ((timespan.Hours > 0 || timespan.Minutes > 0) ? timespan.Minutes + GlobalConstants.Text_MenuBuyFuel_TimeFormat_M + " " : string.Empty) +
                    timespan.Seconds + GlobalConstants.Text_MenuBuyFuel_TimeFormat_S;
            }
            else
            {
                _textNextRefillTime.text = GlobalConstants.Text_MenuBuyFuel_Full;
            }
        }

        public void UpdateExplanationText(string fuelPoints)
        {
            // The fuel amount is substituted into the localized explanation template through
            // string.Format.
            _textExplanation.text = string.Format(GlobalConstants.Text_Menu_FuelRefillExplanation, fuelPoints);
        }

        public void SetVideoButtonActive(bool active)
        {
            _buttonVideo.Enabled = active;
        }
    }
}
