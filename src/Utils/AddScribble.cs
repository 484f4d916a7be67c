/*
 * Grasshopper component with no outputs that adds text notes (scribbles) to the canvas document
 * when either of its two boolean inputs is true. SolveInstance reads all seven inputs, then either
 * places one scribble in every group of the document or, when there are no groups, one scribble
 * above the component itself. ScribbleItem builds each note: it picks the Text input or the
 * current time, wraps it by character count to the Width input and applies the font inputs. Every
 * solution that gets past the checks adds new scribbles, and nothing here removes earlier ones.
 */
using Motion.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;

namespace Motion.Utils
{
    public class AddScribble : GH_Component
    {
        protected override Bitmap Icon
        {
            get
            {
                return Resources.AddScribble;
            }
        }
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("{1bdec7f9-f68f-48df-9194-eaba72f50549}");
            }
        }

        /// <summary>
        /// Hidden exposure keeps the component out of the toolbar panels.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "Run", "Run", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Pin Location", "Pin Location", "Pin Location", GH_ParamAccess.item, false);
            pManager.AddTextParameter("Text", "Text", "Text", GH_ParamAccess.item, "Default Text");
            pManager.AddIntegerParameter("Size", "Size", "Size", GH_ParamAccess.item, 100);
            pManager.AddTextParameter("Font Family", "Font Family", "Font Family", GH_ParamAccess.item, "Arial");
            pManager.AddIntegerParameter("Style", "Style", "Style", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Width", "Width", "Width", GH_ParamAccess.item, 100);
            // Index 5 is the Style input registered just above. If the cast fails, only the named
            // values are skipped, since every input is already registered.
            Param_Integer parameter_Integer = pManager[5] as Param_Integer;
            if (parameter_Integer == null)
            {
                return;
            }
            // These named values only label choices. The chosen integer is later cast straight to
            // System.Drawing.FontStyle and read as that enum's flags.
            parameter_Integer.AddNamedValue("Left", 0);
            parameter_Integer.AddNamedValue("Right", 1);
            parameter_Integer.AddNamedValue("Center", 2);
            parameter_Integer.AddNamedValue("Top", 4);
            parameter_Integer.AddNamedValue("Bottom", 8);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            bool pinLocation = false;

            string text = "";
            int size = 0;
            string fontFamily = "";
            int fontStyle = 0;
            int width = 50;

            // Each input has a default, but if any read fails the solution stops before touching
            // the document.
            if (!DA.GetData<bool>(0, ref run))
            {
                return;
            }
            if (!DA.GetData<bool>(1, ref pinLocation))
            {
                return;
            }
            if (!DA.GetData<string>(2, ref text))
            {
                return;
            }
            if (!DA.GetData<int>(3, ref size))
            {
                return;
            }
            if (!DA.GetData<string>(4, ref fontFamily))
            {
                return;
            }
            if (!DA.GetData<int>(5, ref fontStyle))
            {
                return;
            }
            if (!DA.GetData<int>(6, ref width))
            {
                return;
            }

            // The document shown on the active canvas is used, and every group in it is collected.
            GH_Document document = Grasshopper.Instances.ActiveCanvas.Document;
            List<GH_Group> gHGroups = document.Objects.OfType<GH_Group>().ToList();

            bool hasGroups = gHGroups.Any();
            bool addToGroups;

            if (hasGroups) {
                // Both flags are already read, so the non-short-circuit OR only combines them.
                // Groups take precedence over the single placement below.
                addToGroups = run | pinLocation;

            } else
            {
                addToGroups = false;
            }

            if (addToGroups)
            {
                foreach (GH_Group group in gHGroups)
                {
                    // A new scribble is built for each group, so each group gets its own object. A
                    // null result is skipped.
                    GH_Scribble scribble = ScribbleItem(run, pinLocation, text, size, fontFamily, (FontStyle)fontStyle, width);
                    if (scribble == null)
                    {
                        continue;
                    }

                    // Add Scribble
                    document.AddObject(scribble, false, int.MaxValue);
                    RectangleF groupBounds = group.Attributes.Bounds;
                    // The scribble is placed up and to the left of the group. For example, a group
                    // at (500, 300) and a scribble with 80 by 20 bounds give a pivot of (500 - 160
                    // - 50, 300 - 40 - 50) = (290, 210).
                    PointF notePivot = new PointF(groupBounds.X - 2f * scribble.Attributes.Bounds.Width - 50f,
                        groupBounds.Y - 2f * scribble.Attributes.Bounds.Height - 50f);
                    scribble.Attributes.Pivot = notePivot;
                    Message = "Scribble added to group";

                    // The scribble joins the group by its InstanceGuid, so it must already be in
                    // the document by this point.
                    group.AddObject(scribble.InstanceGuid);
                    scribble.Attributes.ExpireLayout();
                }
                return;
            }

            // This branch runs only when there are no groups. With both flags false, nothing is
            // added.
            if (!(run | pinLocation))
            {
                return;
            }

            PointF pivot = Attributes.Pivot;
            GH_Scribble single = ScribbleItem(run, pinLocation, text, size, fontFamily, (FontStyle)fontStyle, width);
            if (single == null)
            {
                return;
            }
            Message = "Scribble added";

            // Add Scribble
            document.AddObject(single, false, int.MaxValue);
            // The note sits 200 units above this component's own pivot.
            single.Attributes.Pivot = new PointF(pivot.X, pivot.Y - 200f);
            single.Attributes.ExpireLayout();
        }

        /// <summary>
        /// The first flag is passed Run and the second Pin Location. When Pin Location is true, the
        /// Text input is used. With Run alone, the text is the current local date and time in the
        /// default string format.
        /// </summary>
        private GH_Scribble ScribbleItem(bool addTimestamp, bool addText, string i_text, int i_size, string i_fontFamily, FontStyle i_fontStyle, int i_width)
        {
            GH_Scribble scribble = new GH_Scribble();
            if (!addTimestamp && !addText)
            {
                return null;
            }

            string content;
            if (addText)
            {
                content = i_text;
            }
            else if (addTimestamp)
            {
                content = DateTime.Now.ToString();
            }
            else
            {
                content = "";
            }

            // Empty content, or a width of zero or less, skips wrapping and uses the content as it
            // is.
            if (!string.IsNullOrEmpty(content) && i_width > 0)
            {
                string wrappedText = "";
                string[] separators = new string[]
                {
                    " ",
                    "\t",
                    "\n"
                };
                string[] words = content.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                List<List<string>> lines = new List<List<string>>();
                lines.Add(new List<string>());
                int line = 0;
                int lineLength = 0;
                for (int i = 0; i < words.Length; i++)
                {
                    // Each word gets a space appended, so words stay apart when joined.
                    // Spaces, tabs and newlines in the input are all treated as separators and
                    // are not kept; periods stay with their words.
                    string word = words[i] + " ";
                    // A word is kept on the current line only if the running length stays within
                    // the width and the word itself is shorter than the width. Example with width
                    // 10: "ab " (3) and "cd " (3) total 6, then "efghij " (7) would make 13, so it
                    // starts a new line. A word of 10 or more characters always takes a new line.
                    // If the very first word is that long, the first line holds only the line
                    // break.
                    if (lineLength + word.Length <= i_width && word.Length < i_width)
                    {
                        lines[line].Add(word);
                        lineLength += word.Length;
                    }
                    else
                    {
                        // The break closes the previous line before the word starts the next one.
                        // The running length restarts at this word's length, so after an over-long
                        // word the next word also breaks.
                        lines[line].Add(Environment.NewLine);
                        line++;
                        lineLength = word.Length;
                        lines.Add(new List<string>());
                        lines[line].Add(word);
                    }
                }

                // The lines are joined with no extra separator, so the text keeps each word's
                // trailing space, including one at the very end.
                foreach (List<string> lineParts in lines)
                {
                    foreach (string part in lineParts)
                    {
                        wrappedText = wrappedText + part;
                    }
                }

                scribble.Text = wrappedText;
            }
            else
            {
                scribble.Text = content;
            }

            // Size is used as the font's em size. System.Drawing.Font rejects a size of zero or
            // less by throwing an exception.
            scribble.Font = new Font(i_fontFamily, i_size, i_fontStyle);

            return scribble;
        }
    }
}
