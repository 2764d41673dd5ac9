/*
 * Wraps one record file on disk. Its name is shown without the extension, and a ".see" ending
 * marks it as compressed. Reading Record loads the file again on every access and reports parse
 * failures through IsValid and ErrorText. Assigning RecordFileName renames the file in place, and
 * the IDataErrorInfo indexer checks that name for emptiness and forbidden characters.
 * EnableRenameCommand only toggles IsRenaming for the view.
 */
using System;
using System.ComponentModel;
using System.IO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
    public sealed class RecordViewModel : ViewModelBase, IDataErrorInfo
    {
        String _recordFileName;
        bool _isCompressed;
        bool _isRenaming;
        bool _isValid;
        string _errorText;

        /// <summary>
        /// Shared by the public constructor, so the rename command exists before any property is
        /// set.
        /// </summary>
        private RecordViewModel()
        {
            this.EnableRenameCommand = new RelayCommand(()=> 
            {
                this.IsRenaming = !this.IsRenaming;
            });
        }

        public RecordViewModel(string recordFilePath) : this()
        {
            RecordFilePath = recordFilePath;
            _recordFileName = Path.GetFileNameWithoutExtension(recordFilePath);
            // The check is case-sensitive, so a file ending in ".SEE" is read as uncompressed.
            _isCompressed = recordFilePath.EndsWith(".see");
            this.IsValid = true;
        }

        #region Private Methods
        /// <summary>
        /// Never throws. On a JSON error or any other exception it returns null, stores a message
        /// in ErrorText and sets IsValid to false.
        /// </summary>
        private Record LoadRecordData()
        {
            Record record = null;
            try
            {
                if (_isCompressed)
                {
                    record = ViewModelExtensions.FromCompressedFile(this.RecordFilePath);
                }
                else
                {
                    record = ViewModelExtensions.FromFile(this.RecordFilePath);
                }
                IsValid = true;
            }
            catch (JsonReaderException jex)
            {
                // Reports where the JSON reader stopped, using its line, position and property
                // path.
                ErrorText = String.Format("Invalid or missing character found at line {0}, position {1}, after command {2} property", jex.LineNumber, jex.LinePosition, jex.Path);
                IsValid = false;
            }
            catch (Exception exc)
            {
                ErrorText = exc.Message;
                IsValid = false;
            }
            return record;
        }

        /// <summary>
        /// Loads the record first and renames only a file that parses, and only when the new name
        /// is not blank. The extension and directory are kept, so dir\a.see renamed to b becomes
        /// dir\b.see.
        /// </summary>
        void RenameRecordFile()
        {
            var record = LoadRecordData();
            if (record == null || String.IsNullOrWhiteSpace(RecordFileName))
                return;

            var oldName = this.RecordFilePath;
            // GetDirectoryName gives null for a root path, which becomes an empty directory here.
            var name = Path.Combine(Path.GetDirectoryName(this.RecordFilePath) ?? String.Empty, this.RecordFileName + Path.GetExtension(this.RecordFilePath));
            
            // Renaming to the current path does nothing.
            if (oldName == name)
            {
                return;
            }

            try
            {
                System.IO.File.Move(oldName, name);
                // RecordFilePath changes only after File.Move succeeds. On failure it keeps the
                // old path, and the reason is shown as the error text.
                this.RecordFilePath = name;
                this.ErrorText = null;
            }
            catch (Exception exc)
            {
                this.ErrorText = exc.Message;
            }

        }
        #endregion // Private Methods

        public string RecordFilePath { get; private set; }
        public String RecordFileName
        {
            get { return _recordFileName; }
            set {
                this.Set(ref _recordFileName, value, false, "RecordFileName");
                // The file is renamed on every assignment, whatever the indexer reports for the
                // name. When File.Move fails, for example on a forbidden character, the message
                // lands in ErrorText.
                RenameRecordFile();
            }
        }

        public bool IsValid
        {
            get { return _isValid; }
            private set { this.Set(ref _isValid, value, false, "IsValid"); }
        }

        public string ErrorText
        {
            get { return _errorText; }
            set { this.Set(ref _errorText, value, false, "ErrorText"); }
        }

        public Record Record
        {
            get
            {
                // Reloads from disk on each read. For compressed files, it deletes the file named
                // by the loaded record's Filepath when that file exists.
                var record = LoadRecordData();
                if (record != null && _isCompressed && File.Exists(record.Filepath))
                {
                    File.Delete(record.Filepath);
                }
                return record;
            }
        }

        public bool IsRenaming
        {
            get {return _isRenaming; }
            set { this.Set(ref _isRenaming, value, false, "IsRenaming");}
        }

        public RelayCommand EnableRenameCommand { get; private set; }


        /// <summary>
        /// Null, because no error is reported for the object as a whole.
        /// </summary>
        public string Error
        { get { return null; } }

        /// <summary>
        /// Only RecordFileName is validated. An empty name or any of the listed characters yields a
        /// message; every other case yields null.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                string result = null;
                if (propertyName == "RecordFileName")
                {
                    if (String.IsNullOrEmpty(RecordFileName))
                        result = "Please enter a Name";
                    else if (RecordFileName.IndexOfAny("<>\"\\/:#|?*&@".ToCharArray()) >= 0)
                        result = "Characters <>\"\\/:#|?*&@ are not allowed";
                }
                return result;
            }
        }
    }
}
