/*
 * Describes one upgrade as an ordered list of levels, each with a price and a stat increment;
 * level 0 holds the base values. Queries give the running total up to a level, a single level's
 * increment, its price, or the last level index.
 */
using System.Collections.Generic;

namespace Game.Documents
{
	[System.Serializable]
	public class CarUpgrade
	{
		public CarUpgrade() { }
		public CarUpgrade(string classId, List<CarUpgradeLevel> levels)
		{
			ClassId = classId;
			Levels = levels;
		}
		public CarUpgrade(string classId, CarGameValues carGameValues)
		{
			ClassId = classId;
			Levels = new List<CarUpgradeLevel>();
			var upgradeLevel = new CarUpgradeLevel(0, carGameValues);
			Levels.Add(upgradeLevel);
		}
		public string ClassId { get; set; } //This is really the upgrade name.
		public List<CarUpgradeLevel> Levels { get; set; }

		/// <summary>
		/// Sums levels 0 through level, stopping at the end of the list. With three levels, level 5
		/// sums all three, and a negative level gives zeros.
		/// </summary>
		public CarGameValues GetTotalCarValuesAtLevel(int level)
		{
			var carGameValues = new CarGameValues();

			for (var i = 0; i <= level && i < Levels.Count; i++)
			{
				carGameValues.Add(Levels[i].GameValues);
			}

			return carGameValues;


		}

		/// <summary>
		/// Returns the stored GameValues object itself, not a copy, so mutating the result changes
		/// the level. An index out of range gives a fresh zero object.
		/// </summary>
		public CarGameValues GetValuesAtLevel(int level)
		{
			if (level < Levels.Count && level >= 0)
			{
				return Levels[level].GameValues;
			}
			else
			{
				return new CarGameValues();
			}
		}

		public int GetPriceAtLevel(int level)
		{
			if (level >= 0 && level < Levels.Count) return Levels[level].Price;
			else return -1;
		}

		/// <summary>
		/// Returns Count − 1, so an empty list gives −1.
		/// </summary>
		public int GetMaxLevel()
		{
			return Levels.Count - 1;
		}


		public override string ToString()
		{
			string r = string.Empty;
			foreach (var level in Levels)
			{
				r += "	[ " + level.ToString() + " ]\n";
			}

			return r;
		}
	}
}
