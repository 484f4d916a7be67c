// Stand-in for the host (Grasshopper's undo): only the members the plug-in calls.
using System;
using System.Collections.Generic;
using GH_IO.Serialization;
using Grasshopper.Kernel;

namespace Grasshopper.Kernel.Undo
{
    public enum GH_UndoState { undo, redo }

    public interface IGH_UndoAction : GH_IO.GH_ISerializable
    {
        bool ExpiresSolution { get; }
        bool ExpiresDisplay { get; }
        GH_UndoState State { get; }
        void Undo(GH_Document doc);
        void Redo(GH_Document doc);
    }

    public class GH_UndoRecord
    {
        public GH_UndoRecord(string name, IGH_UndoAction action) { Name = name; Action = action; }
        public string Name { get; }
        public IGH_UndoAction Action { get; }
    }

    public class GH_UndoServer
    {
        public List<GH_UndoRecord> UndoRecords { get; } = new List<GH_UndoRecord>();
        /// <summary>
        /// Inserting at index 0 keeps the newest record first; unlike Grasshopper's undo server,
        /// this one keeps no redo list to clear and raises no change events.
        /// </summary>
        public void PushUndoRecord(string name, IGH_UndoAction action) => UndoRecords.Insert(0, new GH_UndoRecord(name, action));
    }
}

namespace Grasshopper.Kernel.Undo.Actions
{
    /// <summary>Keeps an object's serialized state, and swaps it back on undo and redo.</summary>
    public class GH_GenericObjectAction : IGH_UndoAction
    {
        private readonly IGH_DocumentObject target;
        private GH_LooseChunk state = new GH_LooseChunk("state");
        public GH_GenericObjectAction(IGH_DocumentObject obj) { target = obj; obj.Write(state); }
        public bool ExpiresSolution => true;
        public bool ExpiresDisplay => true;
        public GH_UndoState State { get; private set; } = GH_UndoState.undo;
        private void Swap()
        {
            var current = new GH_LooseChunk("state");
            target.Write(current);
            target.Read(state);
            state = current;
            target.ExpireSolution(true);
        }
        public void Undo(GH_Document doc) { Swap(); State = GH_UndoState.redo; }
        public void Redo(GH_Document doc) { Swap(); State = GH_UndoState.undo; }
        public bool Write(GH_IWriter writer) => true;
        public bool Read(GH_IReader reader) => true;
    }
}
