/*
 * Keeps per-user settings addressed by key and name as strings, in a two-table DataSet in memory.
 * The settings are stored as XML in isolated storage scoped to the user and assembly, under a file
 * name the caller gives. The constructor builds the schema and loads any existing file at once.
 * The indexer changes rows in memory only, and nothing reaches storage until Save is called.
 * DeleteAll empties memory and removes the file. All access to the data takes one lock object held
 * by the instance.
 */
using System;
using System.Data;
using System.IO;
using System.IO.IsolatedStorage;
using valvivex.logger;
using System.Runtime.InteropServices;

namespace EldaBex
{
    /// <summary>
    ///    Manages user preferences across sessions.
    ///    Data are stored in IsolatedStorage in XML format.
    /// </summary>
    [ComVisible(false)]
    internal class UserPreferences : IUserPreferencesPersistor
    {
        /// <summary>
        /// This is a file name inside isolated storage, not a disk path, and it is fixed at
        /// construction.
        /// </summary>
        private string _fileName;
        /// <summary>
        /// The Data table. Through its DataSet and its first parent relation it also reaches the
        /// Config table, and the DataSet holds all the state that is loaded and saved.
        /// </summary>
        private DataTable _dt;
        private object _lockObj = new Object();

        /// <summary>
        /// Initializes a new instance of the <see cref="UserPreferences"/> class.
        /// </summary>
        /// <param name="fileName"></param>
        public UserPreferences(string fileName)
        {
            // A null or an empty name both throw ArgumentNullException.
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            _fileName = fileName;

            // vytvoreni schema

            // konfiguracni tabulka
            var dsConfig = new DataSet("Configuration");
            DataTable dtConfig = dsConfig.Tables.Add("Config");
            // Config holds one row per key, written as a Key attribute, and its primary key lets
            // each key appear only once.
            dtConfig.Columns.Add("Key", typeof(string)).ColumnMapping = MappingType.Attribute;
            dtConfig.PrimaryKey = new[] { dtConfig.Columns["Key"] };

            // tabulka s daty
            DataTable dtData = dsConfig.Tables.Add("Data");
            // Key is Hidden, so it is not written on each Data element. The nested relation below
            // places each Data element inside its Config element instead.
            dtData.Columns.Add("Key", typeof(string)).ColumnMapping = MappingType.Hidden;
            dtData.Columns.Add("Name", typeof(string)).ColumnMapping = MappingType.Attribute;
            dtData.Columns.Add("Value", typeof(string)).ColumnMapping = MappingType.Attribute;
            // Key plus Name is unique, so each setting is exactly one row.
            dtData.PrimaryKey = new[] { dtData.Columns["Key"], dtData.Columns["Name"] };

            // vazba mezi tabulkami
            dtData.ParentRelations.Add(dtConfig.Columns["Key"], dtData.Columns["Key"]).Nested = true;
            _dt = dtData;
            // LoadData swallows only a missing file. Any other load error leaves the constructor;
            // UIHelper.GetUserPreferencesPersistor catches it, deletes the file and returns null.
            LoadData();
        }

        /// <summary>
        /// Save to <see cref="IsolatedStorageFile"/>.
        /// </summary>
        public void Save()
        {
            SaveData();
        }

        /// <summary>
        /// Delete file in <see cref="IsolatedStorageFile"/>.
        /// </summary>
        public void DeleteAll()
        {
            DeleteIsolatedStorageFile();
        }

        /// <summary>
        /// Gets or sets a setting of the current user.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string this[string key, string name]
        {
            get
            {
                // Returns null when no row exists, so a null result means the setting is unset.
                if (String.IsNullOrEmpty(key))
                    throw new ArgumentNullException("key");
                if (String.IsNullOrEmpty(name))
                    throw new ArgumentNullException("name");

                lock (_lockObj)
                {
                    DataRow dataRow = FindRow(key, name);
                    if (dataRow != null)
                    {
                        return dataRow["Value"].ToString();
                    }
                    return null;
                }
            }

            set
            {
                if (String.IsNullOrEmpty(key))
                    throw new ArgumentNullException("key");
                if (String.IsNullOrEmpty(name))
                    throw new ArgumentNullException("name");

                lock (_lockObj)
                {
                    DataRow dataRow = FindRow(key, name);

                    // Assigning null removes an existing row and does nothing when there is none,
                    // while a non-null value updates or adds. For example, setting
                    // ["Grid","Width"] = "120" on empty data adds Config row Grid and Data row
                    // (Grid, Width, 120). Removing the last name of a key leaves its Config row in
                    // place.
                    if (dataRow != null)
                    {
                        if (value == null)
                        {
                            _dt.Rows.Remove(dataRow);
                        }
                        else
                        {
                            dataRow["Value"] = value;
                        }
                    }
                    else
                    {
                        if (value != null)
                        {
                            // The parent Config row has to exist before the Data row is added,
                            // because the relation ties each Data key to a Config key.
                            DataTable dtConfig = _dt.ParentRelations[0].ParentTable;
                            // Single quotes are doubled for the Select filter, so key a'b becomes
                            // 'a''b' and matches literally.
                            if (dtConfig.Select(String.Format("[Key]='{0}'", key.Replace("'", "''"))).Length < 1)
                            {
                                dtConfig.Rows.Add(key);
                            }
                            _dt.Rows.Add(key, name, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// FileMode.Open makes a missing file throw FileNotFoundException, which counts as no saved
        /// settings. The file is read into the schema built in the constructor.
        /// </summary>
        private void LoadData()
        {
            lock (_lockObj)
                using (var storageFile = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null))
                {
                    try
                    {
                        using (var fs = new IsolatedStorageFileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, storageFile))
                        {
                            _dt.DataSet.ReadXml(fs);
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        // soubor zatim neexistuje nebo v nem nejsou zadne informace
                    }
                }
        }

        /// <summary>
        /// FileMode.Create replaces the whole file with the current data in memory. The schema is
        /// left out because every constructor rebuilds it. IOException is dropped without a log and
        /// other exceptions are logged, so no error leaves Save and the caller is not told of a
        /// failed save.
        /// </summary>
        private void SaveData()
        {
            lock (_lockObj)
            {
                try
                {
                    using (var storageFile = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null))
                    {
                        using (var fs = new IsolatedStorageFileStream(_fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite, storageFile))
                        {
                            _dt.DataSet.WriteXml(fs, XmlWriteMode.IgnoreSchema);
                        }
                    }
                }
                catch (IOException)
                {
                    // pravdepodobne jiz existuje vice instanci programu a datovy soubor u neuzavreneho programu poskozen
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }
            }
        }

        private void DeleteIsolatedStorageFile()
        {
            lock (_lockObj)
                using (var storageFile = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null))
                {
                    // The settings held in memory go too, so a later Save does not write them back.
                    _dt.DataSet.Clear();
                    // This has no catch, so a failure from DeleteFile reaches the caller;
                    // DeleteUserPreferences in UIHelper catches and logs it.
                    storageFile.DeleteFile(_fileName);
                }
        }

        private DataRow FindRow(string key, string name)
        {
            // Quotes are doubled as in the setter, and the callers already hold _lockObj. One
            // match returns that row and none returns null; more than one throws.
            DataRow[] drows = _dt.Select(String.Format("[Key]='{0}' AND [Name]='{1}'", key.Replace("'", "''"), name.Replace("'", "''")));
            if (drows.Length == 1)
                return drows[0];
            if (drows.Length == 0)
                return null;
            throw new InvalidOperationException(String.Format("Invalid count of records {0} for key='{1}' and name='{1}'.", drows.Length, key, name));
        }
    }
}
