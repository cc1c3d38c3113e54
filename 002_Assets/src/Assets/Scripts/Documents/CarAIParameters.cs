/*
 * Holds two success percentages for an AI driver. They are given directly, taken from the easy,
 * medium or hard global parameters by a difficulty index, or set to the 90/90 default.
 */
using Game.Managers;

namespace Game.Documents
{
	public class CarAIParameters
	{
		public CarAIParameters() { }

		public CarAIParameters(float tokenSuccessPercent, float driftSuccessPercent)
		{
			TokenSuccesPercent = tokenSuccessPercent;
			DriftSuccessPercent = driftSuccessPercent;
		}

		/// <summary>
		/// Only 0, 1 and 2 are mapped; any other difficulty leaves both percentages at 0.
		/// </summary>
		public CarAIParameters(int difficulty)
		{
			if (difficulty == 0)
			{
				TokenSuccesPercent = DocumentManager.GlobalParameters.AITokenSuccesPercentEasy;
				DriftSuccessPercent = DocumentManager.GlobalParameters.AIDriftSuccessPercentEasy;
			}
			else if (difficulty == 1)
			{
				TokenSuccesPercent = DocumentManager.GlobalParameters.AITokenSuccesPercentMedium;
				DriftSuccessPercent = DocumentManager.GlobalParameters.AIDriftSuccessPercentMedium;
			}
			else if (difficulty == 2)
			{
				TokenSuccesPercent = DocumentManager.GlobalParameters.AITokenSuccesPercentHard;
				DriftSuccessPercent = DocumentManager.GlobalParameters.AIDriftSuccessPercentHard;
			}
			else
			{
				//Difficulty out of range!
			}
		}

		public float TokenSuccesPercent { get; set; }
		public float DriftSuccessPercent { get; set; }

		/// <summary>
		/// Builds a new object on each read, so changing the result does not alter later defaults.
		/// </summary>
		public static CarAIParameters Default
		{
			get
			{
				return new CarAIParameters(90f, 90f);
			}
		}
	}
}
