// Stand-in for the host's BusinessSystemExternalControlsLibrary: the host's style settings handed to the patient manager views; the library only stores and passes it on. Touches no WPF type.
namespace BusinessSystemExternalControlsLibrary
{
    public class PatientManagerStyleProperties : ViewModelBase
    {
    }
}
