/*
 * Holds an ordered list of tutorial steps and a map from label names to the step indices used by
 * the jump steps.
 */
using System.Collections.Generic;

namespace TaldeNor.UI
{
    public class TutorialTimeline
    {
        private string _name;
        private List<TutorialStep> _steps;
        private Dictionary<string, int> _labels;

        public TutorialTimeline(string tutorialName)
        {
            _name = tutorialName;
            _steps = new List<TutorialStep>();
            _labels = new Dictionary<string, int>();
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public IList<TutorialStep> Steps
        {
            get
            {
                // The wrapper is read-only, so steps can only be added through AddTutorialStep,
                // which also sets each step's Timeline.
                return _steps.AsReadOnly();
            }
        }

        public void Clear()
        {
            _steps.Clear();
            _labels.Clear();
        }

        public void AddTutorialStep(TutorialStep newStep)
        {
            newStep.Timeline = this;
            _steps.Add(newStep);
        }

        public void DefineLabel(string label)
        {
            // A label points at the index the next added step will get, so after three steps it
            // maps to 3, the fourth step. Defining the same label twice throws from
            // Dictionary.Add.
            _labels.Add(label, _steps.Count);
        }

        public int GetLabelStep(string label)
        {
            if (!_labels.ContainsKey(label))
            {
                return -1;
            }
            return _labels[label];
        }
    }
}
