/*
 * Checks through SCPI commands and the Mode Setup button how the IF path is set, read back and
 * described. The SPEC and WAV path commands share one value. With auto on, the next measurement
 * start puts the path back to Auto. A device setting can make the path commands fail.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace IQAnalyzer.Tests
{
    public class IFPathTests
    {
        [Fact]
        public void SpectrumAndWaveformPathsAreOneParameter()
        {
            using (var instrument = new Instrument())
            {
                instrument.Scpi(":IFP:AUTO OFF");
                instrument.Scpi(":SPEC:IFP NARROW");
                // A path set under SPEC reads back under WAV, and setting it by hand while auto is
                // off leaves auto off.
                Assert.Equal("Narrow", instrument.Scpi(":WAV:IFP?"));
                Assert.Equal("0", instrument.Scpi(":IFP:AUTO?"));
                // With auto on, the next measurement's start puts the path back to Auto.
                instrument.Scpi(":IFP:AUTO ON");
                instrument.Scpi(":SPEC:IFP NARROW");
                instrument.Scpi(":CONF:WAV");
                Assert.Equal("Auto", instrument.Scpi(":IFP?"));
            }
            using (var instrument = new Instrument("IfPathSelectable", "false"))
            {
                // With IfPathSelectable false, the command's error -113 appears in the captured
                // console output, not in the returned string.
                instrument.Scpi(":IFP:AUTO OFF");
                Assert.Contains("error -113", instrument.Output);
            }
        }

        [Fact]
        public void ModeSetupNamesTheWidebandPathAfterTheDevice()
        {
            using (var instrument = new Instrument("WidebandIFBandwidth", "125000000"))
            {
                instrument.Form.Controls.OfType<Button>().Single(button => button.Text == "Mode Setup").PerformClick();
                // The wideband entry reads "125 MHz", made from the WidebandIFBandwidth setting of
                // 125000000.
                Assert.Contains("help context 5005: IF path Auto, Narrow, 125 MHz, IFIOOut", instrument.Output);
            }
        }
    }
}
