/*
 * Carries a device-reported sunset status code and a 16-bit last-valid-date value, and combines
 * them with the current UTC day count into one hex status string.
 */
using System;

namespace Weldelix.Hardware
{
    internal class SunsetStatusEventArgs : EventArgs
    {
        internal SunsetStatusEventArgs(WeldelixUSB.SunsetStatusCode sunsetStatus, ushort lastValidDate)
        {
            SunsetStatus = sunsetStatus;
            LastValidDate = lastValidDate;
        }

        public WeldelixUSB.SunsetStatusCode SunsetStatus
        {
            get;
            internal set;
        }

        [CLSCompliant(false)]
        public ushort LastValidDate
        {
            get;
            internal set;
        }
        public string FullStatusCode
        {
            get
            {
                // Counts whole days elapsed from the fixed start date in the code up to now, in
                // UTC.
                var today = DateTime.UtcNow - new DateTime(2010, 1, 1);
                int nDaysSince2010 = today.Days;
                // Joins 2 hex digits of status, 4 of LastValidDate and 4 of the day count; e.g.
                // Demo, 0x1234 and 300 days give 011234012C. A day count above 0xFFFF produces
                // more than 4 digits.
                return (((byte)SunsetStatus).ToString("X2") + LastValidDate.ToString("X4") + nDaysSince2010.ToString("X4"));
            }

        }
    }
}
