using System.Drawing;
using System.Windows.Forms;

namespace ITF_8300RXTool
{
    partial class FRM_Connect
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.RDB_232C = new RadioButton();
            this.CMB_Port = new ComboBox();
            this.RDB_UDP = new RadioButton();
            this.RDB_TCPIP = new RadioButton();
            this.CMB_TcpType = new ComboBox();
            this.label1 = new Label();
            this.TXT_IPAdress = new TextBox();
            this.label2 = new Label();
            this.TXT_SendPort = new TextBox();
            this.label3 = new Label();
            this.TXT_RecivePort = new TextBox();
            this.BTN_OK = new Button();
            this.BTN_Cancel = new Button();
            this.SuspendLayout();
            this.RDB_232C.AutoSize = true;
            this.RDB_232C.Location = new Point(12, 14);
            this.RDB_232C.Name = "RDB_232C";
            this.RDB_232C.Text = "RS-232C";
            this.CMB_Port.DropDownStyle = ComboBoxStyle.DropDownList;
            this.CMB_Port.Location = new Point(120, 12);
            this.CMB_Port.Name = "CMB_Port";
            this.CMB_Port.Size = new Size(250, 20);
            this.CMB_Port.SelectedIndexChanged += new System.EventHandler(this.CMB_Port_SelectedIndexChanged);
            this.RDB_UDP.AutoSize = true;
            this.RDB_UDP.Location = new Point(12, 44);
            this.RDB_UDP.Name = "RDB_UDP";
            this.RDB_UDP.Text = "UDP";
            this.RDB_TCPIP.AutoSize = true;
            this.RDB_TCPIP.Location = new Point(12, 74);
            this.RDB_TCPIP.Name = "RDB_TCPIP";
            this.RDB_TCPIP.Text = "TCP/IP";
            this.CMB_TcpType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.CMB_TcpType.Items.AddRange(new object[] {
            "TCP SERVER",
            "TCP CLIENT"});
            this.CMB_TcpType.Location = new Point(120, 72);
            this.CMB_TcpType.Name = "CMB_TcpType";
            this.CMB_TcpType.Size = new Size(150, 20);
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 109);
            this.label1.Name = "label1";
            this.label1.Text = "IPアドレス";
            this.TXT_IPAdress.Location = new Point(120, 106);
            this.TXT_IPAdress.Name = "TXT_IPAdress";
            this.TXT_IPAdress.Size = new Size(150, 19);
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 139);
            this.label2.Name = "label2";
            this.label2.Text = "送信ポート";
            this.TXT_SendPort.Location = new Point(120, 136);
            this.TXT_SendPort.Name = "TXT_SendPort";
            this.TXT_SendPort.Size = new Size(80, 19);
            this.label3.AutoSize = true;
            this.label3.Location = new Point(12, 169);
            this.label3.Name = "label3";
            this.label3.Text = "受信ポート";
            this.TXT_RecivePort.Location = new Point(120, 166);
            this.TXT_RecivePort.Name = "TXT_RecivePort";
            this.TXT_RecivePort.Size = new Size(80, 19);
            this.BTN_OK.DialogResult = DialogResult.OK;
            this.BTN_OK.Location = new Point(190, 205);
            this.BTN_OK.Name = "BTN_OK";
            this.BTN_OK.Size = new Size(85, 28);
            this.BTN_OK.Text = "OK";
            this.BTN_Cancel.DialogResult = DialogResult.Cancel;
            this.BTN_Cancel.Location = new Point(285, 205);
            this.BTN_Cancel.Name = "BTN_Cancel";
            this.BTN_Cancel.Size = new Size(85, 28);
            this.BTN_Cancel.Text = "キャンセル";
            this.AcceptButton = this.BTN_OK;
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.BTN_Cancel;
            this.ClientSize = new Size(384, 245);
            this.Controls.Add(this.RDB_232C);
            this.Controls.Add(this.CMB_Port);
            this.Controls.Add(this.RDB_UDP);
            this.Controls.Add(this.RDB_TCPIP);
            this.Controls.Add(this.CMB_TcpType);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.TXT_IPAdress);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.TXT_SendPort);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.TXT_RecivePort);
            this.Controls.Add(this.BTN_OK);
            this.Controls.Add(this.BTN_Cancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FRM_Connect";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "通信設定";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public RadioButton RDB_232C;
        public ComboBox CMB_Port;
        public RadioButton RDB_UDP;
        public RadioButton RDB_TCPIP;
        public ComboBox CMB_TcpType;
        private Label label1;
        public TextBox TXT_IPAdress;
        private Label label2;
        public TextBox TXT_SendPort;
        private Label label3;
        public TextBox TXT_RecivePort;
        private Button BTN_OK;
        private Button BTN_Cancel;
    }
}
