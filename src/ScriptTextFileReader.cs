/*
 * Reads text files for scripts, either all at once through the static ReadAllText or incrementally
 * through an instance returned by OpenText. An instance wraps one StreamReader that every read
 * member advances. Close releases that reader and clears the field, after which the other instance
 * members cannot be used.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace ZenvoLia
{
    [Serializable]
    [ScriptObjectClass("Text File Reader", "Reads data from a file.")]
    public class ScriptTextFileReader : ScriptMarshalByRefObject, ISerializable
    {
        /// <summary>
        /// Becomes null after Close.
        /// </summary>
        private StreamReader _streamReader;

        public ScriptTextFileReader(StreamReader sr)
            : base()
        {
            _streamReader = sr;
        }

	    [ScriptObjectMethodParameter("Path", "The file to read.")]
        [ScriptObjectMethod("Read All Text", "Opens a file, reads all the text from the file, then closes it.")]
        public static ScriptString ReadAllText(ScriptString path)
        {
            // Opens, reads and closes the file in one call, detecting the encoding from a byte
            // order mark if present.
            return new ScriptString(File.ReadAllText(path));
        }

        [ScriptObjectMethodParameter("Path", "The file to be opened for reading.")]
        [ScriptObjectMethod("Open Text", "Opens an existing UTF-8 file for reading.")]
        public static ScriptTextFileReader OpenText(ScriptString path)
        {
            // File.OpenText reads as UTF-8. The returned instance owns the open file until Close
            // is called.
            StreamReader sr = File.OpenText(path);
            return new ScriptTextFileReader(sr);
        }

        [ScriptObjectMethod("Read Line", "Reads a line of characters from the current file and returns the data as a string.")]
        public ScriptString ReadLine()
        {
            string line = _streamReader.ReadLine();
            // ReadLine gives null at end of file, and a default ScriptString is returned instead.
            // Loop on EndOfFile to know when to stop.
            if (line != null)
                return new ScriptString(line);
            else
                return new ScriptString();
        }

        [ScriptObjectMethod("Read To End", "Reads the file from the current position to the end of the file.")]
        public ScriptString ReadToEnd()
        {
            string s = _streamReader.ReadToEnd();
            return new ScriptString(s);
        }

        [ScriptObjectMethod("Peek", "Reads the the next available character but does not consume it, or returns an empty string if no more characters are available.")]
        public ScriptString Peek()
        {
            int i = _streamReader.Peek();
            // Peek returns -1 when nothing is left. Otherwise the value is one UTF-16 code unit;
            // for example, 65 becomes "A".
            if (i != -1)
            {
                char c = (char)i;
                string s = c.ToString();
                return new ScriptString(s);
            }
            return new ScriptString();
        }

        [ScriptObjectProperty("End Of File", "Gets a value that indicates whether the current position is at the end of the file.")]
        public ScriptBoolean EndOfFile
        {
            get { return new ScriptBoolean(_streamReader.EndOfStream); }
        }

        [ScriptObjectMethod("Close", "Closes the current file.")]
        public void Close()
        {
            // The null check makes a second Close do nothing.
            if (_streamReader != null)
            {
                _streamReader.Close();
                _streamReader = null;
            }
        }

        protected ScriptTextFileReader(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			_streamReader = (StreamReader)info.GetValue("s", typeof(StreamReader));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("s", _streamReader, typeof(StreamReader));
		}
    }
}
