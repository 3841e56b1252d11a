using System.Collections;
using Keysight.SA.Data;

namespace Agilent.SA.IQAnalyzerApplication
{
    /// <summary>
    /// Makes parameters common to both measurements: a parameter put into the sharing table is
    /// the one that every measurement's dictionary finds, in place of its own.
    /// </summary>
    class ParameterSharing
    {
        private readonly IQAnalyzerApplication m_App;
        private readonly Hashtable m_SharingTable;

        public ParameterSharing(IQAnalyzerApplication app, Hashtable sharingTable)
        {
            m_App = app;
            m_SharingTable = sharingTable;
        }

        public void AddCommonParams()
        {
            // One center frequency for both measurements. The shared parameter gets the step keys'
            // and the knob's providers, so they step whichever measurement is current.
            IFrequencyParameter centerFreq = m_App.DataDictionary.SafeGet<IFrequencyParameter>("Center Frequency");
            centerFreq.StepProvider = new IQAnalyzerFrequencyStepProvider();
            centerFreq.RpgProvider = new IQAnalyzerFrequencyRpgProvider(m_App.DataDictionary, m_App, centerFreq);
            m_SharingTable["Center Frequency"] = centerFreq;
        }
    }
}
