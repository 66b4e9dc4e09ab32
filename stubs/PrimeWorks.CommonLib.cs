// Stand-in for the host application's common library (PrimeWorks.CommonLib): language/date formatting and
// the message box helper (modal with an answer, or modeless). Only what the driver calls.
using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace PrimeWorks.CommonLib
{
    /// <summary>The formats dates are written in for the device and the database.</summary>
    public class LanguageConversion
    {
        public DateTimeFormatInfo DateTimeFormat { get; } = CultureInfo.InvariantCulture.DateTimeFormat;
    }

    public static class ModelessMessageBox
    {
        /// <summary>
        /// A test's own hook: when set, it is called with (text, caption) instead of showing a box, and its
        /// result is the answer.
        /// </summary>
        public static Func<string, string, DialogResult> Answer;

        /// <summary>A modal box; returns the user's answer.</summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Func<string, string, DialogResult> answer = Answer;
            if (answer != null)
                return answer(text, caption);
            return MessageBox.Show(text, caption, buttons, icon);
        }

        /// <summary>A modeless box: shown on its own UI thread, the caller carries on at once.</summary>
        public static void Show(string text)
        {
            Func<string, string, DialogResult> answer = Answer;
            if (answer != null)
            {
                answer(text, "");
                return;
            }
            Thread thread = new Thread(() => Application.Run(CreateForm(text)));
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        private static Form CreateForm(string text)
        {
            Form form = new Form
            {
                Text = "",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterScreen,
                MinimizeBox = false,
                MaximizeBox = false,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(12)
            };
            FlowLayoutPanel panel = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Fill
            };
            Label label = new Label { Text = text ?? "", AutoSize = true, MaximumSize = new Size(400, 0) };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.None };
            ok.Click += (s, e) => form.Close();
            panel.Controls.Add(label);
            panel.Controls.Add(ok);
            form.Controls.Add(panel);
            form.AcceptButton = ok;
            return form;
        }
    }
}
