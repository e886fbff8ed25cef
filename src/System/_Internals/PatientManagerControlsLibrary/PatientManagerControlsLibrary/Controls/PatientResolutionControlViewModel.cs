using PatientManagerServer.Common;
using BusinessAPI;
using PatientManagerServer.AddedClasses;
using System.Windows;
using NoahSystemCS_SharedLib;
using CommonUtil;
using Microsoft.Practices.Unity;
using BusinessSystemExternalControlsLibrary;
using log4net;

namespace PatientManagerControlsLibrary.ViewModel
{
    public class PatientResolutionControlViewModel : PatientMergeControlViewModel
    {

    }
};
