/*
 * Checks the round trip between FRM_Main's connection settings and the FRM_Connect dialog it keeps
 * in FM_Cnt. ShowDialog clicks 通信設定, runs a callback on the dialog once it is shown, then presses
 * OK. Each call therefore checks what the dialog was filled with and sets what the main window
 * reads back. The tests also cover the bracket parsing of CMB_Port and a port text that is not a
 * number.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using Xunit;

namespace ITF_8300RXTool.Tests
{
    /// <summary>
    /// 通信設定: the main window fills FM_Cnt, shows it, and reads it back on OK.
    /// </summary>
    public class ConnectTests
    {
        /// <summary>Clicks 通信設定; while FM_Cnt is shown, choose runs on it, then OK is pressed.</summary>
        static void ShowDialog(FRM_Main f, Action<FRM_Connect> choose)
        {
            FRM_Connect cnt = Ui.Get<FRM_Connect>(f, "FM_Cnt");
            EventHandler shown = (s, e) =>
            {
                choose(cnt);
                // The OK click is posted with BeginInvoke, so it runs from the dialog's modal
                // message loop after the Shown handler has returned.
                cnt.BeginInvoke((Action)(() => Ui.Get<Button>(cnt, "BTN_OK").PerformClick()));
            };
            cnt.Shown += shown;
            Ui.Click(Ui.Get<Button>(f, "BTN_Connect_Set"));
            // The handler is removed because the same FM_Cnt instance is shown again by every
            // later ShowDialog call.
            cnt.Shown -= shown;
        }

        [Fact]
        public void ChoiceComesBackWhenReopened()
        {
            using (FRM_Main f = Ui.NewMain())
            {
                ShowDialog(f, c =>
                {
                    c.RDB_UDP.Checked = true;
                    c.TXT_IPAdress.Text = "127.0.0.1";
                    c.TXT_SendPort.Text = "5001";
                    c.TXT_RecivePort.Text = "5002";
                });
                // UDP maps to nConnectType 1; TCP/IP maps to 3 with TCP CLIENT and to 2 with TCP
                // SERVER.
                Assert.Equal(1, Ui.Get<int>(f, "nConnectType"));

                ShowDialog(f, c =>
                {
                    Assert.True(c.RDB_UDP.Checked);
                    Assert.Equal("127.0.0.1", c.TXT_IPAdress.Text);
                    Assert.Equal("5001", c.TXT_SendPort.Text);
                    Assert.Equal("5002", c.TXT_RecivePort.Text);
                    // The reopened dialog lists one entry for each serial port the system reports.
                    Assert.Equal(SerialPort.GetPortNames().Length, c.CMB_Port.Items.Count);
                    c.RDB_TCPIP.Checked = true;
                    c.CMB_TcpType.SelectedIndex = 1;
                });
                Assert.Equal(3, Ui.Get<int>(f, "nConnectType"));

                ShowDialog(f, c =>
                {
                    Assert.True(c.RDB_TCPIP.Checked);
                    Assert.Equal("TCP CLIENT", c.CMB_TcpType.Text);
                    c.CMB_TcpType.SelectedIndex = 0;
                });
                Assert.Equal(2, Ui.Get<int>(f, "nConnectType"));
            }
        }

        [Fact]
        public void ChosenPortIsTheTextInBrackets()
        {
            FRM_Connect cnt = new FRM_Connect();
            cnt.CMB_Port.Items.Add("USB Serial Port (/dev/ttyUSB9)");
            cnt.CMB_Port.Items.Add("Communications Port (COM12)");

            // Setting SelectedIndex raises SelectedIndexChanged, which takes COM12 from inside the
            // brackets.
            cnt.CMB_Port.SelectedIndex = 1;

            Assert.Equal("COM12", cnt.PortName);
        }

        [Fact]
        public void PortTextNotNumberShowsError()
        {
            using (FRM_Main f = Ui.NewMain())
            {
                Ui.Call(f, "ConnectinInfoSetState");
                Ui.Get<FRM_Connect>(f, "FM_Cnt").TXT_SendPort.Text = "abc";

                var texts = Ui.Run(() => Ui.Call(f, "ConnectinInfoGetState"), 1);

                Assert.StartsWith("通信設定エラーです。", texts[0]);
                // The bad text shows the 通信設定エラー box and leaves nSendPort at its earlier 10001.
                Assert.Equal(10001, Ui.Get<int>(f, "nSendPort"));
            }
        }
    }
}
