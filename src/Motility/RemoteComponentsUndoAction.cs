/*
 * Records a set of document objects, plus the wiring of those that are parameters, so that a
 * Grasshopper undo step can put them back. The constructor takes a snapshot of each parameter's
 * recipient ids and source ids. Undo re-adds every object and then reconnects each one by looking
 * those ids up in the document; Redo removes the objects again. Write and Read store the object
 * ids and the three id maps as flat, position-numbered keys, and Read resolves object ids against
 * the constructor's document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using GH_IO;
using GH_IO.Serialization;

namespace  Motion.Motility
{
    public class RemoteComponentsUndoAction : IGH_UndoAction, GH_ISerializable
    {
        /// <summary>
        /// Held by reference and shared by Undo and Redo; Read clears and refills this same list
        /// rather than replacing it.
        /// </summary>
        private readonly List<IGH_DocumentObject> _components;
        private readonly GH_Document _document;
        /// <summary>
        /// Maps a parameter's id to the ids of its recipients, the parameters it feeds. Undo makes
        /// the restored parameter a source of each of them again.
        /// </summary>
        private readonly Dictionary<Guid, List<Guid>> _inputConnections;
        /// <summary>
        /// Maps a parameter's id to the ids of its own sources; Undo adds each source it finds back
        /// onto the restored parameter.
        /// </summary>
        private readonly Dictionary<Guid, List<Guid>> _outputConnections;
        /// <summary>
        /// Maps a parameter's id to component ids; Undo wires the restored parameter into those
        /// components' inputs that carry its id.
        /// </summary>
        private readonly Dictionary<Guid, List<Guid>> _remoteInputSources;
        /// <summary>
        /// The objects this step restores; its name heads their keys in Write and Read.
        /// </summary>
        private List<IGH_DocumentObject> RemoteComponents => _components;
        /// <summary>
        /// The snapshot is taken here, so construction must happen while the objects are still
        /// connected; wiring changes made later are not seen.
        /// </summary>
        public RemoteComponentsUndoAction(List<IGH_DocumentObject> components, GH_Document document)
        {
            _components = components;
            _document = document;
            _inputConnections =
                new Dictionary<Guid, List<Guid>>();
            _outputConnections =
                new Dictionary<Guid, List<Guid>>();
            _remoteInputSources =
                new Dictionary<Guid, List<Guid>>();
            foreach (var component in components)
            {
                // Only parameters are inspected; any other object is restored by Undo but has no
                // connections recorded.
                if (component is IGH_Param p)
                {
                    var inConnections = new List<Guid>();
                    foreach (var connectedParam in p.Recipients)
                        inConnections.Add(connectedParam.InstanceGuid);
                    // A parameter with no recipients gets no entry, and Undo's ContainsKey check
                    // then skips it. For example, two recipients store a two-id list, while none
                    // stores nothing.
                    if (inConnections.Any()) _inputConnections[component.InstanceGuid] = inConnections;

                    var outConnections = new List<Guid>();
                    foreach (var source in p.Sources)
                        outConnections.Add(source.InstanceGuid);
                    if (outConnections.Any()) _outputConnections[component.InstanceGuid] = outConnections;
                }
            }
        }

        /// <summary>
        /// Both true, so each undo or redo step asks for a new solution and a redraw.
        /// </summary>
        public bool ExpiresSolution => true;
        public bool ExpiresDisplay => true;

        public GH_UndoState State { get; private set; }

        /// <summary>
        /// Works in two passes: every object is added before any wire is made, because the lookups
        /// by id below find only objects already in the document, including others restored in this
        /// same step.
        /// </summary>
        public void Undo(GH_Document doc)
        {
            foreach (var innerComponent in _components)
                doc.AddObject(innerComponent, false);
            foreach (var innerComponent in _components)
                if (innerComponent is IGH_Param p)
                {
                    // An id that no longer resolves to a parameter is skipped, so wires to deleted
                    // objects are dropped without error.
                    if (_inputConnections.ContainsKey(innerComponent.InstanceGuid))
                        foreach (var compId in _inputConnections[innerComponent.InstanceGuid])
                            if (doc.FindObject(compId, false) is IGH_Param param)
                                param.AddSource(p);
                    if (_outputConnections.ContainsKey(innerComponent.InstanceGuid))
                        foreach (var compId in _outputConnections[innerComponent.InstanceGuid])
                            if (doc.FindObject(compId, false) is IGH_Param param)
                                p.AddSource(param);
                    // For each listed component, an input whose id equals the restored parameter's
                    // id gets that parameter added as its source.
                    if (_remoteInputSources.ContainsKey(innerComponent.InstanceGuid))
                        foreach (var compId in _remoteInputSources[innerComponent.InstanceGuid])
                            if (doc.FindObject(compId, false) is IGH_Component component)
                                foreach (var input in component.Params.Input)
                                    if (input.InstanceGuid == p.InstanceGuid)
                                        input.AddSource(p);
                }
            State = GH_UndoState.undo;
        }

        /// <summary>
        /// Only removes the objects; the connection maps stay unchanged, so a later Undo can
        /// rebuild the same wiring.
        /// </summary>
        public void Redo(GH_Document doc)
        {
            foreach (var innerComponent in _components)
            {
                doc.RemoveObject(innerComponent, false);
            }
            State = GH_UndoState.redo;
        }

        /// <summary>
        /// Each entry is stored under a key built from the field name and its position. For
        /// example, the second source of the first output-map entry goes under
        /// "_outputConnectionsValuesValue0_1". Read rebuilds exactly these key strings, so any
        /// rename here must also be made in Read.
        /// </summary>
        public bool Write(GH_IWriter writer)
        {
            // The count goes first so that Read knows how many indexed keys follow; objects are
            // recorded by instance id only, not by their content.
            writer.SetInt32(nameof(RemoteComponents) + nameof(_components), _components.Count);
            for (var i = 0; i < _components.Count; i++)
                writer.SetGuid(nameof(RemoteComponents) + nameof(_components) + i, _components[i].InstanceGuid);
            writer.SetInt32(nameof(_inputConnections) + nameof(_inputConnections.Count), _inputConnections.Count);
            // j is the entry's position in the dictionary's enumeration order; Read only needs the
            // same 0 to Count-1 range, since each key id is stored next to its list.
            var j = 0;
            foreach (var kvp in _inputConnections)
            {
                writer.SetGuid(nameof(_inputConnections) + nameof(_inputConnections.Keys) + j, kvp.Key);
                writer.SetInt32(nameof(_inputConnections) + nameof(_inputConnections.Values) + j, kvp.Value.Count);
                for (var i = 0; i < kvp.Value.Count; i++)
                    writer.SetGuid(nameof(_inputConnections) + nameof(_inputConnections.Values) + nameof(kvp.Value) + j + "_" + i,
                        kvp.Value[i]);
                j++;
            }

            writer.SetInt32(nameof(_outputConnections) + nameof(_outputConnections.Count), _outputConnections.Count);
            j = 0;
            foreach (var kvp in _outputConnections)
            {
                writer.SetGuid(nameof(_outputConnections) + nameof(_outputConnections.Keys) + j, kvp.Key);
                writer.SetInt32(nameof(_outputConnections) + nameof(_outputConnections.Values) + j, kvp.Value.Count);
                for (var i = 0; i < kvp.Value.Count; i++)
                    writer.SetGuid(nameof(_outputConnections) + nameof(_outputConnections.Values) + nameof(kvp.Value) + j + "_" + i,
                        kvp.Value[i]);
                j++;
            }
            writer.SetInt32(nameof(_remoteInputSources) + nameof(_remoteInputSources.Count), _remoteInputSources.Count);
            j = 0;
            foreach (var kvp in _remoteInputSources)
            {
                writer.SetGuid(nameof(_remoteInputSources) + nameof(_remoteInputSources.Keys) + j, kvp.Key);
                writer.SetInt32(nameof(_remoteInputSources) + nameof(_remoteInputSources.Values) + j, kvp.Value.Count);
                for (var i = 0; i < kvp.Value.Count; i++)
                    writer.SetGuid(nameof(_remoteInputSources) + nameof(_remoteInputSources.Values) + nameof(kvp.Value) + j + "_" + i,
                        kvp.Value[i]);
                j++;
            }

            return true;
        }

        public bool Read(GH_IReader reader)
        {
            // Each id is looked up in the document passed to the constructor, not in the document
            // later handed to Undo.
            var componentsCount = reader.GetInt32(nameof(RemoteComponents) + nameof(_components));
            _components.Clear();
            for (var i = 0; i < componentsCount; i++)
            {
                var componentId = reader.GetGuid(nameof(RemoteComponents) + nameof(_components) + i);
                var component = _document.FindObject(componentId, false);
                // Ids that do not resolve are dropped, so the list can end up shorter than the
                // stored count: three stored ids with one missing object leave two entries.
                if (component != null) _components.Add(component);
            }

            var inputParamsCount = reader.GetInt32(nameof(_inputConnections) + nameof(_inputConnections.Count));
            // Cleared before refilling so that entries from construction do not mix with archived
            // ones; a key repeated in the archive overwrites the earlier entry.
            _inputConnections.Clear();
            for (var j = 0; j < inputParamsCount; j++)
            {
                var inputParam = reader.GetGuid(nameof(_inputConnections) + nameof(_inputConnections.Keys) + j);
                var inputsCount = reader.GetInt32(nameof(_inputConnections) + nameof(_inputConnections.Values) + j);
                var inputs = new List<Guid>();
                for (var i = 0; i < inputsCount; i++)
                    inputs.Add(reader.GetGuid(nameof(_inputConnections) + nameof(_inputConnections.Values) + "Value" + j + "_" + i));
                _inputConnections[inputParam] = inputs;
            }

            var outputParamsCount = reader.GetInt32(nameof(_outputConnections) + nameof(_outputConnections.Count));
            _outputConnections.Clear();
            for (var j = 0; j < outputParamsCount; j++)
            {
                var outputParam = reader.GetGuid(nameof(_outputConnections) + nameof(_outputConnections.Keys) + j);
                var outputsCount = reader.GetInt32(nameof(_outputConnections) + nameof(_outputConnections.Values) + j);
                var outputs = new List<Guid>();
                for (var i = 0; i < outputsCount; i++)
                    outputs.Add(reader.GetGuid(nameof(_outputConnections) + nameof(_outputConnections.Values) + "Value" + j + "_" + i));
                _outputConnections[outputParam] = outputs;
            }
            var remoteInputSourcesCount = reader.GetInt32(nameof(_remoteInputSources) + nameof(_remoteInputSources.Count));
            _remoteInputSources.Clear();
            for (var j = 0; j < remoteInputSourcesCount; j++)
            {
                var remoteInputSource = reader.GetGuid(nameof(_remoteInputSources) + nameof(_remoteInputSources.Keys) + j);
                var sourcesCount = reader.GetInt32(nameof(_remoteInputSources) + nameof(_remoteInputSources.Values) + j);
                var remoteInputSources = new List<Guid>();
                for (var i = 0; i < sourcesCount; i++)
                    remoteInputSources.Add(reader.GetGuid(nameof(_remoteInputSources) + nameof(_remoteInputSources.Values) + "Value" + j + "_" + i));
                _remoteInputSources[remoteInputSource] = remoteInputSources;
            }
            return true;
        }
    }
}
