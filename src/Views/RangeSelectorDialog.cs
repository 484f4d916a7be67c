using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Motion.Views
{
    /// <summary>
    /// Lists the time intervals; OK confirms the selected one.
    /// </summary>
    public class RangeSelectorDialog : Form
    {
        private readonly ListBox intervalList = new ListBox { Dock = DockStyle.Fill };

        public bool IsConfirmed { get; private set; }

        public string SelectedTimeIntervalStr { get; private set; }

        public RangeSelectorDialog(IEnumerable<string> timeIntervals)
        {
            Text = "Range Selector";
            StartPosition = FormStartPosition.CenterScreen;
            intervalList.Items.AddRange(timeIntervals.Cast<object>().ToArray());
            intervalList.DoubleClick += (s, e) => Confirm();

            var okButton = new Button { Text = "OK", Dock = DockStyle.Bottom };
            okButton.Click += (s, e) => Confirm();
            AcceptButton = okButton;

            Controls.Add(intervalList);
            Controls.Add(okButton);
        }

        /// <summary>
        /// Takes the selected interval and closes; without a selection the dialog stays open.
        /// </summary>
        private void Confirm()
        {
            if (intervalList.SelectedItem == null) return;
            SelectedTimeIntervalStr = (string)intervalList.SelectedItem;
            IsConfirmed = true;
            Close();
        }
    }
}
