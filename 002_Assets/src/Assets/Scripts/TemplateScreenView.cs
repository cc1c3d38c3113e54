/*
 * Turns clicks on one serialized ControlInput into a parameterless OnButtonClick event that the
 * screen controller listens to.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TaldeNor.UI;

namespace Game
{
    public class TemplateScreenView : ScreenView
    {
        [SerializeField]
        private ControlInput _button;
        
        public delegate void ButtonClickEventHandler ();
        public event ButtonClickEventHandler OnButtonClick;

        void Start()
        {
            // Removing before adding keeps at most one subscription of this handler.
            _button.OnInputClickEvent -= OnButtonClicked;
            _button.OnInputClickEvent += OnButtonClicked;
        }
        
        private void OnButtonClicked(IControlInput controlInput, PointerEventData eventData)
        {
            // Pointer data is dropped, and nothing is raised when no one has subscribed.
            if (OnButtonClick != null)
            {
                OnButtonClick();
            }
        }
    }
}
