/*
 * Holds the observable state of one connected jigging machine for the Avalonia UI. That state
 * covers identity and connection data, live telemetry such as depth, motor status and electrical
 * readings, OTA update progress, and a table of control variables keyed by numeric id. The
 * constructor loads each control variable from VindaVariableRepo and places some of them into a 10
 * by 10 Panel grid, and two variables' values at that moment decide how rows 1 and 2 are laid out.
 * Property setters route through OnPropertyChanged, which raises PropertyChanged and then derives
 * more state: depth changes set MainSwitchState, motor status changes swap the switch image, and
 * OTA results or error counts queue message boxes on the UI thread. The display name is read from
 * and written back to the application's configuration file, matched by serial number.
 */
using System.ComponentModel;
using System;
using System.Linq;
using Avalonia.Media.Imaging;
using R1Manager.Models;
using Avalonia.Controls;

using Avalonia;
using Avalonia.Platform;
using Avalonia.Threading;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using R1_Setup.Repositories;

namespace R1_Setup
{
    // MVVM
    public class Vinda : ObservableObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Writes the current Name into the configuration entry whose SerialNumber matches this
        /// one, or appends a new entry when none matches. The lookup passes the FirstOrDefault
        /// result to IndexOf, so a missing match gives null, IndexOf returns -1 and control goes to
        /// the else branch. Expects Application.Current to be an R1Manager.App whose
        /// ConfigurationFile is set, since configFile is used without a check. Because Name falls
        /// back to SerialNumber when no name is stored, saving an unnamed machine stores its serial
        /// number as the name.
        /// </summary>
        public void SaveNewNameToConfig()
        {
            AppConfig? configFile = (Application.Current as R1Manager.App)?.ConfigurationFile;
            if (configFile.Vindas.IndexOf(configFile.Vindas.FirstOrDefault(v => v.SerialNumber == this.SerialNumber)!) >= 0)
            {
                configFile.Vindas[configFile.Vindas.IndexOf(configFile.Vindas.FirstOrDefault(v => v.SerialNumber == this.SerialNumber)!)].Name = Name;
            }
            else
            {
                configFile.Vindas.Add(new()
                {
                    SerialNumber = SerialNumber,
                    Name = Name
                });
            }
        }
        
        /// <summary>
        /// Direction shown for the main switch, set from depth changes in OnPropertyChanged: a
        /// rising depth value counts as Down and a falling one as Up.
        /// </summary>
        public enum MainSwitchStateEnum
        {
            Stop = 0,
            Up = 1,
            Down = 2,
        }

        /// <summary>
        /// Grid of control variables for the UI, indexed as Panel[row][col]. The constructor fills
        /// it with 10 rows of 10 null cells before placing variables, so null marks an empty cell.
        /// </summary>
        private ObservableCollection<ObservableCollection<VindaVariable>>? _panel = new();
        public ObservableCollection<ObservableCollection<VindaVariable>> Panel
        {
            get
            {
                return _panel!;
            }
            set
            {
                _panel = value;
                OnPropertyChanged(nameof(Panel));
            }
        }

        /// <summary>
        /// Every registered control variable by its numeric id. It is filled in the constructor and
        /// read by SetControlVariableFromVinda, GetControlVariable and the Panel layout.
        /// </summary>
        private ObservableDictionary<int, VindaVariable>? _controlVariables = new();
        public ObservableDictionary<int, VindaVariable>? ControlVariables
        {
            get => _controlVariables;
            // Notifies only when a different dictionary instance is assigned. The Panel cells keep
            // pointing at the VindaVariable objects of the dictionary built in the constructor, so
            // a replacement does not change what the grid shows.
            set
            {
                if (_controlVariables != value)
                {
                    _controlVariables = value;
                    OnPropertyChanged(nameof(ControlVariables));
                }
            }
        }


        private int _id;
        private string? _serialNumber;
        private string? _name;
        private string? _ipAddress;
        private string? _programVersion;
        private bool _vindaConnected;
        private bool _reconnectAvailable;
        private bool _BOPMessageSent;
        private DateTime _timeOfHeartbeat;
        private DateTime _timeOfDisconnect;
        private DateTime _timeOfAttemptedConnection;
        /// <summary>
        /// Starts true so the bound button is usable before any state arrives.
        /// </summary>
        private bool _isButtonEnabled = true;
        private bool _disconnectThisVinda;

