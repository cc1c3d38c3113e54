/*
 * Fills one tournament entry on the mode selection screen. It sets the number, name, reward and
 * progress, and shows exactly one of the active, locked or completed state objects. The enter
 * button is exposed for other code to hook up. The stage count comes from DocumentManager's
 * tournament list, indexed by the zero-based tournament number.
 */
using Game.Managers;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class SelectModeTournamentPanel : MonoBehaviour
    {
        [SerializeField]
        private GameObject _activeTournamentGameObject = null;
        [SerializeField]
        private GameObject _lockedTournamentGameObject = null;
        [SerializeField]
        private GameObject _completedTournamentGameObject = null;
        [SerializeField]
        private Image _imageLogo = null;
        [SerializeField]
        private Sprite _spriteActiveTournament = null;
        [SerializeField]
        private Sprite _spriteInactiveTournament = null;
        [SerializeField]
        private Text _tournamentNumber = null;
        [SerializeField]
        private Text _tournamentName = null;
        [SerializeField]
        private Text _tournamentRaceNumber = null;
        [SerializeField]
        private Text _rewardNumberText = null;
        [SerializeField]
        private Image _progressBar = null;
        [SerializeField]
        private ControlInput _buttonEnterTournament = null;

        public ControlInput ButtonEnterTournament
        {
            get
            {
                return this._buttonEnterTournament;
            }
        }
	
        public void SetupTournamentPanel(int tournamentNumber, string tournamentName, bool locked, int highestCompletedStage = 0, int reward = 0)
        {
            // The label is one-based: index 0 displays "1".
            _tournamentNumber.text = (tournamentNumber + 1).ToString();

            // tournamentNumber must be a valid index into TournamentsList.
            int totalOfStages = Singleton<DocumentManager>.Instance.TournamentsList[tournamentNumber].RacesList.Count;
		
            // With 5 races, a highestCompletedStage of 5 or more counts as completed.
            bool completedTournament = (highestCompletedStage >= totalOfStages);
		
            // Locked wins over completed: a tournament that is both shows only the locked object
            // and the inactive sprite.
            _imageLogo.overrideSprite = completedTournament || locked ? _spriteInactiveTournament : _spriteActiveTournament;

            _activeTournamentGameObject.SetActive(!completedTournament && !locked);
            _lockedTournamentGameObject.SetActive(locked);
            _completedTournamentGameObject.SetActive(completedTournament && !locked);
		
            _tournamentName.text = tournamentName;
            if (!completedTournament && !locked)
            {
                _tournamentRaceNumber.gameObject.SetActive(true);
                // Shows the next race to play. With 2 of 5 stages completed, this gives the label
                // followed by "3/5".
                _tournamentRaceNumber.text = GlobalConstants.Text_MenuSelectMode_TournamentRace + " " + (highestCompletedStage + 1).ToString() + "/" + totalOfStages;
            }
            else
            {
                _tournamentRaceNumber.gameObject.SetActive(false);
            }

            this._rewardNumberText.text = reward.ToString();
					
		
            // The float cast avoids integer division: 2 of 5 gives 0.4 rather than 0.
            this._progressBar.fillAmount = (float)highestCompletedStage / totalOfStages;
        }
    }	
}
