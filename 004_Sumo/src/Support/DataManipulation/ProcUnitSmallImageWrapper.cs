/*
 * Draws a processing unit as a square thumbnail of side _size, fitting the unit's longer side to
 * _size and keeping its aspect ratio through ProcUnit.PaintRec.
 */
using System.Drawing;
using Sumo.Logic.Plants;


namespace Sumo.Support.DataManipulation
{
    class ProcUnitSmallImageWrapper : IImageWrapper
    {
        private int _size;
        private ProcUnit _pu;

        public ProcUnitSmallImageWrapper(ProcUnit pu, int size)
        {
            _pu = pu;
            _size = size;
        }

        public void DrawImage(Graphics gr, float x, float y)
        {
            // Envless is always set; Errorous is added only when the unit reports it is not
            // working.
            ProcUnit.PUPaintOptions options = ProcUnit.PUPaintOptions.Envless;
            if (!_pu.IsWorking())
                options |= ProcUnit.PUPaintOptions.Errorous;

            if (_pu.Width >= _pu.Height)
            {
                // For a unit 4 wide and 2 high at size 32: height 16 and multiplier 8.
                float height = _size * _pu.Height / _pu.Width;
                float multip = _size / _pu.Width;
                // The position is offset by half of _size in integer division, so a size of 33
                // adds 16.
                _pu.PaintRec(gr, x + _size / 2, y + _size / 2, _size, height, multip, options);
            }
            else
            {
                // The multiplier is based on the longer side in both branches.
                float width_multiply = _size / _pu.Height;
                float width = _size * _pu.Width / _pu.Height;
                _pu.PaintRec(gr, x + _size / 2, y + _size / 2, width, _size, width_multiply, options);
            }
        }

        public int Width
        {
            get { return _size; }
        }

        public int Height
        {
            get { return _size; }
        }
    }
}
