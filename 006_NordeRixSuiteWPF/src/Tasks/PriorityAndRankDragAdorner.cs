/*
 * A drag preview for a priority-and-rank text. Setting PriorityAndRank changes the shown text
 * mid-drag without building a new adorner. The content presenter inherited from DragAdorner holds
 * the string.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;

namespace NordeRixSuiteWPF.Tasks
{
    public class PriorityAndRankDragAdorner : DragAdorner
    {
        public string PriorityAndRank
        {
            get
            {
                return (string)_contentPresenter.Content;
            }

            set
            {
                // Comparing first means repeated identical values during a drag leave the
                // presenter's Content untouched.
                if (!string.Equals(PriorityAndRank, value))
                    _contentPresenter.Content = value;
            }
        }

        public PriorityAndRankDragAdorner(string priorityAndRank, DataTemplate dataTemplate, UIElement adornedElement, AdornerLayer adornerLayer)
            : base(priorityAndRank, dataTemplate, adornedElement, adornerLayer)
        {
        }
    }
}
