/*
 * Defines the button side of a Grasshopper component that exports frames of a slider animation to
 * image files. It registers ten inputs: view name, size, output folder, replace, progress, frame
 * count, optional range, optional export toggle and slider value. When the component is placed and
 * its slider input is still empty, it wires that input to the first number slider on the canvas.
 * The custom button either starts an export from the current input values or opens the output
 * folder in the system file browser. The cancellation source field is shared with the export
 * routine in the other part of the class and is released on disposal.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Motion.Properties;
using Motion.UI;
using Rhino;

namespace Motion.Export
{
    public partial class ExportSliderAnimation : MotionButtonComponent
    {
        /// <summary>
        /// Holds the cancellation source of the running export. It is disposed and replaced at each
        /// new export and set back to null when an export ends.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource;

        protected override Bitmap Icon => Resources.ExportSliderAnimation;

        public override GH_Exposure Exposure => GH_Exposure.primary;

        public override Guid ComponentGuid => new Guid("{3802d058-5ff5-42a3-8563-af40a127bca4}");

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("ViewName", "view", "The view name to shot", GH_ParamAccess.item, "Perspective");
            pManager.AddIntegerParameter("Width", "width", "Maxium width", GH_ParamAccess.item, 1920);
            pManager.AddIntegerParameter("Height", "height", "Maximum height", GH_ParamAccess.item,  1080);
            var folderParam = new Param_FilePath();
            // The default output folder is a "Motion" folder on the desktop, joined with a
            // backslash. Nothing here creates it, so the existence checks elsewhere fail until
            // that folder exists.
            folderParam.SetPersistentData(new object[] { Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\Motion" });
            pManager.AddParameter(folderParam, "Folder output path", "path", "Folder output path", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Replace", "replace", "Replace", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Show progress", "progress", "Show saving progress", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Frames", "frames", "Number of frames", GH_ParamAccess.item, 500);
            pManager.AddIntervalParameter("Range", "range", "Custom frame range", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Export", "export", "Start the export", GH_ParamAccess.item);
            pManager.AddNumberParameter("Slider", "slider", "The slider to animate", GH_ParamAccess.item);
            // Range (7) and Export (8) are optional. Every Params.Input[n] and DA.GetData(n) call
            // in the class depends on this registration order, so adding or reordering inputs
            // shifts all of them.
            pManager[7].Optional = true;
            pManager[8].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }

        public override void CreateAttributes()
        {
            // The button callback gets a flag that separates the export action from the other
            // action, which opens the output folder.
            m_attributes = new MotionButton(this, Resources.ExportSliderAnimation_Internal, Resources.ExportSliderAnimation_InternalTip,
                delegate (object sender, GH_CanvasMouseEvent e, bool isExport) { OnButtonClick(sender, e, isExport); });
        }

        string GetExportPath()
        {
            // Reads the first item of the folder input's current data directly rather than through
            // a solve, so it works from a button click. It returns null when the input holds no
            // data.
            var data = Params.Input[3].VolatileData.AllData(true).FirstOrDefault();
            return data?.ToString();
        }

        /// <summary>
        /// With isExport set, this runs an export from the present inputs. Otherwise it checks the
        /// folder and opens it, leaving a remark on the component when the path is empty or
        /// missing.
        /// </summary>
        async void OnButtonClick(object sender, GH_CanvasMouseEvent e, bool isExport)
        {
            if (isExport)
            {
                await ExportFromInputsAsync();
                return;
            }
            var path = GetExportPath();
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "The specified folder does not exist");
                return;
            }
            SafeOpenExplorerFile(path);
        }

        async Task ExportFromInputsAsync()
        {
            var parameters = new SliderParameters();
            if (!TryReadInputs(parameters)) return;
            await ExportAnimationAsync(parameters, null);
        }

        /// <summary>
        /// Tries explorer.exe first. When it is on PATH, the /select switch opens the parent folder
        /// with the target highlighted; otherwise the path is passed to explorer.exe directly. On
        /// failure, the error goes to the Rhino command line and the path is retried through the
        /// shell's open verb, whose own failure is only logged.
        /// </summary>
        static void SafeOpenExplorerFile(string path)
        {
            try
            {
                if (IsExplorerOnPath())
                {
                    Process.Start("explorer.exe", "/select, \"" + path + "\"");
                    return;
                }
                Process.Start("explorer.exe", path);
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine("Cannot open the folder: " + e.Message);
                try
                {
                    var startInfo = new ProcessStartInfo();
                    startInfo.FileName = path;
                    startInfo.UseShellExecute = true;
                    startInfo.Verb = "open";
                    Process.Start(startInfo);
                }
                catch (Exception ex)
                {
                    RhinoApp.WriteLine("Cannot open the folder: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Splits PATH on semicolons, skips empty entries and trims each one before looking for
        /// explorer.exe in it. An unset or empty PATH gives false.
        /// </summary>
        static bool IsExplorerOnPath()
        {
            var value = Environment.GetEnvironmentVariable("PATH");
            if (string.IsNullOrEmpty(value)) return false;
            return value.Split(';')
                .Where(p => !string.IsNullOrEmpty(p))
                .Any(p => File.Exists(Path.Combine(p.Trim(), "explorer.exe")));
        }

        /// <summary>
        /// Runs only when the slider input has no wire yet. It connects that input to the first
        /// number slider found in the document, draws the wire faintly and re-solves. The chosen
        /// slider can be any number slider, but the export only proceeds when the source is a
        /// MotionSlider.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            if (Params.Input[9].Sources.Count > 0) return;
            var doc = OnPingDocument();
            if(doc is null) return;
            var slider = doc.Objects.OfType<GH_NumberSlider>().FirstOrDefault();
            if (slider is null) return;
            var input = Params.Input[9];
            input.AddSource(slider);
            input.WireDisplay = GH_ParamWireDisplay.faint;
            ExpireSolution(true);
        }

        /// <summary>
        /// Picks the coarsest unit that applies: 3725 s gives "1h 02m 05s", 75 s gives "01m 15s",
        /// and 9.6 s gives "09s" because only whole seconds are shown. Hours use TotalHours, so a
        /// 26-hour span shows "26h" rather than wrapping.
        /// </summary>
        string FormatElapsed(TimeSpan elapsed)
        {
            string msg;
            if (elapsed.TotalHours >= 1)
            {
                msg = $"{(int)elapsed.TotalHours}h {elapsed.Minutes:D2}m {elapsed.Seconds:D2}s";
            }
            else if (elapsed.TotalMinutes >= 1)
            {
                msg = $"{elapsed.Minutes:D2}m {elapsed.Seconds:D2}s";
            }
            else
            {
                msg = $"{(elapsed.Seconds):D2}s";
            }
            return msg;
        }

        /// <summary>
        /// Releases any cancellation source an export left behind before the base disposal runs.
        /// </summary>
        protected override void Dispose()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }
            base.Dispose();
        }
    }
}
