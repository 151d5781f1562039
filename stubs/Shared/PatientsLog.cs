// Shared code of the stand-ins (stubs/): the text file beside a stand-in in which it notes, a line
// each, the patients it is given and what it is asked to open.
using System;
using System.IO;

namespace StandIns.Shared
{
    internal sealed class PatientsLog
    {
        private readonly string _path;

        public PatientsLog(string fileName)
        {
            _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }

        public void Note(string line)
        {
            File.AppendAllText(_path, line + "\n");
        }
    }
}
