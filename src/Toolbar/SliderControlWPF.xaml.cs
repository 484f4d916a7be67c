/*
 * Hosts a single floating window that edits a Grasshopper number slider in whole steps and keeps
 * both sides in step. User input from the WPF slider, the text box and the step buttons goes
 * through Value or Slider_ValueChanged into WriteToGhSlider, which sets the Grasshopper slider and
 * asks for a recompute. Writes are spaced at least 16 ms apart, and during a mouse drag they are
 * held back until the drag pauses or ends. Changes made on the Grasshopper side come back through
 * GhSlider_ValueChanged, which raises _isSyncingFromGhSlider so that they are not written back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Grasshopper.Kernel.Special;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace Motion.Toolbar
{
    public partial class SliderControlWPF : Window, INotifyPropertyChanged
    {
        GH_NumberSlider _slider;
        private double _value;
        private DispatcherTimer _dragTimer;
        /// <summary>
        /// Time of the last write to the Grasshopper slider; MinValue lets the first write through
        /// at once.
        /// </summary>
        private DateTime _lastUpdate = DateTime.MinValue;
        private bool _isSliderMouseDown = false;
        /// <summary>
        /// Latest value from the WPF slider or Value, written when a drag pauses or the mouse is
        /// released.
        /// </summary>
        private double _pendingSliderValue = 0;
        private DispatcherTimer _resetTimer;
        private DispatcherTimer _timerV1;
        private Button _lastPressedButton = null;
        private bool _autoIncrease = false;
        private bool _autoDecrease = false;
        private DispatcherTimer _autoStepTimer;

        private static SliderControlWPF _instance;
        /// <summary>
        /// Matches any character other than a digit, '.' or '-', for screening typed text.
        /// </summary>
        private static readonly Regex _regex = new Regex(@"[^0-9.-]+");

        public event PropertyChangedEventHandler PropertyChanged;

        private SliderControlWPF(GH_NumberSlider ghSlider)
        {
            InitializeComponent();
            // Fires once, 16 ms after the last drag movement, since each movement restarts it.
            _dragTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
            _resetTimer = new DispatcherTimer();
            _autoStepTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            slider.ValueChanged += Slider_ValueChanged;
            slider.PreviewMouseDown += Slider_MouseDown;
            slider.PreviewMouseUp += Slider_MouseUp;
            Closed += Window_Closed;
            _autoStepTimer.Tick += AutoStepTimer_Tick;
            _dragTimer.Tick += updateValue;
            OnInitialize(ghSlider);
        }

        public double Value
        {
            // Stored already rounded, so it always holds a whole number.
            get { return _value; }
            set
            {
                // Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4; a set that
                // rounds to the current value does nothing at all.
                double rounded = Math.Round(value);

                if (Math.Abs(_value - rounded) > double.Epsilon)
                {
                    _value = rounded;
                    _pendingSliderValue = rounded;

                    // While dragging, the drag timer and mouse-up do the writing; otherwise a
                    // change within 16 ms of the last write is not sent from here.
                    if (!_isSliderMouseDown)
                    {
                        DateTime now = DateTime.Now;
                        TimeSpan elapsed = now - _lastUpdate;
                        if (elapsed.TotalMilliseconds >= 16)
                        {
                            WriteToGhSlider(rounded);
                            _lastUpdate = now;
                        }
                    }

                    OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Keeps one window open; a second call rebinds the existing window to the new slider
        /// rather than opening another.
        /// </summary>
        public static void ShowWindow(GH_NumberSlider ghSlider)
        {
            if (ghSlider == null)
            {
                return;
            }

            if (_instance == null)
            {
                _instance = new SliderControlWPF(ghSlider);
                _instance.Show();
                // Clearing the instance on close lets the next call build a fresh window.
                _instance.Closed += (s, e) => _instance = null;
                return;
            }

            try
            {
                if (_instance.WindowState == WindowState.Minimized)
                {
                    _instance.WindowState = WindowState.Normal;
                }
                _instance.OnInitialize(ghSlider);
                _instance.Show();
                _instance.Activate();
                _instance.Focus();
                // Switching Topmost off and on pushes the window in front of other windows.
                _instance.Topmost = false;
                _instance.Topmost = true;
            }
            catch
            {
                _instance = null;
                _instance = new SliderControlWPF(ghSlider);
                _instance.Show();
                _instance.Closed += (s, e) => _instance = null;
            }
        }

        void SyncFromGhSlider()
        {
            if (_slider != null)
            {
                // Range and value are rounded to match the whole-number steps, e.g. minimum 0.4,
                // maximum 9.6 and value 7.5 become 0, 10 and 8.
                double minimum = Math.Round((double)_slider.Slider.Minimum);
                double maximum = Math.Round((double)_slider.Slider.Maximum);
                double current = Math.Round((double)_slider.Slider.Value);
                bool rangeChanged = false;

                if (Math.Abs(slider.Minimum - minimum) > double.Epsilon)
                {
                    slider.Minimum = minimum;
                    rangeChanged = true;
                }

                if (Math.Abs(slider.Maximum - maximum) > double.Epsilon)
                {
                    slider.Maximum = maximum;
                    rangeChanged = true;
                }

                // A range change forces the set as well, so the value is clamped into the new
                // range; a rounded value of 12 with maximum 10 gives 10.
                if (Math.Abs(Value - current) > double.Epsilon | rangeChanged)
                {
                    Value = Math.Max(minimum, Math.Min(maximum, current));
                }
            }
        }

        /// <summary>
        /// _isSyncingFromGhSlider is raised while the window mirrors the Grasshopper slider. This
        /// keeps the resulting Value changes from being written back and recomputing again.
        /// </summary>
        private void GhSlider_ValueChanged(object sender, EventArgs e)
        {
            _isSyncingFromGhSlider = true;
            SyncFromGhSlider();
            _isSyncingFromGhSlider = false;
        }

        /// <summary>
        /// A null slider leaves the window bound to its current slider.
        /// </summary>
        void OnInitialize(GH_NumberSlider ghSlider)
        {
            if (ghSlider != null)
            {
                // The window mirrors only the slider it shows, so the one it replaces is let go.
                if (_slider != null) _slider.Slider.ValueChanged -= GhSlider_ValueChanged;
                _slider = ghSlider;
                _slider.Slider.ValueChanged += GhSlider_ValueChanged;
                slider.Minimum = (double)_slider.Slider.Minimum;
                slider.Maximum = (double)_slider.Slider.Maximum;
                // Goes through Value, so the starting value is rounded and written back straight
                // away unless written within the last 16 ms.
                Value = (double)_slider.Slider.Value;
            }
        }

        bool _isSyncingFromGhSlider = false;

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignores movements that come from mirroring the Grasshopper slider.
            if (_isSyncingFromGhSlider) return;

            _pendingSliderValue = e.NewValue;

            if (_isSliderMouseDown)
            {
                // Restarting the timer on each movement delays the write until the drag has paused
                // for 16 ms.
                _dragTimer.Stop();
                _dragTimer.Start();
            }
            else
            {
                DateTime now = DateTime.Now;
                TimeSpan elapsed = now - _lastUpdate;
                if (elapsed.TotalMilliseconds >= 16)
                {
                    WriteToGhSlider(e.NewValue);
                    _lastUpdate = now;
                }
            }
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private void textBoxValidation(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled discards it, so a keystroke such as "a" never reaches the
            // text box.
            e.Handled = _regex.IsMatch(e.Text);
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                UpdateFromTextBox();
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateFromTextBox();
        }

        void UpdateFromTextBox()
        {
            int val;
            // Only whole numbers parse: "3.5" or "-" fail and the box shows the current value
            // again.
            if (Int32.TryParse(valueTextBox.Text, out val))
            {
                val = (int)Math.Max(slider.Minimum, Math.Min(slider.Maximum, val));
                Value = val;
            }
            else
            {
                valueTextBox.Text = Value.ToString();
            }
            // Clearing focus ends editing, so the value is not applied twice via LostFocus.
            FocusManager.SetFocusedElement(this, null);
        }

        private void plusButton_Click(object sender, RoutedEventArgs e)
        {
            MouseButtonEventArgs mouseButtonEventArgs = e as MouseButtonEventArgs;
            // Only a right-button press is treated as a toggle, and only when the handler receives
            // mouse button arguments.
            bool isRightClick = mouseButtonEventArgs != null && mouseButtonEventArgs.ChangedButton == MouseButton.Right;

            if (isRightClick)
            {
                _autoIncrease = !_autoIncrease;
                // The two auto modes exclude each other, so turning one on turns the other off.
                _autoDecrease = false;
                plusButton.Background = _autoIncrease ? System.Windows.Media.Brushes.LightGreen : null;
                minusButton.Background = null;

                if (_autoIncrease)
                {
                    _autoStepTimer.Start();
                }
                else
                {
                    _autoStepTimer.Stop();
                }
                return;
            }

            // Plain clicks do nothing while an auto mode is running.
            if (!_autoIncrease && !_autoDecrease)
            {
                Value = Math.Min(slider.Maximum, Value + 1);
            }
        }

        private void minusButton_Click(object sender, RoutedEventArgs e)
        {
            MouseButtonEventArgs mouseButtonEventArgs = e as MouseButtonEventArgs;
            bool isRightClick = mouseButtonEventArgs != null && mouseButtonEventArgs.ChangedButton == MouseButton.Right;

            if (isRightClick)
            {
                _autoDecrease = !_autoDecrease;
                _autoIncrease = false;
                minusButton.Background = _autoDecrease ? System.Windows.Media.Brushes.LightGreen : null;
                plusButton.Background = null;

                if (_autoDecrease)
                {
                    _autoStepTimer.Start();
                }
                else
                {
                    _autoStepTimer.Stop();
                }
                return;
            }

            if (!_autoIncrease && !_autoDecrease)
            {
                Value = Math.Max(slider.Minimum, Value - 1);
            }
        }

        private void minButton_Click(object sender, RoutedEventArgs e)
        {
            Value = slider.Minimum;
        }

        private void maxButton_Click(object sender, RoutedEventArgs e)
        {
            Value = slider.Maximum;
        }

        private void updateValue(object sender, EventArgs e)
        {
            _dragTimer.Stop(); // Stop the DispatcherTimer after it fires once

            // If the mouse was released first, the mouse-up handler has already written the
            // pending value.
            if (!_isSliderMouseDown)
            {
                return;
            }

            DateTime now = DateTime.Now;
            TimeSpan elapsed = now - _lastUpdate;

            if (elapsed.TotalMilliseconds >= 16)
            {
                WriteToGhSlider(_pendingSliderValue);
                _lastUpdate = now;
            }
        }

        void WriteToGhSlider(double value)
        {
            // Returning here while mirroring keeps a Grasshopper change from being written back to
            // itself.
            if (_slider == null || _isSyncingFromGhSlider)
            {
                return;
            }

            _slider.Slider.Value = (decimal)value;
            // Expiring the solution makes Grasshopper recompute with the new value.
            _slider.ExpireSolution(true);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Stopping the timers keeps them from ticking against the closed window.
            _resetTimer.Stop();
            _dragTimer.Stop();
            _autoStepTimer.Stop();
        }

        private void Slider_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _isSliderMouseDown = true;
        }

        private void Slider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _isSliderMouseDown = false;
            // Always writes on release, even inside 16 ms, so the final drag position is applied.
            WriteToGhSlider(_pendingSliderValue);
        }

        private void AutoStepTimer_Tick(object sender, EventArgs e)
        {
            // Runs every 100 ms and steps by 1; at a bound the value stops moving, but the timer
            // keeps running until the mode is toggled off.
            if (_autoIncrease)
            {
                Value = Math.Min(slider.Maximum, Value + 1);
            }
            else if (_autoDecrease)
            {
                Value = Math.Max(slider.Minimum, Value - 1);
            }
        }
    }
}
