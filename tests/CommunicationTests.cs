/*
 * Drives FRM_Main's 設定受信 and 設定送信 buttons against a Unit served on a background thread over
 * loopback UDP or TCP. The tests check the message boxes shown, the labels and controls filled
 * from the reply, and the bytes the Unit ends up holding. Each test takes free ports from
 * Ui.FreePort and points the tool at them through Connect. Ui.Run then pumps messages until the
 * expected number of boxes has been answered. After every exchange, whether it succeeds or fails,
 * the tests expect bConnected to be false.
 */
using System.Linq;
using System.Windows.Forms;
using StandInUnit;
using Xunit;

namespace ITF_8300RXTool.Tests
{
    /// <summary>
    /// 設定受信 and 設定送信 against the stand-in unit on loopback.
    /// </summary>
    public class CommunicationTests
    {
        /// <summary>Points the tool at the stand-in through the connection dialog's values.</summary>
        static void Connect(FRM_Main f, RadioButton type, int tcpType, int sendPort, int receivePort)
        {
            FRM_Connect cnt = Ui.Get<FRM_Connect>(f, "FM_Cnt");
            // ConnectinInfoSetState runs first, so the dialog's fields hold the tool's current
            // values before the test overwrites them; ConnectinInfoGetState then reads them back
            // into the tool.
            Ui.Call(f, "ConnectinInfoSetState");
            type.Checked = true;
            // For CMB_TcpType, index 0 is TCP SERVER and index 1 is TCP CLIENT.
            cnt.CMB_TcpType.SelectedIndex = tcpType;
            cnt.TXT_IPAdress.Text = "127.0.0.1";
            cnt.TXT_SendPort.Text = sendPort.ToString();
            cnt.TXT_RecivePort.Text = receivePort.ToString();
            Ui.Call(f, "ConnectinInfoGetState");
        }

        static Button Btn(FRM_Main f, string name)
        {
            return Ui.Get<Button>(f, name);
        }

        [Fact]
        public void ReceiveOverUdpFillsWindow()
        {
            Unit unit = new Unit();
            int port = Ui.FreePort();
            Ui.Background(() => unit.RunUdp(port));
            using (FRM_Main f = Ui.NewMain())
            {
                // The Unit listens on port, which becomes the tool's send port; the receive port
                // is a separate free one.
                Connect(f, Ui.Get<FRM_Connect>(f, "FM_Cnt").RDB_UDP, 0, port, Ui.FreePort());

                // Ui.Run waits for two message boxes, and only the last one's text is checked.
                var texts = Ui.Run(() => Ui.Click(Btn(f, "BTN_Set_Rcv")), 2);

                Assert.Equal("設定受信に成功しました", texts.Last());
                Assert.Equal("V2.00", Ui.Get<Label>(f, "LBL_Ver").Text);
                // The Unit's VER reply pads "FPGA 2.00" to 20 characters, which is why the label
                // is trimmed.
                Assert.Equal("FPGA 2.00", Ui.Get<Label>(f, "LBL_FPGAVer").Text.Trim());
                // The status bytes 0,2,9,1 and 0,8,0,1 are digit columns with H4 and V4 leading,
                // so they read as 1920 and 1080; the frame-rate byte 60 shows as 60.00.
                Assert.Equal("1920", Ui.Get<Label>(f, "LBL_SDI_H").Text);
                Assert.Equal("1080", Ui.Get<Label>(f, "LBL_SDI_V").Text);
                Assert.Equal("60.00", Ui.Get<Label>(f, "LBL_FrameRate").Text);
                Assert.Equal("ＳＭＰＴＥフォーマット", Ui.Get<Label>(f, "LBL_InputFormat").Text);
                // E1.00 is the first of the eight E fields in the VER reply.
                Assert.Equal("E1.00", Ui.Get<Label>(f, "LBL_DigEDIDVer").Text);
                Assert.Equal("常時出力", Btn(f, "BTN_HDCP_CuttingDetectionTime").Text);
                ComboBox scaler = Ui.Get<ComboBox>(f, "CMB_scaler");
                // Setting byte 2 holds 1 in the Unit, so CMB_scaler shows index 1.
                Assert.Equal(1, scaler.SelectedIndex);
                Assert.DoesNotContain("No Data", scaler.Items.Cast<object>());
                Assert.False(Ui.Get<bool>(f, "bConnected"));

                // An out-of-range value, now that "No Data" is gone, must not stop the controls after it.
                unit.btSettings[2] = 28;
                unit.btSettings[12] = 2;
                Assert.Equal("設定受信に成功しました", Ui.Run(() => Ui.Click(Btn(f, "BTN_Set_Rcv")), 2).Last());
                // A value of 28 is past the scaler's items, so the scaler ends with index -1, yet
                // byte 12 still sets CMB_AnalogAttenuator to index 2.
                Assert.Equal(-1, scaler.SelectedIndex);
                Assert.Equal(2, Ui.Get<ComboBox>(f, "CMB_AnalogAttenuator").SelectedIndex);
            }
        }

