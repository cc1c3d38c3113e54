/*
 * Builds and refreshes the game-mode menu UI. Start creates one tournament panel per entry in the
 * document's tournament list under the scroll content, and it collects their enter buttons, which
 * the controller subscribes to, and their transforms, both in the list's index order. On each
 * activation the view scrolls back to the first panel, updates every panel's state, moves finished
 * tournaments to the end, and then shows and clears any pending completion message. The
 * regular-race difficulty label and reward text are set from the serialized difficulty list by
 * index.
 */
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Game.Documents;
using Game.Managers;
using Game.UI;

namespace Game.UI
{
	public class MenuSelectGameModeScreenView : ScreenView
	{
        /// <summary>
        /// Serialized so that entries can be edited in the inspector; an entry's list position is
        /// its difficulty index.
        /// </summary>
        [Serializable]
		private class Difficulty
		{
			public string Name;
			public Color TextColor;
		}

		[SerializeField] private ControlInput _buttonRegularRace;
        [SerializeField] private ControlInput _buttonPreviousDifficulty;
        [SerializeField] private ControlInput _buttonNextDifficulty;
        [SerializeField] private ControlInput _buttonBack;
        [SerializeField] private Text _textRaceDifficulty;
        [SerializeField] private Text _textRaceReward;
		[SerializeField] private SelectModeTournamentPanel _tournamentPanelPrefab;
		[SerializeField] private RectTransform _rectTransformPanelModesContent;
		[SerializeField] private ScrollRect _scrollRect;

		/// <summary>
		/// Indexed directly by difficulty, so it needs an entry for every index up to the
		/// controller's maximum, or the indexer throws.
		/// </summary>
		[SerializeField] private List<Difficulty> _difficulties;

        /// <summary>
        /// Null until Start runs, so iterating it before then fails.
        /// </summary>
        private List<ControlInput> _buttonsEnterTournament;
        private List<Transform> _tournamentPanelsTransforms;

		/// <summary>
		/// Captured in Start so that each activation can scroll back to the first panel.
		/// </summary>
		private Vector2 _panelModesContentOriginalPosition;

        public List<ControlInput> ButtonsEnterTournament { get { return _buttonsEnterTournament; } }
        public ControlInput ButtonRegularRace { get { return _buttonRegularRace; } }
        public ControlInput ButtonPreviousDifficulty { get { return _buttonPreviousDifficulty; } }
        public ControlInput ButtonNextDifficulty { get { return _buttonNextDifficulty; } }
        public ControlInput ButtonBack { get { return _buttonBack; } }

		// Start
		private void Start()
		{
			_buttonRegularRace.ScrollRect = _scrollRect;

            // Instantiate tournament panels
            _buttonsEnterTournament = new List<ControlInput>();
            _tournamentPanelsTransforms = new List<Transform>();

			_panelModesContentOriginalPosition = _rectTransformPanelModesContent.anchoredPosition;

            for (int i = 0; i < DocumentManager.Instance.TournamentsList.Count; i++)
			{
				SelectModeTournamentPanel tournamentPanel = Instantiate(_tournamentPanelPrefab);
				// SetParent keeps the world transform by default, which changes local scale under
				// a scaled canvas, so scale is reset to one afterwards.
				tournamentPanel.transform.SetParent(_rectTransformPanelModesContent.gameObject.transform);
				tournamentPanel.transform.localScale = Vector3.one;

				tournamentPanel.ButtonEnterTournament.ScrollRect = _scrollRect;

				// Both lists stay aligned with TournamentsList by index; reordering siblings later
				// changes only hierarchy order, never list order.
				_buttonsEnterTournament.Add(tournamentPanel.ButtonEnterTournament);
				_tournamentPanelsTransforms.Add(tournamentPanel.transform);
			}
		}

		// Activates or deactivates the regular scroll rect
		public void EnableScrollRect(bool enabled)
		{
			_scrollRect.enabled = enabled;
		}

		// Updates view when panel is activated
		public void UpdateViewOnActivation()
		{
			// Scroll to first panel
			_rectTransformPanelModesContent.anchoredPosition = _panelModesContentOriginalPosition;

			UpdateTournamentPanelsInfo();
			ReorderTournamentPanels();

            if (UserManager.Instance.UserPendingMessageTournamentCompleted)
			{
                // The current tournament index is appended to the message text.
                GenericMessageScreenController.Global.Configure0Buttons(GlobalConstants.Text_Menu_MessageTournamentCompleted + UserManager.Instance.GetCurrentTournamentIndex(), true);
				GenericMessageScreenController.Global.ShowWithAlphaTransition();

                // Cleared so that the message is shown only once per completion.
                UserManager.Instance.UserPendingMessageTournamentCompleted = false;
			}
			
            if (UserManager.Instance.UserPendingMessageGameCompleted)
			{
                GenericMessageScreenController.Global.Configure0Buttons(GlobalConstants.Text_Menu_MessageGameCompleted, true);
				GenericMessageScreenController.Global.ShowWithAlphaTransition();

                UserManager.Instance.UserPendingMessageGameCompleted = false;
			}
		}

		// Updates UI relating to the regular race item
		public void UpdateViewRegularRaceDifficulty(int difficulty, int reward)
		{
			_textRaceDifficulty.text = DocumentManager.Instance.GetLocalizedString(_difficulties[difficulty].Name);
			_textRaceDifficulty.color = _difficulties[difficulty].TextColor;
			// The empty-string concatenation turns the int into text.
			_textRaceReward.text = "" + reward;
		}

		// Updates tournament panels information according to current user's current tournament race
		private void UpdateTournamentPanelsInfo()
		{
			// Set after the first unfinished tournament is processed, so that tournament stays
			// clickable and every later one becomes unclickable. For example, if tournament 0 is
			// finished and 1 is not, panels 0 and 1 are clickable and panel 2 is not.
			bool isButtonUnclickable = false;
            for (int i = 0; i < DocumentManager.Instance.TournamentsList.Count; i++)
			{
                Tournament tournament = DocumentManager.Instance.TournamentsList[i];
                SelectModeTournamentPanel tournamentPanel = _tournamentPanelsTransforms[i].GetComponent<SelectModeTournamentPanel>();

                int userHighestRaceCompleted = UserManager.Instance.GetTournamentHighestCompletedRace(i);
                TournamentRace userCurrentTournamentRace = UserManager.Instance.GetCurrentTournamentRace();

                // Every panel gets the reward of the user's current race, or 0 when there is none.
                tournamentPanel.SetupTournamentPanel(i, tournament.Name, isButtonUnclickable, userHighestRaceCompleted, userCurrentTournamentRace != null ? userCurrentTournamentRace.Reward : 0);

                if (UserManager.Instance.GetTournamentHighestCompletedRace(i) < tournament.RacesList.Count)
				{
					isButtonUnclickable = true;
				}
			}
		}

		// Reorder tournament panels so that finished tournaments appear last
		private void ReorderTournamentPanels()
		{
            // Stops at the first unfinished tournament, so only the leading run of finished ones
            // moves. For example, with 0 and 1 finished, order 0,1,2,3 becomes 1,2,3,0 and then
            // 2,3,0,1, which keeps their relative order.
            for (int i = 0; i < DocumentManager.Instance.TournamentsList.Count; i++)
			{
				// If tournament not finished, exit
                if(UserManager.Instance.GetTournamentHighestCompletedRace(i) < DocumentManager.Instance.TournamentsList[i].RacesList.Count)
				{
					break;
				}

				// Set as last sibling
				_tournamentPanelsTransforms[i].SetAsLastSibling();
			}
		}

	}
}
