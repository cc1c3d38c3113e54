/*
 * Animates properties of Unity UI components over unscaled time: anchored position, Euler
 * rotation, local scale, color, image fill, canvas group alpha and formatted text. Each New call
 * builds a CurveEntry and stores it in a per-property dictionary keyed by the target component,
 * and ignores the call if that target already has a curve for that property. Every frame, Update
 * passes each entry through ProcessCurveEntry, which turns elapsed time into a looped or
 * ping-ponged progress t and eases it with GetPositionCurve into a Vector4 that is written back to
 * the target. Targets that finish are collected during enumeration and stopped only afterwards;
 * stopping writes the final or restored value, can deactivate the GameObject and then invokes the
 * callback. Text curves ease from 0 to 1 and let EvaluateText interpolate the format arguments.
 */
using TaldeNor.DesignPatterns;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TaldeNor.UI
{
    /// <summary>
    /// Each property kind has its own dictionary, so one Graphic can run a position, rotation,
    /// scale and color curve at once, but never two curves of the same kind.
    /// </summary>
    public class TweenManager : Singleton<TweenManager>
    {
        #region Containers
        /// <summary>
        /// Holds everything needed to evaluate one curve; values are stored as Vector4 so the
        /// shared path through ProcessCurveEntry and GetPositionCurve serves one- to four-component
        /// properties, with scalar properties using only x.
        /// </summary>
        private class CurveEntry
        {
            public TransformType curveType;
            /// <summary>
            /// For Fill, CanvasGroupAlpha and TextContent only x is used; text curves always run x
            /// from 0 to 1.
            /// </summary>
            public Vector4 start;
            public Vector4 end;
            public float durationSeconds;
            public Easing easing;
            /// <summary>
            /// Unscaled time at which the curve begins, with the delay already added;
            /// ProcessCurveEntry writes nothing until Time.unscaledTime passes it.
            /// </summary>
            public float startTime;
            public LoopMode loopMode;
            /// <summary>
            /// Total running time, measured from startTime, for Loop and PingPong; LoopMode.None
            /// ignores it and ends after durationSeconds.
            /// </summary>
            public float loopedDurationSeconds;
            /// <summary>
            /// When set, the Stop method writes start instead of end as the final value.
            /// </summary>
            public bool restoreOriginalValueWhenFinished;
            public bool disableWhenFinished;

            // Used for texts
            public string textCurveFormat;
            /// <summary>
            /// Start values in the first half and end values in the second half, paired by index;
            /// see EvaluateText.
            /// </summary>
            public object[] textCurveArgs;

            /// <summary>
            /// Invoked by the Stop method after the entry is removed from its dictionary, so the
            /// callback may start a new curve on the same target.
            /// </summary>
            public Action onFinishedCallback;

            public CurveEntry(TransformType transformType)
            {
                curveType = transformType;
            }

            /// <summary>
            /// Private, so code outside CurveEntry must supply a TransformType.
            /// </summary>
            private CurveEntry() { }
        }

        /// <summary>
        /// None ends after one durationSeconds; Loop restarts from start every cycle; PingPong
        /// alternates forward and backward cycles; both repeating modes run until
        /// loopedDurationSeconds has passed.
        /// </summary>
        public enum LoopMode
        {
            None,
            Loop,
            PingPong
        }

        /// <summary>
        /// Each family has In, Out, InOut and OutIn forms; OutIn runs the Out curve up to the
        /// halfway value and then the In curve from there to the end.
        /// </summary>
        public enum Easing
        {
            Linear,
            EaseInSine, EaseOutSine, EaseInOutSine, EaseOutInSine,
            EaseInQuad, EaseOutQuad, EaseInOutQuad, EaseOutInQuad,
            EaseInCubic, EaseOutCubic, EaseInOutCubic, EaseOutInCubic,
            EaseInQuart, EaseOutQuart, EaseInOutQuart, EaseOutInQuart,
            EaseInQuint, EaseOutQuint, EaseInOutQuint, EaseOutInQuint,
            EaseInExpo, EaseOutExpo, EaseInOutExpo, EaseOutInExpo,
            EaseInCirc, EaseOutCirc, EaseInOutCirc, EaseOutInCirc,
            EaseInBack, EaseOutBack, EaseInOutBack, EaseOutInBack,
            EaseInElastic, EaseOutElastic, EaseInOutElastic, EaseOutInElastic,
            EaseInBounce, EaseOutBounce, EaseInOutBounce, EaseOutInBounce
        }

        private enum TransformType
        {
            Position,
            Rotation,
            Scale,
            Color,
            Fill,
            CanvasGroupAlpha,
            TextContent
        }
        #endregion

        #region Properties and member variables
        /// <summary>
        /// Active curves per property, keyed by target; a key is present from the New call,
        /// including any delay, until a Stop call removes it.
        /// </summary>
        private Dictionary<Graphic, CurveEntry> _activePositionCurves = new Dictionary<Graphic, CurveEntry>();
        private Dictionary<Graphic, CurveEntry> _activeRotationCurves = new Dictionary<Graphic, CurveEntry>();
        private Dictionary<Graphic, CurveEntry> _activeScaleCurves = new Dictionary<Graphic, CurveEntry>();
        private Dictionary<Graphic, CurveEntry> _activeColorCurves = new Dictionary<Graphic, CurveEntry>();

        /// <summary>
        /// Fill, canvas group alpha and text need the more specific component types to reach
        /// fillAmount, alpha and text.
        /// </summary>
        private Dictionary<Image, CurveEntry> _activeFillCurves = new Dictionary<Image, CurveEntry>();
        private Dictionary<CanvasGroup, CurveEntry> _activeCanvasGroupAlphaCurves = new Dictionary<CanvasGroup, CurveEntry>();
        private Dictionary<Text, CurveEntry> _activeTextContentCurves = new Dictionary<Text, CurveEntry>();

        /// <summary>
        /// True while any curve is registered, including curves that are still waiting out their
        /// delay.
        /// </summary>
        public bool HasTweensActive { get { return _activePositionCurves.Count > 0 || _activeRotationCurves.Count > 0 || _activeScaleCurves.Count > 0 || _activeColorCurves.Count > 0 || _activeFillCurves.Count > 0 || _activeCanvasGroupAlphaCurves.Count > 0 || _activeTextContentCurves.Count > 0; } }
        #endregion

        #region Monobehaviour logic
        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Runs in two phases: first every active curve is evaluated and written, then finished
        /// targets are stopped. The Stop methods remove from the dictionaries, and removing from a
        /// Dictionary while a foreach runs over it throws InvalidOperationException, which is why
        /// finished targets are only listed in the first phase.
        /// </summary>
        private void Update()
        {
            //Position
            List<Graphic> positionCurvesToStop = null;
            foreach (KeyValuePair<Graphic, CurveEntry> curvePair in _activePositionCurves)
            {
                // ProcessCurveEntry returns false both before the start time and once the curve
                // has ended; in the second case it appends the target to the list and creates the
                // list on first use, so frames where nothing finishes allocate no lists.
                if (ProcessCurveEntry(curvePair.Key, curvePair.Value, ref positionCurvesToStop, out Vector4 interpolatedVal))
                    curvePair.Key.rectTransform.anchoredPosition = interpolatedVal;
            }

            //Rotation
            List<Graphic> rotationCurvesToStop = null;
            foreach (KeyValuePair<Graphic, CurveEntry> curvePair in _activeRotationCurves)
            {
                // Vector4 converts implicitly to Vector3 for rotation and scale, dropping w.
                if (ProcessCurveEntry(curvePair.Key, curvePair.Value, ref rotationCurvesToStop, out Vector4 interpolatedVal))
                    curvePair.Key.rectTransform.localEulerAngles = interpolatedVal;
            }

            //Scale
            List<Graphic> scaleCurvesToStop = null;
            foreach (KeyValuePair<Graphic, CurveEntry> curvePair in _activeScaleCurves)
            {
                if (ProcessCurveEntry(curvePair.Key, curvePair.Value, ref scaleCurvesToStop, out Vector4 interpolatedVal))
                    curvePair.Key.rectTransform.localScale = interpolatedVal;
            }

            //Color
            List<Graphic> colorCurvesToStop = null;
            foreach (KeyValuePair<Graphic, CurveEntry> curvePair in _activeColorCurves)
            {
                // Vector4 converts implicitly to Color, mapping x, y, z, w to r, g, b, a.
                if (ProcessCurveEntry(curvePair.Key, curvePair.Value, ref colorCurvesToStop, out Vector4 interpolatedVal))
                    curvePair.Key.color = interpolatedVal;
            }

            //Fill
            List<Image> fillCurvesToStop = null;
            foreach (KeyValuePair<Image, CurveEntry> curvePair in _activeFillCurves)
            {
                // Only x carries the fill amount; y, z and w of a scalar curve stay zero.
                if (ProcessCurveEntry(curvePair.Key, curvePair.Value, ref fillCurvesToStop, out Vector4 interpolatedVal))
                    curvePair.Key.fillAmount = interpolatedVal.x;
            }

            //CanvasGroupAlpha
            List<CanvasGroup> canvasGroupCurvesToStop = null;
            foreach (KeyValuePair<CanvasGroup, CurveEntry> curvePair in _activeCanvasGroupAlphaCurves)
            {
                if (ProcessCurveEntry(curvePair.Key, curvePair.Value, ref canvasGroupCurvesToStop, out Vector4 interpolatedVal))
                    curvePair.Key.alpha = interpolatedVal.x;
            }

            //TextContent
            List<Text> textContentCurvesToStop = null;
            foreach (KeyValuePair<Text, CurveEntry> curvePair in _activeTextContentCurves)
            {
                // For text, x is the eased progress from 0 to 1, which Back or Elastic easing can
                // push outside that range; EvaluateText clamps it for numbers.
                if (ProcessCurveEntry(curvePair.Key, curvePair.Value, ref textContentCurvesToStop, out Vector4 interpolatedVal))
                    curvePair.Key.text = EvaluateText(interpolatedVal.x, curvePair.Value.textCurveFormat, curvePair.Value.textCurveArgs);
            }


            //Cleanup
            if (positionCurvesToStop != null)
            {
                // The Stop methods run here, after every dictionary has been enumerated, so the
                // callbacks they invoke can add or stop curves without disturbing an enumeration;
                // a target that a callback already stopped is skipped by the ContainsKey check in
                // its Stop method.
                for (int i = 0; i < positionCurvesToStop.Count; i++)
                {
                    StopPositionCurve(positionCurvesToStop[i]);
                }
                positionCurvesToStop = null;
            }

            if (rotationCurvesToStop != null)
            {
                for (int i = 0; i < rotationCurvesToStop.Count; i++)
                {
                    StopRotationCurve(rotationCurvesToStop[i]);
                }
                rotationCurvesToStop = null;
            }

            if (scaleCurvesToStop != null)
            {
                for (int i = 0; i < scaleCurvesToStop.Count; i++)
                {
                    StopScaleCurve(scaleCurvesToStop[i]);
                }
                scaleCurvesToStop = null;
            }

            if (colorCurvesToStop != null)
            {
                for (int i = 0; i < colorCurvesToStop.Count; i++)
                {
                    StopColorCurve(colorCurvesToStop[i]);
                }
                colorCurvesToStop = null;
            }

            if (fillCurvesToStop != null)
            {
                for (int i = 0; i < fillCurvesToStop.Count; i++)
                {
                    StopFillCurve(fillCurvesToStop[i]);
                }
                fillCurvesToStop = null;
            }

            if (canvasGroupCurvesToStop != null)
            {
                for (int i = 0; i < canvasGroupCurvesToStop.Count; i++)
                {
                    StopCanvasGroupAlphaCurve(canvasGroupCurvesToStop[i]);
                }
                canvasGroupCurvesToStop = null;
            }

            if (textContentCurvesToStop != null)
            {
                for (int i = 0; i < textContentCurvesToStop.Count; i++)
                {
                    StopTextContentCurve(textContentCurvesToStop[i]);
                }
                textContentCurvesToStop = null;
            }
        }
        #endregion

        #region Public methods
        #region RectTransform anchoredPosition
        /// <summary>
        /// The Vector3 start and end are widened to Vector4; anchoredPosition is a Vector2, so only
        /// x and y reach the RectTransform.
        /// </summary>
        public void NewPositionCurve(Graphic graphic, Vector3 start, Vector3 end, float durationSeconds, Easing easing, float delaySeconds = 0.0f, LoopMode loopMode = LoopMode.None, float loopedDurationSeconds = 100000.0f, bool restoreOriginalPosWhenFinished = false, bool disableWhenFinished = false, Action onFinishedCallback = null)
        {
            CurveEntry entry = new CurveEntry(TransformType.Position);
            entry.start = start;
            entry.end = end;
            entry.durationSeconds = durationSeconds;
            entry.easing = easing;
            // Unscaled time keeps the curve progressing even when Time.timeScale is zero.
            entry.startTime = Time.unscaledTime + delaySeconds;
            entry.loopMode = loopMode;
            // Read only for Loop and PingPong; the default of 100000 seconds keeps a repeating
            // curve running for about 27.8 hours unless it is stopped.
            entry.loopedDurationSeconds = loopedDurationSeconds;
            entry.restoreOriginalValueWhenFinished = restoreOriginalPosWhenFinished;
            entry.disableWhenFinished = disableWhenFinished;
            entry.onFinishedCallback = onFinishedCallback;

            // The entry is built before this check, but it is discarded if the graphic already has
            // a position curve, so the running curve continues unchanged; stop it first to replace
            // it.
            if (_activePositionCurves.ContainsKey(graphic))
                return;

            // With no delay the start value is applied at once. ProcessCurveEntry needs startTime
            // to be strictly less than the current unscaled time, so it skips the frame in which
            // the curve was created, and without this write the old value would show for that
            // frame. With a delay, the target keeps its current value until the delay ends.
            if (Mathf.Approximately(delaySeconds, 0.0f))
                graphic.rectTransform.anchoredPosition = start;

            _activePositionCurves.Add(graphic, entry);
        }

        /// <summary>
        /// Ends the curve from any point: writes end, or start when restore was requested,
        /// optionally deactivates the GameObject, removes the entry and only then invokes the
        /// callback.
        /// </summary>
        public void StopPositionCurve(Graphic graphic)
        {
            if (!_activePositionCurves.ContainsKey(graphic))
                return;

            CurveEntry entry = _activePositionCurves[graphic];

            // Just making sure this is set
            graphic.rectTransform.anchoredPosition = entry.end;

            if (entry.restoreOriginalValueWhenFinished)
                graphic.rectTransform.anchoredPosition = entry.start;
            else
                graphic.rectTransform.anchoredPosition = entry.end;

            // Deactivation comes before the callback, so the callback sees the object already
            // inactive.
            if (entry.disableWhenFinished)
                graphic.gameObject.SetActive(false);

            // Removal comes before the callback, so a callback that starts a new position curve on
            // the same graphic is not discarded by the ContainsKey check in NewPositionCurve.
            _activePositionCurves.Remove(graphic);
            if (entry.onFinishedCallback != null)
                entry.onFinishedCallback();
        }

        /// <summary>
        /// Gives the same result as StopPositionCurve, which already returns early for a graphic
        /// that has no curve.
        /// </summary>
        public void TryStopPositionCurve(Graphic graphic)
        {
            if (_activePositionCurves.ContainsKey(graphic))
                StopPositionCurve(graphic);
        }

        public bool HasPositionCurve(Graphic graphic)
        {
            return _activePositionCurves.ContainsKey(graphic);
        }
        #endregion
        #region RectTransform rotation
        /// <summary>
        /// Local Euler angles in degrees are interpolated component by component, so going from 0
        /// to 360 turns a full circle rather than taking the shortest path.
        /// </summary>
        public void NewRotationCurve(Graphic graphic, Vector3 start, Vector3 end, float durationSeconds, Easing easing, float delaySeconds = 0.0f, LoopMode loopMode = LoopMode.None, float loopedDurationSeconds = 100000.0f, bool restoreOriginalRotWhenFinished = false, bool disableWhenFinished = false, Action onFinishedCallback = null)
        {
            CurveEntry entry = new CurveEntry(TransformType.Rotation);
            entry.start = start;
            entry.end = end;
            entry.durationSeconds = durationSeconds;
            entry.easing = easing;
            entry.startTime = Time.unscaledTime + delaySeconds;
            entry.loopMode = loopMode;
            entry.loopedDurationSeconds = loopedDurationSeconds;
            entry.restoreOriginalValueWhenFinished = restoreOriginalRotWhenFinished;
            entry.disableWhenFinished = disableWhenFinished;
            entry.onFinishedCallback = onFinishedCallback;

            if (_activeRotationCurves.ContainsKey(graphic))
                return;

            if (Mathf.Approximately(delaySeconds, 0.0f))
                graphic.rectTransform.localEulerAngles = start;

            _activeRotationCurves.Add(graphic, entry);
        }

        public void StopRotationCurve(Graphic graphic)
        {
            if (!_activeRotationCurves.ContainsKey(graphic))
                return;

            CurveEntry entry = _activeRotationCurves[graphic];

            // Just making sure this is set
            graphic.rectTransform.localEulerAngles = entry.end;

            if (entry.restoreOriginalValueWhenFinished)
                graphic.rectTransform.localEulerAngles = entry.start;
            else
                graphic.rectTransform.localEulerAngles = entry.end;

            if (entry.disableWhenFinished)
                graphic.gameObject.SetActive(false);

            _activeRotationCurves.Remove(graphic);
            if (entry.onFinishedCallback != null)
                entry.onFinishedCallback();
        }

        public void TryStopRotationCurve(Graphic graphic)
        {
            if (_activeRotationCurves.ContainsKey(graphic))
                StopRotationCurve(graphic);
        }

        public bool HasRotationCurve(Graphic graphic)
        {
            return _activeRotationCurves.ContainsKey(graphic);
        }
        #endregion
        #region RectTransform localScale
        /// <summary>
        /// Follows the same flow as NewPositionCurve but writes localScale; all three components
        /// are interpolated, so z should match in start and end if it is meant to stay unchanged.
        /// </summary>
        public void NewScaleCurve(Graphic graphic, Vector3 start, Vector3 end, float durationSeconds, Easing easing, float delaySeconds = 0.0f, LoopMode loopMode = LoopMode.None, float loopedDurationSeconds = 100000.0f, bool restoreOriginalScaleWhenFinished = false, bool disableWhenFinished = false, Action onFinishedCallback = null)
        {
            CurveEntry entry = new CurveEntry(TransformType.CanvasGroupAlpha);
            entry.start = start;
            entry.end = end;
            entry.durationSeconds = durationSeconds;
            entry.easing = easing;
            entry.startTime = Time.unscaledTime + delaySeconds;
            entry.loopMode = loopMode;
            entry.loopedDurationSeconds = loopedDurationSeconds;
            entry.restoreOriginalValueWhenFinished = restoreOriginalScaleWhenFinished;
            entry.disableWhenFinished = disableWhenFinished;
            entry.onFinishedCallback = onFinishedCallback;

            if (_activeScaleCurves.ContainsKey(graphic))
                return;

            if (Mathf.Approximately(delaySeconds, 0.0f))
                graphic.rectTransform.localScale = start;

            _activeScaleCurves.Add(graphic, entry);
        }

        public void StopScaleCurve(Graphic graphic)
        {
            if (!_activeScaleCurves.ContainsKey(graphic))
                return;

            CurveEntry entry = _activeScaleCurves[graphic];

            // Just making sure this is set
            graphic.rectTransform.localScale = entry.end;

            if (entry.restoreOriginalValueWhenFinished)
                graphic.rectTransform.localScale = entry.start;
            else
                graphic.rectTransform.localScale = entry.end;

            if (entry.disableWhenFinished)
                graphic.gameObject.SetActive(false);

            _activeScaleCurves.Remove(graphic);
            if (entry.onFinishedCallback != null)
                entry.onFinishedCallback();
        }

        public void TryStopScaleCurve(Graphic graphic)
        {
            if (_activeScaleCurves.ContainsKey(graphic))
                StopScaleCurve(graphic);
        }

        public bool HasScaleCurve(Graphic graphic)
        {
            return _activeScaleCurves.ContainsKey(graphic);
        }
        #endregion
        #region Graphic Color       
        /// <summary>
        /// r, g, b and a are interpolated independently, all with the same easing.
        /// </summary>
        public void NewColorCurve(Graphic graphic, Color start, Color end, float durationSeconds, Easing easing, float delaySeconds = 0.0f, LoopMode loopMode = LoopMode.None, float loopedDurationSeconds = 100000.0f, bool restoreOriginalColorWhenFinished = false, bool disableWhenFinished = false, Action onFinishedCallback = null)
        {
            CurveEntry entry = new CurveEntry(TransformType.Color);
            entry.start = start;
            entry.end = end;
            entry.durationSeconds = durationSeconds;
            entry.easing = easing;
            entry.startTime = Time.unscaledTime + delaySeconds;
            entry.loopMode = loopMode;
            entry.loopedDurationSeconds = loopedDurationSeconds;
            entry.restoreOriginalValueWhenFinished = restoreOriginalColorWhenFinished;
            entry.disableWhenFinished = disableWhenFinished;
            entry.onFinishedCallback = onFinishedCallback;

            if (_activeColorCurves.ContainsKey(graphic))
                return;

            if (Mathf.Approximately(delaySeconds, 0.0f))
                graphic.color = start;

            _activeColorCurves.Add(graphic, entry);
        }

        /// <summary>
        /// Fades the current color's alpha to zero and back using PingPong. Each half cycle lasts 1
        /// / (blinksPerSecond * 2), so blinksPerSecond = 2 gives 0.25 s out and 0.25 s in.
        /// durationSeconds becomes the total looped duration, and restoreAlphaWhenFinished defaults
        /// to true so the captured color returns at the end.
        /// </summary>
        public void NewColorCurveBlink(Graphic graphic, float blinksPerSecond, float durationSeconds, float delaySeconds = 0.0f, bool restoreAlphaWhenFinished = true, bool disableWhenFinished = false, Action onFinishedCallback = null)
        {
            // The color at call time is the start and, with alpha forced to 0, also the end; if
            // the graphic already has a color curve, NewColorCurve ignores this one.
            Color start = graphic.color;
            Color end = graphic.color;
            end.a = 0.0f; // Full transparency

            NewColorCurve(graphic, start, end, 1.0f / (blinksPerSecond * 2), Easing.Linear, delaySeconds, LoopMode.PingPong, durationSeconds, restoreAlphaWhenFinished, disableWhenFinished, onFinishedCallback);
        }

        /// <summary>
        /// Keeps the graphic's current r, g and b and animates only a through an ordinary color
        /// curve, so it shares the limit of one color curve per graphic.
        /// </summary>
        public void NewColorCurveAlpha(Graphic graphic, float start, float end, float durationSeconds, Easing easing, float delaySeconds = 0.0f, LoopMode loopMode = LoopMode.None, float loopedDurationSeconds = 100000.0f, bool restoreAlphaWhenFinished = false, bool disableWhenFinished = false, Action onFinishedCallback = null)
        {
            Color startColor = graphic.color;
            Color endColor = graphic.color;

            startColor.a = start;
            endColor.a = end;

            NewColorCurve(graphic, startColor, endColor, durationSeconds, easing, delaySeconds, loopMode, loopedDurationSeconds, restoreAlphaWhenFinished, disableWhenFinished, onFinishedCallback);
        }

        public void StopColorCurve(Graphic graphic)
        {
            if (!_activeColorCurves.ContainsKey(graphic))
                return;

            CurveEntry entry = _activeColorCurves[graphic];

            // Just making sure this is set
            graphic.color = entry.end;

            if (entry.restoreOriginalValueWhenFinished)
                graphic.color = entry.start;
            else
                graphic.color = entry.end;

            if (entry.disableWhenFinished)
                graphic.gameObject.SetActive(false);

            _activeColorCurves.Remove(graphic);
            if (entry.onFinishedCallback != null)
                entry.onFinishedCallback();
        }

        public void TryStopColorCurve(Graphic graphic)
        {
            if (_activeColorCurves.ContainsKey(graphic))
                StopColorCurve(graphic);
        }

        public bool HasColorCurve(Graphic graphic)
        {
            return _activeColorCurves.ContainsKey(graphic);
        }
        #endregion
        #region Image Fill Amount        
        /// <summary>
        /// fillAmount travels in x of the Vector4, with y, z and w left at zero.
        /// </summary>
        public void NewFillCurve(Image image, float start, float end, float durationSeconds, Easing easing, float delaySeconds = 0.0f, LoopMode loopMode = LoopMode.None, float loopedDurationSeconds = 100000.0f, bool restoreOriginalFillWhenFinished = false, bool disableWhenFinished = false, Action onFinishedCallback = null)
        {
            CurveEntry entry = new CurveEntry(TransformType.Fill);
            entry.start = new Vector4(start, 0, 0, 0);
            entry.end = new Vector4(end, 0, 0, 0);
            entry.durationSeconds = durationSeconds;
            entry.easing = easing;
            entry.startTime = Time.unscaledTime + delaySeconds;
            entry.loopMode = loopMode;
            entry.loopedDurationSeconds = loopedDurationSeconds;
            entry.restoreOriginalValueWhenFinished = restoreOriginalFillWhenFinished;
            entry.disableWhenFinished = disableWhenFinished;
            entry.onFinishedCallback = onFinishedCallback;

            if (_activeFillCurves.ContainsKey(image))
                return;

            if (Mathf.Approximately(delaySeconds, 0.0f))
                image.fillAmount = start;

            _activeFillCurves.Add(image, entry);
        }

        public void StopFillCurve(Image image)
        {
            if (!_activeFillCurves.ContainsKey(image))
                return;

            CurveEntry entry = _activeFillCurves[image];

            // Just making sure this is set
            image.fillAmount = entry.end.x;

            if (entry.restoreOriginalValueWhenFinished)
                image.fillAmount = entry.start.x;
            else
                image.fillAmount = entry.end.x;

            if (entry.disableWhenFinished)
                image.gameObject.SetActive(false);

            _activeFillCurves.Remove(image);
            if (entry.onFinishedCallback != null)
                entry.onFinishedCallback();
        }

        public void TryStopFillCurve(Image image)
        {
            if (_activeFillCurves.ContainsKey(image))
                StopFillCurve(image);
        }

        public bool HasFillCurve(Image image)
        {
            return _activeFillCurves.ContainsKey(image);
        }
        #endregion
        #region CanvasGroup Alpha
        /// <summary>
        /// Targets the CanvasGroup's alpha, which Unity applies to all child graphics, separately
        /// from any Graphic color curve.
        /// </summary>
        public void NewCanvasGroupAlphaCurve(CanvasGroup canvasGroup, float start, float end, float durationSeconds, Easing easing, float delaySeconds = 0.0f, LoopMode loopMode = LoopMode.None, float loopedDurationSeconds = 100000.0f, bool restoreOriginalAlphaWhenFinished = false, bool disableWhenFinished = false, Action onFinishedCallback = null)
        {
            CurveEntry entry = new CurveEntry(TransformType.CanvasGroupAlpha);
            entry.start = new Vector4(start, 0, 0, 0);
            entry.end = new Vector4(end, 0, 0, 0);
            entry.durationSeconds = durationSeconds;
            entry.easing = easing;
            entry.startTime = Time.unscaledTime + delaySeconds;
            entry.loopMode = loopMode;
            entry.loopedDurationSeconds = loopedDurationSeconds;
            entry.restoreOriginalValueWhenFinished = restoreOriginalAlphaWhenFinished;
            entry.disableWhenFinished = disableWhenFinished;
            entry.onFinishedCallback = onFinishedCallback;

            if (_activeCanvasGroupAlphaCurves.ContainsKey(canvasGroup))
                return;

            if (Mathf.Approximately(delaySeconds, 0.0f))
                canvasGroup.alpha = start;

            _activeCanvasGroupAlphaCurves.Add(canvasGroup, entry);
        }

        public void StopCanvasGroupAlphaCurve(CanvasGroup canvasGroup)
        {
            if (!_activeCanvasGroupAlphaCurves.ContainsKey(canvasGroup))
                return;

            CurveEntry entry = _activeCanvasGroupAlphaCurves[canvasGroup];

            // Just making sure this is set
            canvasGroup.alpha = entry.end.x;

            if (entry.restoreOriginalValueWhenFinished)
                canvasGroup.alpha = entry.start.x;
            else
                canvasGroup.alpha = entry.end.x;

            // Deactivates the CanvasGroup's GameObject, which hides its children along with it.
            if (entry.disableWhenFinished)
                canvasGroup.gameObject.SetActive(false);

            _activeCanvasGroupAlphaCurves.Remove(canvasGroup);
            if (entry.onFinishedCallback != null)
                entry.onFinishedCallback();
        }

        public void TryStopCanvasGroupAlphaCurve(CanvasGroup canvasGroup)
        {
            if (_activeCanvasGroupAlphaCurves.ContainsKey(canvasGroup))
                StopCanvasGroupAlphaCurve(canvasGroup);
        }

        public bool HasCanvasGroupAlphaCurve(CanvasGroup canvasGroup)
        {
            return _activeCanvasGroupAlphaCurves.ContainsKey(canvasGroup);
        }
        #endregion
        #region Text Contents        
        /// <summary>
        /// Animates the arguments of a composite format string rather than a component property:
        /// progress runs from 0 to 1 and EvaluateText rebuilds the string every frame. args must
        /// hold the start values followed by the end values; for example, format "{0}/{1}" with
        /// args 0, 0, 50, 100 counts up to "50/100".
        /// </summary>
        public void NewTextContentCurve(Text textComponent, float durationSeconds, Easing easing, float delaySeconds, 
            LoopMode loopMode, float loopedDurationSeconds, bool restoreOriginalTextWhenFinished, bool disableWhenFinished, 
            Action onFinishedCallback, string format, params object[] args)
        {
            CurveEntry entry = new CurveEntry(TransformType.CanvasGroupAlpha);
            // start 0 and end 1 make x the eased progress that EvaluateText receives as t.
            entry.start = new Vector4(0, 0, 0, 0);
            entry.end = new Vector4(1, 0, 0, 0);
            entry.durationSeconds = durationSeconds;
            entry.easing = easing;
            entry.startTime = Time.unscaledTime + delaySeconds;
            entry.loopMode = loopMode;
            entry.loopedDurationSeconds = loopedDurationSeconds;
            entry.restoreOriginalValueWhenFinished = restoreOriginalTextWhenFinished;
            entry.disableWhenFinished = disableWhenFinished;
            entry.textCurveFormat = format;
            entry.textCurveArgs = args;
            entry.onFinishedCallback = onFinishedCallback;

            if (_activeTextContentCurves.ContainsKey(textComponent))
                return;

            // With no delay the text shows the start values at once, for the same reason as in
            // NewPositionCurve.
            if (Mathf.Approximately(delaySeconds, 0.0f))
                textComponent.text = EvaluateText(0.0f, format, args);

            _activeTextContentCurves.Add(textComponent, entry);
        }
                
        /// <summary>
        /// The final text is EvaluateText at 1, which gives the end values, or at 0 when restoring.
        /// </summary>
        public void StopTextContentCurve(Text textComponent)
        {
            if (!_activeTextContentCurves.ContainsKey(textComponent))
                return;

            CurveEntry entry = _activeTextContentCurves[textComponent];

            // Just making sure this is set
            textComponent.text = EvaluateText(1.0f, entry.textCurveFormat, entry.textCurveArgs);

            // Restoring shows EvaluateText at 0: numbers return to their start values, and strings
            // return to their state at t = 0.
            if (entry.restoreOriginalValueWhenFinished)
                textComponent.text = EvaluateText(0.0f, entry.textCurveFormat, entry.textCurveArgs);
            else
                textComponent.text = EvaluateText(1.0f, entry.textCurveFormat, entry.textCurveArgs);

            if (entry.disableWhenFinished)
                textComponent.gameObject.SetActive(false);

            _activeTextContentCurves.Remove(textComponent);
            if (entry.onFinishedCallback != null)
                entry.onFinishedCallback();
        }

        public void TryStopTextContentCurve(Text textComponent)
        {
            if (_activeTextContentCurves.ContainsKey(textComponent))
                StopTextContentCurve(textComponent);
        }

        public bool HasTextContentCurve(Text textComponent)
        {
            return _activeTextContentCurves.ContainsKey(textComponent);
        }

        #endregion
        /// <summary>
        /// Pairs args[i] with args[i + half] and interpolates each pair by t into one format
        /// argument; with an odd count the last argument is unused. The pair's second value must
        /// have the same boxed type as the first, or the unboxing cast throws InvalidCastException.
        /// </summary>
        public static string EvaluateText(float t, string format, params object[] args)
        {
            int tupleCount = args.Length / 2;
            // Slots whose type matches none of the branches stay null, and String.Format renders
            // them as empty text.
            object[] newArgs = new object[tupleCount];
            for (int i = 0; i < tupleCount; i++)
            {
                // Integers are lerped between the 2 values and rounded
                if (args[i].GetType() == typeof(int))
                {
                    // For example, 10 to 20 at t = 0.26 gives a Lerp of 12.6, which rounds to 13;
                    // clamping t keeps overshooting easings within the pair.
                    newArgs[i] = Mathf.RoundToInt(Mathf.Lerp((int)args[i], (int)args[i + tupleCount], Mathf.Clamp01(t)));
                }
                // Floats are lerped between the 2 values
                else if (args[i].GetType() == typeof(float))
                {
                    newArgs[i] = Mathf.Lerp((float)args[i], (float)args[i + tupleCount], Mathf.Clamp01(t));
                }
                // Strings are lerped between the length of the 2 strings
                else if (args[i].GetType() == typeof(string))
                {
                    // The visible length moves from the start string's length to the end string's
                    // length; only the start string's length is used, never its characters. All
                    // visible characters but the last come from the end string, and the last one
                    // cycles through the alphabet in the case of the end string's character at
                    // that position.
                    string str1 = (string)args[i];
                    string str1Original = (string)args[i + tupleCount];
                    int firstStrSrcLength = str1.Length;
                    int firstStrEndLength = str1Original.Length;

                    // t is not clamped for strings; the Clamp on length keeps the Substring call
                    // within the end string.
                    int length = Mathf.Clamp(Mathf.RoundToInt(Mathf.Lerp(firstStrSrcLength, firstStrEndLength, t)), 0, str1Original.Length);

                    // At t close to 1 the whole end string is returned, so the last letter is
                    // never left partway through its cycle.
                    if (Mathf.Approximately(t, 1.0f))
                        newArgs[i] = str1Original;
                    else
                    {
                        // Progress within the current 1/length slice of t, scaled to 0..1. For
                        // example, start "" and end "Hello" at t = 0.34: length rounds 1.7 to 2,
                        // Repeat(0.34, 0.2) * 5 = 0.7, 'e' is lowercase so the letter is 'a' + 0.7
                        // * 25 = 114.5, truncated to 'r', giving "Hr".
                        float animatedPercent = Mathf.Clamp01(Mathf.Repeat(t, (1.0f / firstStrEndLength)) * firstStrEndLength);

                        int charIndex = Mathf.Max(0, length - 1);
                        char firstLetterOfLastChar = Char.IsUpper(str1Original[charIndex]) ? 'A' : 'a';
                        char lastLetterOfLastChar = Char.IsUpper(str1Original[charIndex]) ? 'Z' : 'z';

                        newArgs[i] = str1Original.Substring(0, Mathf.Max(0, length - 1)) + (char)(firstLetterOfLastChar + animatedPercent * (lastLetterOfLastChar - firstLetterOfLastChar));
                    }
                }
            }
            // Floats are passed unrounded, so a format item needs a specifier such as {0:F1} to
            // limit the digits.
            return String.Format(format, newArgs);
        }

        /// <summary>
        /// Serves every property kind: returns start + (end - start) * f(t) for the chosen easing,
        /// applied to all four components. Back and Elastic can return values beyond end between t
        /// = 0 and t = 1. An easing that matches no case yields Vector4.zero.
        /// </summary>
        public static Vector4 GetPositionCurve(Vector4 start, Vector4 end, float t, Easing easing)
        {
            Vector4 changeInValue = end - start;

            switch (easing)
            {
                #region Linear
                case Easing.Linear:
                    return start + changeInValue * t;
                #endregion

                #region Sine
                case Easing.EaseInSine:
                    // At t = 0 the cosine is 1, giving start; at t = 1 it is 0, giving start +
                    // change.
                    return -changeInValue * Mathf.Cos(t * (Mathf.PI / 2)) + changeInValue + start;
                case Easing.EaseOutSine:
                    return changeInValue * Mathf.Sin(t * (Mathf.PI / 2)) + start;
                case Easing.EaseInOutSine:
                    return -changeInValue / 2 * (Mathf.Cos(Mathf.PI * t) - 1) + start;
                case Easing.EaseOutInSine:
                    // OutIn splits at the midpoint value: the first half maps t from 0..0.5 onto a
                    // full Out curve from start to start + change/2, and the second half maps it
                    // onto a full In curve from there to end.
                    if (t < 0.5f)
                        return GetPositionCurve(start, start + changeInValue * 0.5f, t * 2.0f, Easing.EaseOutSine);
                    else
                        return GetPositionCurve(start + changeInValue * 0.5f, end, (t - 0.5f) * 2.0f, Easing.EaseInSine);
                #endregion

                #region Quad
                case Easing.EaseInQuad:
                    return start + changeInValue * t * t;
                case Easing.EaseOutQuad:
                    return -changeInValue * t * (t - 2) + start;
                // t is doubled so that each half runs a full quadratic: t = 0.25 becomes 0.5 and
                // gives start + 0.125 * change, while t = 0.75 becomes 1.5, then 0.5 after t--,
                // and gives start + 0.875 * change.
                case Easing.EaseInOutQuad:
                    t *= 2;
                    if (t < 1)
                        return changeInValue / 2 * t * t + start;
                    t--;
                    return -changeInValue / 2 * (t * (t - 2) - 1) + start;
                case Easing.EaseOutInQuad:
                    // For example, t = 0.25 becomes a sub-progress of 0.5 for EaseOutQuad over
                    // change/2, which gives start + 0.375 * change.
                    if (t < 0.5f)
                        return GetPositionCurve(start, start + changeInValue * 0.5f, t * 2.0f, Easing.EaseOutQuad);
                    else
                        return GetPositionCurve(start + changeInValue * 0.5f, end, (t - 0.5f) * 2.0f, Easing.EaseInQuad);
                #endregion

                #region Cubic
                case Easing.EaseInCubic:
                    return start + changeInValue * t * t * t;
                case Easing.EaseOutCubic:
                    // t-- shifts t into the range -1..0, so t³ + 1 runs from 0 to 1 with the fast
                    // part first.
                    t--;
                    return changeInValue * (t * t * t + 1) + start;
                case Easing.EaseInOutCubic:
                    t *= 2;
                    if (t < 1)
                        return changeInValue / 2 * t * t * t + start;
                    t -= 2;
                    return changeInValue / 2 * (t * t * t + 2) + start;
                case Easing.EaseOutInCubic:
                    if (t < 0.5f)
                        return GetPositionCurve(start, start + changeInValue * 0.5f, t * 2.0f, Easing.EaseOutCubic);
                    else
                        return GetPositionCurve(start + changeInValue * 0.5f, end, (t - 0.5f) * 2.0f, Easing.EaseInCubic);
                #endregion

                #region Quart
                case Easing.EaseInQuart:
                    return start + changeInValue * t * t * t * t;
                case Easing.EaseOutQuart:
                    t--;
                    return -changeInValue * (t * t * t * t - 1) + start;
                case Easing.EaseInOutQuart:
                    t *= 2;
                    if (t < 1)
                        return changeInValue / 2 * t * t * t * t + start;
                    t -= 2;
                    return -changeInValue / 2 * (t * t * t * t - 2) + start;
                case Easing.EaseOutInQuart:
                    if (t < 0.5f)
                        return GetPositionCurve(start, start + changeInValue * 0.5f, t * 2.0f, Easing.EaseOutQuart);
                    else
                        return GetPositionCurve(start + changeInValue * 0.5f, end, (t - 0.5f) * 2.0f, Easing.EaseInQuart);
                #endregion

                #region Quint
                case Easing.EaseInQuint:
                    return start + changeInValue * t * t * t * t * t;
                case Easing.EaseOutQuint:
                    t--;
                    return changeInValue * (t * t * t * t * t + 1) + start;
                case Easing.EaseInOutQuint:
                    t *= 2;
                    if (t < 1)
                        return changeInValue / 2 * t * t * t * t * t + start;
                    t -= 2;
                    return changeInValue / 2 * (t * t * t * t * t + 2) + start;
                case Easing.EaseOutInQuint:
                    if (t < 0.5f)
                        return GetPositionCurve(start, start + changeInValue * 0.5f, t * 2.0f, Easing.EaseOutQuint);
                    else
                        return GetPositionCurve(start + changeInValue * 0.5f, end, (t - 0.5f) * 2.0f, Easing.EaseInQuint);
                #endregion

                #region Expo
                // At t = 0 this gives start + change * 2^-10, about 0.001 of the change; at t = 1
                // it gives exactly end.
                case Easing.EaseInExpo:
                    return changeInValue * (float)(Math.Pow(2, 10 * (t - 1.0))) + start;
                case Easing.EaseOutExpo:
                    return changeInValue * (float)(-Math.Pow(2, -10.0 * t) + 1) + start;
                case Easing.EaseInOutExpo:
                    t *= 2;
                    if (t < 1)
                        return changeInValue / 2 * (float)Math.Pow(2, 10 * (t - 1.0)) + start - changeInValue * 0.0005f;
                    t--;
                    return changeInValue / 2 * 1.0005f * (float)(-Math.Pow(2, -10.0 * t) + 2) + start;
                case Easing.EaseOutInExpo:
                    if (t < 0.5f)
                        return GetPositionCurve(start, start + changeInValue * 0.5f, t * 2.0f, Easing.EaseOutExpo);
                    else
                        return GetPositionCurve(start + changeInValue * 0.5f, end, (t - 0.5f) * 2.0f, Easing.EaseInExpo);
                #endregion

                #region Circ
                case Easing.EaseInCirc:
                    // t must stay within 0..1 here, or 1 - t*t becomes negative and Math.Sqrt
                    // returns NaN.
                    return -changeInValue * (float)(Math.Sqrt(1.0 - t * t) - 1) + start;
                case Easing.EaseOutCirc:
                    t--;
                    return changeInValue * (float)Math.Sqrt(1.0 - t * t) + start;
                case Easing.EaseInOutCirc:
                    t *= 2;
                    if (t < 1)
                        return -changeInValue / 2 * (float)(Math.Sqrt(1.0 - t * t) - 1) + start;
                    t -= 2;
                    return changeInValue / 2 * (float)(Math.Sqrt(1.0 - t * t) + 1) + start;
                case Easing.EaseOutInCirc:
                    if (t < 0.5f)
                        return GetPositionCurve(start, start + changeInValue * 0.5f, t * 2.0f, Easing.EaseOutCirc);
                    else
                        return GetPositionCurve(start + changeInValue * 0.5f, end, (t - 0.5f) * 2.0f, Easing.EaseInCirc);
                #endregion

                #region Back
                case Easing.EaseInBack:
                    // s sets the overshoot: the result falls below start while t < s / (s + 1),
                    // which is about 0.63 for s = 1.70158.
                    float s_Back = 1.70158f;
                    return changeInValue * (t * t * ((s_Back + 1) * t - s_Back)) + start;
                case Easing.EaseOutBack:
                    float s_Back1 = 1.70158f;
                    t--;
                    return changeInValue * (t * t * ((s_Back1 + 1) * t + s_Back1) + 1) + start;
                case Easing.EaseInOutBack:
                    float s_Back2 = 1.70158f;
                    t *= 2;
                    if (t < 1)
                    {
                        // Both halves scale s by 1.525, which gives s of about 2.595 for the InOut
                        // form.
                        s_Back2 *= (1.525f);
                        return changeInValue / 2 * (t * t * (((s_Back2) + 1) * t - s_Back2)) + start;
                    }
                    s_Back2 *= (1.525f);
                    t -= 2;
                    return changeInValue / 2 * (t * t * (((s_Back2) + 1) * t + s_Back2) + 2) + start;
                case Easing.EaseOutInBack:
                    if (t < 0.5f)
                        return GetPositionCurve(start, start + changeInValue * 0.5f, t * 2.0f, Easing.EaseOutBack);
                    else
                        return GetPositionCurve(start + changeInValue * 0.5f, end, (t - 0.5f) * 2.0f, Easing.EaseInBack);
                #endregion

                #region Elastic
                case Easing.EaseInElastic:
                    // A period of 0.3 and an offset of period/4 put the sine at -1 when t reaches
                    // 1: (0 - 0.075) * 2π / 0.3 = -π/2, so the result is -(change * 1 * -1) +
                    // start = end.
                    float period_Elastic = 0.3f;
                    Vector4 a_Elastic = changeInValue;
                    float s_Elastic = period_Elastic / 4;
                    t -= 1;
                    return -(a_Elastic * (float)Math.Pow(2, 10.0 * t) * (float)Math.Sin((t - s_Elastic) * (2 * (double)Mathf.PI) / period_Elastic)) + start;
                case Easing.EaseOutElastic:
                    float period_Elastic1 = 0.3f;
                    Vector4 a_Elastic1 = changeInValue;
                    float s_Elastic1 = period_Elastic1 / 4;

                    // At t = 0 the same -π/2 phase gives change * -1 + change + start = start, and
                    // the 2^(-10t) factor damps the wobble as the curve settles on end.
                    return a_Elastic1 * (float)Math.Pow(2, -10.0 * t) * (float)Math.Sin((t - s_Elastic1) * (2 * Math.PI) / period_Elastic1) + changeInValue + start;
                case Easing.EaseInOutElastic:
                    // InOut uses a period 1.5 times longer, 0.45, and halves the amplitude on each
                    // side.
                    float period_Elastic2 = 0.3f * 1.5f;
                    Vector4 a_Elastic2 = changeInValue;
                    float s_Elastic2 = period_Elastic2 / 4;

                    t *= 2;
                    if (t < 1)
                    {
                        t -= 1;
                        return -0.5f * (a_Elastic2 * (float)Math.Pow(2, 10 * t) * (float)Math.Sin((t - s_Elastic2) * (2 * Mathf.PI) / period_Elastic2)) + start;
                    }
                    t -= 1;
                    return a_Elastic2 * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s_Elastic2) * (2 * Mathf.PI) / period_Elastic2) * 0.5f + changeInValue + start;
                case Easing.EaseOutInElastic:
                    if (t < 0.5f)
                        return GetPositionCurve(start, start + changeInValue * 0.5f, t * 2.0f, Easing.EaseOutElastic);
                    else
                        return GetPositionCurve(start + changeInValue * 0.5f, end, (t - 0.5f) * 2.0f, Easing.EaseInElastic);
                #endregion

                #region Bounce
                case Easing.EaseInBounce:
                    // Mirrors EaseOutBounce in both time and value: the bounce is computed over
                    // 0..change at 1 - t and subtracted from change.
                    return changeInValue - GetPositionCurve(Vector4.zero, changeInValue, (1.0f - t), Easing.EaseOutBounce) + start;
                case Easing.EaseOutBounce:
                    // Four parabolic arcs are split at 1/2.75, 2/2.75 and 2.5/2.75. 7.5625 is
                    // 2.75², so the first arc reaches exactly change at t = 1/2.75 (about 0.364),
                    // and the later arcs dip back to 0.75, 0.9375 and 0.984375 of the change at
                    // their centres.
                    if (t < (1 / 2.75f))
                    {
                        return changeInValue * (7.5625f * t * t) + start;
                    }
                    else if (t < (2 / 2.75f))
                    {
                        t -= (1.5f / 2.75f);
                        return changeInValue * (7.5625f * t * t + .75f) + start;
                    }
                    else if (t < (2.5 / 2.75))
                    {
                        t -= (2.25f / 2.75f);
                        return changeInValue * (7.5625f * t * t + .9375f) + start;
                    }
                    else
                    {
                        t -= (2.625f / 2.75f);
                        return changeInValue * (7.5625f * t * t + .984375f) + start;
                    }
                case Easing.EaseInOutBounce:
                    // Each half is evaluated over 0..change and halved, and the second half is
                    // offset by change/2, so t = 0.5 lands on the midpoint.
                    if (t < 0.5f)
                        return GetPositionCurve(Vector4.zero, changeInValue, t * 2.0f, Easing.EaseInBounce) * 0.5f + start;
                    else
                        return GetPositionCurve(Vector4.zero, changeInValue, (t - 0.5f) * 2.0f, Easing.EaseOutBounce) * 0.5f + changeInValue * 0.5f + start;
                case Easing.EaseOutInBounce:
                    if (t < 0.5f)
                        return GetPositionCurve(start, start + changeInValue * 0.5f, t * 2.0f, Easing.EaseOutBounce);
                    else
                        return GetPositionCurve(start + changeInValue * 0.5f, end, (t - 0.5f) * 2.0f, Easing.EaseInBounce);
                    #endregion
            }

            // Reached only for an Easing value that has no case above.
            return Vector4.zero;
        }

        /// <summary>
        /// Copies each dictionary's keys before stopping, because every Stop call removes from its
        /// dictionary. Each stop writes its final value and fires its callback during this call, in
        /// the order position, rotation, scale, color, fill, alpha, text.
        /// </summary>
        public void StopAll()
        {
            List<Graphic> positionGraphicsToStop = new List<Graphic>();
            List<Graphic> rotationGraphicsToStop = new List<Graphic>();
            List<Graphic> scaleGraphicsToStop = new List<Graphic>();
            List<Graphic> colorGraphicsToStop = new List<Graphic>();
            List<Image> fillImagesToStop = new List<Image>();
            List<CanvasGroup> alphaCanvasGroupsToStop = new List<CanvasGroup>();
            List<Text> textComponentsToStop = new List<Text>();

            foreach (KeyValuePair<Graphic, CurveEntry> curvePair in _activePositionCurves)
                positionGraphicsToStop.Add(curvePair.Key);
            foreach (KeyValuePair<Graphic, CurveEntry> curvePair in _activeRotationCurves)
                rotationGraphicsToStop.Add(curvePair.Key);
            foreach (KeyValuePair<Graphic, CurveEntry> curvePair in _activeScaleCurves)
                scaleGraphicsToStop.Add(curvePair.Key);
            foreach (KeyValuePair<Graphic, CurveEntry> curvePair in _activeColorCurves)
                colorGraphicsToStop.Add(curvePair.Key);
            foreach (KeyValuePair<Image, CurveEntry> curvePair in _activeFillCurves)
                fillImagesToStop.Add(curvePair.Key);
            foreach (KeyValuePair<CanvasGroup, CurveEntry> curvePair in _activeCanvasGroupAlphaCurves)
                alphaCanvasGroupsToStop.Add(curvePair.Key);
            foreach (KeyValuePair<Text, CurveEntry> curvePair in _activeTextContentCurves)
                textComponentsToStop.Add(curvePair.Key);

            for (int i = 0; i < positionGraphicsToStop.Count; i++)
                StopPositionCurve(positionGraphicsToStop[i]);

            for (int i = 0; i < rotationGraphicsToStop.Count; i++)
                StopRotationCurve(rotationGraphicsToStop[i]);

            for (int i = 0; i < scaleGraphicsToStop.Count; i++)
                StopScaleCurve(scaleGraphicsToStop[i]);

            for (int i = 0; i < colorGraphicsToStop.Count; i++)
                StopColorCurve(colorGraphicsToStop[i]);

            for (int i = 0; i < fillImagesToStop.Count; i++)
                StopFillCurve(fillImagesToStop[i]);

            for (int i = 0; i < alphaCanvasGroupsToStop.Count; i++)
                StopCanvasGroupAlphaCurve(alphaCanvasGroupsToStop[i]);

            for (int i = 0; i < textComponentsToStop.Count; i++)
                StopTextContentCurve(textComponentsToStop[i]);
        }
        #endregion

        #region Private helper methods
        /// <summary>
        /// Returns true with a value to write only while the curve is between its start and its
        /// end. Before startTime it returns false and leaves the target untouched; once the curve
        /// has ended it returns false and queues the target in listToDelete, leaving the final
        /// write to the Stop method. Being generic lets one routine serve Graphic, Image,
        /// CanvasGroup and Text keys.
        /// </summary>
        private bool ProcessCurveEntry<T>(T target, CurveEntry curveEntry, ref List<T> listToDelete, out Vector4 interpolatedValue)
        {
            interpolatedValue = Vector4.zero;
            if (curveEntry.startTime < Time.unscaledTime)
            {
                // LoopMode.None ends after one durationSeconds, while the repeating modes ignore
                // that and end after loopedDurationSeconds; a zero duration in None mode ends on
                // the first frame after the start.
                bool hasFinishedOneCycle = curveEntry.startTime + curveEntry.durationSeconds <= Time.unscaledTime && curveEntry.loopMode == LoopMode.None;
                bool hasFinishedLoop = curveEntry.startTime + curveEntry.loopedDurationSeconds <= Time.unscaledTime && curveEntry.loopMode != LoopMode.None;

                if (hasFinishedOneCycle || hasFinishedLoop)
                {
                    if (listToDelete == null)
                        listToDelete = new List<T>();
                    listToDelete.Add(target);
                }
                else
                {
                    // Elapsed time divided by one cycle's length; for None this stays below 1
                    // because the end check ran first.
                    float t = (Time.unscaledTime - curveEntry.startTime) / curveEntry.durationSeconds;

                    if (curveEntry.loopMode == LoopMode.Loop)
                    {
                        // Keeps only the fractional part, so 2.3 becomes 0.3 and every cycle
                        // restarts from start.
                        t -= (int)t;
                    }
                    else if (curveEntry.loopMode == LoopMode.PingPong)
                    {
                        // Odd cycles run backward: t = 1.25 gives iteration 1 and t = 1 - 0.25 =
                        // 0.75, while t = 2.5 gives iteration 2 and t = 0.5.
                        int iteration = (int)t;
                        t -= iteration;
                        if ((iteration & 1) == 1)
                            t = 1.0f - t;
                    }

                    // Easing is applied after looping, so each cycle gets the whole curve, and a
                    // backward PingPong leg replays the same eased path in reverse.
                    interpolatedValue = GetPositionCurve(curveEntry.start, curveEntry.end, t, curveEntry.easing);

                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
