/*
 * Shows one player's drift progress next to its cursor, driven by RaceManager events that each
 * handler filters by PlayerIndex. A drift zone's start event resets the score tier. Each drift
 * event shows the completion percent on the left or right text and may raise the tier by one. The
 * zone's finish event shows the tier's result word and fades out the final percent.
 * _currentDriftScore, _currentDriftPercent and _currentAngle carry state between these handlers.
 * The same object also toggles and recolors the drift particles and spawns nitro token particle
 * prefabs when asked.
 */
using Game.Managers;
using Game.UI;
using TaldeNor.DesignPatterns;
using TaldeNor.Instancing;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Behaviours
{
    public class PatternCursorBehaviour : MonoBehaviour
    {

        /// <summary>
        /// Only its y scale is used, as the cursor thickness.
        /// </summary>
        [SerializeField]
        private GameObject _Quad;
        /// <summary>
        /// Emission is toggled on all entries together, but the getter reads only element 0, so the
        /// array needs at least one system.
        /// </summary>
        [SerializeField]
        private ParticleSystem[] _particlesDrift;
        /// <summary>
        /// Each entry is passed to InstanceManager.Instantiate, so one particle object is spawned
        /// per entry on every emit.
        /// </summary>
        [SerializeField]
        private string[] _prefabParticlesToken;
        [SerializeField]
        private Text _textDriftLeft;
        [SerializeField]
        private Text _textDriftRight;
        [SerializeField]
        private Text _textDriftLeftFinal;
        [SerializeField]
        private Text _textDriftRightFinal;
        [SerializeField]
        private Transform _textDriftLeftFinalResultPosition;
        [SerializeField]
        private Transform _textDriftRightFinalResultPosition;
        /// <summary>
        /// Indexed by _currentDriftScore, which ranges from 0 to 4, so at least five colors are
        /// needed; index 0 is also used for every Miss effect.
        /// </summary>
        [SerializeField]
        private Color[] _colorsDrift;
        [SerializeField]
        private Color _colorDriftNormalParticles;
        [SerializeField]
        private Color _colorDriftUberParticles;

        /// <summary>
        /// Drift result tier from 0 to 4, reset at zone start and raised by at most one step per
        /// drift event.
        /// </summary>
        private int _currentDriftScore;
        private float _currentDriftPercent;
        /// <summary>
        /// Last user drift angle whose magnitude exceeded 10; a negative value selects the left
        /// texts, otherwise the right. It starts at 0, which means right.
        /// </summary>
        private float _currentAngle;

        public int PlayerIndex
        {
            get;
            set;
        }

        /// <summary>
        /// -1 means never set, and the getter then falls back to the quad's current y scale.
        /// </summary>
        private float _thickness = -1f;
        public float Thickness
        {
            get
            {
                if (_thickness < 0)
                    return _Quad.transform.localScale.y;
                else
                    return _thickness;
            }
            set
            {
                _thickness = value;

                Vector3 v = _Quad.transform.localScale;
                v.y = value;
                _Quad.transform.localScale = v;
            }
        }

        /// <summary>
        /// Reading this reports only the first system's emission state.
        /// </summary>
        public bool DriftParticlesEnabled
        {
            get
            {
                return _particlesDrift[0].emission.enabled;
            }
            set
            {
                for (int i = 0; i < _particlesDrift.Length; i++)
                {
                    // EmissionModule is a struct, so it is copied to a local before setting
                    // enabled; Unity applies the change to the particle system.
                    ParticleSystem.EmissionModule emission = _particlesDrift[i].emission;
                    emission.enabled = value;
                }
            }
        }

        /// <summary>
        /// Clears all drift texts so nothing shows before the first event.
        /// </summary>
        void Awake()
        {
            _textDriftLeft.text = string.Empty;
            _textDriftRight.text = string.Empty;
            _textDriftLeftFinal.text = string.Empty;
            _textDriftRightFinal.text = string.Empty;
        }

        /// <summary>
        /// Removing each handler before adding it keeps it registered exactly once.
        /// </summary>
        void Start()
        {
            Singleton<RaceManager>.Instance.OnDrift -= OnCheckDriftPercentage;
            Singleton<RaceManager>.Instance.OnDrift += OnCheckDriftPercentage;
            Singleton<RaceManager>.Instance.OnHoverDriftZone -= OnCheckUserDriftEvent;
            Singleton<RaceManager>.Instance.OnHoverDriftZone += OnCheckUserDriftEvent;
            Singleton<RaceManager>.Instance.OnHoverNitroToken -= OnHoverNitroTokenEvent;
            Singleton<RaceManager>.Instance.OnHoverNitroToken += OnHoverNitroTokenEvent;
            Singleton<RaceManager>.Instance.OnComboChange -= OnComboChange;
            Singleton<RaceManager>.Instance.OnComboChange += OnComboChange;
            Singleton<RaceManager>.Instance.OnUberNitroStateChange -= OnUberNitroStateChange;
            Singleton<RaceManager>.Instance.OnUberNitroStateChange += OnUberNitroStateChange;
        }

        /// <summary>
        /// Skips unsubscribing when the RaceManager singleton returns null.
        /// </summary>
        void OnDestroy()
        {
            if (Singleton<RaceManager>.Instance != null)
            {
                Singleton<RaceManager>.Instance.OnDrift -= OnCheckDriftPercentage;
                Singleton<RaceManager>.Instance.OnHoverDriftZone -= OnCheckUserDriftEvent;
                Singleton<RaceManager>.Instance.OnHoverNitroToken -= OnHoverNitroTokenEvent;
                Singleton<RaceManager>.Instance.OnComboChange -= OnComboChange;
                Singleton<RaceManager>.Instance.OnUberNitroStateChange -= OnUberNitroStateChange;
            }
        }

        /// <summary>
        /// Writes the percent truncated to an integer on the side chosen by _currentAngle and
        /// clears the other side, so 87.9 shows as "87%".
        /// </summary>
        void OnCheckDriftPercentage(int playerIndex, bool isUser, bool isStart, bool isContinue, bool isFinish, float trackPos, float driftAngle, float driftCompletionPercentage, float newNitroValue, float newUberNitroValue)
        {
            if (PlayerIndex == playerIndex)
            {
                _currentDriftPercent = driftCompletionPercentage;
                if (_currentAngle < 0)
                {
                    _textDriftLeft.text = string.Empty + (int)driftCompletionPercentage + "%";
                    _textDriftRight.text = string.Empty;
                }
                else
                {
                    _textDriftLeft.text = string.Empty;
                    _textDriftRight.text = string.Empty + (int)driftCompletionPercentage + "%";
                }

                // Each event tests only the threshold for the current tier, so the tier climbs one
                // step per event. For example, a jump from 0 to 95 percent moves the score from 0
                // to 1 now, and later events move it 1→2→3→4 if 95 exceeds each threshold.
                if ((driftCompletionPercentage > 0 && _currentDriftScore == 0) || (driftCompletionPercentage > DocumentManager.GlobalParameters.DriftResultPercentOK && _currentDriftScore == 1)
                    || (driftCompletionPercentage > DocumentManager.GlobalParameters.DriftResultPercentGreat && _currentDriftScore == 2) || (driftCompletionPercentage > DocumentManager.GlobalParameters.DriftResultPercentAwesome && _currentDriftScore == 3))
                {
                    _currentDriftScore++;
                    // Stops any running pop before restarting it, so the text scales from 1.5 back
                    // to 1 over 0.2 seconds on each tier change.
                    Singleton<TweenManager>.Instance.TryStopScaleCurve(_textDriftLeft);
                    Singleton<TweenManager>.Instance.TryStopScaleCurve(_textDriftRight);

                    Singleton<TweenManager>.Instance.NewScaleCurve(_textDriftLeft, Vector3.one * 1.5f, Vector3.one, 0.2f, TweenManager.Easing.EaseOutQuad, 0, TweenManager.LoopMode.None, 100000, false, false, null);
                    Singleton<TweenManager>.Instance.NewScaleCurve(_textDriftRight, Vector3.one * 1.5f, Vector3.one, 0.2f, TweenManager.Easing.EaseOutQuad, 0, TweenManager.LoopMode.None, 100000, false, false, null);

                    _textDriftLeft.color = _colorsDrift[_currentDriftScore];
                    _textDriftRight.color = _colorsDrift[_currentDriftScore];
                }
            }
        }

        /// <summary>
        /// Within one event, the start step runs first, then the angle update, then the finish
        /// step.
        /// </summary>
        void OnCheckUserDriftEvent(int playerIndex, bool isUser, float t, int driftZoneIndex, int driftZoneTotal, bool isStart, bool isContinue, bool isFinish)
        {
            if (PlayerIndex == playerIndex)
            {
                if (isStart)
                {
                    // Starting a zone resets the tier and percent and shows both texts empty in
                    // the tier-0 color.
                    _currentDriftScore = 0;
                    _currentDriftPercent = 0;
                    _textDriftLeft.color = _colorsDrift[_currentDriftScore];
                    _textDriftRight.color = _colorsDrift[_currentDriftScore];
                    _textDriftLeft.gameObject.SetActive(true);
                    _textDriftRight.gameObject.SetActive(true);
                    _textDriftLeft.text = string.Empty;
                    _textDriftRight.text = string.Empty;
                }

                // The side is only updated for angles beyond ±10, so small wobbles near straight
                // keep the previous side.
                _currentAngle = Mathf.Abs(RaceManager.Instance.UserDriftAngle) > 10f ? RaceManager.Instance.UserDriftAngle : _currentAngle;

                if (isFinish)
                {
                    _textDriftLeft.gameObject.SetActive(false);
                    _textDriftRight.gameObject.SetActive(false);

                    // Indexed by the final tier: 0 gives Miss and 4 gives Perfect.
                    string[] strings = { GlobalConstants.Text_InGame_Miss, GlobalConstants.Text_InGame_Good, GlobalConstants.Text_InGame_Great, GlobalConstants.Text_InGame_Excellent, GlobalConstants.Text_InGame_Perfect };

                    Text text;

                    // The boolean passed to the effect is true for the left side and false for the
                    // right.
                    if (_currentAngle < 0)
                    {
                        text = _textDriftLeftFinal;
                        InGameCursorTextEffect.CreateAndStartEffect(GameCircuitScreenController.ScreenController.gameObject, _textDriftLeftFinalResultPosition, strings[_currentDriftScore], true, 0.2f, _colorsDrift[_currentDriftScore]);
                    }
                    else
                    {
                        text = _textDriftRightFinal;
                        InGameCursorTextEffect.CreateAndStartEffect(GameCircuitScreenController.ScreenController.gameObject, _textDriftRightFinalResultPosition, strings[_currentDriftScore], false, 0.2f, _colorsDrift[_currentDriftScore]);
                    }

                    // The final text shows the last truncated percent in the tier color, from full
                    // scale.
                    text.text = string.Empty + (int)_currentDriftPercent + "%";
                    text.color = _colorsDrift[_currentDriftScore];
                    text.transform.localScale = Vector3.one;

                    Singleton<TweenManager>.Instance.TryStopScaleCurve(text);
                    // The y-scale squash to 0 and the alpha fade to 0 use the same duration and
                    // timing arguments, so they finish together.
                    Singleton<TweenManager>.Instance.NewScaleCurve(text, Vector3.one, new Vector3(1f, 0f, 1f), 0.2f, TweenManager.Easing.Linear, 0.2f, TweenManager.LoopMode.None, 100000, false, false, null);

                    Singleton<TweenManager>.Instance.TryStopColorCurve(text);
                    Singleton<TweenManager>.Instance.NewColorCurveAlpha(text, 1f, 0f, 0.2f, TweenManager.Easing.EaseInQuad, 0.2f, TweenManager.LoopMode.None, 100000, false, false, null);
                }
            }
        }

        /// <summary>
        /// Shows a Miss when the user's hover over a token finishes after its first half has
        /// passed. The side comes from the live RaceManager angle, not _currentAngle, so an angle
        /// of 0 goes right.
        /// </summary>
        void OnHoverNitroTokenEvent(int playerIndex, bool isUser, int tokenIndex, int tokenTotal, bool isStart, bool isContinue, bool isFinish, bool firstHalfPassed)
        {
            if (PlayerIndex == playerIndex)
            {
                if (isUser && isFinish && firstHalfPassed)
                {
                    if (RaceManager.Instance.UserDriftAngle < 0)
                    {
                        InGameCursorTextEffect.CreateAndStartEffect(GameCircuitScreenController.ScreenController.gameObject, _textDriftLeftFinalResultPosition, GlobalConstants.Text_InGame_Miss, true, 0f, _colorsDrift[0]);
                    }
                    else
                    {
                        InGameCursorTextEffect.CreateAndStartEffect(GameCircuitScreenController.ScreenController.gameObject, _textDriftRightFinalResultPosition, GlobalConstants.Text_InGame_Miss, false, 0f, _colorsDrift[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Shows a Miss on the user's side whenever the combo drops to 0.
        /// </summary>
        void OnComboChange(int playerIndex, bool isUser, int oldValue, int newValue, float newNitroValue)
        {
            if (PlayerIndex == playerIndex)
            {
                if (isUser)
                {
                    if (newValue == 0)
                    {
                        if (RaceManager.Instance.UserDriftAngle < 0)
                        {
                            InGameCursorTextEffect.CreateAndStartEffect(GameCircuitScreenController.ScreenController.gameObject, _textDriftLeftFinalResultPosition, GlobalConstants.Text_InGame_Miss, true, 0f, _colorsDrift[0]);
                        }
                        else
                        {
                            InGameCursorTextEffect.CreateAndStartEffect(GameCircuitScreenController.ScreenController.gameObject, _textDriftRightFinalResultPosition, GlobalConstants.Text_InGame_Miss, false, 0f, _colorsDrift[0]);
                        }
                    }
                }
            }
        }

        void OnUberNitroStateChange(int playerIndex, bool isUser, bool isEnabled)
        {
            if (PlayerIndex == playerIndex)
            {
                for (int i = 0; i < _particlesDrift.Length; i++)
                {
                    // Switches the particle start color to the uber or the normal color.
                    _particlesDrift[i].startColor = isEnabled ? _colorDriftUberParticles : _colorDriftNormalParticles;
                }
            }
        }

        /// <summary>
        /// Spawns one instance of every token prefab, moves it to the world position, attaches it
        /// to parent and plays it.
        /// </summary>
        public void EmitNitroTokenParticles(ScreenController screenController, Transform parent, Vector3 position)
        {
            for (int i = 0; i < _prefabParticlesToken.Length; i++)
            {
                GameObject particlesObj = Singleton<InstanceManager>.Instance.Instantiate(screenController.gameObject, null, _prefabParticlesToken[i], false);
                ParticleSystem particles = particlesObj.GetComponent<ParticleSystem>();
                if (parent != null)
                    particles.transform.parent = parent;
                particles.transform.position = position;
                particles.transform.parent = parent;
                particles.Play();
            }
        }

        /// <summary>
        /// Hides the drift texts, stops emission and clears the tier and percent. _currentAngle is
        /// kept, so the last side carries over.
        /// </summary>
        public void Reset()
        {
            DriftParticlesEnabled = false;
            _textDriftLeft.text = string.Empty;
            _textDriftRight.text = string.Empty;
            _textDriftLeft.gameObject.SetActive(false);
            _textDriftRight.gameObject.SetActive(false);
            _currentDriftScore = 0;
            _currentDriftPercent = 0f;
        }
    }
}