        private int _motorStatus;
        private int _depthInMM;
        /// <summary>
        /// Depth before the most recent DepthInMM assignment, kept so OnPropertyChanged can tell
        /// the direction of travel.
        /// </summary>
        private int _prevDepthInMM;
        private bool _pseudobottom;
        private int _bottom;
        private int _rpm;
        private double _volt;
        private double _amper;
        private string? _currentVersion;
        private string? _newVersion;
        private int _settingsChanged;
        private bool _bootloaderMode;
        private bool _otaUpdateInProgress;
        private int _otaVersionRequested;
        private int _otaPacketSize;
        private int _otaPacket;
        private int _otaResult;
        private int _otaCrcErrorCount;
        private int _otaCompareErrorCount;
        private bool _otaCancel;
        private bool _masterConnected;

        private MainSwitchStateEnum _mainSwitchState = MainSwitchStateEnum.Stop;
        /// <summary>
        /// Loaded from a relative file path each time a Vinda is constructed, so the Assets files
        /// must be reachable from the working directory. It starts as the stop icon to match the
        /// initial MainSwitchState of Stop.
        /// </summary>
        private Bitmap? _mainSwitchImage = new Bitmap("Assets/Stop_Icon.png");
        private Bitmap? _fishingSystemImage;
        private int _currentFishingSystem;
        private int _currentJiggingSystem;
        private Bitmap? _pseudobottomImage = new Bitmap("Assets/p.png");
        private bool _connectionInProgress;

        /// <summary>
        /// Owner window for the OTA message boxes shown from OnPropertyChanged. It is used there
        /// with the null-forgiving operator, so it has to be set before OtaResult or an OTA error
        /// count is set.
        /// </summary>
        public Window? window;

        public int Id 
        { 
            get
            {
                return _id;
            }

            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        public string? SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }

