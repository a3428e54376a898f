namespace Galdelin.Valroren.Pro.Core.Localization {
    using System;
    
    
    // De klasse is automatisch gegenereerd door de klasse StronglyTypedResourceBuilder
    // door gebruik te maken van een tool zoals ResGen of Visual Studio.
    // In de MSBuild-projectverzamelbestand verwerkt u de .ResX-invoer of voert u de ResGen-invoer opnieuw uit als u leden wilt toevoegen of verwijderen.
    // (Indien u lezeninvoeren in Visual Studio wilt toevoegen, verwijdert u het .resx-bestand en voegt u het vervolgens opnieuw toe.)
    // Gegenereerd door de klasse StronglyTypedResourceBuilder, gegenereerd met de klasse ResGen via MSBuild.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AppResources_en {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources_en() {
        }
        
        /// <summary>
        ///   Retourneert de in cache opgeslagen ResourceManager-instantie die wordt gebruikt door deze klasse.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Galdelin.Valroren.Pro.Core.Localization.AppResources.en", typeof(AppResources_en).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Met deze eigenschap overschrijft u de huidige thread CurrentUICulture-eigenschap voor alle
        ///   resourcezoekopdrachten die worden uitgevoerd met behulp van deze sterk getypeerde resourceklasse.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Accept lijkt.
        /// </summary>
        internal static string Accept {
            get {
                return ResourceManager.GetString("Accept", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Unable to accept, try again. lijkt.
        /// </summary>
        internal static string AcceptFailure {
            get {
                return ResourceManager.GetString("AcceptFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Active lijkt.
        /// </summary>
        internal static string Active {
            get {
                return ResourceManager.GetString("Active", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die More attempts remaining lijkt.
        /// </summary>
        internal static string AttemptRemaining {
            get {
                return ResourceManager.GetString("AttemptRemaining", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die {0} attempts remaining lijkt.
        /// </summary>
        internal static string AttemptsRemaining {
            get {
                return ResourceManager.GetString("AttemptsRemaining", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Authentication lijkt.
        /// </summary>
        internal static string Authentication {
            get {
                return ResourceManager.GetString("Authentication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Authentication failed.
        ///Verify your username and password and try again. lijkt.
        /// </summary>
        internal static string AuthenticationFailure {
            get {
                return ResourceManager.GetString("AuthenticationFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Carsharing mode is also activated. lijkt.
        /// </summary>
        internal static string AwayModeDescription {
            get {
                return ResourceManager.GetString("AwayModeDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Bluetooth lijkt.
        /// </summary>
        internal static string Bluetooth {
            get {
                return ResourceManager.GetString("Bluetooth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Bluetooth connected. lijkt.
        /// </summary>
        internal static string BluetoothConnected {
            get {
                return ResourceManager.GetString("BluetoothConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Bluetooth not connected. lijkt.
        /// </summary>
        internal static string BluetoothNotConnected {
            get {
                return ResourceManager.GetString("BluetoothNotConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Scan for Bluetooth lijkt.
        /// </summary>
        internal static string BluetoothScan {
            get {
                return ResourceManager.GetString("BluetoothScan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Timeout lijkt.
        /// </summary>
        internal static string BluetoothTimeout {
            get {
                return ResourceManager.GetString("BluetoothTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Check your Bluetooth connection or try again later lijkt.
        /// </summary>
        internal static string BluetoothTimeoutMessage {
            get {
                return ResourceManager.GetString("BluetoothTimeoutMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Turn on bluetooth lijkt.
        /// </summary>
        internal static string BluetoothTurnOn {
            get {
                return ResourceManager.GetString("BluetoothTurnOn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Business lijkt.
        /// </summary>
        internal static string Business {
            get {
                return ResourceManager.GetString("Business", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Business trip lijkt.
        /// </summary>
        internal static string BusinessTrip {
            get {
                return ResourceManager.GetString("BusinessTrip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Cancel lijkt.
        /// </summary>
        internal static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Change password lijkt.
        /// </summary>
        internal static string ChangePassword {
            get {
                return ResourceManager.GetString("ChangePassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Change PIN lijkt.
        /// </summary>
        internal static string ChangePin {
            get {
                return ResourceManager.GetString("ChangePin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Clear app data lijkt.
        /// </summary>
        internal static string ClearAppData {
            get {
                return ResourceManager.GetString("ClearAppData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die This will reset all settings and local data. lijkt.
        /// </summary>
        internal static string ClearAppDataDescription {
            get {
                return ResourceManager.GetString("ClearAppDataDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Close lijkt.
        /// </summary>
        internal static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Completed lijkt.
        /// </summary>
        internal static string Completed {
            get {
                return ResourceManager.GetString("Completed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Enabling demonstration mode will remove all cached data. Are you sure you want to continue enabling demonstration mode? lijkt.
        /// </summary>
        internal static string ConfirmEnableDemoMode {
            get {
                return ResourceManager.GetString("ConfirmEnableDemoMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Enabling test mode will remove all cached data. Are you sure you want to continue enabling test mode? lijkt.
        /// </summary>
        internal static string ConfirmEnableTestMode {
            get {
                return ResourceManager.GetString("ConfirmEnableTestMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Are you sure you want to log out? lijkt.
        /// </summary>
        internal static string ConfirmLogout {
            get {
                return ResourceManager.GetString("ConfirmLogout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Re-enter your new PIN lijkt.
        /// </summary>
        internal static string ConfirmPin {
            get {
                return ResourceManager.GetString("ConfirmPin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Contact lijkt.
        /// </summary>
        internal static string Contact {
            get {
                return ResourceManager.GetString("Contact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Dashboard lijkt.
        /// </summary>
        internal static string Dashboard {
            get {
                return ResourceManager.GetString("Dashboard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Delete lijkt.
        /// </summary>
        internal static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Unable to delete, try again. lijkt.
        /// </summary>
        internal static string DeleteFailed {
            get {
                return ResourceManager.GetString("DeleteFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Demo lijkt.
        /// </summary>
        internal static string DemoMode {
            get {
                return ResourceManager.GetString("DemoMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Your Vehicle data cannot be shared anymore with this application. You can always re-enable the detailed PIN in your profile. lijkt.
        /// </summary>
        internal static string DisablePinDescription {
            get {
                return ResourceManager.GetString("DisablePinDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Share detailed PIN by e-mail. lijkt.
        /// </summary>
        internal static string DisablePinTitle {
            get {
                return ResourceManager.GetString("DisablePinTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Dutch lijkt.
        /// </summary>
        internal static string Dutch {
            get {
                return ResourceManager.GetString("Dutch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Your Vehicle data can be shared with this application. Each time a user of this application loads your Vehicle data, this will be registered, and you can be notified of this by e-mail. lijkt.
        /// </summary>
        internal static string EmailDescription {
            get {
                return ResourceManager.GetString("EmailDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Receive weekly e-mail. lijkt.
        /// </summary>
        internal static string EmailTitle {
            get {
                return ResourceManager.GetString("EmailTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Enable lijkt.
        /// </summary>
        internal static string Enable {
            get {
                return ResourceManager.GetString("Enable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die End Date lijkt.
        /// </summary>
        internal static string EndDate {
            get {
                return ResourceManager.GetString("EndDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die English lijkt.
        /// </summary>
        internal static string English {
            get {
                return ResourceManager.GetString("English", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Please enter your current 4-digit PIN. lijkt.
        /// </summary>
        internal static string EnterCurrentPin {
            get {
                return ResourceManager.GetString("EnterCurrentPin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Enter email lijkt.
        /// </summary>
        internal static string EnterEmail {
            get {
                return ResourceManager.GetString("EnterEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Entering Geofence lijkt.
        /// </summary>
        internal static string EnteringGeozone {
            get {
                return ResourceManager.GetString("EnteringGeozone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Enter your new 4-digit PIN. lijkt.
        /// </summary>
        internal static string EnterNewPin {
            get {
                return ResourceManager.GetString("EnterNewPin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Please enter your 4-digit PIN code. lijkt.
        /// </summary>
        internal static string EnterPin {
            get {
                return ResourceManager.GetString("EnterPin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Filter objects lijkt.
        /// </summary>
        internal static string FilterObjects {
            get {
                return ResourceManager.GetString("FilterObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Forgot Password? lijkt.
        /// </summary>
        internal static string ForgotPassword {
            get {
                return ResourceManager.GetString("ForgotPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Geofences lijkt.
        /// </summary>
        internal static string Geofences {
            get {
                return ResourceManager.GetString("Geofences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Hrs lijkt.
        /// </summary>
        internal static string Hrs {
            get {
                return ResourceManager.GetString("Hrs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Ignition Time lijkt.
        /// </summary>
        internal static string IgnitionTime {
            get {
                return ResourceManager.GetString("IgnitionTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Immobilizer lijkt.
        /// </summary>
        internal static string Immobilizer {
            get {
                return ResourceManager.GetString("Immobilizer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Disable Immobilizer lijkt.
        /// </summary>
        internal static string ImmobilizerDisable {
            get {
                return ResourceManager.GetString("ImmobilizerDisable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Enable Immobilizer lijkt.
        /// </summary>
        internal static string ImmobilizerEnable {
            get {
                return ResourceManager.GetString("ImmobilizerEnable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Immobilizer unavailable lijkt.
        /// </summary>
        internal static string ImmobilizerUnavailable {
            get {
                return ResourceManager.GetString("ImmobilizerUnavailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Invalid Dates lijkt.
        /// </summary>
        internal static string InvalidDate {
            get {
                return ResourceManager.GetString("InvalidDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Start date needs to be before end date. lijkt.
        /// </summary>
        internal static string InvalidDateDescription {
            get {
                return ResourceManager.GetString("InvalidDateDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Please enter a valid email address. lijkt.
        /// </summary>
        internal static string InvalidEmail {
            get {
                return ResourceManager.GetString("InvalidEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Invalid username or password lijkt.
        /// </summary>
        internal static string InvalidUsernamePassword {
            get {
                return ResourceManager.GetString("InvalidUsernamePassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Language lijkt.
        /// </summary>
        internal static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Leaving Geofence lijkt.
        /// </summary>
        internal static string LeavingGeozone {
            get {
                return ResourceManager.GetString("LeavingGeozone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Login lijkt.
        /// </summary>
        internal static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Please enter your login information by selecting &quot;Settings&quot; from the menu lijkt.
        /// </summary>
        internal static string LoginRedirect {
            get {
                return ResourceManager.GetString("LoginRedirect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Logout lijkt.
        /// </summary>
        internal static string Logout {
            get {
                return ResourceManager.GetString("Logout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Maintenance in progress lijkt.
        /// </summary>
        internal static string MaintenanceTitle {
            get {
                return ResourceManager.GetString("MaintenanceTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Map lijkt.
        /// </summary>
        internal static string Map {
            get {
                return ResourceManager.GetString("Map", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Max per year lijkt.
        /// </summary>
        internal static string MaxPerYear {
            get {
                return ResourceManager.GetString("MaxPerYear", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Messages lijkt.
        /// </summary>
        internal static string Messages {
            get {
                return ResourceManager.GetString("Messages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die My Objects lijkt.
        /// </summary>
        internal static string MyObjects {
            get {
                return ResourceManager.GetString("MyObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Name lijkt.
        /// </summary>
        internal static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die No geofences found lijkt.
        /// </summary>
        internal static string NoGeofencesFound {
            get {
                return ResourceManager.GetString("NoGeofencesFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die No messages found lijkt.
        /// </summary>
        internal static string NoMessagesFound {
            get {
                return ResourceManager.GetString("NoMessagesFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die No objects found lijkt.
        /// </summary>
        internal static string NoObjectsFound {
            get {
                return ResourceManager.GetString("NoObjectsFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Try selecting another object. lijkt.
        /// </summary>
        internal static string NoRouteFoundDescription {
            get {
                return ResourceManager.GetString("NoRouteFoundDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die No route found lijkt.
        /// </summary>
        internal static string NoRouteFoundTitle {
            get {
                return ResourceManager.GetString("NoRouteFoundTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die No routes found lijkt.
        /// </summary>
        internal static string NoRoutesFound {
            get {
                return ResourceManager.GetString("NoRoutesFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Not found lijkt.
        /// </summary>
        internal static string NotFound {
            get {
                return ResourceManager.GetString("NotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Objects lijkt.
        /// </summary>
        internal static string Objects {
            get {
                return ResourceManager.GetString("Objects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Ok lijkt.
        /// </summary>
        internal static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Operating Time lijkt.
        /// </summary>
        internal static string OperatingTime {
            get {
                return ResourceManager.GetString("OperatingTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Outside work hours lijkt.
        /// </summary>
        internal static string OutsideWorkHours {
            get {
                return ResourceManager.GetString("OutsideWorkHours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Password lijkt.
        /// </summary>
        internal static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Private lijkt.
        /// </summary>
        internal static string Private {
            get {
                return ResourceManager.GetString("Private", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Private trip lijkt.
        /// </summary>
        internal static string PrivateTrip {
            get {
                return ResourceManager.GetString("PrivateTrip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Operating Time (PTo) lijkt.
        /// </summary>
        internal static string PtoOperatingTime {
            get {
                return ResourceManager.GetString("PtoOperatingTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Routes lijkt.
        /// </summary>
        internal static string Routes {
            get {
                return ResourceManager.GetString("Routes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Save lijkt.
        /// </summary>
        internal static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Unable to save, try again lijkt.
        /// </summary>
        internal static string SaveFailed {
            get {
                return ResourceManager.GetString("SaveFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Search lijkt.
        /// </summary>
        internal static string Search {
            get {
                return ResourceManager.GetString("Search", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Select objects lijkt.
        /// </summary>
        internal static string SelectObjects {
            get {
                return ResourceManager.GetString("SelectObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Server not available lijkt.
        /// </summary>
        internal static string ServerNotAvailable {
            get {
                return ResourceManager.GetString("ServerNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Please check that your device is connected to Internet and test again in a few minutes. lijkt.
        /// </summary>
        internal static string ServerNotAvailableDescription {
            get {
                return ResourceManager.GetString("ServerNotAvailableDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Unable to set immobilizer state. Please select a vehicle that supports this feature, or try again lijkt.
        /// </summary>
        internal static string SetImmobilizerFailed {
            get {
                return ResourceManager.GetString("SetImmobilizerFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die We&apos;ll now send you a detailed PIN (4 digits). Share it with any 3rd party that would need access to your vehicle data. lijkt.
        /// </summary>
        internal static string SetPin {
            get {
                return ResourceManager.GetString("SetPin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Settings lijkt.
        /// </summary>
        internal static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Privacy policy lijkt.
        /// </summary>
        internal static string TermsAndConditions {
            get {
                return ResourceManager.GetString("TermsAndConditions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Test mode lijkt.
        /// </summary>
        internal static string TestMode {
            get {
                return ResourceManager.GetString("TestMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Please try again later. lijkt.
        /// </summary>
        internal static string TryAgainLater {
            get {
                return ResourceManager.GetString("TryAgainLater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Unassigned lijkt.
        /// </summary>
        internal static string Unassigned {
            get {
                return ResourceManager.GetString("Unassigned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Unlock lijkt.
        /// </summary>
        internal static string Unlock {
            get {
                return ResourceManager.GetString("Unlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die You are about to leave the settings screen with unsaved changes. lijkt.
        /// </summary>
        internal static string UnsavedChangesDescription {
            get {
                return ResourceManager.GetString("UnsavedChangesDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Unsaved changes lijkt.
        /// </summary>
        internal static string UnsavedChangesTitle {
            get {
                return ResourceManager.GetString("UnsavedChangesTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Update lijkt.
        /// </summary>
        internal static string UpdateAppButton {
            get {
                return ResourceManager.GetString("UpdateAppButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Please update the app to continue. lijkt.
        /// </summary>
        internal static string UpdateAppDescription {
            get {
                return ResourceManager.GetString("UpdateAppDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Update available lijkt.
        /// </summary>
        internal static string UpdateAppTitle {
            get {
                return ResourceManager.GetString("UpdateAppTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Username lijkt.
        /// </summary>
        internal static string Username {
            get {
                return ResourceManager.GetString("Username", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Version lijkt.
        /// </summary>
        internal static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Welcome lijkt.
        /// </summary>
        internal static string Welcome {
            get {
                return ResourceManager.GetString("Welcome", resourceCulture);
            }
        }
    }
}
