/*
 * Carries the game's tuning values as public readonly fields. The only constructor sets none of
 * them, so every value except the three with initializers comes from whatever populates the
 * object. Ordinary code cannot reassign any of them afterwards. The classes shown read these
 * values through DocumentManager.GlobalParameters for scoring, opponent offsets, bar blends and AI
 * percentages.
 */
using System;

namespace Game.Documents
{
	[Serializable]
	public class GlobalParameters
	{
		public readonly int DataVersion;

		public readonly string StartUserName;
		public readonly int StartCoins;

		public readonly int StartFuel;
		public readonly int MaxFuel;
		/// <summary>
		/// These three keep their initializer values unless whatever fills the object sets them.
		/// </summary>
		public readonly float MinutesBetweenFuelRefill = 5;
		public readonly int NumFuelPerVideo = 1;
		public readonly int NumFuelPerRefill = 1;

		public readonly string StartCarModel;

		/// <summary>
		/// GetScore uses these weights, one per CarGameValues stat in the same order.
		/// GetNewCarGameValuesWithOffset divides the offset by the weight of the stat it raises, so
		/// a small weight gives a large raise: offset 20 with weight 0.25 adds 8 per step.
		/// </summary>
		public readonly float ScoreWeightBarWidth;
		public readonly float ScoreWeightAcceleration;
		public readonly float ScoreWeightNitroSpeed;
		public readonly float ScoreWeightMaxSpeed;
		public readonly float ScoreWeightBrake;
		public readonly float ScoreWeightSpeedInCurve;
		public readonly float ScoreWeightSpeedInDrift;
		public readonly float ScoreWeightNitroAccum;
		public readonly float ScoreWeightNitroConver;

		/// <summary>
		/// GetOpponent adds the tutorial gap for difficulty -1 and the other three by index 0–2.
		/// GetRegularDifficultyComparedTo uses those three, in ascending order, as grading
		/// thresholds.
		/// </summary>
		public readonly float ScoreDifferenceTutorial;
		public readonly float ScoreDifferenceEasy;
		public readonly float ScoreDifferenceMedium;
		public readonly float ScoreDifferenceHard;

		/// <summary>
		/// Blend weights for CarBarsValues: a value w takes w of the first stat and 1 − w of the
		/// second, so a weight of 1 uses only the first.
		/// </summary>
		public readonly float BarsMaxSpeedWeight;
		public readonly float BarsAccelerationWeight;
		public readonly float BarsDriftingWeight;
		public readonly float BarsNitroWeight;

		/// <summary>
		/// The CarAIParameters constructor picks these by difficulty index 0, 1 and 2.
		/// </summary>
		public readonly float AITokenSuccesPercentEasy;
		public readonly float AITokenSuccesPercentMedium;
		public readonly float AITokenSuccesPercentHard;
		public readonly float AIDriftSuccessPercentEasy;
		public readonly float AIDriftSuccessPercentMedium;
		public readonly float AIDriftSuccessPercentHard;

		public readonly float PatternCursorThicknessMin;
		public readonly float PatternCursorThicknessMax;

		public readonly float AccelerationKmhPerSecMin;
		public readonly float AccelerationKmhPerSecMax;

		public readonly float SpeedKmhIncreaseNitroMin;
		public readonly float SpeedKmhIncreaseNitroMax;

		public readonly float MaxSpeedKmhMin;
		public readonly float MaxSpeedKmhMax;

		public readonly float BrakeKmhPerSecMin;
		public readonly float BrakeKmhPerSecMax;

		public readonly float MaxTurnSpeedPercentageMin;
		public readonly float MaxTurnSpeedPercentageMax;

		public readonly float SpeedKmhIncreaseDriftMin;
		public readonly float SpeedKmhIncreaseDriftMax;

		public readonly float N2OIncreaseMin;
		public readonly float N2OIncreaseMax;

		public readonly float N2OConversionPerSecMin;
		public readonly float N2OConversionPerSecMax;

		public readonly float NitroIncreasePercentOnPressOKMin;
		public readonly float NitroIncreasePercentOnPressOKMax;

		public readonly float NitroLosePercentOnPressFailMin;
		public readonly float NitroLosePercentOnPressFailMax;

		public readonly float NitroLosePercentPerSecondMin;
		public readonly float NitroLosePercentPerSecondMax;

		public readonly float DriftResultPercentBad;
		public readonly float DriftResultPercentOK;
		public readonly float DriftResultPercentGreat;
		public readonly float DriftResultPercentAwesome;
		public readonly float DriftResultPercentPerfect;

		public readonly string TutorialCarClassId;

		/// <summary>
		/// One tutorial car value per CarGameValues stat, in the same order.
		/// </summary>
		public readonly float TutorialCarBarWidth;
		public readonly float TutorialCarAcceleration;
		public readonly float TutorialCarNitroSpeed;
		public readonly float TutorialCarMaxSpeed;
		public readonly float TutorialCarBrake;
		public readonly float TutorialCarSpeedInCurve;
		public readonly float TutorialCarSpeedInDrift;
		public readonly float TutorialCarNitroAccum;
		public readonly float TutorialCarNitroConver;

		public readonly string Tutorial1Race01;
		public readonly string Tutorial1Race02;
		public readonly string Tutorial1Race03;
		public readonly string Tutorial2Race;
		public readonly float TutorialInGame01WaitFirstDriftContinue;
		public readonly float TutorialInGame01WaitFirstDriftOK;
		public readonly float TutorialInGame01DriftMeters;
		public readonly float TutorialInGame01NitrosToTake;

		public readonly float PressFailEffectDurationSeconds;


		public readonly float PatternVertexSpacing;
		public readonly float PatternHeightOverRoad;
		public readonly float PatternLaneWidth;
		public readonly float PatternNitroTokenSize;
		public readonly float PatternBlockLength;
		public readonly float PatternConsumeRefillWait;
		public readonly float PatternConsumeRefillDistance;
		public readonly float LastPatternCheckStepThresholdDistance;


		public readonly float N2OIncreaseMultiplierPerCombo;
		public readonly float N2OLosePercentOnPressFail;
		public readonly float N2OLosePercentPerSecNitroMode;

		public readonly float KmhLoseOnPressFail;
		public readonly float SafeYFromGround;
		public readonly float BrakeKmhPerSecSlowTurnZones;

		public readonly float CameraIntroDuration;
		public readonly float CameraFinishLineDistanceStart;
		public readonly float CameraFinishSlomoMetersIn;
		public readonly float CameraFinishSlomoMetersOut;
		public readonly float CameraFinishOutroDuration;

		public readonly float RewardDifficultyEasy;
		public readonly float RewardDifficultyNormal;
		public readonly float RewardDifficultyHard;
		public readonly float RewardLostRace;

		public readonly float SkidAngleThreshold;

		public readonly float NitroLockOnMaxSpeed;
		public readonly float NitroLockOnMinSpeed;
		public readonly float NitroLockOnMaxDistance;
		public readonly float NitroLockOnMinDistance;
		public GlobalParameters() { }

	}
}
