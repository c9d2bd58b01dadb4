/*
 * Drives three parts of the main status strip: the build-and-run label, the graphics label that
 * shows zoom, and the message-pane button whose icon blinks while unread messages exist. Three
 * Windows Forms timers handle the timing: a 200 ms warning blink, a 3 s revert for temporary
 * status text and a 500 ms icon blink. Handlers may be raised on worker threads, so label updates
 * and the temporary-status timer calls are marshalled to the strip's thread. All build-and-run
 * text goes through setBuildRunText, which shortens, escapes and posts it.
 */
using System;
using System.Windows.Forms;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;

namespace Sumo.GUI.Main
{
	internal class StatusBarMgr
	{
		private StatusStrip _parent;
		private ToolStripStatusLabel _buildRun;
		private ToolStripStatusLabel _graphics;
		private ToolStripSplitButton _messagePane;
		private Timer tm_warning;
		private Timer tm_temporal;

		private Timer tm_messagepaneblink;
		int _blinktime;
		/// <summary>
		/// Message type whose color the icon blinks in; it only matters while tm_messagepaneblink
		/// runs.
		/// </summary>
		private BasicErrorTypes _blinkStatus = BasicErrorTypes.Fix;
		private bool _messagePaneState;

		private string _warningtext = "";
		/// <summary>
		/// Label text to restore when a temporary status expires.
		/// </summary>
		private string _oldtext = "";
		/// <summary>
		/// Result of the last asynchronous label update posted from a worker thread.
		/// </summary>
		private IAsyncResult _endinvoke;

		public object ObjectID { get; set; }

		public StatusBarMgr(StatusStrip parent, ToolStripStatusLabel buildRun, ToolStripStatusLabel graphics, ToolStripSplitButton messagePane)
		{
			_parent = parent;
			_buildRun = buildRun;
			_graphics = graphics;
			_messagePane = messagePane;
			tm_warning = new Timer();
			tm_warning.Interval = 200;
			tm_warning.Tick += tm_warning_Tick;
			tm_temporal = new Timer();
			tm_temporal.Interval = 3000;
			tm_temporal.Tick += tm_temporal_Tick;
			tm_messagepaneblink = new Timer();
			tm_messagepaneblink.Interval = 500;
			tm_messagepaneblink.Tick += tm_messagepaneblink_Tick;
		}

		private void tm_messagepaneblink_Tick(object sender, System.EventArgs e)
		{
			// Each tick flips the phase, so the icon alternates every 500 ms between the colored
			// "new" image and the plain one; Fix and Main both use green.
			_messagePaneState = !_messagePaneState;
			if (_messagePaneState)
			{
				switch (_blinkStatus)
				{
					case BasicErrorTypes.Error:
						_messagePane.Image = ImageCache.MsgPane_NewRed;
						break;
					case BasicErrorTypes.Fix:
						_messagePane.Image = ImageCache.MsgPane_NewGreen;
						break;
					case BasicErrorTypes.Info:
						_messagePane.Image = ImageCache.MsgPane_NewBlue;
						break;
					case BasicErrorTypes.Warning:
						_messagePane.Image = ImageCache.MsgPane_NewYellow;
						break;
					case BasicErrorTypes.Main:
						_messagePane.Image = ImageCache.MsgPane_NewGreen;
						break;
				}
			}
			else
				_messagePane.Image = ImageCache.MsgPane;
		}

		private void tm_temporal_Tick(object sender, System.EventArgs e)
		{
			// Stopping here makes the revert fire only once per temporary message.
			setBuildRunText(_oldtext);
			tm_temporal.Stop();
		}

		public void OnMessageArrived(object sender, MessageBroadcasterArgs e)
		{
			if (_parent.InvokeRequired)
			{
				_parent.Invoke(new MethodInvoker(() => { OnMessageArrived(sender, e); }));
				return;
			}
			// The first message after a read sets the blink color from its type. Later messages
			// can only raise it, so the icon shows the largest enum value seen since the pane was
			// last read.
			if (!tm_messagepaneblink.Enabled)
			{
				tm_messagepaneblink.Enabled = true;
				_blinkStatus = e.Message.MessageType;
			}
			else
			{
				if (_blinkStatus < e.Message.MessageType)
					_blinkStatus = e.Message.MessageType;
			}
		}

		public void OnMessageRead()
		{
			// Whichever phase the blink stopped in, the plain image is restored here.
			tm_messagepaneblink.Enabled = false;
			_messagePane.Image = ImageCache.MsgPane;
		}

