namespace WindowsPhoneToolbox.Util
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// The wp isolate save data.
    /// </summary>
    [Serializable]
    public class WpIsolateSaveData
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WpIsolateSaveData"/> class.
        /// </summary>
        private WpIsolateSaveData()
        {
            // Starts with an empty list, so a store with no file has no applications.
            this.WpApplication = new List<WpDeployApplication>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets Current.
        /// </summary>
        public static WpIsolateSaveData Current
        {
            get
            {
                // Loaded on first access and cached in _current for the rest of the process. Save
                // writes this cached instance.
                return _current ?? (_current = Load());
            }
        }

        /// <summary>
        /// Gets or sets the isolate projects.
        /// </summary>
        public List<WpDeployApplication> WpApplication { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The add data.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        internal void AddData(WpDeployApplication data)
        {
            // Entries are keyed by Guid. Adding one whose Guid already exists replaces the old
            // entry and moves it to the end. Every add rewrites the whole file.
            var old = this.WpApplication.Find(wp => wp.Guid == data.Guid);
            if (old == null)
            {
                this.WpApplication.Add(data);
            }
            else
            {
                this.WpApplication.Remove(old);
                this.WpApplication.Add(data);
            }

            Save();
        }

        /// <summary>
        /// The load.
        /// </summary>
        /// <returns>
        /// The <see cref="WpIsolateSaveData"/>.
        /// </returns>
        private static WpIsolateSaveData Load()
        {
            var fileName = Path.Combine(FolderData(), Constants.IsolateFileName);
            var isolate = new WpIsolateSaveData();

            // When the file is missing, an empty store is returned.
            if (File.Exists(fileName))
            {
                using (var fs = File.Open(fileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
                {
                    var xs = new XmlSerializer(typeof(WpIsolateSaveData));
                    isolate = xs.Deserialize(fs) as WpIsolateSaveData;
                }
            }

            return isolate;
        }

        /// <summary>
        /// The save.
        /// </summary>
        internal static void Save()
        {
            // FileMode.Create overwrites the file with the whole of _current.
            var fileName = Path.Combine(FolderData(), Constants.IsolateFileName);

            using (var fs = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                var xs = new XmlSerializer(typeof(WpIsolateSaveData));
                xs.Serialize(fs, _current);
            }
        }

        /// <summary>
        /// The default location data.
        /// </summary>
        /// <returns>
        /// The default location data.
        /// </returns>
        internal static string FolderData()
        {
            // A folder under the user's local application data. It is created on demand, so Load
            // and Save can assume it exists.
            var folder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "WindowsPhoneCommands");

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return folder;
        }

        #endregion

        #region Fields

        /// <summary>
        /// The _current.
        /// </summary>
        private static WpIsolateSaveData _current;


        #endregion
    }
}
