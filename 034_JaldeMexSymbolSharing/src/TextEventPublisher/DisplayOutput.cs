/*
 * A window that shows text messages in a scrolling list, with public header labels for callers to
 * fill. AddToDisplay may be called from any thread, because PAddToDisplay marshals the add onto
 * the UI thread. The static _DisplayForm holds the most recently constructed window and is cleared
 * in OnClosed. Closing is refused unless _CanClose is true.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace JaldeMex.SymbolSharing.TextEventPublisher
{
    public class DisplayOutput : Form
    {
        private delegate void DisplayMessage(string Message);
        /// <summary>
        /// Must be set true before Close, otherwise OnClosing cancels the close and the window
        /// stays open.
        /// </summary>
        internal bool _CanClose;
        private static DisplayOutput _DisplayForm;

        private IContainer components;
        private ListBox UIMessageList;
        private Panel panel1;
        private Button UIClear;
        private Button UITop;
        public Label UILInkSourceStatus;
        public Label UILinkName;
        private Panel panel2;
        public Label UIManufacturer;
        private ToolTip UIButtonToolTip;


        public DisplayOutput()
        {
            _DisplayForm = this;
            this.InitializeComponent();
            this.UIButtonToolTip.SetToolTip(this.UIClear, "Clear the list of displayed events");
            // InitializeComponent has just set TopMost to true, so the first tooltip is the one
            // shown at start.
            if (this.TopMost) {
                this.UIButtonToolTip.SetToolTip(this.UITop, "Make the Window hiddable");
            }
            else {
                this.UIButtonToolTip.SetToolTip(this.UITop, "Keep the Window displayed over other windows");
            }
        }


        public void AddToDisplay(String Message)
        {
            this.PAddToDisplay(Message);
        }


        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Disposes whichever window the static field holds and clears it, so a later
            // constructor call can register again.
            _DisplayForm.Dispose();
            _DisplayForm = null;
        }


        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Overwrites any Cancel value that Closing handlers set during base.OnClosing.
            e.Cancel = !this._CanClose;
        }


        private void PAddToDisplay(String Message)
        {
            if (this.InvokeRequired) {
                var d = new DisplayMessage(PAddToDisplay);
                // Invoke blocks the caller until the UI thread runs this same method, where
                // InvokeRequired is false.
                this.Invoke(d, new object[] { Message });
            }
            else {
                this.UIMessageList.Items.Add(Message);
                // With a client height of 487 and an item height of 13, 37 rows fit. At 50 items
                // TopIndex is 50-37+1=14, which keeps the newest item in view. Max holds it at 0
                // while the list is shorter.
                var count = this.UIMessageList.ClientSize.Height / this.UIMessageList.ItemHeight;
                this.UIMessageList.TopIndex = Math.Max(this.UIMessageList.Items.Count - count + 1, 0);
                Application.DoEvents();    // To publish the messages as they come
            }
        }


        //
        // Empty the list of messages
        //
        private void UIClear_Click(object sender, EventArgs e)
        {
            this.UIMessageList.Items.Clear();
        }


        //
        // Toggle the Keep On Top window mode
        //
        private void UITop_Click(object sender, EventArgs e)
        {
            this.TopMost = !this.TopMost;
            if (this.TopMost) {
                // The ButtonFace color marks the pinned state and ButtonShadow marks the unpinned
                // state.
                this.UITop.BackColor = System.Drawing.SystemColors.ButtonFace;
                this.UIButtonToolTip.SetToolTip(this.UITop, "Make the Window hiddable");
            }
            else {
                this.UIButtonToolTip.SetToolTip(this.UITop, "Keep the Window displayed over other windows");
                this.UITop.BackColor = System.Drawing.SystemColors.ButtonShadow;
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DisplayOutput));
            this.UIMessageList = new System.Windows.Forms.ListBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.UIManufacturer = new System.Windows.Forms.Label();
            this.UILinkName = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.UITop = new System.Windows.Forms.Button();
            this.UIClear = new System.Windows.Forms.Button();
            this.UILInkSourceStatus = new System.Windows.Forms.Label();
            this.UIButtonToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // UIMessageList
            // 
            this.UIMessageList.BackColor = System.Drawing.Color.Black;
            this.UIMessageList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UIMessageList.ForeColor = System.Drawing.Color.Chartreuse;
            this.UIMessageList.FormattingEnabled = true;
            this.UIMessageList.Location = new System.Drawing.Point(0, 72);
            this.UIMessageList.Name = "UIMessageList";
            this.UIMessageList.ScrollAlwaysVisible = true;
            this.UIMessageList.Size = new System.Drawing.Size(387, 487);
            this.UIMessageList.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.UIManufacturer);
            this.panel1.Controls.Add(this.UILinkName);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.UILInkSourceStatus);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(387, 72);
            this.panel1.TabIndex = 1;
            // 
            // UIManufacturer
            // 
            this.UIManufacturer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.UIManufacturer.ForeColor = System.Drawing.Color.LightSeaGreen;
            this.UIManufacturer.Location = new System.Drawing.Point(0, 19);
            this.UIManufacturer.Name = "UIManufacturer";
            this.UIManufacturer.Size = new System.Drawing.Size(335, 15);
            this.UIManufacturer.TabIndex = 5;
            this.UIManufacturer.Text = "UIManufacturer";
            // 
            // UILinkName
            // 
            this.UILinkName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.UILinkName.AutoEllipsis = true;
            this.UILinkName.ForeColor = System.Drawing.Color.LightSeaGreen;
            this.UILinkName.Location = new System.Drawing.Point(0, 0);
            this.UILinkName.Name = "UILinkName";
            this.UILinkName.Size = new System.Drawing.Size(335, 18);
            this.UILinkName.TabIndex = 4;
            this.UILinkName.Text = "UILinkName";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.UITop);
            this.panel2.Controls.Add(this.UIClear);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(341, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(46, 72);
            this.panel2.TabIndex = 3;
            // 
            // UITop
            // 
            this.UITop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UITop.ForeColor = System.Drawing.Color.LightSeaGreen;
            this.UITop.Location = new System.Drawing.Point(0, 32);
            this.UITop.Name = "UITop";
            this.UITop.Size = new System.Drawing.Size(46, 40);
            this.UITop.TabIndex = 1;
            this.UITop.Text = "Top";
            this.UITop.UseVisualStyleBackColor = true;
            this.UITop.Click += new System.EventHandler(this.UITop_Click);
            // 
            // UIClear
            // 
            this.UIClear.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.UIClear.Dock = System.Windows.Forms.DockStyle.Top;
            this.UIClear.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UIClear.ForeColor = System.Drawing.Color.LightSeaGreen;
            this.UIClear.Location = new System.Drawing.Point(0, 0);
            this.UIClear.Name = "UIClear";
            this.UIClear.Size = new System.Drawing.Size(46, 32);
            this.UIClear.TabIndex = 0;
            this.UIClear.Text = "Clear";
            this.UIClear.UseVisualStyleBackColor = false;
            this.UIClear.Click += new System.EventHandler(this.UIClear_Click);
            // 
            // UILInkSourceStatus
            // 
            this.UILInkSourceStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.UILInkSourceStatus.ForeColor = System.Drawing.Color.LightSeaGreen;
            this.UILInkSourceStatus.Location = new System.Drawing.Point(3, 51);
            this.UILInkSourceStatus.Name = "UILInkSourceStatus";
            this.UILInkSourceStatus.Size = new System.Drawing.Size(332, 15);
            this.UILInkSourceStatus.TabIndex = 2;
            this.UILInkSourceStatus.Text = "Status";
            // 
            // DisplayOutput
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(387, 559);
            this.Controls.Add(this.UIMessageList);
            this.Controls.Add(this.panel1);
            this.ForeColor = System.Drawing.Color.White;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DisplayOutput";
            this.Text = "Dynamic Text Event Publishing";
            this.TopMost = true;
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
