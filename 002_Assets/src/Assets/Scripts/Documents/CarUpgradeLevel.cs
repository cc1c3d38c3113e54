/*
 * Pairs one upgrade level's price with the stat increment it adds; ToString prints the price, then
 * the values, separated by a comma and a tab.
 */
namespace Game.Documents
{
	[System.Serializable]
	public class CarUpgradeLevel
	{
		public CarUpgradeLevel() { }
		public CarUpgradeLevel(int price, CarGameValues carGameValues)
		{
			Price = price;
			GameValues = carGameValues;
		}

		public int Price { get; set; }
		public CarGameValues GameValues { get; set; }


		public override string ToString()
		{
			return string.Empty + Price + ",	" + GameValues.ToString();
		}
	}
}
