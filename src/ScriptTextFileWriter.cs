/*
 * Writes text files for scripts, either in one call through the static WriteAllText and AppendFile
 * or piece by piece through an instance returned by CreateText. An instance wraps one
 * StreamWriter. The Write and WriteLine overloads cast a script boolean, string or number to its
 * .NET value and write its text form. Output is buffered, so Close must be called for the written
 * text to reach the file.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace ZenvoLia
{
    [Serializable]
    [ScriptObjectClass("Text File Writer", "Writes data to a file.")]
    public class ScriptTextFileWriter : ScriptMarshalByRefObject, ISerializable
    {
        /// <summary>
        /// Owns the open file until Close, after which it is null.
        /// </summary>
        private StreamWriter _streamWriter;

        public ScriptTextFileWriter(StreamWriter sw)
            : base()
        {
            _streamWriter = sw;
        }

		[ScriptObjectMethodParameter("Contents", "The string to write to the file.")]
        [ScriptObjectMethod("Write All Text", "Creates a new file, writes the specified string to the file. If the target file already exists, it is overwritten.")]
        [ScriptObjectMethodParameter("Path", "The file to write the specified string to.")]
        public static void WriteAllText(ScriptString path, ScriptString contents)
        {
            // Replaces any existing content, and creates the file if it is missing.
            System.IO.File.WriteAllText(path, contents);
        }

        [ScriptObjectMethodParameter("Contents", "The string to append to the file.")]
        [ScriptObjectMethod("Append All Text", "Appends the specified string to the file, creating the file if it does not already exist.")]
        [ScriptObjectMethodParameter("Path", "The file to append the specified string to.")]
        public static void AppendFile(ScriptString path, ScriptString contents)
        {
            // Adds text to the end of an existing file, creating the file if it is missing.
            System.IO.File.AppendAllText(path, contents);
        }

        [ScriptObjectMethodParameter("Path", "The file to be opened for writing.")]
        [ScriptObjectMethod("Create Text", "Creates or opens a file for writing UTF-8 encoded text.")]
        public static ScriptTextFileWriter CreateText(ScriptString path)
        {
            // File.CreateText truncates an existing file and writes UTF-8 without a byte order
            // mark.
            StreamWriter sw = System.IO.File.CreateText(path);
            return new ScriptTextFileWriter(sw);
        }

		[ScriptObjectMethodParameter("value", "The value to write to the file.")]
        [ScriptObjectMethod("Write", "Writes the text representation of a boolean to the file.")]
        public void Write(ScriptBoolean value)
        {
            // A boolean is written as "True" or "False".
            _streamWriter.Write((bool)value);
        }

		[ScriptObjectMethodParameter("value", "The value to write to the file.")]
        [ScriptObjectMethod("Write", "Writes a string to the file.")]
        public void Write(ScriptString value)
        {
            _streamWriter.Write((string)value);
        }

		[ScriptObjectMethodParameter("value", "The value to write to the file.")]
        [ScriptObjectMethod("Write", "Writes a number to the file.")]
        public void Write(ScriptNumber value)
        {
            // The number is formatted with the writer's format provider, which defaults to the
            // current culture, so 1.5 may be written as "1,5" on some systems.
            _streamWriter.Write((double)value);
        }

        [ScriptObjectMethod("Write Line", "Writes the text representation of a boolean followed by a line terminator to the file.")]
        [ScriptObjectMethodParameter("value", "The value to write to the file.")]
        public void WriteLine(ScriptBoolean value)
        {
            _streamWriter.WriteLine((bool)value);
        }

        [ScriptObjectMethodParameter("value", "The value to write to the file.")]
        [ScriptObjectMethod("Write Line", "Writes a string followed by a line terminator to the file.")]
        public void WriteLine(ScriptString value)
        {
            _streamWriter.WriteLine((string)value);
        }

        [ScriptObjectMethodParameter("value", "The value to write to the file.")]
        [ScriptObjectMethod("Write Line", "Writes a number followed by a line terminator to the file.")]
        public void WriteLine(ScriptNumber value)
        {
            // WriteLine follows the number with the writer's NewLine, which is Environment.NewLine
            // by default.
            _streamWriter.WriteLine((double)value);
        }

        [ScriptObjectMethod("Close", "Closes the current file.")]
        public void Close()
        {
            // Close flushes the buffered text before releasing the file. The null check makes a
            // second Close do nothing.
            if (_streamWriter != null)
            {
                _streamWriter.Close();
                _streamWriter = null;
            }
        }

        protected ScriptTextFileWriter(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			_streamWriter = (StreamWriter)info.GetValue("s", typeof(StreamWriter));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("s", _streamWriter, typeof(StreamWriter));
		}
    }
}
