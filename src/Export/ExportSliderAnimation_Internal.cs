/*
 * Reads the component's inputs into a parameter bag and runs the frame export that both the solver
 * and the button use. During a solve, TryGetParameters fills the bag through the data access
 * object. From a button click, TryReadInputs pulls the same values straight from each input's data
 * and forces Export on. ExportAnimationAsync then checks the slider source, folder, view and
 * optional range, and hands the work to a MotionSliderAnimator on Rhino's UI thread. Its progress
 * callback updates the component message and polls Escape to cancel through the shared
 * cancellation source, and the elapsed time ends up on the component message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Motion.Animation;
using Rhino;
using Rhino.Geometry;

namespace Motion.Export
{
    public partial class ExportSliderAnimation
    {
        /// <summary>
        /// See TryGetParameters for which input fills which field.
        /// </summary>
        class SliderParameters
        {
            public string ViewName = "";

            public int Width = 1920;

            public int Height = 1080;

            public string Folder = "";

            public bool Replace = false;

            public bool ShowProgress = false;

            public int Frames = 1;

            /// <summary>
            /// FrameRange is only read when UseCustomRange is true. Both readers set that flag only
            /// when input 7 supplied an interval.
            /// </summary>
            public Interval FrameRange = new Interval(0, 0);

            public bool Export = false;

            public double SliderValue = 0;

            public bool UseCustomRange = false;
        }

        /// <summary>
        /// Index mapping: 0 view name -&gt; ViewName, 3 folder -&gt; Folder, 4 replace -&gt;
        /// Replace, 5 progress -&gt; ShowProgress, 6 frames -&gt; Frames, 8 export -&gt; Export,
        /// 9 slider -&gt; SliderValue.
        /// </summary>
        bool TryGetParameters(IGH_DataAccess DA, out SliderParameters parameters)
        {
            parameters = new SliderParameters();
            // The first seven inputs are required. The short-circuiting chain stops at the first
            // one without data, and the whole read fails.
            if (!DA.GetData(0, ref parameters.ViewName) || !DA.GetData(1, ref parameters.Width)
                || !DA.GetData(2, ref parameters.Height) || !DA.GetData(3, ref parameters.Folder)
                || !DA.GetData(4, ref parameters.Replace) || !DA.GetData(5, ref parameters.ShowProgress)
                || !DA.GetData(6, ref parameters.Frames))
            {
                return false;
            }
            // A missing range does not fail the read. Its success or failure decides
            // UseCustomRange, so without a range the export falls back to the slider's full
            // domain.
            parameters.UseCustomRange = DA.GetData(7, ref parameters.FrameRange);
            // If Export or the slider input has no data, the read fails and the solve ends without
            // exporting.
            if (!DA.GetData(8, ref parameters.Export) || !DA.GetData(9, ref parameters.SliderValue))
            {
                return false;
            }
            return true;
        }

        bool TryReadInputs(SliderParameters parameters)
        {
            try
            {
                // First() throws when an input holds no data. The catch below turns that, and any
                // parse failure, into an error message and a false result.
                IGH_Goo FirstData(int index) => Params.Input[index].VolatileData.AllData(true).First();

                // Export (8) is skipped on purpose; parameters.Export is set to true further down instead.
                var values = new object[]
                {
                    FirstData(0), FirstData(1), FirstData(2), FirstData(3),
                    FirstData(4), FirstData(5), FirstData(6), FirstData(9)
                };
                // Values are parsed from their text form, so a boolean goo reading "True" or an
                // integer goo reading "1920" converts back to the field's type.
                parameters.ViewName = values[0].ToString();
                parameters.Width = int.Parse(values[1].ToString());
                parameters.Height = int.Parse(values[2].ToString());
                parameters.Folder = values[3].ToString();
                parameters.Replace = bool.Parse(values[4].ToString());
                parameters.ShowProgress = bool.Parse(values[5].ToString());
                parameters.Frames = int.Parse(values[6].ToString());
                parameters.SliderValue = double.Parse(values[7].ToString());

                // The range is taken only when input 7 holds an interval. Anything else leaves the
                // full-range export in place.
                if (Params.Input[7].VolatileData.AllData(true).FirstOrDefault() is GH_Interval range)
                {
                    parameters.FrameRange = range.Value;
                    parameters.UseCustomRange = true;
                }
                parameters.Export = true;
                return true;
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error on reading inputs: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// During a solve, an export starts only while the Export toggle is true.
        /// </summary>
        protected override async void SolveInstance(IGH_DataAccess DA)
        {
            if (!TryGetParameters(DA, out var parameters)) return;
            if (!parameters.Export) return;
            await ExportAnimationAsync(parameters, DA);
        }

        async Task ExportAnimationAsync(SliderParameters parameters, IGH_DataAccess DA = null)
        {
            // Only the first source of the slider input counts, and it must be a MotionSlider. A
            // plain number slider or an unwired input ends the export with no message.
            if (Params.Input[9].Sources.Count == 0) return;
            var source = Params.Input[9].Sources[0];
            var slider = source as MotionSlider;
            if (slider == null) return;

            // The folder path is trimmed so stray spaces in the text input do not fail the
            // existence check or misplace the frames.
            var folder = parameters.Folder.Trim();
            if (!Directory.Exists(folder))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Folder does not exist: " + folder);
                return;
            }

            var viewTable = RhinoDoc.ActiveDoc.Views;
            // The view is looked up by the name taken from input 0, which is stored in ViewName.
            var namedView = viewTable.Find(parameters.ViewName, false);
            if (namedView == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "View not found: " + parameters.ViewName);
                return;
            }

            // A custom range must lie within the slider's minimum and maximum and run from low to
            // high. For example, a 0–100 slider accepts 10–40 but not 90–120 or 40–10.
            if (parameters.UseCustomRange)
            {
                var domain = new Interval((double)slider.Slider.Minimum, (double)slider.Slider.Maximum);
                if (!domain.IncludesInterval(parameters.FrameRange))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, string.Format("The range {0} - {1} is outside the slider domain {2} - {3}",
                        parameters.FrameRange.Min, parameters.FrameRange.Max, domain.Min, domain.Max));
                    return;
                }
                if (parameters.FrameRange.T0 > parameters.FrameRange.T1)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The range start is bigger than its end");
                    return;
                }
                // Frames must be at least 1 when progress display is on, but this check only runs
                // for a custom range.
                if (parameters.ShowProgress && parameters.Frames < 1)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Frames must be at least 1");
                    return;
                }
            }

            // The display mode comes from the named view being exported.
            var description = namedView.ActiveViewport.DisplayMode;
            var displayString = description.EnglishName;
            // The display mode is matched by its English name, so only modes named exactly
            // Rendered or Raytraced count. This flag gates the progress option further down.
            var isRenderedOrRaytraced = displayString == "Rendered" || displayString == "Raytraced";
            viewTable.RedrawEnabled = true;

            var timer = Stopwatch.StartNew();
            // Any source left by an earlier export is disposed before a fresh one is created for
            // this run.
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }
            _cancellationTokenSource = new CancellationTokenSource();
            // The progress callback sets this on Escape, and the animator's own cancelled result
            // overwrites it. It decides whether the final message reads Cancelled or Saved.
            var cancelled = false;

            try
            {
                // The animator calls this once per frame with a zero-based index, so frame 0 of
                // 120 shows "1 / 120". RhinoApp.Wait keeps the message pump running so the updated
                // message can repaint between frames.
                Action<int, int> progress = (frame, total) =>
                {
                    Message = string.Format("{0} / {1}", frame + 1, total);
                    OnDisplayExpired(true);
                    // Escape is polled once per frame through the host's key state. Cancellation
                    // takes effect at the animator's next token check.
                    if (GH_Document.IsEscapeKeyDown() && _cancellationTokenSource != null)
                    {
                        _cancellationTokenSource.Cancel();
                        cancelled = true;
                    }
                    RhinoApp.Wait();
                };

                // Task.Run moves the call off the current context, but InvokeOnUiThread runs the
                // animator and its progress callback on Rhino's UI thread.
                await Task.Run(() => RhinoApp.InvokeOnUiThread((Action)(() =>
                {
                    // With progress on, a view whose mode is neither Rendered nor Raytraced stops
                    // the export here with a warning, before any animator is built.
                    if (parameters.ShowProgress && !isRenderedOrRaytraced)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The current display mode does not support this option");
                        return;
                    }

                    using (var animator = new MotionSliderAnimator(slider))
                    {
                        animator.Width = parameters.Width;
                        animator.Height = parameters.Height;
                        animator.Folder = folder;
                        // Recreates the source if it was cleared since this run started, so the
                        // animator always gets a live token.
                        if (_cancellationTokenSource == null) _cancellationTokenSource = new CancellationTokenSource();
                        animator.CancellationToken = _cancellationTokenSource.Token;
                        if (parameters.UseCustomRange)
                        {
                            animator.CustomRange = parameters.FrameRange;
                            // A custom range counts both ends: 10 to 40 has length 30, giving 31
                            // frames. The cast truncates, so 10 to 40.5 also gives 31.
                            animator.FrameCount = (int)(parameters.FrameRange.Length + 1);
                            animator.UseCustomRange = true;
                        }
                        else
                        {
                            // Without a custom range, the frame count is the slider maximum
                            // truncated to an integer. A maximum of 100 gives 100 frames whatever
                            // the minimum is.
                            animator.FrameCount = (int)slider.Slider.Maximum;
                            animator.UseCustomRange = false;
                        }
                        // If the animator's setup fails, the UI-thread work ends here and no
                        // timing message is set.
                        if (!animator.SetupAnimationProperties()) return;
                        animator.MotionStartAnimation(parameters.Replace, parameters.ViewName, parameters.ShowProgress, parameters.Frames,
                            out _, out cancelled, progress);
                    }

                    // Timing and the final message are set on the UI thread once the animator has
                    // been disposed.
                    timer.Stop();
                    var elapsed = FormatElapsed(timer.Elapsed);
                    Message = cancelled ? "Cancelled after " + elapsed : "Saved in " + elapsed;
                    RhinoApp.WriteLine(string.Format("Slider animation {0} at {1}", cancelled ? "cancelled" : "finished", DateTime.Now));
                })));
            }
            catch (OperationCanceledException)
            {
                timer.Stop();
                Message = "Cancelled after " + FormatElapsed(timer.Elapsed);
                RhinoApp.WriteLine(string.Format("Slider animation cancelled at {0}", DateTime.Now));
            }
            catch (Exception e)
            {
                timer.Stop();
                Message = "Error: " + e.Message + " after " + FormatElapsed(timer.Elapsed);
                RhinoApp.WriteLine(string.Format("Slider animation failed at {0}", DateTime.Now));
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error on export: " + e.Message);
            }
            finally
            {
                // The source is always released and cleared here, so neither the Escape check in
                // the progress callback nor Dispose finds anything left from this run.
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;
                }
            }
        }
    }
}
