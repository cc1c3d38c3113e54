/*
 * Sets up a message screen in one of three layouts: no buttons, one centred button, or two buttons
 * placed left and right. Each Configure method writes the text and the visibility of every
 * optional element, so a layout does not depend on the one before it. The background's alpha is
 * read from the inspector-set colour in Start and reused whenever a dark background is asked for.
 * Callers attach their handlers to the exposed ControlInput properties.
 */
using UnityEngine;
using UnityEngine.UI;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;

namespace Game.UI
{
    public class GenericMessageScreenView : ScreenView
    {
        [SerializeField]
        private Image _backgroundImage;
        [SerializeField]
        private Image _characterImage;

        [SerializeField]
        private Text _textTapToContinue;

        [SerializeField]
        private RectTransform _positionLeft;

        [SerializeField]
        private RectTransform _positionCenter;

        [SerializeField]
        private RectTransform _positionRight;

        [SerializeField]
        private ControlInput _backgroundButton;

        [SerializeField]
        private ControlInput _button1;

        [SerializeField]
        private ControlInput _button2;

        [SerializeField]
        private Text _textButton1;

        [SerializeField]
        private Text _textButton2;

        [SerializeField]
        private Text _text;

        /// <summary>
        /// Opacity of the background as set up on the prefab. Configure methods choose between this
        /// value and 0 rather than hard-coding a level.
        /// </summary>
        private float _backgroundAlpha;

        public ControlInput Button1
        {
            get
            {
                return _button1;
            }
        }

        public ControlInput Button2
        {
            get
            {
                return _button2;
            }
        }

        public ControlInput BackgroundButton
        {
            get
            {
                return _backgroundButton;
            }
        }

        private void Start()
        {
            // Start must run before any Configure call that asks for the dark background. Until
            // then this field is 0 and the background stays fully transparent.
            _backgroundAlpha = _backgroundImage.color.a;
        }

        /// <summary>
        /// With no buttons the background button is the only way to respond, so it is always
        /// enabled here, together with the tap-to-continue hint.
        /// </summary>
        public void Configure0Buttons(string text, bool hasBlackBackground, bool showCharacter = true)
        {
            _text.text = text;

            // Enable
            _characterImage.gameObject.SetActive(showCharacter);
            _textTapToContinue.gameObject.SetActive(true);
            _backgroundButton.gameObject.SetActive(true);

            // Disable
            _button1.gameObject.SetActive(false);
            _button2.gameObject.SetActive(false);

            // Set black background color
            Color color = _backgroundImage.color;
            // For example, with a prefab alpha of 0.6, true gives 0.6 and false gives 0; the RGB
            // channels are left untouched.
            color.a = hasBlackBackground ? _backgroundAlpha : 0;
            _backgroundImage.color = color;
        }

        public void Configure1Button(string text, string textButton, bool canBeClosed, bool hasBlackBackground, bool showCharacter = true)
        {
            _text.text = text;

            // Enable
            _characterImage.gameObject.SetActive(showCharacter);
            _button1.gameObject.SetActive(true);
            // Moves the shared first button to the centre anchor, because Configure2Buttons may
            // have left it at the left anchor.
            _button1.GetComponent<RectTransform>().position = _positionCenter.position;
            _textButton1.text = textButton;

            // Disable
            _button2.gameObject.SetActive(false);
            _textTapToContinue.gameObject.SetActive(false);
            // When canBeClosed is false, the user can only respond through button 1.
            _backgroundButton.gameObject.SetActive(canBeClosed);

            // Set black background color
            Color color = _backgroundImage.color;
            color.a = hasBlackBackground ? _backgroundAlpha : 0;
            _backgroundImage.color = color;
        }

        public void Configure2Buttons(string text, string textButton1, string textButton2, bool canBeClosed, bool hasBlackBackground, bool showCharacter = true)
        {
            _text.text = text;

            // Enable
            _characterImage.gameObject.SetActive(showCharacter);
            _button1.gameObject.SetActive(true);
            // Uses world positions from the anchor transforms, so the buttons follow the anchors
            // wherever they sit in the layout.
            _button1.GetComponent<RectTransform>().position = _positionLeft.position;
            _textButton1.text = textButton1;

            _button2.gameObject.SetActive(true);
            _button2.GetComponent<RectTransform>().position = _positionRight.position;
            _textButton2.text = textButton2;

            // Disable
            _textTapToContinue.gameObject.SetActive(false);
            _backgroundButton.gameObject.SetActive(canBeClosed);

            // Set black background color
            Color color = _backgroundImage.color;
            color.a = hasBlackBackground ? _backgroundAlpha : 0;
            _backgroundImage.color = color;
        }
    }
}
