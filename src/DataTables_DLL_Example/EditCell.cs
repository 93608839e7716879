using System;
using System.Windows.Forms;

using Evteria.DataTables;

namespace Data_Tables_DLL_Example
{
    // The cell value editor: a label (the field's description) and a text box (its value) for each field of a cell
    public class EditCell : Form
    {
        /// <summary>
        /// Shows a modal editor for every field of the cell and, on OK, writes back only the fields
        /// whose text was changed. A value the library rejects is reported and skipped, and the
        /// remaining fields are still written.
        /// </summary>
        public void ShowCellValueEditor(Cell cell, Table table)
        {
            FieldType type = table.Columns[cell.ColumnIndex].Type;
            int fieldsCount = cell.Fields.Count();
            string[] oldTexts = new string[fieldsCount];
            TextBox[] textBoxes = new TextBox[fieldsCount];

            TableLayoutPanel layout = new TableLayoutPanel() { ColumnCount = 2, AutoSize = true, Padding = new Padding(10) };
            for (int i = 0; i < fieldsCount; i++)
            {
                // The original text is kept so that untouched fields can be recognised after the
                // dialog closes.
                oldTexts[i] = textFromValue(cell.Fields[i].Value, type);
                textBoxes[i] = new TextBox() { Text = oldTexts[i], Width = 200 };
                layout.Controls.Add(new Label() { Text = cell.Fields[i].Description, AutoSize = true, Anchor = AnchorStyles.Left });
                layout.Controls.Add(textBoxes[i]);
            }
            Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel() { AutoSize = true, Anchor = AnchorStyles.Right };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            layout.Controls.Add(buttons);
            layout.SetColumnSpan(buttons, 2);

            Text = "Edit cell (" + cell.RowIndex + ", " + cell.ColumnIndex + ")";
            Controls.Add(layout);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            AcceptButton = ok;
            CancelButton = cancel;

            // Cancel or closing the window leaves every field as it was.
            if (ShowDialog() != DialogResult.OK)
                return;

            for (int i = 0; i < fieldsCount; i++)
            {
                // Untouched fields are not reassigned, so their values never go through the text
                // round trip.
                if (textBoxes[i].Text == oldTexts[i])
                    continue;
                try
                {
                    cell.Fields[i].Value = valueFromText(textBoxes[i].Text, type);
                }
                catch (DataTablesExceptions ex)
                {
                    MessageBox.Show(ex.Message, cell.Fields[i].Description);
                }
            }
        }

        // The value as Form1 shows it
        private static string textFromValue(object value, FieldType type)
        {
            // Booleans appear as "1" or "0" and timers go through FormatsConverter, the same as in
            // the Form1 grid.
            switch (type)
            {
                case FieldType.Boolean:
                    return Convert.ToBoolean(value) ? "1" : "0";

                case FieldType.Timer:
                    return FormatsConverter.TimerValueToString(Convert.ToUInt32(value));

                default:
                    return value.ToString();
            }
        }

        private static object valueFromText(string text, FieldType type)
        {
            switch (type)
            {
                case FieldType.Boolean:
                    if (text.Trim() == "1")
                        return true;
                    if (text.Trim() == "0")
                        return false;
                    // Only a trimmed "1" or "0" becomes a bool; any other text is handed on as the
                    // raw string.
                    return text;

                case FieldType.Timer:
                    return FormatsConverter.TimerValueFromString(text);

                default:
                    return text;
            }
        }
    }
}
