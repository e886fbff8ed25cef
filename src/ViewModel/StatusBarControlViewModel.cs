/*
 * Holds the values a status bar binds to: user, server and patient names, a patient count text,
 * list visibility, messages, and the commands for switching views and opening the message plugin.
 * Every value is set from outside, since the constructor sets nothing.
 */
using System.Collections.Generic;
using BusinessSystemExternalControlsLibrary;
using System.Windows.Input;
using CommonControlsLibrary.Model;
using System.Collections.ObjectModel;
using System.Windows;

namespace PatientManagerControlsLibrary.ViewModel
{
    public class StatusBarControlViewModel : ViewModelBase
    {
        #region Public Properties
        /// <summary>
        /// View, StyleProperties and the four commands are plain auto-properties without change
        /// notification, so a binding sees a new value only if it reads the property after the
        /// assignment.
        /// </summary>
        public ViewProperties View { get; set; }
       
        public PatientManagerStyleProperties StyleProperties { get; set; }
       
        public ICommand ListViewCommand { get; set; }

        public ICommand MixedViewCommand { get; set; }

        public ICommand DetailViewCommand { get; set; }

        public ICommand MessagePluginOpenCommand { get; set; }
        #region User Name
        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    OnPropertyChanged("UserName");
                }
            }
        }
        #endregion
        #region Server Name
        private string _serverName;
        public string ServerName
        {
            get { return _serverName; }
            set
            {
                if (_serverName != value)
                {
                    _serverName = value;
                    OnPropertyChanged("ServerName");
                }
            }
        }
        #endregion
        #region Patient Name
        private string _patientName;
        public string PatientName
        {
            get { return _patientName; }
            set
            {
                if (_patientName != value)
                {
                    _patientName = value;
                    OnPropertyChanged("PatientName");
                }
            }
        }
        #endregion
        #region Number of Patients
        private string _numberOfPatients;
        /// <summary>
        /// Kept as text, so callers format the count themselves.
        /// </summary>
        public string NumberOfPatients
        {
            get { return _numberOfPatients; }
            set
            {
                if (_numberOfPatients != value)
                {
                    _numberOfPatients = value;
                    OnPropertyChanged("NumberOfPatients");
                }
            }
        }
        #endregion
        #region Show Patients in List
        private Visibility _showPatientsInList;
        /// <summary>
        /// Until set, this is Visibility.Visible, the enum's default value.
        /// </summary>
        public Visibility ShowPatientsInList
        {
            get { return _showPatientsInList; }
            set
            {
                // Unlike the other setters, this raises a change notification even when the value
                // is unchanged.
                _showPatientsInList = value; OnPropertyChanged("ShowPatientsInList");
            }
        }
        #endregion

        #region Messages
        private ObservableCollection<Noah4MessageModel> _messages;
        /// <summary>
        /// Replacing the collection notifies bindings; changes to the items inside it are reported
        /// by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<Noah4MessageModel> Messages
        {
            get
            {
                return _messages;
            }
            set
            {
                if (_messages != value)
                {
                    _messages = value;
                    OnPropertyChanged("Messages");
                }
            }
        }
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves the strings, Messages and the commands null until the owner assigns them.
        /// </summary>
        public StatusBarControlViewModel()
        {
        }
        #endregion

    }
}
