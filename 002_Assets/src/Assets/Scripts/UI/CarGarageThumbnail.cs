/*
 * A selectable car tile in a garage list. SetupCar fills in the car's thumbnail, name and scroll
 * area. Activate and Deactivate slide the tile between two fixed positions while swapping its
 * active and inactive backgrounds. The CarBehaviour passed to SetupCar is kept and exposed through
 * Car.
 */
using Game.Behaviours;
using Game.Documents;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class CarGarageThumbnail : MonoBehaviour
    {
        [SerializeField]
        private GameObject _backgroundInactive;
        [SerializeField]
        private GameObject _backgroundActive;
        [SerializeField]
        private Image _carImage;
        [SerializeField]
        private ControlInput _selectButton;
        [SerializeField]
        private NonDrawingGraphic _mobileRect;

        [SerializeField]
        private Vector3 _positionInactive;
        [SerializeField]
        private Vector3 _positionActive;

        [SerializeField]
        private Text _textCarName;

        [SerializeField]
        private float _transitionSeconds = 0.1f;

        private CarBehaviour _carBehaviour;

        public CarBehaviour Car
        {
            get
            {
                return _carBehaviour;
            }
        }

        public ControlInput SelectButton
        {
            get
            {
                return _selectButton;
            }
        }

        /// <summary>
        /// Every tile starts with the inactive look until Activate is called.
        /// </summary>
        public void Awake()
        {
            _backgroundActive.SetActive(false);
            _backgroundInactive.SetActive(true);
        }

        /// <summary>
        /// The sprite comes from the behaviour, while the display name comes from the instance's
        /// car class. scrollRect is handed to the select button and may be null.
        /// </summary>
        public void SetupCar(CarBehaviour carBehaviour, CarInstance carInstance, ScrollRect scrollRect = null)
        {
            _carImage.overrideSprite = carBehaviour.Thumbnail;
            _textCarName.text = carInstance.CarClass.DisplayName;

            _carBehaviour = carBehaviour;
            _selectButton.ScrollRect = scrollRect;
        }

        /// <summary>
        /// Any running position curve is stopped first; the new one always starts at
        /// _positionInactive rather than at the rect's current position.
        /// </summary>
        public void Activate()
        {
            TweenManager.Instance.TryStopPositionCurve(_mobileRect);
            TweenManager.Instance.NewPositionCurve(_mobileRect, _positionInactive, _positionActive, _transitionSeconds, TweenManager.Easing.EaseOutCubic);
            _backgroundInactive.SetActive(false);
            _backgroundActive.SetActive(true);

        }

        /// <summary>
        /// Mirror of Activate: slides from _positionActive back to _positionInactive and restores
        /// the inactive background.
        /// </summary>
        public void Deactivate()
        {
            TweenManager.Instance.TryStopPositionCurve(_mobileRect);
            TweenManager.Instance.NewPositionCurve(_mobileRect, _positionActive, _positionInactive, _transitionSeconds, TweenManager.Easing.EaseOutCubic);
            _backgroundInactive.SetActive(true);
            _backgroundActive.SetActive(false);
        }

    }
}
