/*
 * Fades a screen by setting the alpha of CanvasGroups on its canvases. BeginTransition gathers the
 * groups, adding one where a canvas has none, and activates an incoming screen at alpha 0. Each
 * DoTransition call then sets alpha to t.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TaldeNor.UI
{
    public class ScreenTransitionAlpha : ScreenTransition
    {
        private List<CanvasGroup> _canvasGroups;

        public ScreenTransitionAlpha() : base()
        {
            _canvasGroups = new List<CanvasGroup>();
        }

        public override void BeginTransition()
        {
            foreach (Canvas screenCanvas in _screenController.View.GetCanvasList())
            {
                CanvasGroup canvasGroup = screenCanvas.gameObject.GetComponent<CanvasGroup>();
                // A group created here is always faded, while an existing one is faded only if its
                // canvas has no IgnoreCanvasGroup component.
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
            }
            else
            {
                SetAlpha(1.0f);
            }
        }
        
        public override void DoTransition(float t, bool lastFrame)
        {
            // Alpha follows t directly, so t 0.25 gives alpha 0.25.
            SetAlpha(t);
            if (lastFrame)
            {
                if (!_isTransitionIn)
                {
                    _screenController.ActivateScreen(false);
                }
                // Resetting to 1 after an outgoing screen is deactivated means it starts opaque
                // when it is next shown.
                SetAlpha(1.0f);
            }
        }

        private void SetAlpha(float alpha)
        {
            foreach (CanvasGroup canvasGroup in _canvasGroups)
            {
                canvasGroup.alpha = alpha;
            }
        }
    }
}
