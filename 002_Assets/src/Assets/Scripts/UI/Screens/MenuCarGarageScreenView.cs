/*
 * Builds and drives the garage car strip. It creates one thumbnail per entry in the background
 * controller's CarBehaviours, each paired by index with CarInstances. It tracks two indices into
 * those lists: the car being browsed and the car in use. It converts raw button clicks into typed
 * events carrying the matching car, and switches between the buy button, the select button and the
 * "selected" label according to ownership. A coroutine eases the scroll strip toward the clicked
 * thumbnail. Callers run CheckLoad before Setup.
 */
namespace Game.UI
{
    using Managers;
    using Behaviours;
    using Documents;
    using TaldeNor.DesignPatterns;
    using TaldeNor.UI;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class MenuCarGarageScreenView : ScreenView
    {
        /// <summary>
        /// The back event carries both the behaviour and the instance of the car in use. The
        /// thumbnail event adds a direction flag for the background's switch animation.
        /// </summary>
        public delegate void ButtonBackClickEventHandler(CarBehaviour carBehaviour, CarInstance carInstance);

        public delegate void ButtonBuyCarClickEventHandler(CarInstance carInstance);

        public delegate void ButtonSelectCarClickEventHandler(CarInstance carInstance);

        public delegate void ButtonCarThumbnailClickEventHandler(CarBehaviour carBehaviour, CarInstance carInstance, bool forward);

        // Props.
        [SerializeField]
        private ControlInput _buttonClose;

        [SerializeField]
        private ControlInput _buttonBuyCar;

        [SerializeField]
        private ControlInput _buttonSelectCar;

        /// <summary>
        /// Shown in place of the buy and select buttons when the browsed car is the one the user
        /// currently drives.
        /// </summary>
        [SerializeField]
        private GameObject _textSelectedCar;

        [SerializeField]
        private Text _textCarPrice;

        /// <summary>
        /// Price text colours for when the user can or cannot afford the browsed car.
        /// </summary>
        [SerializeField]
        private Color _colorBuyButtonTextActive;

        [SerializeField]
        private Color _colorBuyButtonTextInactive;

        [SerializeField]
        private Image _imagePanelCarModels;

        [SerializeField]
        private ScrollRect _scrollRectPanelCarModels;

        [SerializeField]
        private GameObject _panelCarModelsContent;

        [SerializeField]
        private CarGarageThumbnail _thumbnailPrefab;

        /// <summary>
        /// Kept after every generated thumbnail through SetAsLastSibling.
        /// </summary>
        [SerializeField]
        private GameObject _comingSoonThumbnail;

        // Vars.
        private List<CarGarageThumbnail> _listThumbnails;

        /// <summary>
        /// Rest position of the models panel, captured in Start; both tween directions are computed
        /// relative to it.
        /// </summary>
        private Vector3 _positionPanelCarModels;

        /// <summary>
        /// Index of the car being browsed, shared by CarBehaviours and CarInstances; Setup resets
        /// it to -1 until it finds the user's model.
        /// </summary>
        private int _currentShowingCar;

        /// <summary>
        /// Index of the car in use; back passes the car at this index, and buy or select copy the
        /// browsed index into it.
        /// </summary>
        private int _currentSelectedCar;

        private CarGarageThumbnail _currentThumbnail;

        /// <summary>
        /// Normalized horizontal scroll value the coroutine eases toward.
        /// </summary>
        private float _targetScrollRectPosition;

        public ControlInput ButtonClose
        {
            get
            {
                return _buttonClose;
            }
            set
            {
                _buttonClose = value;
            }
        }

        public ControlInput ButtonBuyCar
        {
            get
            {
                return _buttonBuyCar;
            }
            set
            {
                _buttonBuyCar = value;
            }
        }

        public event ButtonBackClickEventHandler OnButtonBackClick;

        public event ButtonBuyCarClickEventHandler OnButtonBuyCarClick;

        public event ButtonSelectCarClickEventHandler OnButtonSelectCarClick;

        public event ButtonCarThumbnailClickEventHandler OnButtonCarThumbnailClick;

        /// <summary>
        /// Raw button clicks are wired once for the view's lifetime; the controller attaches only
        /// to the typed events. The panel's anchored position is captured here, and the tweens
        /// depend on it.
        /// </summary>
        private void Start()
        {
            _buttonClose.OnInputClickEvent -= new OnInputClickDelegate(OnButtonBackClicked);
            _buttonClose.OnInputClickEvent += new OnInputClickDelegate(OnButtonBackClicked);

            _buttonBuyCar.OnInputClickEvent -= new OnInputClickDelegate(OnButtonBuyCarClicked);
            _buttonBuyCar.OnInputClickEvent += new OnInputClickDelegate(OnButtonBuyCarClicked);

            _buttonSelectCar.OnInputClickEvent -= new OnInputClickDelegate(OnButtonSelectCarClicked);
            _buttonSelectCar.OnInputClickEvent += new OnInputClickDelegate(OnButtonSelectCarClicked);

            _positionPanelCarModels = _imagePanelCarModels.rectTransform.anchoredPosition;
        }

        /// <summary>
        /// Builds the strip only on the first call; later calls find the list already present and
        /// do nothing. CarInstances must have at least as many entries as CarBehaviours, since both
        /// are read with the same counter.
        /// </summary>
        public void CheckLoad()
        {
            if (_listThumbnails == null)
            {
                _listThumbnails = new List<CarGarageThumbnail>();

                int currentCarModel = 0;

                foreach (CarBehaviour carBehaviour in MenuBackground3DScreenController.ScreenController.CarBehaviours)
                {
                    CarGarageThumbnail thumbnail = Instantiate(_thumbnailPrefab);

                    thumbnail.SetupCar(carBehaviour,
                        MenuBackground3DScreenController.ScreenController.CarInstances[currentCarModel], 
                        _scrollRectPanelCarModels);

                    // Setting transform.parent keeps the world transform, which changes local
                    // scale under a scaled canvas, so scale is reset to one right after.
                    thumbnail.transform.parent = _panelCarModelsContent.transform;
                    thumbnail.transform.localScale = Vector3.one;

                    thumbnail.SelectButton.OnInputClickEvent -= new OnInputClickDelegate(OnCarThumbnailClicked);
                    thumbnail.SelectButton.OnInputClickEvent += new OnInputClickDelegate(OnCarThumbnailClicked);
                    // The index stored in Tag is read back as an int on click to find the car in
                    // both lists.
                    thumbnail.SelectButton.Tag = currentCarModel;

                    _listThumbnails.Add(thumbnail);

                    currentCarModel++;
                }

                // New thumbnails are appended as children, so the coming-soon tile is moved to the
                // end after each build.
                _comingSoonThumbnail.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Resets the buttons to the buy-visible state and both indices to -1. It then activates
        /// the first thumbnail whose car class matches the user's model and deactivates every other
        /// one. If no car matches, both indices stay -1.
        /// </summary>
        public void Setup()
        {
            _buttonBuyCar.gameObject.SetActive(true);
            _buttonSelectCar.gameObject.SetActive(false);
            _textSelectedCar.gameObject.SetActive(false);

            _currentShowingCar = -1;
            _currentSelectedCar = -1;

            for (int i = 0; i < _listThumbnails.Count; i++)
            {
                CarBehaviour carBehaviour = MenuBackground3DScreenController.ScreenController.CarBehaviours[i];
                CarInstance carInstance = MenuBackground3DScreenController.ScreenController.CarInstances[i];

                // The -1 check makes only the first matching car count, even if several share the
                // class id.
                if (carInstance.CarClassId == UserManager.Instance.UserCarModel && _currentShowingCar == -1)
                {
                    _currentThumbnail = _listThumbnails[i];
                    _currentThumbnail.Activate();

                    _currentShowingCar = i;
                    _currentSelectedCar = i;

                    _textCarPrice.text = carInstance.CarClass.GetCarPrice().ToString();

                    // A non-empty OwnerGUID is treated as owned. Since this car is also the user's
                    // model, the selected label replaces both buttons.
                    if (carInstance.OwnerGUID != System.Guid.Empty)
                    {
                        _buttonBuyCar.gameObject.SetActive(false);
                        _buttonSelectCar.gameObject.SetActive(false);
                        _textSelectedCar.gameObject.SetActive(true);
                    }

                    SetupCarInfo(carBehaviour);
                    
                    MenuBackground3DScreenController.ScreenController.SwitchCar(carBehaviour, carInstance, (i > _currentShowingCar));
                }
                else
                {
                    _listThumbnails[i].Deactivate();
                }
            }

            // The scroll position is the selected index divided by the thumbnail count. For
            // example, index 2 of 5 gives 0.4, and the last of 5 gives 0.8.
            _scrollRectPanelCarModels.horizontalNormalizedPosition = _currentSelectedCar / ((float)_listThumbnails.Count);
        }

        /// <summary>
        /// Transition in slides the panel from 250 units below its rest position up to rest over
        /// 0.4 s; transition out does the reverse. Any running curve on the panel is stopped first
        /// so two tweens don't compete.
        /// </summary>
        public void StartTweensTransition(bool transitionIn)
        {
            if (transitionIn)
            {
                TweenManager.Instance.TryStopPositionCurve(_imagePanelCarModels);

                TweenManager.Instance.NewPositionCurve(_imagePanelCarModels, 
                    _positionPanelCarModels + new Vector3(0f, -250f, 0f), 
                    _positionPanelCarModels, 
                    0.4f, TweenManager.Easing.EaseOutCubic);
            }
            else
            {
                TweenManager.Instance.TryStopPositionCurve(_imagePanelCarModels);

                TweenManager.Instance.NewPositionCurve(_imagePanelCarModels,
                    _positionPanelCarModels,
                    _positionPanelCarModels + new Vector3(0f, -250f, 0f),
                    0.4f, TweenManager.Easing.EaseOutCubic);
            }
        }

        /// <summary>
        /// After a purchase the browsed car becomes the one in use, so both buttons are hidden and
        /// the selected label is shown.
        /// </summary>
        public void BuyCarSuccess()
        {
            _currentSelectedCar = _currentShowingCar;

            _buttonBuyCar.gameObject.SetActive(false);
            _buttonSelectCar.gameObject.SetActive(false);
            _textSelectedCar.gameObject.SetActive(true);
        }

        /// <summary>
        /// Passes the car in use, not the browsed one, so the controller can restore it on the
        /// background when leaving.
        /// </summary>
        private void OnButtonBackClicked(IControlInput controlInput, PointerEventData eventData)
        {
            if (OnButtonBackClick != null)
            {
                OnButtonBackClick(MenuBackground3DScreenController.ScreenController.CarBehaviours[_currentSelectedCar], MenuBackground3DScreenController.ScreenController.CarInstances[_currentSelectedCar]);
            }
        }

        /// <summary>
        /// Buy always refers to the car currently browsed.
        /// </summary>
        private void OnButtonBuyCarClicked(IControlInput controlInput, PointerEventData eventData)
        {
            if (OnButtonBuyCarClick != null)
            {
                OnButtonBuyCarClick(MenuBackground3DScreenController.ScreenController.CarInstances[_currentShowingCar]);
            }
        }

        /// <summary>
        /// Raises the event and then, whether or not anyone is subscribed, marks the browsed car as
        /// in use and shows the label.
        /// </summary>
        private void OnButtonSelectCarClicked(IControlInput controlInput, PointerEventData eventData)
        {
            if (OnButtonSelectCarClick != null)
            {
                OnButtonSelectCarClick(MenuBackground3DScreenController.ScreenController.CarInstances[_currentShowingCar]);
            }

            _currentSelectedCar = _currentShowingCar;

            _buttonSelectCar.gameObject.SetActive(false);
            _textSelectedCar.gameObject.SetActive(true);
        }

        /// <summary>
        /// Clicking the thumbnail already shown does nothing. Otherwise the event fires before the
        /// browsed index is updated, so the direction compares against the previous index; for
        /// example, showing 1 and clicking 3 sends forward as true.
        /// </summary>
        private void OnCarThumbnailClicked(IControlInput controlInput, PointerEventData eventData)
        {
            int tag = (int)controlInput.Tag;

            if (_currentShowingCar != tag)
            {
                CarBehaviour carBehaviour = MenuBackground3DScreenController.ScreenController.CarBehaviours[tag];
                CarInstance carInstance = MenuBackground3DScreenController.ScreenController.CarInstances[tag];

                if (OnButtonCarThumbnailClick != null)
                {
                    OnButtonCarThumbnailClick.Invoke(carBehaviour, carInstance, (tag > _currentShowingCar));
                }

                _currentShowingCar = tag;

                if (_currentThumbnail != null)
                {
                    _currentThumbnail.Deactivate();
                }

                // The clicked button is a child of its thumbnail, so the thumbnail component is
                // looked up on the button's parent.
                _currentThumbnail = ((ControlInput)controlInput).transform.parent.GetComponent<CarGarageThumbnail>();

                if (_currentThumbnail != null)
                {
                    _currentThumbnail.Activate();

                    // For example, tag 3 of 6 thumbnails gives a target of 0.5.
                    _targetScrollRectPosition = (tag / ((float)_listThumbnails.Count));

                    // Cancels any scroll still easing from an earlier click, so only one coroutine
                    // writes the scroll position.
                    StopAllCoroutines();
                    StartCoroutine(ScrollRectPositionCoroutine());
                }

                // For an owned car the buy button is hidden. The label shows if it is the user's
                // current model, otherwise the select button does.
                if (carInstance.OwnerGUID != System.Guid.Empty)
                {
                    _buttonBuyCar.gameObject.SetActive(false);

                    if (UserManager.Instance.UserCarModel == carInstance.CarClass.ClassId)
                    {
                        _buttonSelectCar.gameObject.SetActive(false);
                        _textSelectedCar.gameObject.SetActive(true);
                    }
                    else
                    {
                        _buttonSelectCar.gameObject.SetActive(true);
                        _textSelectedCar.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // For an unowned car the price is shown, and buying is enabled only if coins
                    // are at least the price. For example, 1200 coins against a price of 1500
                    // disables the button and uses the inactive colour.
                    _buttonBuyCar.gameObject.SetActive(true);
                    _buttonSelectCar.gameObject.SetActive(false);
                    _textSelectedCar.gameObject.SetActive(false);

                    int carPrice = carInstance.CarClass.GetCarPrice();

                    _textCarPrice.text = "" + carPrice;

                    if (UserManager.Instance.UserCoins >= carPrice)
                    {
                        _buttonBuyCar.Enabled = true;
                        _textCarPrice.color = _colorBuyButtonTextActive;
                    }
                    else
                    {
                        _buttonBuyCar.Enabled = false;
                        _textCarPrice.color = _colorBuyButtonTextInactive;
                    }
                }

                SetupCarInfo(carBehaviour);
            }
        }

        /// <summary>
        /// Each frame the scroll moves by a fraction 15×deltaTime of the remaining gap; at 60 fps
        /// that is 0.25. Lerp clamps that fraction at 1, so a long frame jumps straight to the
        /// target. The loop ends once the gap is within 0.0001.
        /// </summary>
        private IEnumerator ScrollRectPositionCoroutine()
        {
            while (Mathf.Abs(_scrollRectPanelCarModels.horizontalNormalizedPosition - _targetScrollRectPosition) > 0.0001f)
            {
                _scrollRectPanelCarModels.horizontalNormalizedPosition = Mathf.Lerp(_scrollRectPanelCarModels.horizontalNormalizedPosition, 
                    _targetScrollRectPosition, 
                    15f * Time.deltaTime);

                yield return null;
            }

            yield return null;
        }

        private void SetupCarInfo(CarBehaviour carBehaviour)
        {
        }
    }
}
