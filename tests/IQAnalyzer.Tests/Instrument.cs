using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Agilent.SA.IQAnalyzerApplication;
using Agilent.SA.Utils;
using Xunit;

// The platform's services and settings are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IQAnalyzer.Tests
{
    /// <summary>
    /// The program as Main starts it (its main form loaded), on a device changed by the given
    /// settings, with what it prints captured.
    /// </summary>
    sealed class Instrument : IDisposable
    {
        readonly NameValueCollection m_savedSettings = new NameValueCollection(IoUtils.Settings);
        readonly TextWriter m_console = Console.Out;
        readonly StringWriter m_output = new StringWriter();

        public Instrument(params string[] settings)
        {
            for (int i = 0; i < settings.Length; i += 2)
                IoUtils.Settings[settings[i]] = settings[i + 1];
            Console.SetOut(m_output);
            Form = new IQAnalyzerMainForm();
            Form.Show();
        }

        public IQAnalyzerMainForm Form { get; }
        public IQAnalyzerAppDisplay Display { get { return Form.Controls.OfType<IQAnalyzerAppDisplay>().Single(); } }
        public IQAnalyzerApplication App { get { return (IQAnalyzerApplication)Display.Application; } }
        public string Output { get { return m_output.ToString(); } }

        public string Scpi(string line) { return Form.Execute(line); }

        public void Dispose()
        {
            Form.Close();
            Console.SetOut(m_console);
            IoUtils.Settings.Clear();
            IoUtils.Settings.Add(m_savedSettings);
        }
    }
}
