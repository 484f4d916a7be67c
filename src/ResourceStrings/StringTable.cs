// Placeholder for the plug-in's hidden string table, whose data is not in the repo. It returns only
// a text made from the id (a GUID), so that each caller (Guid parse, file name, label, comparison) runs.
using System;

namespace ResourceStrings
{
    internal static class StringTable
    {
        internal static string CekqA1xtlS(int id) => new Guid(id, 0, 0, new byte[8]).ToString();
    }
}
