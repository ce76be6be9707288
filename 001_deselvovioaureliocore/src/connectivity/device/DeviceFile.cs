/*
 * Watches files for input and writes output for a script-driven device. A background FileThread
 * scans each configured ReadFile entry every poll interval. It lists the matching files, oldest
 * first, and feeds each unseen file to listeners one byte at a time, followed by one end-of-buffer
 * call per file. Output goes the other way: the first sendData byte opens the target file, and
 * onEndBuffer closes it. Lock files, semaphore files and temp-file renaming let other programs
 * tell when a file is complete. The lastModifiedTime dictionary is shared by the scan loop and
 * processFile and decides which files are skipped. The current* fields hold the state of one open
 * output file, from openWriteFile until closeWriteFile or releaseWriteFile. A path written as
 * user:password@\\server\... makes the code impersonate that account while it lists or writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using de.selvovio.aurelio.core.script.functions;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.management.events;
using de.selvovio.aurelio.core.management;
using de.selvovio.aurelio.core.logging;
using de.selvovio.aurelio.core.util;
using System.Runtime.InteropServices;
using System.Security.Principal;

using Thread = System.Threading.Thread;
namespace de.selvovio.aurelio.core.connectivity.device
{
    /// <summary>
    /// One instance owns its read entries, at most one WriteFile, one open output stream at a time
    /// and one polling thread; the inherited charset field is the fallback encoding for both
    /// directions.
    /// </summary>
    public class DeviceFile : BaseDevice
    {
        /// <summary>
        /// Modifies the following settings of the file device
        /// <ul>
        ///   <li>after-read: determines what will be done after reading the input file is finished
        ///       <ul>
        ///         <li><b>do-nothing</b>: The input file will remain unchanged and will be processed by subsequent reads, if the
        ///           poll-time allows it</li>
        ///         <li><b>rename</b>: The input file will be renamed after reading. This is default. The next pattern needs to be
        ///           specified. If you have filenames, which contain the current date (eg. invoice_2009-02-02.report.xml), you will
        ///           need to use the 'renameToPattern' attribute (see below)</li>
        ///         <li><b>remove</b>: The input file will be deleted after reading. If renaming or deletion fails, the file will
        ///           not be read ever again except when a restart of ESB Server occurs. This is default.</li>
        ///       </ul>
        ///   </li>
        ///   <li>filename: pattern of the file name(s) to read eg. /dir/subdir/invoice*.xml. The pattern can always be combined
        ///       with the path pattern and might even contain any file() variable of the file device (see below). It's also
        ///       possible to use subdirectories and JavaScript strings or regular expressions</li>
        ///   <li>wait-before-read: optional parameter to define the number of milliseconds the file device should wait before
        ///       starting the reading of the input file</li>
        ///   <li>lock-file-pattern: Optional name for creating a lock file while reading. The lock is removed after reading has been
        ///       finished. The Lock gives garanty, that the file device has finished processing the file.</li>
        ///   <li>semaphore-file-pattern: Optional name for checking availability of a file. The semaphore file has to be created by
        ///       external applications. It's also removed after file processing</li>
        ///   <li>rename-to: Optional name pattern for file after reading. This pattern might again contain any file() variable of the
        ///       file device</li>
        ///   <li>path: Optional file path to specify path independently from the filename</li>
        ///   <li>charset: the character set encoding for char conversion</li>
        /// </ul>
        /// A dynamic variable file() is available on the device to modify the path and file pattern from outside of the configuration
        /// and all other settings can be configured on the <b>&lt;variables&gt;</b> element of this device. The path may not contain
        /// dynamic file names (except date() and system variables).<br>
        ///
        /// Example path and filename pattern for reading files:
        /// &lt;variables&gt;
        ///   &lt;path&gt;${CONFIG_FOLDER}&lt;/path&gt;
        ///   &lt;filename&gt;data/message_${year()}.${month()}.${dayOfMonth()}.xml&lt;/filename&gt;
        /// &lt;variables&gt;<br><br>
        ///
        /// To read the result from a XSLT transformation, i.e. to listen to another device, just configure a read-file:
        /// &lt;variables&gt;
        ///   &lt;path&gt;xout&lt;/path&gt;
        ///   &lt;filename&gt;*.xml&lt;/filename&gt;
        /// &lt;variables&gt;
        ///
        ///
        /// The hierarchy of all settings for the file device is independent of the traditional configuration and absolutely feasable for
        /// socket and file devices:
        /// <ul>
        ///  <li>The system-wide settings will be replaced by<br> the <b>&lt;variables&gt;</b> element of this device (<u>absolute first priority</u>)</li>
        ///  <li>    The settings above will be replaced by<br> the values referrenced by variable variables in the <b>&lt;variables&gt;</b> element (<u>absolute second priority</u>)</li>
        ///  <li>    The variable variables in the <b>&lt;variables&gt;</b> element will be replaced by<br> the values of the configuration link in xml (<u>seond priority</u>)</li>
        ///  <li>Finally, the read and write-file elements in the configuration link element will provide the default values (<u>third priority</u>)</li>
        /// </ul>
        /// The priority regarding the definition might look confusing (because it's different from linking elements), but configuring them from
        /// outside (if necessary) promises real independency.
        /// </summary>
        private static int fileDeviceNo = 1;
        /// <summary>
        /// Shared by every instance and by the nested FileThread, whose log lines are told apart by
        /// the per-instance id prefix and the senderid MDC value.
        /// </summary>
        private static log4net.ILog logger = log4net.LogManager.GetLogger("de.selvovio.aurelio.core.connectivity.device.DeviceFile.class");
        private WriteFile writeFile;
        private FileStream currentOutputStream = null;
        private List<ReadFile> filesToRead = new List<ReadFile>();
        /// <summary>
        /// Maps a file's full path to the last write time recorded for it; a file whose current
        /// write time is not later than its entry is skipped by the scan. Entries are added only
        /// for successful DO_NOTHING reads without a semaphore, and when deleting or renaming fails
        /// after a read, so such files wait until they are modified again.
        /// </summary>
        private IDictionary<String, DateTime> lastModifiedTime = new Dictionary<string, DateTime>();
        /// <summary>
        /// Milliseconds the scan thread sleeps after each full pass over all read entries;
        /// setPollTime keeps the default of 5000 when given zero or a negative value.
        /// </summary>
        private long pollTime = 5000;
        /// <summary>
        /// Created anew by every startDevice call and dropped by stopDevice; stopDevice needs a
        /// preceding start, since it calls through this field.
        /// </summary>
        protected FileThread fileThread = null;

        /// <summary>
        /// Per-instance label "file(N)" used only as a log prefix; getID returns the fixed "file()"
        /// for every instance instead.
        /// </summary>
        private String id;
        /// <summary>
        /// Device-wide directory used by getActualFileName when a read or write entry has no path
        /// of its own.
        /// </summary>
        private String filePathPattern;
        /// <summary>
        /// Lock file of the currently open output; set by openWriteFile and set back to null by
        /// deleteLockFile, so deleting it twice is harmless.
        /// </summary>
        private FileInfo currentLockFile = null;

        /// <summary>
        /// Final target of the open output; in TEMP mode the bytes go to currentTempFile and are
        /// renamed to this name when the file is closed.
        /// </summary>
        private FileInfo currentWriteFile = null;
        private FileInfo currentTempFile = null;
        /// <summary>
        /// Impersonation that is active while the output file is open; it is ended by
        /// releaseWriteFile on close, on a write error or on a lock failure.
        /// </summary>
        private DeviceFileCredentials currentDeviceFileCredentials;

        /// <summary>
        /// Looks only at the first read entry: with entries A (no charset) and B (UTF-8) this
        /// returns the device charset, not UTF-8.
        /// </summary>
        public override Encoding getReadCharset()
        {
            if (filesToRead.Count == 0 || filesToRead[0].getCharset() == null) {
                return charset;
            } else {
                return filesToRead[0].getCharset();
            }
        }

        /// <summary>
        /// Falls back to the inherited device charset when there is no write entry or it names no
        /// charset.
        /// </summary>
        public override Encoding getWriteCharset()
        {
            if (writeFile == null || writeFile.getCharset() == null) {
                return charset;
            } else {
                return writeFile.getCharset();
            }
        }

        /// <summary>
        /// The lock on the type object makes each read-and-increment atomic, so devices built on
        /// different threads get distinct numbers 1, 2, 3 and so on.
        /// </summary>
        private static int getFileDeviceNo()
        {
            lock (typeof(DeviceFile)) {
                return fileDeviceNo++;
            }
        }

        /// <summary>
        /// The &lt;read-file&gt; element describes a file that should be monitored and then read when found.
        /// </summary>
        public class ReadFile
        {
            /// <summary>
            /// Decides what processFile does with the input after a successful read; a ReadFile
            /// built with the empty constructor starts at DO_NOTHING, the enum's zero value.
            /// </summary>
            private AfterRead afterRead;
            /// <summary>
            /// Milliseconds the scan thread sleeps before each file it has not seen, so the wait is
            /// paid again on every poll for files that keep failing their lock or semaphore check.
            /// </summary>
            private int waitBeforeRead;
            private String filenamePattern;
            private String lockFilenamePattern;
            private String semaphoreFilenamePattern;
            private String renameToPattern;
            private Encoding charset;
            /// <summary>
            /// When null, getActualFileName uses the device-wide path instead; none of the
            /// constructors sets it.
            /// </summary>
            private String filePathPattern;
            /// <summary>
            /// Script expressions run in the device scope by runExpression; before-read runs once
            /// the lock and semaphore checks pass, after-read runs in processFile's finally block.
            /// </summary>
            private Value afterReadExpression;
            private Value beforeReadExpression;

            /// <summary>
            /// A null or empty charset name leaves charset null, so getReadCharset falls back to
            /// the device charset; an unknown name makes Encoding.GetEncoding throw an
            /// ArgumentException, so construction fails.
            /// </summary>
            public ReadFile(AfterRead afterRead, String filenamePattern, String lockFilenamePattern, String semaphoreFilenamePattern, String charsetName, String renameToPattern, int waitBeforeRead)
            {
                this.afterRead = afterRead;
                this.waitBeforeRead = waitBeforeRead;
                this.filenamePattern = filenamePattern;
                this.lockFilenamePattern = lockFilenamePattern;
                this.semaphoreFilenamePattern = semaphoreFilenamePattern;
                this.renameToPattern = renameToPattern;

                if (charsetName != null && !charsetName.Equals(""))
                {
                    charset = Encoding.GetEncoding(charsetName);
                }
            }

            public AfterRead getAfterRead()
            {
                return afterRead;
            }

            public int getWaitBeforeRead()
            {
                return waitBeforeRead;
            }

            public String getLockFilenamePattern()
            {
                return lockFilenamePattern;
            }

            public String getSemaphoreFilenamePattern()
            {
                return semaphoreFilenamePattern;
            }

            /// <summary>
            /// After processing is finished, the input file should then be renamed.
            /// </summary>
            public String getRenameTo()
            {
                return renameToPattern;
            }

            /// <summary>
            /// indicates whether a semaphore file needs to be created before processing
            /// </summary>
            public bool useSemaphoreFile()
            {
                // A null or empty pattern turns the semaphore check off; the same rule applies to
                // lock files in useLockFile.
                return semaphoreFilenamePattern != null && !semaphoreFilenamePattern.Equals("");
            }

            /// <summary>
            /// indicates whether a lock file needs to be created
            /// </summary>
            public bool useLockFile()
            {
                return lockFilenamePattern != null && !lockFilenamePattern.Equals("");
            }

            /// <summary>
            /// Leaves every field at its default: no patterns, no charset, no expressions, zero
            /// wait and DO_NOTHING.
            /// </summary>
            public ReadFile()
            {
            }

            public String getFilenamePattern()
            {
                return filenamePattern;
            }

            public void setFilenamePattern(String filenamePattern)
            {
                this.filenamePattern = filenamePattern;
            }

            public String getRenameToPattern()
            {
                return renameToPattern;
            }

            public void setRenameToPattern(String renameToPattern)
            {
                this.renameToPattern = renameToPattern;
            }

            public void setAfterRead(AfterRead afterRead)
            {
                this.afterRead = afterRead;
            }

            public void setWaitBeforeRead(int waitBeforeRead)
            {
                this.waitBeforeRead = waitBeforeRead;
            }

            public void setLockFilenamePattern(String lockFilenamePattern)
            {
                this.lockFilenamePattern = lockFilenamePattern;
            }

            public void setSemaphoreFilenamePattern(String semaphoreFilenamePattern)
            {
                this.semaphoreFilenamePattern = semaphoreFilenamePattern;
            }

            public void setCharset(Encoding charset)
            {
                this.charset = charset;
            }

            public Encoding getCharset()
            {
                return charset;
            }

            public String getFilePathPattern()
            {
                return filePathPattern;
            }

            public void setFilePathPattern(String filePathPattern)
            {
                this.filePathPattern = filePathPattern;
            }

            public Value getAfterReadExpression()
            {
                return afterReadExpression;
            }

            public void setAfterReadExpression(Value afterReadExpression)
            {
                this.afterReadExpression = afterReadExpression;
            }

            public Value getBeforeReadExpression()
            {
                return beforeReadExpression;
            }

            public void setBeforeReadExpression(Value beforeReadExpression)
            {
                this.beforeReadExpression = beforeReadExpression;
            }

            /// <summary>
            /// The properties below only forward to the Java-style getters and setters, so either
            /// form reads and writes the same fields.
            /// </summary>
            public AfterRead AfterRead
            {
                get { return getAfterRead(); }
                set { setAfterRead(value); }
            }

            public Value AfterReadExpression
            {
                get { return getAfterReadExpression(); }
                set { setAfterReadExpression(value); }
            }

            public Value BeforeReadExpression
            {
                get { return getBeforeReadExpression(); }
                set { setBeforeReadExpression(value); }
            }

            public Encoding Charset
            {
                get { return getCharset(); }
                set { setCharset(value); }
            }

            public String FilePathPattern
            {
                get { return getFilePathPattern(); }
                set { setFilePathPattern(value); }
            }

            public String FilenamePattern
            {
                get { return getFilenamePattern(); }
                set { setFilenamePattern(value); }
            }

            public String LockFilenamePattern
            {
                get { return getLockFilenamePattern(); }
                set { setLockFilenamePattern(value); }
            }

            /// <summary>
            /// Read-only view of the same field that RenameToPattern reads and writes.
            /// </summary>
            public String RenameTo
            {
                get { return getRenameTo(); }
            }

            public String RenameToPattern
            {
                get { return getRenameToPattern(); }
                set { setRenameToPattern(value); }
            }

            public String SemaphoreFilenamePattern
            {
                get { return getSemaphoreFilenamePattern(); }
                set { setSemaphoreFilenamePattern(value); }
            }

            public int WaitBeforeRead
            {
                get { return getWaitBeforeRead(); }
                set { setWaitBeforeRead(value); }
            }
        }

        /// <summary>
        /// The &lt;write-file&gt; element can be used to modify the behaviour of the file device when writing data to file
        /// </summary>
        public class WriteFile
        {
            private String filename;
            private String lockFilenamePattern;
            private String semaphoreFilenamePattern;
            /// <summary>
            /// Pattern applied to the target name to get the temporary file used in TEMP mode;
            /// closeWriteFile renames that file to the target once writing has finished.
            /// </summary>
            private String tempFilenamePattern;
            private Encoding charset;
            private String filePathPattern;
            private Value afterWriteExpression;
            private Value beforeWriteExpression;
            /// <summary>
            /// APPEND unless changed; the field initializer applies to both constructors, and the
            /// full constructor then replaces it.
            /// </summary>
            private WriteMode writemode = WriteMode.APPEND;

            public WriteFile()
            {
                // do nothing
            }

            /// <summary>
            /// The charset follows the ReadFile rule: null or empty keeps it null, and an unknown
            /// name throws from Encoding.GetEncoding.
            /// </summary>
            public WriteFile(String filename, String lockFilename, String semaphoreFilename, WriteMode writemode,
                                    String tempFilename, String charSetName)
            {
                this.filename = filename;
                this.lockFilenamePattern = lockFilename;
                this.semaphoreFilenamePattern = semaphoreFilename;
                this.writemode = writemode;
                this.tempFilenamePattern = tempFilename;

                if (charSetName != null && !charSetName.Equals(""))
                {
                    charset = Encoding.GetEncoding(charSetName);
                }
            }

            public String getTempFilenamePattern()
            {
                return tempFilenamePattern;
            }

            public void setTempFilenamePattern(String tempFilenamePattern)
            {
                this.tempFilenamePattern = tempFilenamePattern;
            }

            public String getFilename()
            {
                return filename;
            }

            public void setFilename(String filename)
            {
                this.filename = filename;
            }

            public String getLockFilenamePattern()
            {
                return lockFilenamePattern;
            }

            public void setLockFilename(String lockFilename)
            {
                this.lockFilenamePattern = lockFilename;
            }

            public String getSemaphoreFilenamePattern()
            {
                return semaphoreFilenamePattern;
            }

            public void setSemaphoreFilenamePattern(String semaphoreFilename)
            {
                this.semaphoreFilenamePattern = semaphoreFilename;
            }

            public WriteMode getWritemode()
            {
                return writemode;
            }

            public void setWritemode(WriteMode writemode)
            {
                this.writemode = writemode;
            }

            /// <summary>
            /// indicates whether a lock file needs to be created
            /// </summary>
            public bool useLockFile()
            {
                return lockFilenamePattern != null && !lockFilenamePattern.Equals("");
            }

            /// <summary>
            /// indicates whether a semaphore file needs to be created
            /// </summary>
            public bool useSemaphoreFile()
            {
                return semaphoreFilenamePattern != null && !semaphoreFilenamePattern.Equals("");
            }

            public Encoding getCharset()
            {
                return charset;
            }

            public void setCharset(Encoding charset)
            {
                this.charset = charset;
            }

            public String getFilePathPattern()
            {
                return filePathPattern;
            }

            public void setFilePathPattern(String filePathPattern)
            {
                this.filePathPattern = filePathPattern;
            }

            public Value getAfterWriteExpression()
            {
                return afterWriteExpression;
            }

            public void setAfterWriteExpression(Value afterWriteExpression)
            {
                this.afterWriteExpression = afterWriteExpression;
            }

            public Value getBeforeWriteExpression()
            {
                return beforeWriteExpression;
            }

            public void setBeforeWriteExpression(Value beforeWriteExpression)
            {
                this.beforeWriteExpression = beforeWriteExpression;
            }

            public Value AfterWriteExpression
            {
                get { return getAfterWriteExpression(); }
                set { setAfterWriteExpression(value); }
            }

            public Value BeforeWriteExpression
            {
                get { return getBeforeWriteExpression(); }
                set { setBeforeWriteExpression(value); }
            }

            public Encoding Charset
            {
                get { return getCharset(); }
                set { setCharset(value); }
            }

            public String FilePathPattern
            {
                get { return getFilePathPattern(); }
                set { setFilePathPattern(value); }
            }

            public String Filename
            {
                get { return getFilename(); }
                set { setFilename(value); }
            }

            /// <summary>
            /// Write-only counterpart of LockFilenamePattern; both act on the same
            /// lockFilenamePattern field.
            /// </summary>
            public String LockFilename
            {
                set { setLockFilename(value); }
            }

            public String LockFilenamePattern
            {
                get { return getLockFilenamePattern(); }
            }

            public String SemaphoreFilenamePattern
            {
                get { return getSemaphoreFilenamePattern(); }
                set { setSemaphoreFilenamePattern(value); }
            }

            public String TempFilenamePattern
            {
                get { return getTempFilenamePattern(); }
                set { setTempFilenamePattern(value); }
            }

            public WriteMode Writemode
            {
                get { return getWritemode(); }
                set { setWritemode(value); }
            }
        }


        /// <summary>
        /// FileNameComparator, order by last write time, then by filename
        /// </summary>
        [Serializable()]
        public class FileNameComparator : IComparer<FileInfo>
        {
            private const long serialVersionUID = 1L;

            /// <summary>
            /// Orders files by LastWriteTime, oldest first, so files are handed on in the order
            /// they were written; only when two times are equal does it compare full paths with
            /// StringUtil.compareNatural.
            /// </summary>
            public int Compare(FileInfo file1, FileInfo file2)
            {
                DateTime time1;
                DateTime time2;

                time1 = file1.LastWriteTime;
                time2 = file2.LastWriteTime;

                if (time1 < time2)
                {
                    return -1;
                }
                if (time1 > time2)
                {
                    return 1;
                }

                return StringUtil.compareNatural( file1.FullName, file2.FullName );
            }
        }

        /// <summary>
        /// DO_NOTHING is the zero value, so it is the default for an uninitialised AfterRead field.
        /// </summary>
        public enum AfterRead { DO_NOTHING, RENAME, REMOVE };
        /// <summary>
        /// OVERWRITE opens the target with FileMode.Create (truncating it), APPEND with
        /// FileMode.Append, and TEMP writes a temp file with FileMode.Create that is renamed on
        /// close.
        /// </summary>
        public enum WriteMode { OVERWRITE, APPEND, TEMP };

        /// <summary>
        /// Takes the next number from the shared counter, so the first device logs as "file(1)".
        /// </summary>
        public DeviceFile()
        {
            this.id = "file(" + getFileDeviceNo() + ")";
        }

        /// <summary>
        /// Try to process all possible matches for settings, if anything goes wrong, the file will not be removed.
        /// </summary>
        protected bool processFile(ReadFile readFile, FileInfo file)
        {
            // Result is true only when the whole file has been read and passed to listeners; the
            // scan loop uses it to decide whether to record the file's time, and the finally block
            // uses it for cleanup.
            bool result = false;
            FileInfo lockFile = null;
            FileInfo semFile = null;
            String actualSemFilename;
            String actualLockFilename;
            String newFileName;
            FileStream input;
            int b;
            long charsRead = 0;
            try
            {

                // first check for semaphor file. if there is no semaphore file, processFile fails immediately.
                if (readFile.useSemaphoreFile())
                {
                    // The semaphore name comes from renaming the input's full path with the
                    // semaphore pattern, then resolving it against the entry path and script
                    // variables.
                    actualSemFilename = getActualFileName(readFile.getFilePathPattern(), WildcardService.rename(file.FullName, readFile.getSemaphoreFilenamePattern()));

                    // With no semaphore present, nothing is read or deleted and the time is not
                    // recorded, so the file is checked again on the next poll.
                    if (!FileUtil.exists(actualSemFilename))
                    {
                        // The finally block still runs on this return; with result false it only
                        // runs the after-read expression.
                        return false;
                    }
                    else
                    {
                        // delete it after processing has finished, this is not mandatory but convenient
                        semFile = new FileInfo(actualSemFilename);
                    }
                }

                if (readFile.useLockFile())
                {
                    // The lock name is built from the input path in the same way as the semaphore
                    // name.
                    actualLockFilename = getActualFileName(readFile.getFilePathPattern(), WildcardService.rename(file.FullName, readFile.getLockFilenamePattern()));

                    // If the lock cannot be created, the file is left untouched and retried on the
                    // next poll, since the scan loop records nothing for a false result.
                    if (!FileUtil.createNew(actualLockFilename, true))
                    {
                        logger.Error(new LocalizedErrorMessage("AU-DF-E007", "Cannot create lock file {0}. File {1} could not be processed", actualLockFilename, file.FullName));
                        return false;
                    }
                    else if (logger.IsDebugEnabled)
                    {
                        logger.Debug("Created lock file " + actualLockFilename);
                    }

                    lockFile = new FileInfo(actualLockFilename);
                }

                // read
                runExpression(readFile.getBeforeReadExpression(), "before-read");
                // FileShare.ReadWrite lets other processes keep the file open, even for writing,
                // while it is read here.
                input = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                logger.Info("Processing file " + file.FullName);
                charsRead = 0;
                // Each byte is handed to listeners separately and logged at Info level; charsRead
                // counts bytes, not decoded characters.
                while ((b = input.ReadByte()) > -1)
                {
                    charsRead++;
                    callListenersOnReceiveData((Byte)b);
                    logger.Info(InlineLogMessage.create(id + " RECV:", Chars.ToString(b)));
                }
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("Read " + charsRead + " bytes from file " + file.FullName);
                }
                input.Close();

                // One end-of-buffer call per input file, so listeners treat each file as one
                // complete message.
                callListenersOnEndBuffer();

                result = true;
            }
            catch (IOException e)
            {
                result = false;
                logger.Error(new LocalizedErrorMessage("AU-DF-E008", "Error reading file {0}: {1}", file.FullName, e));
            }
            finally
            {
                // The lock is removed whether the read succeeded or not, so a failed read does not
                // block later attempts.
                if (lockFile != null)
                {
                    if (FileUtil.delete(lockFile.FullName))
                    {
                        logger.Debug("Deleting Lock file " + lockFile.FullName);
                    }
                    else
                    {
                        logger.Error(new LocalizedErrorMessage("AU-DF-E009", "Could not delete lock-file {0}", lockFile.FullName));
                    }
                }

                // The semaphore is kept after a failed read, so the next poll still finds it and
                // tries again.
                if (result && semFile != null)
                {
                    if (FileUtil.delete(semFile.FullName))
                    {
                        logger.Debug("Deleted semaphore file " + semFile.FullName + " after processing");
                    }
                    else
                    {
                        logger.Debug("Could not delete semaphore file " + semFile.FullName + " after processing");
                    }
                }

                // Cleanup of the input itself happens only after a successful read; DO_NOTHING
                // leaves it to the scan loop's timestamp record.
                if (result && readFile.getAfterRead() == AfterRead.REMOVE)
                {
                    if (FileUtil.delete(file.FullName))
                    {
                        logger.Debug("Deleted file " + file.FullName + " after processing");
                    }
                    else
                    {
                        // Recording the time makes isAlreadyProcessed skip this undeletable file
                        // until its write time changes; the record is kept only in memory.
                        lastModifiedTime[file.FullName] = file.LastWriteTime;
                        logger.Error(new LocalizedErrorMessage("AU-DF-E011", "Could not delete file {0} after processing",
                                    file.FullName));
                    }
                }
                else if (result && readFile.getAfterRead() == AfterRead.RENAME)
                {
                    // Target name: the input's full path renamed with the rename-to pattern, then
                    // resolved against the entry path and script variables; missing directories
                    // are created first.
                    newFileName = getActualFileName(readFile.getFilePathPattern(), WildcardService.rename(file.FullName, readFile.getRenameTo()));
                    FileUtil.createDirectoriesIfNecessary(newFileName);
                    if (FileUtil.rename(file.FullName, newFileName))
                    {
                        logger.Debug("Renamed file " + file.FullName + " to " + newFileName + " after processing");
                    }
                    else
                    {
                        logger.Error(new LocalizedErrorMessage("AU-DF-E002", "Could not rename {0} to {1} after reading",
                                file.FullName, newFileName));
                        // As with a failed delete, the recorded time stops the file from being
                        // read again every poll while it stays unchanged.
                        lastModifiedTime[file.FullName] = file.LastWriteTime;
                    }
                }
                // Inside finally, so after-read runs on every exit, including the early returns
                // for a missing semaphore or a failed lock.
                runExpression(readFile.getAfterReadExpression(), "after-read");
            }

            return result;
        }

        /// <summary>
        /// Evaluates a configured before/after expression in the device scope for its side effects;
        /// a null expression is skipped, a ValueInvalid result is logged as an error and any other
        /// non-null result is logged at debug level.
        /// </summary>
        private void runExpression(Value expr, String description)
        {
            if (expr == null)
            {
                return;
            }
            Value val = expr.evaluate(getScope(), null);
            if (val != null && val is ValueInvalid)
            {
                logger.Error(new LocalizedErrorMessage("AU-DT-E011", "error while evaluating " + description + "-expr: {0}", (ValueInvalid)val));
            }
            else if (val != null)
            {
                logger.Debug(description + "-expr evaluated to " + val);
            }
        }

        /// <summary>
        /// A cache will hold an entry with filename and timestamp. If the filename is in the cache and the timestamp has not
        /// changed, it will not be processed. Cache entries will be added after successful processing.
        /// </summary>
        protected bool isAlreadyProcessed(FileInfo file)
        {
            // Decides whether the scan loop may read a file, by comparing its current write time
            // with the one recorded in lastModifiedTime.
            bool alreadyProcessed = false;
            DateTime actualLastModified;
            String key;
            DateTime lastModifiedTimestamp;

            actualLastModified = file.LastWriteTime;
            key = file.FullName;

            // When there is no entry, TryGetValue leaves the default DateTime (MinValue), so a
            // file never seen before always counts as new.
            lastModifiedTime.TryGetValue(key, out lastModifiedTimestamp);
            // Example: recorded 10:00 and file still 10:00 gives true and the file is skipped;
            // after a rewrite at 10:05 it gives false and the file is read again.
            alreadyProcessed = actualLastModified <= lastModifiedTimestamp;
            logger.Debug("We have seen this file before with timestamp " + lastModifiedTimestamp + ". Now it has timestamp " + actualLastModified + " >> alreadProcessed=" + alreadyProcessed);
            logger.Debug("alreadyProcessed returning " + alreadyProcessed + " for file " + file.FullName);
            return alreadyProcessed;
        }

        /// <summary>
        /// Entries are scanned in the order they were added, once per poll.
        /// </summary>
        public void addFileToRead(ReadFile readFile)
        {
            filesToRead.Add(readFile);
        }

        public override String getID()
        {
            return "file()";
        }

        /// <summary>
        /// Opens the output lazily on the first byte after each close. When openWriteFile opens
        /// nothing (no write entry, empty name or lock failure), the byte is dropped without an
        /// error.
        /// </summary>
        public override void sendData(byte c)
        {
            try
            {
                if (currentOutputStream == null)
                {
                    openWriteFile();
                }

                if (currentOutputStream != null)
                {
                    currentOutputStream.WriteByte(c);
                    logger.Info(InlineLogMessage.create(id + " SEND:", Chars.ToString(c)));
                }
            }
            catch (Exception e)
            {
                // On any failure the stream is closed and the lock and impersonation are released
                // before the exception is rethrown, so the next byte starts over with a fresh
                // open.
                logger.Error(new LocalizedErrorMessage("AU-DF-E004", "Error writing to file {0}: {1}", writeFile.getFilename(),
                            e));
                if (currentOutputStream != null)
                {
                    try
                    {
                        currentOutputStream.Close();
                    }
                    catch (IOException)
                    {
                        // the stream is dropped anyway
                    }
                }
                currentOutputStream = null;
                releaseWriteFile();
                throw e;
            }
        }

        /// <summary>
        /// Opens the output in this order: before-write expression, name resolution, optional
        /// login, lock, choice of destination, directory creation, stream. Does nothing when a
        /// stream is already open.
        /// </summary>
        private void openWriteFile()
        {
            if (currentOutputStream == null && writeFile != null && writeFile.getFilename() != null && !writeFile.getFilename().Equals(""))
            {
                runExpression(writeFile.getBeforeWriteExpression(), "before-write");

                bool append = false;


                // The name is resolved again on each open, so variables such as dates in the
                // pattern are read at the time the file is opened.
                String actualFilename = getActualFileName(writeFile.getFilePathPattern(), writeFile.getFilename());

                // When the name carries user:password@ credentials, the out parameter replaces
                // actualFilename with the path without them; every later name, including lock and
                // temp names, is built from that cleaned path.
                currentDeviceFileCredentials = DeviceFileCredentials.LoginIfNeeded(actualFilename, out actualFilename);

                // lock
                if (writeFile.useLockFile())
                {
                    String lockName = getActualFileName(writeFile.getFilePathPattern(),
                            WildcardService.rename(actualFilename, writeFile.getLockFilenamePattern()));
                    currentLockFile = new FileInfo(lockName);
                    // If the lock cannot be created, no stream is opened and the impersonation is
                    // ended at once; sendData then drops the byte that triggered this call.
                    if (!FileUtil.createNew(currentLockFile.FullName, true))
                    {
                        logger.Error(new LocalizedErrorMessage("AU-DF-E003", "Could not create lock-file"));
                        currentLockFile = null;
                        releaseWriteFile();
                        return;
                    }
                }

                //Open destination file
                currentWriteFile = new FileInfo(actualFilename);
                currentTempFile = null;

                FileInfo destFile = currentWriteFile;

                // OVERWRITE falls through both branches, keeping append false and writing straight
                // to the target with FileMode.Create.
                if (writeFile.getWritemode() == WriteMode.APPEND)
                {
                    append = true;
                }
                else if (writeFile.getWritemode() == WriteMode.TEMP)
                {
                    //Open temp file and later rename it
                    String tempName = getActualFileName(writeFile.getFilePathPattern(), WildcardService.rename(actualFilename, writeFile.getTempFilenamePattern()));
                    // The temp name comes from the cleaned target path and the temp pattern;
                    // closeWriteFile later renames this file to currentWriteFile.
                    currentTempFile = new FileInfo(tempName);
                    destFile = currentTempFile;
                }

                logger.Info("Opening file '" + destFile.FullName + "' for " + (append ? "appending" : "writing"));
                FileUtil.createDirectoriesIfNecessary(destFile.FullName);
                currentOutputStream = new FileStream(destFile.FullName, append ? FileMode.Append : FileMode.Create);

            }
            else
            {
                // Warns only when a write entry exists without a file name; with no write entry at
                // all this returns with no message.
                if (writeFile != null)
                { // no filename
                    if (writeFile.getFilename() == null || writeFile.getFilename().Equals(""))
                    {
                        logger.Warn(new LocalizedErrorMessage("AU-DF-W001", "Unable to write file data with no file name specified"));
                    }
                }
            }
        }

        /// <summary>
        /// Removes the lock file of the current output, if any.
        /// </summary>
        private void deleteLockFile()
        {
            // Clears the field even when the delete fails, so a lock file left behind is only
            // logged and is not retried.
            if (currentLockFile != null)
            {
                if (!FileUtil.delete(currentLockFile.FullName))
                {
                    logger.Error(new LocalizedErrorMessage("AU-DF-E009", "Could not delete lock file {0}", currentLockFile.FullName));
                }
                currentLockFile = null;
            }
        }

        /// <summary>
        /// Removes the lock file of the current output and ends its impersonation, if any.
        /// </summary>
        private void releaseWriteFile()
        {
            // Called on every exit path of a write. The field is cleared before Logout, so if
            // Logout throws, a later call does not try to log out again.
            deleteLockFile();
            if (currentDeviceFileCredentials != null)
            {
                DeviceFileCredentials login = currentDeviceFileCredentials;
                currentDeviceFileCredentials = null;
                login.Logout();
            }
        }

        /// <summary>
        /// Finishes one buffer. The stream is closed first so the data is complete; the temp file
        /// is then renamed to the target, the semaphore is created for external readers, and only
        /// then is the lock file removed. The order means a reader waiting for the semaphore or for
        /// the lock to go away finds the final content.
        /// </summary>
        private void closeWriteFile()
        {
            string actualLockName;
            string actualSemFilename;
            ManagementService managementService;

            // Without an open stream there is nothing to finish, so calling this again is
            // harmless.
            if (currentOutputStream == null)
            {
                return;
            }
            try
            {
                currentOutputStream.Close();
                currentOutputStream = null;

                //Rename temp file to real name
                if (writeFile.getWritemode() == WriteMode.TEMP)
                {
                    FileUtil.createDirectoriesIfNecessary(currentWriteFile.FullName);
                    if (!FileUtil.rename(currentTempFile.FullName, currentWriteFile.FullName))
                    {
                        logger.Error(new LocalizedErrorMessage("AU-DF-E006", "Could not rename temp file {0} to {1} after writing",
                                    currentTempFile.FullName, currentWriteFile.FullName));
                    }
                }

                //Create semaphore file
                if (writeFile.useSemaphoreFile())
                {
                    // Built from the final target name, not the temp name, so external readers
                    // look for the semaphore next to the finished file.
                    actualSemFilename = getActualFileName(writeFile.getFilePathPattern(), WildcardService.rename(currentWriteFile.FullName,
                            writeFile.getSemaphoreFilenamePattern()));

                    if (!FileUtil.createNew(actualSemFilename, true))
                    {
                        logger.Error(new LocalizedErrorMessage("AU-DF-E009", "Could not create semaphore file {0}", actualSemFilename));
                    }
                    else if (logger.IsDebugEnabled)
                    {
                        logger.Debug("Created semaphore file " + actualSemFilename + " after output file "
                                    + currentWriteFile.FullName + " was complete");
                    }
                }

                deleteLockFile();
                runExpression(writeFile.getAfterWriteExpression(), "after-write");

                // Tells the management service, when one is running, which output file has just
                // been completed.
                managementService = ManagementService.getCurrentManagementService();
                if (managementService != null)
                {
                    managementService.fireEventNotification(new EventNotificationMessage("AU-DF-V001", "closed write file {0}",
                            currentWriteFile.FullName));
                }
                // releaseWriteFile calls deleteLockFile again, which does nothing now, and then
                // ends any impersonation started when the file was opened.
                releaseWriteFile();
            }
            catch (IOException e1)
            {
                // Any stream that had been closed before the IOException stays closed; the lock
                // and credentials are released here instead of in the normal path.
                logger.Error(new LocalizedErrorMessage("AU-DF-E010", "Error finishing output file: {0}", e1));
                releaseWriteFile();
            }

        }

        /// <summary>
        /// Turns a path and a file pattern into a concrete name. A null path falls back to the
        /// device path; when both are null the filename is used as it is. When a path applies, only
        /// the part after the last slash or backslash of the filename is kept.
        /// </summary>
        private String getActualFileName(String path, String filename)
        {
            String actualFilename = filename;

            if (path == null)
            {
                path = filePathPattern;
            }
            if (path != null)
            {
                // Example: path "out" and filename "data/msg_${year()}.xml" give index 4, so the
                // name becomes FileUtil.makeFullName("out", "msg_${year()}.xml") before its
                // variables are resolved.
                int index = Math.Max(actualFilename.LastIndexOf("/"), actualFilename.LastIndexOf("\\"));
                if (index >= 0)
                {
                    actualFilename = FileUtil.makeFullName(path, filename.Substring(index + 1));
                }
                else
                {
                    actualFilename = FileUtil.makeFullName(path, filename);
                }
            }
            // resolving variables
            FunctionFormatString function = new FunctionFormatString();

            List<Value> parameters = new List<Value>();
            parameters.Add(new ValueString(actualFilename));
            Value result = function.apply(parameters, getScope(), null);

            result = result.evaluate(getScope(), null, typeof(ValueString));
            if (result is ValueString)
            {
                return ((ValueString)result).getVal();
            }
            else
            {
                logger.Error(new LocalizedErrorMessage("AU-DF-E005", "Error evaluating file name: {0}", result));
                // Falls back to the raw filename argument, without the path and with its variables
                // unresolved.
                return filename;
            }
        }

        /// <summary>
        /// Changes only the name of an existing write entry and is ignored when there is none; an
        /// output that is already open keeps writing to its old file until onEndBuffer.
        /// </summary>
        public override void setDestination(String dest)
        {
            if (writeFile != null)
            {
                logger.Info("Setting output file to " + dest);
                writeFile.setFilename(dest);
            }
        }

        public override void startDevice(String senderID)
        {
            // Each call starts a new polling thread.
            this.fileThread = new FileThread(this, senderID);
            this.fileThread.Start();
        }

        public override void stopDevice()
        {
            // The thread checks stopRequested between entries and between files and skips its
            // closing sleep once a stop is requested.
            fileThread.requestStop();
            fileThread = null;
        }

        public void setWriteFile(WriteFile writeFile)
        {
            this.writeFile = writeFile;
        }

        /// <summary>
        /// Merges these settings into the existing write entry, creating one if needed. Null
        /// arguments keep the current values, while writemode is always replaced and an empty
        /// charset name keeps the current charset.
        /// </summary>
        public void setWriteFile(String filename, String lockFilename, String semaphoreFilename, WriteMode writemode,
                                   String tempFilename, String charSetName)
        {
            WriteFile destFile = getWriteFile();
            if (destFile == null)
            {
                destFile = new WriteFile();
                setWriteFile(destFile);
            }

            if (filename != null)
            {
                destFile.setFilename(filename);
            }
            destFile.setWritemode(writemode);
            if (tempFilename != null)
            {
                destFile.setTempFilenamePattern(tempFilename);
            }
            if (lockFilename != null)
            {
                destFile.setLockFilename(lockFilename);
            }
            if (semaphoreFilename != null)
            {
                destFile.setSemaphoreFilenamePattern(semaphoreFilename);
            }
            if (charSetName != null && !charSetName.Equals(""))
            {
                destFile.setCharset(Encoding.GetEncoding(charSetName));
            }
        }

        /// <summary>
        /// defines how often the file thread will try to find new files to read in milliseconds
        /// </summary>
        /// <returns>the current wait-time for the filethread in ms</returns>
        public long getPollTime()
        {
            return pollTime;
        }

        /// <summary>
        /// Values of zero or less are ignored, so the interval stays positive.
        /// </summary>
        public void setPollTime(long pollTime)
        {
            if (pollTime > 0)
            {
                this.pollTime = pollTime;
            }
        }

        /// <summary>
        /// Each end-of-buffer finishes one output file; the next sendData opens a new one, which in
        /// OVERWRITE mode replaces the previous content.
        /// </summary>
        public override void onEndBuffer()
        {
            if (currentOutputStream != null)
            {
                closeWriteFile();
            }
        }

        /// <summary>
        /// This is a helper class to control the impersonation
        /// </summary>
        protected class DeviceFileCredentials
        {
            /// <summary>
            /// Windows logon type 9 (new credentials) keeps the local identity and uses the given
            /// account only for outgoing network access, such as UNC shares.
            /// </summary>
            private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
            private const int LOGON32_PROVIDER_DEFAULT = 0;

            /// <summary>
            /// Possible Windows-Exceptions: ERROR_LOGON_FAILURE and ERROR_ACCESS_DENIED
            /// </summary>
            [DllImport("advapi32.dll", EntryPoint = "LogonUser", SetLastError = true)]
            private static extern bool LogonUser(
                    string lpszUsername,
                    string lpszDomain,
                    string lpszPassword,
                    int dwLogonType,
                    int dwLogonProvider,
                    ref IntPtr phToken);

            /// <summary>
            /// SetLastError = true is what lets ThrowError read a meaningful code with
            /// Marshal.GetLastWin32Error after these calls.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "CloseHandle", CharSet = CharSet.Auto, SetLastError = true)]
            static extern bool CloseHandle(IntPtr handle);

            [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern bool DuplicateToken(IntPtr existingTokenHandle, int SECURITY_IMPERSONATION_LEVEL,
                    ref IntPtr duplicateTokenHandle);

            /// <summary>
            /// Handles filled by Login and closed by Logout; they remain IntPtr.Zero when the logon
            /// fails.
            /// </summary>
            private IntPtr logonUserToken = IntPtr.Zero;
            private IntPtr duplicateToken = IntPtr.Zero;
            private WindowsIdentity windowsIdentity;
            private WindowsImpersonationContext windowsImpersonationContext;

            /// <summary>
            /// Example: "user:pw@\\srv\share\a.xml" gives server "srv", user "user", password "pw",
            /// and the out path "\\srv\share\a.xml". Returns null, with no login, when there is no
            /// '@', no server or an empty user name; a missing password becomes an empty string.
            /// </summary>
            public static DeviceFileCredentials LoginIfNeeded(String uncPathWithCredentials, out String uncPathWithoutCredentials)
            {
                String serverName;
                String userName;
                String password;

                // The out path loses its credentials even when no login follows, for example
                // "user@C:\out\a.xml" becomes "C:\out\a.xml".
                SplitUNCName(uncPathWithCredentials, out serverName, out userName, out password, out uncPathWithoutCredentials);

                if (String.IsNullOrEmpty(serverName) || String.IsNullOrEmpty(userName))
                {
                    return null;
                }

                if (password == null)
                {
                    password = "";
                }

                DeviceFileCredentials login = new DeviceFileCredentials();
                // A failing logon throws from Login, so the caller gets an exception and no
                // object.
                login.Login(serverName, userName, password);
                return login;

            }

            /// <summary>
            /// The server name is passed as the domain argument of LogonUser. The duplicated token
            /// uses SecurityImpersonation (level 2). WindowsIdentity.Impersonate affects only the
            /// calling thread, so Logout has to run on the same thread.
            /// </summary>
            public void Login(String serverName, String userName, String password)
            {
                if (!LogonUser(userName, serverName, password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_DEFAULT, ref logonUserToken))
                {
                    ThrowError();
                }

                if (!DuplicateToken(logonUserToken, 2, ref duplicateToken))
                {
                    ThrowError();
                }

                windowsIdentity = new WindowsIdentity(duplicateToken);
                windowsImpersonationContext = windowsIdentity.Impersonate();
            }

            /// <summary>
            /// Switch off Impersonation --> Switch back to System
            /// </summary>
            public void Logout()
            {
                if (windowsImpersonationContext != null)
                {
                    windowsImpersonationContext.Undo();
                }

                if (logonUserToken != IntPtr.Zero && !CloseHandle(logonUserToken))
                {
                    ThrowError();
                }

                if (duplicateToken != IntPtr.Zero && !CloseHandle(duplicateToken))
                {
                    ThrowError();
                }
            }

            private static void SplitUNCName(String unc, out String serverName, out String userName, out String password, out String path)
            {
                String[] atparts = unc.Split(new char[] { '@' });

                if (atparts.Length == 1)
                {
                    userName = null;
                    password = null;
                    serverName = null;
                    path = unc;
                    return;
                }

                String[] userpasswordparts = atparts[0].Split(new char[] { ':' });
                userName = userpasswordparts[0];
                password = userpasswordparts.Length > 1 ? userpasswordparts[1] : null;

                // Extract the remaining path
                path = atparts[1];

                if (path.StartsWith(@"\\") || path.StartsWith("//"))
                {
                    // Starting the search at index 2 skips the leading double slash, so for
                    // "//srv/share" endIndex is 5 and the server is "srv".
                    int endIndex = path.IndexOfAny(new char[] { '\\', '/' }, 2);
                    if (endIndex >= 0)
                    {
                        serverName = path.Substring(2, endIndex - 2);
                        return;
                    }
                    serverName = path.Substring(2);
                }
                else
                {
                    serverName = null;
                    return;
                }
            }

            /// <summary>
            /// Turns the last Win32 error into a plain Exception whose message holds only the
            /// numeric code.
            /// </summary>
            private void ThrowError()
            {
                int err = Marshal.GetLastWin32Error();
                String errorMessage = String.Format("Error {0}", err);
                throw new Exception(errorMessage);
            }
        }



        protected class FileThread : StoppableThread
        {
            private DeviceFile deviceFile;
            private String senderID;

            /// <summary>
            /// One comparer per thread, reused for sorting on every scan.
            /// </summary>
            private FileNameComparator fileNameComparator = new FileNameComparator();

            public FileThread(DeviceFile deviceFile, String senderID)
            {
                this.deviceFile = deviceFile;
                this.senderID = senderID;
            }

            /// <summary>
            /// The 5-second pause keeps a repeating failure from looping at full speed and flooding
            /// the log.
            /// </summary>
            protected override void onException(Exception e)
            {
                logger.Error(new LocalizedErrorMessage("AU-DF-E001", "Caught unexpected exception: {0}", e));
                try
                {
                    Thread.Sleep(5000);
                }
                catch (ThreadInterruptedException)
                {
                    // do nothing
                }
            }

            protected override void onStart()
            {
                if (senderID != null)
                {
                    // log4net MDC values belong to the current thread, so every log line written
                    // during this device's scan carries the sender id.
                    log4net.MDC.Set("senderid", senderID);
                }

                logger.Info("File device Thread started ");
                deviceFile.callListenersOnConnect();
            }

            protected override void onStop()
            {
                deviceFile.callListenersOnDisconnect();

                logger.Info("File device Thread stopped ");
            }

            /// <summary>
            /// One poll pass: for each read entry it resolves the pattern, logs in if needed, lists
            /// and sorts the matches, and processes every file not seen before; it then sleeps
            /// pollTime unless a stop is pending.
            /// </summary>
            protected override void repeatUntilStop()
            {
                String actualFilename;
                DeviceFileCredentials login;
                FileInfo[] readFiles = null;

                foreach (ReadFile readFile in deviceFile.filesToRead)
                {
                    if (stopRequested)
                    {
                        break;
                    }
                    actualFilename = deviceFile.getActualFileName(readFile.getFilePathPattern(),
                                readFile.getFilenamePattern());

                    // An entry whose pattern resolves to an empty name is skipped without listing
                    // or logging in.
                    if (actualFilename != null && !actualFilename.Equals(""))
                    {
                        // The impersonation covers only this entry's listing and processing; the
                        // finally block ends it even when processFile throws.
                        login = DeviceFileCredentials.LoginIfNeeded(actualFilename, out actualFilename);
                        try
                        {
                            readFiles = FileUtil.listFiles(actualFilename);
                            Array.Sort(readFiles, fileNameComparator);
                            foreach (FileInfo file in readFiles)
                            {
                                if (stopRequested)
                                {
                                    break;
                                }
                                if (!deviceFile.isAlreadyProcessed(file))
                                {
                                    // The wait comes before the lock and semaphore checks, so a
                                    // file still waiting for its semaphore costs this delay on
                                    // every poll.
                                    Thread.Sleep(readFile.getWaitBeforeRead());
                                    if (deviceFile.processFile(readFile, file))
                                    {
                                        // Only unchanged files without a semaphore are recorded.
                                        // Renamed or removed inputs are gone, so a new file with
                                        // the same name is read even if its time is not later.
                                        // With a semaphore, the file stays unrecorded and is read
                                        // again whenever a new semaphore appears, since a
                                        // successful read deletes the old one.
                                        if (readFile.getAfterRead() == AfterRead.DO_NOTHING && !readFile.useSemaphoreFile())
                                        {
                                            // If we do anything to the file and the old file disppear, then we want a new file watched with the same names, so we just do not safe the time
                                            deviceFile.lastModifiedTime[file.FullName] = file.LastWriteTime;
                                        }

                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (login != null)
                            {
                                login.Logout();
                            }
                        }
                    }
                }

                // only sleep if we should not stop
                if (!stopRequested)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("Sleeping for " + deviceFile.pollTime + " ms...");
                    }
                    // The long interval is cast to int because Thread.Sleep takes milliseconds as
                    // an int.
                    Thread.Sleep((int)deviceFile.pollTime);
                }
            }
        }

        public override String Destination
        {
            set { setDestination(value); }
        }

        /// <summary>
        /// Returns the live list object, not a copy, so entries added through it are scanned on the
        /// next poll just like those from addFileToRead.
        /// </summary>
        public IList<ReadFile> FilesToRead
        {
            get { return getFilesToRead(); }
        }

        public IList<ReadFile> getFilesToRead()
        {
            return filesToRead;
        }

        /// <summary>
        /// Reads and writes the device-wide fallback path used for every entry that has no path of
        /// its own.
        /// </summary>
        public String FilePathPattern
        {
            get { return getFilePathPattern(); }
            set { setFilePathPattern(value); }
        }

        public String getFilePathPattern()
        {
            return filePathPattern;
        }

        public void setFilePathPattern(String filePathPattern)
        {
            this.filePathPattern = filePathPattern;
        }

        public override String ID
        {
            get { return getID(); }
        }

        public long PollTime
        {
            get { return getPollTime(); }
            set { setPollTime(value); }
        }

        /// <summary>
        /// May return null until a write entry is set; setDestination and the second setWriteFile
        /// overload check for that.
        /// </summary>
        public WriteFile getWriteFile()
        {
            return writeFile;
        }

        public override Encoding ReadCharset
        {
            get { return getReadCharset(); }
        }

        public override Encoding WriteCharset
        {
            get { return getWriteCharset(); }
        }
    }
}
