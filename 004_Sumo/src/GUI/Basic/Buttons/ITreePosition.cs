/*
 * A node in a navigable tree, giving its children list, its parent, an image wrapper and display
 * text.
 */
using System.Collections.Generic;

using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.Buttons
{
    internal interface ITreePosition
    {
        List<ITreePosition> GetChildren();
        ITreePosition GetParent();
        IImageWrapper GetImage();
        string GetText();
    }
}
