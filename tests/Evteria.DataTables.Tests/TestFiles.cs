/*
 * Locates Data/Tables.xml under the test output folder, makes unique temp paths, loads that XML
 * and flattens tables to one string for comparisons. With parallel runs off, no other test can set
 * EVTERIA_PLC_FDT between a Plc call's SetEnvironmentVariable and its GetPLC.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Evteria.DataTables;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evteria.DataTables.Tests
{
    static class TestFiles
    {
        public static string Xml
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Tables.xml"); }
        }

        public static string Temp(string extension)
        {
            // The "N" format gives 32 hex digits with no hyphens; nothing here deletes the files.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        public static DataTables LoadXml()
        {
            return new DataTables(Xml, FileType.XML);
        }

        // every field of every table, in order
        public static string Dump(DataTables dataTables)
        {
            // Invariant culture keeps 3.5 printing as "3.5" on any locale, and a null value prints
            // as an empty string.
            return string.Join(" ", dataTables.Tables.SelectMany(t => t.Cells.SelectMany(c => c.Fields))
                .Select(f => Convert.ToString(f.Value, CultureInfo.InvariantCulture)));
        }
    }
}
