/*
 * Backs a dialog that creates a new patient or edits an existing one: the form binds to a
 * BindablePatient, and the result is written through PatientManager and Noah system commands. The
 * constructor stores the services and rights, fills CreatedBy from the current user and calls
 * Init. Init builds the normal and advanced field panels and then either loads the chosen patient
 * through OpenForEditing or lists every category unselected. OnOkCommand validates the form, saves
 * the patient, its comment, picture and category links, and raises PatientDataChangedEvent. Cancel
 * and window closing ask whether to save changed fields and reuse the OK path when the user
 * confirms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using BusinessSystemExternalControlsLibrary;
using BusinessSystemExternalControlsLibrary.Model;
using System.Windows.Input;
using BusinessSystemExternalControlsLibrary.Implementation;
using BusinessSystemExternalControlsLibrary.Controls;
using Himsa.Noah.BusinessAPI;
using CommonControlsLibrary;
using PatientManagerServer;
using CommonControlsLibrary.Implementation;
using CommonControlsLibrary.Model;
using CommonControlsLibrary.ViewModel;
using NoahSystemCS_SharedLib;
using Privevex.Noah.EQATECLog;
using PatientManagerControlsLibrary.Implementation;
using log4net.Appender;
using log4net.Layout;
using log4net;

namespace PatientManagerControlsLibrary.ViewModel
{
    public class AddEditPatientViewModel : ViewModelBase
    {

        /// <summary>
        /// Builds the field panels and supplies the required-field list, the image-changed flag and
        /// the image to save. Init replaces it on every call, so it always reflects the latest
        /// field setup.
        /// </summary>
        private PatientFieldsSetupConfiguration _configHelper;
        private BusinessAPI _businessApi;
        private PatientManager _patientManager;
        /// <summary>
        /// True when the dialog was opened to edit an existing patient. It turns off the duplicate
        /// check and keeps the stored ID and user on save.
        /// </summary>
        private bool _isEditable;
        /// <summary>
        /// Single form-state object that the generated panels bind to. It is created once in the
        /// constructor and reused across Init calls, so values already typed survive a field
        /// reconfiguration.
        /// </summary>
        private BindablePatient _bindablePatient;
        public Action<object> WindowLoadedAction { get; private set; }
        private ICommand _okCommand;
        private ICommand _cancelButtonCommand;
        private ICommand _configureCommand;
        /// <summary>
        /// Freshly loaded copy of the patient being edited. It stays null in add mode, which makes
        /// GetDefinedSelectedCategories return 0.
        /// </summary>
        private Patient _patient;
        /// <summary>
        /// Patient passed in by the caller. Only its ID is used, to reload the full record in
        /// OpenForEditing.
        /// </summary>
        private Patient _activePatient;
        private string _caption;
        /// <summary>
        /// Each command below is created lazily on first read and then cached, so bindings always
        /// get the same instance.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new DelegateCommand<object>(OnOkCommand);
                }
                return _okCommand;
            }
        }
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelButtonCommand == null)
                {
                    _cancelButtonCommand = new DelegateCommand<object>(OnCancelCommand);
                }
                return _cancelButtonCommand;
            }
        }

        public ICommand ConfigureCommand
        {
            get
            {
                if (_configureCommand == null)
                {
                    _configureCommand = new DelegateCommand<object>(OnConfigureCommand);
                }
                return _configureCommand;
            }
        }

        /// <summary>
        /// Dialog title. Init sets the add-patient text, and OpenForEditing overwrites it with the
        /// patient-detail text when a patient is loaded.
        /// </summary>
        public string Caption
        {
            get
            {
                return _caption;
            }
            set
            {
                if (_caption != value)
                {
                    _caption = value;
                    OnPropertyChanged("Caption");
                }
            }
        }
        private string _errorMessage;
        /// <summary>
        /// Validation text shown by the view. OnOkCommand sets it and returns without saving, and
        /// change notification fires only when the text actually differs.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return this._errorMessage;
            }
            set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }

        public string Message { get; private set; }


        public StackPanel NormalViewGrid { get; set; }
        public StackPanel AdvancedViewGrid { get; set; }
        public event PMPatientDataChanged PatientDataChangedEvent;
        public event PatientFieldsChanged PatientFieldsChangedEvent;
        public event CategoryFieldsChanged CategoryFieldsChangedEvent;

        public PatientManagerStyleProperties StyleProperties { get; set; }
        
        private Visibility _canSetupClientDemographicData;
        /// <summary>
        /// Fixed at construction from the user's SetupClientDemographicData right. It has no change
        /// notification, so it does not follow later rights changes.
        /// </summary>
        public Visibility CanSetupClientDemographicData { get { return _canSetupClientDemographicData; } }
        private BindableUserRights _noahUserRights;
        #region Constructor
        /// <summary>
        /// When businessApi is null the constructor returns at once, before any field is set and
        /// before Init runs. Any other failure is logged and rethrown to the caller.
        /// </summary>
        public AddEditPatientViewModel(PatientManager patientManager, bool isOpenForEditing, Patient activePatient, BusinessAPI businessApi,PatientManagerStyleProperties styleProperties, BindableUserRights noahUserRights)
        {
            try
            {
                if (businessApi == null)
                {
                    return;
                }
                _businessApi = businessApi;
                _patientManager = patientManager;
                StyleProperties = styleProperties;
                
                _isEditable = isOpenForEditing;
                _activePatient = activePatient;
                _noahUserRights = noahUserRights;
                // A null noahUserRights throws here, inside the try, so it is logged and rethrown.
                _canSetupClientDemographicData = noahUserRights.SetupClientDemographicData;
                // The bindable patient has to exist before Init, because Init hands it to the
                // panel builders for binding.
                _bindablePatient = new BindablePatient();
                _bindablePatient.IsAutomaticNumbering = _patientManager.isAutomaticNumbering;
                _bindablePatient.IsActive = true;

                // Looks up the logged-in user's record so a new patient is stamped with that user
                // name. OpenForEditing later overwrites it with the stored CreatedBy.
                UserManager.UserManager userManager = new UserManager.UserManager(_businessApi);
                UserManager.User user = userManager.GetUser(_businessApi.CurrentUser.UserID);

                _bindablePatient.CreatedBy = user.UserName;
                Init(null);
            }
            catch (Exception ex)
            {
                log4net.l.log.Error(" PatientManagerControlsLibrary.ViewModel.AddEditPatientViewModel.ctor() " + ex);
                throw;
            }          
        }

        #endregion
        /// <summary>
        /// Single gateway for Noah system commands. The command goes in by ref,
        /// HandleNoahDataWrapper replaces it with the reply, and that reply is returned. Callers
        /// cast the reply with "as", so a reply of an unexpected type reaches them as null.
        /// </summary>
        private object DatabaseCommandHandler(object cmd)
        {

            if (_businessApi != null)
            {
                _businessApi.HandleNoahDataWrapper(ref cmd);
                return cmd;
            }
            else
            {
                throw new ApplicationException("BusinessAPI object not set in PatientManager");
            }
        }

        #region Get Defined Categories

        /// <summary>
        /// Add-mode category list: every category the system defines, all unselected. It is also
        /// the fallback after configuration when no category came back for the patient.
        /// </summary>
        private void GetDefinedCategories()
        {
            //get all  defined categories
            var tempCatList = new List<PatientCategory>();
            Noah4Category[] definedCatList = DatabaseCommandHandler(
                new Noah4SystemCommand
                {
                    Command = Noah4SystemCommandEnum.GET_ALL_CATEGORIES,
                    Data = null,
                    SkipSendEvent = true
                }
                ) as Noah4Category[];

          
            int count=0;
            foreach (var category in definedCatList)
            {
                var patCategory = new PatientCategory
                {
                    Color = category.Color,
                    TextColor = PatientCategory.GetTextColor(category.Color),
                    Name = category.Name,
                    IsSelected = false,
                    ID = category.id,
                    Order = category.Order
                };
                tempCatList.Add(patCategory);
                count++;
            }
            // The whole Category array is replaced rather than updated in place.
            // SetChangedProperties(false) is called only after that assignment.
            _bindablePatient.Category = tempCatList.ToArray();
            _bindablePatient.SetChangedProperties(false);
        
       }

        /// <summary>
        /// Edit-mode category list. Each defined category is marked selected when the patient has a
        /// reference to its ID. For example, with defined IDs 3, 5 and 8 and one reference to 5,
        /// three entries come back and only 5 is selected. Returns the number of categories listed,
        /// and 0 when there is no loaded patient or an exception occurs; the exception is logged
        /// and not rethrown.
        /// </summary>
        private int  GetDefinedSelectedCategories()
        {
            int numDefined = 0;
            try
            {
                if (_patient == null)
                    return 0;

                var tempCatList = new List<PatientCategory>();
               
                Noah4Category[] definedCatList = DatabaseCommandHandler(
                
                new Noah4SystemCommand
                {
                    Command = Noah4SystemCommandEnum.GET_ALL_CATEGORIES,
                    Data = null,
                    SkipSendEvent = true
                }) as Noah4Category[];
                
                // Fetches the category references already stored for this patient, keyed by the
                // loaded patient's ID.
                Noah4CategoryReference[] patientCatList = DatabaseCommandHandler(
                new Noah4SystemCommand
                {
                    Command = Noah4SystemCommandEnum.GET_CATEGORIES_FOR_PATIENT,
                    Data = _patient.ID,
                    SkipSendEvent = true
                }) as Noah4CategoryReference[];
                List<Noah4CategoryReference> tempList = null;
                // A null reply leaves tempList null, and every category is then listed as
                // unselected.
                if (patientCatList != null)
                {
                    tempList = new List<Noah4CategoryReference>(patientCatList.Length);
                    foreach (var pat in patientCatList)
                    {
                        tempList.Add(pat);
                    }
                }

                int count = 0;
                foreach (var category in definedCatList)
                {
                    bool selected = tempList != null ? tempList.Exists(item => item.CategoryId == category.id) : false;
                    var patCategory = new PatientCategory
                    {
                        Color = category.Color,
                        TextColor = PatientCategory.GetTextColor(category.Color),
                        Name = category.Name,
                        Order = category.Order,
                        ID = category.id,
                        IsSelected = selected
                    };
                    tempCatList.Add(patCategory);
                    count++;

                }
                _bindablePatient.Category = tempCatList.ToArray();
                _bindablePatient.SetChangedProperties(false);
                numDefined = tempCatList.Count;
            }
            catch (Exception ex)
            {
                log4net.l.log.Error("PatientManagerControlsLibrary.ViewModel.AddEditPatientViewModel.GetDefinedSelectedCategories() " + ex);
            }
            return numDefined;
        }

        #endregion

        /// <summary>
        /// Rebuilds the whole form. It creates a new configuration helper, subscribes to its
        /// category event and creates new normal and advanced panels bound to the shared bindable
        /// patient. It then loads either the edited patient or the plain category list.
        /// OnConfigureCommand calls it again after the setup window closes, so the layout follows
        /// the new field setup.
        /// </summary>
        private void Init(byte[] byteArry)
        {
            _configHelper = new PatientFieldsSetupConfiguration(_businessApi, byteArry,_noahUserRights);
            _configHelper.IsEdit = false;
            _configHelper.ObjButtonBackground = new ButtonBackground();
            // Only the new helper gets this subscription. The replaced helper is simply dropped
            // and not unsubscribed.
            _configHelper.CategoryFieldsChangedEvent += new PatientFieldsSetupConfiguration.CategoryFieldsChanged(ConfigHelper_CategoryFieldsChangedEvent);

            NormalViewGrid = new StackPanel();
            AdvancedViewGrid = new StackPanel();

            NormalViewGrid.Children.Add(_configHelper.GetNormalViewFieldsUI(_bindablePatient));
            AdvancedViewGrid.Children.Add(_configHelper.GetAdvancedViewFieldsUI(_bindablePatient));
			
            // The add caption is set first. OpenForEditing replaces it only when there is a
            // patient to load, so editing with a null patient keeps the add caption.
            Caption = DefaultConfigurationData.GetResourceByName("MiscRes:cmdAddNewPatient");
            
            if (_isEditable)
            {
                // OpenForEditing also loads the selected categories, which is why this branch
                // skips GetDefinedCategories.
                OpenForEditing(_activePatient);
            }
            else
            {
                GetDefinedCategories();
            }            
        }

        #region Event Handlers
        /// <summary>
        /// Runs when the field-setup helper raises its category event. It opens the setup window
        /// modally (arguments 2 and true), and after it closes it reloads the categories. If none
        /// come back for the loaded patient, which is always the case in add mode, it falls back to
        /// the full unselected list. Subscribers then learn that the fields may have changed, and
        /// any error is logged and rethrown.
        /// </summary>
        private void ConfigHelper_CategoryFieldsChangedEvent(object sender)
        {
            try
            {
                EQATECLog.NoahGUILog(DataCollectorFeatureLog.PM_CONFIGURATION, null);
                var win = new PatientFieldsSetupWindow();
                win.Topmost = true;
                var viewModel = new PatientFieldsSetupControlViewModel(_businessApi, null, 2, true, _noahUserRights);
                win.DataContext = viewModel;
                win.ShowDialog();

                //Look for Cat Groups
                int count = GetDefinedSelectedCategories();
                if (count == 0)
                {
                    GetDefinedCategories();
                }
                
                if (PatientFieldsChangedEvent != null)
                {
                    //invoke event to fire properties changed events that patient fields have changed
                    PatientFieldsChangedEvent(this);
                }
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("CommonControlsLibrary.ViewModel.AddNewPatientViewModel._configHelper_CategoryFieldsChangedEvent " + ex);
                throw;
            }
        }
        #region OnFieldsConfigured
        /// <summary>
        /// Copies a stored patient into the form. The record is reloaded by ID through
        /// PatientManager instead of using the caller's object. The helper is switched to edit mode
        /// with that ID, and then the comment, picture and categories are fetched. With a null
        /// patient it does nothing.
        /// </summary>
        private void OpenForEditing(Patient activePatient)
        {
            if (activePatient != null)
            {
                Caption = DefaultConfigurationData.GetResourceByName("MiscRes:tbPatientDetail");           
                _patient = new Patient();
                _patientManager.GetPatient(activePatient.ID, ref _patient);
                _configHelper.IsEdit = true;
                _configHelper.PatientId = _patient.ID;
                _bindablePatient.PatientGUID = _patient.PatientGUID;
                _bindablePatient.PatientID = _patient.ID;
                _bindablePatient.PatientNo = _patient.PatientNo;
                _bindablePatient.CreateDate = _patient.CreateDate;
                _bindablePatient.CreatedBy = _patient.CreatedBy;
                // Stored codes: ActivePatient 1 means active and any other value means not active;
                // Gender 1 is male, 2 is female, and anything else sets neither. GetActivePatient
                // and GetGender write the same codes back on save.
                if (_patient.ActivePatient == 1)
                {
                    _bindablePatient.IsActive = true;
                }
                else
                {
                    _bindablePatient.IsNotActive = true;
                }
                _bindablePatient.FirstName = _patient.FirstName;
                _bindablePatient.LastName = _patient.LastName;
                _bindablePatient.MiddleName = _patient.MiddleName;
                if (_patient.Gender == 1)
                {
                    _bindablePatient.IsMale = true;
                }
                else if (_patient.Gender == 2)
                {
                    _bindablePatient.IsFemale = true;
                }
                // DateTime.MinValue stands for "no birth date" in the stored record, so the form
                // field is left unset. On save, a null form date goes back as MinValue.
                if (_patient.BirthDate != DateTime.MinValue)
                {
                    _bindablePatient.BirthDate = _patient.BirthDate;
                }
                _bindablePatient.Salutation = _patient.Salutation;
                _bindablePatient.Title = _patient.Title;
                _bindablePatient.Address1 = _patient.Address1;
                _bindablePatient.Address2 = _patient.Address2;
                _bindablePatient.Address3 = _patient.Address3;
                _bindablePatient.Province = _patient.Province;
                _bindablePatient.ZipCode = _patient.ZipCode;
                _bindablePatient.City = _patient.City;
                _bindablePatient.Country = _patient.Country;
                _bindablePatient.HomeTelephone=_patient.HomeTelephone;
                _bindablePatient.WorkTelephone=_patient.WorkTelephone;
                _bindablePatient.MobileTelephone=_patient.MobileTelephone;
                _bindablePatient.EMail=_patient.EMail;
                _bindablePatient.SSNumber=_patient.SSNumber;
                _bindablePatient.Physician=_patient.Physician;
                _bindablePatient.Referral=_patient.Referral;
                _bindablePatient.Insurance1=_patient.Insurance1;
                _bindablePatient.Insurance2=_patient.Insurance2;
                _bindablePatient.Other1=_patient.Other1;
                _bindablePatient.Other2 = _patient.Other2;

                object obj = new object();
                // Comment slot 1 is read here, and OnOkCommand writes slot 1, so both sides must
                // use the same index. Any reply that is not a SimpleTextComment leaves the form
                // comment unchanged.
                _patientManager.GetPatientComments(_patient.ID, 1, ref obj);
                var cmt = obj as SimpleTextComment;
                if (cmt != null)
                {
                    _bindablePatient.Comments = cmt.Comments;
                }

                
                // The stored picture is loaded only to show a thumbnail. It is written back only
                // when the helper reports the image as changed.
                Noah4PatientData patientData = _patientManager.GetPatientData(_patient.ID, PatientDataTypesEnum.PIC);
                if (patientData != null)
                {
                    _bindablePatient.Image = ImageUtility.GetThumbnail(patientData.Data);
                }

                GetDefinedSelectedCategories();
            }
        }
        #endregion OnFieldsConfigured

        #region Private Methods

        /// <summary>
        /// Checks the required fields by reading each BindablePatient property whose name equals
        /// the field ID through reflection. It returns false on the first failure, and true for an
        /// empty list. The gender check fails only when both IsMale and IsFemale read as null. Text
        /// fields fail when null or exactly "", so whitespace passes.
        /// </summary>
        private bool CheckForValidation(List<PatientField> fields)
        {
            Type tyBindablePatient = _bindablePatient.GetType();

            //Loop over all required fields and verify that they are not empty otherwise return false
            foreach (PatientField field in fields)
            {
                if (field.ID == "Gender")
                {
                    var isMaleObj = tyBindablePatient.GetProperty("IsMale").GetValue(_bindablePatient, null);
                    var isFemaleObj = tyBindablePatient.GetProperty("IsFemale").GetValue(_bindablePatient, null);
                    if (isMaleObj == null && isFemaleObj == null)
                    {
                        return false;                        
                    }
                }
                else if (field.ID == "ActivePatient")
                {
                    //This is a radio Button
                    continue;
                }
                else
                {
                    if (field.ID == "Image")
                    {
                        var imageProperty = tyBindablePatient.GetProperty(field.ID).GetValue(_bindablePatient, null);
                        // A required picture still showing the library's built-in no-image icon
                        // counts as missing. The image button background is turned orange before
                        // the check fails.
                        if (imageProperty != null && imageProperty.ToString() == "pack://application:,,,/BusinessSystemExternalControlsLibrary, Version=2.0.0.0, Culture=neutral, PublicKeyToken=53d06f3c4ff49355;Component/Icons/no_image.png")
                        {                            
                            _configHelper.ObjButtonBackground.ImageBackgroundColor = new SolidColorBrush(System.Windows.Media.Colors.Orange);
                            return false;
                        }
                    }
                    else if (field.ID == "Category")
                    {
                        tyBindablePatient.GetProperty(field.ID).GetValue(_bindablePatient, null);
                    }
                    else
                    {
                        //For all other TextBoxes
                        var textBoxContent = tyBindablePatient.GetProperty(field.ID).GetValue(_bindablePatient, null);
                        if (textBoxContent != null)
                        {
                            if (textBoxContent.ToString() == "")
                            {                               
                                return false;
                            }
                        }
                        else
                        {                           
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        //Check the Database for duplicate patient
        private bool CheckForDuplicateInfo(BindablePatient _bindablePatient)
        {
            if (_bindablePatient == null)
                return false;
            return (_patientManager.CheckDuplicatePatient(_bindablePatient.FirstName, _bindablePatient.LastName,
                                                          _bindablePatient.BirthDateDateTime));
        }

        /// <summary>
        /// Maps the radio state to the stored gender code: 1 for male, 2 for female, 0 when neither
        /// is set. Male wins if both are true.
        /// </summary>
        private short GetGender(BindablePatient patient)
        {
            if (patient.IsMale == true)
            {
                return 1;
            }
            else if (patient.IsFemale == true)
            {
                return 2;
            }
            return 0; //this is default
        }

        /// <summary>
        /// Returns 1 for active and 2 for anything else. This matches how OpenForEditing reads
        /// ActivePatient.
        /// </summary>
        private short GetActivePatient(BindablePatient patient)
        {
            if (patient.IsActive == true)
            {
                return 1;
            }
            return 2; //this is default
        }

        #endregion Private Methods


        /// <summary>
        /// Builds the space-separated list of changed field names that goes with PutPatient for
        /// HIPAA logging. Male and female changes are merged into one "Gender" entry. For example,
        /// changing the first name and city gives "FirstName City " and, after trimming the last
        /// space, "FirstName City". An empty string means nothing changed.
        /// </summary>
        private string ChangedPatientFields(BindablePatient p)
        {
            string changedFields = "";
            if (p.PatientGUIDChanged) changedFields += "PatientGUID ";
            if (p.PatientIDChanged) changedFields += "PatientID ";
            if (p.PatientNoChanged) changedFields += "PatientNo ";
            if (p.CreateDateChanged) changedFields += "CreateDate ";
            if (p.CreatedByChanged) changedFields += "CreatedBy ";
            if (p.FirstNameChanged) changedFields += "FirstName ";
            if (p.LastNameChanged) changedFields += "LastName ";
            if (p.MiddleNameChanged) changedFields += "MiddleName ";
            if (p.IsMaleChanged || p.IsFemaleChanged) changedFields += "Gender ";
            if (p.BirthDateChanged) changedFields += "BirthDate ";
            if (p.SalutationChanged) changedFields += "Salutation ";
            if (p.TitleChanged) changedFields += "Title ";
            if (p.Address1Changed) changedFields += "Address1 ";
            if (p.Address2Changed) changedFields += "Address2 ";
            if (p.Address3Changed) changedFields += "Address3 ";
            if (p.ProvinceChanged) changedFields += "Province ";
            if (p.ZipCodeChanged) changedFields += "ZipCode ";
            if (p.CityChanged) changedFields += "City ";
            if (p.CountryChanged) changedFields += "Country ";
            if (p.HomeTelephoneChanged) changedFields += "HomeTelephone ";
            if (p.WorkTelephoneChanged) changedFields += "WorkTelephone ";
            if (p.MobileTelephoneChanged) changedFields += "MobileTelephone ";
            if (p.eMailChanged) changedFields += "eMail ";
            if (p.SSNumberChanged) changedFields += "SSNumber ";
            if (p.PhysicianChanged) changedFields += "Physician ";
            if (p.ReferralChanged) changedFields += "Referral ";
            if (p.Insurance1Changed) changedFields += "Insurance1 ";
            if (p.Insurance2Changed) changedFields += "Insurance2 ";
            if (p.CommentsChanged) changedFields += "Comments ";
            if (p.Other1Changed) changedFields += "Other1 ";
            if (p.Other2Changed) changedFields += "Other2 ";
            if (p.ImageChanged) changedFields += "Image ";

            if (changedFields != "" && changedFields[changedFields.Length-1] == ' ')
                changedFields = changedFields.Remove(changedFields.Length-1);

            return changedFields;
        }

        /// <summary>
        /// Same change flags as ChangedPatientFields, but with localized names joined by ", ".
        /// ConfirmSaveChanges uses it only to test whether anything changed. For example, first
        /// name and city give "First name, City, ", and removing the last two characters leaves
        /// "First name, City".
        /// </summary>
        private string GetTranslatedNameOfChangedPatientFields(BindablePatient p)
        {
            string changedFields = "";
            if (p.PatientGUIDChanged) changedFields += "PatientGUID ";
            if (p.PatientIDChanged) changedFields += "PatientID ";
            if (p.PatientNoChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldPatientNo") + ", ";
            if (p.CreateDateChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldCreateDate") + ", ";
            if (p.CreatedByChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldCreatedBy") + ", ";
            if (p.FirstNameChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldFirstName") + ", ";
            if (p.LastNameChanged) changedFields +=DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldLastName")+", ";
            if (p.MiddleNameChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldMiddleName") + ", ";
            if (p.IsMaleChanged || p.IsFemaleChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldGender") + ", ";
            if (p.BirthDateChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldBirthDate") + ", ";
            if (p.SalutationChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldSalutation") + ", ";
            if (p.TitleChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldTitle") + ", ";
            if (p.Address1Changed) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldAddress1") + ", ";
            if (p.Address2Changed) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldAddress2") + ", ";
            if (p.Address3Changed) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldAddress3") + ", ";
            if (p.ProvinceChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldProvince") + ", ";
            if (p.ZipCodeChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldZipCode") + ", ";
            if (p.CityChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldCity") + ", ";
            if (p.CountryChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldCountry") + ", ";
            if (p.HomeTelephoneChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldHomeTelephone") + ", ";
            if (p.WorkTelephoneChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldWorkTelephone") + ", ";
            if (p.MobileTelephoneChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldMobileTelephone") + ", ";
            if (p.eMailChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldEMail") + ", ";
            if (p.SSNumberChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldSSNumber") + ", ";
            if (p.PhysicianChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldPhysician") + ", ";
            if (p.ReferralChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldReferral") + ", ";
            if (p.Insurance1Changed) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldInsurance1") + ", ";
            if (p.Insurance2Changed) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldInsurance2") + ", ";
            if (p.CommentsChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldComments") + ", ";
            if (p.Other1Changed) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldOther1") + ", ";
            if (p.Other2Changed) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldOther2") + ", ";
            if (p.ImageChanged) changedFields += DefaultConfigurationData.GetResourceByName("PatientDataRes:fieldImage") + ", ";

            if (changedFields != "" && changedFields[changedFields.Length - 2] == ',')
                changedFields = changedFields.Remove(changedFields.Length - 2);

            return changedFields;
        }

        /// <summary>
        /// Warns that the typed patient number is already assigned to another patient. The two
        /// resource texts are joined with a space.
        /// </summary>
        private void ShowPatientNumberingErrorMessage()
        {
            string messageTxt = string.Format("{0} {1}", DefaultConfigurationData.GetResourceByName("NumberingManagerRes:nmAllreadyAssigned"),
               DefaultConfigurationData.GetResourceByName("NumberingManagerRes:nmPleaseEnter"));
            string messageCaption = DefaultConfigurationData.GetResourceByName("NumberingManagerRes:nmWarning");
            CustomMessageBox.Show(messageTxt, messageCaption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #endregion
        /// <summary>
        /// Save path, with steps in this order. Required fields come first, then birth date not in
        /// the future, then the duplicate prompt for new patients only. Next the patient number
        /// must be free, then the e-mail format must be valid, and only then does the write happen.
        /// Each failed check sets ErrorMessage or shows a message and returns before anything is
        /// written. Exceptions are logged and rethrown.
        /// </summary>
        private void OnOkCommand(object obj)
        {
            try
            {
                var window = obj as Window;
                //Check for Validation
                var boolValidation = CheckForValidation(_configHelper.GetRequiredFields());
                if (boolValidation == false)
                {
                    ErrorMessage = DefaultConfigurationData.GetResourceByName("ErrorMessagesRes:tbRequiredFieldsValidation");
                    return;
                }

                // BirthDate is compared to the current local time, so a date later today would
                // also fail.
                if (_bindablePatient.BirthDate > DateTime.Now)
                {
                    ErrorMessage = DefaultConfigurationData.GetResourceByName("ErrorMessagesRes:tbBirthDateFieldValidation");
                    return;
                }

                if (_isEditable == false)
                {
                    var containsDuplicateInfo = this.CheckForDuplicateInfo(_bindablePatient);
                    if (containsDuplicateInfo)
                    {
                        var messageTxt = DefaultConfigurationData.GetResourceByName("PatientDataRes:tbDuplicatePatientInfo");
                        var messageCaption = DefaultConfigurationData.GetResourceByName("PatientDataRes:tbDuplicatePatients");
                        // A duplicate only warns. OK carries on with the save, and any other
                        // answer stops it.
                        var messageResult = CustomMessageBox.Show(messageTxt, messageCaption, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                        if (messageResult != MessageBoxResult.OK)
                            return;
                    }
                }
                var patient = new Patient();

                // Edits keep the stored ID and owning user so PutPatient updates that record. New
                // patients get the current time and the current user, and their ID is left at its
                // default.
                if (_isEditable)
                {
                    patient.ID = _patient.ID;
                    patient.UserID = _patient.UserID;
                    patient.CreateDate = _bindablePatient.CreateDate;
                }
                else
                {
                    patient.CreateDate = DateTime.Now;
                    patient.UserID = _businessApi.CurrentUser.UserID;
                }

                // check for patient number
                bool isAutomaticNumbering = _patientManager.isAutomaticNumbering;
                if (!isAutomaticNumbering)
                {
                    // With manual numbering, the typed number is looked up. A reply of 0 or this
                    // patient's own ID lets the number be used. For example, editing patient 42
                    // whose number maps to 42 passes, but a new patient whose number maps to 17
                    // shows the error and stops. With automatic numbering the number is never
                    // copied into the patient here.
                    int patId = (int)DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.GET_PATIENT_ID_FROM_PATIENT_NO, Data = _bindablePatient.PatientNo });

                    if (patId == 0 || patId == patient.ID)
                    {
                        patient.PatientNo = _bindablePatient.PatientNo;
                    }
                    else
                    {
                        ShowPatientNumberingErrorMessage();
                        return;
                    }
                }

                //E-Mail validation
                if (!string.IsNullOrWhiteSpace(_bindablePatient.EMail) && !Helper.IsValidEmail(_bindablePatient.EMail))
                {
                    ErrorMessage = DefaultConfigurationData.GetResourceByName("MiscRes:tbInvalidEmailFormat");
                    return;
                }

                
                patient.CreatedBy = _bindablePatient.CreatedBy;
                patient.ActivePatient = GetActivePatient(_bindablePatient);
                patient.FirstName = _bindablePatient.FirstName;
                patient.LastName = _bindablePatient.LastName;
                patient.MiddleName = _bindablePatient.MiddleName;
                patient.Gender = GetGender(_bindablePatient);
                // Maps a missing form birth date back to DateTime.MinValue, the "no date" value
                // that OpenForEditing skips.
                patient.BirthDate = (_bindablePatient.BirthDate == null) ? DateTime.MinValue : _bindablePatient.BirthDateDateTime;
                patient.Salutation = _bindablePatient.Salutation;
                patient.Title = _bindablePatient.Title;
                patient.Address1 = _bindablePatient.Address1;
                patient.Address2 = _bindablePatient.Address2;
                patient.Address3 = _bindablePatient.Address3;
                patient.Province = _bindablePatient.Province;
                patient.ZipCode = _bindablePatient.ZipCode;
                patient.City = _bindablePatient.City;
                patient.Country = _bindablePatient.Country;
                patient.HomeTelephone = _bindablePatient.HomeTelephone;
                patient.WorkTelephone = _bindablePatient.WorkTelephone;
                patient.MobileTelephone = _bindablePatient.MobileTelephone;
                patient.EMail = _bindablePatient.EMail;
                patient.SSNumber = _bindablePatient.SSNumber;
                patient.Physician = _bindablePatient.Physician;
                patient.Referral = _bindablePatient.Referral;
                patient.Insurance1 = _bindablePatient.Insurance1;
                patient.Insurance2 = _bindablePatient.Insurance2;
                patient.Other1 = _bindablePatient.Other1;
                patient.Other2 = _bindablePatient.Other2;
                patient.PatientGUID = _bindablePatient.PatientGUID;

                if (_patientManager != null)
                {

                    string changedFields = null;
                    // Changed field names are sent only when HIPAA logging is on and the patient
                    // already has an ID, so the save of a new patient passes null.
                    if (_businessApi.HIPAALogEnabled && patient.ID != 0)
                    {
                        changedFields = ChangedPatientFields(_bindablePatient);
                    }
                    // The comment, picture and category writes after this all use patient.ID as it
                    // stands once PutPatient returns, since the patient is passed by ref.
                    _patientManager.PutPatient(ref patient, changedFields);

                    // Writes the comment as UTF-16 bytes to slot 1. It is written when non-empty,
                    // or when it was cleared (changed but now empty), in which case empty bytes
                    // are stored.
                    if (!String.IsNullOrEmpty(_bindablePatient.Comments) || _bindablePatient.CommentsChanged)
                    {
                        byte[] b = Encoding.Unicode.GetBytes(_bindablePatient.Comments ?? "");
                        int sessNo;
                        _patientManager.PutPatientComments(patient.ID, 1, b, out sessNo);
                    }

                    // The picture is written only when the helper flags a new image. That flag is
                    // reset afterwards so a second OK does not write it again.
                    if (_bindablePatient.Image != null && _configHelper.IsImageChanged == true)
                    {
                        var bitMapImage = _configHelper.ImageToSave.Source as System.Windows.Media.Imaging.BitmapImage;

                        _patientManager.PutPatientData(patient.ID, PatientDataTypesEnum.PIC,
                                                       ImageUtility.BitmapToBytes(bitMapImage));
                        _configHelper.IsImageChanged = false;
                    }
                    SaveCategoriesForPatients(patient);

                }
                if (window != null)
                {
                    // After a completed save DialogResult is set to false. OnWindowClosing reads
                    // this value to tell a finished save from one that stopped at a check.
                    window.DialogResult = false;
                }

                if (PatientDataChangedEvent != null)
                {
                    PatientDataChangedEvent(this, new PatientManagerEventArgs(patient) { Message = Message });
                }
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("CommonControlsLibrary.ViewModel.AddNewPatientViewModel::OnOkCommand " + ex);
                throw;
            }
        }

        /// <summary>
        /// Sends PUT_CATEGORY_REFERENCE for every listed category first, then
        /// PUT_CATEGORY_FOR_PATIENT for the selected ones only, both keyed by the saved patient's
        /// ID. The second loop runs only after the first has finished.
        /// </summary>
        private void SaveCategoriesForPatients(Patient patient)
        {

            foreach (var category in _bindablePatient.Category)
            {
                var categoryReference = new Noah4CategoryReference
                {
                    PatientId = patient.ID,
                    CategoryId = category.ID
                };
                DatabaseCommandHandler(
                    new Noah4SystemCommand
                    {
                        Command = Noah4SystemCommandEnum.PUT_CATEGORY_REFERENCE,
                        Data = categoryReference,
                        SkipSendEvent = true

                    }
                );
            }

            foreach (var category in _bindablePatient.Category)
            {
                if (category.IsSelected)
                {
                    var categoryReference = new  Noah4CategoryReference
                    {
                       CategoryId=category.ID,
                       PatientId=patient.ID
                       
                    };

                  
                    DatabaseCommandHandler(
                        new Noah4SystemCommand
                        {
                            Command = Noah4SystemCommandEnum.PUT_CATEGORY_FOR_PATIENT,
                            Data = categoryReference,
                            SkipSendEvent = true

                        }
                    );
                }
            }
        }
       
        /// <summary>
        /// If any field changed and the user picks OK in the save prompt, this runs the full save
        /// path. Otherwise it closes the dialog by setting DialogResult to false unless it is
        /// already false.
        /// </summary>
        private void OnCancelCommand(object obj)
        {
            var window = obj as Window;
            if (ConfirmSaveChanges() == MessageBoxResult.OK)
            {
                OnOkCommand(obj);
            }
            else
            {
                if (window.DialogResult == null || window.DialogResult == true)
                    window.DialogResult = false;
            }
        }
        /// <summary>
        /// Opens the field setup window modally (arguments 0 and false). Afterwards it rebuilds the
        /// form through Init, keeping the same bindable patient, and tells subscribers the fields
        /// changed. Any error is logged and rethrown.
        /// </summary>
        private void OnConfigureCommand(object obj)
        {
            try
            {
                EQATECLog.NoahGUILog(DataCollectorFeatureLog.PM_CONFIGURATION, null);
                var win = new PatientFieldsSetupWindow();
                win.Topmost = true;
                var viewModel = new PatientFieldsSetupControlViewModel(_businessApi, null, 0, false, _noahUserRights);
                win.DataContext = viewModel;
                win.ShowDialog();
                Init(null);

                if (PatientFieldsChangedEvent != null)
                {
                    //invoke event to fire properties changed events that patient fields have changed                
                    PatientFieldsChangedEvent(this);
                }
           }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("CommonControlsLibrary.ViewModel.AddNewPatientViewModel.OnConfigureCommand() " + ex);
                throw;
            }
        }

        /// <summary>
        /// Closing handler logic. It prompts only while DialogResult is still null or true, and
        /// only saves when the user confirms. It then returns true when OnOkCommand left
        /// DialogResult non-false, such as after a failed validation, and false when the save
        /// completed or nothing was saved.
        /// </summary>
        public bool OnWindowClosing(object obj)
        {
            var window = obj as Window;
            if (window.DialogResult == null || window.DialogResult == true)
            {
                if (ConfirmSaveChanges() == MessageBoxResult.OK)
                {
                    OnOkCommand(obj);
                    return window.DialogResult != false;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the save prompt only when at least one tracked field has changed. With no changes
        /// it returns Cancel without showing anything, so both callers skip saving.
        /// </summary>
        private MessageBoxResult ConfirmSaveChanges()
        {
            
            string changedPatientNames = GetTranslatedNameOfChangedPatientFields(_bindablePatient);
            if (!string.IsNullOrWhiteSpace(changedPatientNames))
            {
                var messageTxt = DefaultConfigurationData.GetResourceByName("MiscRes:tbSaveChangedPatientFields");
                var messageCaption = DefaultConfigurationData.GetResourceByName("MiscRes:tbUnsavedData");
                return CustomMessageBox.Show(messageTxt, messageCaption, MessageBoxButton.OKCancel, MessageBoxImage.Question);
            }
            else return MessageBoxResult.Cancel; 
        }
    }
}