		public void BroadcastHandler(object sender, TextBroadcasterArgs e)
		{
			switch (e.BroadCastType)
			{
				case BroadCastType.Status:
					// A permanent status cancels any pending revert, so it isn't overwritten 3 s
					// later.
					StopTemporalTimer();
					setBuildRunText(e.Message);
					break;
				case BroadCastType.StatusTemp:
					// The old text is saved only when no temporary text is showing, and Stop then
					// Start restarts the 3 s wait. Example: "Ready", then temporary "Saved", then
					// "Copied" a second later: 3 s after "Copied" the label returns to "Ready".
					if (!tm_temporal.Enabled)
						_oldtext = _buildRun.Text;
					else
						StopTemporalTimer();

					setBuildRunText(e.Message);
					StartTemporalTimer();
					break;
			}
		}

		private void StopTemporalTimer()
		{
			if (_parent.InvokeRequired)
			{
				_parent.Invoke(new MethodInvoker(() => { tm_temporal.Stop(); }));
				return;
			}
			tm_temporal.Stop();
		}

		private void StartTemporalTimer()
		{
			if (_parent.InvokeRequired)
			{
				_parent.Invoke(new MethodInvoker(() => { tm_temporal.Start(); }));
				return;
			}
			tm_temporal.Start();
		}

		public void OnBuildStarted(object sender, System.EventArgs e)
		{
			setBuildRunText(LanguageSupport.Instance().Translate("@TR_STATUS_BUILDSTARTED"));
		}

		public void OnBuildFinished(object sender, BuildFinishedArgs e)
		{
			setBuildRunText(LanguageSupport.Instance().Translate("@TR_STATUS_BUILDFINISHED"));
		}

		public void OnBuildError(object sender, BuildErrorArgs e)
		{
			setBuildRunText(LanguageSupport.Instance().Translate("@TR_STATUS_BUILDFAIL"));
		}

		public void OnBuildAborted(object sender, System.EventArgs e)
		{
			setBuildRunText(LanguageSupport.Instance().Translate("@TR_STATUS_BUILDABORT"));
		}

		public void AfterModelInitialized(object sender, ModelLoadedArgs e)
		{
			if (e.Success)
				setBuildRunText(LanguageSupport.Instance().Translate("@TR_STATUS_MODELLOADED"));
			else
				setBuildRunText(LanguageSupport.Instance().Translate("@TR_STATUS_MODELLOADFAIL"));
		}

		public void OnModelUnloaded(object sender, System.EventArgs e)
		{
			setBuildRunText(LanguageSupport.Instance().Translate("@TR_STATUS_DEFAULT"));
		}

		public void OnZoomChanged(object sender, FloatEventArgs e)
		{
			doSetZoom(e.Value);
		}

		public void SetZoom(float zoom)
		{
			doSetZoom(zoom);
		}

		private void doSetZoom(float zoom)
		{
			// Zoom is a factor: 1.25 is passed to the translated format as "125".
			setGraphicsText(LanguageSupport.Instance().Translate("@TR_STATUS_ZOOM", (zoom * 100).ToString("0")));
		}

		public void OnWarningText(object sender, StringEventArgs e)
		{
			doWarningText(e.Message);
		}

		private void doWarningText(string text)
		{
			// A warning arriving mid-blink replaces the text and resets the count without
			// restarting the timer.
			if (_blinktime <= 0)
			{
				tm_warning.Interval = 200;
				tm_warning.Start();
			}
			_warningtext = text;
			// 12 ticks of 200 ms blink the warning for about 2.4 s.
			_blinktime = 12;
			setBuildRunText(_warningtext);
			System.Media.SystemSounds.Exclamation.Play();
		}

		private void tm_warning_Tick(object sender, System.EventArgs e)
		{
			_blinktime--;
			// Even counts show the text and odd counts blank it. The final tick lands on 0, which
			// is even, so the warning stays shown after the blinking stops.
			setBuildRunText(_blinktime % 2 == 0 ? _warningtext : "");
			if (_blinktime <= 0) tm_warning.Stop();
		}

		private void setBuildRunText(string text)
		{
			// Text over 200 characters is cut to its first 200 plus " ...".
			if (text.Length > 200)
				text = text.Substring(0, 200) + " ...";
			// Tool strip items read a single & as a mnemonic marker, so it is doubled to display
			// literally.
			text = text.Replace("&", "&&");
			if (_parent.InvokeRequired)
			{
				// Waiting on the previous post before making another keeps at most one update
				// pending and applies them in order.
				if (_endinvoke != null)
				{
					_parent.EndInvoke(_endinvoke);
					_endinvoke = null;
				}
				_endinvoke = _parent.BeginInvoke(new MethodInvoker(() => { _buildRun.Text = text; }));
				return;
			}
			_buildRun.Text = text;
		}

		private void setGraphicsText(string text)
		{
			if (_parent.InvokeRequired)
			{
				// Unlike build-and-run text, this update waits synchronously for the UI thread.
				_parent.Invoke(new MethodInvoker(() => { _graphics.Text = text; }));
				return;
			}
			_graphics.Text = text;
		}
	}
}
