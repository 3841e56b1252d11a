using System;
using Keysight.Ccl.Api.UI;
using Agilent.SA.InstInterfaces;
using Agilent.SA.IQAnalyzer;
using Agilent.SA.Types;
using Agilent.SA.Measurements;
using Agilent.SA.Application;
using Keysight.SA.Data;
using Agilent.SA.Utils;

namespace Agilent.SA.IQAnalyzerApplication
{
    /// <summary>
    /// Steps a frequency through a three-per-decade sequence at 1 Hz resolution, mirrored for
    /// negative values, with 10 Hz as the smallest nonzero magnitude.
    /// </summary>
    public class IQAnalyzerFrequencyStepProvider : INumericStepProvider, INumericStepProvider<double>
    {
        double resolution = 1;  //Keep it simple at 1Hz. This is what swept SA uses
        #region INumericStepProvider Members

        public double GetNextValue(double curVal, int stepCount)
        {
            double next = 0.0;
            // A positive step count moves away from zero on both sides, so for negative values the
            // step direction is reversed.
            if (curVal < 0.0)//Negative values going to more negative
            {
                //Want to step towards more negative values
                StepDirection stepDir = stepCount >= 0 ? StepDirection.Decrease : StepDirection.Increase;

                //Exception: we are at minus 10
                if (curVal >= -10.0 && stepDir == StepDirection.Decrease)
                {
                    next = 0.0;
                    return next;
                }
               
                //Drop the sign and invert the direction
                double curValMag = Math.Abs(curVal);
                // The sequence works on the magnitude; the sign is put back after clamping.
                next = CommonPPDSequence.NextVal(curValMag, resolution, CommonPPDSequence.threePPD, stepDir);

                //Don't go < 10 hz
                if (next < 10)
                {
                    next = 10;
                }
                next = -next;
                return next;
            }
            else if (curVal == 0.0)//Transitioning zero
            {
                // From zero the value jumps to plus or minus 10 depending on the sign of the step
                // count.
                if (stepCount < 0)
                    next = -10.0;
                else
                    next = 10.0;
                return next;
            }
            
            //This leaves positive numbers

            //Want to step towards more positive values
            StepDirection posStepDir = stepCount >= 0 ? StepDirection.Increase : StepDirection.Decrease;

            //Exception: we are at plus 10
            if (curVal <= 10.0 && posStepDir == StepDirection.Decrease)
            {
                next = 0.0;
                return next;
            }

            next = CommonPPDSequence.NextVal(curVal, resolution, CommonPPDSequence.threePPD, posStepDir);

            //Don't go < 10 hz
            if (next < 10)
            {
                next = 10;
            }
                
            return next;
            
        }
        #endregion
    }

    /// <summary>
    /// This is a functor that returns a step size for an arbitrary frequency.
    /// The purpose of this functor is to make it easy to have an RPG step size
    /// which depends on another frequency (i.e. center frequency)
    /// </summary>
    public class IQAnalyzerFrequencyRpgProvider : INumericStepProvider, INumericStepProvider<double>
    {
        IDataDictionary m_data;
        IFrequencyParameter m_CenterFreq;
        ApplicationBase m_App;
        public IQAnalyzerFrequencyRpgProvider(IDataDictionary state, ApplicationBase app, IFrequencyParameter centerFreq)
        {
            m_data = state;
            m_App = app;
            m_CenterFreq = centerFreq;
        }
        #region INumericStepProvider Members

        /// <summary>
        /// The step is one two-hundredth of a reference frequency, multiplied by the tick count.
        /// For example, a 10 MHz span gives 50 kHz per tick, so 3 ticks add 150 kHz.
        /// </summary>
        public double GetNextValue(double curVal, int rawTicks)
        {
            // With no application the spectrum rule is used.
            switch (m_App == null ? "SPECtrum" : m_App.CurrentMeasurement.ScpiName)
            {
                case "SPECtrum":
                    {
                        IDataDictionary specDictionary = (IDataDictionary)m_data["SPEC"];
                        double step = ((IFrequencyParameter)specDictionary["SPEC_Span"]).Value / 200;
                        double next = curVal + rawTicks * step;
                        return next;
                    }
                case "WAVeform":
                    {
                        IDataDictionary specDictionary = (IDataDictionary)m_data["SPEC"];
                        // Waveform steps by the center frequency kept in the SPEC dictionary, not
                        // by a span.
                        double step = ((IFrequencyParameter)specDictionary["Center Frequency"]).Value / 200;
                        double next = curVal + rawTicks * step;
                        return next;
                    }

                default:
                    {
                        // If possible, make the step size equal to the center frequency divided by
                        // the number of NSTEP divisions.  This was chosen to match the
                        // behavior for spectrum analysis, which makes the RPG step size equal to 
                        // the span divided by the number of NSTEP divisions.

                        double step = m_data.SafeGet<IFrequencyParameter>("Center Frequency").Value / 200;
                        double next = curVal + rawTicks * step;
                        return next;
                    }

            }
        }
        #endregion
    }
}
