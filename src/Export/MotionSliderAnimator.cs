/*
 * Drives a Grasshopper number slider through a range of whole-number values and saves a PNG image
 * of one named Rhino viewport for each value. MotionStartAnimation loads and checks the settings
 * inherited from GH_SliderAnimator, then loops. Each step sets the slider, redraws, captures a
 * frame with MotionCreateFrame and writes it with SaveFrameAndGetPath. The base fields
 * m_frameIndex, m_currentValue and m_resolution are shared state across these helpers.
 * m_frameIndex only advances after a successful save, and file numbers, prompt text and progress
 * all read it.
 */
using Grasshopper.Kernel;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel.Special;
using Rhino.Display;
using Rhino;
using System;
using Rhino.Render;
using System.IO;
using System.Drawing;
using System.Threading;

using Result = System.Collections.Generic.List<string>;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Motion.Export
{
    /// <summary>
    /// Slider animator that adds a custom value range, cancellation, progress reporting and
    /// Raytraced (Cycles) capture to the Grasshopper base animator.
    /// </summary>
    public class MotionSliderAnimator : GH_SliderAnimator, IDisposable
    {
        /// <summary>
        /// Set once by Dispose(bool); no resources are released here.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Read only when UseCustomRange is true: Min is the first slider value and Max the last,
        /// and Min also offsets the saved file numbers.
        /// </summary>
        public Rhino.Geometry.Interval CustomRange { get; set; }

        public bool UseCustomRange { get; set; }

        /// <summary>
        /// Checked once per frame, before the slider is moved, so a cancel stops the run between
        /// frames, never mid-capture.
        /// </summary>
        public System.Threading.CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Defaults: a 0 to 100 custom range that stays unused until UseCustomRange is set, and a
        /// token that is never cancelled.
        /// </summary>
        public MotionSliderAnimator(GH_NumberSlider nOwner) : base(nOwner)
        {
            CustomRange = new Interval(0.0, 100.0);
            UseCustomRange = false;
            CancellationToken = System.Threading.CancellationToken.None;
        }

        /// <summary>
        /// Capture type must match the view: Cycles needs a Raytraced display mode, and a plain
        /// capture refuses one. It returns true only when both flags agree.
        /// </summary>
        private bool ValidateCaptureSettings(bool isCycles, bool isRaytracedMode)
        {
            if (isCycles && !isRaytracedMode)
            {
                Rhino.RhinoApp.WriteLine("Cycles capture requires the Display Mode to be 'Raytraced'");
                return false;
            }
            if (!isCycles && isRaytracedMode)
            {
                Rhino.RhinoApp.WriteLine("Cannot use 'Cycles' command when Display Mode is 'Raytraced'");
                return false;
            }
            return true;
        }

        /// <summary>
        /// These fields belong to the base animator and are filled by SetAnimationData; any missing
        /// value throws, and MotionStartAnimation turns the throw into an abort.
        /// </summary>
        private void ValidateAnimationSettings()
        {
            if (m_fileTemplate == null)
            {
                throw new Exception("In StartAnimation(), m_fileTemplate hasn't been set.");
            }
            if (m_folder == null)
            {
                throw new Exception("In StartAnimation(), m_folder hasn't been set.");
            }
            if (m_owner == null)
            {
                throw new Exception("In StartAnimation(), GH_SliderBase is null");
            }
            if (m_frameCount < 1)
            {
                throw new Exception("In StartAnimation(), m_frameCount is less than 1.");
            }
        }

        /// <summary>
        /// An empty or null folder is skipped; otherwise the directory and any missing parents are
        /// created, and a failure is rethrown with the reason in its message.
        /// </summary>
        private void EnsureFolderExists()
        {
            if (!string.IsNullOrEmpty(m_folder))
            {
                try
                {
                    Directory.CreateDirectory(m_folder);
                }
                catch (Exception ex)
                {
                    throw new Exception("Creating the animation folder failed: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// sliderMinimum is always the slider's own minimum, even with a custom range, because the
        /// frame count in MotionStartAnimation is measured from it when no custom range is used.
        /// </summary>
        private void GetRange(out double minimum, out double maximum, out double sliderMinimum)
        {
            if (UseCustomRange == true)
            {
                minimum = CustomRange.Min;
                maximum = CustomRange.Max;
                sliderMinimum = (double)this.m_owner.Slider.Minimum;
            }
            else
            {
                minimum = (double)this.m_owner.Slider.Minimum;
                maximum = (double)this.m_owner.Slider.Maximum;
                sliderMinimum = (double)m_owner.Slider.Minimum;
            }
        }

        /// <summary>
        /// Shows the frame number in range terms, e.g. custom range 10 to 20 at frame index 3
        /// prints "Animation frame 13 (10 to 20, 11 frames)" followed by the time estimate.
        /// </summary>
        private void UpdateCommandPrompt(long startTime, double minimum, double maximum, double sliderMinimum)
        {
            string format = "Animation frame {0} ({1} to {2}, {3} frames){4}";
            if (UseCustomRange == true)
            {
                RhinoApp.SetCommandPrompt(string.Format(format, m_frameIndex + (int)CustomRange.Min, (int)CustomRange.Min, (int)CustomRange.Max, (int)CustomRange.Max - (int)CustomRange.Min + 1, GetTimeRemaining(startTime)));
            }
            else
                RhinoApp.SetCommandPrompt(string.Format(format, m_frameIndex, m_owner.Slider.Minimum, m_owner.Slider.Maximum, m_owner.Slider.Maximum - m_owner.Slider.Minimum + decimal.One, GetTimeRemaining(startTime)));
        }

        /// <summary>
        /// Redraws the Rhino views and the Grasshopper canvas, then pumps the Windows message queue
        /// so the new slider value is solved and drawn before capture.
        /// </summary>
        private void UpdateViewports(RhinoDoc doc)
        {
            doc.Views.Redraw();
            Grasshopper.Instances.ActiveCanvas.Refresh();
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Cycles variant: same size and hidden grid and axes, plus the number of realtime passes
        /// the capture waits for.
        /// </summary>
        private ViewCapture CreateCaptureSettings(bool isTransparent, int realtimeRenderPasses)
        {
            ViewCapture result = new ViewCapture
            {
                Width = m_resolution.Width,
                Height = m_resolution.Height,
                ScaleScreenItems = false,
                DrawAxes = false,
                DrawGrid = false,
                DrawGridAxes = false,
                TransparentBackground = isTransparent,
                RealtimePasses = realtimeRenderPasses
            };
            return result;
        }

        private ViewCapture CreateCaptureSettings(bool isTransparent)
        {
            ViewCapture result = new ViewCapture
            {
                Width = m_resolution.Width,
                Height = m_resolution.Height,
                ScaleScreenItems = false,
                DrawAxes = false,
                DrawGrid = false,
                DrawGridAxes = false,
                TransparentBackground = isTransparent
            };
            return result;
        }

        /// <summary>
        /// Estimates time left from the average time per finished frame, rounded to the nearest 5
        /// seconds. E.g. index 4 after 10 s gives 2 s per frame; with 20 frames, 16 × 2 = 32 s, 32
        /// × 0.2 rounds to 6, times 5 gives "0min 30sec".
        /// </summary>
        private string GetTimeRemaining(long start)
        {
            string result;
            try
            {
                long now = DateTime.Now.Ticks;
                long ticksPerFrame;
                // Guards the division; with a zero rate the estimate becomes 0min 0sec.
                if (m_frameIndex + 1 <= 0)
                {
                    ticksPerFrame = 0L;
                }
                else
                {
                    ticksPerFrame = (now - start) / (m_frameIndex + 1);
                }
                long remainingTicks = (m_frameCount - m_frameIndex) * ticksPerFrame;
                TimeSpan remaining = new TimeSpan(remainingTicks);
                double roundedSeconds = Math.Round(remaining.TotalSeconds * 0.2, 0) * 5.0;
                int minutes = (int)(roundedSeconds / 60.0);
                int seconds = (int)(roundedSeconds % 60.0);
                result = string.Format("  [ {0}min {1}sec remaining ]", minutes, seconds);
            }
            catch (Exception)
            {
                result = "  [ Determining... ]";
            }
            return result;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records that disposal happened; later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        /// <summary>
        /// Runs the full capture. outputPathList gets each saved file path in order. wasAborted is
        /// set on a missing view, mismatched capture settings, cancellation, a running Rhino
        /// command, a failed capture or any exception. progressCallback receives the frame index
        /// and the total frame count before each capture.
        /// </summary>
        public void MotionStartAnimation(bool isTransparent, string viewName, bool isCycles, int realtimeRenderPasses,
            out Result outputPathList, out bool wasAborted, Action<int, int> progressCallback = null)
        {
            outputPathList = new Result();
            wasAborted = false;
            Bitmap bitmap = null;
            RealtimeDisplayMode cycles = null;
            int oldPasses = -1;
            try
            {
                // Base settings must be loaded before validation, and the folder must exist before
                // any frame is saved.
                SetAnimationData();
                ValidateAnimationSettings();
                EnsureFolderExists();

                // Each image side is at least 24 pixels.
                m_resolution.Width = Math.Max(m_resolution.Width, 24);
                m_resolution.Height = Math.Max(m_resolution.Height, 24);

                m_frameIndex = 0;
                // Without an owning Grasshopper document it returns before any frame is captured.
                if (!(m_owner.OnPingDocument() is GH_Document)) return;

                long ticks = DateTime.Now.Ticks;
                GetRange(out var minimum, out var maximum, out var sliderMinimum);
                m_currentValue = minimum;
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                // The view is looked up by name each run; an unknown name aborts before the slider
                // is touched.
                RhinoView rhinoView = doc.Views.Find(viewName, true);
                if (rhinoView == null)
                {
                    Rhino.RhinoApp.WriteLine("Unable to create animation from the viewport: " + viewName);
                    wasAborted = true;
                    return;
                }

                // The display mode is read from the named view that is captured.
                DisplayModeDescription dm = rhinoView.ActiveViewport.DisplayMode;
                string englishName = dm.EnglishName;
                bool isRaytracedMode = englishName == "Raytraced" || englishName == "Raytraced (Preview)";
                if (!ValidateCaptureSettings(isCycles, isRaytracedMode))
                {
                    wasAborted = true;
                    return;
                }

                // Kept so the finally block can restore the pass count changed during Cycles
                // capture.
                cycles = rhinoView.RealtimeDisplayMode;

                int totalFrames;
                // Steps by exactly 1 from minimum through maximum inclusive, so the range 0 to 100
                // gives 101 frames.
                while (m_currentValue <= maximum)
                {
                    // InFocusCommand stops the run when a Rhino command is active, such as one the
                    // user started during the animation.
                    if (CancellationToken.IsCancellationRequested || RhinoApp.InFocusCommand())
                    {
                        wasAborted = true;
                        break;
                    }
                    UpdateCommandPrompt(ticks, minimum, maximum, sliderMinimum);
                    m_owner.Slider.Value = (decimal)m_currentValue;
                    UpdateViewports(doc);
                    // Both branches give the inclusive value count, e.g. slider 5 to 9 gives 9 − 5
                    // + 1 = 5.
                    totalFrames = UseCustomRange == true ? (int)CustomRange.Length + 1 : (int)(maximum - sliderMinimum) + 1;
                    progressCallback?.Invoke(m_frameIndex, totalFrames);
                    // A null bitmap means the capture failed, which ends the loop as an abort.
                    Bitmap capturedBitmap = bitmap = MotionCreateFrame(isTransparent, rhinoView, isCycles, isRaytracedMode, realtimeRenderPasses, cycles, ref oldPasses);
                    try
                    {
                        if (bitmap != null)
                        {
                            string savedPath = SaveFrameAndGetPath(bitmap);
                            if (!string.IsNullOrWhiteSpace(savedPath))
                            {
                                outputPathList.Add(savedPath);
                            }
                        }
                        else
                        {
                            RollbackCapturedFrames(isCycles, isRaytracedMode);
                            wasAborted = true;
                            break;
                        }
                    }
                    finally
                    {
                        // The bitmap is disposed after saving whether or not the save worked, so
                        // only the file on disk remains.
                        capturedBitmap?.Dispose();
                    }
                    m_currentValue++;
                    // Lets Rhino process pending work between frames.
                    Rhino.RhinoApp.Wait();
                }
                // Resets the slider to the custom range start, or to the slider minimum.
                m_owner.Slider.Value = UseCustomRange ? (int)CustomRange.Min : m_owner.Slider.Minimum;
                doc.Views.Redraw();
            }
            catch (Exception ex)
            {
                Rhino.RhinoApp.WriteLine("!! ERROR capturing movie : " + ex.Message);
                wasAborted = true;
            }
            finally
            {
                // oldPasses is at least 0 only if a Cycles frame changed the pass count, so plain
                // captures leave the realtime display untouched.
                if (cycles != null && oldPasses >= 0)
                {
                    cycles.Passes = oldPasses;
                    cycles.UseRealtimeDisplay = false;
                }
                Rhino.RhinoApp.WriteLine(wasAborted
                    ? "!! ANIMATION ABORTED !!"
                    : "Animation completed: " + m_folder + ".");
                Rhino.RhinoApp.SetCommandPrompt(string.Empty);
            }
        }

        /// <summary>
        /// Captures one frame of the view. Only matching flags capture anything: both true uses the
        /// realtime display, and both false uses a plain viewport capture. On an exception it
        /// restores the saved pass count and returns null.
        /// </summary>
        public Bitmap MotionCreateFrame(bool isTransparent, RhinoView myView, bool isCycles, bool isRaytracedMode, int realtimeRenderPasses, RealtimeDisplayMode cycles, ref int oldPasses)
        {
            if (myView == null) return null;

            Bitmap bitmap = null;

            try
            {
                ViewCapture captureSettings;

                if (isCycles && isRaytracedMode)
                {
                    if (cycles != null)
                    {
                        // oldPasses is stored on the first frame only; later frames would read
                        // the 2 set below, and the end of the animation restores the stored count.
                        if (oldPasses < 0) oldPasses = cycles.Passes;
                        cycles.ShowCaptureProgress = true;
                        cycles.Passes = 2;
                        cycles.UseRealtimeDisplay = true;
                    }
                    captureSettings = CreateCaptureSettings(isTransparent, realtimeRenderPasses);
                }
                else if (isCycles || isRaytracedMode)
                {
                    return null;
                }
                else
                {
                    captureSettings = CreateCaptureSettings(isTransparent);
                }

                if (captureSettings == null) return null;
                bitmap = captureSettings.CaptureToBitmap(myView);
            }
            catch (Exception ex)
            {
                Rhino.RhinoApp.WriteLine("Unable to capture viewport image. Error: " + ex.Message);
                if (cycles != null && oldPasses >= 0)
                {
                    cycles.Passes = oldPasses;
                    cycles.UseRealtimeDisplay = false;
                }
                bitmap = null;
            }

            return bitmap;
        }

        /// <summary>
        /// Writes the bitmap as PNG into m_folder, naming it with the inherited file template and
        /// the frame number. It returns the path, or null on failure.
        /// </summary>
        private string SaveFrameAndGetPath(Bitmap bitmap)
        {
            if (bitmap == null) return null;

            // With a custom range the file number is offset by the range start, e.g. range 10 to
            // 20 and frame index 3 gives file number 13, matching the prompt text in
            // UpdateCommandPrompt.
            string frameName = string.Format(m_fileTemplate, m_frameIndex + (UseCustomRange ? (int)CustomRange.Min : 0));
            // Joins folder and file name with the platform separator: format argument 2 is the
            // separator and goes between 0 and 1.
            string path = string.Format("{0}{2}{1}", m_folder, frameName, Path.DirectorySeparatorChar);

            try
            {
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                RhinoApp.WriteLine(string.Format("Saved frame {0}: {1}", m_frameIndex, path));
                // Advanced only on success, so after a failed save the next frame reuses the same
                // file number.
                m_frameIndex++;
                return path;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine(string.Format("Failed to save frame {0}: {1}", m_frameIndex, ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Only writes a message to the Rhino command line. The count shown uses the same offset
        /// frame number as the file names.
        /// </summary>
        private void RollbackCapturedFrames(bool isCycles, bool isRaytracedMode)
        {
            if (isCycles && !isRaytracedMode)
                RhinoApp.WriteLine("Cycles capture requires the Display Mode to be 'Raytraced'");
            else if (!isCycles && isRaytracedMode)
                RhinoApp.WriteLine("Cannot use 'Cycles' command when Display Mode is 'Raytraced'");
            else
                RhinoApp.WriteLine(string.Format("Deleting {0} unfinished animation frames", m_frameIndex + (UseCustomRange ? (int)CustomRange.Min : 0)));
        }
    }
}
