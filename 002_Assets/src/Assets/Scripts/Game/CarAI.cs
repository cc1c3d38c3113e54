using System.Collections.Generic;
using TaldeNor.DesignPatterns;
using UnityEngine;
using Game.Documents;

namespace Game.AI {
    /// <summary>
    /// The opponent's finger: it follows the race's events for its player and taps the nitro tokens and holds the
    /// drift lanes, failing a token or leaving a drift by the success percentages of its parameters (those of the
    /// race's difficulty when the race has none). The last AI made for a player is the one that plays.
    /// </summary>
    public class CarAI {
        //  EVENTS ------------------------------------------------------------
        public delegate void TouchEventHandler(int playerIndex, bool down, bool forceFail);

        public event TouchEventHandler OnTouch;

        //  MEMBERS -----------------------------------------------------------
        private static readonly Dictionary<int, CarAI> s_playing = new Dictionary<int, CarAI>();

        private readonly int _playerIndex;
        private readonly CarAIParameters _parameters;
        private bool _tokenDown;
        private bool _driftDown;
        private bool _driftStarted;

        //  METHODS -----------------------------------------------------------
        public CarAI(int playerIndex, CarAIParameters parameters, int difficulty) {
            _playerIndex = playerIndex;
            _parameters = parameters ?? new CarAIParameters(difficulty);

            CarAI previous;
            if (s_playing.TryGetValue(playerIndex, out previous)) {
                previous.Unsubscribe();
            }
            s_playing[playerIndex] = this;

            RaceManager raceManager = Singleton<RaceManager>.Instance;
            raceManager.OnHoverNitroToken += OnHoverNitroToken;
            raceManager.OnHoverDriftZone += OnHoverDriftZone;
        }

        private void Unsubscribe() {
            RaceManager raceManager = Singleton<RaceManager>.Instance;
            if (raceManager != null) {
                raceManager.OnHoverNitroToken -= OnHoverNitroToken;
                raceManager.OnHoverDriftZone -= OnHoverDriftZone;
            }
        }

        private void OnHoverNitroToken(int playerIndex, bool isUser, int tokenIndex, int tokenTotal, bool isStart, bool isContinue, bool isFinish, bool firstHalfPassed) {
            if (playerIndex != _playerIndex) {
                return;
            }

            if (isStart) {
                _tokenDown = true;
                Touch(true, !Succeeds(_parameters.TokenSuccesPercent));
            }
            else if (isFinish) {
                _tokenDown = false;
                Release();
            }
        }

        private void OnHoverDriftZone(int playerIndex, bool isUser, float t, int driftZoneIndex, int driftZoneTotal, bool isStart, bool isContinue, bool isFinish) {
            if (playerIndex != _playerIndex) {
                return;
            }

            if (isStart && Succeeds(_parameters.DriftSuccessPercent)) {
                _driftDown = true;
                _driftStarted = false;
                Touch(true, false);
            }
            else if (isContinue && _driftDown && !_driftStarted) {
                //  The race takes a press in a lane as the drift's start only on the step after the finger went down there
                _driftStarted = true;
                Touch(true, false);
            }
            else if (isFinish && _driftDown) {
                _driftDown = false;
                Release();
            }
        }

        private static bool Succeeds(float percent) {
            return Random.Range(0.0f, 100.0f) < percent;
        }

        private void Release() {
            if (!_tokenDown && !_driftDown) {
                Touch(false, false);
            }
        }

        private void Touch(bool down, bool forceFail) {
            if (OnTouch != null) {
                OnTouch(_playerIndex, down, forceFail);
            }
        }
    }
}
