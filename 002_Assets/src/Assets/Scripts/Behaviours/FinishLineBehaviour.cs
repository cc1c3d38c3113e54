/*
 * Tests whether a world point lies inside the finish-line box collider.
 */
using UnityEngine;

namespace Game.Behaviours
{
	public class FinishLineBehaviour : MonoBehaviour
	{
		[SerializeField]
		private BoxCollider _colliderFinishLine;

		#region METHODS
		public bool IsPointInsideFinish(Vector3 point)
		{
			return TaldeNor.Utils.Math.PointInsideBox(point, _colliderFinishLine);
		}
		#endregion
	}
}
