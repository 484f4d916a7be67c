/*
 * Helpers for a Grasshopper document: disconnecting wires from a parameter, collecting and
 * renaming the nicknames of RemoteParam objects, and moving the canvas view to one object. The
 * nickname helpers scan the document's active objects on every call, so nothing is cached.
 * Renaming works on the active canvas's document, not on a document passed in.
 */
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Motion.Animation;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Grasshopper;

namespace Motion.General
{
    /// <summary>
    /// Useful functions.
    /// </summary>
    public abstract class MotilityUtils
    {
        public static void RemoveSources(IGH_Param target, List<IGH_Param> sources)
        {
            foreach (IGH_Param source in sources)
            {
                // Null entries are skipped, as are sources not wired to target, so a source listed
                // twice is removed only once.
                if (source == null) continue;

                if (!target.Sources.Contains(source)) continue;

                // Remove source
                target.Sources.Remove(source);

                // The link is stored on both sides, so the source's recipient list must drop
                // target as well.
                source.Recipients.Remove(target);
            }

            // This runs whenever the list is non-empty, even if nothing was disconnected.
            if (sources.Count > 0)
            {
                // Update target
                target.OnObjectChanged(GH_ObjectEventType.Sources);
                target.ExpireSolution(false);
            }
        }

        //Returns the last remote parameter key in the document
        internal static string GetLastKey(GH_Document doc)
        {
            // Last throws InvalidOperationException when the document has no RemoteParam.
            string lastKey = MotilityUtils.GetAllKeys(doc).Last<string>();
            return lastKey;
        }

        public static List<string> GetAllKeys(GH_Document doc)
        {
            // Distinct makes RemoteParams that share a nickname count as one key.
            List<string> keys = (from IGH_ActiveObject o in doc.ActiveObjects()
                                 where o is RemoteParam
                                 select o.NickName).Distinct().ToList();

            return keys;
        }

        internal static void UpdateRemoteParams(string oldName, string newName, bool exactMatch)
        {
            foreach (IGH_ActiveObject remoteParam in from o in Instances.ActiveCanvas.Document.ActiveObjects()
                                                     where o is RemoteParam
                                                     select o)
            {
                bool matches;
                if (exactMatch)
                {
                    matches = remoteParam.NickName.Equals(oldName);
                }
                else
                {
                    matches = remoteParam.NickName.Contains(oldName);
                }
                if (!matches)
                {
                    continue;
                }
                // Replace changes every occurrence: in substring mode, renaming "a" to "b" turns
                // "a_a" into "b_b".
                remoteParam.NickName = remoteParam.NickName.Replace(oldName, newName);
                // The layout is expired so the object is redrawn to fit its new nickname.
                remoteParam.Attributes.ExpireLayout();
            }
        }

        internal static void FocusOnObject(IGH_DocumentObject obj)
        {
            PointF pivot = new PointF(obj.Attributes.Pivot.X, obj.Attributes.Pivot.Y);
            GH_NamedView view = new GH_NamedView("", pivot, 1.5f, GH_NamedViewType.center);

            // The current selection is cleared so that only obj ends up selected.
            foreach (IGH_DocumentObject selected in obj.OnPingDocument().SelectedObjects())
            {
                selected.Attributes.Selected = false;
            }

            obj.Attributes.Selected = true;
            view.SetToViewport(Instances.ActiveCanvas, 300);
        }
    }
}
