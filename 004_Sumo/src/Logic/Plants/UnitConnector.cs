using System;

using System.Drawing;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using Sumo.Support.Initialization;

namespace Sumo.Logic.Plants
{
    /// <summary>
    /// Converts an enum value to string
    /// </summary>
    internal static class ConIOString
    {
        public static string ToStr(ConIO c)
        {
            switch (c)
            {
                case ConIO.Inp:
                    return "inp";
                case ConIO.Outp:
                    return "out";
            }
            // Any value other than Inp and Outp falls back to the enum's own name.
            return c.ToString();
        }
    }

	/// <summary>
	/// Class represents the undirected GUI connection points (intially) and directed SUMO connection points+describes properties
	/// </summary>
	internal class Connector
	{
		#region "Members"
		private ProcUnit _owner;
		//this is the connection type
		private string _atype = "";
		//position as percent of the unit
		private PointF _guipos = new PointF(0f, 0f);
        //this is the original name used to link a connector in unit with a connector position in the drawing (porting consideration: can be used as unique id)
        //for display purpose the CalculatedSumoName is build upon this name and mapped with the language support
        private string _name = "";          //calculated SUMO name
		private ConIO _ctype;
		private float _width = 1;
	    private EventfulList<Pipe> _pipes = new EventfulList<Pipe>();

	#endregion

		#region "Constructors"
		/// <summary>
		/// Initialization of the port
		/// </summary>
		/// <param name="owner">Unit this port belongs to</param>
		/// <param name="name">Name of the connector</param>
		/// <param name="atype">Name of the physical attribute this port handles (e.g. Pressure)</param>
		/// <param name="ctype">Wethter this is an input or output connector</param>
		/// <param name="guipos">Position as percent of the unit</param>
        /// <param name="imEntry">Name of the image that will get shown if this port was not used (wire without pipe connector)</param>
        /// <param name="imSize">Size of connector picture</param>
		public Connector(ProcUnit owner, string name, string atype, ConIO ctype, PointF guipos, string imEntry, int imSize)
		{
			_owner = owner;
			_atype = atype;
			_ctype = ctype;
			SetGUIPos(guipos.X, guipos.Y);
			_name = name;
		    ImageEntry = imEntry;
		    ImageSize = imSize;
		    OriginalName = _name;
		}
        #endregion

		#region "Properties"
        /// <summary>
        /// Get the unit that has this connector
        /// </summary> 
        /// <returns>A reference to the ProcUnit this connector belongs to</returns>
		public ProcUnit Owner
		{
			get
			{
				return _owner;
			}
			set
			{
				_owner = value;
			}
		}

        /// <summary>
        /// Get the Logic Type of transported over the pipes connected to this connector
        /// </summary> 
        /// <returns>the logic type of this connector</returns>
		public string AType
		{
			get
			{
				return _atype;
			}
			set
			{
				_atype = value;
			}
		}

        /// <summary>
        /// Get the input/output type of this connector
        /// </summary> 
        /// <returns>connector type (input or output)</returns>
		public ConIO CType
		{
			get
			{
				return _ctype;
			}
			set
			{
				_ctype = value;
			}
		}

        /// <summary>
        /// Get the position of this connector as defined in Excel sheet
        /// </summary> 
        /// <returns>GUI location</returns>
		public Vector2D GUIPos
		{
			get
			{
				return (Vector2D)_guipos;
			}
		}

        /// <summary>
        /// Get the list of pipes connected to this connector (only used for initial setup in CalculatedSumoName)
        /// </summary> 
        /// <returns>Reference to the list of pipes</returns>
        public EventfulList<Pipe> Pipes
        {
            get
            {
                return _pipes;
            }
        }

        /// <summary>
        /// Get user friendly name of this connector
        /// </summary> 
        /// <returns>Human readable name</returns>
        public string TranslatedName
        {
            get
            {
                string s = LanguageSupport.Instance().Translate("@TR_PROCUNIT_PORT_" + OriginalName.ToUpperInvariant());
                // A translation result that still starts with "@" is treated as a missing entry,
                // and the raw port name is shown instead.
                if (s.StartsWith("@"))
                    return OriginalName;
                return s;
            }
        }

