/*
 * Shows loading progress by setting the bar image's fill to each progress value it receives; Unity
 * clamps fill to 0–1.
 */
using UnityEngine;
using UnityEngine.UI;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;

namespace Game.UI
{
	public class Loading : LoadingProgressUpdate
	{	
		[SerializeField]
		private Image _loadingBarImage = null;
		[SerializeField]
		private Image _logo = null;					
		
		public override void OnLoadingProgressUpdate (float progress)
		{
			_loadingBarImage.fillAmount = progress;
		}
		
	}
}
