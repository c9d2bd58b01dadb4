/*
 * Console window for a core. Messages the core emits and commands sent to it are timestamped and
 * appended, under a lock, to a text buffer from whatever thread raises them. A timer flushes that
 * buffer into the read-only log, and only while the window is visible. Pressing Enter in the input
 * box sends its text to the core and stores it in CommandList, whose cursor the Up and Down keys
 * walk to recall earlier commands. Init must have been given a core before a command is entered.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;

namespace Sumo.GUI.Main
{
    internal partial class AdvancedCoreWindow : Form
    {
        private SumoCore _core = null;

        private CommandList _commands = new CommandList();

        private string _storedmessages = "";
        /// <summary>
        /// Guards _storedmessages, which core event handlers append to and the timer tick drains.
        /// </summary>
        private Lock _lock = new Lock();

        public AdvancedCoreWindow()
        {
            InitializeComponent();

            Icon = ImageCache.Icon;
        }

        public void Init(SumoCore core)
        {
            // Subscriptions change only when a different core arrives, so calling Init again with
            // the same core refills the tree without registering the handlers twice.
            if (core != _core)
            {
                DisconnectFromCore();
                _core = core;
                if (core != null)
                {
                    _core.CoreMessagesPreview.RegisterPermanent(core_CoreMessages);
                    _core.BeforeCommandSent.RegisterPermanent(core_Commands);
                }
            }

            // The tree is filled on the UI thread; from another thread, Invoke marshals the fill
            // and waits for it to finish.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => { sht.FillData(core); }));
                return;
            }

            sht.FillData(core);
        }

        private void DisconnectFromCore()
        {
            if (_core != null)
            {
                _core.CoreMessagesPreview.Unregister(core_CoreMessages);
                _core.BeforeCommandSent.Unregister(core_Commands);
                _core = null;
            }
        }

        private void core_CoreMessages(object sender, StringEventArgs e)
        {
            if (IsDisposed)
                return;
            // desde el core pueden llegarnos en el mismo mensaje 
            // varias lineas de resultados indicadas por un #
            string[] aux = e.Message.Split("#".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            // Every line from one message gets the same timestamp. The text is built outside the
            // lock, so the lock is held only for the append.
            StringBuilder sb = new StringBuilder();
            string time = DateTime.Now.ToLongTimeString();
            foreach (string msg in aux)
            {
                sb.Append("[");
                sb.Append(time);
                sb.Append("] : ");
                sb.Append(msg);
                sb.Append(Environment.NewLine);
            }
            _lock.Protect(() => { _storedmessages += sb.ToString(); });
        }

        private void core_Commands(object sender, StringEventArgs e)
        {
            string str = DateTime.Now.ToLongTimeString();
            // Sent commands are logged as "[time] > command", while core message lines use "[time]
            // : text".
            _lock.Protect(() => { _storedmessages += string.Format("[{0}] > {1}\n", str, e.Message); });
        }

        private void AdvancedCoreWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Application exit and system shutdown close the window. Any other close only hides it,
            // so it keeps its core subscriptions and log and can be shown again.
            if (e.CloseReason == CloseReason.ApplicationExitCall || e.CloseReason == CloseReason.WindowsShutDown)
                return;
            e.Cancel = true;
            Hide();
        }

        private void tb_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                // Adding to history also resets the history cursor, so the next Up starts from the
                // newest command.
                _commands.Add(tb.Text);
                _core.CSumo_Command_Send(tb.Text);
                tb.Text = "";
                // Marking the key handled keeps the carriage return out of the text box.
                e.Handled = true;
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Up and Down recall history only while the input box has focus; the base call still
            // runs, so other key handling is unchanged.
            if (tb.Focused)
            {
                if (Keys.Up == keyData)
                {
                    tb.Text = _commands.Prev();
                }
                else if (Keys.Down == keyData)
                {
                    tb.Text = _commands.Next();
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void AdvancedCoreWindow_VisibleChanged(object sender, EventArgs e)
        {
            // While hidden, the timer stops but the core handlers keep buffering, so everything
            // logged in the meantime appears on the first tick after the window is shown again.
            tm.Enabled = Visible;
        }

        private void tm_Tick(object sender, EventArgs e)
        {
            // The unlocked emptiness check only skips the lock on idle ticks. Display and clearing
            // happen inside one lock, so no message can arrive between them and be lost.
            if (!string.IsNullOrEmpty(_storedmessages))
            {
                _lock.Protect(() =>
                {
                    rtb.Text += _storedmessages;
                    rtb.SelectionLength = 0;
                    rtb.SelectionStart = rtb.Text.Length;
                    rtb.ScrollToCaret();
                    _storedmessages = "";
                });
            }
        }
    }


    /// <summary>
    /// One node of the history list; Prev links to the older command and Next to the newer one.
    /// </summary>
    internal class CommandSent
    {
        public string Command;
        public CommandSent Next;
        public CommandSent Prev;
    }

    internal class CommandList
    {
        public CommandSent Start = null;
        public CommandSent End = null;
        /// <summary>
        /// Browsing cursor; null means not browsing, a state that Add restores.
        /// </summary>
        public CommandSent Curr = null;

        public void Add(string command)
        {
            CommandSent c = new CommandSent();
            c.Command = command;
            if (End == null)
            {
                Start = c;
                End = c;
            }
            else
            {
                End.Next = c;
                c.Prev = End;
                End = c;
            }
            Curr = null;
        }

        /// <summary>
        /// From null, the cursor jumps to the newest command. Stepping past the oldest returns ""
        /// and leaves the cursor null, so the next Up starts again from the newest. With history a,
        /// b, c: Up gives c, Up gives b, Down gives c, Down gives "", and Down again gives a.
        /// </summary>
        public string Prev()
        {
            if (Curr == null)
            {
                Curr = End;
            }
            else
            {
                Curr = Curr.Prev;
            }
            if (Curr == null)
            {
                return "";
            }
            return Curr.Command;
        }

        /// <summary>
        /// Mirror of Prev: from null it starts at the oldest command.
        /// </summary>
        public string Next()
        {
            if (Curr == null)
            {
                Curr = Start;
            }
            else
            {
                Curr = Curr.Next;
            }
            if (Curr == null)
            {
                return "";
            }
            return Curr.Command;
        }
    }
}
