/*
 * A sumo mini-game drawn on a user control. A timer tick moves both figures: the player
 * accelerates toward the mouse, an opponent AI pushes, both are damped, and contacts bounce them
 * apart with extra push. Whoever's centre leaves a shrinking ring loses. Clicks inside the dashed
 * inner circle start or restart rounds. Positions are game units with the origin at the panel
 * centre; scale, set on resize, converts them to pixels for the mouse handlers and painting.
 * gameresult is the shared state: ±1 becomes ±2 once motion settles, and the timer stops when the
 * winner has drifted back to the centre.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.TheSumoGame
{
    partial class TheSumoPanel : UserControl
    {
        /// <summary>
        /// Mutable position, velocity and radius of one figure; with both radii at playerradius,
        /// contact happens at a centre distance of 40.
        /// </summary>
        private class SumoFigure
        {
            public Vector2D Pos, Velocity;
            public float Radius;
            public SumoFigure()
            {
                Pos = Vector2D.Null;
                Velocity = Vector2D.Null;
                Radius = playerradius;
            }
        }

        // Constants
        private const float acc = 0.001f, dec = 0.98f, extrapush = 2.0f,
            innercircle = 40, circleclosing = 0.3f;

        private const int playerradius = 20;
        /// <summary>
        /// Equals 200 units; resize fits 2 × gamesize into the smaller panel side, and rounds start
        /// with the ring at 1.2 × 200 = 240.
        /// </summary>
        private const float gamesize = innercircle * 5;

        // Default values
        private float difficulty = 0.7f, diffinc = 1.1f;
        /// <summary>
        /// Ring colours when the player or the opponent is winning.
        /// </summary>
        private Color pcolor = Color.FromArgb(20, 38, 124), ocolor = Color.FromArgb(134, 22, 26);

        // Dynamic properties that can change anytime
        private int gameresult = 8,     // 8 = not started, 0 = playing, 1 = player won, -1 = opponent won;
                                        // 2 or -2 = result settled, level changed
            level = 1;
        /// <summary>
        /// Pixels per game unit; stays 1.0 until the first resize passes its guard.
        /// </summary>
        private float scale = 1.0f;

        // data that should be saved
        private int maxlevel = 1, maxscorelevel = 1;

        // Data structures
        private Random rnd = new Random();
        /// <summary>
        /// Figure images, prerendered at innercircle × scale pixels and drawn centred on each
        /// position.
        /// </summary>
        private Bitmap pimage, oimage;
        private SumoFigure player, opponent;
        

        // Other variables
        private Vector2D mpos;
        private float circlesize;
        /// <summary>
        /// peaceTime counts ticks before the opponent appears and the ring starts closing; maxscore
        /// is the best score so far.
        /// </summary>
        private int collisions, peaceTime, maxscore;

        public TheSumoPanel()
        {
            // Initialize
            DoubleBuffered = true;
            InitializeComponent();
            player = new SumoFigure();
            opponent = new SumoFigure();
            // Parks the opponent far off-screen until the first round begins.
            opponent.Pos.Y = -10000;

            // Provisional 40-pixel images, used until a resize renders them at the current scale.
            pimage = new Bitmap((int)innercircle, (int)innercircle);
            oimage = new Bitmap((int)innercircle, (int)innercircle);
            using(Graphics g = Graphics.FromImage(pimage))
            using (Bitmap src = Properties.Resources.sumo_icon19_only)
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.DrawImage(src, 0, 0, pimage.Width, pimage.Height);
            }

            using (Graphics g = Graphics.FromImage(oimage))
            using (Bitmap src = Properties.Resources.sumoDigester)
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.DrawImage(src, 0, 0, oimage.Width, oimage.Height);
            }
        }

        private void TheSumoPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Pixel offset from the panel centre divided by scale gives game units, the same frame
            // as the figure positions.
            mpos.X = (e.X - this.Width * .5f) / scale;
            mpos.Y = (e.Y - this.Height * .5f) / scale;
        }

        private void TheSumoPanel_MouseClick(object sender, MouseEventArgs e)
        {
            mpos.X = (e.X - this.Width * .5f) / scale;
            mpos.Y = (e.Y - this.Height * .5f) / scale;
            // Only clicks within 40 units of the centre act.
            if (mpos.X * mpos.X + mpos.Y * mpos.Y <= innercircle * innercircle)
            {
                // A click while the result is decided but not yet settled applies the level change
                // here and moves to ±2, so the tick cannot apply it again.
                if (gameresult == 1 || gameresult == -1)
                {
                    level += gameresult;
                    if (level > maxlevel) maxlevel = level;

                    // Next Game
                    gameresult *= 2;
                }

                // Reset
                if (gameresult == 2)
                    difficulty *= diffinc;
                else if (gameresult == -2)
                    difficulty /= diffinc;
                else if (gameresult != 8) return;

                // A win raises difficulty 1.1×, a loss divides it by 1.1, and state 8 keeps it;
                // during play (0) the earlier return ignores the click.
                player.Pos = Vector2D.Null;
                player.Velocity = Vector2D.Null;

                // The opponent starts 220 units out at a random angle, inside the 240-unit
                // starting ring.
                opponent.Pos = -220 * Vector2D.UnitX;
                opponent.Pos.Rotate((float)(rnd.NextDouble() * Math.PI * 2));
                opponent.Velocity = Vector2D.Null;

                circlesize = gamesize * 1.2f;
                gameresult = 0;
                collisions = 0;
                // 120 ticks of peace: the opponent is hidden, inactive and not collidable while
                // the ring stays put.
                peaceTime = 120;
                tm.Start();
            }
        }

        private void tm_Tick(object sender, EventArgs e)
        {
            if (peaceTime > 0)
                peaceTime--;

            // Shrinking zone
            else if (gameresult == 0)
            {
                // Shrinks 0.3 units per tick, from 240 down to a floor of 40, about 667 ticks.
                if (circlesize > innercircle)
                    circlesize -= circleclosing;
                else
                    circlesize = innercircle;
            }

            // Centre distance at which the figures touch.
            float minlenght = player.Radius + opponent.Radius;

            // Change velocity
            player.Pos += player.Velocity;
            // Positions advance by the previous tick's velocity before this tick's forces are
            // added.
            opponent.Pos += opponent.Velocity;
            if (gameresult == 0)
            {
                // Acceleration grows with distance to the mouse: 100 units away adds 0.1 per tick.
                Vector2D mvec = mpos - player.Pos;

                player.Velocity += acc * mvec;
                if (peaceTime == 0)
                {
                    // If the player is nearer the centre, the opponent is pulled back toward the
                    // centre; otherwise it chases the player, both scaled by difficulty.
                    if (player.Pos.Length <= opponent.Pos.Length)
                        opponent.Velocity -= difficulty * acc * opponent.Pos;
                    else
                        opponent.Velocity += difficulty * acc * (player.Pos - opponent.Pos);
                }
            }
            else if (gameresult == 2)
            {
                // After a settled win the player is pulled back to the centre; after a loss, the
                // opponent.
                player.Velocity -= acc * player.Pos;
            }
            else if (gameresult == -2)
            {
                opponent.Velocity -= acc * opponent.Pos;
            }

            // Apply dec
            player.Velocity *= dec;
            // Damping of 0.98 per tick makes motion die out, which the settle checks below rely
            // on.
            opponent.Velocity *= dec;

            if (peaceTime > 0)
            {
                Refresh();
                // During peace, result checks and collisions are skipped.
                return;
            }
            else if (gameresult == 1 || gameresult == -1)
            {
                // Check if the game has settled in
                if (player.Velocity.Length + opponent.Velocity.Length < 0.05f)
                {
                    level += gameresult;
                    if (level > maxlevel) maxlevel = level;

                    // game you can't lose
                    gameresult *= 2;
                }
            }
            else if (gameresult == 2 && player.Pos.Length < 1f
                && player.Velocity.Length < 0.05f)
            {
                // The loser is moved off-screen, the winner snapped to the centre, and the timer
                // stopped, which also hides the rings.
                opponent.Pos.X = -10000f;
                player.Pos = Vector2D.Null;
                tm.Stop();
            }
            else if (gameresult == -2 && opponent.Pos.Length < 1f
                && opponent.Velocity.Length < 0.05f)
            {
                player.Pos.X = -10000f;
                opponent.Pos = Vector2D.Null;
                tm.Stop();
            }

            // Collision
            Vector2D s = opponent.Pos - player.Pos;
            // Runs even after a result, so figures can still bump while a round winds down.
            if (s.Length <= minlenght)
            {
                collisions++;

                // Make sure they do not infiltrate
                Vector2D contactpoint = player.Pos + player.Radius / minlenght * s;
                s.SetLength(1);
                player.Pos = contactpoint - player.Radius * s;
                opponent.Pos = contactpoint + opponent.Radius * s;

                // Angle of the contact normal from the X axis.
                float angle = Vector2D.UnitX.Angle(s);

                // Change of velocities
                float l = player.Velocity.Length;
                float la = opponent.Velocity.Length;
                // Rotates both velocities into a frame whose X axis lies along the normal; the
                // components across the normal then change places, as in an elastic hit between
                // equal masses.
                Vector2D rotp = new Vector2D(
                    (float)(-player.Velocity.X * Math.Cos(angle) + player.Velocity.Y * Math.Sin(angle)),
                    (float)(player.Velocity.X * Math.Sin(angle) + player.Velocity.Y * Math.Cos(angle)));
                Vector2D roto = new Vector2D(
                    (float)(-opponent.Velocity.X * Math.Cos(angle) + opponent.Velocity.Y * Math.Sin(angle)),
                    (float)(opponent.Velocity.X * Math.Sin(angle) + opponent.Velocity.Y * Math.Cos(angle)));
                l = rotp.X;
                // The exchanged normal components are shifted by extrapush in opposite directions,
                // adding bounce.
                rotp.X = roto.X + extrapush;
                roto.X = l - extrapush;
                l = rotp.Length;
                la = roto.Length;

                // Rotates the new velocities back to game coordinates.
                player.Velocity = new Vector2D(
                    -(float)(rotp.X * Math.Cos(-angle) + rotp.Y * Math.Sin(-angle)),
                    -(float)(rotp.X * Math.Sin(-angle) - rotp.Y * Math.Cos(-angle)));
                opponent.Velocity = new Vector2D(
                    -(float)(roto.X * Math.Cos(-angle) + roto.Y * Math.Sin(-angle)),
                    -(float)(roto.X * Math.Sin(-angle) - roto.Y * Math.Cos(-angle)));
            }

            if (gameresult == 0)
            {
                // The player is checked first, so if both leave the ring on the same tick, the
                // player loses.
                if (player.Pos.Length > circlesize)
                    gameresult = -1;
                else if (opponent.Pos.Length > circlesize)
                {
                    gameresult = 1;
                    // score here!
                    int sc = (int)(difficulty * (gamesize * 1.2f - circlesize));
                    if (maxscore < sc)
                    {
                        maxscore = sc;
                        maxscorelevel = level;
                    }
                }
            }

            Refresh();
        }

        private void TheSumoPanel_Resize(object sender, EventArgs e)
        {
            // Resize can fire inside InitializeComponent before the timer and figures exist; tiny
            // sizes are also ignored.
            if (tm == null || opponent == null
                || this.Width < playerradius || this.Height < playerradius) return;

            // Keep the game size visible
            scale = this.Width > this.Height ? ((float)this.Height) / gamesize / 2 : (float)this.Width / gamesize / 2;

            // resize images
            int size = (int)(innercircle * scale);
            pimage = new Bitmap(size, size);
            oimage = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(pimage))
            using (Bitmap src = Properties.Resources.sumo_icon19_only)
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.DrawImage(src, 0, 0, pimage.Width, pimage.Height);
            }

            using (Graphics g = Graphics.FromImage(oimage))
            using (Bitmap src = Properties.Resources.sumoDigester)
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.DrawImage(src, 0, 0, oimage.Width, oimage.Height);
            }

            Refresh();
        }

        private void TheSumoPanel_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // The statistics appear only once the level is above 1.
            if (level > 1)
                using (SolidBrush sb = new SolidBrush(Color.Black))
                    g.DrawString(string.Format("Level {0}\nHighest level: {1}\nHighest score: {2} @lv{3}",
                        level, maxlevel, maxscore, maxscorelevel), Font, sb, 5, 5);
            // Counts as winning when the result favours the player, or during play when the player
            // is nearer the centre; this picks the ring colour and the message.
            bool winning = (gameresult > 0) || (gameresult == 0 && player.Pos.Length < opponent.Pos.Length);
            // Move origin
            g.TranslateTransform(this.Width * .5f, this.Height * .5f);

            // Draw circle
            using (Pen p = new Pen(Color.Black, 2 * scale))
            {
                if (tm.Enabled)
                {
                    // Drawn at circlesize plus the figure radius, where a figure's outer edge sits
                    // when its centre reaches the loss line.
                    float cs = (circlesize + playerradius) * scale;
                    p.Color = winning ? pcolor : ocolor;
                    g.DrawEllipse(p,
                        -cs, -cs, cs * 2, cs * 2);
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    g.DrawEllipse(p,
                        -innercircle * scale, -innercircle * scale, innercircle * 2 * scale, innercircle * 2 * scale);
                }
                // Draw sumo figures
                g.DrawImage(pimage, player.Pos.X * scale - pimage.Width * .5f, player.Pos.Y * scale - pimage.Height * .5f);
                // The opponent stays hidden while peaceTime counts down.
                if (peaceTime == 0)
                    g.DrawImage(oimage, opponent.Pos.X * scale - oimage.Width * .5f, opponent.Pos.Y * scale - oimage.Height * .5f);

                // Draw result message
                if (gameresult != 0 && tm.Enabled)
                    using (SolidBrush sb = new SolidBrush(Color.Black))
                    using (StringFormat sft = new StringFormat())
                    {
                        // Scaling by scale lets the message grow with the panel; it is centred in
                        // a 1000-unit box around the origin.
                        g.ScaleTransform(scale, scale);
                        sft.Alignment = StringAlignment.Center;
                        sft.LineAlignment = StringAlignment.Center;

                        string message = "";
                        // Recomputes the same score formula as the tick, using the ring size at
                        // the moment of drawing.
                        if (winning) message = "Score\n" + ((int)(difficulty * (gamesize * 1.2f - circlesize)));
                        else message = "Try\nAgain!";
                        g.DrawString(message, Font, sb, new Rectangle(-500, -500, 1000, 1000), sft);
                    }
            }
        }
    }
}
