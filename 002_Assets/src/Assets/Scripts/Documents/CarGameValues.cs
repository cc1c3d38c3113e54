/*
 * Holds a car's nine stats as floats and handles them generically through reflection. Copying,
 * adding, clamping to 0–100 and printing all loop over every public property and cast each value
 * to float, so any public property added here must be a float. GetScore weighs the stats into one
 * number. GetNewCarGameValuesWithOffset uses that score to build a shifted variant, and
 * GetRegularDifficultyComparedTo uses it to grade an opponent.
 */
using Game.Managers;
using System.Reflection;
using UnityEngine;

namespace Game.Documents
{
	[System.Serializable]
	public class CarGameValues
	{
		public CarGameValues() { }
		/// <summary>
		/// Copies every property by reflection into this new object, so later changes to either
		/// object do not affect the other.
		/// </summary>
		public CarGameValues(CarGameValues c)
		{
			PropertyInfo[] myPropertyInfo = typeof(CarGameValues).GetProperties();
			for (int i = 0; i < myPropertyInfo.Length; i++)
			{
				myPropertyInfo[i].SetValue(this, (float)myPropertyInfo[i].GetValue(c, null), null);
			}
		}

		public float BarWidth { get; set; }
		public float Acceleration { get; set; }
		public float NitroSpeed { get; set; }
		public float MaxSpeed { get; set; }
		public float Brake { get; set; }
		public float SpeedInCurve { get; set; }
		public float SpeedInDrift { get; set; }
		public float NitroAccum { get; set; }
		public float NitroConver { get; set; }

		/// <summary>
		/// Copies c1 first, so neither operand is changed.
		/// </summary>
		public static CarGameValues operator +(CarGameValues c1, CarGameValues c2)
		{
			var ret = new CarGameValues(c1);
			return ret.Add(c2);
		}

		/// <summary>
		/// Adds every stat of c1 into this object in place and returns this for chaining; use the +
		/// operator to get a new object instead.
		/// </summary>
		public CarGameValues Add(CarGameValues c1)
		{
			PropertyInfo[] myPropertyInfo = typeof(CarGameValues).GetProperties();
			for (int i = 0; i < myPropertyInfo.Length; i++)
			{
				myPropertyInfo[i].SetValue(this, (float)myPropertyInfo[i].GetValue(this, null) + (float)myPropertyInfo[i].GetValue(c1, null), null);
			}
			return this;
		}

		public static bool IsFairPlay(CarGameValues car1, CarGameValues car2)
		{
			return true;
		}

		public float GetScore()
		{
			return BarWidth * DocumentManager.GlobalParameters.ScoreWeightBarWidth
				+ Acceleration * DocumentManager.GlobalParameters.ScoreWeightAcceleration
				+ NitroSpeed * DocumentManager.GlobalParameters.ScoreWeightNitroSpeed
				+ MaxSpeed * DocumentManager.GlobalParameters.ScoreWeightMaxSpeed
			+ Brake * DocumentManager.GlobalParameters.ScoreWeightBrake
				+ SpeedInCurve * DocumentManager.GlobalParameters.ScoreWeightSpeedInCurve
				+ SpeedInDrift * DocumentManager.GlobalParameters.ScoreWeightSpeedInDrift
				+ NitroAccum * DocumentManager.GlobalParameters.ScoreWeightNitroAccum
				+ NitroConver * DocumentManager.GlobalParameters.ScoreWeightNitroConver;
		}

