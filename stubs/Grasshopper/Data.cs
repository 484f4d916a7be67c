// Stand-in for the host (Grasshopper's data trees): only the members the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path : IComparable<GH_Path>
    {
        public GH_Path(params int[] indices) { Indices = indices.Length == 0 ? new[] { 0 } : indices; }
        public int[] Indices { get; }
        public int Length => Indices.Length;
        public int this[int index] => Indices[index];
        public override bool Equals(object obj) => obj is GH_Path other && Indices.SequenceEqual(other.Indices);
        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);
        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(Length, other.Length); i++)
                if (Indices[i] != other.Indices[i]) return Indices[i].CompareTo(other.Indices[i]);
            return Length.CompareTo(other.Length);
        }
        public override string ToString() => "{" + string.Join(";", Indices) + "}";
    }

    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
        int DataCount { get; }
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
        void Clear();
    }

    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly SortedDictionary<GH_Path, List<T>> branches = new SortedDictionary<GH_Path, List<T>>();
        public IList<GH_Path> Paths => branches.Keys.ToList();
        public IList get_Branch(GH_Path path) => branches.TryGetValue(path, out var b) ? b : null;
        public List<T> this[GH_Path path] => branches[path];
        public int DataCount => branches.Values.Sum(b => b.Count);
        public bool IsEmpty => DataCount == 0;
        public void Clear() => branches.Clear();
        public List<T> EnsurePath(GH_Path path)
        {
            if (!branches.TryGetValue(path, out var b)) branches[path] = b = new List<T>();
            return b;
        }
        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void Append(T data) => Append(data, branches.Count == 0 ? new GH_Path(0) : branches.Keys.Last());
        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);
        public void Insert(T data, GH_Path path, int index)
        {
            var b = EnsurePath(path);
            while (b.Count < index) b.Add(default);
            if (index < b.Count) b[index] = data; else b.Add(data);
        }
        public IEnumerable<IGH_Goo> AllData(bool skipNulls) =>
            branches.Values.SelectMany(b => b).Where(d => !skipNulls || d != null).Cast<IGH_Goo>();
    }
}

namespace Grasshopper
{
    using Grasshopper.Kernel.Data;
    using Grasshopper.Kernel.Types;

    public interface IGH_DataTree
    {
        IGH_Structure Structure { get; }
    }

    public class DataTree<T> : IGH_DataTree
    {
        private readonly SortedDictionary<GH_Path, List<T>> branches = new SortedDictionary<GH_Path, List<T>>();
        public int BranchCount => branches.Count;
        public List<GH_Path> Paths => branches.Keys.ToList();
        public List<List<T>> Branches => branches.Values.ToList();
        public List<T> Branch(GH_Path path) => branches.TryGetValue(path, out var b) ? b : null;
        public List<T> Branch(int index) => Branches[index];
        public bool PathExists(GH_Path path) => branches.ContainsKey(path);
        public GH_Path Path(int index) => Paths[index];
        public int DataCount => branches.Values.Sum(b => b.Count);
        public List<T> AllData() => branches.Values.SelectMany(b => b).ToList();
        public List<T> EnsurePath(GH_Path path)
        {
            if (!branches.TryGetValue(path, out var b)) branches[path] = b = new List<T>();
            return b;
        }
        public void Add(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AddRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);
        public IGH_Structure Structure
        {
            get
            {
                var s = new GH_Structure<IGH_Goo>();
                foreach (var pair in branches) s.AppendRange(pair.Value.Select(v => Grasshopper.Kernel.GH_Convert.ToGoo<IGH_Goo>(v)), pair.Key);
                return s;
            }
        }
    }
}
