/*
 * Builds a drift-lane strip mesh and nitro token objects along a circuit from a character string,
 * then follows the car's track position to recolor the strip and report drift results.
 * CreatePattern reads the string: runs of 'o' become nitro tokens, runs of '-' become drift zones
 * made of vertex pairs, and spaces or numbers move the placement cursor forward as gaps. Each
 * vertex pair gets one DriftLaneInfo entry, so segment i in that list owns vertex colors 2i and
 * 2i+1. CheckDriftEvents scans those segments forward as the car passes them, dimming alpha where
 * the player pressed and zeroing red where they did not. Update animates material opacity while
 * blinking and, when ConsumeMode is off, periodically restores colors behind the car;
 * CreatePattern must run before the per-frame checks, Restore and the material switches, which use
 * the lists and mesh it builds.
 */
#region Using Statements
using Game.Managers;
using System.Collections.Generic;
using TaldeNor.DesignPatterns;
using TaldeNor.Instancing;
using TaldeNor.Utils;
using TaldeNor.UI;
using UnityEngine;
#endregion

namespace Game.Behaviours
{
	/// <summary>
	/// CreatePattern adds the MeshRenderer, MeshFilter and MeshCollider to this same GameObject, so
	/// the generated lane lives on the object carrying this behaviour.
	/// </summary>
	public class PatternBehaviour : MonoBehaviour
    {
        #region SerializeField Variables
        /// <summary>
        /// Awake and the blink methods write "_Opacity" on the drift and nitro token pairs without
        /// null checks, so those four materials must be assigned.
        /// </summary>
        [SerializeField]
        private Material _materialDrift = null;
        [SerializeField]
        private Material _materialDriftUberMode = null;

        [SerializeField]
        private Material _materialNitroTokens = null;
        [SerializeField]
        private Material _materialNitroTokensUberMode = null;

        /// <summary>
        /// Tap guide materials are only passed on to the lane locks and nitro tokens through the
        /// two SwitchMaterial methods.
        /// </summary>
        [SerializeField]
        private Material _materialTapGuideNormal = null;
        [SerializeField]
        private Material _materialTapGuideUberMode = null;

        [SerializeField]
        private Material _materialTapGuideDriftNormal = null;
        [SerializeField]
        private Material _materialTapGuideDriftUberMode = null;
        #endregion

        #region Public Classes
        /// <summary>
        /// Passed by ref to CheckDriftEvents. PressedOK is reset on every call, DriftZoneIndex and
        /// DriftZoneT are only written when a segment is crossed while inside, and
        /// CurrentDriftPercent keeps accumulating across calls until the caller clears it.
        /// </summary>
        public class DriftEventsResult
        {
            public bool PressedOK = false;
            public int DriftZoneIndex = -1;
            public int NitroTokenIndex = -1;
            public float DriftZoneT = 0f;
            public float CurrentDriftPercent = 0f;
        }
        #endregion

        #region Private Classes
        // SEGMENTS
        private class DriftLaneInfo
        {
            /// <summary>
            /// Track position where this segment's vertex pair was placed; CheckDriftEvents
            /// compares the car position against it.
            /// </summary>
            public float segmentTrackPosition;

            public int driftIndex;
            /// <summary>
            /// Fraction of the zone covered when this pair was placed, in the range 0 up to but not
            /// including 1.
            /// </summary>
            public float driftT;

            /// <summary>
            /// Start and end track positions of the whole drift zone this segment belongs to,
            /// shared by all its segments.
            /// </summary>
            public float driftTrackPosStart;
            public float driftTrackPosEnd;
        }
        #endregion // Private Classes

        #region Private Variables
        private const float DefaultAlpha = 0.7f;
        
