/*
 * A fragment of equation text, optionally bound to a variable, that measures and draws itself.
 * Paint is called for fragments in sequence, each call returning the x where the next fragment
 * starts. It also records the rectangles of variable fragments in the model so positions can be
 * mapped back to variables.
 */
namespace SumoXMLDebugger
{
    class SumoTextEntry
    {
        public string Text;

        /// <summary>
        /// Empty until the first Paint measures the text; later paints reuse that measurement.
        /// </summary>
        public System.Drawing.SizeF Size = System.Drawing.SizeF.Empty;


        public SumoVariable Variable;

        public SumoTextEntry( string text, SumoVariable var )
        {
            Text = text;
            Variable = var;
        }

        // Paint returns the X position of the next Entry
        public float Paint( System.Drawing.Graphics gr, System.Drawing.Font font, System.Drawing.SolidBrush brush, float x, float y, SumoXML reg, SumoVariable selection
            , int fromy, int toy
            )
        {

            if( Size == System.Drawing.SizeF.Empty)
                Size = gr.MeasureString(Text, font);

            // Fragments outside the fromy..toy band are neither drawn nor registered, but still
            // advance x so the layout stays the same.
            if (fromy > y+ Size.Height || y > toy)
                return x + Size.Width;

            if (Variable != null)
            {
                // A later registration of an identical rectangle replaces the earlier one.
                reg.Register(new System.Drawing.RectangleF(x, y, Size.Width, Size.Height), Variable);

                // The selected variable is red whatever its role; otherwise the colour follows
                // Role, and plain text is gray.
                if( Variable == selection )
                {
                    brush.Color = System.Drawing.Color.Red;
                } else
                switch( Variable.Role )
                {
                    case "Parameter":
                        brush.Color = System.Drawing.Color.Green;
                        break;
                    case "SystemParameter":
                        brush.Color = System.Drawing.Color.YellowGreen;
                        break;
                    case "StateVariable":
                        brush.Color = System.Drawing.Color.Blue;
                        break;
                    case "Derivative":
                        brush.Color = System.Drawing.Color.Purple;
                        break;
                    case "MISSING":
                        brush.Color = System.Drawing.Color.HotPink;
                        break;
                    default:
                        brush.Color = System.Drawing.Color.Black;
                        break;
                }

            }
            else
                brush.Color = System.Drawing.Color.Gray;

            // The caller's brush keeps the colour set here.
            gr.DrawString(Text, font, brush, x, y);

            // We return the X position of the next Entry
            return x + Size.Width;
        }
        static bool isParameterRole(string role)
        {
            return (role == "Parameter") || (role == "SystemParameter") || (role == "Dimension");
        }
    }
}
