/*
 * An undoable command that spaces the selected process units evenly along one axis between the
 * outermost ones. The constructor sorts the units by position on that axis, computes every old and
 * new top-left corner, and stores them index-aligned with the sorted list. Execute and Redo apply
 * the new corners and Undo restores the old ones, so no layout is recomputed after construction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.Drawingboards.Commands
{
    [Serializable]
    class DistributeProcUnits : ProjectModifyingCommand
    {
        private bool _horizontal;

        private List<ProcUnit> _selected= new List<ProcUnit>();

        private List<PointF> _old = new List<PointF>();

        private List<PointF> _new = new List<PointF>();
        
        public DistributeProcUnits(BasicProject project, IEnumerable<ProcUnit> selected, bool horizontal) : base(project)
        {
            _horizontal = horizontal;
            _selected.AddRange(selected);
            // Sorting makes the first and last unit the fixed ends of the span; an empty selection
            // makes First throw.
            _selected.Sort(new PosComparer(_horizontal));

            float start, end, space, pos;
            if (_horizontal)
            {
                start = _selected.First().TopLeftLocation.X;
                end = _selected.Last().TopLeftLocation.X + _selected.Last().Width;
            }
            else
            {
                start = _selected.First().TopLeftLocation.Y;
                end = _selected.Last().TopLeftLocation.Y + _selected.Last().Height;
            }
            // Free space is the span minus all unit sizes, shared among the gaps between
            // neighbours. Units at X 0, 30 and 100 with widths 10, 10 and 20 span 0 to 120 and
            // leave 80 free, so each gap is 40 and the new X values are 0, 50 and 100.
            space = end - start;
            foreach (ProcUnit pr in _selected)
            {
                if (_horizontal)
                    space -= pr.Width;
                else
                    space -= pr.Height;
            }
            pos = start;
            // A single unit gives 0 / 0, but only its unchanged start position is used.
            space /= (_selected.Count - 1);

            foreach (ProcUnit pr in _selected)
            {
                // Only the coordinate on the distributed axis changes; the other is kept.
                _old.Add(pr.TopLeftLocation);
                if (_horizontal)
                {
                    _new.Add(new PointF(pos, pr.TopLeftLocation.Y));
                    pos += pr.Width + space;
                }
                else
                {
                    _new.Add(new PointF(pr.TopLeftLocation.X, pos));
                    pos += pr.Height + space;
                }
            }
        }

        public override void Execute()
        {
            for (int i = 0; i < _selected.Count; i++)
            {
                _selected[i].TopLeftLocation = _new[i];
            }
        }

        public override void Undo()
        {
            for (int i = 0; i < _selected.Count; i++)
            {
                _selected[i].TopLeftLocation = _old[i];
            }
        }

        public override void Redo()
        {
            for (int i = 0; i < _selected.Count; i++)
            {
                _selected[i].TopLeftLocation = _new[i];
            }
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate(_horizontal ? "@TR_GUI_UNDO_DISTRIBUTEUNITS_HORIZONTAL" : "@TR_GUI_UNDO_DISTRIBUTEUNITS_VERTICAL");
        }

        [Serializable]
        private class PosComparer:IComparer<ProcUnit>
        {
            private bool _horizontal;

            public PosComparer(bool horizontal)
            {
                _horizontal = horizontal;
            }

            public int Compare(ProcUnit x, ProcUnit y)
            {
                if (_horizontal)
                    return x.TopLeftLocation.X.CompareTo(y.TopLeftLocation.X);
                return x.TopLeftLocation.Y.CompareTo(y.TopLeftLocation.Y);
            }
        }
    }
}
