using System.Windows;
using System.Windows.Controls;


using NS_UserProfileManager;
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
            
           
            InitializeComponent();
            
        }

        


        
    }
}
