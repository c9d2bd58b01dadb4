using System.Collections.Generic;
using System.Drawing;

namespace Install.Pages
{
    /// <summary>
    /// One wizard page. Form1 and StateInfo walk the pages through this interface; Init gets a null
    /// form while a command-line config is replayed without drawing.
    /// </summary>
    interface IPage
    {
        void Init(Form1 form, StateInfo info, string config);
        void Paint(Graphics gr, List<RegisteredButton> buttons);
        void ButtonPress(RegisteredButton button);
    }
}
