/*
 * Runs a UI screen system in which each screen is a ScreenController whose content is loaded as an
 * additive Unity scene, registered, and then shown on numbered channels that each keep their own
 * stack of shown screens. LoadScreenAsync starts a load and registers the controller at once.
 * Update polls the loads and hands finished ones to OnScreenLoaded, advances timed transitions,
 * and drains per-channel queues of show requests made while a channel was busy. ShowScreenInternal
 * pushes a screen onto a channel, playing an out-transition on the previous top and an
 * in-transition on the new one; CloseScreen pops it and plays the reverse. When an out-transition
 * ends, HandleTransitionOutEnd applies the show mode, and CloseScreenInternal keeps or unloads the
 * screen according to its persistence hint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using TaldeNor.DesignPatterns;
using TaldeNor.Utils;

namespace TaldeNor.UI
{
    /// <summary>
    /// Single manager for all screens; Awake must run before any other member is used, because it
    /// creates the root object and every bookkeeping collection.
    /// </summary>
    public class ScreenManager : Singleton<ScreenManager>
    {
        /// <summary>
        /// Decides what happens to the previous top screen once its out-transition ends. Push keeps
        /// it in the stack under the new one, Replace removes only it, and ReplaceAll removes it
        /// and every entry below it (see HandleTransitionOutEnd).
        /// </summary>
        public enum ShowMode
        {
            Replace,
            ReplaceAll,
            Push
        }

        /// <summary>
        /// Read from ScreenController.Persistence and resolved in CloseScreenInternal when a screen
        /// leaves all stacks; Default defers to DefaultPersistence.
        /// </summary>
        public enum PersistenceHint
        {
            Default,
            /// <summary>
            /// Destroys the screen's objects and unloads its scene on close, so the next show needs
            /// a new load.
            /// </summary>
            UnloadAlways,
            /// <summary>
            /// Leaves the screen loaded and registered after close, so it can be shown again
            /// without loading.
            /// </summary>
            KeepAlways,
        }

        /// <summary>
        /// Settings for one show request. A copy travels with each stack and queue entry, and
        /// CloseScreen later reuses the stored copy to pick the reverse transitions.
        /// </summary>
        public struct ShowParameters
        {
            /// <summary>
            /// Never assigned here, so it holds the zero value: channel 0, zero offsets, no
            /// waiting, null transitions, zero duration and mode Replace. Replace is the enum's
            /// first member, not the constructor's Push default.
            /// </summary>
            public static ShowParameters Defaults;

            /// <summary>
            /// Also becomes the sorting order of every canvas in the shown screen, so higher
            /// channels draw on top.
            /// </summary>
            private int _channel;
            private float _offsetX;
            private float _offsetY;
            /// <summary>
            /// When set, the show is deferred until no registered screen is still loading, not only
            /// the one being shown.
            /// </summary>
            private bool _waitForAllPendingLoads;
            private ShowMode _mode;
            private ScreenTransition _transitionIn;
            private ScreenTransition _transitionOut;
            /// <summary>
            /// Seconds of unscaled time. With a transition and a duration of 0, the transition
            /// finishes on its first update.
            /// </summary>
            private float _transitionDuration;

            public ShowParameters(int channel = 0, float offsetX = 0, float offsetY = 0,
                bool waitForAllPendingLoads = false,
                ShowMode mode = ShowMode.Push,
                float transitionDuration = 0.0f,
                ScreenTransition transitionIn = null,
                ScreenTransition transitionOut = null)
            {
                _channel = channel;
                _offsetX = offsetX;
                _offsetY = offsetY;
                _waitForAllPendingLoads = waitForAllPendingLoads;
                _mode = mode;
                _transitionDuration = transitionDuration;
                _transitionIn = transitionIn;
                _transitionOut = transitionOut;
            }

            public int Channel
            {
                get { return _channel; }
            }

            public float OffsetX
            {
                get { return _offsetX; }
            }

            public float OffsetY
            {
                get { return _offsetY; }
            }

            public bool WaitForAllPendingLoads
            {
                get { return _waitForAllPendingLoads; }
            }

            public ShowMode Mode
            {
                get { return _mode; }
            }

            public ScreenTransition TransitionIn
            {
                get { return _transitionIn; }
            }

            public ScreenTransition TransitionOut { get { return _transitionOut; } }

            public float TransitionDuration
            {
                get { return _transitionDuration; }
            }
        }

        /// <summary>
        /// Reduced settings for popups: ShowScreenPopup supplies the channel, Push mode and no
        /// waiting for other loads.
        /// </summary>
        public struct ShowParametersPopup
        {
            public static ShowParameters Defaults;

            private float _offsetX;
            private float _offsetY;
            private ScreenTransition _transitionIn;
            private ScreenTransition _transitionOut;
            private float _transitionDuration;

            public ShowParametersPopup(float offsetX = 0, float offsetY = 0,
                float transitionDuration = 0.0f,
                ScreenTransition transitionIn = null,
                ScreenTransition transitionOut = null)
            {
                _offsetX = offsetX;
                _offsetY = offsetY;
                _transitionDuration = transitionDuration;
                _transitionIn = transitionIn;
                _transitionOut = transitionOut;
            }

            public float OffsetX
            {
                get { return _offsetX; }
            }

            public float OffsetY
            {
                get { return _offsetY; }
            }

            public ScreenTransition TransitionIn
            {
                get { return _transitionIn; }
            }

            public ScreenTransition TransitionOut { get { return _transitionOut; } }

            public float TransitionDuration
            {
                get { return _transitionDuration; }
            }
        }

        /// <summary>
        /// Raised by LoadScreenAsync after the controller component exists but before its scene
        /// load starts.
        /// </summary>
        public delegate void ScreenLoadRequestEventHandler(ScreenController screenController);

        public event ScreenLoadRequestEventHandler OnScreenLoadRequest;

        /// <summary>
        /// Raised from OnScreenLoaded after the scene content is moved under the controller and its
        /// view is found, before any stored show request is replayed.
        /// </summary>
        public delegate void ScreenLoadFinishEventHandler(ScreenController screenController);

        public event ScreenLoadFinishEventHandler OnScreenLoadFinish;

        /// <summary>
        /// The first argument is the screen being shown or revealed and the second the one going
        /// away. Either may be null, e.g. a null first argument when the last screen of a channel
        /// closes.
        /// </summary>
        public delegate void ScreenTransitionRequestEventHandler(ScreenController screenControllerIn,
            ScreenController screenControllerOut, float duration, bool isCloseScreen);

        public event ScreenTransitionRequestEventHandler OnScreenTransitionRequest;

        /// <summary>
        /// Raised from CreateTransition for each screen entering or leaving, whether or not a
        /// transition object is given.
        /// </summary>
        public delegate void ScreenTransitionBeginEventHandler(ScreenController screenController, bool isTransitionIn);

        public event ScreenTransitionBeginEventHandler OnScreenTransitionBegin;

        /// <summary>
        /// t runs from 0 to 1 for screens coming in and from 1 to 0 for screens going out; the
        /// final call reports exactly 1 or 0.
        /// </summary>
        public delegate void ScreenTransitionProgressEventHandler(ScreenController screenController, bool isTransitionIn,
            float t);

        public event ScreenTransitionProgressEventHandler OnScreenTransitionProgress;

        /// <summary>
        /// Raised when a timed transition completes, or immediately inside CreateTransition when no
        /// transition object is given.
        /// </summary>
        public delegate void ScreenTransitionEndEventHandler(ScreenController screenController, bool isTransitionIn);

        public event ScreenTransitionEndEventHandler OnScreenTransitionEnd;

        /// <summary>
        /// Raised from OnScreenUnload before the controller's destroy hook runs and before its
        /// GameObject and scene are removed.
        /// </summary>
        public delegate void ScreenUnloadRequestEventHandler(ScreenController screenController);

        public event ScreenUnloadRequestEventHandler OnScreenUnloadRequest;

        /// <summary>
        /// Popups take channels from this value upward, one per open popup, so their canvases sort
        /// above ordinary channels kept below it.
        /// </summary>
        private const int FirstPopupChannel = 10000;

        /// <summary>
        /// Optional. Update shows it while _showLoadingScreenCounter is above zero and hides it at
        /// zero.
        /// </summary>
        [SerializeField] private GameObject _loadingScreenRoot;

        /// <summary>
        /// Parent of every controller GameObject created by LoadScreenAsync.
        /// </summary>
        private GameObject _rootScreens;

        /// <summary>
        /// Holds only loads still in progress; UpdateSceneAsyncLoads removes each entry once its
        /// operation reports done.
        /// </summary>
        private Dictionary<ScreenController, AsyncOperation> _asyncLoadingScenes;
        /// <summary>
        /// Every registered screen, loading or loaded, with its loading and pending-show state.
        /// ShowScreen treats a controller absent here as invalid.
        /// </summary>
        private Dictionary<ScreenController, ScreenEntry> _screens;
        /// <summary>
        /// Controllers grouped by their concrete type, in load order; GetScreen returns the first
        /// of each list.
        /// </summary>
        private Dictionary<Type, List<ScreenController>> _screensByType;
        /// <summary>
        /// Sorted by channel number, so Update and the lookup loops visit lower channels first.
        /// Channels are created on first show and never removed.
        /// </summary>
        private SortedDictionary<int, ChannelEntry> _channels;
        /// <summary>
        /// Channel numbers of open popups, most recent on top. Its count is the number of popups
        /// shown and not yet closed.
        /// </summary>
        private Stack<int> _popupChannels;
        /// <summary>
        /// At most one running transition per controller, keyed by that controller.
        /// </summary>
        private Dictionary<ScreenController, TransitionState> _activeTransitions;
        /// <summary>
        /// Collects finished transitions during UpdateTransitions, because a dictionary cannot be
        /// changed while it is enumerated.
        /// </summary>
        private List<ScreenController> _transitionsToRemove;

        /// <summary>
        /// Number of loads started with showLoadingScreen that have not finished yet.
        /// </summary>
        private int _showLoadingScreenCounter;
        /// <summary>
        /// Used whenever a screen's own hint is Default; starts as KeepAlways.
        /// </summary>
        private PersistenceHint _defaultScreenPersistence = PersistenceHint.KeepAlways;

        public PersistenceHint DefaultPersistence
        {
            get { return _defaultScreenPersistence; }
            set { _defaultScreenPersistence = value; }
        }

        /// <summary>
        /// Allocates all shared state. Apart from the _channels check in
        /// IsInTransitionOrLoadingState, no member checks these for null.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _rootScreens = new GameObject("Screens");

            _asyncLoadingScenes = new Dictionary<ScreenController, AsyncOperation>();
            _screens = new Dictionary<ScreenController, ScreenEntry>();
            _screensByType = new Dictionary<Type, List<ScreenController>>();
            _channels = new SortedDictionary<int, ChannelEntry>();
            _popupChannels = new Stack<int>();
            _activeTransitions = new Dictionary<ScreenController, TransitionState>();
            _transitionsToRemove = new List<ScreenController>();

            _showLoadingScreenCounter = 0;
        }

        /// <summary>
        /// Runs every frame. It first finishes completed loads, so a screen loaded this frame can
        /// start its show in the same frame. It then advances transitions with unscaled time, so a
        /// timeScale of 0 does not freeze them. Finally it syncs the loading screen and releases
        /// one queued show per idle channel.
        /// </summary>
        private void Update()
        {
            UpdateSceneAsyncLoads();

            UpdateTransitions(Time.unscaledDeltaTime);

            if (_loadingScreenRoot != null)
            {
                if (_showLoadingScreenCounter == 0 && _loadingScreenRoot.activeSelf)
                {
                    _loadingScreenRoot.SetActive(false);
                }

                if (_showLoadingScreenCounter > 0 && _loadingScreenRoot.activeSelf == false)
                {
                    _loadingScreenRoot.SetActive(true);
                }

                // The progress component is optional; without it the loading screen is only
                // toggled on and off.
                LoadingProgressUpdate loadingProgressUpdate = _loadingScreenRoot.GetComponent<LoadingProgressUpdate>();

                if (_loadingScreenRoot.activeSelf && loadingProgressUpdate != null)
                {
                    bool pendingLoadingProgress = false;
                    float maxLoadingProgress = 0.0f;

                    // Reports the furthest of the pending loads that asked for the loading screen,
                    // not an average.
                    foreach (var kvp in _screens)
                    {
                        AsyncOperation asyncOperation;

                        if (kvp.Value.FinishedLoading == false && kvp.Value.ShowLoading &&
                            _asyncLoadingScenes.TryGetValue(kvp.Key, out asyncOperation))
                        {
                            maxLoadingProgress = Mathf.Max(maxLoadingProgress, asyncOperation.progress);
                            pendingLoadingProgress = true;
                        }
                    }

                    // https://docs.unity3d.com/ScriptReference/AsyncOperation-progress.html
                    // "Progress reports 0.1 when the Scene is activated, but 0.9 signals that the temporary Scene assets have loaded and the Scene is ready to activate"

                    if (pendingLoadingProgress)
                    {
                        // Rescales Unity's 0 to 0.9 load range to 0 to 1; e.g. a progress of 0.45
                        // reports 0.5, and 0.9 reports 1.
                        loadingProgressUpdate.OnLoadingProgressUpdate(maxLoadingProgress / 0.9f);
                    }
                }
            }

            // Only one queued request per channel is taken each frame. A show with a transition
            // object makes the channel busy again, so later entries wait until that transition
            // ends.
            foreach (var kvp in _channels)
            {
                if (kvp.Value.IsBusy == false && kvp.Value.PendingShowScreens.Count > 0)
                {
                    ShowScreenEntry showScreenEntry = kvp.Value.PendingShowScreens.Dequeue();

                    if(showScreenEntry != null)
                        ShowScreenInternal(showScreenEntry.Controller, showScreenEntry.Parameters);
                }
            }
        }

        /// <summary>
        /// Returns a Vector2 screen position on any canvas converting from any point in the dialog canvas.
        /// </summary>
        public static Vector2 GetDialogScreenPosition(Vector3 canvasPosition)
        {
            // Subtracts half the screen size from each axis, moving the origin to the screen
            // centre. On a 1920x1080 screen the point (960, 540) becomes (0, 0), and (0, 0)
            // becomes (-960, -540).
            return new Vector2(canvasPosition.x - Screen.width / 2f, canvasPosition.y - Screen.height / 2f);
        }

        /// <summary>
        /// Creates a GameObject under the Screens root, adds a T to it and starts an additive load
        /// of the scene named by the controller's SceneName. The controller is registered in all
        /// lookup tables at once, so GetScreen finds it while it is still loading. Each call
        /// creates a new instance, even if a T already exists.
        /// </summary>
        public T LoadScreenAsync<T>(bool showLoadingScreen = false) where T : ScreenController, new()
        {
            GameObject go = new GameObject();
            go.transform.parent = _rootScreens.transform;

            T screenController = go.AddComponent<T>();
            // SceneName is read right after AddComponent, so the component must provide it without
            // any further setup.
            go.name = screenController.SceneName;

            if (OnScreenLoadRequest != null)
            {
                OnScreenLoadRequest(screenController);
            }

            AsyncOperation asyncOperation =
                SceneManager.LoadSceneAsync(screenController.SceneName, LoadSceneMode.Additive);

            _asyncLoadingScenes.Add(screenController, asyncOperation);

            var screenEntry = new ScreenEntry(showLoadingScreen);
            _screens.Add(screenController, screenEntry);

            if (_screensByType.ContainsKey(typeof(T)) == false)
            {
                _screensByType.Add(typeof(T), new List<ScreenController>());
            }

            _screensByType[typeof(T)].Add(screenController);

            // Balanced by the decrement at the end of OnScreenLoaded.
            if (showLoadingScreen)
            {
                _showLoadingScreenCounter++;
            }

            return screenController;
        }

        /// <summary>
        /// Returns the first registered T, even if it is still loading. Only when none is
        /// registered does it start a load, so showLoadingScreen has no effect when a T exists.
        /// </summary>
        public T LoadAsyncOrGetScreen<T>(bool showLoadingScreen = false)
            where T : ScreenController, new()
        {
            T screenController = this.GetScreen<T>();

            return screenController != null ? screenController : this.LoadScreenAsync<T>(showLoadingScreen);
        }

        /// <summary>
        /// False both for unknown controllers and for registered ones still loading.
        /// </summary>
        public bool HasScreenFinishedLoading(ScreenController screenController)
        {
            if (_screens.ContainsKey(screenController) == false)
            {
                return false;
            }

            return _screens[screenController].FinishedLoading;
        }

        public bool IsScreenValid(ScreenController screenController)
        {
            return _screens.ContainsKey(screenController);
        }

        /// <summary>
        /// Returns null when no T is registered.
        /// </summary>
        public T GetScreen<T>() where T : ScreenController
        {
            return GetScreen(typeof(T)) as T;
        }

        /// <summary>
        /// The lookup is by exact type. LoadScreenAsync registers each controller under the type
        /// argument used to create it, which is its concrete type.
        /// </summary>
        public ScreenController GetScreen(Type t)
        {
            if (_screensByType.ContainsKey(t) == false)
            {
                return null;
            }

            if (_screensByType[t].Count == 0)
            {
                return null;
            }

            return _screensByType[t][0];
        }

        /// <summary>
        /// Null when the type was never registered, and an empty array when all its screens were
        /// unloaded. The result is a copy, so later loads do not change it.
        /// </summary>
        public T[] GetScreens<T>() where T : ScreenController
        {
            ScreenController[] screens = GetScreens(typeof(T));

            return screens != null ? screens.Cast<T>().ToArray() : null;
        }

        public ScreenController[] GetScreens(Type t)
        {
            if (_screensByType.ContainsKey(t) == false)
            {
                return null;
            }

            return _screensByType[t].ToArray();
        }

        /// <summary>
        /// Walks from go up through its parents and returns the first ScreenController found,
        /// including one on go itself; go must not be null.
        /// </summary>
        public ScreenController GetObjectScreen(GameObject go)
        {
            do
            {
                ScreenController screenController = go.GetComponent<ScreenController>();

                if (screenController != null)
                {
                    return screenController;
                }

                go = (go.transform.parent != null) ? go.transform.parent.gameObject : null;

            } while (go != null);

            return null;
        }

        /// <summary>
        /// Returns false only for unregistered controllers. True can mean shown, queued behind a
        /// busy channel, already on top, or stored until loading ends.
        /// </summary>
        public bool ShowScreen(ScreenController screenController, ShowParameters parameters)
        {
            if (IsScreenValid(screenController) == false)
            {
                return false;
            }

            ScreenEntry screenEntry = _screens[screenController];
            bool hasPendingLoads = parameters.WaitForAllPendingLoads && AreScreenLoadsPending();

            if (screenEntry.FinishedLoading && !hasPendingLoads)
            {
                if (_channels.ContainsKey(parameters.Channel))
                {
                    var stackCount = _channels[parameters.Channel].ScreenStack.Count;

                    // Showing the current top of the target channel again does nothing and still
                    // reports success.
                    if (stackCount > 0 && _channels[parameters.Channel].ScreenStack[stackCount - 1].Controller == screenController)
                    {
                       return true;
                    }
                }

                return ShowScreenInternal(screenController, parameters);
            }
            else
            {
                // Only the latest request is kept: a second call before loading ends overwrites
                // the first. OnScreenLoaded replays it.
                screenEntry.HasPendingShowScreen = true;
                screenEntry.PendingShowScreenParameters = parameters;
                // Stored now so GetInitialScreenPosition returns the requested offsets even before
                // the screen is shown.
                screenEntry.LastShowScreenParameters = parameters;
            }

            return true;
        }

        /// <summary>
        /// Uses the struct constructor, so mode is Push, with no offsets or transitions.
        /// </summary>
        public bool ShowScreen(ScreenController screenController, int channel = 0)
        {
            return ShowScreen(screenController, new ShowParameters(channel));
        }

        /// <summary>
        /// Each popup gets a channel one above the latest open popup: 10000 when none is open,
        /// 10002 when 10000 and 10001 are open. The channel is recorded whenever ShowScreen returns
        /// true, which includes queued and deferred shows.
        /// </summary>
        public bool ShowScreenPopup(ScreenController screenController, ShowParametersPopup parameters)
        {
            var popupChannel = _popupChannels.Count == 0 ? FirstPopupChannel : _popupChannels.Peek() + 1;
            if (!ShowScreen(screenController, new ShowParameters(popupChannel, parameters.OffsetX, parameters.OffsetY, false,
                ShowMode.Push, parameters.TransitionDuration, parameters.TransitionIn, parameters.TransitionOut))) return false;
            _popupChannels.Push(popupChannel);
            return true;
        }

        /// <summary>
        /// Checks only the first registered T and its own active flag, not its parents'.
        /// </summary>
        public bool IsScreenVisible<T>() where T : ScreenController
        {
            T screenController = GetScreen<T>();

            return screenController != null && screenController.gameObject.activeSelf;
        }

        /// <summary>
        /// Offsets of the last show request. The controller must be registered, or the dictionary
        /// lookup throws.
        /// </summary>
        public Vector3 GetInitialScreenPosition(ScreenController screenController)
        {
            float offsetX = _screens[screenController].LastShowScreenParameters.OffsetX;
            float offsetY = _screens[screenController].LastShowScreenParameters.OffsetY;

            return new Vector3(offsetX, offsetY, 0);
        }

        /// <summary>
        /// Searches lower channels first and returns -1 when the screen is in no stack. A closed
        /// screen kept loaded is in no stack.
        /// </summary>
        public int GetScreenChannel(ScreenController screenController)
        {
            foreach (var kvp in _channels)
            {
                foreach (var screen in kvp.Value.ScreenStack)
                {
                    if (screen.Controller == screenController)
                        return kvp.Key;
                }
            }
            return -1;
        }

        /// <summary>
        /// Closes whatever is on top of the screen's channel, which need not be this screen if
        /// another was pushed above it.
        /// </summary>
        public bool CloseScreen(ScreenController screenController, ScreenTransition transitionOverride = null, float transitionDurationOverride = 0.0f)
        {
            int channel = GetScreenChannel(screenController);

            if (channel == -1)
                return false;

            return CloseScreen(channel, transitionOverride, transitionDurationOverride);
        }

        /// <summary>
        /// Pops the top screen of the channel and plays its stored in-transition in reverse on it.
        /// It then plays the stored out-transition forward on the screen below, so closing mirrors
        /// the show that put the top screen there. Returns false if the channel is unknown, busy or
        /// empty.
        /// </summary>
        public bool CloseScreen(int channel, ScreenTransition transitionOverride = null, float transitionDurationOverride = 0.0f)
        {
            if (_channels.ContainsKey(channel))
            {
                if (_channels[channel].IsBusy)
                {
                    return false;
                }

                int stackCount = _channels[channel].ScreenStack.Count;

                if (stackCount > 0)
                {
                    ShowScreenEntry entryIn = _channels[channel].ScreenStack[stackCount - 1];
                    ShowScreenEntry entryOut = (stackCount > 1) ? _channels[channel].ScreenStack[stackCount - 2] : null;

                    // Recorded at once, so GetTypeOfLastScreenClosed reports it even before the
                    // close transition ends.
                    _channels[channel].LastScreenClosed = entryIn.Controller.GetType();
                    // Removed before the transitions start, because CloseScreenInternal skips
                    // screens still in any stack and must be able to unload this one when its
                    // close ends.
                    _channels[channel].ScreenStack.RemoveAt(stackCount - 1);

                    ShowParameters parameters = entryIn.Parameters;

                    if (transitionOverride == null)
                    {
                        CreateTransition(entryIn.Controller, parameters.TransitionIn, false, parameters.Channel, parameters.TransitionDuration, parameters.Mode, isCloseTransition: true);
                    }
                    else
                    {
                        CreateTransition(entryIn.Controller, transitionOverride, false, parameters.Channel, transitionDurationOverride, parameters.Mode, isCloseTransition: true);
                    }

                    // An override duration applies to both halves of the close; without an
                    // override, both use the closed screen's stored duration.
                    float duration = transitionOverride != null ? transitionDurationOverride : parameters.TransitionDuration;

                    if (entryOut != null)
                    {
                        ShowMode mode = entryOut.Parameters.Mode;

                        if (OnScreenTransitionRequest != null)
                        {
                            OnScreenTransitionRequest(entryOut != null ? entryOut.Controller : null,
                                entryIn.Controller, duration, isCloseScreen: true);
                        }


                        // Played as an in-transition, so HandleTransitionOutEnd is not reached for
                        // the revealed screen and it stays in the stack.
                        CreateTransition(entryOut.Controller, parameters.TransitionOut, true, parameters.Channel, duration, mode);
                    }
                    else
                    {
                        if (OnScreenTransitionRequest != null)
                        {
                            OnScreenTransitionRequest(null,
                                entryIn.Controller, duration, isCloseScreen: true);
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Closes the most recent popup channel. The channel is popped from _popupChannels only if
        /// the close started, so a close refused by a busy channel can be retried.
        /// </summary>
        public bool CloseScreenPopup(ScreenTransition transitionOverride = null, float transitionDurationOverride = 0.0f)
        {
            if (_popupChannels.Count == 0) return false;
            var popupChannel = _popupChannels.Peek();
            if (!CloseScreen(popupChannel, transitionOverride, transitionDurationOverride)) return false;
            _popupChannels.Pop();
            return true;
        }

        /// <summary>
        /// Empties the channel top-down; each screen is unloaded or kept according to its
        /// persistence once its close ends. Returns false only when the channel is busy; an unknown
        /// channel returns true.
        /// </summary>
        public bool CloseAllScreens(int channel, bool useCloseTransitions = true, ScreenTransition transitionOverride = null, float transitionDurationOverride = 0.0f)
        {
            if (_channels.ContainsKey(channel))
            {
                if (_channels[channel].IsBusy)
                {
                    return false;
                }

                while (_channels[channel].ScreenStack.Count > 0)
                {
                    int stackCount = _channels[channel].ScreenStack.Count;
                    ShowScreenEntry entry = _channels[channel].ScreenStack[stackCount - 1];

                    _channels[channel].ScreenStack.RemoveAt(stackCount - 1);

                    // Inactive screens, and all screens when close transitions are off, close at
                    // once without a transition.
                    if (entry.Controller.gameObject.activeSelf && useCloseTransitions)
                    {
                        if (OnScreenTransitionRequest != null)
                        {
                            OnScreenTransitionRequest(null, entry.Controller,
                                (transitionOverride != null)
                                    ? transitionDurationOverride
                                    : entry.Parameters.TransitionDuration,
                                isCloseScreen: true);
                        }

                        if (transitionOverride == null)
                        {
                            CreateTransition(entry.Controller,
                                entry.Parameters.TransitionIn, false, channel, entry.Parameters.TransitionDuration,
                                entry.Parameters.Mode, isCloseTransition: true);
                        }
                        else
                        {
                            CreateTransition(entry.Controller,
                                transitionOverride, false, channel, transitionDurationOverride, entry.Parameters.Mode, isCloseTransition: true);
                        }
                    }
                    else
                    {
                        if (OnScreenTransitionRequest != null)
                        {
                            OnScreenTransitionRequest(null, entry.Controller,
                                0.0f, isCloseScreen: true);
                        }

                        // A null transition makes CreateTransition end the close at once and call
                        // CloseScreenInternal in the same step.
                        CreateTransition(entry.Controller,
                            null, false, channel, 0.0f,
                            entry.Parameters.Mode, isCloseTransition: true);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the per-channel close for every channel, then forgets every registered screen.
        /// Loads still in progress are not cancelled: when one ends, OnScreenLoaded finds no entry
        /// and unloads it.
        /// </summary>
        public bool CloseAllScreens(bool useCloseTransitions = true, ScreenTransition transitionOverride = null, float transitionDurationOverride = 0.0f)
        {
            bool allScreensClosed = true;

            List<int> channelKeys = _channels.Keys.ToList();

            foreach (var channel in channelKeys)
            {
                if(CloseAllScreens(channel, useCloseTransitions, transitionOverride, transitionDurationOverride) == false)
                {
                    allScreensClosed = false;
                }
            }

            // The channels and their transitions stay: the close transitions end there
            _screens.Clear();
            _screensByType.Clear();
            // Reset because loads dropped this way never reach the decrement in OnScreenLoaded,
            // which returns early for unregistered screens.
            _showLoadingScreenCounter = 0;
            _transitionsToRemove.Clear();

            return allScreensClosed;
        }

        /// <summary>
        /// Null for an unknown channel or for one that has not closed a screen yet.
        /// </summary>
        public Type GetTypeOfLastScreenClosed(int channel)
        {
            if (_channels.ContainsKey(channel))
            {
                return _channels[channel].LastScreenClosed;
            }

            return null;
        }

        /// <summary>
        /// A channel is busy from the start of a timed transition until one of its transitions
        /// ends; unknown channels report false.
        /// </summary>
        public bool IsBusyScreenChannel(int channel)
        {
            if (_channels.ContainsKey(channel))
            {
                return _channels[channel].IsBusy;
            }

            return false;
        }

        /// <summary>
        /// True while any channel is busy or has queued shows, or while any registered screen is
        /// loading or waiting to be shown.
        /// </summary>
        public bool IsInTransitionOrLoadingState()
        {
            if (_channels != null)
            {
                foreach (var kvp in _channels)
                {
                    if (kvp.Value.IsBusy || kvp.Value.PendingShowScreens.Count > 0)
                    {
                        return true;
                    }
                }
            }

            foreach (var kvp in _screens)
            {
                if (kvp.Value.FinishedLoading == false || kvp.Value.HasPendingShowScreen)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Called once per finished load. The loaded scene must have a root object named
        /// ScreenObjects. Its children are reparented under the controller and the empty holder is
        /// destroyed, so the scene's content then lives and moves with the controller.
        /// </summary>
        private void OnScreenLoaded(ScreenController screenController)
        {
            GameObject screenObjects = SceneManager.GetSceneByName(screenController.SceneName).GetRootGameObjects().FirstOrDefault(go => go.name == "ScreenObjects");

            // Always takes child 0, because each SetParent removes that child from the holder and
            // shifts the rest down.
            while (screenObjects.transform.childCount > 0)
            {
                screenObjects.transform.GetChild(0).transform.SetParent(screenController.transform);
            }

            GameObject.DestroyImmediate(screenObjects);

            ScreenEntry screenEntry;

            if (_screens.TryGetValue(screenController, out screenEntry) == false)
            {
                // All screens were closed while this one loaded
                OnScreenUnload(screenController);
                return;
            }

            // Must be set before any show, because ShowScreenInternal reads the view's canvases.
            screenController.View = TaldeNor.Utils.Scene.SearchForFirstComponentInHierarchy<ScreenView>(screenController.gameObject);

            // Content stays hidden until a show runs its in-transition.
            screenController.gameObject.SetActive(false);

            // Set before replaying any stored show, since ShowScreenInternal and
            // AreScreenLoadsPending depend on it.
            screenEntry.FinishedLoading = true;

            screenController.View.OnFinishedLoading(screenController);
            screenController.OnScreenLoaded();

            if (OnScreenLoadFinish != null)
            {
                OnScreenLoadFinish(screenController);
            }

            bool isAnyLoadPending = AreScreenLoadsPending();
            // A stored request without WaitForAllPendingLoads is shown now; one with it waits
            // until no screen is loading.
            bool hasPendingLoads = screenEntry.PendingShowScreenParameters.WaitForAllPendingLoads && isAnyLoadPending;

            if (screenEntry.HasPendingShowScreen && !hasPendingLoads)
            {
                ShowScreenInternal(screenController, screenEntry.PendingShowScreenParameters);
                screenEntry.HasPendingShowScreen = false;
            }

            // Iterates a copy, because a show can end an out-transition at once, close a replaced
            // screen and remove it from _screens during the loop.
            var iterableScreens = new Dictionary<ScreenController, ScreenEntry>(_screens);

            // When this was the last load in progress, every loaded screen still holding a
            // deferred request is shown, in dictionary order.
            if (isAnyLoadPending == false)
            {
                foreach (var kvp in iterableScreens)
                {
                    if (kvp.Value.FinishedLoading && kvp.Value.HasPendingShowScreen)
                    {
                        ShowScreenInternal(kvp.Key, kvp.Value.PendingShowScreenParameters);
                        kvp.Value.HasPendingShowScreen = false;
                    }
                }
            }

            if (screenEntry.ShowLoading)
            {
                _showLoadingScreenCounter--;
            }
        }

        /// <summary>
        /// Tears a screen down. It raises the unload event and calls the controller's destroy hook,
        /// removes the screen from both registries, and destroys its GameObject together with the
        /// moved scene content. It then unloads the scene by name and asks Unity to free assets
        /// that are no longer referenced.
        /// </summary>
        private void OnScreenUnload(ScreenController screenController)
        {
            // Unity's overloaded equality makes this also true for a controller whose object was
            // already destroyed.
            if (screenController == null) return;

            if (OnScreenUnloadRequest != null)
            {
                OnScreenUnloadRequest(screenController);
            }

            screenController.OnScreenDestroy();

            _screens.Remove(screenController);

            // Not all screens are registered with their types only
            if(_screensByType.ContainsKey(screenController.GetType()))
                _screensByType[screenController.GetType()].Remove(screenController);

            GameObject.Destroy(screenController.gameObject);

            SceneManager.UnloadScene(screenController.SceneName);

            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Collects finished loads first and handles them afterwards, since entries are removed and
        /// the dictionary cannot change while being enumerated.
        /// </summary>
        private void UpdateSceneAsyncLoads()
        {
            List<ScreenController> doneLoadings = null;

            try
            {
                foreach (var kvp in _asyncLoadingScenes)
                {
                    if (kvp.Value != null && kvp.Value.isDone)
                    {
                        if (doneLoadings == null)
                        {
                            doneLoadings = new List<ScreenController>();
                        }

                        doneLoadings.Add(kvp.Key);
                    }
                }

                if (doneLoadings != null)
                {
                    // Each entry is removed before its handler runs. If a handler throws, the
                    // catch logs it, and the screens after it in the list stay in
                    // _asyncLoadingScenes and are handled next frame.
                    for (int i = 0; i < doneLoadings.Count; i++)
                    {
                        _asyncLoadingScenes.Remove(doneLoadings[i]);
                        OnScreenLoaded(doneLoadings[i]);
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Lets CloseScreenInternal skip a controller that still sits in some stack, on any
        /// channel.
        /// </summary>
        private bool IsScreenPresentInStacks(ScreenController screenController)
        {
            foreach (var kvp in _channels)
            {
                foreach (var screen in kvp.Value.ScreenStack)
                {
                    if (screen.Controller == screenController)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True while any registered screen has not finished loading; loads dropped from the
        /// registry do not count.
        /// </summary>
        private bool AreScreenLoadsPending()
        {
            foreach (var kvp in _screens)
            {
                if (kvp.Value.FinishedLoading == false)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Performs the actual show on a loaded screen. It creates the channel on first use, or
        /// queues the request while the channel is busy. Otherwise it positions the screen, sets
        /// its canvas order, transitions out the current top and transitions in the new screen,
        /// then pushes the new screen after both transitions have started.
        /// </summary>
        private bool ShowScreenInternal(ScreenController screenController, ShowParameters parameters)
        {
            if (_channels.ContainsKey(parameters.Channel) == false)
            {
                _channels.Add(parameters.Channel, new ChannelEntry());
            }
            else if (_channels[parameters.Channel].IsBusy)
            {
                _channels[parameters.Channel].PendingShowScreens.Enqueue(new ShowScreenEntry(screenController, parameters));

                return true;
            }

            _screens[screenController].LastShowScreenParameters = parameters;

            // Offsets become the controller's world position, with z at 0.
            screenController.transform.position = new Vector3(parameters.OffsetX, parameters.OffsetY);

            // View must already be set, which OnScreenLoaded does; every canvas in the screen
            // sorts at the channel number.
            foreach (Canvas canvas in screenController.View.GetCanvasList())
            {
                canvas.sortingOrder = parameters.Channel;
            }

            ScreenController lastScreen = null;

            int stackCount = _channels[parameters.Channel].ScreenStack.Count;

            if (stackCount > 0)
            {
                lastScreen = _channels[parameters.Channel].ScreenStack[stackCount - 1].Controller;

                if (OnScreenTransitionRequest != null)
                {
                    OnScreenTransitionRequest(screenController, lastScreen, parameters.TransitionDuration, isCloseScreen: false);
                }
                    
                // The old top goes out with the new request's out-transition and mode; when that
                // ends, HandleTransitionOutEnd applies Push, Replace or ReplaceAll to it.
                CreateTransition(lastScreen,  parameters.TransitionOut, false, parameters.Channel, parameters.TransitionDuration, parameters.Mode);
            }
            else
            {
                if (OnScreenTransitionRequest != null)
                {
                    OnScreenTransitionRequest(screenController, null, parameters.TransitionDuration, isCloseScreen: false);
                }
            }

            CreateTransition(screenController,
                parameters.TransitionIn, true, parameters.Channel, parameters.TransitionDuration, parameters.Mode);

            // If the out-transition above had no transition object, Replace or ReplaceAll already
            // ran before this push, so the new entry cannot be removed by it.
            _channels[parameters.Channel].ScreenStack.Add(new ShowScreenEntry(screenController, parameters));

            return true;
        }

        /// <summary>
        /// Called when a screen's close or replacement finishes. Does nothing while the screen is
        /// still in any stack. Otherwise it records the closed type, calls the controller's close
        /// hook and unloads or keeps the screen.
        /// </summary>
        private void CloseScreenInternal(int channel, ScreenController screenController)
        {
            if (IsScreenPresentInStacks(screenController))
            {
                return;
            }

            _channels[channel].LastScreenClosed = screenController.GetType();

            screenController.OnScreenClose();

            PersistenceHint persistence = screenController.Persistence;

            // The screen's own hint wins unless it is Default.
            if (persistence == PersistenceHint.Default)
            {
                persistence = _defaultScreenPersistence;
            }

            switch (persistence)
            {
                // Reached only when DefaultPersistence itself is Default, and then it behaves like
                // UnloadAlways.
                case PersistenceHint.Default:
                    OnScreenUnload(screenController);
                    break;
                case PersistenceHint.UnloadAlways:
                    OnScreenUnload(screenController);
                    break;
                // The screen stays registered, so GetScreen and ShowScreen reuse it without a new
                // load.
                case PersistenceHint.KeepAlways:
                    break;
            }
        }

        /// <summary>
        /// Starts one screen's half of a change: hooks and the begin event run first and controls
        /// are switched off. With a transition object the change is timed and the channel is marked
        /// busy, so the channel must already exist. Without one, the end hooks, activation and, for
        /// outgoing screens, HandleTransitionOutEnd all run immediately.
        /// </summary>
        private void CreateTransition(ScreenController screenController, ScreenTransition transition,
            bool isTransitionIn, int channel, float duration, ShowMode mode, bool isCloseTransition = false)
        {
            if (screenController != null)
            {
                screenController.OnTransitionBegin(isTransitionIn);
                screenController.OnControlsActivate(false);

                if (OnScreenTransitionBegin != null)
                {
                    OnScreenTransitionBegin(screenController, isTransitionIn);
                }

                if (transition != null)
                {
                    transition.ConfigureTransition(screenController, isTransitionIn);
                    transition.BeginTransition();

                    var transitionState = new TransitionState(transition, channel, mode, duration, isCloseTransition);
                    transitionState.CurrentTime = 0.0f;
                    transitionState.FrameCount = 0;

                    // Only one transition per controller can run; Add throws for a second one.
                    _activeTransitions.Add(screenController, transitionState);
                    _channels[channel].IsBusy = true;
                }
                else // No transition
                {
                    // Controls come back only for a screen coming in; outgoing screens stay
                    // disabled.
                    screenController.OnControlsActivate(isTransitionIn);
                    screenController.OnTransitionEnd(isTransitionIn);

                    if (OnScreenTransitionEnd != null)
                    {
                        OnScreenTransitionEnd(screenController, isTransitionIn);
                    }

                    screenController.ActivateScreen(isTransitionIn);

                    if (isTransitionIn == false)
                    {
                        HandleTransitionOutEnd(channel, screenController, mode, isCloseTransition);
                    }
                }
            }
        }

        /// <summary>
        /// Advances every running transition by unscaled time and finishes each one whose elapsed
        /// time has reached its duration.
        /// </summary>
        private void UpdateTransitions(float deltaTime)
        {
            foreach (var kvp in _activeTransitions)
            {
                TransitionState transitionState = kvp.Value;

                // Frame counter in order to deactivate and restore the canvas and prevent flashing of every new screen.
                transitionState.FrameCount++;
                // Time starts counting on the third update; a 0.5 s transition at 0.25 s per frame
                // therefore reaches its duration on the fourth update.
                if (transitionState.FrameCount > 2)
                {
                    transitionState.CurrentTime += deltaTime;
                }

                // With a zero duration this is true on the very first update, before the frame
                // delay applies, so the transition ends at once.
                if (transitionState.CurrentTime >= transitionState.Duration)
                {
                    bool isTransitionIn = transitionState.Transition.IsTransitionIn;

                    // The last step forces the end pose exactly: fully shown for in, fully hidden
                    // for out.
                    float t = isTransitionIn ? 1.0f : 0.0f;
                    transitionState.Transition.DoTransition(t, isEnding: true);

                    if (OnScreenTransitionProgress != null)
                    {
                        OnScreenTransitionProgress(kvp.Key, isTransitionIn, t);
                    }

                    kvp.Key.OnControlsActivate(isTransitionIn);
                    kvp.Key.OnTransitionEnd(isTransitionIn);

                    if (OnScreenTransitionEnd != null)
                    {
                        OnScreenTransitionEnd(kvp.Key, isTransitionIn);
                    }

                    _transitionsToRemove.Add(kvp.Key);

                    if (!isTransitionIn)
                    {
                        HandleTransitionOutEnd(transitionState.Channel, transitionState.Transition.Controller, transitionState.Mode, transitionState.IsCloseTransition);
                    }

                    // Clears busy for the channel as soon as any one of its transitions ends.
                    if (_channels.ContainsKey(transitionState.Channel))
                    {
                        _channels[transitionState.Channel].IsBusy = false;
                    }
                }
                else
                {
                    // Example: a duration of 0.5 with 0.2 elapsed gives t = 0.4 for an
                    // in-transition and 0.6 for an out-transition.
                    float t = Mathf.Clamp01(transitionState.CurrentTime / transitionState.Duration);
                    t = transitionState.Transition.IsTransitionIn ? t : 1.0f - t;
                    transitionState.Transition.DoTransition(t, isEnding: false);

                    if (OnScreenTransitionProgress != null)
                    {
                        OnScreenTransitionProgress(kvp.Key, transitionState.Transition.IsTransitionIn, t);
                    }
                }
            }

            // Removed after the loop because the dictionary cannot change during enumeration.
            foreach (var screen in _transitionsToRemove)
            {
                _activeTransitions.Remove(screen);
            }

            _transitionsToRemove.Clear();
        }

        /// <summary>
        /// Applies the show mode after a screen's out-transition, or closes the screen after a
        /// close transition. Push does nothing, so the screen stays in the stack under the new one.
        /// Unknown channels are ignored.
        /// </summary>
        private void HandleTransitionOutEnd(int channel, ScreenController screenController, ShowMode mode, bool isCloseTransition = false)
        {
            if (_channels.ContainsKey(channel) == false)
            {
                return;
            }

            ChannelEntry channelEntry = _channels[channel];

            if (isCloseTransition)
            {
                CloseScreenInternal(channel, screenController);
            }
            else if (mode == ShowMode.Replace)
            {
                // After an out-transition, the new screen is already above the one that went out
                int index = channelEntry.ScreenStack.FindLastIndex(entry => entry.Controller == screenController);

                // Example: stack A, B, C with C just pushed and B going out gives index 1. B is
                // removed, leaving A, C, and then closed.
                if (index >= 0)
                {
                    ScreenController oldController = channelEntry.ScreenStack[index].Controller;
                    channelEntry.ScreenStack.RemoveAt(index);

                    CloseScreenInternal(channel, oldController);
                }
            }
            else if (mode == ShowMode.ReplaceAll)
            {
                // Removes the outgoing screen and all below it, from the bottom up. Stack A, B, C
                // with B going out gives count 2, so A then B are removed and C stays; if the
                // screen is not found, count is 0 and nothing is removed.
                int count = channelEntry.ScreenStack.FindLastIndex(entry => entry.Controller == screenController) + 1;

                while (count-- > 0)
                {
                    ScreenController oldController = channelEntry.ScreenStack[0].Controller;
                    channelEntry.ScreenStack.RemoveAt(0);

                    CloseScreenInternal(channel, oldController);
                }
            }
        }

        /// <summary>
        /// Per-screen registry record, created by LoadScreenAsync and removed by OnScreenUnload or
        /// CloseAllScreens.
        /// </summary>
        private class ScreenEntry
        {
            private bool _showLoading;

            public ScreenEntry(bool showLoading)
            {
                _showLoading = showLoading;
                FinishedLoading = false;
                HasPendingShowScreen = false;
            }

            public bool ShowLoading
            {
                get { return _showLoading; }
            }

            public bool FinishedLoading { get; set; }

            public bool HasPendingShowScreen { get; set; }

            /// <summary>
            /// Only meaningful while HasPendingShowScreen is true.
            /// </summary>
            public ShowParameters PendingShowScreenParameters { get; set; }

            public ShowParameters LastShowScreenParameters { get; set; }
        }

        /// <summary>
        /// State of one channel: the stack, whose last element is the top, the queue of shows
        /// requested while busy, and the type of the last closed screen.
        /// </summary>
        private class ChannelEntry
        {
            private List<ShowScreenEntry> _screenStack;
            private Queue<ShowScreenEntry> _pendingShowScreens;
            private Type _lastScreenClosed;

            public ChannelEntry()
            {
                IsBusy = false;
                _screenStack = new List<ShowScreenEntry>();
                _pendingShowScreens = new Queue<ShowScreenEntry>();
                _lastScreenClosed = null;
            }

            /// <summary>
            /// Set by CreateTransition when a timed transition starts and cleared by
            /// UpdateTransitions when one ends. While set, closes are refused and shows are queued.
            /// </summary>
            public bool IsBusy { get; set; }

            public List<ShowScreenEntry> ScreenStack
            {
                get { return _screenStack; }
            }

            public Queue<ShowScreenEntry> PendingShowScreens
            {
                get { return _pendingShowScreens; }
            }

            public Type LastScreenClosed
            {
                get { return _lastScreenClosed; }
                set { _lastScreenClosed = value; }
            }
        }

        /// <summary>
        /// A screen together with the parameters it was shown with; closes reuse these parameters.
        /// </summary>
        private class ShowScreenEntry
        {
            private ScreenController _controller;
            private ShowParameters _parameters;

            public ShowScreenEntry(ScreenController controller, ShowParameters parameters)
            {
                _controller = controller;
                _parameters = parameters;
            }

            public ScreenController Controller
            {
                get { return _controller; }
            }

            public ShowParameters Parameters
            {
                get { return _parameters; }
            }
        }

        /// <summary>
        /// Progress of one timed transition, plus what is needed to finish it: the channel and mode
        /// for HandleTransitionOutEnd, and whether it was a close.
        /// </summary>
        private class TransitionState
        {
            private ScreenTransition _transition;
            private int _channel;
            private ShowMode _mode;

            private float _duration;
            private bool _isCloseTransition;

            public TransitionState(ScreenTransition transition, int channel, ShowMode mode, float duration, bool isCloseTransition)
            {
                _transition = transition;
                _channel = channel;
                _mode = mode;
                _duration = duration;
                _isCloseTransition = isCloseTransition;
            }

            public ScreenTransition Transition
            {
                get { return _transition; }
            }
            
            public int Channel
            {
                get { return _channel; }
            }
            
            public ShowMode Mode
            {
                get { return _mode; }
            }
            
            public float Duration
            {
                get { return _duration; }
            }

            public bool IsCloseTransition
            {
                get { return _isCloseTransition;  }
            }

            /// <summary>
            /// Seconds of unscaled time counted from the third update on.
            /// </summary>
            public float CurrentTime { get; set; }
            /// <summary>
            /// Number of updates seen, used to hold the time at zero for the first two.
            /// </summary>
            public int FrameCount { get; set; }
        }
    }
}
