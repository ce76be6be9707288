/*
 * Models a file-based connection device with one write file and an ordered list of read files, and
 * links each of them to a matching entry in a defaults object. Whenever the write file, the
 * defaults, or the read list (through AddReadFile) changes, updateDefaultValues rewires the
 * children's defaultValues by position. ToString and Description then build text from the same
 * children.
 */
using System.Collections.Generic;

using de.selvovio.aurelio.labM.client.util;
using System.Xml.Serialization;
using System.ComponentModel;

namespace de.selvovio.aurelio.labM.client.config.model
{
    public class ConnectionDeviceFile : ConnectionDevice
    {
        private WriteFile writeFile;
        public WriteFile WriteFile
        {
            get { return writeFile; }
            set
            {
                writeFile = value; 
                // Re-linking here keeps a newly assigned write file paired with the defaults'
                // write file.
                updateDefaultValues();
            }
        }

        private List<ReadFile> readFiles;
        [Browsable(false)]
        public List<ReadFile> ReadFiles { get { return readFiles; } }

        public ConnectionDeviceFile() : base()
        {
            readFiles = new List<ReadFile>();
        }

        public override string Kind { get { return "file"; } }

        public ConnectionDeviceFile defaultValues;
        public override ConnectionDevice DefaultValues
        {
            get { return defaultValues; }
            set { 
				// Assigning a defaults object of another ConnectionDevice type throws
				// InvalidCastException. Assigning null leaves the children's existing links
				// unchanged, because updateDefaultValues then does nothing.
				defaultValues = (ConnectionDeviceFile)value;
                updateDefaultValues();
            }
        }
        private void updateDefaultValues()
        {
            // With no defaults set, the children keep whatever defaultValues they already had.
            if (defaultValues != null)
            {
                if (this.WriteFile != null)
                {
                    // If the defaults have no write file, this clears the write file's link to
                    // null.
                    this.WriteFile.defaultValues = defaultValues.WriteFile;
                }
                for (int i = 0; i < ReadFiles.Count; i++)
                {
                    // Pairing is by index. With three read files and two default read files, files
                    // 0 and 1 get defaults 0 and 1, and file 2 gets null.
                    if (defaultValues.ReadFiles.Count > i)
                    {
                        this.ReadFiles[i].defaultValues = defaultValues.ReadFiles[i];
                    }
                    else
                    {
                        this.ReadFiles[i].defaultValues = null;
                    }
                }
            }
        }

        public override string ToString()
        {
            string result = "(" + Kind;
            result = StringUtil.Append(result, WriteFile, "Write=");
            foreach (ReadFile readFile in ReadFiles)
            {
                result = StringUtil.Append(result, readFile, "Read=");
            }
            return result + ")";
        }

        public void AddReadFile(ReadFile readFile)
        {
            ReadFiles.Add(readFile);
            // Re-running the pairing gives the new file the default at its position. Adding
            // through the ReadFiles list directly skips this step.
            updateDefaultValues();
        }

        public ReadFile FirstReadFile
        {
            get
            {
                // Returns null for an empty list instead of throwing.
                if (readFiles.Count >= 1)
                {
                    return readFiles[0];
                }
                else return null;
            }
        }

        public override string Description
        {
            get
            {
                string result = I18NDictionary.CurrentI18NDictionary.getI18N(Kind);
                if (this.WriteFile != null)
                {
                    // A write file with neither a path nor a name adds no text.
                    if (this.WriteFile.Name != null || this.WriteFile.Path != null)
                    {
                        result += " " + I18NDictionary.CurrentI18NDictionary.getI18N("writeFile");
                        result = StringUtil.Append(result, this.WriteFile.Path);
                        result = StringUtil.Append(result, this.WriteFile.Name);
                    }
                }
                if (readFiles.Count > 0)
                {
                    bool inserted = false;
                    foreach (ReadFile readFile in readFiles)
                    {
                        if (readFile.Path != null || readFile.Name != null)
                        {
                            // The read-file label is written once, before the first read file that
                            // has a path or name. Each such file is followed by a space, so the
                            // result can end with a trailing space.
                            if (!inserted)
                            {
                                result += " " + I18NDictionary.CurrentI18NDictionary.getI18N("readFile");
                            }
                            inserted = true;
                            result = StringUtil.Append(result, readFile.Path);
                            result = StringUtil.Append(result, readFile.Name);
                            result = result + " ";
                        }
                    }


                }
                return result;
            }
        }
    }
}
