/*
 * User control whose whole content comes from its XAML markup; its code only loads it.
 */
using System.Windows.Controls;
using System.Windows.Threading;

namespace PatientManagerControlsLibrary.Controls
{
    public partial class AnimatedProgressBarControl : UserControl
    {
        public AnimatedProgressBarControl()
        {
            InitializeComponent();
        }
    }
}
