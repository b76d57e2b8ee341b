/*
 * A small Windows Forms tool that lets the user pick a serial port and send fixed text command
 * sequences to a device over it. The constructor fills the port list. Choosing an entry closes any
 * open port, points the shared SerialPort at the new name and opens it, and clicking the list
 * closes the port and refreshes the names. Both pattern buttons first await CHANGEPATTERN, which
 * sends a pattern-number command, then GW and an optional sysreset. They then send their own fixed
 * commands with half-second pauses and end with GW, and every write is skipped while no port is
 * open.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO.Ports;

namespace SDPat
{
    public class FRM : Form
    {
        /// <summary>
        /// One port object shared by all handlers; its settings stay 9600 baud, 8 data bits, no
        /// parity, one stop bit, and only PortName changes.
        /// </summary>
        private SerialPort SERIALPORT;
        private Label label1;
        private ComboBox portCBO;
        private Button spBTN;
        private Button dpBTN;
        private CheckBox rebootCHK;
        private System.ComponentModel.IContainer components = null;

        public FRM()
        {
            InitializeComponent();

            // Created on COM1 but not opened here; it opens only once the user selects a port in
            // the list.
            SERIALPORT = new SerialPort("COM1", 9600, Parity.None, 8, StopBits.One);
            portCBO.Items.Clear();
            foreach(string s in SerialPort.GetPortNames())
                portCBO.Items.Add(s);
        }

        private void portCBO_Click(object sender, EventArgs e)
        {
            // Remembers the open port's name before closing, so it can be reselected after the
            // list is rebuilt.
            string OPENED = SERIALPORT.IsOpen ? SERIALPORT.PortName : null;
            if (SERIALPORT.IsOpen)
                SERIALPORT.Close();
            portCBO.Items.Clear();
            foreach (string s in SerialPort.GetPortNames())
                portCBO.Items.Add(s);
            // When the name is still listed, reselecting it fires SelectedIndexChanged, which
            // reopens that port.
            portCBO.SelectedItem = OPENED;
        }

        private void portCBO_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Closing first is needed because SerialPort rejects a PortName change while open.
            if (SERIALPORT.IsOpen)
                SERIALPORT.Close();

            SERIALPORT.PortName = portCBO.SelectedItem.ToString();
            try
            {
                SERIALPORT.Open();
            }
            catch(Exception ex)
            {
                // After a failed open the port stays closed, so later button clicks send nothing.
                MessageBox.Show(ex.ToString());
            }
        }

        private async void spBTN_Click(object sender, EventArgs e)
        {
            // The awaited delays keep the form responsive between commands.
            await CHANGEPATTERN(2);
            if (SERIALPORT.IsOpen)
            {
                try
                {
                    SERIALPORT.Write("pSP16000\r");
                    await Task.Delay(500);
                    SERIALPORT.Write("GW\r");
                }
                catch (Exception EX)
                {
                    MessageBox.Show(EX.ToString());
                }
            }
            // Shown even when nothing was sent or a write failed.
            MessageBox.Show("Done!");
        }

        private async void dpBTN_Click(object sender, EventArgs e)
        {
            // Same flow as spBTN_Click, but with pattern 3 and two commands.
            await CHANGEPATTERN(3);
            if (SERIALPORT.IsOpen)
            {
                try
                {
                    SERIALPORT.Write("pSP14550\r");
                    await Task.Delay(500);
                    SERIALPORT.Write("pSP27050\r");
                    await Task.Delay(500);
                    SERIALPORT.Write("GW\r");
                }
                catch (Exception EX)
                {
                    MessageBox.Show(EX.ToString());
                }
            }
            MessageBox.Show("Done!");
        }

        private void FRM_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Releases the port when the form closes.
            if (SERIALPORT.IsOpen)
                SERIALPORT.Close();
        }

        private async Task CHANGEPATTERN(int PATTERN)
        {
            if (SERIALPORT.IsOpen)
            {
                try
                {
                    // For example, PATTERN 2 sends "pSN2\r".
                    SERIALPORT.Write("pSN" + PATTERN + "\r");
                    await Task.Delay(500);
                    SERIALPORT.Write("GW\r");
                    // When checked, sysreset follows GW with no delay between them.
                    if (rebootCHK.Checked)
                    {
                        SERIALPORT.Write("sysreset\r");    //reboot
                    }
                }
                catch (Exception EX)
                {
                    MessageBox.Show(EX.ToString());
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FRM));
            this.label1 = new System.Windows.Forms.Label();
            this.portCBO = new System.Windows.Forms.ComboBox();
            this.spBTN = new System.Windows.Forms.Button();
            this.dpBTN = new System.Windows.Forms.Button();
            this.rebootCHK = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(26, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Serial Port";
            // 
            // portCBO
            // 
            this.portCBO.FormattingEnabled = true;
            this.portCBO.Location = new System.Drawing.Point(87, 27);
            this.portCBO.Name = "portCBO";
            this.portCBO.Size = new System.Drawing.Size(79, 21);
            this.portCBO.TabIndex = 1;
            this.portCBO.SelectedIndexChanged += new System.EventHandler(this.portCBO_SelectedIndexChanged);
            this.portCBO.Click += new System.EventHandler(this.portCBO_Click);
            // 
            // spBTN
            // 
            this.spBTN.Location = new System.Drawing.Point(32, 80);
            this.spBTN.Name = "spBTN";
            this.spBTN.Size = new System.Drawing.Size(137, 34);
            this.spBTN.TabIndex = 2;
            this.spBTN.Text = "Single Pattern";
            this.spBTN.UseVisualStyleBackColor = true;
            this.spBTN.Click += new System.EventHandler(this.spBTN_Click);
            // 
            // dpBTN
            // 
            this.dpBTN.Location = new System.Drawing.Point(32, 120);
            this.dpBTN.Name = "dpBTN";
            this.dpBTN.Size = new System.Drawing.Size(137, 34);
            this.dpBTN.TabIndex = 3;
            this.dpBTN.Text = "Double Pattern";
            this.dpBTN.UseVisualStyleBackColor = true;
            this.dpBTN.Click += new System.EventHandler(this.dpBTN_Click);
            // 
            // rebootCHK
            // 
            this.rebootCHK.AutoSize = true;
            this.rebootCHK.Location = new System.Drawing.Point(52, 168);
            this.rebootCHK.Name = "rebootCHK";
            this.rebootCHK.Size = new System.Drawing.Size(99, 17);
            this.rebootCHK.TabIndex = 4;
            this.rebootCHK.Text = "Reboot the unit";
            this.rebootCHK.UseVisualStyleBackColor = true;
            // 
            // FRM
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(200, 214);
            this.Controls.Add(this.rebootCHK);
            this.Controls.Add(this.dpBTN);
            this.Controls.Add(this.spBTN);
            this.Controls.Add(this.portCBO);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FRM";
            this.Text = "PC";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FRM_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
