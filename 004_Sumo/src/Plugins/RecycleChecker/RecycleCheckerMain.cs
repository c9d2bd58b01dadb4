/*
 * Looks for recycle loops among the plant's pipes and proposes pipes at which to break them,
 * storing the result in SuggestedBreakers. Explore first broadcasts informational messages for
 * some unit and scheme combinations. It then builds a graph of pipes whose two ends both sit on
 * looping units and repeatedly strips nodes with no incoming edge. When only cyclic structure
 * remains, it cuts the outgoing edges of the loop-breaker node that lies on the most cycles. Init
 * must supply the project before Explore or QuickWarnings runs.
 */
using System;
using System.Collections.Generic;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Initialization;
using Sumo.Logic.Projects.V1;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using System.Windows.Forms;
using Sumo.Logic.Plants;


namespace Sumo.Plugins.RecycleChecker
{
    class RecycleCheckerMain : ISumoPlugin
    {

        private BasicProject _project;

        /// <summary>
        /// Pipes chosen by the last Explore, in the order they were selected. The list is cleared
        /// at the start of each run and stays empty when no breaker can be found.
        /// </summary>
        public List<Pipe> SuggestedBreakers = new List<Pipe>();

        #region ISumoPlugin Members

        public void SetDefaultINI(INIManager inimanager)
        {
        }

        public void GUILoaded(Sumo.GUI.Main.MainForm mainform)
        {
        }

        public void Init(BasicProject project)
        {
            _project = project;
        }

        /// <summary>
        /// Sets flags in one pass over the units and one over the plant-wide pages, then broadcasts
        /// up to three info messages. The SRT message depends on metalormbbr, which only an MBBR
        /// unit sets. The digester message needs a Precipitation global attribute that exists and
        /// is false.
        /// </summary>
        public void QuickWarnings()
        {

            bool metal = false;
            bool volumeless = false;
            bool digester = false;
            bool metalormbbr = false;
            bool srt = false;

            foreach (ProcUnit u in _project.Plant.Units.Values)
            {
                switch (u.Shared.MultiPU.CompName)
                {
                    case "Metal":
                        metal = true;
                        break;
                    case "Digester":
                        digester = true;
                        break;
                    case "MBBR":
                        metalormbbr = true;
                        break;
                }

                // Any result other than NotPresent counts as the unit having the Volumeless
                // attribute.
                if (u.Attributes.IsAttributePresent("Volumeless") != AttributePresent.NotPresent)
                    volumeless = true;
            }

            foreach (Sumo.GUI.Basic.EquationDefinitions.GeneralEquationTab t in _project.Environment.PlantWide.GetPages())
            {
                switch (t.Chart.Scheme)
                {
                    case "SRT":
                        srt = true;
                        break;
                    default:
                        break;
                }
            }

            if (metal && volumeless)
            {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, Support.Conversion.LanguageSupport.Instance().Translate("@INFO_TRANSLATOR_METALPLUSVOLUMELESS"),
                    Support.Conversion.LanguageSupport.Instance().Translate("@INFO_TRANSLATOR_METALPLUSVOLUMELESS_SUGGESTION"), Sumo.Logic.Projects.BasicErrorTypes.Info));
            }