        /// <summary>
        /// Returns the stored name when it is non-empty. Otherwise it looks up the configuration
        /// entry with the same SerialNumber and caches that name into _name without raising a
        /// notification. When neither gives a non-empty value, the serial number is returned. For
        /// example, with _name empty and a config entry named Boat 3, the first read returns Boat 3
        /// and later reads take it straight from _name.
        /// </summary>
        public string? Name
        {
            get
            {
                if (_name != null && _name != string.Empty) return _name;
                AppConfig? configFile = (Application.Current as R1Manager.App)?.ConfigurationFile;
                // Same precondition as SaveNewNameToConfig: the configuration file must be loaded
                // before Name is read while no name is stored.
                if (configFile.Vindas.IndexOf(configFile.Vindas.FirstOrDefault(v => v.SerialNumber == this.SerialNumber)!) >= 0)
                {
                    _name = configFile.Vindas[configFile.Vindas.IndexOf(configFile.Vindas.FirstOrDefault(v => v.SerialNumber == this.SerialNumber)!)].Name;
                }
                if (_name == null || _name == String.Empty) return this.SerialNumber;
                return _name;

            }
            set
            {
                // Setting null or an empty string makes the next read fall back to the
                // configuration file and then to SerialNumber.
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string? IpAddress 
        { 
            get
            {
                return _ipAddress;
            }

            set
            {
                _ipAddress = value;
                OnPropertyChanged("IpAddress");
            }
        }
        
        public string? ProgramVersion 
        { 
            get
            {
                return _programVersion;
            }

            set
            {
                _programVersion = value;
                OnPropertyChanged("ProgramVersion");
            }
        }

        /// <summary>
        /// Formats a three-character version as one character, a dot and two characters, so 123
        /// becomes 1.23. Any other length, or null, is returned unchanged.
        /// </summary>
        public string? ProgramVersionWithDots
        {
            get
            {
                if (ProgramVersion != null && ProgramVersion.Length == 3) return $"{ProgramVersion[0]}.{ProgramVersion[1]}{ProgramVersion[2]}";
                return ProgramVersion;
            }
        }
        
        /// <summary>
        /// Passed to the failure message boxes in OnPropertyChanged; the success box passes null in
        /// its place.
        /// </summary>
        public VinduSocket vinduSocket { get; set; }

        public bool VindaConnected
        { 
            get
            {
                return _vindaConnected; 
            }

            // Each set, even to the same value, raises both notifications, with ReconnectAvailable
            // raised first and always left as the inverse.
            set
            {
                _vindaConnected = value;
                // Through the property, so listeners of ReconnectAvailable are notified too.
                ReconnectAvailable = !value;
                OnPropertyChanged("VindaConnected");
            } 
        }

        public bool ReconnectAvailable
        {
            get
            {
                return _reconnectAvailable;
            }
            set
            {
                _reconnectAvailable = value;
                OnPropertyChanged("ReconnectAvailable");
            }
        }

        public bool BOPMessageSent
        {
            get
            {
                return _BOPMessageSent;
            }
            set
            {
                _BOPMessageSent = value;
                OnPropertyChanged("BOPMessageSent");
            }
        }

        public DateTime TimeOfHeartbeat
        {
            get
            {
                return _timeOfHeartbeat;
            }
            set
            {
                _timeOfHeartbeat = value;
                OnPropertyChanged("TimeOfHeartbeat");
            }
        }

        public DateTime TimeOfDisconnect
        {
            get
            {
                return _timeOfDisconnect;
            }
            set
            {
                _timeOfDisconnect = value;
                OnPropertyChanged("TimeOfDisconnect");
            }
        }

        public DateTime TimeOfAttemptedConnection
        {
            get
            {
                return _timeOfAttemptedConnection;
            }
            set
            {
                _timeOfAttemptedConnection = value;
                OnPropertyChanged("TimeOfAttemptedConnection");
            }
        }

        private DateTime _timeSinceBOP;
        public DateTime TimeSinceBOP
        {
            get
            {
                return _timeSinceBOP;
            }
            set
            {
                _timeSinceBOP = value;
                OnPropertyChanged("TimeSinceBOP");
            }
        }

        public bool DisconnectThisVinda
        {
            get
            {
                return _disconnectThisVinda;
            }
            set
            {
                _disconnectThisVinda = value;
                OnPropertyChanged("DisconnectThisVinda");
            }
        }
        
        /// <summary>
        /// Unlike most properties here, IsButtonEnabled and ConnectionInProgress notify only when
        /// the value actually changes.
        /// </summary>
        public bool IsButtonEnabled {
            get => _isButtonEnabled;
            set
            {
                if (_isButtonEnabled != value)
                {
                    _isButtonEnabled = value;
                    OnPropertyChanged(nameof(IsButtonEnabled));
                }
            }
        }
        public bool ConnectionInProgress
        {
            get => _connectionInProgress;
            set
            {
                if (_connectionInProgress != value)
                {
                    _connectionInProgress = value;
                    OnPropertyChanged(nameof(ConnectionInProgress));
                }
            }
        }

        /// <summary>
        /// Each set raises MotorStatus, which makes OnPropertyChanged pick a new MainSwitchImage
        /// from this code.
        /// </summary>
        public int MotorStatus
        {
            get
            {
                return _motorStatus; 
            }
            set
            {
                _motorStatus = value;
                OnPropertyChanged("MotorStatus");
            }
        }

        public int DepthInMM
        {
            get
            {
                return _depthInMM; 
            }
            set
            {
                // Saves the old value first so PrevDepthInMM holds the reading before this update.
                // Setting the same value twice makes the two equal, which OnPropertyChanged reads
                // as Stop.
                _prevDepthInMM = _depthInMM;
                _depthInMM = value;
                OnPropertyChanged("DepthInMM");
            }
        }

        /// <summary>
        /// Read-only; it changes only through the DepthInMM setter and raises no notification of
        /// its own.
        /// </summary>
        public int PrevDepthInMM
        {
            get
            {
                return _prevDepthInMM;
            }
        }

        /// <summary>
        /// Each set, even to the unchanged value, makes OnPropertyChanged load a fresh
        /// PseudobottomImage: the green icon when true and the plain one when false.
        /// </summary>
        public bool Pseudobottom 
        { 
            get
            {
                return _pseudobottom; 
            }
            set
            {
                _pseudobottom = value;
                OnPropertyChanged("Pseudobottom");
            }
        }

        public Bitmap? PseudobottomImage
        {
            get
            {
                return _pseudobottomImage;
            }
            set
            {
                _pseudobottomImage = value;
                OnPropertyChanged("PseudobottomImage");
            }
        }

        public int Bottom 
        { 
            get
            {
                return _bottom; 
            }
            set
            {
                _bottom = value;
                OnPropertyChanged("Bottom");
            }
        }

        public int Rpm 
        { 
            get
            {
                return _rpm; 
            }
            set
            {
                _rpm = value;
                OnPropertyChanged("Rpm");
            }
        }

        public double Volt 
        { 
            get
            {
                return _volt; 
            }
            set
            {
                _volt = value;
                OnPropertyChanged("Volt");
            }
        }

        public double Amper 
        { 
            get
            {
                return _amper; 
            }
            set
            {
                _amper = value;
                OnPropertyChanged("Amper");
            }
        }
        public string? CurrentVersion {
            get { 
                return _currentVersion; 
            }
            set { 
                _currentVersion = value;
                OnPropertyChanged(nameof(CurrentVersion));
            }
        }
        public string? NewVersion {
            get { 
                return _newVersion;
            }
            set { 
                _newVersion = value;
                OnPropertyChanged(nameof(NewVersion));
            }
        }
        
        public int SettingsChanged {
            get { 
                return _settingsChanged;
            }
            set { 
                _settingsChanged = value;
                OnPropertyChanged(nameof(SettingsChanged));
            }
        }

        public bool BootloaderMode {
            get { 
                return _bootloaderMode;
            }
            set { 
                _bootloaderMode = value;
                OnPropertyChanged(nameof(BootloaderMode));
            }
        }

        /// <summary>
        /// Turning this off makes OtaStatusText return an empty string, and the second notification
        /// pushes that to the UI.
        /// </summary>
        public bool OtaUpdateInProgress {
            get => _otaUpdateInProgress;
            set {
                if (_otaUpdateInProgress != value)
                {
                    _otaUpdateInProgress = value;
                    OnPropertyChanged(nameof(OtaUpdateInProgress));
                    // Notify status string changed (UI translation)
                    OnPropertyChanged(nameof(OtaStatusText));
                }
            }
        }

        public int OtaVersionRequested {
            get { 
                return _otaVersionRequested;
            }
            set { 
                _otaVersionRequested = value;
                OnPropertyChanged(nameof(OtaVersionRequested));
            }
        }

        public int OtaPacketSize {
            get { 
                return _otaPacketSize;
            }
            set { 
                _otaPacketSize = value;
                OnPropertyChanged(nameof(OtaPacketSize));
            }
        }

        /// <summary>
        /// Also raises OtaStatusText and OtaProgress, since both are computed from OtaPacket and
        /// OtaTotalPackets and have no setters of their own.
        /// </summary>
        public int OtaPacket {
            get => _otaPacket;
            set {
                if (_otaPacket != value)
                {
                    _otaPacket = value;
                    OnPropertyChanged(nameof(OtaPacket));
                    OnPropertyChanged(nameof(OtaStatusText));
                    OnPropertyChanged(nameof(OtaProgress));
                }
            }
        }
        
        private int _otaTotalPackets;
        /// <summary>
        /// Raises the same three notifications as OtaPacket, so the progress bar and the text
        /// follow a change of the total.
        /// </summary>
        public int OtaTotalPackets {
            get => _otaTotalPackets;
            set {
                if (_otaTotalPackets != value)
                {
                    _otaTotalPackets = value;
                    OnPropertyChanged(nameof(OtaTotalPackets));
                    OnPropertyChanged(nameof(OtaStatusText));
                    OnPropertyChanged(nameof(OtaProgress));
                }
            }
        }

        // Compute normalized progress for UI progress bar in 0..1 range.
        public double OtaProgress
        {
            get
            {
                // avoid div by zero
                if (OtaTotalPackets == 0) return 0.0;
                // For example, 25 of 100 packets gives 0.25. A packet count above the total is not
                // clamped and gives a value over 1.
                return (double)OtaPacket / OtaTotalPackets;
            }
        }

        /// <summary>
        /// Setting this triggers message boxes in OnPropertyChanged for 1 (success), -1 (failure)
        /// and -2 (erase error); other values show nothing. The setter notifies on every
        /// assignment, so setting the same result again shows the box again.
        /// </summary>
        public int OtaResult {
            get { 
                return _otaResult;
            }
            set { 
                _otaResult = value;
                OnPropertyChanged(nameof(OtaResult));
            }
        }

        /// <summary>
        /// Any set while the count is above zero queues a CRC error box, so a count stepping from 1
        /// to 2 shows a second box.
        /// </summary>
        public int OtaCrcErrorCount {
            get { 
                return _otaCrcErrorCount;
            }
            set { 
                _otaCrcErrorCount = value;
                OnPropertyChanged(nameof(OtaCrcErrorCount));
            }
        }

        /// <summary>
        /// Any set while the count is above zero queues a compare error box, so each increment
        /// shows another one.
        /// </summary>
        public int OtaCompareErrorCount {
            get { 
                return _otaCompareErrorCount;
            }
            set { 
                _otaCompareErrorCount = value;
                OnPropertyChanged(nameof(OtaCompareErrorCount));
            }
        }

        public bool OtaCancel {
            get { 
                return _otaCancel;
            }
            set { 
                _otaCancel = value;
                OnPropertyChanged(nameof(OtaCancel));
            }
        }

        public bool MasterConnected {
            get { 
                return _masterConnected;
            }
            set { 
                _masterConnected = value;
                OnPropertyChanged(nameof(MasterConnected));
            }
        }

        /// <summary>
        /// Set from depth changes in OnPropertyChanged. Its notification also triggers
        /// UpdateMainSwitchImage, although the image chosen there depends only on the motor status.
        /// </summary>
        public MainSwitchStateEnum MainSwitchState
        {
            get { 
                return _mainSwitchState;
            }
            set { 
                _mainSwitchState = value;
                OnPropertyChanged(nameof(MainSwitchState));
            }
        }

        public Bitmap? MainSwitchImage
        {
            get { 
                return _mainSwitchImage;
            }
            set { 
                _mainSwitchImage = value;
                OnPropertyChanged(nameof(MainSwitchImage));
            }
        }

        public Bitmap? FishingSystemImage
        {
            get { 
                return _fishingSystemImage;
            }
            set
            {
                // Notifies only when a different bitmap reference is assigned.
                if (_fishingSystemImage != value)
                {
                    _fishingSystemImage = value;
                    OnPropertyChanged(nameof(FishingSystemImage));
                }
            }
        }

        // Notify UI translations helpers
        public string? OtaStatusText
        {
            // Returns an empty string while no update is running. The resource string is used as a
            // composite format with {0} as OtaPacket and {1} as OtaTotalPackets, so the fallback
            // reads Updating... 25 of 100 packets for packet 25 of 100.
            get
            {
                // Prefer translated string from Application resources; fallback to English format
                if (!OtaUpdateInProgress) return string.Empty;
                // A missing resource and a non-string one both become null through the as cast and
                // take the fallback.
                string? resource = Application.Current?.FindResource("My.Strings.OtaUpdating") as string;
                if (string.IsNullOrEmpty(resource)) resource = "Updating... {0} of {1} packets";
                return string.Format(resource, OtaPacket, OtaTotalPackets);
            }
        }

        public string? CurrentFishingSystemText
        {
            get
            {
                // Builds the resource key from the numeric system, so system 3 looks up
                // My.Strings.FishingSystem.3. A missing or empty entry shows Unknown.
                string? key = $"My.Strings.FishingSystem.{CurrentFishingSystem}";
                string? translated = Application.Current?.FindResource(key) as string;
                if (string.IsNullOrEmpty(translated)) translated = "Unknown";
                return translated;
            }
        }

        public int CurrentFishingSystem
        {
            get { 
                return _currentFishingSystem;
            }
            set
            {
                // Notifies only on change, and then also raises CurrentFishingSystemText, which is
                // computed from this value.
                if (_currentFishingSystem != value)
                {
                    _currentFishingSystem = value;
                    OnPropertyChanged(nameof(CurrentFishingSystem));
                    OnPropertyChanged(nameof(CurrentFishingSystemText));
                }
            }
        }

        public int CurrentJiggingSystem
        {
            get { 
                return _currentJiggingSystem;
            }
            set
            {
                // Notifies only on change, and both names raised here lead OnPropertyChanged to
                // call UpdateMainSwitchImage.
                if (_currentJiggingSystem != value)
                {
                    _currentJiggingSystem = value;
                    OnPropertyChanged(nameof(CurrentJiggingSystem));
                    // request main switch image update
                    OnPropertyChanged(nameof(MainSwitchState));
                }
            }
        }

        /// <summary>
        /// Registers the variable that VindaVariableRepo returns for an id. The Panel layout
        /// indexes the dictionary directly afterwards, so every id placed in the Panel must be
        /// registered here first.
        /// </summary>
        private void AddToControls(int id)
        {
            _controlVariables!.Add(id, VindaVariableRepo.Get(id));
        }


        // set VindaVariable for specific value
        public void SetControlVariableFromVinda(int id, double val = -1)
        {
            // Registered ids take priority, because the jigging and fishing markers are checked
            // only when the id is not in the dictionary. For a registered id, the default val of
            // -1 means no value and leaves the variable untouched. For a marker id,
            // Convert.ToInt32 rounds halves to the even integer (2.5 gives 2), and a call without
            // val sets the system to -1. Any other id is ignored.
            if (_controlVariables!.ContainsKey(id))
            {
                if (val != -1) _controlVariables[id].SetValue(val, true);
            } else if (id == JiggingIDRepo.jiggingSystemMarker){
                CurrentJiggingSystem = Convert.ToInt32(val);
            } else if (id == FishingSystemIDRepo.fishingSystemMarker){
                CurrentFishingSystem = Convert.ToInt32(val);
            }
        }
        /// <summary>
        /// Returns the registered variable. For an unknown id or a null entry it returns a new
        /// placeholder of type None with zeros, which is not stored, so changes made to it are lost
        /// and each call returns a different object.
        /// </summary>
        public VindaVariable GetControlVariable(int id)
        {
            if (_controlVariables!.ContainsKey(id)){
                if (_controlVariables[id] != null){
                    return _controlVariables[id];
                }
            }
            return new VindaVariable(id, 0, 0, VariableType.None, null);
        }

        /// <summary>
        /// Tells whether value is the currently selected jigging or fishing system when id is the
        /// matching marker. Every other id, including registered control variables, gives false.
        /// </summary>
        public bool CheckSpecialValue(int id, int value)
        {
            if (id == JiggingIDRepo.jiggingSystemMarker){
                return value == _currentJiggingSystem;
            }else if (id == FishingSystemIDRepo.fishingSystemMarker){
                return value == _currentFishingSystem;
            } else return false;
        }

        /// <summary>
        /// Builds the 10 by 10 Panel of null cells, registers the control variables, then places
        /// some of them into rows 0 to 3. Ids such as 10111 or 10501 are registered but not placed.
        /// The layout is fixed here, so the two branch conditions use whatever values
        /// VindaVariableRepo returned at construction.
        /// </summary>
        public Vinda()
        {
            for(int row = 0; row < 10; row++)
            {
                Panel.Add(new());
                for(int col = 0; col < 10; col++)
                {
                    Panel[row].Add(null);
                }
            }

            // Registration has to finish before the Panel lookups below, which use the indexer and
            // need each key present.
            AddToControls(10101);
            AddToControls(10102);
            AddToControls(10105);
            AddToControls(10103);
            AddToControls(10104);
            AddToControls(10207);
            AddToControls(10111);
            AddToControls(10112);
            AddToControls(10113);
            AddToControls(10114);
            AddToControls(10115);            
            AddToControls(10122);
            AddToControls(10121);
            AddToControls(10131);
            AddToControls(10132);
            AddToControls(10133);
            AddToControls(10134);
            AddToControls(10135);
            AddToControls(10137);
            AddToControls(10136);
            AddToControls(10141);
            AddToControls(10201);
            AddToControls(10202);
            AddToControls(10203);
            AddToControls(10204);
            AddToControls(10205);
            AddToControls(10206);
            AddToControls(10208);
            AddToControls(10291);
            AddToControls(10292);
            AddToControls(10293);
            AddToControls(10210);            
            AddToControls(10301);            
            AddToControls(10302);
            AddToControls(10303);
            AddToControls(10313);
            AddToControls(10307);
            AddToControls(10308);
            AddToControls(10304);
            AddToControls(10305);
            AddToControls(10310);
            AddToControls(10306);
            AddToControls(10311);
            AddToControls(10309);
            AddToControls(10401);
            AddToControls(10402);
            AddToControls(10403);
            AddToControls(10404);
            AddToControls(10405);
            AddToControls(10406);
            AddToControls(10407);
            AddToControls(10408);
            AddToControls(10409);
            AddToControls(10501);
            AddToControls(10502);
            AddToControls(10503);
            AddToControls(10504);
            AddToControls(10505);
            AddToControls(10506);
            AddToControls(10507);
            AddToControls(10508);
            AddToControls(10509);
            AddToControls(10510);
            AddToControls(15501);
            AddToControls(15502);
            AddToControls(15503);
            AddToControls(15504);
            AddToControls(15505);
            AddToControls(15506);
            AddToControls(15507);
            AddToControls(15508);
            AddToControls(15509);
            AddToControls(15510);
            AddToControls(10601);
            AddToControls(10602);
            AddToControls(10603);
            AddToControls(10604);
            AddToControls(10705);

            _panel[0][0] = _controlVariables[10101];
            _panel[0][1] = _controlVariables[10102];
            _panel[0][2] = _controlVariables[10103];
            _panel[0][3] = _controlVariables[10104];
            _panel[0][4] = _controlVariables[10105];
           
            
            // When 10208 is above zero, row 1 places 10291 before 10210 and fills all ten cells.
            // Otherwise 10291 is left out, 10210 moves to column 8 and column 9 stays empty.
            if (_controlVariables[10208].Value > 0)
            {
                _panel[1][0] = _controlVariables[10201];
                _panel[1][1] = _controlVariables[10202];
                _panel[1][2] = _controlVariables[10203];
                _panel[1][3] = _controlVariables[10204];
                _panel[1][4] = _controlVariables[10205];
                _panel[1][5] = _controlVariables[10206];
                _panel[1][6] = _controlVariables[10207];
                _panel[1][7] = _controlVariables[10208];
                _panel[1][8] = _controlVariables[10291];
                _panel[1][9] = _controlVariables[10210];
            } else
            {
                _panel[1][0] = _controlVariables[10201];
                _panel[1][1] = _controlVariables[10202];
                _panel[1][2] = _controlVariables[10203];
                _panel[1][3] = _controlVariables[10204];
                _panel[1][4] = _controlVariables[10205];
                _panel[1][5] = _controlVariables[10206];
                _panel[1][6] = _controlVariables[10207];
                _panel[1][7] = _controlVariables[10208];
                _panel[1][8] = _controlVariables[10210];
                _panel[1][9] = null;
            }
            // With 10705 above zero, row 2 starts with 10301 to 10303. Otherwise those three are
            // dropped, 10313 and 10310 take their place in a different order, and column 9 stays
            // empty.
            if (_controlVariables[10705].Value > 0)
            {                
                _panel[2][0] = _controlVariables[10301];
                _panel[2][1] = _controlVariables[10302];
                _panel[2][2] = _controlVariables[10303];
                _panel[2][3] = _controlVariables[10304];
                _panel[2][4] = _controlVariables[10305];
                _panel[2][5] = _controlVariables[10311];
                _panel[2][6] = _controlVariables[10306];
                _panel[2][7] = _controlVariables[10307];
                _panel[2][8] = _controlVariables[10308];
                _panel[2][9] = _controlVariables[10309];
            } else
            {
                _panel[2][0] = _controlVariables[10313];
                _panel[2][1] = _controlVariables[10307];
                _panel[2][2] = _controlVariables[10308];
                _panel[2][3] = _controlVariables[10304];
                _panel[2][4] = _controlVariables[10305];
                _panel[2][5] = _controlVariables[10311];
                _panel[2][6] = _controlVariables[10310];
                _panel[2][7] = _controlVariables[10306];
                _panel[2][8] = _controlVariables[10309];
                _panel[2][9] = null;
            }
            // Row 3 uses only its first four cells, and rows 4 to 9 stay empty.
            _panel[3][0] = _controlVariables[10402];
            _panel[3][1] = _controlVariables[10403];
            _panel[3][2] = _controlVariables[10404];
            _panel[3][3] = _controlVariables[10405];
        }

        /// <summary>
        /// Declared in this class and raised by the OnPropertyChanged below, so every notification
        /// in this file goes to listeners of this event.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged first, then runs the side effects tied to certain property names.
        /// Some side effects set other properties, which re-enter this method: a DepthInMM change
        /// sets MainSwitchState, whose own notification calls UpdateMainSwitchImage before the
        /// depth branch calls it again. The OTA boxes are queued with
        /// Dispatcher.UIThread.InvokeAsync and not awaited, so they appear on the UI thread
        /// whichever thread set the property, after this method has returned.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

            if (propertyName == "OtaResult")
            {
                if (OtaResult == 1)
                {
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                            // The success box uses the Finish button set and passes null where the
                            // failure boxes pass vinduSocket.
                            MsgBox.MessageBox.Show(window!, "OTA Update successful on jigging machine " + SerialNumber + "\nThe jigging machine will now restart", "Success", MsgBox.MessageBox.MessageBoxButtons.Finish, IpAddress, null);                        
                    });
                }
                else if (OtaResult == -1)
                {
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                            MsgBox.MessageBox.Show(window!, "OTA Update failed on vinda " + SerialNumber, "Error", MsgBox.MessageBox.MessageBoxButtons.Ok, IpAddress, vinduSocket);                        
                    });
                }
                else if (OtaResult == -2)
                {
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                            MsgBox.MessageBox.Show(window!, "OTA Update failed due to erase error on jigging machine " + SerialNumber, "Erase Error", MsgBox.MessageBox.MessageBoxButtons.Ok, IpAddress, vinduSocket);                        
                    });
                }
            }

            if (propertyName == "OtaCompareErrorCount")
            {
                if (OtaCompareErrorCount > 0)
                {
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                            MsgBox.MessageBox.Show(window!, "OTA Update failed due to compare error on jigging machine " + SerialNumber, "Compare Error", MsgBox.MessageBox.MessageBoxButtons.Ok,IpAddress, vinduSocket);                        
                    });
                }
            }

            if (propertyName == "OtaCrcErrorCount")
            {
                if (OtaCrcErrorCount > 0)
                {
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        MsgBox.MessageBox.Show(window!, "OTA Update failed due to CRC error on jigging machine " + SerialNumber, "CRC Error", MsgBox.MessageBox.MessageBoxButtons.Ok,IpAddress, vinduSocket);                        
                    });
                }
            }
            
            // Each depth reading is compared with the previous one: 1200 then 1500 gives Down,
            // 1500 then 1200 gives Up, and an unchanged reading gives Stop.
            if (propertyName == "DepthInMM")
            {
                if (DepthInMM > PrevDepthInMM)
                {
                    MainSwitchState = MainSwitchStateEnum.Down;
                } else if (DepthInMM < PrevDepthInMM)
                {
                    MainSwitchState = MainSwitchStateEnum.Up;
                } else
                {
                    MainSwitchState = MainSwitchStateEnum.Stop;
                }
                UpdateMainSwitchImage();
            }

            // The image itself is chosen from the motor status only; MainSwitchState and
            // CurrentJiggingSystem just trigger a reload.
            if (propertyName == "MotorStatus" || propertyName == "MainSwitchState" || propertyName == "CurrentJiggingSystem")
            {
                UpdateMainSwitchImage();
            }
            
            if (propertyName == "Pseudobottom")
            {
                if (Pseudobottom)
                {
                    PseudobottomImage = new Bitmap("Assets/P_Green.png");
                } else
                {
                    PseudobottomImage = new Bitmap("Assets/p.png");
                }
            }
        }

        /// <summary>
        /// Maps the raw motor status to an icon: 2, 8, 10, 12 and 20 give the up arrow, 4, 9, 11
        /// and 13 the down arrow, and 3 and 5 the right arrow. Any other code, including 0, gives
        /// the stop icon. Each call loads a new Bitmap from its file and assigns it through the
        /// property, which raises MainSwitchImage.
        /// </summary>
        private void UpdateMainSwitchImage()
        {
            switch (_motorStatus)
            {
                case 10:
                case 12:
                case 20:
                case 2:
                case 8:
                    MainSwitchImage = new Bitmap("Assets/Orange_Arrow_Up_Icon.png");
                    break;
                case 9:
                case 11:
                case 13:
                case 4:
                    MainSwitchImage = new Bitmap("Assets/Orange_Arrow_Down_Icon.png");
                    break;
                case 3:
                case 5:
                    MainSwitchImage = new Bitmap("Assets/Orange_Arrow_Right_Icon.png");
                    break;
                default:
                    MainSwitchImage = new Bitmap("Assets/Stop_Icon.png");
                    break;
            }
        }
    }
}
