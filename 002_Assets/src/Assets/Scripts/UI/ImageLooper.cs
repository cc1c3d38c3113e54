using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    /// <summary>
    /// Flip-book animation of an Image: shows its sprites one after another, once or in a loop, then hides the
    /// object. Runs on unscaled time, so it plays through slow motion.
    /// </summary>
    public class ImageLooper : MonoBehaviour
    {
        [SerializeField]
        private Image _image;
        [SerializeField]
        private Sprite[] _sprites;
        [SerializeField]
        private float _framesPerSecond = 30.0f;

        private bool _playing;
        private bool _once;
        private bool _deactivateOnNextLoop;
        private float _delay;
        private float _timer;

        private int FrameCount
        {
            get { return Mathf.Max(1, _sprites.Length); }
        }

        void Update()
        {
            if (!_playing)
            {
                return;
            }

            if (_delay > 0.0f)
            {
                _delay -= Time.unscaledDeltaTime;
                if (_delay > 0.0f)
                {
                    return;
                }
                _image.enabled = true;
            }

            _timer += Time.unscaledDeltaTime;
            float loopDuration = FrameCount / _framesPerSecond;
            if (_timer >= loopDuration)
            {
                if (_once || _deactivateOnNextLoop)
                {
                    StopAnimationAndDeactivate();
                    return;
                }
                _timer = Mathf.Repeat(_timer, loopDuration);
            }
            ShowFrame((int)(_timer * _framesPerSecond));
        }

        public void ActivateAndStartAnimation(bool once)
        {
            ActivateAndStartAnimationDelayed(0.0f, once);
        }

        public void ActivateAndStartAnimationDelayed(float delaySeconds, bool once)
        {
            gameObject.SetActive(true);
            _playing = true;
            _once = once;
            _deactivateOnNextLoop = false;
            _delay = delaySeconds;
            _timer = 0.0f;
            _image.enabled = delaySeconds <= 0.0f;
            ShowFrame(0);
        }

        public void StopAnimationAndDeactivate()
        {
            _playing = false;
            gameObject.SetActive(false);
        }

        public void DeactivateOnNextAnimationLoop(bool value)
        {
            _deactivateOnNextLoop = value;
        }

        private void ShowFrame(int frame)
        {
            if (_sprites.Length > 0)
            {
                _image.overrideSprite = _sprites[Mathf.Min(frame, _sprites.Length - 1)];
            }
        }
    }
}
