using System.Windows;
using System.Xml.Serialization;

using HRServer.ViewModel;
using NoahLib;
using NS_UserProfileManager;
using MWDataManager;
using PatientManagerControlsLibrary.View;
using System.Windows.Threading;

using BusinessLayerControlsLibraries.ViewModel;
using Microsoft.Windows.Controls;
using BusinessLayerControlsLibraries.View;

using BusinessLayerServices;
using ContentManagementServer;
using Utilities;
namespace PatientManagerControlsLibrary.ViewModel
{
    public delegate void CategoryFieldsChanged(object sender);
    public delegate void PatientFieldsChanged(object sender);
}
