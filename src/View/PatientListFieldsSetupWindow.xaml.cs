/*
 * WPF code-behind for a window whose controls and bindings are declared in its XAML; the
 * constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;


using PatientManagerControlsLibrary.ViewModel;


namespace PatientManagerControlsLibrary.View
{
    /// <summary>
    /// Interaction logic for PatientListFieldsSetupWindow.xaml
    /// </summary>
    public partial class PatientListFieldsSetupWindow : Window
    {   

        public PatientListFieldsSetupWindow()
        {
            
           
            // Builds the XAML-declared controls, so code touching named elements must run after
            // this call.
            InitializeComponent();
            
        }

        


        
    }
}
