// Stand-in for the host's CommonControlsLibrary: BindableSessionData is one session of a patient as shown to the user,
// with its actions.
using System;
using System.Collections.Generic;
using BusinessSystemExternalControlsLibrary;

namespace CommonControlsLibrary.Model
{
    public class BindableSessionData : ViewModelBase
    {
        #region Fields

        private DateTime _createDate;
        private List<BindableActionData> _actions;

        #endregion

        #region Properties

        public int ID { get; set; }

        public int PatientID { get; set; }

        public DateTime CreateDate
        {
            get { return _createDate; }
            set
            {
                if (_createDate != value)
                {
                    _createDate = value;
                    OnPropertyChanged("CreateDate");
                }
            }
        }

        public List<BindableActionData> Actions
        {
            get { return _actions; }
            set
            {
                if (_actions != value)
                {
                    _actions = value;
                    OnPropertyChanged("Actions");
                }
            }
        }

        #endregion
    }
}
