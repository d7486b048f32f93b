namespace WindowsPhoneToolbox.Util
{
    public static class Constants
    {

        /// <summary>
        /// Windows Phone 7
        /// </summary>
        public const string WPlataform7 = "Windows Phone 7";

        /// <summary>
        /// Carpeta Raiz Aislada
        /// </summary>
        public const string RootIsoTemplate = @"\Applications\Data\{0}\Data\IsolatedStore\";


        /// <summary>
        /// Archivo de Datos para cache de publicaciones
        /// </summary>
        public const string IsolateFileName = "WindowsPhoneCommands.xml";

        /// <summary>
        /// Carpeta Raiz de los Recursos 
        /// </summary>
        public const string RootResource = @"/WindowsPhoneToolbox;component/Resources/";

        /// <summary>
        /// Nombre de archivo de datos para XapControl
        /// </summary>
        public const string SettingsFileName = "ExplorerSettings.xml";
        //Carpeta de archivos de datos para XapControl

        public const string SettingsFolder = "WindowsPhoneCommands.Settings";

        /// <summary>
        /// Nombre de la imagen del xapControl
        /// </summary>
        public const string ApplicationIcon = "ApplicationIcon.jpg";

        /// <summary>
        /// Directorio Cerrado
        /// </summary>
        public const string FolderClose = "FolderClose.ico";

        /// <summary>
        /// Directorio Abierto
        /// </summary>
        public const string FolderOpen = "FolderOpen.ico";

        /// <summary>
        /// Archivo Sdf
        /// </summary>
        public const string ExtSdf = "Ext_Sdf.ico";

        /// <summary>
        /// Archivo Bmp
        /// </summary>
        public const string ExtBmp = "Ext_bmp.ico";

        /// <summary>
        /// Archivo Dll
        /// </summary>
        public const string ExtDll = "Ext_dll.ico";

        /// <summary>
        /// Archivo Doc
        /// </summary>
        public const string ExtDoc = "Ext_doc.ico";

        /// <summary>
        /// Archivo Exe
        /// </summary>
        public const string ExtExe = "Ext_exe.ico";

        /// <summary>
        /// Archivo Gif
        /// </summary>
        public const string ExtGif = "Ext_gif.ico";

        /// <summary>
        /// Archivo Html
        /// </summary>
        public const string ExtHtm = "Ext_html.ico";

        /// <summary>
        /// Archivo Jpg
        /// </summary>
        public const string ExtJpg = "Ext_jpg.ico";

        /// <summary>
        /// Archivo PDF
        /// </summary>
        public const string ExtPdf = "Ext_pdf.ico";

        /// <summary>
        /// Archivo Png
        /// </summary>
        public const string ExtPng = "Ext_png.ico";

        /// <summary>
        /// Archivo Ppt
        /// </summary>
        public const string ExtPpt = "Ext_ppt.ico";

        /// <summary>
        /// Archivo Excel 
        /// </summary>
        public const string ExtXls = "Ext_xls.ico";

        /// <summary>
        /// Archivo Xml
        /// </summary>
        public const string ExtXml = "Ext_xml.ico";

        /// <summary>
        /// Archivo por defecto
        /// </summary>
        public const string FileDefault = "file.ico";

        /// <summary>
        /// Identificadores de capacidades de la App
        /// </summary>
        public const string IdCapGamerservices = "ID_CAP_GAMERSERVICES";
        public const string IdCapIdentityDevice = "ID_CAP_IDENTITY_DEVICE";
        public const string IdCapIdentityUser = "ID_CAP_IDENTITY_USER";
        public const string IdCapLocation = "ID_CAP_LOCATION";
        public const string IdCapMedialib = "ID_CAP_MEDIALIB";
        public const string IdCapMicrophone = "ID_CAP_MICROPHONE";
        public const string IdCapNetworking = "ID_CAP_NETWORKING";
        public const string IdCapPhonedialer = "ID_CAP_PHONEDIALER";
        public const string IdCapPushNotification = "ID_CAP_PUSH_NOTIFICATION";
        public const string IdCapSensors = "ID_CAP_SENSORS";
        public const string IdCapWebbrowsercomponent = "ID_CAP_WEBBROWSERCOMPONENT";
        public const string IdCapIsvCamera = "ID_CAP_ISV_CAMERA";
        public const string IdCapContacts = "ID_CAP_CONTACTS";
        public const string IdCapAppointments = "ID_CAP_APPOINTMENTS";




    }

    /// <summary>
    /// Entidad de datos embebida con info de descattalogo de Windows Phone
    /// </summary>
    public enum CoreNameAplications
    {
        Calculator,
        Alarms,
        Calendar,
        Office,
        People,
        Zune,
        Pictures,
        Marketplace,
        Games,
        Maps,
        Messaging,
        CallHistory,
        Camera
    }

    /// <summary>
    /// Entidad de datos embebida con info de descattalogo de Windows Phone
    /// </summary>
    public enum CoreNameSettings
    {
        About,
        AirplaneMode,
        BatterySaver,
        Bluetooth,
        Brightness,
        CellularNetwork,
        DateAndTime,
        EmailAccounts,
        Feedback,
        InternetExplorer,
        InternetSharing,
        Keyboard,
        Location,
        LockWallpaper,
        Office,
        PhoneCall,
        PhoneUpdate,
        RegionLanguage,
        RingtoneSounds,
        Speech,
        Search,
        Theme,
        Wifi
    }
}