            if (digester && _project.Plant.GlobalAttributes.ContainsKey("Precipitation") && !_project.Plant.GlobalAttributes["Precipitation"].Value)
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, Support.Conversion.LanguageSupport.Instance().Translate("@INFO_TRANSLATOR_DIGESTERPLUSNONPRECIP"),
                    "-", Sumo.Logic.Projects.BasicErrorTypes.Info));

            if (srt && metalormbbr)
            {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, Support.Conversion.LanguageSupport.Instance().Translate("@INFO_TRANSLATOR_SRTWITHMBBR"),
                    "-", Sumo.Logic.Projects.BasicErrorTypes.Info));
            }

        }


        public void Explore()
        {
            SuggestedBreakers.Clear();
            QuickWarnings();

            Dictionary<Pipe, Node> pnodes = new Dictionary<Pipe, Node>();

            foreach (KeyValuePair<int, Pipe> p in _project.Plant.Pipes)
            {
                // A pipe becomes a node only when the units at both of its ends are marked
                // Looping, and every node starts out as a possible loop breaker.
                if (p.Value.Input.Owner.Shared.Looping && p.Value.Output.Owner.Shared.Looping)
                    pnodes[p.Value] = new Node(p.Value, true);
            }

            foreach (KeyValuePair<Pipe, Node> p in pnodes)
            {
                // Edges run from this pipe's node to the node of the first pipe on each output
                // connector of the unit at its Input end.
                foreach (Connector c in p.Key.Input.Owner.Connectors)
                {
                    if (c.CType == ConIO.Outp && c.Pipes.Count > 0)
                    {
                        Pipe other = c.Pipes[0];
                        if (other.Input.Owner.Shared.Looping)
                        {
                            pnodes[other].EdgeIn.Add(p.Value);
                            p.Value.EdgeOut.Add(pnodes[other]);
                        }                       
                    }
                }
            }

            bool modified = true;
            Dictionary<Pipe, Node> lastnodes = new Dictionary<Pipe, Node>();
            List<Node> brokenpipes = new List<Node>();
            // Each outer round prunes the graph and then cuts one breaker, until no nodes remain.
            while (pnodes.Count > 0)
            {
                modified = true;
                // A node with no incoming edge cannot be on a cycle, so its outgoing edges are
                // removed and it is dropped. Survivors are copied into lastnodes. Passes repeat
                // until one drops nothing, leaving only nodes on a cycle or fed from one.
                while (modified)
                {
                    modified = false;
                    foreach (KeyValuePair<Pipe, Node> n in pnodes)
                    {
                        if (n.Value.EdgeIn.Count == 0)
                        {
                            modified = true;
                            foreach (Node nn in n.Value.EdgeOut)
                            {
                                nn.RemoveEdgeIn(n.Value);
                            }
                        }
                        else
                        {
                            lastnodes[n.Key] = n.Value;
                        }
                    }
                    // Swaps the two dictionaries and clears the one just iterated, so it can
                    // collect the survivors of the next pass.
                    Dictionary<Pipe, Node> swap = lastnodes;
                    lastnodes = pnodes;
                    pnodes = swap;
                    lastnodes.Clear();
                }
                if (pnodes.Count == 0)
                {
                    break;
                }

                // If no remaining loop-breaker node lies on at least one cycle, Explore returns
                // and SuggestedBreakers stays empty.
                Node b = SelectLoopBreaker(pnodes);
                if (b == null)
                {
                    return;
                }

                brokenpipes.Add(b);
                // Removing the chosen node's outgoing edges breaks every cycle through it; the
                // next pruning pass then drops the nodes those cycles had kept alive.
                foreach (Node n in b.EdgeOut)
                {
                    n.RemoveEdgeIn(b);
                }
                b.EdgeOut.Clear();
            }

            // done
            foreach (Node n in brokenpipes)
            {
                SuggestedBreakers.Add(n.Pipe);
            }
        }


        /// <summary>
        /// Picks the loop-breaker node that lies on the most cycles. Ties go to the first node in
        /// dictionary order. Because ib starts at 0, a node on no cycle is never chosen.
        /// </summary>
        public Node SelectLoopBreaker(Dictionary<Pipe, Node> nodes)
        {
            int ib = 0;
            Node bestnode = null;

            foreach (KeyValuePair<Pipe, Node> n in nodes)
            {
                if (n.Value.LoopBreaker)
                {
                    int e = Effect(n.Value);
                    if (e > ib)
                    {
                        ib = e;
                        bestnode = n.Value;
                    }
                }
            }
            return bestnode;
        }


        private int Effect(Node breaker)
        {
            return Effect_Rec(breaker, breaker);
        }

        /// <summary>
        /// Depth-first count of simple paths from breaker back to itself, that is, cycles through
        /// it. Tag marks nodes on the current path and is reset on return, so a node can appear on
        /// several counted paths but never twice in one. Example: edges B→X, X→B, B→Y, Y→X give
        /// B→X→B and B→Y→X→B, so the count is 2.
        /// </summary>
        private int Effect_Rec(Node breaker, Node actual)
        {
            actual.Tag = 1;
            int downstreams = 0;
            foreach (Node e in actual.EdgeOut)
            {
                if (e.Tag == 0)
                    downstreams += Effect_Rec(breaker, e);
                else if (e == breaker)
                    downstreams++;
            }
            actual.Tag = 0;
            return downstreams;
        }

        /// <summary>
        /// Graph node for one pipe. Tag is scratch state used only by Effect_Rec and is back at 0
        /// once a search finishes.
        /// </summary>
        internal class Node
        {
            public Pipe Pipe;
            public bool LoopBreaker;

            public List<Node> EdgeOut = new List<Node>();
            public List<Node> EdgeIn = new List<Node>();

            public int Tag;

            public Node(Pipe p, bool loopbreaker)
            {
                Pipe = p;
                LoopBreaker = loopbreaker;
            }

            /// <summary>
            /// Removes one occurrence by moving the last element into its slot, so EdgeIn order is
            /// not kept. It does nothing if the node is absent.
            /// </summary>
            public void RemoveEdgeIn(Node node)
            {
                int i = EdgeIn.IndexOf(node);
                if (i < 0)
                    return;
                EdgeIn[i] = EdgeIn[EdgeIn.Count - 1];
                EdgeIn.RemoveAt(EdgeIn.Count - 1);
            }


            public override string ToString()
            {
                return Pipe.ToString();
            }
        }


        public void Save(string directory)
        {           
        }

        public void Load(string directory)
        {         
        }


        #endregion
    }
}
