namespace Quarelix.Core.IO
{
    /// <summary>
    /// Holds information specific to each special folder
    /// </summary>
    public class SpecialFolder : System.IComparable<SpecialFolder>
    {
        string keyName;
        string folderPath;

        /// <summary>
        /// Gets or sets the keyName
        /// </summary>
        /// <value>The keyName.</value>
        public virtual string KeyName
        {
            get { return keyName; }
            set { keyName = value; }
        }

        /// <summary>
        /// Gets or sets the pathName
        /// </summary>
        /// <value>The path.</value>
        public virtual string FolderPath
        {
            get { return folderPath; }
            set { folderPath = value; }
        }

        /// <summary>
        /// Constructs a new folder with default settings
        /// </summary>
        public SpecialFolder()
        {
            KeyName = "";
            FolderPath = "";
        }

        public int CompareTo(SpecialFolder other)
        {
            return KeyName.CompareTo(other.KeyName);
        }
    }
}
