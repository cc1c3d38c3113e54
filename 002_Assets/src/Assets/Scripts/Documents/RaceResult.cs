/*
 * Plain serializable record of a finished race's statistics; it has only auto-properties, so any
 * values are set and read by other code.
 */
using System;

namespace Game.Documents
{
    [Serializable]
    public class RaceResult
    {
        #region Constructor
        public RaceResult()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// All fields default to false or zero until assigned.
        /// </summary>
        public bool Won { get; set; }
        public float TotalSeconds { get; set; }
        public float DriftPercent { get; set; }
        public int NitroTokensSuccess { get; set; }
        public int NitroTokensTotal { get; set; }
        public float SecondsInUberNitro { get; set; }
        public int MaxCombo { get; set; }
        public int Fails { get; set; }
        public float OpponentDistance { get; set; }
        public int RaceIncome { get; set; }
        public float FramesPerSecond { get; set; }
        #endregion

    }
}
