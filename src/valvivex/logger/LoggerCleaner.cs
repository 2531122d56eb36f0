using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace valvivex.logger
{
    /// <summary>
    /// Trida pro komprimovani logu a ukladani do zip a promazani logu dle doby ulozeni a velikosti
    /// </summary>
    [ComVisible(false)]
    internal class LoggerCleaner : IDisposable
    {
        /// <summary>
        /// Handle of the last compression started by CompressAndCleanLog.
        /// </summary>
        private IAsyncResult asynchResultCompress
        {
            get; set;
        }

        private IAsyncResult asynchResultFind
        {
            get; set;
        }

        /// <summary>
        /// Holds whichever delegate ran last; ReceiveResult waits on that one's run.
        /// </summary>
        private object callback
        {
            get; set;
        }
        private delegate void CompressLogCallback(String filename, LoggerStream stream, Boolean compressCurrentFile = true);
        private delegate void FindOldLogsCallback();

        /// <summary>
        /// Komprimace logu + vymazani starych logu
        /// </summary>
        public void CompressAndCleanLog(LoggerStream logStream, String logFile, Boolean compressCurrentFile = true)
        {
            // The age, count and size cleanup inside CompressAndClean runs without compression
            // too, so the run starts when any of them is set.
            if (LoggerSettings.Settings.CompressLog || LoggerSettings.Settings.LogDeleteAfterDay > 0
                || LoggerSettings.Settings.CountConfigPerDay > 0 || LoggerSettings.Settings.SizeMbLogsPerDay > 0
                || LoggerSettings.Settings.SizeMbAllLogs > 0)
            {
                CompressLogCallback compressLogCallback = new CompressLogCallback(CompressAndClean);
                callback = compressLogCallback;

                // Runs CompressAndClean on a thread-pool thread through delegate BeginInvoke; the
                // caller does not wait unless it calls ReceiveResult.
                asynchResultCompress = compressLogCallback.BeginInvoke(logFile, logStream, compressCurrentFile, null, null);
            }
        }

        /// <summary>
        /// Vyhledani a komprimace logu z doby, kde doslo k chybe aplikace
        /// </summary>
        public void FindAndCompressOldLog()
        {
            if (LoggerSettings.Settings.CompressLog)
            {
                FindOldLogsCallback findOldLogsCallback = new FindOldLogsCallback(FindAndCompressOldLogs);
                callback = findOldLogsCallback;

                asynchResultFind = findOldLogsCallback.BeginInvoke(null, null);

            }
        }

        /// <summary>
        /// V metodě najde aktuální log soubor uživatele s vyplněnou cestou a převede starý log do .zip souboru
        /// </summary>
        private static void FindAndCompressOldLogs()
        {
            if (string.IsNullOrEmpty(LoggerSettings.Settings.PathLog))
            {
                return;
            }

            // Log names start with the assembly name with dots turned to underscores, so "a.b"
            // gives the prefix "a_b".
            var fileLog = string.Format("{0}.log", Assembly.GetExecutingAssembly().GetName().Name.Replace('.', '_'));

            //pokud je posledni den, kdy se mela komprimace provest, tak se sem posune nebo to znovu zkkontroluje, pokud je potreba
            for (int i = 1; i <= LoggerSettings.Settings.LogDeleteAfterDay; i++)
            {
                //najde vsechny logy pro aktualni uzivatele - projekt
                string fileMask = String.Format("{0}_{1}*", Path.GetFileNameWithoutExtension(fileLog), DateTime.Today.AddDays(-i).ToString("yyyyMMdd"));
                // Only days 1 through LogDeleteAfterDay before today are searched; today's log is
                // never touched here, and with LogDeleteAfterDay of 0 or less the loop does not
                // run.
                foreach (String fileName in Directory.GetFiles(LoggerSettings.Settings.PathLog, fileMask + ".log"))
                {
                    //najdu aktualni soubor pro archive
                    string baseName = Path.GetFileNameWithoutExtension(fileLog); //log_datum_index_partial.zip
                    string mask = String.Format("{0}_{1}", baseName, DateTime.Today.AddDays(-i).ToString("yyyyMMdd"));
                    string fileLogName = mask.Replace("*", "");

                    string fileZip = Path.GetDirectoryName(fileName);
                    //najdu spravny index pro archiv .zip
                    fileLogName = string.Format("{0}\\{1}_{2}.zip", fileZip, fileLogName, LoggerSettings.Settings.CurrentFile(fileZip + "\\" + fileLogName, mask, ".zip"), i);
                    //provedu komprimaci souboru
                    CompressLog(fileName, fileLogName);

                }
            }
        }

        /// <summary>
        /// Funkce ktera reprezentuje cinnost pro ukladani do logu, komprimaci a smazani starych logu
        /// Cinnosti jsou u sebe proto, aby se tato cinnost mohla spoustet asynchronne v pozadi
        /// </summary>
        private static void CompressAndClean(String filename, LoggerStream loggerStream, Boolean compressCurrentFile = true)
        {
            //CompressAll - po 00:00 nebo pri uvolneni al loggeru
            if (LoggerSettings.Settings.CompressLog)
            {
                // Only the file passed in is zipped; the cleanup steps below run even when
                // compressCurrentFile is false.
                if (compressCurrentFile)
                {
                    //pozadavek na aktualne pouzity log

                    string fileLogName = loggerStream.FileLogMask.Replace("*", "");

                    string fileZip = Path.GetDirectoryName(filename);
                    // The zip sits beside the log, named after the stream's mask without wildcards
                    // plus the index from CurrentFile; the trailing 0 is not used by the format.
                    fileLogName = string.Format("{0}\\{1}_{2}.zip", fileZip, fileLogName, LoggerSettings.Settings.CurrentFile(fileZip + "\\" + fileLogName, loggerStream.FileLogMask, ".zip"), 0);

                    CompressLog(filename, fileLogName);
                }
                //smazání .log nebo .zip podle maxima dnů
            }
            // The cleanups run in this order: by age, by daily count, by daily size, by total
            // size. Each one searches the folder again, so it sees only what the earlier ones
            // left.
            if (LoggerSettings.Settings.LogDeleteAfterDay > 0)
            {
                ClearByLongTime(loggerStream);
            }
            //smazání souborů podle maximálního počtu a velikosti denně
            if (LoggerSettings.Settings.CountConfigPerDay > 0)
            {
                ClearByDailyCount(loggerStream);
            }
            //smazání souborů .log dle velikosti logu
            if (LoggerSettings.Settings.SizeMbLogsPerDay > 0)
            {
                ClearByDailySize(loggerStream);
            }
            //Smazaní .zip nebo .log dle celkové velikosti
            if (LoggerSettings.Settings.SizeMbAllLogs > 0)
            {
                ClearByAllSize(loggerStream);
            }
        }

        /// <summary>
        /// Metoda pro komprimaci .log souboru do .zip souboru
        /// </summary>
        private static void CompressLog(string fileLog, string fileZip)
        {
            ZipArchive archive;
            // An existing zip is opened for update so that several logs from the same day are
            // added to one archive.
            if (!File.Exists(fileZip))
            {
                archive = ZipFile.Open(fileZip, ZipArchiveMode.Create);
            }
            else
            {
                archive = ZipFile.Open(fileZip, ZipArchiveMode.Update);
            }

            try
            {
                archive.CreateEntryFromFile(fileLog, Path.GetFileName(fileLog), CompressionLevel.Optimal);
                // The log is deleted only after its entry was written; if writing fails, the .log
                // stays and is tried again later.
                File.Delete(fileLog);
                Logger.Info(String.Format("Smazání logu '{0}' po jeho archivaci {1}.", Path.GetFileName(fileLog), fileZip));
            }
            catch (IOException)
            {
                //neni potreba nic loggovat, protoze se to zkusi zpracovat znovu dalsi den, ale v log...NonCompress jsou puvodni  txt, ktere nejsou archivovany a kdyztak je potreba je smazat
                return;
            }
            catch (Exception ex)
            {
                // The second argument is false in this call; Logger.Exception is not shown here.
                Logger.Exception(ex, false);
            }
            finally
            {
                // Runs on every path, including the early return after an IOException.
                archive.Dispose();
            }
        }

        /// <summary>
        /// Metoda pokusí se smazat starší log soubory podle nastavení v cfg souboru LogDeleteAfter
        /// </summary>
        /// <param name="loggerStream">Stream pro aktuální procesy</param>
        private static void ClearByLongTime(LoggerStream loggerStream)
        {
            //Pokud je mensi smazani, tak se to neresi
            if (LoggerSettings.Settings.LogDeleteAfterDay < 1)
                return;

            //analýza .zip souborů
            Dictionary<DateTime, string> sortedFile = SortFilesDescMany(loggerStream, loggerStream.FileLogBase + "_*", ".log", ".zip");

            // Files are keyed by last-write time, so two files with exactly the same time keep
            // only the first one found.
            var result = sortedFile?.OrderByDescending(key => key.Key);

            if (result != null)
                foreach (var entry in result)
                {
                    DateTime datTime = File.GetLastWriteTime(entry.Value);
                    // Keeps files written within the last LogDeleteAfterDay days. With 7 on the
                    // 10th, a file is deleted when its date is before the 3rd.
                    if (datTime.Date < DateTime.Today.Add(-TimeSpan.FromDays(LoggerSettings.Settings.LogDeleteAfterDay)))
                    {
                        File.Delete(entry.Value);
                        Logger.Info("CleanOldFiles.ClearByLongTime " + entry.Value);
                    }
                }
        }

        /// <summary>
        /// Metoda pokusí se smazat starší log soubory podle nastavení v cfg souboru CountConfigPerDay 
        /// </summary>
        /// <param name="loggerStream">Stream pro aktuální procesy</param>
        private static void ClearByDailyCount(LoggerStream loggerStream)
        {
            //Pokud je mensi smazani, tak se to neresi
            if (LoggerSettings.Settings.CountConfigPerDay < 1)
                return;

            //analýza .zip souborů
            Dictionary<DateTime, string> sortedFile = SortFilesDescMany(loggerStream, loggerStream.FileLogMask, ".log", ".zip");

            var result = sortedFile?.OrderByDescending(key => key.Key);

            int counter = 0;
            if (result != null)
                foreach (var entry in result)
                {
                    counter++;
                    // Newest first: with CountConfigPerDay of 3, the fourth newest file and every
                    // older one are deleted.
                    if (counter > LoggerSettings.Settings.CountConfigPerDay)
                    {
                        File.Delete(entry.Value);
                        Logger.Info("CleanOldFiles.ClearByDailyCount " + entry.Value);
                    }
                }

        }

        /// <summary>
        /// Metoda pokusí se smazat starší log soubory podle nastavení v cfg souboru SizeMbAllLogs 
        /// </summary>
        /// <param name="loggerStream">Stream pro aktuální procesy</param>
        private static void ClearByAllSize(LoggerStream loggerStream)
        {
            //Pokud je mensi smazani, tak se to neresi
            if (LoggerSettings.Settings.SizeMbAllLogs < 1)
                return;

            //analýza .zip souborů
            Dictionary<DateTime, string> sortedFile = SortFilesDescMany(loggerStream, loggerStream.FileLogBase + "_*", ".log", ".zip");

            var result = sortedFile?.OrderByDescending(key => key.Key);

            long sizeFile = 0;
            if (result != null)

                foreach (var entry in result)
                {
                    sizeFile = sizeFile + new FileInfo(entry.Value).Length;
                    // The running total starts at the newest file, so older files are deleted once
                    // the sum passes the limit. With a limit of 10 MB and files of 4, 4 and 4 MB,
                    // the third one is deleted.
                    if (sizeFile > LoggerSettings.Settings.SizeMbAllLogs * 1024 * 1024)
                    {
                        File.Delete(entry.Value);
                        Logger.Info("CleanOldFiles.ClearByAllSize " + entry.Value);
                    }
                }
        }

        /// <summary>
        /// Metoda pokusí se smazat starší log soubory podle nastavení v cfg souboru SizeMbLogsPerDay 
        /// </summary>
        /// <param name="loggerStream">Stream pro aktuální procesy</param>
        private static void ClearByDailySize(LoggerStream loggerStream)
        {
            //Pokud je mensi smazani, tak se to neresi
            if (LoggerSettings.Settings.SizeMbLogsPerDay < 1)
                return;

            long sizeFile = 0;

            //analýza .zip souborů
            Dictionary<DateTime, string> sortedFile = SortFilesDescMany(loggerStream, loggerStream.FileLogMask, ".log", ".zip");

            var result = sortedFile?.OrderByDescending(key => key.Key);

            if (result != null)

                foreach (var entry in result)
                {
                    sizeFile = sizeFile + new FileInfo(entry.Value).Length;
                    // Same newest-first running total as ClearByAllSize, but only over files that
                    // match the current stream mask.
                    if (sizeFile > LoggerSettings.Settings.SizeMbLogsPerDay * 1024 * 1024)
                    {
                        File.Delete(entry.Value);
                        Logger.Info("CleanOldFiles.ClearByDailySize " + entry.Value);
                    }
                }
        }

        /// <summary>
        /// Returns null when nothing matches, and an empty dictionary when the stream has no path;
        /// callers use ?. and a null check for that.
        /// </summary>
        private static Dictionary<DateTime, String> SortFilesDescMany(LoggerStream loggerStream, string fileMask, params string[] extension)
        {
            Dictionary<DateTime, String> dictFile = new Dictionary<DateTime, string>();

            //soubor existuje
            if (!string.IsNullOrEmpty(loggerStream.FileLogPath))
            {

                string[] files = new string[0];

                //najdu aktualni soubor pro komprimaci 
                foreach (string oneExtend in extension)
                {
                    //pokud koncovka existuje v masce, tak ji tam dopisuju
                    if (Path.GetExtension(fileMask) == oneExtend)
                    {
                        files = files.Concat(Directory.GetFiles(loggerStream.FileLogPath, fileMask)).ToArray();
                    }
                    else
                    {
                        // The matches of every extension in the list are gathered.
                        files = files.Concat(Directory.GetFiles(loggerStream.FileLogPath, fileMask + oneExtend)).ToArray();
                    }
                }

                //pokud nenasel nic, tak koncim
                if (files.Count() == 0)
                {
                    return null;
                }

                foreach (string file in files)
                {
                    DateTime time = File.GetLastWriteTime(file);
                    if (!dictFile.ContainsKey(time))
                    {
                        dictFile.Add(time, file);
                    }
                }
            }
            return dictFile;
        }

        #region IDisposable
        /// <summary>
        /// Implementation of IDisposable
        /// </summary>
        public void Dispose()
        {
            // Only drops references; a background run already started keeps going.
            asynchResultCompress = null;
            asynchResultFind = null;
            callback = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Metoda cekani na odpoved od delegata na ulozeni logu
        /// </summary>
        public Boolean ReceiveResult(int timeout)
        {
            // Waits on the run of the delegate started last; with none started (or after Dispose)
            // there is nothing to wait for.
            IAsyncResult asynchResult = callback is FindOldLogsCallback ? asynchResultFind : asynchResultCompress;
            if (asynchResult == null)
                return true;
            Boolean completed = asynchResult.AsyncWaitHandle.WaitOne(timeout);
            if (completed)
            {
                if (callback is CompressLogCallback)
                {
                    ((CompressLogCallback)callback).EndInvoke(asynchResult);
                    return completed;
                }
                if (callback is FindOldLogsCallback)
                {
                    ((FindOldLogsCallback)callback).EndInvoke(asynchResult);
                    return completed;
                }
                else
                {
                    // Reached only when callback holds some other delegate type; a null callback
                    // fails with NullReferenceException before this message is built.
                    throw new InvalidOperationException(string.Format("[{0}]|Neocekavany typ callbacku {1}", LoggerSettings.Settings.modulename, callback.GetType().ToString()));
                }
            }
            else
            {
                return completed;
            }
        }
        #endregion
    }
}
