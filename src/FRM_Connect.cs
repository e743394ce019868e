/*
 * Keeps the connection dialog's chosen serial port. GetComDeviceNames lists the machine's serial
 * ports as "description (name)" strings, and choosing an entry in CMB_Port copies the text inside
 * its last pair of brackets into PortName, which stays "COM1" until such a choice parses.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;

namespace ITF_8300RXTool
{
    /// <summary>
    /// 通信設定画面
    /// </summary>
    public partial class FRM_Connect : Form
    {
        /// <summary>
        /// 選択されているCOMポート名
        /// </summary>
        public string PortName = "COM1";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FRM_Connect()
        {
            InitializeComponent();
        }

        /// <summary>
        /// このPCのシリアルポートを"説明 (ポート名)"の形で返す
        /// </summary>
        /// <param name="bUSBOnly">trueならUSBシリアルポートだけ</param>
        public string[] GetComDeviceNames(bool bUSBOnly)
        {
            List<string> lstDevice = new List<string>();

            foreach (string sPort in SerialPort.GetPortNames())
            {
                // A port counts as USB when its name contains USB or ACM, as /dev/ttyUSB0 or
                // /dev/ttyACM0 do; other names such as COM3 are listed only when bUSBOnly is
                // false.
                bool bUSB = sPort.Contains("USB") || sPort.Contains("ACM");
                if (bUSB || bUSBOnly == false)
                {
                    lstDevice.Add((bUSB ? "USB Serial Port" : "Communications Port") + " (" + sPort + ")");
                }
            }
            return lstDevice.ToArray();
        }

        /// <summary>
        /// 選んだCOMポートの括弧内をポート名にする
        /// </summary>
        private void CMB_Port_SelectedIndexChanged(object sender, EventArgs e)
        {
            string S = CMB_Port.Text;
            // LastIndexOf finds the last bracket pair. For "USB Serial Port (/dev/ttyUSB9)",
            // iStart is 16 and iEnd is 29, so Substring(17, 12) gives "/dev/ttyUSB9".
            int iStart = S.LastIndexOf("(");
            int iEnd = S.LastIndexOf(")");

            // Text with no bracket pair, or with ")" before "(", leaves PortName unchanged.
            if (iStart >= 0 && iEnd > iStart)
            {
                PortName = S.Substring(iStart + 1, iEnd - iStart - 1);
            }
        }
    }
}
