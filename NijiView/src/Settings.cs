/*
 * Holds the save-root path and the folder unit (0 day, otherwise month), and OptionForm reads and
 * writes it through XmlSerializer.
 */
namespace NijiView
{
	/// <summary>
	/// Settings の概要の説明です。
	/// </summary>
    public class Settings
    {
        private string _rootPath;
        private int _saveDirUnit;
        public Settings()
        {
            // An empty root makes saveImages use its img folder.
            this._rootPath = "";
            //規定値は月単位
            this._saveDirUnit = 1;
        }

        public string rootPath
        {
            get { return _rootPath; }
			set { _rootPath = value; }
        }

        public int saveDirUnit
        {
            get { return _saveDirUnit; }
			set { _saveDirUnit = value; }
        }
    }
}