        private bool _consumeMode = true;	// at the start drifts are "unavailable" and they are "available" when track pass over to show it. Except when the "Rewind & Revive" powerup happens: here we start to check for drift zones already being "available"
        private float _trackLength = 0f;
        private Mesh _mesh = null;
        /// <summary>
        /// Index of the next segment CheckDriftEvents will test; it only moves forward within a lap
        /// and returns to 0 when the track position wraps.
        /// </summary>
        private int _lastTrackPosIndexChecked = 0;
        /// <summary>
        /// Last position handled by CheckDriftEvents, including any exit offset; used to detect
        /// wraps and to pick which segments Update refills.
        /// </summary>
        private float _lastTrackPosProcessed = 0f;
        private List<DriftLaneInfo> _segmentDriftLaneInfo = null;
        /// <summary>
        /// Two entries per segment, right vertex at 2i and left at 2i+1. Red set to 0 marks a
        /// missed segment, alpha 50 marks a pressed one.
        /// </summary>
        private Color32[] _vertexColors = null;
        /// <summary>
        /// Inside flag from the previous CheckDriftEvents call, so a segment crossed on the frame
        /// the car leaves still counts as inside.
        /// </summary>
        private bool _previousInside = false;
        private List<NitroTokenBehaviour> _listNitroTokens = null;
        private List<DriftLaneLockBehaviour> _driftLaneLocks = null;
        private float _vertexSpacing = 0f;
        /// <summary>
        /// Grows by one vertex spacing for every segment passed while pressing.
        /// </summary>
        private float _driftLaneLengthSuccess = 0f;
        /// <summary>
        /// Counts one vertex spacing per segment joined to the previous pair by triangles, so the
        /// first pair of each block adds nothing.
        /// </summary>
        private float _totalDriftLaneLength = 0f;

        private int _totalNitroTokens = 0;
        private int _totalDriftZones = 0;

        /// <summary>
        /// Blink state read by Update; the start time sets the sine phase so each blink begins at
        /// half opacity.
        /// </summary>
        private float _blinkTimeStart = 0f;
        private Color _blinkColor = Color.white;
        private float _blinkFrequency = 0f;
        private bool _blinkDriftZone = false;
        private bool _blinkNitroTokens = false;

        /// <summary>
        /// Countdown in seconds between refills while ConsumeMode is off.
        /// </summary>
        private float _consumeRefillTimer = 0f;
        /// <summary>
        /// Value of _lastTrackPosProcessed at the last refill; if the current value is lower, the
        /// car has wrapped since then.
        /// </summary>
        private float _trackPosLastRefill = 0f;
        #endregion // Private Variables

        #region Public Variables
        public Material MaterialDrift
        {
            get { return _materialDrift; }
        }
        public Material MaterialDriftUberMode
        {
            get { return _materialDriftUberMode; }
        }

        public Material MaterialNitroTokens
        {
            get { return _materialNitroTokens; }
        }
        public Material MaterialNitroTokensUberMode
        {
            get { return _materialNitroTokensUberMode; }
        }

        public Material MaterialTapGuideNormal
        {
            get { return _materialTapGuideNormal; }
        }
        public Material MaterialTapGuideUberMode
        {
            get { return _materialTapGuideUberMode; }
        }

        public Material MaterialTapGuideDriftNormal
        {
            get { return _materialTapGuideDriftNormal; }
        }
        public Material MaterialTapGuideDriftUberMode
        {
            get { return _materialTapGuideDriftUberMode; }
        }

        public float DriftLaneLengthSuccess
        {
            get { return _driftLaneLengthSuccess; }
        }
        public float DriftLaneLengthSuccessPercent
        {
            // Percent of the lane covered while pressing, clamped to 0..100, and 0 when no lane
            // was built. Example: 30 pressed out of 120 total gives 25.
            get { return _totalDriftLaneLength > 0f ? Mathf.Clamp((_driftLaneLengthSuccess / _totalDriftLaneLength) * 100f, 0f, 100f) : 0f; }
        }
        public float TotalDriftLaneLength
        {
            get { return _totalDriftLaneLength; }
        }
        public int TotalNitroTokens
        {
            get { return _totalNitroTokens; }
        }
        public int TotalDriftZones
        {
            get { return _totalDriftZones; }
        }

        public bool ConsumeMode
        {
            get { return _consumeMode; }
            set { _consumeMode = value; }
        }
        #endregion // Public Variables

