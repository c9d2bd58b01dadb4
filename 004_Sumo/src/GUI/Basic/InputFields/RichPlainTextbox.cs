/*
 * Switches a RichTextBox between two text modes as its window handle is created, by sending
 * message 1113 with 2 when the richness flag is set (the default) and 1 when it is cleared.
 */
namespace Sumo.GUI.Basic.InputFields
{
    using System;
    using System.Windows.Forms;
    using global::Sumo.Support.DataManipulation;

    internal class RichPlainTextbox : RichTextBox
    {
        private bool _richness = true;

        public RichPlainTextbox()
        {
            this._richness = true;
        }

        /// <summary>
        /// Takes effect only when a handle is created afterwards, because the flag is read only in
        /// OnHandleCreated.
        /// </summary>
        public void SetRichness(bool richness)
        {
            this._richness = richness;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            IntPtr user = this._richness ? (IntPtr)2 : (IntPtr)1;
            NativeMethods.SendMessage(this.Handle, 1113, user, IntPtr.Zero);
            base.OnHandleCreated(e);
        }
    }
}
