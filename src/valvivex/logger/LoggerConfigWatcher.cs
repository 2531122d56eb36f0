using System;
using System.IO;
using System.Runtime.InteropServices;

namespace valvivex.logger
{
	/// <summary>
	/// Trida pro generovani eventů, ktere se vztahuji k souboru nebo k adresari
	/// </summary>
	[ComVisible(false)]
    internal class LoggerConfigWatcher:IDisposable
	{
		private FileSystemWatcher fileSystemWatcher
		{
			get; set;
		}

		/// <summary>
		/// Event, ktery se podle parametru vyvola v pripade zmeny v objektu
		/// </summary>
		public event FileSystemEventHandler OnConfigChanged;
		
		/// <summary>
		/// Je zapnuto sledovani
		/// </summary>
		public Boolean IsWatches
		{
			get; private set;
		}
		
		/// <summary>
        /// Sledovany soubor
        /// </summary>
        public String WatchesFile { get; private set; } = "";

        /// <summary>
        /// Zapnuti sledovani objektu, zmena inicializace, pokud je to jiny objekt
        /// </summary>
        /// <param name="file"></param>
        public void StartWatches(String file)
		{
			//nema smysl se nic delat, kdyz neexistuje
			if(!File.Exists(file))
			{
				// With a missing file, IsWatches keeps its earlier value and any earlier watcher
				// stays active.
				return;
			}

			//inicializace souboru
			WatchesFile = file;
			//inicializace watches; an earlier watcher stops with its handles
			fileSystemWatcher?.Dispose();
			fileSystemWatcher = new FileSystemWatcher();
			//cesta, also for a bare file name in the current directory
			fileSystemWatcher.Path = Path.GetDirectoryName(Path.GetFullPath(WatchesFile));
			//trideni pro zapisy a nejake pristupy.. nejakou technikou byla zmena souboru k ziskani eventu
			fileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.LastAccess;

			//sledovany soubor
			fileSystemWatcher.Filter = Path.GetFileName(WatchesFile);
			//pokud je into zmeneno, toto se vola a provadi se ona fce
			fileSystemWatcher.Changed += delegate (Object sender, FileSystemEventArgs args)
			{
				// Raised on a FileSystemWatcher thread, not the UI thread.
				OnConfigChanged?.Invoke(sender, args);
			};
            //zapnuti volani event
            fileSystemWatcher.EnableRaisingEvents = true;
			//nastaveni pozice jde
			IsWatches = true;
		}
		
		/// <summary>
		/// Prestani sledovat soubor
		/// </summary>
		public void StopWatches()
		{
			//nema smysl se nic delat, kdyz neexistuje
			if(String.IsNullOrEmpty(WatchesFile))
			{
				// WatchesFile is set only after the file was found, so this return covers the case
				// where watching never started.
				return;
			}
			//vypnuti pozice
			IsWatches = false;
			//vypnuti events
			fileSystemWatcher.EnableRaisingEvents = false;
        }

        #region IDisposable
        /// <summary>
        /// Implementation of IDisposable
        /// </summary>
        public void Dispose()
        {
            if (fileSystemWatcher != null)
            {
                fileSystemWatcher.Dispose();
            }
            // Forces a full garbage collection on every Dispose.
            GC.Collect();
        }
        #endregion
    }

}