        #region MonoBehaviour Methods
        void Awake()
        {
            // SetFloat changes the material itself, so every renderer using these materials starts
            // at the default opacity.
            _materialDrift.SetFloat("_Opacity", PatternBehaviour.DefaultAlpha);
            _materialDriftUberMode.SetFloat("_Opacity", PatternBehaviour.DefaultAlpha);
            
            _materialNitroTokens.SetFloat("_Opacity", PatternBehaviour.DefaultAlpha);
            _materialNitroTokensUberMode.SetFloat("_Opacity", PatternBehaviour.DefaultAlpha);

            // The first refill waits a full interval.
            _consumeRefillTimer = DocumentManager.GlobalParameters.PatternConsumeRefillWait;
            _lastTrackPosProcessed = 0f;
            _trackPosLastRefill = 0f;
        }

        void Update()
        {
            if (_blinkDriftZone)
            {
                // Maps the sine to 0..1 with a period of 2 / frequency seconds. Example: frequency
                // 2 gives a 1 second period, and 0.25 s after the start sin(pi/2) = 1 gives full
                // opacity.
                _blinkColor.a = (Mathf.Sin((Time.time - _blinkTimeStart) * Mathf.PI * _blinkFrequency) * 0.5f) + 0.5f;
                _materialDrift.SetFloat("_Opacity", _blinkColor.a);
                _materialDriftUberMode.SetFloat("_Opacity", _blinkColor.a);
            }
            if (_blinkNitroTokens)
            {
                _blinkColor.a = (Mathf.Sin((Time.time - _blinkTimeStart) * Mathf.PI * _blinkFrequency) * 0.5f) + 0.5f;
                _materialNitroTokens.SetFloat("_Opacity", _blinkColor.a);
                _materialNitroTokensUberMode.SetFloat("_Opacity", _blinkColor.a);
            }

            // Refill only runs when drifts are not consumed; it reads _vertexColors and
            // _segmentDriftLaneInfo, so CreatePattern must already have run.
            if (!ConsumeMode)
            {
                _consumeRefillTimer -= Time.deltaTime;
                if (_consumeRefillTimer < 0f)
                {
                    _consumeRefillTimer = DocumentManager.GlobalParameters.PatternConsumeRefillWait;

                    // i / 2 maps each vertex color back to the segment that owns it.
                    for (int i = 0; i < _vertexColors.Length; i++)
                    {
                        // The second clause covers a wrap: if the car's position is now below the
                        // one at the last refill, segments ahead of it on the new lap are restored
                        // too.
                        if ((_segmentDriftLaneInfo[i / 2].segmentTrackPosition < _lastTrackPosProcessed - DocumentManager.GlobalParameters.PatternConsumeRefillDistance) ||	// track pos of this segment is at a distance greater than "PatternConsumeRefillDistance" than the car (and we are not in the part of the track where it was "consumed" again causing wrong results)
                            ((_lastTrackPosProcessed < _trackPosLastRefill) && (_segmentDriftLaneInfo[i / 2].segmentTrackPosition > _lastTrackPosProcessed)))
                        {
                            // Restoring red undoes the missed mark and alpha returns to
                            // DefaultAlpha scaled to a byte, 178.
                            _vertexColors[i].r = 255;
                            _vertexColors[i].a = (byte)Mathf.RoundToInt(255f * PatternBehaviour.DefaultAlpha);
                        }
                    }
                    // Changing the array does not reach the mesh until it is assigned back to
                    // colors32.
                    _mesh.colors32 = _vertexColors;

                    _trackPosLastRefill = _lastTrackPosProcessed;
                }
            }
        }
        #endregion // MonoBehaviour Methods

