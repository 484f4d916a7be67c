/*
 * Shows a small window that edits a Grasshopper number slider's value through a track bar, a
 * numeric box and four buttons. The track bar works in hundredths, so slider values are multiplied
 * by 100 for it and divided by 100 on the way back. Every change path writes the new value into
 * the slider, mirrors it into the other control, and calls ExpireSolution(true) so the definition
 * recomputes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Motion;
using Grasshopper.Kernel.Special; // Required for GH_NumberSlider

/// <summary>
/// Form to get value from a slider
/// </summary>
public class ControlForm : System.Windows.Forms.Form
{
    private TrackBar trackBar;
    private NumericUpDown numUD;
    private Button OK_Btn;
    private Button Apply_Btn;
    private Button SliderApply_Btn;
    private Button Cancel_Btn;

    private GH_NumberSlider mSlider;

    public ControlForm(GH_NumberSlider slider)
    {
        // The slider must be stored before InitializeComponent runs, because that method reads its
        // minimum, maximum and value to set up both controls.
        this.mSlider = slider;
        InitializeComponent();
    }

    void InitializeComponent()
    {
        this.trackBar = new System.Windows.Forms.TrackBar();
        this.numUD = new System.Windows.Forms.NumericUpDown();
        this.OK_Btn = new System.Windows.Forms.Button();
        this.Apply_Btn = new System.Windows.Forms.Button();
        this.SliderApply_Btn = new System.Windows.Forms.Button();
        this.Cancel_Btn = new System.Windows.Forms.Button();

        // trackBar
        this.trackBar.Dock = System.Windows.Forms.DockStyle.Top;
        this.trackBar.Minimum = (int)(this.mSlider.Slider.Minimum * 100);
        this.trackBar.Maximum = (int)(this.mSlider.Slider.Maximum * 100);
        this.trackBar.Value = (int)(this.mSlider.Slider.Value * 100);
        this.trackBar.Scroll += new System.EventHandler(this.trackBar_Scroll);
        this.Controls.Add(this.trackBar);

        // numUD
        this.numUD.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.numUD.Minimum = this.mSlider.Slider.Minimum;
        this.numUD.Maximum = this.mSlider.Slider.Maximum;
        this.numUD.Value = this.mSlider.Slider.Value;
        this.numUD.DecimalPlaces = 2;
        this.numUD.ValueChanged += new System.EventHandler(this.numUD_ValueChanged);
        this.Controls.Add(this.numUD);

        // OK_Btn
        this.OK_Btn.Text = "OK";
        this.OK_Btn.Location = new System.Drawing.Point(10, this.trackBar.Bottom + 10);
        this.OK_Btn.Click += new System.EventHandler(this.OK_Btn_Click);

        // Apply_Btn
        this.Apply_Btn.Text = "Apply";
        this.Apply_Btn.Location = new System.Drawing.Point(this.OK_Btn.Right + 10, this.trackBar.Bottom + 10);
        this.Apply_Btn.Click += new System.EventHandler(this.Apply_Btn_Click);

        // SliderApply_Btn
        this.SliderApply_Btn.Text = "Slider Apply";
        this.SliderApply_Btn.Location = new System.Drawing.Point(this.Apply_Btn.Right + 10, this.trackBar.Bottom + 10);
        this.SliderApply_Btn.Click += new System.EventHandler(this.SliderApply_Btn_Click);

        // Cancel_Btn
        this.Cancel_Btn.Text = "Cancel";
        this.Cancel_Btn.Location = new System.Drawing.Point(this.SliderApply_Btn.Right + 10, this.trackBar.Bottom + 10);
        this.Cancel_Btn.Click += new System.EventHandler(this.Cancel_Btn_Click);

        // ControlForm
        this.ClientSize = new System.Drawing.Size(300, 200);
        this.Controls.Add(this.trackBar);
        this.Controls.Add(this.numUD);
        this.Controls.Add(this.OK_Btn);
        this.Controls.Add(this.Apply_Btn);
        this.Controls.Add(this.SliderApply_Btn);
        this.Controls.Add(this.Cancel_Btn);
    }

    /// <summary>
    /// The apply button.
    /// </summary>
    private void Apply_Btn_Click(object sender, EventArgs e)
    {
        // Steps the value down by one. scaleToSlider clamps the result, so a value already at the
        // minimum stays there.
        scaleToSlider(mSlider.Slider.Value - decimal.One);
    }

    /// <summary>
    /// The Slider apply button.
    /// </summary>
    private void SliderApply_Btn_Click(object sender, EventArgs e)
    {
        scaleToSlider(mSlider.Slider.Maximum);
    }
    /// <summary>
    /// The OK Click Event.
    /// </summary>
    private void OK_Btn_Click(object sender, EventArgs e)
    {
        // Steps the value up by one; with a maximum of 10, a value of 9.5 becomes 10.5 and is
        // clamped to 10.
        scaleToSlider(mSlider.Slider.Value + decimal.One);
    }
    /// <summary>
    /// The Cancel Click Event
    /// </summary>
    private void Cancel_Btn_Click(object sender, EventArgs e)
    {
        scaleToSlider(mSlider.Slider.Minimum);
    }
    /// <summary>
    /// trackbar value changed
    /// </summary>
    private void trackBar_Scroll(object sender, EventArgs e)
    {
        // Converts track bar units back to slider units, so a position of 257 becomes 2.57.
        double value = (double)trackBar.Value / 100;
        mSlider.Slider.Value = (decimal)value;
        numUD.Value = (decimal)value;
        mSlider.ExpireSolution(true);
    }
    /// <summary>
    /// numericUD changed value
    /// </summary>
    private void numUD_ValueChanged(object sender, EventArgs e)
    {
        double value = (double)numUD.Value;
        mSlider.Slider.Value = (decimal)value;
        // Assigning TrackBar.Value in code does not raise Scroll, so this does not feed back into
        // trackBar_Scroll.
        trackBar.Value = (int)(value * 100);
        mSlider.ExpireSolution(true);
    }

    /// <summary>
    /// Updates the the slider to the specified values
    /// </summary>
    private void scaleToSlider(decimal value)
    {
        value = Math.Max(mSlider.Slider.Minimum, Math.Min(value, mSlider.Slider.Maximum));
        mSlider.Slider.Value = value;
        trackBar.Value = (int)(value * 100);
        numUD.Value = value;
        mSlider.ExpireSolution(true);
    }
    /// <summary>
    /// Syncs the trackbar and numericUD with the slider value
    /// </summary>
    private void initializeDecimals()
    {
        trackBar.Value = (int)(mSlider.Slider.Value * 100);
        numUD.Value = mSlider.Slider.Value;
    }
}