        [Fact]
        public void ReceiveOverTcpServerThenSendOverTcpClient()
        {
            Unit unit = new Unit();
            // The Unit runs in both roles here. Its client keeps retrying toolPort, the receive
            // port, while its server accepts on unitPort, the send port.
            int toolPort = Ui.FreePort(), unitPort = Ui.FreePort();
            Ui.Background(() => unit.RunTcpClient("127.0.0.1", toolPort));
            Ui.Background(() => unit.RunTcpServer(unitPort));
            using (FRM_Main f = Ui.NewMain())
            {
                FRM_Connect cnt = Ui.Get<FRM_Connect>(f, "FM_Cnt");
                Connect(f, cnt.RDB_TCPIP, 0, unitPort, toolPort);
                Assert.Equal("設定受信に成功しました", Ui.Run(() => Ui.Click(Btn(f, "BTN_Set_Rcv")), 2).Last());

                // Toggling BTN_scaler_on turns setting byte 0 from 0 to 1, the only byte that
                // differs in the array checked below.
                Ui.Click(Btn(f, "BTN_scaler_on"));
                // Switching to TCP CLIENT before the send covers both TCP roles in one test.
                Connect(f, cnt.RDB_TCPIP, 1, unitPort, toolPort);
                Assert.Equal("設定送信に成功しました", Ui.Run(() => Ui.Click(Btn(f, "BTN_Set_Send")), 2).Last());

                // The Unit stores the 13 bytes only after every hex pair of SETSEND parses.
                Assert.Equal(new byte[] { 1, 0, 1, 1, 1, 0, 0, 1, 0, 1, 0, 1, 0 }, unit.btSettings);
                Assert.False(Ui.Get<bool>(f, "bConnected"));
            }
        }

        [Fact]
        public void WrongIdentityAsksForTheUnit()
        {
            // ITF-8300TX is refused as the model, so the receive ends with the ask-to-connect box
            // and leaves LBL_Ver empty; the default ITF-8400RX is accepted in the other tests.
            Unit unit = new Unit { sModel = "ITF-8300TX" };
            int port = Ui.FreePort();
            Ui.Background(() => unit.RunTcpServer(port));
            using (FRM_Main f = Ui.NewMain())
            {
                Connect(f, Ui.Get<FRM_Connect>(f, "FM_Cnt").RDB_TCPIP, 1, port, Ui.FreePort());

                var texts = Ui.Run(() => Ui.Click(Btn(f, "BTN_Set_Rcv")), 2);

                Assert.StartsWith("ITF-8300RXを接続してください", texts.Last());
                Assert.Equal("", Ui.Get<Label>(f, "LBL_Ver").Text);
                Assert.False(Ui.Get<bool>(f, "bConnected"));
            }
        }

        [Theory]
        [InlineData("1.05", 0)]
        [InlineData("1.50", 3)]
        public void OldFirmwareForcesDefaults(string firmware, int acquisitionStartTime)
        {
            Unit unit = new Unit { sFirmware = firmware };
            // Bytes 10 to 12 move away from their defaults. With firmware 1.05, all three come
            // back as 0, 1 and 0. With 1.50, byte 10 keeps its 3, while bytes 11 and 12 still fall
            // back to 1 and 0.
            unit.btSettings[10] = 3;
            unit.btSettings[11] = 2;
            unit.btSettings[12] = 2;
            int port = Ui.FreePort();
            Ui.Background(() => unit.RunUdp(port));
            using (FRM_Main f = Ui.NewMain())
            {
                Connect(f, Ui.Get<FRM_Connect>(f, "FM_Cnt").RDB_UDP, 0, port, Ui.FreePort());

                var texts = Ui.Run(() => Ui.Click(Btn(f, "BTN_Set_Rcv")), 2);

                // The receive is reported as failed, yet the version label is still filled.
                Assert.StartsWith("設定受信に失敗しました", texts.Last());
                Assert.Equal("V" + firmware, Ui.Get<Label>(f, "LBL_Ver").Text);
                Assert.Equal(acquisitionStartTime, Ui.Setting(f, "btAcquisitionStartTime"));
                Assert.Equal(1, Ui.Get<ComboBox>(f, "CMB_SDISelect").SelectedIndex);
                Assert.Equal(0, Ui.Get<ComboBox>(f, "CMB_AnalogAttenuator").SelectedIndex);
            }
        }

        [Fact]
        public void NothingListeningEndsInTimeout()
        {
            using (FRM_Main f = Ui.NewMain())
            {
                // No Unit is started, so the TCP CLIENT connection to a free port fails; the test
                // expects a communication-error box and TMR_ConnectError stopped.
                Connect(f, Ui.Get<FRM_Connect>(f, "FM_Cnt").RDB_TCPIP, 1, Ui.FreePort(), Ui.FreePort());

                var texts = Ui.Run(() => Ui.Click(Btn(f, "BTN_Set_Send")), 2);

                Assert.StartsWith("通信エラーです。", texts.Last());
                Assert.False(Ui.Get<bool>(f, "bConnected"));
                Assert.False(Ui.Get<Timer>(f, "TMR_ConnectError").Enabled);
            }
        }
    }
}
