/*
 * Runs a wizard-style installer window that draws every page itself and handles clicks through hit
 * rectangles rather than child controls. Each page object (`State`) is wrapped in a `StateInfo`.
 * `StateMachine` records it in a history list and calls the page's `Init`; `Next` wraps the page's
 * `NextState`, and `Previous` pops history to re-run an earlier page with its saved `Config`. Each
 * paint clears the button list, then the page's `Paint` and `DrawControlButtons` fill it again,
 * and clicks are matched against what the last paint registered. A command-line config string can
 * step pages through with no form attached, and reaching an installing page may relaunch the
 * program elevated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading;

using System.Windows.Forms;
using Install.Pages;


namespace Install
{
	internal partial class Form1 : Form
	{
		#region Fields

		#region Private Fields

		/// <summary>
		/// Page currently shown; the `null` placeholder is replaced by `LanguagePage` in
		/// `Form1_Load`.
		/// </summary>
		private StateInfo _state = new StateInfo(null);
		/// <summary>
		/// Every `StateInfo` passed to `StateMachine`, in order, ending with the current page;
		/// `Previous` pops it and `RestartAsAdmin` joins it into a config argument.
		/// </summary>
		private List<StateInfo> _states = new List<StateInfo>();
		/// <summary>
		/// Hit areas rebuilt on each paint, so a click only sees buttons from the most recent
		/// `Paint`.
		/// </summary>
		private List<RegisteredButton> _regbuttons = new List<RegisteredButton>();

		/// <summary>
		/// Last mouse position in client coordinates, used for hover outlines.
		/// </summary>
		private Point _mpos;

		#endregion

		#region Public Fields

		/// <summary>
		/// Set once closing begins; volatile so reads on other threads see the write without
		/// caching.
		/// </summary>
		public volatile bool Exiting;

		#endregion

		#endregion
		#region Constructors

		public Form1() {
			DoubleBuffered = true;
			InitializeComponent();
			Icon = Utility.Icon;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Feeds each '|'-separated piece to the current page with no form attached, then advances
		/// to that page's `NextState`, so "1|2" answers two pages in turn. It stops before an
		/// installing or uninstalling page so that page runs through `Form1_Load`'s `StateMachine`
		/// call with the form and the elevation check.
		/// </summary>
		public void LoadConfig(string config) {
			string[] pairs = config.Split("|".ToCharArray());
			foreach (string pair in pairs) {
				if (_state.State == InstallingPage.Instance ||
					_state.State == UninstallingPage.Instance) {
					return;
				}

				StateMachine(pair, false);
				_state = new StateInfo(_state.NextState);
			}
		}

		private void Form1_Load(object sender, EventArgs e) {
			Text = string.Format("{0} {1}", Utility.IsUninstaller() ? Language.Entry("TITLE_UN") : Language.Entry("TITLE"), "21.0.2");
			Rectangle resolution = Screen.PrimaryScreen.WorkingArea;
			// Client area is half the working-area width, and two thirds of that high, centered;
			// on a 1920-pixel-wide area that is 960 by 640. `bw` and `bh` add the border back so
			// the client area gets those exact numbers.
			int size = resolution.Width / 2;
			Left = resolution.Left + (resolution.Width - size) / 2;
			Top = resolution.Top + (resolution.Height - size) / 2;
			int bw = Width - ClientRectangle.Width;
			int bh = Height - ClientRectangle.Height;
			Width = size + bw;
			Height = size * 2 / 3 + bh;
			BackColor = SumoSettings.CommonColors.Col_Back;

			_state.State = LanguagePage.Instance;

			// Column 0 of the language table holds keys, so two or fewer columns means at most one
			// language and the language page is answered with "1".
			if (Utility.CommandConfig == null && Language.Langs.Length <= 2) {
				Utility.CommandConfig = "1";
			}

			if (Utility.CommandConfig != null) {
				LoadConfig(Utility.CommandConfig);

				// Rebuilt after replay so the title uses whatever language the replayed pages left
				// selected.
				Text = string.Format("{0} {1}", Utility.IsUninstaller() ? Language.Entry("TITLE_UN") : Language.Entry("TITLE"), "21.0.2");
			}

			// The timer repaints continuously; `Form1_Paint` needs this so hover outlines follow
			// `_mpos`.
			tm.Start();
			Thread thr = new Thread(Utility.IsAnyOfOurProcessesOpen);
			thr.Start();
			StateMachine();
		}

		/// <summary>
		/// Stops repainting and nulls `_state`, which makes `Paint` and `MouseClick` no-ops. It
		/// then launches this exe with the "runas" verb to request elevation, passing either the
		/// original command config or the history joined with '|' through each `StateInfo`'s string
		/// form, for the new instance's `LoadConfig`. This window closes whether or not the launch
		/// succeeds.
		/// </summary>
		public void RestartAsAdmin() {
			tm.Stop();
			_state = null;

			ProcessStartInfo info = new ProcessStartInfo();
			info.FileName = Application.ExecutablePath;

			if (Utility.CommandExitOnFinish) {
				info.Arguments = string.Format(" config \"{0}\" exitonfinish", Utility.CommandConfig);
			} else {
				info.Arguments = string.Format(" config \"{0}\"", string.Join("|", _states));
			}

			info.Verb = "runas";
			try {
				System.Diagnostics.Process.Start(info);
			} catch (System.ComponentModel.Win32Exception) {
				// The elevation prompt was declined; this instance closes as it would after a restart.
			}
			Close();
		}

		public void StateMachine(string conf = null, bool refresh = true) {
			// Reached after `RestartAsAdmin` or when a page's `NextState` is `null`.
			if (_state == null || _state.State == null) {
				Close();
				return;
			}

			if (_state.State == InstallingPage.Instance || _state.State == UninstallingPage.Instance) {
				// Elevation is required for an all-users install, or when the user is an
				// administrator but this process is not elevated.
				if (InstallTypePage.Instance.AllInstall || Utility.IsUserInAdminGroup()) {
					if (!Utility.IsAdministrator()) {
						RestartAsAdmin();
						return;
					}
				}
			}
			// The page is added to history before `Init`, so `DrawControlButtons` counts it when
			// deciding whether to show PREV.
			Controls.Clear();
			_states.Add(_state);
			// A `null` form lets `LoadConfig` apply `conf` to a page without displaying it.
			_state.State.Init(refresh ? this : null, _state, conf);
		}

		private void Form1_Paint(object sender, PaintEventArgs e) {
			e.Graphics.DrawImage(Utility.GetBitmap("background", Utility.Background, ClientRectangle.Width, ClientRectangle.Height), 0, 0);

			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

			_regbuttons.Clear();
			if (_state == null || _state.State == null) {
				return;
			}

			// The page draws itself and adds its buttons to `_regbuttons`, directly or via
			// `DrawControlButtons`.
			_state.State.Paint(e.Graphics, _regbuttons);

			foreach (RegisteredButton button in _regbuttons) {
				if (button.Selected) {
					e.Graphics.DrawRectangle(Utility.Selected, button.Rectangle.Left, button.Rectangle.Top,
											 button.Rectangle.Width, button.Rectangle.Height);
				}
				// A button can get both the selected and the hovered outline.
				if (button.Rectangle.Contains(_mpos)) {
					button.Hovered = true;
					e.Graphics.DrawRectangle(Utility.Hovered, button.Rectangle.Left, button.Rectangle.Top,
											 button.Rectangle.Width, button.Rectangle.Height);
				} else {
					button.Hovered = false;
				}
			}
		}

		/// <summary>
		/// Lays out right to left at 90% of client height: CANCEL ends at 95% width, then NEXT and
		/// PREV, each separated by three text heights. Hit boxes are padded by 10% of text height
		/// on every side; a 20-pixel text height gives a 2-pixel margin. Disabled buttons are drawn
		/// gray but not registered, both `Unused` skips NEXT and PREV, and PREV is omitted while
		/// history holds one page.
		/// </summary>
		public void DrawControlButtons(Graphics gr, ButtonState prev, ButtonState next) {
			#region Buttons

			// Control buttons

			using (Font font = Utility.GetFont(this, 3.5f)) {
				float yPos = ClientRectangle.Height * 0.9f;
				string text = Language.Entry("CANCEL");
				SizeF size = gr.MeasureString(text, font);
				float xPos = ClientRectangle.Width * 0.95f - size.Width;
				float margin = size.Height * 0.1f;
				gr.DrawString(text, font, Utility.TextBrush, xPos, yPos);
				_regbuttons.Add(new RegisteredButton("CANCEL", xPos - margin, yPos - margin, size.Width + 2 * margin, size.Height + 2 * margin));
				if (next != ButtonState.Unused || prev != ButtonState.Unused) {
					using (SolidBrush brushSel = new SolidBrush(Utility.TextColor)) {
						brushSel.Color = next == ButtonState.Disabled ? SumoSettings.CommonColors.Col_GrayTextbox : Utility.TextColor;
						xPos -= 3 * size.Height;
						text = Language.Entry("NEXT");
						size = gr.MeasureString(text, font);
						xPos -= size.Width;
						gr.DrawString(text, font, brushSel, xPos, yPos);
						if (next == ButtonState.Enabled) {
							_regbuttons.Add(new RegisteredButton("NEXT", xPos - margin, yPos - margin, size.Width + 2 * margin, size.Height + 2 * margin));
						}

						if (_states.Count <= 1) {
							return;
						}

						brushSel.Color = prev == ButtonState.Disabled ? SumoSettings.CommonColors.Col_GrayTextbox : Utility.TextColor;

						xPos -= 3 * size.Height;
						if (prev != ButtonState.Unused) {
							text = Language.Entry("PREV");
							size = gr.MeasureString(text, font);
							xPos -= size.Width;
							gr.DrawString(text, font, brushSel, xPos, yPos);
						}
						if (prev == ButtonState.Enabled) {
							_regbuttons.Add(new RegisteredButton("PREV", xPos - margin, yPos - margin, size.Width + 2 * margin, size.Height + 2 * margin));
						}
					}
				}
			}

			#endregion
		}

		public void Next() {
			_state = new StateInfo(_state.NextState);
			StateMachine();
		}

		/// <summary>
		/// History ends with the current page, so the target is the entry before it and `conf` is
		/// the `Config` saved on that target. Both entries are removed because `StateMachine`
		/// re-adds the target. At least two entries are needed, which `DrawControlButtons` ensures
		/// by registering PREV only then.
		/// </summary>
		public void Previous() {
			string conf = _states[_states.Count - 2].Config;
			_states.RemoveAt(_states.Count - 1);
			_state = _states[_states.Count - 1];
			_states.RemoveAt(_states.Count - 1);
			StateMachine(conf);
		}

		public void Cancel() {
			Close();
		}

		private void Form1_MouseMove(object sender, MouseEventArgs e) {
			_mpos = e.Location;
		}

		private void Form1_MouseLeave(object sender, EventArgs e) {
			// Moved far outside the client area so no button tests as hovered.
			_mpos = new Point(-999, -999);
		}

		private void Form1_MouseClick(object sender, MouseEventArgs e) {
			if (_state == null) {
				return;
			}

			_mpos = e.Location;

			// Iterates over a copy, so the loop is unaffected if a handler causes a repaint that
			// rebuilds `_regbuttons`; only the first matching button acts.
			foreach (RegisteredButton button in _regbuttons.ToList()) {
				if (button.Rectangle.Contains(_mpos)) {
					if (button.Code == "NEXT") {
						Next();
					} else if (button.Code == "PREV") {
						Previous();
					} else if (button.Code == "CANCEL") {
						Cancel();
					} else {
						_state.State.ButtonPress(button);
					}
					return;
				}
			}
		}

		#endregion

		/// <summary>
		/// Uses the designer's default interval, as none is set there.
		/// </summary>
		private void tm_Tick(object sender, EventArgs e) {
			if (Visible) {
				Refresh();
			}
		}

		private void Form1_FormClosing(object sender, FormClosingEventArgs e) {
			Utility.StopAppCheck();
			Exiting = true;
			// After an uninstall that finished and was not started by the "uninstall" argument, a
			// hidden `cmd.exe` waits one second through `choice /T 1`. It then deletes this exe,
			// `Ionic.Zip.dll` and the folder, which the running process cannot remove itself.
			if (Utility.IsUninstaller() && !Utility.CommandUninstall && UninstallingPage.Instance.Progress >= 100) {
				string exeDir = Path.GetDirectoryName(Application.ExecutablePath);
				// Outside Windows there is no cmd.exe, and the uninstall has already deleted the running exe.
				try {
				Process.Start(new System.Diagnostics.ProcessStartInfo() {
					Arguments = string.Format("/C choice /C Y /N /D Y /T 1 & Del \"{0}\" & Del \"{1}\" & RmDir \"{2}\"", Utility.GetShortName(Application.ExecutablePath), Path.Combine(Utility.GetShortName(exeDir), "Ionic.Zip.dll"), Utility.GetShortName(exeDir)),
					WindowStyle = ProcessWindowStyle.Hidden,
					CreateNoWindow = true,
					FileName = "cmd.exe"
				});
				} catch (System.ComponentModel.Win32Exception) { }
			}
		}
	}
}
