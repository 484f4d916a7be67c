/*
 * Finds the edges of a Brep that carry at least a given number of the supplied points, and outputs
 * every connected chain of edges that contains such an edge as a tree of edge indices.
 * SolveInstance reads the inputs and tests every edge against every point with isNearEdge. It then
 * asks getEdgeChains to group all edges into chains by their shared ends. Chains holding at least
 * one qualifying edge are copied to the output, one branch per chain. The point test uses the
 * Tolerance input or the document tolerance, while chaining uses the active document's absolute
 * tolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Motion
{
    /// <summary>
    /// Grasshopper component whose single output carries edge indices grouped by chain.
    /// </summary>
    public class FilletEdgeIndexComponent : GH_Component
    {
        protected override System.Drawing.Bitmap Icon => Properties.Resources.FilletEdgeIndex;
        /// <summary>
        /// Grasshopper identifies this component by this identifier in saved definitions, so
        /// changing it breaks existing definitions that use it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("1cb20bca-8bfd-436f-808d-46a13a95747a");

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "A Brep attribute is added when you fillet an edge that maintains the index of the edge. This component connects to Brep.Fillets and can extract the index. Can be visualized with Geometry Viewer.", GH_ParamAccess.item);
            pManager.AddPointParameter("Fillets", "F", "Points on the edge that were used as input when filleting the edge.", GH_ParamAccess.list);
            // Defaults to 1; SolveInstance replaces zero or negative values with 1.
            pManager.AddIntegerParameter("Index", "I", "The round edge at this index is used to select the tip and base face in Design FDM.", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Tolerance", "T", "Rhino unit distance tolerance.", GH_ParamAccess.item);
            // Only Tolerance may be left unconnected; when it is empty, SolveInstance falls back
            // to DocumentTolerance().
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Each output branch is one chain of edge indices, at path {n} for chain n.
            pManager.AddNumberParameter("Number of Fillets", "N", "A list of the same length of the fillet points with the number of fillets on each edge.", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Brep brep = null;
            List<Point3d> fillets = new List<Point3d>();
            int index = 0;
            double tol = 0.0;
            // Brep, points and index are required; if any of them fails to arrive, the solve ends
            // with no output.
            if (!DA.GetData<Brep>(0, ref brep) || !DA.GetDataList<Point3d>(1, fillets) || !DA.GetData<int>(2, ref index))
                return;

            if (!DA.GetData<double>(3, ref tol))
                tol = DocumentTolerance();

            if (brep == null || fillets.Count == 0)
                return;

            if (index <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Index must be greater than zero, 1 is used.");
                index = 1;
            }

            // Clamps the tolerance to a tiny positive floor, so a zero or negative input still
            // lets points lying on or almost on an edge count.
            tol = Math.Max(tol, 2.3283064365386963E-10);

            // edges with at least the given number of fillet points on them
            List<int> matchedEdges = new List<int>();
            int edgeCount = brep.Edges.Count;
            for (int e = 0; e < edgeCount; e++)
            {
                BrepEdge edge = brep.Edges[e];
                List<int> pointsOnEdge = new List<int>();
                // Each edge tests every point on its own, so a point near a shared vertex can
                // count toward several edges.
                for (int i = 0; i < fillets.Count; i++)
                    if (isNearEdge(edge, fillets[i], tol))
                        pointsOnEdge.Add(i);

                // Example: given three points and index 2, an edge with two of those points within
                // tol is recorded, while with index 3 it is not.
                if (pointsOnEdge.Count >= index)
                    matchedEdges.Add(edge.EdgeIndex);
            }

            // Edges are passed as curves in Edges order; the chains hold positions in this list,
            // which the loop below compares with the EdgeIndex values gathered above.
            List<Curve> brepEdges = brep.Edges.ToList<Curve>();

            DataTree<int> edgeChains = getEdgeChains(brepEdges);
            DataTree<int> matchedChains = new DataTree<int>();

            // Each branch is one chain of edge indices. A branch is copied once when one of its
            // edges qualified. The output path uses the chain number, so unmatched chains leave
            // gaps in the numbering.
            for (int b = 0; b < edgeChains.BranchCount; b++)
            {
                List<int> branch = edgeChains.Branch(b);
                foreach (int edge_index in branch)
                {
                    for (int m = 0; m < matchedEdges.Count; m++)
                    {
                        // The PathExists check keeps a chain from being copied again when several
                        // of its edges qualify.
                        if (edge_index == matchedEdges[m] && !matchedChains.PathExists(new GH_Path(b)))
                            matchedChains.AddRange(branch, new GH_Path(b));
                    }
                }
            }

            DA.SetDataTree(0, matchedChains);
        }

        /// <summary>
        /// Projects the point onto the edge curve and accepts it when the projected point lies
        /// within tol; a failed projection counts as not near.
        /// </summary>
        static bool isNearEdge(Curve edge, Point3d point, double tol)
        {
            double t;
            bool found = edge.ClosestPoint(point, out t);
            if (found == false)
                return false;
            Point3d cp = edge.PointAt(t);
            if (cp.DistanceTo(point) <= tol)
                return true;
            return false;
        }

        /// <summary>
        /// Links each edge end to at most one other edge end, then walks the links into one branch
        /// per chain, numbered from 0 in the order each chain's first edge appears in the list.
        /// </summary>
        static DataTree<int> getEdgeChains(List<Curve> edges)
        {
            // Chaining uses the active document's absolute tolerance, not the component's
            // Tolerance input.
            double distTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            int count = edges.Count;

            Point3d[] edgeStarts = new Point3d[count];
            Point3d[] edgeEnds = new Point3d[count];

            Vector3d[] edgeTanStarts = new Vector3d[count];
            Vector3d[] edgeTanEnds = new Vector3d[count];

            bool[] hasStart = new bool[count];
            bool[] hasEnd = new bool[count];

            // Neighbour edge index at each end, or -1 when there is none; the walks read these
            // only after the matching has-flag is true, so -1 is never used as an array index.
            int[] startConnected = new int[count];
            int[] endConnected = new int[count];

            bool[] explored = new bool[count];

            int a, b, c;

            for (a = 0; a < count; a++)
            {
                edgeStarts[a] = edges[a].PointAtStart;
                edgeEnds[a] = edges[a].PointAtEnd;

                edgeTanStarts[a] = edges[a].TangentAtStart;
                edgeTanEnds[a] = edges[a].TangentAtEnd;

                startConnected[a] = -1;
                endConnected[a] = -1;

                // A closed edge points to itself but its has-flags stay false, so unless the
                // pairing loop links one of its ends it becomes a branch of its own.
                if (edges[a].IsClosed)
                {
                    startConnected[a] = a;
                    endConnected[a] = a;
                }
            }

            // get start/end connections
            for (a = 0; a < count; a++)
            {
                for (b = 0; b < count; b++)
                {
                    if (a == b)
                        continue;

                    // Vector3d.Multiply is the dot product, and the tangents are unit length, so a
                    // result below 0.001 means the two ends meet almost at right angles. Each of
                    // the four tests links an end of a to an end of b only while both ends are
                    // still free, so the first qualifying pair in loop order wins.
                    if (!hasStart[a] && !hasStart[b] && edgeStarts[a].DistanceTo(edgeStarts[b]) < distTol && Math.Abs(Vector3d.Multiply(edgeTanStarts[a], edgeTanStarts[b])) < 0.001)
                    {
                        hasStart[a] = true;
                        hasStart[b] = true;
                        startConnected[a] = b;
                        startConnected[b] = a;
                    }

                    if (!hasStart[a] && !hasEnd[b] && edgeStarts[a].DistanceTo(edgeEnds[b]) < distTol && Math.Abs(Vector3d.Multiply(edgeTanStarts[a], edgeTanEnds[b])) < 0.001)
                    {
                        hasStart[a] = true;
                        hasEnd[b] = true;
                        startConnected[a] = b;
                        endConnected[b] = a;
                    }

                    if (!hasEnd[a] && !hasStart[b] && edgeEnds[a].DistanceTo(edgeStarts[b]) < distTol && Math.Abs(Vector3d.Multiply(edgeTanEnds[a], edgeTanStarts[b])) < 0.001)
                    {
                        hasEnd[a] = true;
                        hasStart[b] = true;
                        endConnected[a] = b;
                        startConnected[b] = a;
                    }

                    if (!hasEnd[a] && !hasEnd[b] && edgeEnds[a].DistanceTo(edgeEnds[b]) < distTol && Math.Abs(Vector3d.Multiply(edgeTanEnds[a], edgeTanEnds[b])) < 0.001)
                    {
                        hasEnd[a] = true;
                        hasEnd[b] = true;
                        endConnected[a] = b;
                        endConnected[b] = a;
                    }
                }
            }

            // iterate
            DataTree<int> result = new DataTree<int>();
            int treeIndex = 0;
            int current = 0;

            int previous = -1;
            // Each unexplored edge starts a new branch; edges reached by the walks are marked
            // explored so this loop skips them later.
            for (a = 0; a < count; a++)
            {
                current = a;

                if (explored[current])
                    continue;

                // add current to list
                result.Add(current, new GH_Path(treeIndex));
                explored[current] = true;

                // Neither end is linked, so the edge forms a one-edge branch.
                if (!hasStart[current] && !hasEnd[current]) // none connected
                {
                    treeIndex++;
                    continue;
                }

                // if end is connected
                if (hasEnd[current])
                {
                    // At each step the walk takes the current edge's end neighbour, or else its
                    // start neighbour, skipping the edge just left, the seed a and any explored
                    // edge. It stops when neither neighbour applies or after 100 steps.
                    for (b = 0; b < 100; b++)
                    {
                        if (hasEnd[current] && endConnected[current] != previous && endConnected[current] != a && !explored[endConnected[current]])
                        {
                            previous = current;
                            current = endConnected[current];

                            result.Add(current, new GH_Path(treeIndex));
                            explored[current] = true;
                            continue;
                        }

                        if (hasStart[current] && startConnected[current] != previous && startConnected[current] != a && !explored[startConnected[current]])
                        {
                            previous = current;
                            current = startConnected[current];

                            result.Add(current, new GH_Path(treeIndex));
                            explored[current] = true;
                            continue;
                        }

                        break;
                    }
                }

                // if start is connected
                previous = -1;
                // Restarts from the seed with previous reset and walks the other way under the
                // same step rules. Each walk adds at most 100 edges, so a branch holds at most
                // 201.
                current = a;

                if (hasStart[current])
                {
                    for (c = 0; c < 100; c++)
                    {
                        if (hasEnd[current] && endConnected[current] != previous && endConnected[current] != a
                && !explored[endConnected[current]])
                        {
                            previous = current;
                            current = endConnected[current];

                            result.Add(current, new GH_Path(treeIndex));
                            explored[current] = true;
                            continue;
                        }

                        if (hasStart[current] && startConnected[current] != previous && startConnected[current] != a && !explored[startConnected[current]])
                        {
                            previous = current;
                            current = startConnected[current];

                            result.Add(current, new GH_Path(treeIndex));
                            explored[current] = true;
                            continue;
                        }

                        break;
                    }
                }
                // Advances the branch number once per chain, so paths stay consecutive and branch
                // b of the result is path {b}, as SolveInstance expects.
                treeIndex++;
            }

            return result;
        }
    }
}
