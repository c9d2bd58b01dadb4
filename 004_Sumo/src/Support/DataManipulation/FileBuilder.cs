using System;
using System.IO;
using System.Text;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// Writes text to a file as it is appended and keeps a copy; ToString gives what was written.
    /// The file is created (or truncated) by the constructor.
    /// </summary>
    class FileBuilder : IStringBuilder, IDisposable
    {
        private StreamWriter _writer;
        private readonly StringBuilder _text = new StringBuilder();

        public FileBuilder(string path)
        {
            _writer = new StreamWriter(path, false, new UTF8Encoding(false));
        }

        public void Append(string str)
        {
            _text.Append(str);
            if (_writer != null) _writer.Write(str);
        }

        public void Close()
        {
            if (_writer == null) return;
            _writer.Close();
            _writer = null;
        }

        public void Dispose()
        {
            Close();
        }

        public override string ToString()
        {
            return _text.ToString();
        }
    }
}
