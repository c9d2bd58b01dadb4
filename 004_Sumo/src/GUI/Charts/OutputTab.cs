/*
 * Abstract base for chart tab pages. It wires drag and drop to the subclass's EnableDrop and
 * ExecuteDrop, takes its identifier from the project's plant at construction, and lets callers
 * suspend and resume window repainting around bulk changes. ShowScrollbars switches between two
 * layouts: one with a bottom strip holding the horizontal bar plus a right-hand vertical bar, and
 * one with both bars hidden and a bottom margin instead.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.ScrollBars;
using Sumo.Logic.Projects.V1;
using Sumo.Engine.Interfaces;
using Sumo.Engine;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;

namespace Sumo.GUI.Charts
{
	internal abstract partial class OutputTab : UserControl, IVariablesListenersContainer, ICloneable, ITCPage
	{
		private bool _showscroll;
		protected BasicProject _project;
		public abstract Image ITCPage_Icon { get; }
		public Color ITCPage_Color { get; set; } = Color.White;
		public Control ITCPage_Control
		{
			get
			{
				return this;
			}
		}

		int _radius = 10;


		public OutputTab(BasicProject project)
		{
			// Must run before ShowScrollbars is set, because the setter uses the designer-created
			// bars and split container.
			InitializeComponent();

			DoubleBuffered = true;

			AllowDrop = true;
			DragEnter += new DragEventHandler(OutputTab_EnableDrop);
			DragOver += new DragEventHandler(OutputTab_EnableDrop);
			DragDrop += new DragEventHandler(OutputTab_DragDrop);

			_project = project;
			ShowScrollbars = false;

			// project and its Plant are dereferenced here, so neither may be null.
			Identifier = _project.Plant.NextPID;
		}

		void OutputTab_EnableDrop(object sender, DragEventArgs e)
		{
			// DragEnter and DragOver share this handler; Move is offered only when the subclass
			// accepts the data.
			if (EnableDrop(e))
				e.Effect = DragDropEffects.Move;
		}

		void OutputTab_DragDrop(object sender, DragEventArgs e)
		{
			ExecuteDrop(e);
		}

		public virtual int Identifier { get; set; }

		public abstract void Reset();

		public abstract bool EnableDrop(DragEventArgs e);

		public abstract void ExecuteDrop(DragEventArgs e);

		public abstract object Clone();

		public abstract void UpdateFromEngine(ProtoEngine engine);

		public abstract bool IsRegistered { get; }
		#region IVariablesListeners Members

		public abstract void RegisterListeners();

		public abstract void UnregisterListeners();


		const int WM_SETREDRAW = 11;

		/// <summary>
		/// WM_SETREDRAW with wParam 0 stops the window from redrawing. StopUpdate sends 1 to resume
		/// it, then invalidates so changes made in between get painted; the two calls should be
		/// paired.
		/// </summary>
		public virtual void StartUpdate()
		{
			Message m = Message.Create(this.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
			NativeWindow nw = NativeWindow.FromHandle(this.Handle);
			nw.DefWndProc(ref m);
		}

		public virtual void StopUpdate()
		{
			IntPtr wparam = new IntPtr(1);
			Message m = Message.Create(this.Handle, WM_SETREDRAW, wparam, IntPtr.Zero);
			NativeWindow nw = NativeWindow.FromHandle(this.Handle);
			nw.DefWndProc(ref m);
			Invalidate();
		}

		#endregion
		

		public bool ShowScrollbars
		{
			get
			{
				return _showscroll;
			}
			set
			{
				_showscroll = value;
				if (_showscroll)
				{
					// The top always keeps _radius of padding; when shown, the bottom strip takes
					// the place of the bottom padding.
					Padding = new Padding(0, _radius, 0, 0);
					sc_bottom.Show();
					vbar.Show();
					sc_bottom.Panel2MinSize = _radius / 2;
					// Panel2 is left as wide as vbar, and the strip is made as tall as vbar is
					// wide, so both bars share one thickness. Example: a 369-wide strip with a
					// 20-wide vbar puts the splitter at 349.
					sc_bottom.SplitterDistance = sc_bottom.Width - vbar.Width;
					sc_bottom.Height = vbar.Width;
				}
				else
				{
					Padding = new Padding(0, _radius, 0, _radius);
					sc_bottom.Hide();
					vbar.Hide();
				}
			}
		}

		public abstract void ObjectXML(IStringBuilder sbuilder, string tab);

		public abstract void FromXML(XmlNode node);

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public abstract void CheckArrays(ProtoEngine engine);
	}
}
