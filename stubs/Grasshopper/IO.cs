// Stand-in for the host (Grasshopper's GH_IO serialization): only the members the plug-in calls.
// One chunk stores named values and gives them back.
using System;
using System.Collections.Generic;

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetBoolean(string name, bool value);
        void SetInt32(string name, int value);
        void SetDouble(string name, double value);
        void SetString(string name, string value);
        void SetGuid(string name, Guid value);
    }

    public interface GH_IReader
    {
        bool ItemExists(string name);
        bool GetBoolean(string name);
        int GetInt32(string name);
        double GetDouble(string name);
        string GetString(string name);
        Guid GetGuid(string name);
    }

    public class GH_LooseChunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, object> items = new Dictionary<string, object>();
        public GH_LooseChunk(string name) { Name = name; }
        public string Name { get; }

        public void SetBoolean(string name, bool value) => items[name] = value;
        public void SetInt32(string name, int value) => items[name] = value;
        public void SetDouble(string name, double value) => items[name] = value;
        public void SetString(string name, string value) => items[name] = value;
        public void SetGuid(string name, Guid value) => items[name] = value;

        public bool ItemExists(string name) => items.ContainsKey(name);
        private T Get<T>(string name)
        {
            if (!items.TryGetValue(name, out var value)) throw new KeyNotFoundException("Item " + name + " does not exist in chunk " + Name);
            return (T)value;
        }
        public bool GetBoolean(string name) => Get<bool>(name);
        public int GetInt32(string name) => Get<int>(name);
        public double GetDouble(string name) => Get<double>(name);
        public string GetString(string name) => Get<string>(name);
        public Guid GetGuid(string name) => Get<Guid>(name);
    }
}

namespace GH_IO
{
    using GH_IO.Serialization;

    public interface GH_ISerializable
    {
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }
}
