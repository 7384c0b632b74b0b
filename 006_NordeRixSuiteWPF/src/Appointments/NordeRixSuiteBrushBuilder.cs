/*
 * Extends the C1 brush builder with three dependency properties, DesignBrush, DesignColor and
 * Input, so they can be set from XAML or through bindings. Output simply returns DesignBrush,
 * while Input and DesignColor are stored but do not affect Output in this class.
 */
using C1.WPF;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace NordeRixSuiteWPF.Appointments
{
    public class NordeRixSuiteBrushBuilder : C1.WPF.C1BrushBuilder
    {
        public static readonly DependencyProperty DesignBrushProperty;
        public static readonly DependencyProperty DesignColorProperty;
        public static readonly DependencyProperty InputProperty;
        /// <summary>
        /// Registration runs in the static constructor, so the fields are set before any instance
        /// uses them; no metadata is supplied, so unset values are the defaults of the property
        /// types.
        /// </summary>
        static NordeRixSuiteBrushBuilder()
        {
            NordeRixSuiteBrushBuilder.DesignBrushProperty = DependencyProperty.Register("DesignBrush", typeof(Brush), typeof(NordeRixSuiteBrushBuilder));
            NordeRixSuiteBrushBuilder.DesignColorProperty = DependencyProperty.Register("DesignColor", typeof(Color), typeof(NordeRixSuiteBrushBuilder));
            NordeRixSuiteBrushBuilder.InputProperty = DependencyProperty.Register("Input", typeof(Brush), typeof(NordeRixSuiteBrushBuilder));
        }
        
        public Brush DesignBrush
        {
            get
            {
                return (Brush)base.GetValue(DesignBrushProperty);
            }
            set
            {
                base.SetValue(DesignBrushProperty, value);
            }
        }
        public Color DesignColor
        {
            get
            {
                return (Color)base.GetValue(DesignColorProperty);
            }
            set
            {
                base.SetValue(DesignColorProperty, value);
            }
        }
        public Brush Input
        {
            get
            {
                return (Brush)base.GetValue(InputProperty);
            }
            set
            {
                base.SetValue(InputProperty, value);
            }
        }
        public Brush Output
        {
            get
            {
                return DesignBrush;
            }
        }
    }
}
