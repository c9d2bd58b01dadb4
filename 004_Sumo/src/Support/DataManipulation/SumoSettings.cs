/*
 * Process-wide GUI settings and shared drawing resources, held in static fields of nested static
 * classes. GUISettings keeps mutable options; its VariableIdentifier setter raises
 * VariableIdentifierChanged only on a real change, and ScaleToDPI rewrites four pen widths from
 * Constants.DPI.DPIScale. The colour classes create Pens, Brushes and DataGridViewCellStyle
 * objects once, in field initializers or static constructors, and give every caller the same
 * instances. Changing a property on one, as ScaleToDPI does, changes it for every user, and
 * disposing one breaks them all. Static field initializers run top to bottom, and the derived
 * colours depend on that order.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Sumo.Support.Conversion;

namespace Sumo.Support.DataManipulation
{
    //---------------------------------------------------------------
    static class SumoSettings
    {
        public static class GUISettings
        {
            public static ZoomType ZoomType = ZoomType.MousePosition;
            public static float ZoomStep = 0.01f;
            /// <summary>
            /// Evaluated in float as about 0.0833; the f suffixes matter, since integer 1 / 12
            /// would give 0.
            /// </summary>
            public static float MouseWheelMultiplier = 1f / 12f;
            public static float SankeyPipeMaxWidth = 20f;
            //---------
            private static VarIdentifier_e _variableIdentifier = VarIdentifier_e.Name;
            public static VarIdentifier_e VariableIdentifier
            {
                get { return _variableIdentifier; }
                // Assigning the current value does nothing and raises no notification. The field
                // is written before Invoke, so handlers that read VariableIdentifier see the new
                // value.
                set
                {
                    if (_variableIdentifier != value) {
                        _variableIdentifier = value;
                        // Passes null for both arguments, so handlers cannot rely on a sender or
                        // an argument object.
                        VariableIdentifierChanged.Invoke(null, null);
                    }
                }
            }
            //-----
            public static bool PullExamples = false;
            public static DPIHandler DPIHandler = null;
            /// <summary>
            /// Created by a static field initializer, so it exists before the setter above can
            /// first run.
            /// </summary>
            public static Event VariableIdentifierChanged = new Event(true);
            public static bool DebugBreakpoint = false;

            /// <summary>
            /// At DPIScale 1.5 the two equation connector pens become 4.5 wide and the two button
            /// pens 3. At 1.0 the connector pens keep their constructed width 3, while the button
            /// pens go from 1 to 2. No other pen is rescaled here, and the widths do not follow
            /// later DPIScale changes unless this is called again.
            /// </summary>
            public static void ScaleToDPI()
            {
                // Accessing EquationColors runs its static constructor first, so the constructor's
                // 3.0 cannot overwrite the width set here.
                EquationColors.Pen_Connector.Width = Constants.DPI.DPIScale * 3;
                EquationColors.Pen_ConnectorMarkable.Width = Constants.DPI.DPIScale * 3;
                ButtonColors.Pen_Normal.Width = Constants.DPI.DPIScale * 2;
                ButtonColors.Pen_Pressed.Width = Constants.DPI.DPIScale * 2;
            }
        }

        public enum VarIdentifier_e
        {
            Name,
            Symbol
        }

        public static class CommonColors
        {
            public static readonly Color Col_Back = Color.White;
            public static readonly Color Col_Black = Color.Black;
            public static readonly Color Col_Hover = Color.LightBlue;
            public static readonly Color Col_Error = Color.Red;
            public static readonly Color Col_GrayTextbox = Color.Gray;
            public static readonly Color Col_Transparent = Color.Transparent;

            /// <summary>
            /// Built from Col_Black declared above. Static initializers run top to bottom, so
            /// moving this line above Col_Black would build the pen from an empty Color.
            /// </summary>
            public static readonly Pen Pen_Black = new Pen(Col_Black);

            public static readonly SolidBrush Br_Back = new SolidBrush(Col_Back);
            public static readonly SolidBrush Br_Black = new SolidBrush(Col_Black);
            /// <summary>
            /// A separate black brush from Br_Black, so setting its Color leaves Br_Black
            /// unchanged.
            /// </summary>
            public static readonly SolidBrush Common_Brush = new SolidBrush(Color.Black);
        }

        public static class ModelOptionColors
        {
            public static readonly Color Col_Normal = Color.Black;
            public static readonly Color Col_Inactive = Color.Gray;
            public static readonly Color Col_Selected = Color.Blue;
        }
        public static class DrawingBoardColors
        {
            public static readonly SolidBrush Br_PipeBitmapZeroed = new SolidBrush(Color.Black);
            public static readonly SolidBrush Br_IncodeName = new SolidBrush(Color.Navy);
            public static readonly SolidBrush Br_GUIName = new SolidBrush(Color.Black);
            /// <summary>
            /// An alpha of 16 out of 255 makes this black about 6% opaque.
            /// </summary>
            public static readonly SolidBrush Br_Demo = new SolidBrush(Color.FromArgb(16, Color.Black));

            public static readonly Pen ResizablePen_NotWorking = new Pen(Color.Red, 3);
            public static readonly Pen ResizablePen_Search = new Pen(Color.Red, 5);
            public static readonly Pen Pen_Selection = new Pen(Color.Red);
        }

        public static class ButtonColors
        {
            public static readonly Color Col_Normal = Color.White.ColorBetween(Color.LightBlue, 80);
            public static readonly Color Col_Pressed = Color.LightBlue.ColorBetween(Color.Black, 20);
            public static readonly Color Col_PressedLeft = Color.White.ColorBetween(Color.LightBlue, 150);
            public static readonly Color Col_Hover = Color.LightBlue;

            /// <summary>
            /// These brushes read the Col_ fields above, which must stay declared first for the
            /// same initialization-order reason as in CommonColors.
            /// </summary>
            public static readonly SolidBrush Br_Normal = new SolidBrush(Col_Normal);
            public static readonly SolidBrush Br_Pressed = new SolidBrush(Col_Pressed);
            public static readonly SolidBrush Br_PressedLeft = new SolidBrush(Col_PressedLeft);
            public static readonly SolidBrush Br_Hover = new SolidBrush(Col_Hover);

            /// <summary>
            /// Width 1 until GUISettings.ScaleToDPI sets it to twice DPIScale, as with Pen_Pressed.
            /// </summary>
            public static readonly Pen Pen_Normal = new Pen(Color.White);
            public static readonly Pen Pen_Pressed = new Pen(Color.Gray);
        }
        public static class CategoryViewerColors
        {
            public static readonly Pen Pen_ClosedCategory = new Pen(Color.FromArgb(153, 153, 153));
            public static readonly SolidBrush Br_SelectedBack = new SolidBrush(Color.LightBlue);
            public static readonly SolidBrush Br_MultipleSelectedBack = new SolidBrush(Color.LightGray);
        }
        public static class EquationColors
        {
            /// <summary>
            /// Assigned only in the static constructor below, as static readonly fields allow; the
            /// references are fixed, but the pens stay mutable, as ScaleToDPI shows.
            /// </summary>
            public static readonly Pen Pen_DropZone;
            public static readonly Pen Pen_InactiveDropZone;
            public static readonly Pen Pen_Division;
            public static readonly Pen Pen_Connector;
            public static readonly Pen Pen_ConnectorMarkable;

            public static readonly SolidBrush Br_DropZoneText;
            public static readonly SolidBrush Br_InactiveDropZoneText;

            static EquationColors()
            {
                Pen_DropZone = new Pen(Color.Red);
                Pen_InactiveDropZone = new Pen(Color.Gray);
                Pen_Division = new Pen(Color.Black, 3.0f);
                Pen_Connector = new Pen(Color.Black, 3.0f);
                Pen_ConnectorMarkable = new Pen(Color.Blue, 3.0f);

                Br_DropZoneText = new SolidBrush(Color.Black);
                Br_InactiveDropZoneText = new SolidBrush(Color.Gray);

                // DashPattern lengths are multiples of the pen width: {5, 5} on these 1-wide pens
                // draws dashes and gaps of 5 units each.
                Pen_DropZone.DashStyle = DashStyle.Dash;
                Pen_DropZone.DashPattern = new float[] { 5.0f, 5.0f };

                Pen_InactiveDropZone.DashStyle = DashStyle.Dash;
                Pen_InactiveDropZone.DashPattern = new float[] { 5.0f, 5.0f };

                // Round caps on both ends; the connector pens keep the default caps.
                Pen_Division.StartCap = LineCap.Round;
                Pen_Division.EndCap = LineCap.Round;

                // {4, 2} scales with the width. At the constructed width 3 it gives dashes of 12
                // and gaps of 6, and after ScaleToDPI at 1.5 (width 4.5) dashes of 18 and gaps of
                // 9. Pen_ConnectorMarkable gets no pattern and draws solid.
                Pen_Connector.DashStyle = DashStyle.Dash;
                Pen_Connector.DashPattern = new float[] { 4, 2 };
            }
        }
        public static class PanelColors
        {
            public static readonly SolidBrush Br_ITCPageDisabled = new SolidBrush(Color.Gray);
            public static readonly SolidBrush Br_ArrowClick = new SolidBrush(Color.Blue);
            public static readonly Pen Pen_DragPen = new Pen(Color.Black, 3);
        }
        public static class MainTCColors
        {
            public static readonly Color TitleBackTop = Color.White;
            public static readonly Color TitleBackBottom = Color.LightGray;
            public static readonly Color ButtonBackTop = Color.White;
            public static readonly Color ButtonBackBottom = Color.LightBlue;
            public static readonly Color SelectedButtonBackTop = Color.LightBlue;
            public static readonly Color SelectedButtonBackBottom = Color.Blue;
            public static readonly Color SelectedButtonBorder = Color.DarkBlue;
            public static readonly Color SelectedButtonText = Color.White;
            /// <summary>
            /// 0xd3 and 0xbe are 211 and 190, so the disabled gradient runs from a lighter gray at
            /// the top to a darker one at the bottom.
            /// </summary>
            public static readonly Color DisabledButtonBackTop = Color.FromArgb(0xd3, 0xd3, 0xd3);
            public static readonly Color DisabledButtonBackBottom = Color.FromArgb(0xbe, 0xbe, 0xbe);
            public static readonly Color DisabledButtonBorder = Color.Gray;
            public static readonly Color DisabledButtonText = Color.Gray;
            public static readonly Color BlinkingButtonBackTop = Color.Orange;
            public static readonly Color BlinkingButtonBackBottom = Color.DarkOrange;
            public static readonly Color BlinkingButtonBorder = Color.Gray;
            public static readonly Color BlinkingButtonText = Color.Gray;
            public static readonly Color ButtonBorder = Color.Gray;
            public static readonly Color ButtonText = Color.Gray;
            /// <summary>
            /// The three hovered colours read fields declared above in this class, so they must
            /// stay below them; HoveredButtonText is the same Gray as ButtonText.
            /// </summary>
            public static readonly Color HoveredButtonBackBottom = ButtonBackBottom.ColorBetween(SelectedButtonBackBottom, 40);
            public static readonly Color HoveredButtonBackTop = ButtonBackTop.ColorBetween(SelectedButtonBackTop, 40);
            public static readonly Color HoveredButtonBorder = ButtonBorder.ColorBetween(SelectedButtonBorder, 40);
            public static readonly Color HoveredButtonText = ButtonText;
            public static readonly Color BackColorTop = Color.LightBlue;
            public static readonly Color BackColorBottom = Color.White;
        }

        public static class ScrollbarColors
        {
            public static readonly SolidBrush Br_Thumb;
            public static readonly Pen Pen_Arrow;
            public static readonly Color Col_Back;

            static ScrollbarColors()
            {
                // 0xcd is 205, a light gray; Col_Back at 0xf0 (240) is lighter still.
                Br_Thumb = new SolidBrush(Color.FromArgb(0xcd, 0xcd, 0xcd));

                Pen_Arrow = new Pen(Color.FromArgb(0x60, 0x60, 0x60), 3);
                // Only the start of the arrow line gets a square cap, which extends the line by
                // half the width (1.5 at width 3); the end keeps the default flat cap.
                Pen_Arrow.StartCap = LineCap.Square;

                Col_Back = Color.FromArgb(0xf0, 0xf0, 0xf0);
            }
        }
        public static class TableColors
        {
            /// <summary>
            /// The selection colours equal the normal ones, so disabled cells show no visible
            /// highlight when selected.
            /// </summary>
            public static readonly DataGridViewCellStyle Style_Disabled = new DataGridViewCellStyle() {
                BackColor = Color.FromArgb(0xf0, 0xf0, 0xf0),
                SelectionBackColor = Color.FromArgb(0xf0, 0xf0, 0xf0),
                ForeColor = Color.Black,
                SelectionForeColor = Color.Black,
            };
            /// <summary>
            /// Same values as MessagePaneColors.Style_Warning, but a separate instance.
            /// </summary>
            public static readonly DataGridViewCellStyle Style_Controlled = new DataGridViewCellStyle() {
                BackColor = Color.FromArgb(0xff, 0xff, 0xc0),
                SelectionBackColor = Color.FromArgb(0xff, 0xff, 0x80),
                ForeColor = Color.Black,
                SelectionForeColor = Color.Black,
            };
            public static readonly DataGridViewCellStyle Style_Normal = new DataGridViewCellStyle() {
                BackColor = Color.FromArgb(0xff, 0xff, 0xff),
                SelectionBackColor = Color.LightBlue,
                ForeColor = Color.Black,
                SelectionForeColor = Color.Black,
            };
        }

        public static class MessagePaneColors
        {
            /// <summary>
            /// In each style the selection colour lowers the channels that are not full from 0xc0
            /// to 0x80 (192 to 128), a stronger shade of the same hue.
            /// </summary>
            public static readonly DataGridViewCellStyle Style_Info = new DataGridViewCellStyle() {
                BackColor = Color.FromArgb(0xc0, 0xc0, 0xff),
                SelectionBackColor = Color.FromArgb(0x80, 0x80, 0xff),
                ForeColor = Color.Black,
                SelectionForeColor = Color.Black,
            };
            public static readonly DataGridViewCellStyle Style_Fix = new DataGridViewCellStyle() {
                BackColor = Color.FromArgb(0xc0, 0xff, 0xc0),
                SelectionBackColor = Color.FromArgb(0x80, 0xff, 0x80),
                ForeColor = Color.Black,
                SelectionForeColor = Color.Black,
            };
            public static readonly DataGridViewCellStyle Style_Error = new DataGridViewCellStyle() {
                BackColor = Color.FromArgb(0xff, 0xc0, 0xc0),
                SelectionBackColor = Color.FromArgb(0xff, 0x80, 0x80),
                ForeColor = Color.Black,
                SelectionForeColor = Color.Black,
            };
            public static readonly DataGridViewCellStyle Style_Warning = new DataGridViewCellStyle() {
                BackColor = Color.FromArgb(0xff, 0xff, 0xc0),
                SelectionBackColor = Color.FromArgb(0xff, 0xff, 0x80),
                ForeColor = Color.Black,
                SelectionForeColor = Color.Black,
            };
            /// <summary>
            /// Same values as Style_Fix in a separate object, so changing one leaves the other
            /// unchanged.
            /// </summary>
            public static readonly DataGridViewCellStyle Style_Main = new DataGridViewCellStyle() {
                BackColor = Color.FromArgb(0xc0, 0xff, 0xc0),
                SelectionBackColor = Color.FromArgb(0x80, 0xff, 0x80),
                ForeColor = Color.Black,
                SelectionForeColor = Color.Black,
            };
        }
        public static class WorkingTableSettings
        {
            /// <summary>
            /// Plain mutable flags with no change notification, unlike
            /// GUISettings.VariableIdentifier.
            /// </summary>
            public static bool PipeLabelVisible = true;
            public static bool UnitLabelVisible = true;
            public static bool ShowPipeNames = false;
            public static bool ShowProcUnitNames = true;
            public static bool ShowConnCircles = false;
            public static bool UseEMFImages = false;
        }
    }
}
