/*
 * Plays a one-shot win or lose pop on this object's Image. The image scales from a set size up to
 * unit scale, then fades out. The object is released through InstanceManager once both tweens have
 * had time to finish.
 */
using TaldeNor.DesignPatterns;
using TaldeNor.Instancing;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class FuelEffect : MonoBehaviour
    {
        [SerializeField]
        private Vector3 _effectOnInitialSize;
        [SerializeField]
        private float _effectOnScaleDuration;
        [SerializeField]
        private float _effectOnAlphaDuration;
        private Image _image;
        private Color _initialColor;

        [SerializeField]
        private Sprite _spriteWin;
        [SerializeField]
        private Sprite _spriteLose;


        /// <summary>
        /// The starting color is cached so that every StartEffect can restore full opacity after an
        /// earlier fade.
        /// </summary>
        public void Awake()
        {
            _image = gameObject.GetComponent<Image>();
            _initialColor = _image.color;
        }

        /// <summary>
        /// The alpha fade gets _effectOnScaleDuration as its last argument, and release is
        /// scheduled at the scale plus fade duration: a 0.2 s scale and a 0.5 s fade release at 0.7
        /// s.
        /// </summary>
        public void StartEffect(bool win)
        {
            _image.color = _initialColor;
            _image.overrideSprite = win ? _spriteWin : _spriteLose;

            if (win)
            {
                TweenManager.Instance.NewScaleCurve(_image, _effectOnInitialSize, Vector3.one, _effectOnScaleDuration, TweenManager.Easing.EaseInCubic);
                TweenManager.Instance.NewColorCurveAlpha(_image, 1.0f , 0.0f , _effectOnAlphaDuration, TweenManager.Easing.EaseOutCubic,_effectOnScaleDuration);
                Invoke("AutoDestroy", _effectOnScaleDuration + _effectOnAlphaDuration);
            }
            else
            {
                TweenManager.Instance.NewScaleCurve(_image, _effectOnInitialSize, Vector3.one, _effectOnScaleDuration, TweenManager.Easing.EaseInCubic);
                TweenManager.Instance.NewColorCurveAlpha(_image, 1.0f, 0.0f, _effectOnAlphaDuration, TweenManager.Easing.EaseOutCubic, _effectOnScaleDuration);
                Invoke("AutoDestroy", _effectOnScaleDuration + _effectOnAlphaDuration);
            }
        }


        private void AutoDestroy()
        {
            InstanceManager.Instance.Release(gameObject);
        }
    }
}
