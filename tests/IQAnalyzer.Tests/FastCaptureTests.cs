/*
 * Checks the fast capture SCPI commands end to end, on a fresh Instrument for each test. A capture
 * followed by fetches hands out the captured data one block at a time. A capture refused for its
 * IF path or for missing hardware posts the expected errors. The capture length is clipped to a
 * memory limit that depends on the data format, whether that format follows the current
 * measurement's rate or is chosen by hand. Captured values are compared with the static
 * FastCaptureCommon.FastCaptureBuffer, and the limits with the FastCaptureMemory entry of
 * IoUtils.Settings.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog.files.Common;
using Agilent.SA.Utils;
using Xunit;

namespace IQAnalyzer.Tests
{
    public class FastCaptureTests
    {
        [Fact]
        public void CaptureThenFetchGivesSuccessiveBlocks()
        {
            using (var instrument = new Instrument())
            {
                // A fetch before any capture answers.
                Assert.True(Task.Run(() => instrument.Scpi(":FETC:FCAP?")).Wait(10000));
                // A length of 8 and a block of 4 give 16 buffer values and 8 per fetch, twice the
                // point counts, so two fetches empty the capture.
                instrument.Scpi(":FCAP:LENG 8");
                instrument.Scpi(":FCAP:BLOC 4");
                instrument.Scpi(":INIT:FCAP");
                string first = instrument.Scpi(":FETC:FCAP?");
                string second = instrument.Scpi(":FETC:FCAP?");

                var captured = FastCaptureCommon.FastCaptureBuffer.Select(v => v.ToString(CultureInfo.InvariantCulture)).ToArray();
                Assert.Equal(16, captured.Length);
                Assert.Equal(string.Join(",", captured.Take(8)), first);
                Assert.Equal(string.Join(",", captured.Skip(8)), second);
                Assert.Equal("0", instrument.Scpi(":INIT:CONT?"));
                // A new capture is fetched from its start.
                instrument.Scpi(":INIT:FCAP");
                Assert.Equal(first, instrument.Scpi(":FETC:FCAP?"));
            }
        }

        [Fact]
        public void CaptureRefusedSaysWhatIsWrong()
        {
            using (var instrument = new Instrument())
            {
                // Auto is switched off before a fixed Narrow path is chosen, a path that fast
                // capture refuses.
                instrument.Scpi(":IFP:AUTO OFF");
                instrument.Scpi(":SPEC:IFP NARROW");
                instrument.Scpi(":INIT:FCAP");
                // With no valid capture, the fetch replies with a single NaN, and the output holds
                // both the -241 path error and a -230 error.
                Assert.Equal("NaN", instrument.Scpi(":FETC:FCAP?"));
                Assert.Contains("error -241: Select correct IF Path or Input Port", instrument.Output);
                Assert.Contains("error -230: " + CommonResources.CmdOwsError, instrument.Output);
            }
            // A second instrument is built with the pair FastCaptureHW and false, for which the
            // capture posts -241 with the FcNotIfPath message.
            using (var instrument = new Instrument("FastCaptureHW", "false"))
            {
                instrument.Scpi(":INIT:FCAP");
                Assert.Contains("error -241: " + CommonResources.FcNotIfPath, instrument.Output);
            }
        }

        [Fact]
        public void LengthLimitFollowsFormatAndCurrentMeasurementsRate()
        {
            using (var instrument = new Instrument())
            {
                // memory / 4 and memory / 8 are the limits for 4-byte and 8-byte points, matching
                // GetMaxFastCapturePoints, which divides FastCaptureMemory by 4 for Int16 and by 8
                // for any other format.
                long memory = long.Parse(IoUtils.Settings["FastCaptureMemory"]);
                // Asks for far more points than the memory holds, then reads back the clipped
                // length.
                Func<string> lengthSetFarAbove = () =>
                {
                    instrument.Scpi(":FCAP:LENG 1e15");
                    return instrument.Scpi(":FCAP:LENG?");
                };
                instrument.Scpi(":CONF:WAV");
                instrument.Scpi(":WAV:SRAT 40000000");
                // At 40 MHz the limit is memory / 4, so the 4-byte format is in use; at 50 MHz it
                // drops to memory / 8.
                Assert.Equal((memory / 4).ToString(), lengthSetFarAbove());
                instrument.Scpi(":WAV:SRAT 50000000");
                Assert.Equal((memory / 8).ToString(), lengthSetFarAbove());
                instrument.Scpi(":CONF:SPEC");
                // Back in the spectrum measurement, the limit follows that measurement's own rate,
                // which gives memory / 4 again.
                Assert.Equal((memory / 4).ToString(), lengthSetFarAbove());
                // A format that is chosen is kept, whatever the rate.
                instrument.Scpi(":FCAP:FORM FLOAT32");
                // With FLOAT32 chosen, the limit stays at memory / 8 in spectrum, where the rate
                // alone gave memory / 4.
                Assert.Equal((memory / 8).ToString(), lengthSetFarAbove());
            }
        }
    }
}
