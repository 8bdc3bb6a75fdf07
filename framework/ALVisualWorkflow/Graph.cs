/*
 * Builds a directed graph from a diagram's shapes and connections and checks it for cycles.
 * Helper.CreateGraph adds every SObject as a vertex, then every SConnection as an edge. Graph
 * keeps its vertices by ID in insertion order, with one outgoing-edge list per vertex.
 * ContainsCycle runs a depth-first search that colours the vertices and reports a cycle when an
 * edge reaches a vertex still on the current path.
 */
#region Using
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
#endregion

namespace ALVisualWorkflow
{
    /// <summary>Depth-first search colours: WHITE not seen, GRAY on the current path, BLACK finished.</summary>
    public enum COLOR
    {
        WHITE,
        GRAY,
        BLACK
    }

    /// <summary>A shape of the workflow diagram.</summary>
    public class Vertex
    {
        public string VertexID;
        public COLOR VertexColor = COLOR.WHITE;

        public Vertex(string VertexID)
        {
            this.VertexID = VertexID;
        }
    }

    /// <summary>A connection of the workflow diagram.</summary>
    public class Edge
    {
        public string EdgeID;
        public Vertex FromVertex;
        public Vertex ToVertex;

        public Edge(string EdgeID, Vertex FromVertex, Vertex ToVertex)
        {
            this.EdgeID = EdgeID;
            this.FromVertex = FromVertex;
            this.ToVertex = ToVertex;
        }
    }

    /// <summary>
    /// The directed graph of a workflow diagram. AdjancencyMap holds, per vertex ID, the list of its
    /// outgoing edges. ContainsCycle leaves the vertices of the path that closes a cycle GRAY.
    /// </summary>
    public class Graph
    {
        #region Declarations
        /// <summary>
        /// Keyed by vertex ID. Every vertex gets its list when it is first added, so the casts in
        /// AddEdge and Visit find a list for any known ID.
        /// </summary>
        private Hashtable m_AdjancencyMap = new Hashtable();
        private Dictionary<string, Vertex> m_Vertexes = new Dictionary<string, Vertex>();
        /// <summary>
        /// Insertion order, so ContainsCycle starts its searches in a fixed order instead of the
        /// dictionary's.
        /// </summary>
        private List<string> m_Order = new List<string>();
        #endregion

        #region Properties
        public IDictionary AdjancencyMap
        {
            get { return m_AdjancencyMap; }
        }
        #endregion

        #region Methods
        public Vertex AddVertex(string VertexID)
        {
            Vertex obj_Vertex = null;
            // A repeated ID returns the existing vertex and keeps its edges.
            if (!m_Vertexes.TryGetValue(VertexID, out obj_Vertex))
            {
                obj_Vertex = new Vertex(VertexID);
                m_Vertexes.Add(VertexID, obj_Vertex);
                m_Order.Add(VertexID);
                m_AdjancencyMap[VertexID] = new List<Edge>();
            }
            return obj_Vertex;
        }

        public void AddEdge(string EdgeID, string FromID, string ToID)
        {
            // Endpoints missing from the shapes are created here, so a connection to an unknown ID
            // still joins the graph.
            Vertex obj_From = AddVertex(FromID);
            Vertex obj_To = AddVertex(ToID);
            ((List<Edge>)m_AdjancencyMap[FromID]).Add(new Edge(EdgeID, obj_From, obj_To));
        }

        /// <summary>True when the graph has a directed cycle.</summary>
        public bool ContainsCycle(Graph InputGraph)
        {
            // Colours are reset first, because an earlier run leaves them GRAY or BLACK.
            foreach (Vertex obj_Vertex in InputGraph.m_Vertexes.Values)
                obj_Vertex.VertexColor = COLOR.WHITE;
            foreach (string str_ID in InputGraph.m_Order)
            {
                if (InputGraph.m_Vertexes[str_ID].VertexColor == COLOR.WHITE && InputGraph.Visit(InputGraph.m_Vertexes[str_ID]))
                    return true;
            }
            return false;
        }

        private bool Visit(Vertex CurrentVertex)
        {
            CurrentVertex.VertexColor = COLOR.GRAY;
            foreach (Edge obj_Edge in (List<Edge>)m_AdjancencyMap[CurrentVertex.VertexID])
            {
                // Reaching a GRAY vertex means there is a way back to the current path. With A to
                // B, B to C and C to A, the search greys A, B and C, then meets A again.
                if (obj_Edge.ToVertex.VertexColor == COLOR.GRAY)
                    return true;
                // BLACK targets are skipped. With A to B, A to C and B to C, C is finished from B,
                // and the edge A to C is not a cycle.
                if (obj_Edge.ToVertex.VertexColor == COLOR.WHITE && Visit(obj_Edge.ToVertex))
                    return true;
            }
            CurrentVertex.VertexColor = COLOR.BLACK;
            return false;
        }
        #endregion
    }

    /// <summary>Builds the Graph of a serialized diagram (SObjects/SObject as vertices, SConnections/SConnection as edges).</summary>
    public class Helper
    {
        public Graph CreateGraph(string DiagramXML)
        {
            Graph obj_Graph = new Graph();
            XPathNavigator xpNav_Diagram = new XPathDocument(new StringReader(DiagramXML)).CreateNavigator().SelectSingleNode("Diagram");
            XPathNodeIterator xpIter = null;
            // A root other than Diagram gives an empty graph, which has no cycle.
            if (xpNav_Diagram == null)
                return obj_Graph;
            xpIter = xpNav_Diagram.Select("SObjects/SObject");
            while (xpIter.MoveNext())
                obj_Graph.AddVertex(xpIter.Current.GetAttribute("id", ""));
            xpIter = xpNav_Diagram.Select("SConnections/SConnection");
            while (xpIter.MoveNext())
                obj_Graph.AddEdge(xpIter.Current.GetAttribute("id", ""), xpIter.Current.GetAttribute("From", ""), xpIter.Current.GetAttribute("To", ""));
            return obj_Graph;
        }
    }
}
