/*
 * Shows a semi-transparent copy of dragged content in a WPF adorner layer and moves it so it
 * trails the mouse. The constructor builds a single ContentPresenter child and adds the adorner to
 * the layer. WPF then measures, arranges and renders that one child through the overrides below.
 * During a drag, callers pass each mouse position to UpdatePosition, which makes the layer ask
 * GetDesiredTransform for a new offset. When the drag ends, Destroy takes the adorner off the
 * layer.
 */
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NordeRixSuiteWPF
{
    public class DragAdorner : Adorner
    {
        /// <summary>
        /// The only visual child. It is protected so subclasses can read or replace the content it
        /// shows.
        /// </summary>
        protected ContentPresenter _contentPresenter;
        #region Globals
        private AdornerLayer _adornerLayer;
        /// <summary>
        /// The last mouse position relative to the adorned element. GetDesiredTransform reads it to
        /// place the preview.
        /// </summary>
        private Point _relativeMousePosition;
        #endregion Globals

        /// <summary>
        /// Creates the adorner and adds it to the given adorner layer.
        /// </summary>
        /// <param name="data">The content shown while dragging.</param>
        /// <param name="dataTemplate">The data template used to display the content.</param>
        /// <param name="adornedElement">The element on which the adorner is put up.</param>
        /// <param name="adornerLayer">The adorner layer in which the adorner is displayed.</param>
        public DragAdorner(object data, DataTemplate dataTemplate, UIElement adornedElement, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            _adornerLayer = adornerLayer;

            _contentPresenter = new ContentPresenter();
            _contentPresenter.Content = data;
            _contentPresenter.ContentTemplate = dataTemplate;
            _contentPresenter.Opacity = 0.75;

            // The adorner joins the layer in the constructor, so it is visible as soon as it
            // exists and needs no separate show call.
            _adornerLayer.Add(this);
        }


        protected override Size MeasureOverride(Size constraint)
        {
            // The adorner's size is whatever the presenter wants within the constraint, so the
            // preview fits its templated content.
            _contentPresenter.Measure(constraint);
            return (_contentPresenter.DesiredSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _contentPresenter.Arrange(new Rect(finalSize));
            return (finalSize);
        }

        /// <summary>
        /// The index is ignored because VisualChildrenCount always reports exactly one child.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return _contentPresenter;
        }

        protected override int VisualChildrenCount
        {
            get { return (1); }
        }

        public void UpdatePosition(Point relativeMousePosition)
        {
            _relativeMousePosition = relativeMousePosition;
            if (_adornerLayer != null)
            {
                // Update makes the layer re-query GetDesiredTransform for this element; without it
                // the stored position would change but the preview would stay put.
                _adornerLayer.Update(AdornedElement);
            }
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // Subtracting the presenter's full width and height puts the preview's bottom-right
            // corner at the mouse. For example, a mouse at (200,150) and a 60x20 preview give a
            // top-left corner of (140,130) relative to the adorned element.
            result.Children.Add(new TranslateTransform(_relativeMousePosition.X - (_contentPresenter.ActualWidth), _relativeMousePosition.Y - _contentPresenter.ActualHeight));
            return result;
        }

        public void Destroy()
        {
            // Nothing else removes the adorner, so callers must call this once the drag is over.
            _adornerLayer.Remove(this);
        }
    }
}
