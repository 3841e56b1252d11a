/*
 * Starts the program with default settings and checks the result. Both SPEC and WAV measurements
 * must exist, with SPEC current. The spectrum view must be visible and there must be one waveform
 * view container. Registration of the Export panel must be printed.
 */
using System.Linq;
using Agilent.SA.Measurements.ComplexSpectrum;
using Agilent.SA.Measurements.Waveform;
using Xunit;

namespace IQAnalyzer.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartHoldsBothMeasurementsWithSpectrumCurrentAndBothViews()
        {
            using (var instrument = new Instrument())
            {
                // The keys are sorted so that the check does not depend on the collection's order.
                Assert.Equal(new[] { "SPEC", "WAV" }, instrument.App.Measurements.Keys.OrderBy(name => name));
                Assert.Equal("SPEC", instrument.App.CurrentMeasurement.Name);
                var views = instrument.Display.Controls;
                Assert.True(views.OfType<ComplexSpectrumViewContainer>().Single().Visible);
                Assert.Single(views.OfType<IQAnalyzerWaveformViewContainer>());
                Assert.Contains("registers Export panel SoappExportPanel", instrument.Output);
            }
        }
    }
}
