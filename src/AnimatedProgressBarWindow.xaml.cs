/*
 * Window whose content is wholly defined in XAML; its code only loads it.
 */
using System.Windows;
using System.Windows.Controls;

namespace PatientManagerControlsLibrary
{
    public partial class AnimatedProgressBarWindow : Window
    {
        public AnimatedProgressBarWindow()
        {
            InitializeComponent();
        }
    }
}
