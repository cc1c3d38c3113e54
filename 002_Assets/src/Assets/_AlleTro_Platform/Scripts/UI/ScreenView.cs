/*
 * Base for a screen's UI object that caches the Canvas, ControlInput and Toggle components found
 * under it and switches their interactivity as a group. OnFinishedLoading fills the three lists
 * and has to run before any other instance member reads them. Transitions read the canvas list,
 * and controllers enable or disable all controls at once. BlockInput paired with
 * RestoreBlockedInput saves and later puts back each control's own state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TaldeNor.Utils;

namespace TaldeNor.UI
{
    public abstract class ScreenView : MonoBehaviour
    {
        private List<Canvas> _screenCanvases;
        private List<ControlInput> _controlInputs;
        private List<Toggle> _toggles;
        /// <summary>
        /// States saved by BlockInput, read and emptied by RestoreBlockedInput.
        /// </summary>
        private Dictionary<Toggle, bool> _togglesState = new Dictionary<Toggle, bool>();
        private Dictionary<IControlInput, bool> _controlInputsState = new Dictionary<IControlInput, bool>();

        private struct ControlInputStatus
        {
            public bool Active;
            public IControlInput Control;
            public Toggle ToggleControl;
        }

        /// <summary>
        /// The controller argument is not used here, and each call replaces the lists with fresh
        /// searches of this object's hierarchy.
        /// </summary>
        public void OnFinishedLoading(ScreenController screenControllerSource)
        {
            _screenCanvases = new List<Canvas>();
            Scene.SearchForAllComponentsInHierarchy<Canvas>(gameObject, ref _screenCanvases);
            _controlInputs = new List<ControlInput>();
            Scene.SearchForAllComponentsInHierarchy<ControlInput>(gameObject, ref _controlInputs);
            _toggles = new List<Toggle>();
            Scene.SearchForAllComponentsInHierarchy<Toggle>(gameObject, ref _toggles);
        }
        
        public List<Canvas> GetCanvasList()
        {
            // Returns the cached list itself rather than a copy, so a caller's changes reach every
            // later user.
            return _screenCanvases;
        }
        
        /// <summary>
        /// Reuses an existing ControlInput on the object or adds one, then lists it; calling this
        /// twice for the same object lists it twice.
        /// </summary>
        public ControlInput RegisterAndCreateControlInput(GameObject objectToRegister)
        {
            ControlInput controlInput = objectToRegister.GetComponent<ControlInput>();
            if (controlInput == null) 
            {
                controlInput = objectToRegister.AddComponent<ControlInput>();
            }
            _controlInputs.Add(controlInput);
            return controlInput;
        }
        
        public void UnregisterAndDestroyControlInput(GameObject objectToUnregister)
        {
            // Only looks at the object itself, not its children, and removes one listed entry per
            // call before destroying the component.
            ControlInput controlInput = objectToUnregister.GetComponent<ControlInput>();
            if (controlInput != null)
            {
                _controlInputs.Remove(controlInput);
                UnityEngine.Object.Destroy(controlInput);
            }
        }

        /// <summary>
        /// Searches the object and all its children, inactive ones included, then adds each hit and
        /// returns the found list.
        /// </summary>
        public List<ControlInput> RegisterControlInput(GameObject objectToRegister)
        {
            List<ControlInput> controlInput = new List<ControlInput>();
            objectToRegister.GetComponentsInChildren(true, controlInput);
            for (int i = 0; i < controlInput.Count; ++i)
            {
                ControlInput control = controlInput[i];
                _controlInputs.Add(control);
            }
            return controlInput;
        }

        public void UnregisterControlInput(GameObject objectToUnregister)
        {
            List<ControlInput> controlInput = new List<ControlInput>();
            objectToUnregister.GetComponentsInChildren(true, controlInput);
            for (int i = 0; i < controlInput.Count; ++i)
            {
                ControlInput control = controlInput[i];
                _controlInputs.Remove(control);
            }
        }

        /// <summary>
        /// Rebuilds only the control and toggle lists, and keeps the canvas list from
        /// OnFinishedLoading.
        /// </summary>
        public void RecomputeRegisteredControlInputs()
        {
            _controlInputs = new List<ControlInput>();
            Scene.SearchForAllComponentsInHierarchy<ControlInput>(gameObject, ref _controlInputs);
            _toggles = new List<Toggle>();
            Scene.SearchForAllComponentsInHierarchy<Toggle>(gameObject, ref _toggles);
        }

        public void SetControlsInputActive(bool bState)
        {
            foreach (IControlInput control in _controlInputs)
            {
                if (control != null)
                {
                    control.Enabled = bState;
                }
            }
            foreach (Toggle toggle in _toggles)
            {
                toggle.interactable = bState;
            }
        }

        public void BlockInput()
        { 
            // Clearing first means each call saves the current states. A second call before
            // RestoreBlockedInput saves already-disabled states, so those controls stay disabled
            // after the restore.
            _controlInputsState.Clear();
            _togglesState.Clear();
            
            foreach (IControlInput control in _controlInputs)
            {
                // ContainsKey skips a control listed more than once, keeping the state saved for
                // its first entry before it was disabled.
                if (control != null && !_controlInputsState.ContainsKey(control))
                {
                    // Save state
                    _controlInputsState.Add(control, control.Enabled);
                    control.Enabled = false;
                }
            }
            foreach (Toggle toggle in _toggles)
            {
                if (toggle != null)
                {
                    try
                    {
                        // Add throws for a toggle listed twice, and the catch skips that duplicate
                        // while keeping the state saved the first time.
                        _togglesState.Add(toggle, toggle.interactable);
                        toggle.interactable = false;
                    }
                    catch (Exception) 
                    {
                    }
                }
            }
        }

        public void RestoreBlockedInput()
        {
            foreach (IControlInput control in _controlInputs)
            {
                if (control != null)
                {
                    // Restore state
                    if (_controlInputsState.ContainsKey(control))
                    {
                        control.Enabled = _controlInputsState[control];
                    }
                    else
                    {
                        // Controls with no saved state, such as ones registered after BlockInput,
                        // end up enabled. For example, a button disabled before blocking stays
                        // disabled here, while a newly registered one turns on.
                        control.Enabled = true;                        
                    }
                }
            }
            foreach (Toggle toggle in _toggles)
            {
                if (toggle != null)
                {
                    if (_togglesState.ContainsKey(toggle))
                    {
                        toggle.interactable = _togglesState[toggle];
                    }
                    else
                    {
                        toggle.interactable = true;
                    }
                }
            }
            _controlInputsState.Clear();
            _togglesState.Clear();
        }

        /// <summary>
        /// Returns true only when the object exists and has a Button component to change.
        /// </summary>
        public static bool SetInteractableButton(GameObject button, bool enable)
        {
            if (button != null)
            {
                Button buttonComp = button.GetComponent<Button>();
                if (buttonComp != null)
                {
                    buttonComp.interactable = enable;
                    return true;
                }
            }
            return false;
        }

        public static bool IsButtonInteractable(GameObject button)
        {
            if (button != null)
            {
                Button buttonComp = button.GetComponent<Button>();
                if (buttonComp != null)
                {
                    return buttonComp.interactable;
                }
            }
            // A null object or a missing Button also gives false, so this result can't tell them
            // apart from a non-interactable button.
            return false;
        }
    }
    
}
