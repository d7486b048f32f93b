namespace WindowsPhoneToolbox.Util
{
    using System;

    /// <summary>
    /// The iso files view.
    /// </summary>
    public class IsoFilesView
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IsoFilesView"/> class.
        /// </summary>
        public IsoFilesView()
        {
       
        }

        /// <summary>
        /// The _id.
        /// </summary>
        private string _id = System.Guid.NewGuid().ToString();

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public string Id
        {
            // Each instance gets a new random Guid string at creation, so Id tells apart entries
            // that share a Name. Only this class can reassign it. Files holds the child entries,
            // which makes each instance a tree node.
            get
            {
                return this._id;
            }

            private set
            {
                this._id = value;
            }
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the seleted.
        /// </summary>
        public bool Seleted { get; set; }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Gets or sets the full name.
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is diretory.
        /// </summary>
        public bool IsDiretory { get; set; }

        /// <summary>
        /// Gets a value indicating whether is file: an entry that is neither the root nor a folder.
        /// </summary>
        public bool IsFile
        {
            get { return !IsRoot && !IsDiretory; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is system.
        /// </summary>
        public bool IsSystem { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is root.
        /// </summary>
        public bool IsRoot { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        public long Length { get; set; }

        /// <summary>
        /// Gets or sets the date created.
        /// </summary>
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Gets or sets the date access.
        /// </summary>
        public DateTime DateAccess { get; set; }

        /// <summary>
        /// Gets or sets the date write.
        /// </summary>
        public DateTime DateWrite { get; set; }

        /// <summary>
        /// Gets or sets the files.
        /// </summary>
        public IsoFilesView[] Files { get; set; }

        #endregion
        #endregion
    }
}
