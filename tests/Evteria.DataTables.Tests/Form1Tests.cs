using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Data_Tables_DLL_Example;
using Xunit;

namespace Evteria.DataTables.Tests
{
    // Drives the example program's main window (needs a display: run under xvfb-run where there is none)
    public class Form1Tests
    {
        /// <summary>
        /// Reads a designer field by name through reflection. If the name stops matching a field,
        /// GetField returns null and GetValue throws NullReferenceException.
        /// </summary>
        static ToolStripItem Item(Form1 form, string name)
        {
            return (ToolStripItem)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void SaveIsOfferedForTablesReadFromThePlcAndSavingEndsThePlcActions()
        {
            // Set before the window is built so any PLC it opens loads the shared FDT, not a file
            // left by another test.
            Environment.SetEnvironmentVariable("EVTERIA_PLC_FDT", PlcTests.s_Fdt);
            using (Form1 form = new Form1())
            {
                // closes the dialogs and message boxes that the window shows, keeping their captions
                List<string> shown = new List<string>();
                // A Windows Forms timer ticks on the UI thread, so it keeps firing while a modal
                // dialog runs its own message loop.
                Timer timer = new Timer() { Interval = 50 };
                timer.Tick += delegate
                {
                    // ToArray takes a copy first, because closing a form changes
                    // Application.OpenForms while it is being enumerated.
                    foreach (Form other in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Visible).ToArray())
                    {
                        shown.Add(other.Text);
                        other.Close();
                    }
                };
                timer.Start();

                Item(form, "readStructureValuesFromPLCToolStripMenuItem").PerformClick();
                Assert.True(Item(form, "saveToUDTFileToolStripMenuItem").Enabled);
                Assert.True(Item(form, "ReadTable").Enabled);

                Item(form, "saveToUDTFileToolStripMenuItem").PerformClick();
                // Stopped before asserting so that no later window adds a caption.
                timer.Stop();
                // Reading from the PLC must show nothing; saving must show the file dialog once.
                Assert.Equal(new[] { "Select a file to save Data Tables to" }, shown);
                Assert.False(Item(form, "ReadTable").Enabled);
            }
        }
    }
}
