/*
 * Converts timer counts in hundredths of a second to and from an "HH:MM:SS.hh" string and a
 * four-element array. The array is ordered hundredths, seconds, minutes, hours. Outgoing values
 * are capped at 99:59:59.99. Incoming parts are combined without range checks, and any parse or
 * access failure becomes a WrongStringFormat error.
 */
using System;
using Evteria.DataTables.Collections;

namespace Evteria.DataTables
{
    public static class FormatsConverter
    {
        public static string TimerValueToString (uint value)
        {
            uint huns = 0;
            uint secs = 0;
            uint mins = 0;
            uint hours = 0;

            // 36000000 hundredths is 100 hours, which would not fit the two-digit hours field, so
            // values are clamped to 99:59:59.99.
            if (value >= 36000000)
            {
                value = 35999999;
            }

            // Example: 372512 gives hours 1, minutes 12512/6000 = 2, seconds 512/100 = 5 and
            // hundredths 12, formatted as "01:02:05.12".
            hours = (value) / 360000;
            mins = (value % 360000) / 6000;
            secs = (value % 6000) / 100;
            huns = (value % 100);

            return String.Format("{0:00}:{1:00}:{2:00}.{3:00}", hours,mins,secs,huns);
        }

        public static uint[] TimerValueToArray (uint value)
        {
            uint huns = 0;
            uint secs = 0;
            uint mins = 0;
            uint hours = 0;

            if (value >= 36000000)
            {
                value = 35999999;
            }

            hours = (value) / 360000;
            mins = (value % 360000) / 6000;
            secs = (value % 6000) / 100;
            huns = (value % 100);

            // Lowest unit first, the same order TimerValueFromArray reads.
            return new uint[] { huns, secs, mins, hours };
        }

        public static uint TimerValueFromString (string value)
        {
            // Fields are read at fixed offsets 0, 3, 6 and 9, and the characters at 2, 5 and 8 are
            // not checked. A trimmed string shorter than 11 characters makes Substring throw,
            // which is reported as WrongStringFormat.
            value = value.Trim();

            uint huns = 0;
            uint secs = 0;
            uint mins = 0;
            uint hours = 0;

            try
            {
                hours = UInt32.Parse(value.Substring(0, 2));
                mins = UInt32.Parse(value.Substring(3, 2));
                secs = UInt32.Parse(value.Substring(6, 2));
                huns = UInt32.Parse(value.Substring(9, 2));
                return (((hours * 60) + mins) * 60 + secs) * 100 + huns;
            }
            catch
            {
                throw new DataTablesExceptions("String in wrong format",
                DataTablesExceptions.DataTablesException.WrongStringFormat);
            }
        }

        public static uint TimerValueFromArray (uint[] value)
        {
            try
            {
                // A null array or one shorter than four elements throws here, and the catch
                // reports it with the same string-format message and code.
                uint huns = value[0];
                uint secs = value[1];
                uint mins = value[2];
                uint hours = value[3];

                return (((hours * 60) + mins) * 60 + secs) * 100 + huns;
            }
            catch
            {
                throw new DataTablesExceptions("String in wrong format",
                DataTablesExceptions.DataTablesException.WrongStringFormat);
            }
        }
    }
}
