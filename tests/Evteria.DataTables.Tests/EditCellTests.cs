using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Data_Tables_DLL_Example;
using Xunit;

namespace Evteria.DataTables.Tests
{
    // Drives the example program's cell value editor (needs a display: run under xvfb-run where there is none)
    public class EditCellTests
    {
        // Types the texts into the editor's text boxes and presses the button; returns the captions of the message boxes shown
        static List<string> Edit(Cell cell, Table table, string button, params string[] texts)
        {
            List<string> messages = new List<string>();
            Timer timer = new Timer() { Interval = 50 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (form is EditCell && form.Visible)
                    {
                        TextBox[] textBoxes = Controls(form).OfType<TextBox>().ToArray();
                        for (int i = 0; i < texts.Length; i++)
                            textBoxes[i].Text = texts[i];
                        Controls(form).OfType<Button>().Single(b => b.Text == button).PerformClick();
                    }
                    else if (!(form is EditCell))
                    {
                        messages.Add(form.Text);
                        form.Close();
                    }
                }
            };
            timer.Start();
            new EditCell().ShowCellValueEditor(cell, table);
            timer.Stop();
            return messages;
        }

        static IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        [Fact]
        public void TheEditorSetsTheChangedFieldsAndShowsRefusals()
        {
            Table alarms = TestFiles.LoadXml().Tables["Alarms"];
            Table recipes = TestFiles.LoadXml().Tables["Recipes"];

            Assert.Empty(Edit(alarms.Cells[0, 1], alarms, "OK", "1", "1", "0"));
            Assert.Equal(new object[] { true, true, false }, alarms.Cells[0, 1].Fields.Select(f => f.Value).ToArray());
            Assert.False(alarms.Cells[0, 0].ValueChanged);
            Assert.Empty(Edit(recipes.Cells[0, 4], recipes, "OK", "00:02:00.50"));
            Assert.Equal(12050u, recipes.Cells[0, 4].Fields[0].Value);
            Assert.Empty(Edit(recipes.Cells[0, 0], recipes, "Cancel", "20"));
            Assert.Equal(10L, recipes.Cells[0, 0].Fields[0].Value);

            Assert.Equal(new[] { "Speed" }, Edit(recipes.Cells[0, 0], recipes, "OK", "1001"));
            Assert.Equal(new[] { "High" }, Edit(recipes.Cells[0, 6], recipes, "OK", "1", "7"));
            Assert.Equal(new[] { "Delay" }, Edit(recipes.Cells[0, 4], recipes, "OK", "2 minutes"));
            Assert.Equal(new object[] { 10L, 12050u, 100L }, new[] { recipes.Cells[0, 0], recipes.Cells[0, 4], recipes.Cells[0, 6] }.Select(c => c.Fields.Last().Value).ToArray());
        }
    }
}