		/// <summary>
		/// Each of ten steps picks a stat at random and raises it by scoreOffset / 10 divided by
		/// that stat's score weight. So each step adds scoreOffset / 10 to GetScore, and the ten
		/// steps add scoreOffset before clamping. For example, offset 20 and a MaxSpeed weight of
		/// 0.5 give +4 MaxSpeed per pick. Normalize then clamps to 0–100, which can cut the gain.
		/// </summary>
		public CarGameValues GetNewCarGameValuesWithOffset(float scoreOffset)
		{
			var c = new CarGameValues(this);
			var aux = new CarGameValues();

			int steps = 10;

			PropertyInfo[] myPropertyInfo = typeof(CarGameValues).GetProperties();

			int p;
			for (int i = 0; i < steps; i++)
			{
				// The integer Random.Range excludes its upper bound, so p runs from 0 to 7 and the
				// p == 8 branch is never taken. p is matched to stats by the fixed order below;
				// only the length of the property array is used.
				p = Random.Range(0, myPropertyInfo.Length - 1);//not NitroConver
				aux.BarWidth += p == 0 ? scoreOffset / steps / DocumentManager.GlobalParameters.ScoreWeightBarWidth : 0f;
				aux.Acceleration += p == 1 ? scoreOffset / steps / DocumentManager.GlobalParameters.ScoreWeightAcceleration : 0f;
				aux.NitroSpeed += p == 2 ? scoreOffset / steps / DocumentManager.GlobalParameters.ScoreWeightNitroSpeed : 0f;
				aux.MaxSpeed += p == 3 ? scoreOffset / steps / DocumentManager.GlobalParameters.ScoreWeightMaxSpeed : 0f;
				aux.Brake += p == 4 ? scoreOffset / steps / DocumentManager.GlobalParameters.ScoreWeightBrake : 0f;
				aux.SpeedInCurve += p == 5 ? scoreOffset / steps / DocumentManager.GlobalParameters.ScoreWeightSpeedInCurve : 0f;
				aux.SpeedInDrift += p == 6 ? scoreOffset / steps / DocumentManager.GlobalParameters.ScoreWeightSpeedInDrift : 0f;
				aux.NitroAccum += p == 7 ? scoreOffset / steps / DocumentManager.GlobalParameters.ScoreWeightNitroAccum : 0f;
				aux.NitroConver += p == 8 ? scoreOffset / steps / DocumentManager.GlobalParameters.ScoreWeightNitroConver : 0f;

			}
			return c.Add(aux).Normalize();
		}

		public static int GetRegularDifficulty(CarGameValues car1, CarGameValues car2)
		{
			return car1.GetRegularDifficultyComparedTo(car2);
		}

		/// <summary>
		/// Grades by how much higher the opponent scores: a gap within the easy difference gives 0,
		/// within medium 1, within hard 2, and anything beyond gives 3. With differences 5, 10 and
		/// 20, a gap of 12 gives 2, and a weaker opponent (negative gap) gives 0. The thresholds
		/// must ascend for the middle grades to be reachable.
		/// </summary>
		public int GetRegularDifficultyComparedTo(CarGameValues opponent)
		{
			var distance = opponent.GetScore() - GetScore();
			if (distance <= DocumentManager.GlobalParameters.ScoreDifferenceEasy) return 0;
			if (distance <= DocumentManager.GlobalParameters.ScoreDifferenceMedium) return 1;
			if (distance <= DocumentManager.GlobalParameters.ScoreDifferenceHard) return 2;
			return 3;
		}


		/// <summary>
		/// Clamps every stat to 0–100 in place and returns this.
		/// </summary>
		public CarGameValues Normalize()
		{
			PropertyInfo[] myPropertyInfo = typeof(CarGameValues).GetProperties();
			for (int i = 0; i < myPropertyInfo.Length; i++)
			{
				myPropertyInfo[i].SetValue(this, Mathf.Clamp((float)myPropertyInfo[i].GetValue(this, null), 0, 100), null);
			}
			return this;
		}

		/// <summary>
		/// Lists the values in property order, separated by a comma and a tab.
		/// </summary>
		public override string ToString()
		{
			string ret = string.Empty;
			PropertyInfo[] myPropertyInfo = typeof(CarGameValues).GetProperties();
			for (int i = 0; i < myPropertyInfo.Length; i++)
			{
				if (i != 0)
				{
					ret += ",	";
				}
				ret = ret + string.Empty + (float)myPropertyInfo[i].GetValue(this, null);
			}
			return ret;
		}
	}
}
