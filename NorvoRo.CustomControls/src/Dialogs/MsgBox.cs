/*
 * Shows a modal message dialog whose bottom bar has up to three 100-pixel-wide slots: an icon
 * picture, an OK button and a Cancel button. An instructions label can also be laid over the left
 * side of that bar. Each ShowDialog overload copies the caller's text into the controls through
 * the wrapper properties and sets which bottom controls are enabled. It then calls
 * FixedAlignBottomBits, which places them from those Enabled flags alone, and blocks in
 * Form.ShowDialog. The wrapper properties keep no state of their own, because every value lives in
 * the controls built by InitializeComponent. As a result, title, message and flags set on one call
 * stay on the instance until a later call overwrites them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using NorvoRo.CustomControls.Properties;

namespace NorvoRo.Dialogs
{
    public partial class MsgBox : Form
    {
        // Y value of bottom bar
        public const int yBar = 321;

        // predefined offsets of various combinations of components
        private static Point One1 = new Point(340, yBar);
        /// <summary>
        /// Pixel positions for 100-wide controls on the bottom bar, picked by FixedAlignBottomBits
        /// from how many controls are in use. Two1/Two2 equal what _DynamicAlignBottomBits gives
        /// for two controls on a 750-wide form (250-50=200, 500-50=450).
        /// </summary>
        private static Point Two1 = new Point(200, yBar), Two2 = new Point(450, yBar);
        /// <summary>
        /// With all three slots in use, the icon, OK and Cancel sit at x 112, 340 and 550. OK's 340
        /// matches One1, so OK keeps the same x whether it is alone or flanked by both.
        /// </summary>
        private static Point Three1 = new Point(112, yBar), Three2 = new Point(340, yBar), Three3 = new Point(550, yBar);

        public MsgBox()
        {
            InitializeComponent();
        }

        private void MsgBox_Load(object sender, EventArgs e)
        {
        }

        private void MsgBox_Shown(object sender, EventArgs e)
        {
            // Keyboard focus starts on OK each time the dialog appears. Focus only takes effect on
            // a visible control, which is why this runs on Shown and not on Load.
            btOK.Focus();
        }

        /// <summary>
        /// Both ShowDialog overloads load this same resource image into the picture box, whatever
        /// the message is.
        /// </summary>
        private Bitmap GetWarningImage()
        {
            return Resource.Warning3D;
        }

        /// <summary>
        /// Returns the DialogResult set by the pressed button. Escape reaches Cancel through
        /// CancelButton, and closing from the title bar gives Cancel, as Form.ShowDialog does.
        /// </summary>
        public DialogResult ShowDialog(IWin32Window owner,
                               String strForMessage, String strForTitle,
                               String strForInstructions,
                               String TextForOkButton, String TextForCancelButton,
                               bool ShowCancel, bool ShowInstructions,
                               bool ShowIcon)
        {
            // stash button text so they do not get permanently changed by this method.
            string save_ok_txt = strTextOKButton;
            string save_cancel_txt = strTextCancelButton;

            pbIcon.BackgroundImageLayout = ImageLayout.Stretch;
            pbIcon.BackgroundImage = GetWarningImage();
            // this.ShowIcon is the form's title-bar icon flag; the ShowIcon parameter is a
            // different value and only drives the picture box below.
            this.ShowIcon = true;
            this.Text = strForTitle;
            this.strMessage = strForMessage;
            this.strInstructions = strForInstructions;
            this.strTextOKButton = TextForOkButton;
            this.strTextCancelButton = TextForCancelButton;

            this.useCancel = ShowCancel;
            this.useInstructions = ShowInstructions;

            // The icon slot is reserved (Enabled) when either the icon or the instructions are
            // requested, but only ShowIcon makes the picture visible. The instructions label spans
            // x 3 to 334. Without the reserved slot, OK shown with Cancel would land at x 200,
            // inside that span; with the slot reserved, OK lands at 340 or 450.
            pbIcon.Visible = ShowIcon;
            pbIcon.Enabled = ShowInstructions | ShowIcon;

            // Must run after the Enabled flags above are set, because it picks positions from them
            // and nothing else.
            FixedAlignBottomBits();

            // Blocks until the dialog closes, so the button texts are put back only after the user
            // has answered.
            DialogResult rslt = ShowDialog(owner);

            // restore stashed button texts;
            strTextOKButton = save_ok_txt;
            strTextCancelButton = save_cancel_txt;

            return rslt;
        }

        // Used as a short-hand for simple messages
        public DialogResult ShowDialog(IWin32Window owner, string strForMessage, String strForTitle, bool ShowCancel, bool ShowIcon=false)
        {
            // Short form: button texts stay as earlier calls or property sets left them, and the
            // instructions label is emptied and hidden so text from a full call cannot show. Here
            // the icon slot follows ShowIcon alone.
            pbIcon.BackgroundImageLayout = ImageLayout.Stretch;
            pbIcon.BackgroundImage = GetWarningImage();
            this.ShowIcon = true;
            this.Text = strForTitle;
            this.strMessage = strForMessage;

            // Same effect as setting useCancel; FixedAlignBottomBits reads the Enabled flag set
            // here.
            btCancel.Visible = ShowCancel;
            btCancel.Enabled = ShowCancel;
            pbIcon.Visible = ShowIcon;
            pbIcon.Enabled = ShowIcon;

            FixedAlignBottomBits();
            lblInstructions.Text = "";
            useInstructions = false;
            return ShowDialog(owner);
        }

        /// <summary>
        /// Passes straight through to the message label, which starts as MiddleCenter.
        /// </summary>
        public ContentAlignment MessageAlignment
        {
            get
            {
                return this.lbMessage.TextAlign;
            }
            set
            {
                this.lbMessage.TextAlign = value;
            }
        }

        /// <summary>
        /// The label auto-sizes at a fixed width of 720 and up to 5000 tall inside the 300-high
        /// auto-scrolling panel. Long text therefore wraps and then scrolls instead of growing the
        /// form.
        /// </summary>
        public string strMessage
        {
            get
            {
                return this.lbMessage.Text;
            }
            set
            {
                this.lbMessage.Text = value;
            }
        }
        /// <summary>
        /// The getter reads only Enabled, the flag FixedAlignBottomBits uses, and the setter keeps
        /// Visible in step. The full ShowDialog overload sets the two flags separately.
        /// </summary>
        public bool useIcon
        {
            get
            {
                return this.pbIcon.Enabled;
            }
            set
            {
                this.pbIcon.Enabled = value;
                this.pbIcon.Visible = value;
            }
        }
        /// <summary>
        /// Reads Enabled, which FixedAlignBottomBits uses to choose a layout; setting it also shows
        /// or hides the button.
        /// </summary>
        public bool useCancel
        {
            get
            {
                return this.btCancel.Enabled;
            }
            set
            {
                this.btCancel.Enabled = value;
                this.btCancel.Visible = value;
            }
        }
        /// <summary>
        /// The label covers x 3 to 334, overlapping the icon's slot at x 112 or 200. When shown, it
        /// is raised to the top of the z-order and drawn over the picture box; when hidden, it goes
        /// to the back.
        /// </summary>
        public bool useInstructions
        {
            get
            {
                return this.lblInstructions.Visible;
            }
            set
            {
                this.lblInstructions.Visible = value;
                if (value)
                {
                    this.lblInstructions.BringToFront();
                }
                else
                {
                    this.lblInstructions.SendToBack();
                }

            }
        }
        public string strInstructions
        {
            get
            {
                return this.lblInstructions.Text;
            }
            set
            {
                this.lblInstructions.Text = value;
            }
        }

        /// <summary>
        /// The full ShowDialog overload reads this to save the current text before replacing it for
        /// one call.
        /// </summary>
        public string strTextOKButton
        {
            get
            {
                return this.btOK.Text;
            }
            set
            {
                this.btOK.Text = value;
            }
        }
        public string strTextCancelButton
        {
            get
            {
                return this.btCancel.Text;
            }
            set
            {
                this.btCancel.Text = value;
            }
        }

        // predefined offsets of various combinations of components
        private void FixedAlignBottomBits()
        {
            // These locals shadow the useCancel and useIcon properties but read the same Enabled
            // flags. The four branches cover every combination of the two flags, so exactly one
            // runs. Each preset keeps Y at yBar, and controls not in the chosen layout are not
            // moved.
            bool useCancel = this.btCancel.Enabled;
            bool useIcon = this.pbIcon.Enabled;

            if (!useIcon && !useCancel)
            {
                btOK.Location = One1;
            }
            else if (useIcon && !useCancel)
            {
                pbIcon.Location = Two1;
                btOK.Location = Two2;
            }
            else if (!useIcon && useCancel)
            {
                btOK.Location = Two1;
                btCancel.Location = Two2;
            }
            else if (useIcon && useCancel)
            {
                pbIcon.Location = Three1;
                btOK.Location = Three2;
                btCancel.Location = Three3;
            }
        }

        /// <summary>
        /// Places the enabled bottom controls at equal fractions of the form's outer Width: with n
        /// controls, the k-th mark is Width*k/(n+1), and each control is centred on its mark by
        /// subtracting half its width and flooring. Example: Width 750 with icon and Cancel gives
        /// marks 187.5, 375 and 562.5, so 100-wide controls land at x 137, 325 and 512. Each
        /// control keeps its current Y.
        /// </summary>
        private void _DynamicAlignBottomBits()
        {
            double dWidth = this.Width;

            bool useCancel = this.btCancel.Enabled;
            bool useIcon = this.pbIcon.Enabled;

            if (!useIcon && !useCancel)
            {
                // align btOK in the middle
                Control ctrlOK = this.btOK;

                double dControlWidth = ctrlOK.Width;
                int newX = (int)Math.Floor(dWidth / 2.0 - dControlWidth / 2.0);
                Point newLocation = new Point(newX, ctrlOK.Location.Y);
                ctrlOK.Location = newLocation;
            }
            else if (!useIcon && useCancel)
            {
                // center OK on left
                Control ctrlOK = this.btOK;
                Control ctrlCancel = this.btCancel;

                double dControlWidth = ctrlOK.Width;
                int newX = (int)Math.Floor(dWidth / 3.0 - dControlWidth / 2.0);
                Point newLocationOK = new Point(newX, ctrlOK.Location.Y);

                dControlWidth = ctrlCancel.Width;
                newX = (int)Math.Floor(dWidth / 3.0 * 2.0 - dControlWidth / 2.0);
                Point newLocationCancel = new Point(newX, ctrlCancel.Location.Y);

                ctrlOK.Location = newLocationOK;
                ctrlCancel.Location = newLocationCancel;
            }
            else if (useIcon && !useCancel)
            {
                Control ctrlIcon = this.pbIcon;
                Control ctrlOK = this.btOK;

                double dControlWidth = ctrlIcon.Width;
                int newX = (int)Math.Floor(dWidth / 3.0 - dControlWidth / 2.0);
                Point newLocationIcon = new Point(newX, ctrlIcon.Location.Y);

                dControlWidth = ctrlOK.Width;
                newX = (int)Math.Floor(dWidth / 3.0 * 2.0 - dControlWidth / 2.0);
                Point newLocationOK = new Point(newX, ctrlOK.Location.Y);

                ctrlIcon.Location = newLocationIcon;
                ctrlOK.Location = newLocationOK;
            }
            else if (useIcon && useCancel)
            {
                Control ctrlIcon = this.pbIcon;
                Control ctrlOK = this.btOK;
                Control ctrlCancel = this.btCancel;

                double dControlWidth = ctrlIcon.Width;
                int newX = (int)Math.Floor(dWidth / 4.0 - dControlWidth / 2.0);
                Point newLocationIcon = new Point(newX, ctrlIcon.Location.Y);

                dControlWidth = ctrlOK.Width;
                newX = (int)Math.Floor(dWidth / 4.0 * 2.0 - dControlWidth / 2.0);
                Point newLocationOK = new Point(newX, ctrlOK.Location.Y);

                dControlWidth = ctrlCancel.Width;
                newX = (int)Math.Floor(dWidth / 4.0 * 3.0 - dControlWidth / 2.0);
                Point newLocationCancel = new Point(newX, ctrlCancel.Location.Y);

                ctrlIcon.Location = newLocationIcon;
                ctrlOK.Location = newLocationOK;
                ctrlCancel.Location = newLocationCancel;
            }
        }

        /// <summary>
        /// Setting DialogResult on a modal form closes it and makes ShowDialog return this value.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            // btCancel already carries DialogResult.Cancel from InitializeComponent; this sets the
            // same value on the form.
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }
    }
}
