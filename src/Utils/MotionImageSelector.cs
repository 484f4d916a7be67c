/*
 * Picks one image file out of a folder, or takes a single image path, for a Grasshopper component,
 * and outputs both the chosen path and the whole list. Each solve reads the inputs, rebuilds the
 * shared images array through GetAllImageFilesInFolder, and only then picks an index, either from
 * the 0–1 slider or from the integer index, which wraps around.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace Motion.Utils
{
	public class MotionImageSelector : GH_Component
	{
		/// <summary>
		/// Starts empty and is replaced on every solve, so it only holds the result of the latest
		/// path input.
		/// </summary>
		private string[] images = { };
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
            pManager.AddParameter(new Param_FilePath(), "Folder [File Path]", "FP", "Image Directory", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Index", "I", "Image Index", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Slider [0-1]", "RI", "Slider Index [0-1]", GH_ParamAccess.item);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
            pManager.AddTextParameter("Image File", "IF", "The Image File", GH_ParamAccess.item);
            pManager.AddTextParameter("List", "L", "Image List for Scrolling", GH_ParamAccess.list);
        }

        /// <summary>
        /// Compares the extension case-insensitively against six formats. A file with no extension
        /// gives an empty string and is rejected.
        /// </summary>
        private bool IsFileAnImage(string file)
		{
			if (string.IsNullOrEmpty(file)) return false;
			string extension = System.IO.Path.GetExtension(file).ToLowerInvariant();
			if (extension == ".jpg") return true;
			if (extension == ".png") return true;
			if (extension == ".bmp") return true;
			if (extension == ".tiff") return true;
			if (extension == ".jpeg") return true;
			if (extension == ".svg") return true;
			return false;

		}

		private void GetAllImageFilesInFolder(string directory)
		{
			if (System.IO.Directory.Exists(directory))
			{
                // Sorts by the digits in the part after the last backslash, so "frame_012.png"
                // sorts as 12. Names with no digits, or with too many to fit in an int, go last
                // with int.MaxValue.
                images = System.IO.Directory.EnumerateFiles(directory, @"*.*", System.IO.SearchOption.TopDirectoryOnly).Where(IsFileAnImage)
                    .OrderBy(x =>
                    {
                        string lastSegment = x.Substring(x.LastIndexOf("\\") + 1);
                        string cleaned = new string(lastSegment.Where(c => char.IsDigit(c)).ToArray());

                        if (int.TryParse(cleaned, out var val))
                            return val;

                        return int.MaxValue;
                    }).ToArray();
            }
			else
			{
				// If the path is not a folder, an existing image file gives a one-item list, and
				// anything else gives an empty list.
				bool isImage = System.IO.File.Exists(directory) && IsFileAnImage(directory);
				if (isImage)
				{
					images = new string[] { directory };
				}
				else
				{
					images = new string[] { };
				}
			}
		}


		protected override void SolveInstance(IGH_DataAccess DA)
		{
            string dir = string.Empty;
            int i = 0;
            double slider = double.NaN;

            // With no path input the solve stops before setting any output.
            if (!DA.GetData(0, ref dir)) return;
            DA.GetData(1, ref i);
            bool hasSlider = DA.GetData(2, ref slider);

            GetAllImageFilesInFolder(dir);
            if (images.Length == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No image files found.");
                return;
            }

            // The slider wins over the index. With 5 images, a slider of 0.5 gives round(0.5·4) =
            // 2.
            if (hasSlider && !double.IsNaN(slider))
            {
                slider = Math.Max(0, Math.Min(1, slider));
                i = (int)Math.Round(slider * (images.Length - 1));
            }
            else
            {
                // Negative indices count back from the end. With 5 images, -1 becomes 4, and -5
                // becomes 5, which the next line turns into 0.
                if (i < 0)
                {
                    i = images.Length - -i % images.Length;
                }
                i %= images.Length;
            }

            DA.SetData(0, images[i]);
            DA.SetDataList(1, images);
        }

        protected override System.Drawing.Bitmap Icon
		{
			get
			{
				return Motion.Properties.Resources.MotionImageSelector;
			}
		}
		
        public override Guid ComponentGuid
        {
            get { return new Guid("{BE65FC75-F22C-44EC-B5A9-4E2B3D16A8FD}"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}
