/*
 * Delegate signatures for change notifications: field-set changes pass only the sender,
 * patient-manager ones add PatientManagerEventArgs, and the rest take nothing or a view type.
 */
using System.Windows;
using System.Xml.Serialization;

using PatientManagerControlsLibrary.View;
using System.Windows.Threading;


namespace PatientManagerControlsLibrary.ViewModel
{
    public delegate void CategoryFieldsChanged(object sender);
    public delegate void PatientFieldsChanged(object sender);
    public delegate void PMActivePatientChanged(object sender, BusinessSystemExternalControlsLibrary.PatientManagerEventArgs e);
    public delegate void PMPatientDataChanged(object sender, BusinessSystemExternalControlsLibrary.PatientManagerEventArgs e);
    public delegate void PMPatientsDeleted(object sender, BusinessSystemExternalControlsLibrary.PatientManagerEventArgs e);
    /// <summary>
    /// Takes no arguments, so handlers get no details about which selection to restore.
    /// </summary>
    public delegate void RollbackPatientSelection();
    public delegate void BSLanguageChanged();
    /// <summary>
    /// Passes a ViewTypeEnum value instead of a sender and event arguments.
    /// </summary>
    public delegate void ViewChanged(BusinessSystemExternalControlsLibrary.ViewTypeEnum viewType);
    public delegate void UpdatePatientList();
}
