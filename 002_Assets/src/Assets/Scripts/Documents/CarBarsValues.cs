/*
 * Turns a car's nine game stats into five display bars. Every bar except Handling blends two stats
 * with a weight from the global parameters, and each result is scaled by 0.01.
 */
using Game.Managers;

namespace Game.Documents
{
	public class CarBarsValues
	{
		public CarBarsValues()
		{

		}

		public float MaxSpeed { get; set; }
		public float Acceleration { get; set; }
		public float Drifting { get; set; }
		public float Handling { get; set; }
		public float Nitro { get; set; }

		/// <summary>
		/// With weight w, a bar is 0.01 × (first × w + second × (1 − w)). For example, MaxSpeed 80,
		/// Brake 40 and w 0.75 give 0.01 × (60 + 10) = 0.7. Stats within 0–100 and weights within
		/// 0–1 keep every bar within 0–1. Handling uses BarWidth alone.
		/// </summary>
		public static explicit operator CarBarsValues(CarGameValues carGameValues)
		{
			return new CarBarsValues()
			{
				MaxSpeed = 0.01f * (carGameValues.MaxSpeed * DocumentManager.GlobalParameters.BarsMaxSpeedWeight + carGameValues.Brake * (1-DocumentManager.GlobalParameters.BarsMaxSpeedWeight)),
				Acceleration = 0.01f * (carGameValues.Acceleration * DocumentManager.GlobalParameters.BarsAccelerationWeight + carGameValues.NitroSpeed * (1 - DocumentManager.GlobalParameters.BarsAccelerationWeight)),
				Drifting = 0.01f * (carGameValues.SpeedInCurve * DocumentManager.GlobalParameters.BarsDriftingWeight + carGameValues.SpeedInDrift * (1 - DocumentManager.GlobalParameters.BarsDriftingWeight)),
				Handling = 0.01f * carGameValues.BarWidth,
				Nitro = 0.01f * (carGameValues.NitroAccum * DocumentManager.GlobalParameters.BarsNitroWeight + carGameValues.NitroConver * (1 - DocumentManager.GlobalParameters.BarsNitroWeight))
			};
		}
	}
}
