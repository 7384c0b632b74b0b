/*
 * Hosts a Windows Forms DateTimePicker in WPF and exposes its date as a bindable Value property. A
 * two-way binding, set up when the control is first created, keeps that property in step with the
 * picker.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System;

namespace NordeRixSuiteWPF
{
    class DateTimePickerWrapper : HomePageRegisteredWindowsFormsHostWrapper
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime), typeof(DateTimePickerWrapper), new PropertyMetadata(DateTime.Today));

        protected override void CreateControl()
        {
            // Guarded so that repeated calls build the picker and its binding only once; m_control
            // is assigned before base.CreateControl runs.
            if (m_control == null)
            {
                m_control = new System.Windows.Forms.DateTimePicker();
                base.CreateControl();

                ((DateTimePicker)m_control).Format = DateTimePickerFormat.Short;
                ((DateTimePicker)m_control).Value = DateTime.Today;
                ((DateTimePicker)m_control).CalendarMonthBackground = System.Drawing.Color.White;
                ((DateTimePicker)m_control).CalendarTitleBackColor = System.Drawing.Color.FromArgb(180, 180, 180);
                ((DateTimePicker)m_control).CalendarTitleForeColor = System.Drawing.Color.Black;
                // The binding's source is the picker itself, so Value on this wrapper and the
                // picker's Value stay the same date in both directions.
                System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
                binding.Source = m_control;
                binding.Path = new PropertyPath("Value");
                binding.Mode = System.Windows.Data.BindingMode.TwoWay;
                this.SetBinding(ValueProperty, binding);
            }
        }


        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }


        public DateTimePickerWrapper()
        {
        }
    }
}
