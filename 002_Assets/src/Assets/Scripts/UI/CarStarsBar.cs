/*
 * Shows a rating as a row of star images: the first N use the active sprite and color, and the
 * rest use the inactive ones. The last count is kept so that re-enabling redraws it.
 */
using Game.Behaviours;
using Game.Documents;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class CarStarsBar : MonoBehaviour
    {
        [SerializeField]
        private Image[] _stars;

        [SerializeField]
        private Sprite _spriteActive;
        [SerializeField]
        private Sprite _spriteInactive;

        [SerializeField]
        private Color _colorActive;
        [SerializeField]
        private Color _colorInactive;

        private int _numActiveStars;

        /// <summary>
        /// Start runs after the first OnEnable, so the bar begins at zero stars.
        /// </summary>
        public void Start()
        {
            SetStars(0);
        }

        public void OnEnable()
        {
            SetStars(_numActiveStars);
        }

        /// <summary>
        /// With 5 stars and a count of 3, indexes 0 to 2 are active and 3 to 4 inactive. A zero or
        /// negative count leaves all inactive, and a count above the length activates all.
        /// </summary>
        public void SetStars(int numActiveStars)
        {
            _numActiveStars = numActiveStars;
            for (int i = 0; i < _stars.Length; i++ )
            {
                if (i < numActiveStars)
                {
                    ActivateStar(i);
                }
                else
                {
                    DeactivateStar(i);
                }
            }
        }

        private void ActivateStar(int i)
        {
            _stars[i].overrideSprite = _spriteActive;
            _stars[i].color = _colorActive;
        }

        private void DeactivateStar(int i)
        {
            _stars[i].overrideSprite = _spriteInactive;
            _stars[i].color = _colorInactive;
        }
    }
}