        #region Public Methods
        /// <summary>
        /// Instantiate the Pattern passed and set it up
        /// </summary>
        /// <param name="trackElements"></param>
        public void CreatePattern(ScreenController screenController, CircuitBehaviour circuit, string trackElements, string nitroTokenPrefab, string driftLaneLockPrefab, float yPos, float laneWidth, float laneOffsetX, float vertexSpacing, float blockSize, Color32 color)
        {
            // Resets the token list, counters and spacing so the totals reflect only this pattern.
            _listNitroTokens = new List<NitroTokenBehaviour>();

            _trackLength = circuit.Length;
            _driftLaneLengthSuccess = 0f;
            _totalDriftLaneLength = 0f;
            _vertexSpacing = vertexSpacing;

            // MeshRenderer & Filter
            MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
            MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
            meshRenderer.receiveShadows = false;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // The lane starts with the normal drift material; Restore and SwitchMaterialDriftLane
            // can replace it later.
            meshRenderer.sharedMaterial = _materialDrift;

            // Mesh
            Mesh mesh = new Mesh();
            List<Vector3> verts = new List<Vector3>();		// vertex arrays per segment
            List<Color32> colors = new List<Color32>();
            List<Vector2> uvs1 = new List<Vector2>();		// uv arrays per segment
            List<int> tris = new List<int>();				// indices arrays per segment

            _segmentDriftLaneInfo = new List<DriftLaneInfo>();
            _driftLaneLocks = new List<DriftLaneLockBehaviour>();

            bool isNewBlock = false;
            int index = 0;
            // Index 0 is read directly, so the string must not be empty. 'o' is a nitro token, '-'
            // a drift block, ' ' a blank block, and digits a numeric gap in track units.
            bool isNitro = (trackElements[index] == 'o');			// starts with a nitro section?
            // Distance covered so far inside the current drift zone; it grows by vertexSpacing
            // each loop and is compared with driftLength.
            float dataRemaining = 0f;
            float driftLength = 0f;
            // Start position of the current drift zone, while trackPosIncSpacing below is the
            // moving placement cursor.
            float trackPos = circuit.TrackStartPos;
            bool isDrift = !isNitro;
            // Advances only when a '-' run begins after a finished zone longer than half a block,
            // so zones before that share index 0.
            int driftIndex = 0;
            bool justStartedDrift = false;
            // Vertex index of the first pair of the current block while its lane locks are still
            // pending, -1 otherwise.
            int lastSegmentIndex = -1;
            float earlyTrackPos = 0f;
            float earlyTrackPosDist = 0f;
            Quaternion earlyRotation = Quaternion.identity;

            _totalNitroTokens = 0;
            _totalDriftZones = 0;

            string strValue = string.Empty;

            // let's keep tapping some room at the start of the track
            if (isDrift)
            {
                // Leading '-' characters form the first zone, starting at TrackStartPos with no
                // gap before it.
                while (index < trackElements.Length)
                {
                    if (trackElements[index] == '-')
                    {
                        driftLength += blockSize;
                        index++;
                    }
                    else
                    {
                        break;
                    }

                }
            }

            float trackPosIncSpacing = circuit.TrackStartPos;
            while (true)
            {
                // stop if on the early finish line and beyond
                if (!circuit.IsLoop && circuit.HasTrackPosSurpassed(trackPosIncSpacing, circuit.SplineFinishPercentage / 100.0f))
                {
                    break;
                }

                bool isValidSegment = false;
                // All consecutive 'o' characters are consumed at once; each token sits at the
                // centre of its own block. Example: three tokens from cursor 100 with blockSize 10
                // go at 105, 115 and 125, and the cursor ends at 130.
                if (isNitro)
                {
                    isNitro = false;

                    // how many "Nitro" tokens on this segment?
                    int tokenCount = 0;
                    while (index < trackElements.Length)
                    {
                        if (trackElements[index] == 'o')
                        {
                            index++;
                            tokenCount++;
                            _totalNitroTokens++;
                        }
                        else
                        {
                            break;
                        }
                    }

                    float scale = laneWidth;
                    for (int i = 0; i < tokenCount; i++)
                    {
                        GameObject newNitroToken = Singleton<InstanceManager>.Instance.Instantiate(sceneRoot: screenController.gameObject, original: null, assetID: nitroTokenPrefab, cachePrefab: false);
                        NitroTokenBehaviour nitroTokenBehaviour = Scene.SearchForFirstComponentInHierarchy<NitroTokenBehaviour>(newNitroToken);
                        // Index matches the list position, which is what WasNitroTokenPressed
                        // expects.
                        nitroTokenBehaviour.Index = _listNitroTokens.Count;
                        nitroTokenBehaviour.TrackPos = trackPosIncSpacing + blockSize * 0.5f;

                        _listNitroTokens.Add(nitroTokenBehaviour);

                        newNitroToken.layer = gameObject.layer;

                        Vector3 pathPos;
                        Quaternion pathRot;
                        float length;
                        circuit.EvaluateSplineNormalized((trackPosIncSpacing + blockSize * 0.5f) / circuit.Length, 0f, laneOffsetX, yPos, out pathPos, out pathRot, out length);
                        newNitroToken.transform.parent = gameObject.transform;
                        newNitroToken.transform.position = pathPos;
                        // Tokens are scaled uniformly to the lane width.
                        newNitroToken.transform.localScale = Vector3.one * scale;
                        newNitroToken.transform.rotation = pathRot;

                        trackPosIncSpacing += blockSize;
                    }
                }
                // Drift
                else if (isDrift && dataRemaining < driftLength)
                {
                    Quaternion rotation;
                    float len;
                    Vector3 posR;
                    Vector3 posL;
                    circuit.EvaluateSplineNormalized(trackPosIncSpacing / circuit.Length, 0f, laneOffsetX + (laneWidth * 0.5f), yPos, out posR, out rotation, out len);
                    circuit.EvaluateSplineNormalized(trackPosIncSpacing / circuit.Length, 0f, laneOffsetX - (laneWidth * 0.5f), yPos, out posL, out rotation, out len);

                    verts.Add(posR);
                    verts.Add(posL);

                    // init seg colors
                    colors.Add(color);    // 1 per point (vertice)
                    colors.Add(color);    // 1 per point (vertice)

                    // set the tex coords to simply be a sequence from 0-1
                    // the shader takes care of presenting it properly
                    uvs1.Add(new Vector2(0f, trackPosIncSpacing * 0.15f));  // left side X % of the UV and increasing U from bottom to top. Facing up!! As seen from the "bird eye" (!!) side of the track
                    uvs1.Add(new Vector2(1f, trackPosIncSpacing * 0.15f));  // right side X % of the UV

                    DriftLaneInfo segmentDriftLaneInfo = new DriftLaneInfo();
                    segmentDriftLaneInfo.segmentTrackPosition = trackPosIncSpacing;
                    segmentDriftLaneInfo.driftIndex = driftIndex;
                    // Example: zone length 40 and 10 covered gives driftT 0.25.
                    segmentDriftLaneInfo.driftT = dataRemaining / driftLength;
                    segmentDriftLaneInfo.driftTrackPosStart = trackPos;
                    segmentDriftLaneInfo.driftTrackPosEnd = trackPos + driftLength;

                    _segmentDriftLaneInfo.Add(segmentDriftLaneInfo);

                    trackPosIncSpacing += vertexSpacing;

                    isValidSegment = true;
                    // isNewBlock is true when the previous loop also emitted a pair, so two
                    // triangles join the previous pair (Count-4 right, Count-3 left) with the
                    // current one (Count-2 right, Count-1 left).
                    if (isNewBlock)
                    {
                        tris.Add(verts.Count - 2);
                        tris.Add(verts.Count - 3);
                        tris.Add(verts.Count - 4);

                        tris.Add(verts.Count - 2);
                        tris.Add(verts.Count - 1);
                        tris.Add(verts.Count - 3);

                        _totalDriftLaneLength += vertexSpacing;
                    }
                    else
                    {
                        // First pair of a block: no triangles yet, and its data is kept for the
                        // lane locks created further along.
                        lastSegmentIndex = verts.Count - 2;
                        earlyTrackPos = dataRemaining;
                        earlyTrackPosDist = trackPosIncSpacing;
                        earlyRotation = rotation;
                    }
                }

                // Advances on every loop, including nitro loops, which then fall into the
                // zone-finished branch below because driftLength is 0.
                dataRemaining += vertexSpacing;
                // Once the zone has run more than PatternNitroTokenSize past the block's first
                // pair, two lock objects are created there, differing only in the last argument.
                if ((dataRemaining - earlyTrackPos) > DocumentManager.GlobalParameters.PatternNitroTokenSize)
                {
                    if (lastSegmentIndex != -1)
                    {
                        // Tapping Lane
                        if (!string.IsNullOrEmpty(driftLaneLockPrefab))
                        {
                            DriftLaneLockBehaviour driftLaneLockBehaviour = DriftLaneLockBehaviour.CreateNew(screenController, this, driftLaneLockPrefab, earlyTrackPosDist, earlyRotation, verts, lastSegmentIndex, vertexSpacing, true);
                            _driftLaneLocks.Add(driftLaneLockBehaviour);
                            driftLaneLockBehaviour = DriftLaneLockBehaviour.CreateNew(screenController, this, driftLaneLockPrefab, earlyTrackPosDist, earlyRotation, verts, lastSegmentIndex, vertexSpacing, false);
                            _driftLaneLocks.Add(driftLaneLockBehaviour);

                            // Cleared only after locks are created, so each block gets at most one
                            // pair of locks.
                            lastSegmentIndex = -1;
                        }
                    }
                }

                // The current zone is finished, compared with a float tolerance.
                if ((dataRemaining > driftLength) || Mathf.Approximately(dataRemaining, driftLength))
                {
                    // Only a zone longer than half a block lets the next '-' run open a new drift
                    // index.
                    if (driftLength > blockSize * 0.5f)
                    {
                        justStartedDrift = true; 
                    }

                    if (!Mathf.Approximately(driftLength, 0f))
                    {
                        // Snaps the cursor to the exact zone end. Example: start 100, length 30,
                        // spacing 4 puts pairs at 100..128, leaves the cursor at 132, and this
                        // resets it to 130.
                        trackPosIncSpacing = trackPos + driftLength;
                    }

                    dataRemaining = 0;
                    driftLength = 0f;

                    if (index < trackElements.Length)
                    {
                        isNitro = (trackElements[index] == 'o');
                        isDrift = !isNitro;

                        // after Nitro ( o ) (start of circuit) or after drift ( - )
                        while (index < trackElements.Length)
                        {
                            // Each space skips one block and clears isValidSegment, so the next
                            // zone is not joined to the previous one.
                            if (trackElements[index] == ' ')
                            {
                                isValidSegment = false;
                                trackPosIncSpacing += blockSize;
                                index++;
                            }
                            else if (char.IsNumber(trackElements[index]))
                            {
                                // Digits and anything else up to the next 'o', '-' or space are
                                // read as a number of track units; float.TryParse uses the current
                                // culture, and a failed parse adds nothing.
                                strValue = string.Empty;
                                while ((index < trackElements.Length) && (trackElements[index] != 'o') && (trackElements[index] != '-') && (trackElements[index] != ' '))
                                {
                                    strValue += trackElements[index];
                                    index++;
                                }
                                float add = 0f;
                                if (float.TryParse(strValue, out add))
                                {
                                    trackPosIncSpacing += add;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        // The string ended in gaps, so generation stops.
                        if (index >= trackElements.Length)
                        {
                            break;
                        }

                        // drift starts
                        isNitro = (trackElements[index] == 'o');
                        isDrift = !isNitro;
                        if (isDrift)
                        {
                            bool newDriftZone = false;
                            while (index < trackElements.Length)
                            {
                                if (trackElements[index] == '-')
                                {
                                    // The cursor does not move inside this loop, so every block of
                                    // the run shares the same zone start.
                                    trackPos = trackPosIncSpacing;
                                    driftLength += blockSize;
                                    index++;

                                    // accumulate the nitro tokens and track the index of the first drift zone for when unlocked we remember what to show to the player. (More nitro tokens = more links done if player completes the drift zones)
                                    if (!newDriftZone && justStartedDrift)
                                    {
                                        driftIndex++;
                                        _totalDriftZones++;
                                        newDriftZone = true;
                                        justStartedDrift = false;
                                    }
                                }
                                else
                                {
                                    break;
                                }

                            }
                        }
                    }
                }
                // Stops once the string is consumed, no tokens are pending and the current zone is
                // finished or empty.
                if ((index >= trackElements.Length) && !isNitro && ((dataRemaining > driftLength) || Mathf.Approximately(driftLength, 0f)))
                {
                    break;
                }

                // Tells the next loop whether this one emitted a pair it can connect to.
                isNewBlock = isValidSegment;
            }

            // Kept so CheckDriftEvents, Update and Restore can edit colors and reassign them to
            // the mesh.
            _vertexColors = colors.ToArray();

            mesh.vertices = verts.ToArray();    // pass segment verts
            mesh.colors32 = _vertexColors;		// segment colors
            mesh.uv = uvs1.ToArray();           // pass UV coordinates for this segment
            mesh.triangles = tris.ToArray();    // pass indices arrays

            meshFilter.sharedMesh = mesh;

            // update the mesh collider if used 
            // this is terrible in terms of performance
            // but useful for debugging mesh generation
            gameObject.AddComponent<MeshCollider>();

            _mesh = mesh;
            // The scan starts over from the first segment with no inside state carried over.
            _lastTrackPosIndexChecked = 0;
            _previousInside = false;

            gameObject.isStatic = true;
        }

        public void DestroyPatternData()
        {
            if (gameObject != null)
            {
                // Destroy takes effect at the end of the frame, after which OnDestroy frees the
                // mesh.
                Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            // A Mesh created with new is not destroyed with its GameObject, so it is released
            // here.
            Destroy(_mesh);
        }

        public void Restore()
        {
            // Revives every token and sets both channels of every vertex to 255, then puts the
            // normal materials back. Alpha goes to full 255 here, not the DefaultAlpha level the
            // refill uses.
            if (_listNitroTokens != null)
            {
                for (int i = 0; i < _listNitroTokens.Count; i++)
                {
                    _listNitroTokens[i].Revive();
                }
            }

            if (_vertexColors != null)
            {
                for (int i = 0; i < _vertexColors.Length; i++)
                {
                    _vertexColors[i].a = 255;
                    _vertexColors[i].r = 255;
                }
                _mesh.colors32 = _vertexColors;
            }

            SwitchMaterialDriftLane(gameObject, _materialDrift, _materialTapGuideDriftNormal);
            SwitchMaterialNitroTokens(_materialNitroTokens, _materialTapGuideNormal);
        }

        public bool WasNitroTokenPressed(int tokenIndex)
        {
            // tokenIndex is the Index given to the token when it was created.
            return _listNitroTokens[tokenIndex].Pressed;
        }

        public void UpdateLockArrows(float trackPos, float barThickness, float speed)
        {
            for (int i = 0; i < _listNitroTokens.Count; i++)
            {
                // Distance is signed, positive while the object is ahead of the car; half the bar
                // thickness is passed with it.
                _listNitroTokens[i].NotifyCarDistance(_listNitroTokens[i].TrackPos - trackPos, speed, barThickness * 0.5f);
            }
            for (int i = 0; i < _driftLaneLocks.Count; i++)
            {
                _driftLaneLocks[i].NotifyCarDistance(_driftLaneLocks[i].TrackPos - trackPos, speed, barThickness * 0.5f);
            }
        }

        public void CheckDriftEvents(float trackPos, bool inside, bool pressed, ref DriftEventsResult driftEventsResult)
        {
            // init result
            driftEventsResult.PressedOK = false;

            // Wraps into 0..trackLength. Example: length 1000 and position 1030 give 30.
            trackPos = Mathf.Repeat(trackPos, _trackLength);

            // Restart if the new track position at the beginning of the track (ready for an entirely new lap if track is a loop)
            if (_lastTrackPosProcessed > trackPos)
            {
                _lastTrackPosIndexChecked = 0;
            }

            bool changesApplied = false;

            // With no lane built the call returns with PressedOK false and leaves
            // _lastTrackPosProcessed unchanged.
            if (_segmentDriftLaneInfo == null)
            {
                return;
            }
            if(_segmentDriftLaneInfo.Count == 0)
            {
                return;
            }

            // new drift check offset
            if (!inside && _previousInside)
            {
                trackPos += DocumentManager.GlobalParameters.LastPatternCheckStepThresholdDistance;
            }

            // horizontal bounds of "Drift Zone"
            if (inside || _previousInside)
            {
                if (pressed)
                {
                    driftEventsResult.PressedOK = true;
                }
            }

            // Segments were added in increasing cursor order, so the scan stops at the first one
            // still ahead and each segment is handled once per lap.
            for (int i = _lastTrackPosIndexChecked; i < _segmentDriftLaneInfo.Count; i++)
            {
                if (trackPos > _segmentDriftLaneInfo[i].segmentTrackPosition)
                {
                    if (inside || _previousInside)
                    {
                        // are we between the start and the end track pos of the Drift Zone?
                        bool trackPosOverDriftZone = (trackPos >= _segmentDriftLaneInfo[i].driftTrackPosStart && trackPos <= _segmentDriftLaneInfo[i].driftTrackPosEnd);
                        driftEventsResult.DriftZoneIndex = trackPosOverDriftZone ? _segmentDriftLaneInfo[i].driftIndex : -1;
                        driftEventsResult.DriftZoneT = trackPosOverDriftZone ? _segmentDriftLaneInfo[i].driftT : 0f;

                        if (pressed)
                        {
                            // Pressed: alpha 50 marks the segment consumed, and the percent grows
                            // by spacing over zone length. Example: zone 40, spacing 4 adds 10 per
                            // segment.
                            _vertexColors[i * 2].a = 50;
                            _vertexColors[i * 2 + 1].a = 50;

                            changesApplied = true;

                            _driftLaneLengthSuccess += _vertexSpacing;
                            driftEventsResult.CurrentDriftPercent += _vertexSpacing / (_segmentDriftLaneInfo[i].driftTrackPosEnd - _segmentDriftLaneInfo[i].driftTrackPosStart) * 100f;
                        }
                        else
                        {
                            // Inside but not pressing: red 0 marks the segment missed. Segments
                            // passed while outside keep their colors.
                            _vertexColors[i * 2].r = 0;
                            _vertexColors[i * 2 + 1].r = 0;

                            changesApplied = true;
                        }
                    }
                    _lastTrackPosIndexChecked = i + 1;
                }
                else
                {
                    break;
                }
            }

            // Stored after the scan so this call's segments used the previous frame's value.
            _previousInside = inside;
            if (changesApplied)
            {
                // The mesh is only updated when a color actually changed.
                _mesh.colors32 = _vertexColors;
            }

            _lastTrackPosProcessed = trackPos;
        }

        public void SwitchMaterialDriftLane(GameObject gameObject, Material newMaterial, Material newMaterialTapGuide)
        {
            // Applying to the drift lane
            Renderer renderer = gameObject.GetComponent<Renderer>();
            renderer.sharedMaterial = newMaterial;


            // Applying to the Tapping lane
            for (int i = 0; i < _driftLaneLocks.Count; i++)
            {
                _driftLaneLocks[i].MaterialTapGuide = newMaterialTapGuide;
            }
        }

        public void SwitchMaterialNitroTokens(Material newMaterial, Material newMaterialTapGuide)
        {
            for (int i = 0; i < _listNitroTokens.Count; i++)
            {
                _listNitroTokens[i].Material = newMaterial;
                _listNitroTokens[i].MaterialTapGuide = newMaterialTapGuide;
            }
        }

        /// <summary>
        /// Opacity is reset to the default here, then Update overwrites it each frame, starting at
        /// 0.5 because the sine phase is 0.
        /// </summary>
        public void StartBlinking(float blinkFrequency, bool blinkDriftZone, bool blinkNitroTokens)
        {
            _blinkTimeStart = Time.time;
            _blinkFrequency = blinkFrequency;
            _blinkDriftZone = blinkDriftZone;
            _blinkNitroTokens = blinkNitroTokens;

            if (blinkDriftZone)
            {
                _materialDrift.SetFloat("_Opacity", PatternBehaviour.DefaultAlpha);
                _materialDriftUberMode.SetFloat("_Opacity", PatternBehaviour.DefaultAlpha);
            }

            if (blinkNitroTokens)
            {
                _materialNitroTokens.SetFloat("_Opacity", PatternBehaviour.DefaultAlpha);
                _materialNitroTokensUberMode.SetFloat("_Opacity", PatternBehaviour.DefaultAlpha);
            }
        }

        /// <summary>
        /// By default both parts stop; each stopped part returns to DefaultAlpha instead of keeping
        /// the last blink value.
        /// </summary>
        public void StopBlinking(bool stopBlinkDriftZone = true, bool stopBlinkNitroTokens = true)
        {
            if (stopBlinkDriftZone)
            {
                _blinkDriftZone = false;
                _materialDrift.SetFloat("_Opacity", PatternBehaviour.DefaultAlpha);
                _materialDriftUberMode.SetFloat("_Opacity", PatternBehaviour.DefaultAlpha);
            }
            if (stopBlinkNitroTokens)
            {
                _blinkNitroTokens = false;
                _materialNitroTokens.SetFloat("_Opacity", PatternBehaviour.DefaultAlpha);
                _materialNitroTokensUberMode.SetFloat("_Opacity", PatternBehaviour.DefaultAlpha);
            }
        }
        #endregion // Public Methods
    }
}
