/*
 * Keeps the upper limit of the fast capture length in step with whichever measurement is current.
 * The constructor takes the IF database and sample rate from both the SPEC and WAV
 * sub-dictionaries. It routes measurement swaps and changes to either sample rate into Adjust.
 * Adjust picks the current measurement's pair, settles the data format, and asks that IF database
 * for the largest point count. DisconnectEvents removes the same three handlers and must be called
 * before the object is dropped.
 */
using Common.DR;
using Keysight.SA.Data;
using System;
using Agilent.SA.IQAnalyzer;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Utils;
using Agilent.SA.Types;
using Agilent.SA.Application;

namespace Agilent.SA.IQAnalyzerApplication
{
    class IQAFastCaptureLengthDepInfo : FastCaptureLengthDepInfo
    {
        private readonly IApplication m_App;
        private ActiveIFDatabase m_SpecActiveIFDB;
        private ActiveIFDatabase m_WavActiveIFDB;
        private IFrequencyParameter m_SpecSampleRate;
        private IFrequencyParameter m_WavSampleRate;

        public IQAFastCaptureLengthDepInfo(IDataDictionary data, IApplication app)
            : base(data)
        {
            IDataDictionary specDictionary = data.SafeGet<IDataDictionary>("SPEC");
            IDataDictionary wavDictionary = data.SafeGet<IDataDictionary>("WAV");
            m_App = app;
            // The swap event and both sample-rate events share one handler, so any of them re-runs
            // Adjust.
            m_App.MeasurementSwappedEvent += OnUpdateNeededEvent;
            m_SpecActiveIFDB = specDictionary.SafeGet<ActiveIFDatabase>("ActiveIFDB");
            m_WavActiveIFDB = wavDictionary.SafeGet<ActiveIFDatabase>("ActiveIFDB");
            m_SpecSampleRate = specDictionary.SafeGet<IFrequencyParameter>("SPEC_SampleRate");
            m_SpecSampleRate.ValueChanged += OnUpdateNeededEvent;
            m_WavSampleRate = wavDictionary.SafeGet<IFrequencyParameter>("WAV_SampleRate");
            m_WavSampleRate.ValueChanged += OnUpdateNeededEvent;
        }

        private void OnUpdateNeededEvent(object sender, EventArgs e)
        {
            Adjust();
        }

        public override void DisconnectEvents()
        {
            base.DisconnectEvents();
            m_App.MeasurementSwappedEvent -= OnUpdateNeededEvent;
            m_SpecSampleRate.ValueChanged -= OnUpdateNeededEvent;
            m_WavSampleRate.ValueChanged -= OnUpdateNeededEvent;
        }

        public override void Adjust()
        {
            // The base adjustment runs first; the maximum set below then replaces any limit it
            // left.
            base.Adjust();
            ActiveIFDatabase currentMeasActiveIFDB = m_WavActiveIFDB;
            IFrequencyParameter currentMeasSampleRate = m_WavSampleRate;
            // Any measurement name other than "SPEC" keeps the WAV database and sample rate picked
            // above.
            if (m_App.CurrentMeasurement.Name == "SPEC")
            {
                currentMeasActiveIFDB = m_SpecActiveIFDB;
                currentMeasSampleRate = m_SpecSampleRate;
            }
            FastCaptureDataFormatType dataFormat = (FastCaptureDataFormatType)m_FastCaptureDataFormat.Value;
            // Auto and Int32 are resolved from the sample rate. For example, 40 MHz gives Int16,
            // while exactly 50 MHz fails the strict less-than test and gives Float32. Int16 and
            // Float32 pass through unchanged.
            if (dataFormat == FastCaptureDataFormatType.Auto || dataFormat == FastCaptureDataFormatType.Int32)
            {
                if (currentMeasSampleRate.Value < 50000000)
                {
                    dataFormat = FastCaptureDataFormatType.Int16;
                }
                else
                {
                    dataFormat = FastCaptureDataFormatType.Float32;
                }
            }
            m_FastCaptureLength.MaxValue = currentMeasActiveIFDB.GetMaxFastCapturePoints(dataFormat, currentMeasSampleRate.Value);
            // In debug builds this flags a limit that came back as zero or negative.
            AssertUtil.DebugAssert("FastCaptureLenght MaxValue is negative!", m_FastCaptureLength.MaxValue > 0);
        }

        private static string[] m_superiors = new string[] { "FastCaptureDataFormat" };
    }
}