        /// <summary>
        /// Get user friendly name of the pipe connected to this connector
        /// </summary> 
        /// <returns>Pipe name or default name</returns>
        public string TranslatedPipedName
        {
            get
            {
                // A pipe label is used only when labels are switched on and the label is not
                // empty; otherwise the pipe's name is shown.
                if (Pipes.Count == 1)
                {
                    if (SumoSettings.WorkingTableSettings.PipeLabelVisible && !string.IsNullOrEmpty(Pipes[0].Label))
                        return Pipes[0].Label;
                    return Pipes[0].Name;
                }
                return TranslatedName;
            }
        }

        /// <summary>
        /// Get internal name of the pipe connected to this connector
        /// </summary> 
        /// <returns>Pipe name or default name</returns>
        public string PipedName
        {
            get
            {
                if (Pipes.Count == 1)
                {
                    return Pipes[0].CalculatedSumoName;
                }
                // With zero pipes, or more than one, the name is built from the unit's name
                // followed by the port name.
                return Owner.CalculatedSumoName + _name;
            }
        }

        /// <summary>
        /// Get the orignal name of this connector from the excel sheeet
        /// </summary>
        /// <returns>User defined name of Connector</returns>
        public string OriginalName { get; private set; }

        /// <summary>
        /// Get the width for this connector/set the width for this connector
        /// </summary> 
        /// <returns>width</returns>
		public float Width
		{
			get
			{
				return _width;
			}
			set
			{
				_width = value;
			}
		}

        /// <summary>
        /// Get the absolute position for this connector (filled out when used with unit block)
        /// </summary> 
        /// <returns>GUI location</returns>
        public Vector2D AbsPos { get; set; }

        /// <summary>
        /// Get normalized direction vector with (1;0) right, (-1;0) left or (0;1) down or (0;-1) up
        /// </summary> 
        /// <returns>direction</returns>
        public Vector2D Direction { get; private set; }

	    public string ImageEntry { get; set; }

	    public int ImageSize { get; set; }

	    /// <summary>
	    /// Aggregations
	    /// </summary>
	    public bool Rule_EnergyMode { get; set; }

		#endregion

		#region "Methods"
        /// <summary>
        /// Write name of this connector
        /// </summary>
        /// <returns>Name of connector</returns>
        public override string ToString()
        {
            return _name;
        }
        
        /// <summary>
        /// Sets the position in the drawing (updates direction as well)
        /// </summary>
        public void SetGUIPos(float x, float y)
        {
            _guipos.X = x;
            _guipos.Y = y;
            if (Math.Abs(x - 50) > Math.Abs(y - 50))
            {
                Direction = x >= 50 ? Vector2D.UnitX : (-1)*Vector2D.UnitX;
            }
            else
            {
                Direction = y >= 50 ? Vector2D.UnitY : (-1) * Vector2D.UnitY;
            }
        }


	    /// <summary>
		/// Calculates the Absolute position of this connector
		/// </summary>
		/// <param name="cx">Relative location</param>
		/// <returns>GUI location of the connector</returns>
		public PointF GetAbsolutePosition(float cx, float cy, float w, float h, int rotates, bool mirrorH, bool mirrorV)
		{
			PointF result = new PointF();
			float imx = cx - w / 2f;
			float imy = cy - h / 2f;
			// On odd quarter turns the footprint swaps width and height, so the top-left corner is
			// taken from the swapped sizes.
			if (rotates % 2 == 1)
			{
				imx = cx - h / 2f;
				imy = cy - w / 2f;
			}
			if (mirrorH)
			{
				if (rotates % 2 == 0)
				{
					imx += w;
				}
				else
				{
					imy += w;
				}
				w = -w;
			}
			if (mirrorV)
			{
				if (rotates % 2 == 0)
				{
					imy += h;
				}
				else
				{
					imx += h;
				}
				h = -h;
			}
			switch (rotates)
			{
				case 3 :
					result.X = imx + h * GUIPos.Y / 100f;
					result.Y = imy + w - w * GUIPos.X / 100f;
					break;
				case 2 :
					result.X = imx + w - w * GUIPos.X / 100f;
					result.Y = imy + h - h * GUIPos.Y / 100f;
					break;
				case 1 :
					result.X = imx + h - h * GUIPos.Y / 100f;
					result.Y = imy + w * GUIPos.X / 100f;
					break;
				case 0 :
					// Unrotated case: for example, a 100 by 40 unit centred at (200, 100) with a
					// port at (100, 50) gives (250, 100).
					result.X = imx + w * GUIPos.X / 100f;
					result.Y = imy + h * GUIPos.Y / 100f;
					break;
			}
			return result;
		}
		#endregion
	}//Connector
}
