/*
 * A log4net appender that sends each event to a file chosen by the event property named by MapKey,
 * keeping one Output per distinct property value. Each Output builds its file name from
 * FilenamePattern using the event that opens the file. It rolls over to a new file when the day of
 * year changes or the file nears MaximumFileSize. ActivateOptions must run after FilenamePattern
 * is set, because it builds the name generator that every Output shares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Util;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.logging {
	/// <summary>
	/// Unterst端tzt auch parallele Schreibvorg辰nge auf unterschiedliche Logdateien.
	/// </summary>
	public class MultipleFileAppender : AppenderSkeleton {
		/// <summary>
		/// One detector is shared by all outputs, and each Output keeps the reference it got at
		/// creation, so replacing the detector only affects outputs made afterwards.
		/// </summary>
		private DateChangeDetector dateChangeDetector = new DateChangeDetector();
		private readonly IDictionary<string, Output> currentOutputs = new Dictionary<string, Output>();

		private FileNameGenerator fileNameGenerator;
		private string filenamePattern;
		private string mapKey;
		/// <summary>
		/// Zero, the default, turns size-based rollover off.
		/// </summary>
		private long maxFileSize;

		protected override void Append(LoggingEvent _event_) {
			try {
				// Failures go to log4net's internal log and the console instead of being rethrown,
				// so a broken file never fails the logging call.
				Output output = getOrMakeOutput(_event_);
				output.processEvent(_event_);
			} catch (Exception ex) {
				LogLog.Error(typeof(MultipleFileAppender), "Error writing to file", ex);
				Console.WriteLine(ex.Message);
			}
		}

		public string getCurrentLogFile(string mapKey) {
			// lock(this) is the monitor log4net's AppenderSkeleton holds around Append, so this
			// read does not race with output creation.
			lock (this) {
				Output output;
				currentOutputs.TryGetValue(mapKey, out output);
				if (output != null) {
					return output.getCurrentFileName();
				}
				return null;
			}
		}

		public IList<string> getCurrentMapValues() {
			lock (this) {
				var mapKeyList = new List<string>();
				mapKeyList.AddRange(currentOutputs.Keys);
				return mapKeyList;
			}
		}

		private Output getOrMakeOutput(LoggingEvent _event_) {
			// With MapKey unset or the property missing, events share the empty-string key and
			// therefore one file.
			string sMapKey = "";
			if (mapKey != null) {
				object omapKey = _event_.LookupProperty(mapKey);
				if (omapKey != null) {
					sMapKey = omapKey.ToString();
				}
			}
			Output output;
			currentOutputs.TryGetValue(sMapKey, out output);
			if (output == null) {
				// A new Output opens no file yet; its first processEvent creates the file, naming
				// it from that event.
				output = new Output(fileNameGenerator, dateChangeDetector, Layout, maxFileSize);
				currentOutputs[sMapKey] = output;
			}
			return output;
		}

		protected const string REASON_SHUTDOWN = "application shutdown";
		protected const string REASON_DATE_CHANGE = "date change";
		protected const string REASON_SIZE_EXCEEDED = "max file size reached";

		protected override void OnClose() {
			close(REASON_SHUTDOWN);
		}

		public void close(string reason) {
			ICollection<Output> outputs = currentOutputs.Values;
			LogLog.Debug(typeof(MultipleFileAppender), "closing all Log files ");
			foreach (Output output in outputs) {
				output.close(reason, true);
			}
		}

		public bool requiresLayout() {
			return true;
		}

		public string getFilenamePattern() {
			return filenamePattern;
		}

		public void setFilenamePattern(string filenamePattern) {
			this.filenamePattern = filenamePattern;
		}

		public string getMapKey() {
			return mapKey;
		}

		public void setMapKey(string mapKey) {
			this.mapKey = mapKey;
		}

		public override void ActivateOptions() {
			base.ActivateOptions();
			// The generator is built here, so a pattern changed after activation only applies
			// after the next ActivateOptions.
			fileNameGenerator = new FileNameGenerator(filenamePattern);
		}

		public DateChangeDetector getDateChangeDetector() {
			return dateChangeDetector;
		}

		public void setDateChangeDetector(DateChangeDetector dateChangeDetector) {
			this.dateChangeDetector = dateChangeDetector;
		}

		public long getMaximumFileSize() {
			return maxFileSize;
		}

		public void setMaximumFileSize(long maxFileSize) {
			this.maxFileSize = maxFileSize;
		}

		public void setMaxFileSize(string maxFileSize) {
			// Parses log4net size strings such as "10MB"; unparsable input falls back to 0, which
			// disables rollover.
			this.maxFileSize = OptionConverter.ToFileSize(maxFileSize, defaultValue: 0);
		}

		public IList<string> CurrentMapValues {
			get { return getCurrentMapValues(); }
		}
		public string FilenamePattern {
			get { return getFilenamePattern(); }
			set { setFilenamePattern(value); }
		}
		public string MapKey {
			get { return getMapKey(); }
			set { setMapKey(value); }
		}
		public string MaxFileSize {
			set { setMaxFileSize(value); }
		}
		public long MaximumFileSize {
			get { return getMaximumFileSize(); }
			set { setMaximumFileSize(value); }
		}

		public class DateChangeDetector {
			public virtual bool dateChanged(DateTime lastEventDate) {
				// Only the day of year is compared: an event on day 45 after one on day 44 counts
				// as a change, while two events on the same day do not.
				int lastEventDateYear = lastEventDate.DayOfYear;
				int thisEventDateYear = DateTime.Now.DayOfYear;
				return thisEventDateYear != lastEventDateYear;
			}
		}

		private class FileNameGenerator {
			private string pattern;

			public FileNameGenerator(string pattern) {
				this.pattern = pattern;
			}

			public string makeFileName(LoggingEvent _event_) {
				// The pattern is formatted against the event like a log line, so dates or
				// properties in the file name come from that event.
				PatternLayout layout = new PatternLayout(pattern);
				StringWriter writer = new StringWriter();
				layout.Format(writer, _event_);
				LogLog.Debug(typeof(MultipleFileAppender), "Creating new log file " + writer.ToString());
				return writer.ToString();
			}
		}

		private class Output : AppenderSkeleton {
			private readonly CombineEventAppender combineEventAppender = new CombineEventAppender();
			private string currentFileName;
			private DateTime lastEventDate;
			private readonly DateChangeDetector dateChangeDetector;
			private readonly long maxFileSize;
			private readonly FileNameGenerator fileNameGenerator;
			private long currentFileSize;
			private StreamWriter fileWriter;

			public Output(FileNameGenerator fileNameGenerator, DateChangeDetector dateChangeDetector,
				ILayout layout, long maxFileSize) {
				lastEventDate = DateTime.Now;
				this.fileNameGenerator = fileNameGenerator;
				this.dateChangeDetector = dateChangeDetector;
				this.maxFileSize = maxFileSize;
				// A PatternLayout is copied into a new instance with the same pattern, so each
				// Output formats with its own layout object.
				if (layout is PatternLayout) {
					PatternLayout patternLayout = (PatternLayout) layout;
					layout = new PatternLayout(patternLayout.ConversionPattern);
				}
				Layout = layout;

				combineEventAppender.AddAppender(this);
			}

			public string getCurrentFileName() {
				return currentFileName;
			}

			protected override void Append(LoggingEvent _event_) {
				try {
					TextWriter msg = new StringWriter();
					this.Layout.Format(msg, _event_);
					string formattedEvent = msg.ToString();
					// Size is counted in characters of formatted text, not in encoded bytes.
					currentFileSize += formattedEvent.Length;
					fileWriter.Write(formattedEvent);
					fileWriter.Flush();
				} catch (IOException ex) {
					LogLog.Error(typeof(MultipleFileAppender), "Error appending to file ", ex);
					Console.WriteLine(ex.Message);
				}
			}

			protected override void OnClose() {
				close(REASON_SHUTDOWN, flush: true);
			}

			private void createNewLogFile(LoggingEvent _event_) {
				string fileName = fileNameGenerator.makeFileName(_event_);
				fileWriter = createLogFileWriter(fileName);
				if (fileWriter == null) {
					int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
					// If the file cannot be opened, a name with the process id inserted before the
					// extension is tried; an exception follows only if both attempts fail.
					String newFileName = FileUtil.getFileNameWithoutExtension(fileName) + "." + pid + "." + FileUtil.getExtension(fileName);
					this.fileWriter = createLogFileWriter(newFileName);

					if (fileWriter == null) {
						throw new Exception("Cannot create Log-File '" + fileName);
					}
				}
			}

			private StreamWriter createLogFileWriter(string fileName) {
				try {
					FileInfo dir = new FileInfo(fileName);
					// The file is opened for appending, and the size counter restarts at the
					// header length, so it counts only what this writer adds.
					var newFileWriter = new StreamWriter(dir.FullName, append: true);
					string msg = "Opened Log-File at " + DateTime.Now + "\n";
					newFileWriter.Write(msg);
					newFileWriter.Flush();
					currentFileSize = msg.Length;
					currentFileName = dir.FullName;
					return newFileWriter;
				} catch (Exception e) {
					LogLog.Warn(typeof(MultipleFileAppender), "Could not create logfile '" + fileName + "': " + e.Message);
				}
				return null;
			}


			public void processEvent(LoggingEvent _event_) {
				// The rollover checks and the write all run under the combineEventAppender lock,
				// which is the same lock close takes for flushing.
				lock (combineEventAppender) {
					if (dateChangeDetector.dateChanged(lastEventDate)) {
						close(REASON_DATE_CHANGE, true);
					}
					// The 200-character margin rolls over early: with a limit of 10000, a file at
					// 9850 characters closes because 9850 + 200 exceeds 10000.
					if (maxFileSize > 0 && currentFileSize + 200 > maxFileSize) {
						close(REASON_SIZE_EXCEEDED, false);
					}
					// A null writer means there is no file yet or one was just closed above, so
					// this event names and opens the next file.
					if (fileWriter == null) {
						createNewLogFile(_event_);
					}

					combineEventAppender.publicAppend(_event_);
				}

				lastEventDate = DateTime.Now;
			}

			public void close(string reason, bool flush) {
				if (fileWriter == null) {
					return; //alreadyClosed
				}
				try {
					if (flush) {
						lock (combineEventAppender) {
							combineEventAppender.flush();
						}
					}
					this.fileWriter.Write("Closed Log-File at " + DateTime.Now + " (" + reason + ")\n");
					fileWriter.Close();
					// Clearing the writer makes the next processEvent open a fresh file and makes
					// repeated close calls return early.
					fileWriter = null;
				} catch (IOException e) {
					LogLog.Error(typeof(MultipleFileAppender), "Error closing file ", e);
				}
			}

			public string CurrentFileName {
				get { return getCurrentFileName(); }
			}
		}
	}
}
