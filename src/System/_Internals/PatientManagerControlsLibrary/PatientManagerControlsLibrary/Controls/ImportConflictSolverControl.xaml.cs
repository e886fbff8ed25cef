using System.Windows.Controls;
using System.Windows;
using Microsoft.Windows.Controls;
using PatientManagerControlsLibrary.ViewModel;

namespace PatientManagerControlsLibrary.Controls
{
    public partial class ImportConflictSolverControl : UserControl
    {
        public ImportConflictSolverControl()
        {
            InitializeComponent();
        }
    }
}
