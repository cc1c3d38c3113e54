/*
 * Fades and scales a screen at once. Alpha follows t on the gathered CanvasGroups, while every
 * canvas's scaleFactor moves from the constructor's scale to 1. Group gathering and activation
 * match the alpha-only transition, and on the last frame both alpha and scale are restored to 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TaldeNor.UI
{
    public class ScreenTransitionAlphaScale : ScreenTransition
    {
        private List<CanvasGroup> _canvasGroups;
        /// <summary>
        /// Starting scaleFactor for an incoming screen, which is the value reached at t 0.
        /// </summary>
        private float _scale;

        public ScreenTransitionAlphaScale(float scale) : base()
        {
            _canvasGroups = new List<CanvasGroup>();
            _scale = scale;
        }

        public override void BeginTransition()
        {
            foreach (Canvas screenCanvas in _screenController.View.GetCanvasList())
            {
                CanvasGroup canvasGroup = screenCanvas.gameObject.GetComponent<CanvasGroup>();
                // New groups always join, and existing ones join only when the canvas has no
                // IgnoreCanvasGroup component.
                if (canvasGroup == null)
                {
                    canvasGroup = screenCanvas.gameObject.AddComponent<CanvasGroup>();
                    _canvasGroups.Add(canvasGroup);
                }
                else if (screenCanvas.gameObject.GetComponent<IgnoreCanvasGroup>() == null)
                {
                    _canvasGroups.Add(canvasGroup);
                }   
            }
            
            if (_isTransitionIn)
            {
                _screenController.ActivateScreen(true);
                SetAlpha(0.0f);
                SetScale(_scale);
            }
            else
            {
                SetAlpha(1.0f);
                SetScale(1.0f);
            }
        }
        
        public override void DoTransition(float t, bool lastFrame)
        {
            SetAlpha(t);
            // Linear interpolation: with _scale 0.8 and t 0.5, the factor is 0.8 + (1 - 0.8) * 0.5
            // = 0.9.
            SetScale(Mathf.Lerp(_scale, 1.0f, t));
            if (lastFrame)
            {
                if (!_isTransitionIn)
                {
                    _screenController.ActivateScreen(false);
                }
                SetAlpha(1.0f);
                SetScale(1.0f);
            }
        }
        
        private void SetAlpha(float alpha)
        {
            foreach (CanvasGroup canvasGroup in _canvasGroups)
            {
                canvasGroup.alpha = alpha;
            }
        }
        
        private void SetScale(float scale)
        {
            // Scaling covers every canvas in the view's list, including those whose group is left
            // out of fading.
            foreach (Canvas screenCanvas in _screenController.View.GetCanvasList())
            {
                screenCanvas.scaleFactor = scale;
            }
        }
    }
}
