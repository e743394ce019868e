/*
 * Exchanges a 13-item device configuration over RS-232C, UDP or TCP, and loads or saves the same
 * items as a text file. Each button click records itself in NowBtn and starts a chain: Data_Send
 * connects and sends NAME?, a background thread splits replies at CR, and AnalyzCommand uses
 * NowSendCmd to pick how to parse each line and what to send next. Decoded replies land in
 * Set_Data, and SetState and SetDataSet paint that data onto labels, buttons and combo boxes on
 * the UI thread. Toggle buttons and combo boxes edit Set_Data directly, and TMR_ConnectError ends
 * any exchange that is still open after its interval.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text.RegularExpressions;

namespace ITF_8300RXTool
{
    /// <summary>
    /// メイン画面
    /// </summary>
    public partial class FRM_Main : Form
    {
        #region 変数

        /// <summary>
        /// 設定データ(設定13項目の後に本体の状態)
        /// </summary>
        private struct SET_DATA
        {
            /// <summary>
            /// Fields btscaler_on through btAnalogAttenuator are the 13 editable settings, in the
            /// order GetSetDataList sends and saves them. From btSDI_H1 on, the fields hold device
            /// status that only SetRcvData_Set fills from a SETRECEIVE reply. Each setting is an
            /// index or a 0/1 flag, and SetDataSet shows values outside its known range as "No
            /// Data".
            /// </summary>
            public byte btscaler_on;                    // スケーラon・off
            public byte btscaler_asp;                   // スケーラアスペクト
            public byte btscaler;                       // スケーラー
            public byte btImageSelect;                  // 画像選択
            public byte btHDCPSelect;                   // HDCP選択
            public byte btHDCP_ReSet;                   // HDCP 再認証動作
            public byte btHDCP_MaskColor;               // HDCP マスク画面色
            public byte btHDCP_CuttingDetectionTime;    // HDCP 切替検出時間
            public byte btBTN_Waiting_Times;            // HDCP 切替検出後の待ち時間
            public byte btBTN_Cutting_Conditions;       // HDCP 切替検出で利用する情報
            public byte btAcquisitionStartTime;         // 受信開始時間
            public byte btSDISelect;                    // SDIレベル選択
            public byte btAnalogAttenuator;             // SDIアナログ出力選択
            /// <summary>
            /// The four digit bytes are joined H4 first, each printed in decimal, into sSDI_H; for
            /// example H4=1, H3=9, H2=2, H1=0 give "1920".
            /// </summary>
            public byte btSDI_H1, btSDI_H2, btSDI_H3, btSDI_H4; // SDI 水平(H4が上位桁)
            public byte btSDI_V1, btSDI_V2, btSDI_V3, btSDI_V4; // SDI 垂直(V4が上位桁)
            public byte btInputFormat;                  // 入力フォーマット
            public byte btFrameRate;                    // フレームレート
            public byte btSDIError;                     // SDIエラー
            public byte btHDMI_edid_write;              // 選択中の内蔵EDID
        }

        /// <summary>
        /// 受信スレッドからSetStateを呼ぶデリゲート
        /// </summary>
        private delegate void DelegateSetState();

        /// <summary>
        /// The receive thread passes this delegate to Invoke so that SetState runs on the UI
        /// thread.
        /// </summary>
        private DelegateSetState DelSet;                // SetStateを呼ぶ
        private SET_DATA Set_Data;                      // 設定データ
        private FRM_Connect FM_Cnt;                     // 通信設定画面
        /// <summary>
        /// Records which button started the current action. Data_Send, AnalyzCommand, SetState and
        /// the file methods all branch on it, so each click handler sets it before calling its
        /// worker.
        /// </summary>
        private Button NowBtn = null;                   // 処理を開始したボタン
        /// <summary>
        /// Holds the last command sent, and AnalyzCommand compares it with each reply line to
        /// choose a parse branch. For a send it holds only "SETSEND", without the appended data or
        /// CR, and AnalyzCommand compares against that exact text.
        /// </summary>
        private string NowSendCmd = "";                 // 送信中のコマンド
        /// <summary>
        /// Set to 1 on the receive thread after a SETRECEIVE reply is decoded. SetState clears it
        /// and removes the "No Data" items from the combo boxes once.
        /// </summary>
        private int CMB_Erace = 0;                      // 1:コンボボックスの"No Data"を消す

        /// <summary>
        /// True from CreateConnection until DisposeConnection. Data_Send only connects and sends
        /// while it is false.
        /// </summary>
        private bool bConnected = false;                // 接続中
        private int nConnectType = 0;                   // 0:RS-232C 1:UDP 2:TCP SERVER 3:TCP CLIENT
        /// <summary>
        /// Stored zero-based: "COM3" is kept as 2, and ConnectinInfoSetState adds 1 back when it
        /// looks for the list entry.
        /// </summary>
        private int nCOMPort = 0;                       // COMポート番号-1
        private string sSendIP = "127.0.0.1";           // 送信先IPアドレス
        private int nSendPort = 10001;                  // 送信先ポート
        /// <summary>
        /// Local port that the UDP client binds and the TCP server listens on. The TCP client and
        /// UDP sends use sSendIP and nSendPort instead.
        /// </summary>
        private int nReceivePort = 10002;               // 受信ポート
        /// <summary>
        /// Live transport objects, set by CreateConnection and closed and nulled by
        /// DisposeConnection; null means that transport is not open.
        /// </summary>
        private UdpClient UDP_Client = null;
        private TcpListener TCP_Listener = null;
        private TcpClient TCP_Client = null;

        /// <summary>
        /// Raw reply text, kept until SetState trims it for the labels and then empties it.
        /// </summary>
        private string sVersion = "";                   // "?"の応答
        /// <summary>
        /// Parsed from characters 1–4 of the "?" reply. AnalyzCommand compares it with version
        /// thresholds to decide whether a SETRECEIVE result counts as success.
        /// </summary>
        private double dbVersion = 0;                   // 本体のプログラムバージョン
        private string sFPGAVer = "";                   // "VER"の応答(FPGA)
        /// <summary>
        /// Each EDID string starts at its own offset in the VER reply and runs to the end of the
        /// line. SetState shows it only up to its first comma.
        /// </summary>
        private string sDig_EDID1Ver = "";              // "VER"の応答(内蔵EDID1～8)
        private string sDig_EDID2Ver = "";
        private string sDig_EDID3Ver = "";
        private string sDig_EDID4Ver = "";
        private string sDig_EDID5Ver = "";
        private string sDig_EDID6Ver = "";
        private string sDig_EDID7Ver = "";
        private string sDig_EDID8Ver = "";
        /// <summary>
        /// Digit strings built from the SDI status bytes. SetState shows them untrimmed, and unlike
        /// the version strings they are not emptied afterwards.
        /// </summary>
        private string sSDI_H = "";                     // SDI 水平
        private string sSDI_V = "";                     // SDI 垂直

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FRM_Main()
        {
            InitializeComponent();

            // Built once, so the receive thread can marshal SetState through Invoke on every
            // SETRECEIVE reply.
            DelSet = new DelegateSetState(SetState);
            // One connection dialog lives as long as the form. ConnectinInfoSetState refills it
            // from the saved fields before each showing.
            FM_Cnt = new FRM_Connect();
        }

        #endregion

        #region メソッド

        /// <summary>
        /// メッセージ解析し以降の処理を決定する
        /// </summary>
        /// <param name="btCmd">受信データ</param>
        private void AnalyzCommand(byte[] btCmd)
        {
            // bError marks that the exchange is over, whether it succeeded or failed. The finally
            // block then closes the connection, stops the timeout timer and shows sMsg if ic was
            // set. A reply that leads to another command leaves it false, so the connection stays
            // open for the next step.
            bool bError = false;
            string sMsg = "";
            MessageBoxIcon ic = MessageBoxIcon.None;

            // Any exception in the branches below falls to the catch. This includes a reply
            // shorter than an index read here, or a number or hex pair that fails to parse. The
            // catch ends the exchange with a failure message chosen by NowBtn.
            try
            {
                // 本体情報を要求した結果
                if (NowSendCmd == "NAME?\r")
                {
                    // The branch runs only when byte 0 is not 'N', byte 1 not 'A', byte 2 not 'M'
                    // and byte 3 not 'E'. A line starting with the command text itself is passed
                    // over, and the next line comes back to this same test.
                    if (btCmd[0] != 'N' && btCmd[1] != 'A' && btCmd[2] != 'M' && btCmd[3] != 'E')
                    {
                        // 本体が"NAME?"を正しく認識した場合は、以下のメッセージが戻ってくる
                        if ((btCmd[0] == 'I') && (btCmd[1] == 'T') && (btCmd[2] == 'F') && (btCmd[3] == '-') && (btCmd[4] == '8') && (btCmd[5] == '4') && (btCmd[6] == '0') && (btCmd[7] == '0'))
                        {
                            // Both flows begin with NAME?, and NowBtn decides the second step. A
                            // receive asks for the version next; a send goes straight to SETSEND
                            // with the current settings.
                            if (NowBtn == BTN_Set_Rcv)
                            {
                                //バージョンを読む為に"?"コマンド送信を要求する
                                NowSendCmd = "?\r";
                                SendCommand(CreateCommand(NowSendCmd));
                            }
                            else if (NowBtn == BTN_Set_Send)
                            {
                                // Produces 26 hex digits plus CR from the 13 settings;
                                // CreateCommand_SetData shows a worked example.
                                string sSetSendData = CreateCommand_SetData();
                                NowSendCmd = "SETSEND";
                                SendCommand(CreateCommand(NowSendCmd + sSetSendData)); // NowSendCmdの後にはデータを付ける
                            }
                        }
                        else
                        {
                            // 接続確認で本体が認識できなかった場合はエラーコメントを設定
                            bError = true;
                            // Any reply other than the expected eight-character model string ends
                            // the exchange with this message and the Hand icon.
                            sMsg = "ITF-8300RXを接続してください\n\r接続が正しい場合は本体のプログラムバージョンを確認してください";
                            ic = MessageBoxIcon.Hand;
                        }
                    }
                }

                else if (NowSendCmd == "?\r")
                {
                    // 0x3f is '?', so a line that starts with the command character itself is
                    // skipped.
                    if (btCmd[0] != 0x3f)
                    {
                        // The whole line, CR included, is kept; SetState later cuts it at the CR
                        // for LBL_Ver.
                        sVersion = Encoding.GetEncoding("shift_jis").GetString(btCmd, 0, btCmd.Length);
                        // Four characters from index 1 are parsed; for example, a line whose
                        // characters 1–4 are "2.01" gives 2.01. A non-numeric slice throws and
                        // ends the exchange through the catch.
                        dbVersion = double.Parse(Encoding.GetEncoding("shift_jis").GetString(btCmd, 1, 4));

                        // バージョンが正常に取れたので次のコマンドを送信する
                        if (NowBtn == BTN_Set_Rcv)
                        {
                            // Only the receive flow goes on to VER, keeping the connection open.
                            NowSendCmd = "VER\r";
                            SendCommand(CreateCommand(NowSendCmd));
                        }
                    }
                }

                else if (NowSendCmd == "VER\r")
                {
                    // The same echo rule as NAME? applies: the line is handled only when none of
                    // its first three bytes matches "VER" at the same position.
                    if (btCmd[0] != 'V' && btCmd[1] != 'E' && btCmd[2] != 'R')
                    {
                        // The offsets are fixed. The FPGA text starts at 5, and the eight EDID
                        // strings start at 26, 32 and so on up to 68, six bytes apart. A line
                        // shorter than 68 bytes makes GetString throw and ends the exchange.
                        sFPGAVer = Encoding.GetEncoding("shift_jis").GetString(btCmd, 5, btCmd.Length - 5);
                        sDig_EDID1Ver = Encoding.GetEncoding("shift_jis").GetString(btCmd, 26, btCmd.Length - 26);
                        sDig_EDID2Ver = Encoding.GetEncoding("shift_jis").GetString(btCmd, 32, btCmd.Length - 32);
                        sDig_EDID3Ver = Encoding.GetEncoding("shift_jis").GetString(btCmd, 38, btCmd.Length - 38);
                        sDig_EDID4Ver = Encoding.GetEncoding("shift_jis").GetString(btCmd, 44, btCmd.Length - 44);
                        sDig_EDID5Ver = Encoding.GetEncoding("shift_jis").GetString(btCmd, 50, btCmd.Length - 50);
                        sDig_EDID6Ver = Encoding.GetEncoding("shift_jis").GetString(btCmd, 56, btCmd.Length - 56);
                        sDig_EDID7Ver = Encoding.GetEncoding("shift_jis").GetString(btCmd, 62, btCmd.Length - 62);
                        sDig_EDID8Ver = Encoding.GetEncoding("shift_jis").GetString(btCmd, 68, btCmd.Length - 68);

                        // The receive chain ends with SETRECEIVE, whose reply carries both the
                        // settings and the device status.
                        if (NowBtn == BTN_Set_Rcv)
                        {
                            //設定値を読み込む為に"SETRECEIVE"コマンド送信を要求する
                            NowSendCmd = "SETRECEIVE\r";
                            SendCommand(CreateCommand(NowSendCmd));
                        }
                    }
                }

                // 本体側への送信結果
                else if (NowSendCmd == "SETSEND")
                {
                    // ACK and NAK both end the exchange. bError is set on success too, so the
                    // connection closes and the result box shows. Any other line leaves the
                    // exchange open until a later line matches or the timer fires.
                    if (btCmd[0] == 'A' && btCmd[1] == 'C' && btCmd[2] == 'K')
                    {
                        bError = true;
                        sMsg = "設定送信に成功しました";
                        ic = MessageBoxIcon.Asterisk;
                    }
                    else if (btCmd[0] == 'N' && btCmd[1] == 'A' && btCmd[2] == 'K')
                    {
                        bError = true;
                        sMsg = "ITF-8300RXを設定できる状態にしてください";
                        ic = MessageBoxIcon.Hand;
                    }
                }

                // 本体側から取得した結果
                else if (NowSendCmd == "SETRECEIVE\r")
                {
                    // The echo check applies again. After it, NAK means the device refused, and
                    // anything else is decoded as hex pairs.
                    if (btCmd[0] != 'S' && btCmd[1] != 'E' && btCmd[2] != 'T')
                    {
                        if (btCmd[0] == 'N' && btCmd[1] == 'A' && btCmd[2] == 'K')
                        {
                            bError = true;
                            sMsg = "ITF-8300RXを設定できる状態にしてください";
                            ic = MessageBoxIcon.Hand;
                        }
                        else
                        {
                            // Change2_1byte turns the hex text into one char per byte value.
                            // SetRcvData_Set then indexes up to position 24, so fewer than 50 hex
                            // digits throws and leads to the failure message.
                            string sSetData = Change2_1byte(btCmd);
                            SetRcvData_Set(sSetData); // 受け取ったデータを構造体に格納

                            //エラー項目変更 
                            CMB_Erace = 1;

                            // Each status byte is printed in decimal and the four are concatenated
                            // high digit first; a byte of 10 or more adds two characters.
                            sSDI_H = Set_Data.btSDI_H4.ToString() + Set_Data.btSDI_H3.ToString() + Set_Data.btSDI_H2.ToString() + Set_Data.btSDI_H1.ToString();

                            sSDI_V = Set_Data.btSDI_V4.ToString() + Set_Data.btSDI_V3.ToString() + Set_Data.btSDI_V2.ToString() + Set_Data.btSDI_V1.ToString();

                            // In the receive flow every version branch ends the exchange, so
                            // bError is set before the version is tested.
                            if (NowBtn == BTN_Set_Rcv)
                            {
                                bError = true;

                                // Up to 1.09, three decoded settings are overwritten with fixed
                                // values and failure is reported. Up to 1.99, two are overwritten,
                                // also with failure. A version between 1.99 and 2.0 matches no
                                // branch, so ic stays None and no box is shown, though the
                                // connection still closes.
                                if (dbVersion <= 1.09)
                                {
                                    sMsg = "設定受信に失敗しました\n\r本体のプログラムバージョンを確認してください";
                                    ic = MessageBoxIcon.Hand;
                                    Set_Data.btAcquisitionStartTime = 0;
                                    Set_Data.btSDISelect = 1;
                                    Set_Data.btAnalogAttenuator = 0;
                                }
                                else if (dbVersion <= 1.99)
                                {
                                    sMsg = "設定受信に失敗しました\n\r本体のプログラムバージョンを確認してください";
                                    ic = MessageBoxIcon.Hand;
                                    Set_Data.btSDISelect = 1;
                                    Set_Data.btAnalogAttenuator = 0;
                                }
                                else if (dbVersion >= 2.0)
                                {
                                    sMsg = "設定受信に成功しました";
                                    ic = MessageBoxIcon.Asterisk;
                                }
                                // Invoke blocks this receive thread until SetState has run on the
                                // UI thread, so the labels are filled before the finally block
                                // closes the connection and shows the result.
                                this.Invoke(DelSet); // SetStateを呼ぶ
                            }
                        }
                    }
                }
            }
            catch
            {
                // Reached for any exception in the parsing above. The message depends only on
                // NowBtn, and if NowBtn is neither button, sMsg stays empty while the Hand icon
                // still causes a box to show.
                bError = true;
                if (NowBtn == BTN_Set_Send)
                {
                    sMsg = "設定送信に失敗しました";
                }
                else if (NowBtn == BTN_Set_Rcv)
                {
                    sMsg = "設定受信に失敗しました\n\r本体のプログラムバージョンを確認してください";
                }
                ic = MessageBoxIcon.Hand;
            }
            finally
            {
                // Runs for success and failure alike. Closing the connection here is what
                // ReceiveThread relies on to leave its loop.
                if (bError)
                {
                    // Errors from closing or from showing the box are swallowed, so they never
                    // reach the receive thread that called this method.
                    try
                    {
                        DisposeConnection();
                        TMR_ConnectError.Enabled = false;

                        if (ic != MessageBoxIcon.None)
                        {
                            MessageBox.Show(sMsg, "ITF-8300RXコミュニケーションツール", MessageBoxButtons.OK, ic);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
    
        /// <summary>
        /// データ送受信処理を決定する処理
        /// </summary>
        private void Data_Send()
        {
            try
            {
                // yn stays empty for any other NowBtn, and then no confirmation is asked.
                string yn = "";

                if (NowBtn == BTN_Set_Send)
                {
                    yn = "ITF-8300RXに設定を送信します。よろしいですか？";
                }
                else if (NowBtn == BTN_Set_Rcv)
                {
                    yn = "ITF-8300RXから設定を取得します。よろしいですか？";
                }

                if (yn != "")
                {
                    // Cancel leaves everything untouched: no connection is opened and no command
                    // is sent.
                    if (MessageBox.Show(yn, "ITF-8300RXコミュニケーションツール", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                    {
                        return;
                    }
                }

                // Cleared so that no reply can match a parse branch until a new command is
                // recorded.
                NowSendCmd = "";

                // Nothing is sent while a connection is still open. An exchange in progress must
                // first end through AnalyzCommand or the timer.
                if (bConnected == false)
                {
                    //通信エラーチェック時間を起動
                    TMR_ConnectError.Enabled = true;
                    // The timer starts before connecting, so both a slow connect and a device that
                    // never answers are cut off by TMR_ConnectError_Tick. The TCP server wait in
                    // CreateConnection uses the same interval.
                    CreateConnection();

                    // Both flows start identically by sending NAME? to identify the device;
                    // AnalyzCommand branches on NowBtn after the reply.
                    if (NowBtn == BTN_Set_Rcv)
                    {
                        NowSendCmd = "NAME?\r";
                        SendCommand(CreateCommand(NowSendCmd));
                    }
                    else if (NowBtn == BTN_Set_Send)
                    {
                        NowSendCmd = "NAME?\r";
                        SendCommand(CreateCommand(NowSendCmd));
                    }
                }
            }
            catch
            {
                // If opening the port or socket fails, whatever was opened is closed. The timer
                // keeps running and later shows the communication error.
                DisposeConnection();
            }
            finally
            {
            }
        }

        /// <summary>
        /// 接続方法、接続先情報を設定に反映する
        /// </summary>
        private void ConnectinInfoSetState()
        {
            try
            {
                // The port list is rebuilt each time the dialog opens, so it reflects the devices
                // GetComDeviceNames reports at that moment.
                FM_Cnt.CMB_Port.Items.Clear();

                try
                {
                    // A null result skips the loop and leaves the list empty, and any exception
                    // from filling the list is swallowed by the inner catch.
                    string[] sDevice = FM_Cnt.GetComDeviceNames(false);

                    // すべてのCOMポートをコンボボックスに設定し
                    // 前回のCOMポートを選択状態にする
                    // 該当COMポートが無い場合はリストの最初を選択
                    Regex r = new Regex(@"\(COM" + (nCOMPort + 1) + @"\)");
                    // For nCOMPort 2 the pattern matches "(COM3)". The closing bracket keeps it
                    // from matching COM30 or COM31.
                    if (sDevice != null)
                    {
                        foreach (string s in sDevice)
                        {
                            int i = FM_Cnt.CMB_Port.Items.Add(s);

                            // The first entry is selected and its port name becomes the default. A
                            // later entry that matches the saved port overrides both. If the first
                            // entry is itself the saved port, only this branch runs for it, with
                            // the same result.
                            if (i == 0)
                            {
                                FM_Cnt.CMB_Port.SelectedIndex = 0;

                                // 選択されているCOMポート情報を抜き出す
                                string S = FM_Cnt.CMB_Port.Text;
                                // PortName is the text between the last '(' and the last ')', so
                                // "Device (COM3)" gives "COM3". Text without brackets gives a
                                // length of -1, Substring throws, and PortName keeps its old
                                // value.
                                if (S != "")
                                {
                                    try
                                    {
                                        // ”/(COM○△)”のだと仮定して以下のプログラムを書いています
                                        int iStart = S.LastIndexOf("(");
                                        int iEnd = S.LastIndexOf(")");
                                        int iLen = iEnd - iStart - 1;
                                        FM_Cnt.PortName = S.Substring(iStart + 1, iLen);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            else if (r.IsMatch(s) == true)
                            {
                                // This is the same extraction as for the first entry, now for the
                                // entry matching the saved port.
                                FM_Cnt.CMB_Port.SelectedIndex = i;

                                // 選択されているCOMポート情報を抜き出す
                                string S = FM_Cnt.CMB_Port.Text;
                                if (S != "")
                                {
                                    try
                                    {
                                        // ”/(COM○△)”のだと仮定して以下のプログラムを書いています
                                        int iStart = S.LastIndexOf("(");
                                        int iEnd = S.LastIndexOf(")");
                                        int iLen = iEnd - iStart - 1;
                                        FM_Cnt.PortName = S.Substring(iStart + 1, iLen);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }

                // The network fields are shown from the saved values, with the port numbers as
                // decimal text.
                FM_Cnt.TXT_IPAdress.Text = sSendIP;
                FM_Cnt.TXT_SendPort.Text = nSendPort.ToString();
                FM_Cnt.TXT_RecivePort.Text = nReceivePort.ToString();

                // Types 2 and 3 share the TCP radio button and differ only in the TCP type combo,
                // where index 0 is server and index 1 is client.
                if (nConnectType == 0)
                {
                    FM_Cnt.RDB_232C.Checked = true;
                }
                else if (nConnectType == 1)
                {
                    FM_Cnt.RDB_UDP.Checked = true;
                }
                else
                {
                    FM_Cnt.RDB_TCPIP.Checked = true;
                    if (nConnectType == 2)
                    {
                        FM_Cnt.CMB_TcpType.SelectedIndex = 0;
                    }
                    else if (nConnectType == 3)
                    {
                        FM_Cnt.CMB_TcpType.SelectedIndex = 1;
                    }
                }

                // Ensures a TCP type is always selected, so ConnectinInfoGetState can map the
                // radio and combo back to a type.
                if (FM_Cnt.CMB_TcpType.SelectedIndex < 0)
                {
                    FM_Cnt.CMB_TcpType.SelectedIndex = 0;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 接続する前に-接続方法、接続先情報をチェックして保存する
        /// </summary>
        private void ConnectinInfoGetState()
        {
            try
            {
                // The port number is the text after "COM", one to three digits depending on
                // length: "COM12" gives 12, stored as 11. byte.Parse throws above 255, and any
                // other length leaves nCOMPort unchanged.
                if(FM_Cnt.PortName.Length == 6)
                {
                    nCOMPort = byte.Parse(FM_Cnt.PortName.Substring(3, 3)) - 1;
                }
                else if (FM_Cnt.PortName.Length == 5)
                {
                    nCOMPort = byte.Parse(FM_Cnt.PortName.Substring(3, 2)) - 1;
                }
                else if (FM_Cnt.PortName.Length == 4)
                {
                    nCOMPort = byte.Parse(FM_Cnt.PortName.Substring(3, 1)) - 1;
                }

                // The serial port name is copied from the dialog even when a network method is
                // chosen.
                SLP_232C.PortName = FM_Cnt.PortName;
                sSendIP = FM_Cnt.TXT_IPAdress.Text;
                // int.Parse throws on non-numeric text. The catch shows the error; fields set
                // before the failing line keep their new values and later ones keep their old
                // ones.
                nSendPort = int.Parse(FM_Cnt.TXT_SendPort.Text);
                nReceivePort = int.Parse(FM_Cnt.TXT_RecivePort.Text);

                // If the TCP radio is checked but the type combo has neither index 0 nor 1,
                // nConnectType keeps its previous value.
                if (FM_Cnt.RDB_232C.Checked == true)
                {
                    nConnectType = 0;
                }
                else if (FM_Cnt.RDB_UDP.Checked == true)
                {
                    nConnectType = 1;
                }
                else
                {
                    if (FM_Cnt.CMB_TcpType.SelectedIndex == 0)
                    {
                        nConnectType = 2; // TCP SERVER
                    }
                    else if (FM_Cnt.CMB_TcpType.SelectedIndex == 1)
                    {
                        nConnectType = 3; // TCP CLIENT
                    }
                }
            }
            catch(Exception Ex)
            {
                MessageBox.Show("通信設定エラーです。" + Ex.Message, "ITF-8300RXコミュニケーションツール", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// 接続して本体から情報を引っ張った後に-
        /// 情報を各パーツに設定する
        /// </summary>
        private void SetState()
        {
            try
            {
                // True only after a decoded SETRECEIVE reply. The "No Data" placeholders are
                // removed once, because every combo now has a real value to select.
                if (CMB_Erace == 1)
                {
                    CMB_Erace = 0;

                    CMB_scaler.Items.Remove("No Data");
                    CMB_Waiting_Times.Items.Remove("No Data");
                    CMB_AcquisitionStartTime.Items.Remove("No Data");
                    CMB_SDISelect.Items.Remove("No Data");
                    CMB_AnalogAttenuator.Items.Remove("No Data");
                }

                // バージョンはCRまでの表示に
                int StIndex = sVersion.IndexOf("\r");

                // FPGA内のバージョンはカンマまでの表示に
                int FPGAIndex = sFPGAVer.IndexOf(",");
                int SDI_H_Index = sSDI_H.IndexOf("\r");
                int SDI_V_Index = sSDI_V.IndexOf("\r");
                //内蔵ＥＤＩＤバージョンはカンマまでの表示に
                int EDID1Index = sDig_EDID1Ver.IndexOf(",");
                int EDID2Index = sDig_EDID2Ver.IndexOf(",");
                int EDID3Index = sDig_EDID3Ver.IndexOf(",");
                int EDID4Index = sDig_EDID4Ver.IndexOf(",");
                int EDID5Index = sDig_EDID5Ver.IndexOf(",");
                int EDID6Index = sDig_EDID6Ver.IndexOf(",");
                int EDID7Index = sDig_EDID7Ver.IndexOf(",");
                int EDID8Index = sDig_EDID8Ver.IndexOf(",");


                // A label is updated only when its delimiter is found past index 0; otherwise it
                // keeps its previous text.
                if (StIndex > 0)
                {
                    LBL_Ver.Text = sVersion.Remove(StIndex, sVersion.Length - StIndex);
                }

                if (FPGAIndex > 0)
                {
                    LBL_FPGAVer.Text = sFPGAVer.Remove(FPGAIndex, sFPGAVer.Length - FPGAIndex);
                }

                LBL_SDI_H.Text = sSDI_H;
                LBL_SDI_V.Text = sSDI_V;

                // An input format of 0 forces the frame rate to read "00.00". Otherwise the byte
                // is shown with two decimals, so 60 becomes "60.00".
                if (Set_Data.btInputFormat == 0)
                {
                    LBL_FrameRate.Text = "00.00";
                }
                else
                {
                    LBL_FrameRate.Text = Set_Data.btFrameRate.ToString("f2");
                }

                // Input format values above 3 match no branch and leave the previous label text.
                if (Set_Data.btInputFormat == 0)
                {
                    LBL_InputFormat.Text = "入力信号なし";
                }
                else if (Set_Data.btInputFormat == 1)
                {
                    LBL_InputFormat.Text = "ＵＭフォーマット";
                }
                else if (Set_Data.btInputFormat == 2)
                {
                    LBL_InputFormat.Text = "ＵＭフォーマット以外";
                }
                else if (Set_Data.btInputFormat == 3)
                {
                    LBL_InputFormat.Text = "ＳＭＰＴＥフォーマット";
                }

                // btSDIError is a whole byte, so "f2" always ends in .00; for example 5 shows as
                // "5.00".
                LBL_SDIError.Text = Set_Data.btSDIError.ToString("f2");

                // 内蔵ＥＤＩＤ選択していたEDIDのバージョン
                if ((EDID1Index > 0) && (Set_Data.btHDMI_edid_write == 0))
                {
                    // btHDMI_edid_write 0–7 picks which of the eight EDID strings is shown, cut at
                    // its first comma. Any other value, or a chosen string without a comma past
                    // index 0, leaves LBL_DigEDIDVer unchanged.
                    LBL_DigEDIDVer.Text = sDig_EDID1Ver.Remove(EDID1Index, sDig_EDID1Ver.Length - EDID1Index);
                }
                else if ((EDID2Index > 0) && (Set_Data.btHDMI_edid_write == 1))
                {
                    LBL_DigEDIDVer.Text = sDig_EDID2Ver.Remove(EDID2Index, sDig_EDID2Ver.Length - EDID2Index);
                }
                else if ((EDID3Index > 0) && (Set_Data.btHDMI_edid_write == 2))
                {
                    LBL_DigEDIDVer.Text = sDig_EDID3Ver.Remove(EDID3Index, sDig_EDID3Ver.Length - EDID3Index);
                }
                else if ((EDID4Index > 0) && (Set_Data.btHDMI_edid_write == 3))
                {
                    LBL_DigEDIDVer.Text = sDig_EDID4Ver.Remove(EDID4Index, sDig_EDID4Ver.Length - EDID4Index);
                }
                else if ((EDID5Index > 0) && (Set_Data.btHDMI_edid_write == 4))
                {
                    LBL_DigEDIDVer.Text = sDig_EDID5Ver.Remove(EDID5Index, sDig_EDID5Ver.Length - EDID5Index);
                }
                else if ((EDID6Index > 0) && (Set_Data.btHDMI_edid_write == 5))
                {
                    LBL_DigEDIDVer.Text = sDig_EDID6Ver.Remove(EDID6Index, sDig_EDID6Ver.Length - EDID6Index);
                }
                else if ((EDID7Index > 0) && (Set_Data.btHDMI_edid_write == 6))
                {
                    LBL_DigEDIDVer.Text = sDig_EDID7Ver.Remove(EDID7Index, sDig_EDID7Ver.Length - EDID7Index);
                }
                else if ((EDID8Index > 0) && (Set_Data.btHDMI_edid_write == 7))
                {
                    LBL_DigEDIDVer.Text = sDig_EDID8Ver.Remove(EDID8Index, sDig_EDID8Ver.Length - EDID8Index);
                }

                // 本体からの情報受信ならば
                if (NowBtn == BTN_Set_Rcv)
                {
                    // For a receive, the decoded settings are also painted onto the editable
                    // controls.
                    SetDataSet();
                }

                // The raw version strings are emptied after display, so the next exchange cannot
                // show stale text; sSDI_H and sSDI_V are kept.
                sVersion = "";
                sFPGAVer = "";
                sDig_EDID1Ver = "";
                sDig_EDID2Ver = "";
                sDig_EDID3Ver = "";
                sDig_EDID4Ver = "";
                sDig_EDID5Ver = "";
                sDig_EDID6Ver = "";
                sDig_EDID7Ver = "";
                sDig_EDID8Ver = "";
            }
            catch
            {
            }
        }

        /// <summary>
        /// 現在の設定データをＧＵＩに反映する
        /// </summary>
        private void SetDataSet()
        {
            // Every setting follows the same pattern. A known value sets the text and one of two
            // tints, light green (C0,FF,C0) or light pink (FF,C0,C0), and any other value shows
            // yellow with "No Data". The method also clamps some fields in Set_Data, so it changes
            // data as well as the display.
            try
            {
                // スケーラ
                if (Set_Data.btscaler_on == 0)
                {
                    BTN_scaler_on.BackColor = Color.FromArgb(0xc0, 0xff, 0xc0);
                    BTN_scaler_on.Text = "スケーラ無(入力に追従)";
                }
                else if (Set_Data.btscaler_on == 1)
                {
                    BTN_scaler_on.BackColor = Color.FromArgb(0xff, 0xc0, 0xc0);
                    BTN_scaler_on.Text = "スケーラ有(表示固定)";
                }
                else
                {
                    BTN_scaler_on.BackColor = Color.Yellow;
                    BTN_scaler_on.Text = "No Data";
                }

                // アスペクト
                if (Set_Data.btscaler_asp == 0)
                {
                    BTN_scaler_asp.BackColor = Color.FromArgb(0xc0, 0xff, 0xc0);
                    BTN_scaler_asp.Text = "アスペクト維持";
                }
                else if (Set_Data.btscaler_asp == 1)
                {
                    BTN_scaler_asp.BackColor = Color.FromArgb(0xff, 0xc0, 0xc0);
                    BTN_scaler_asp.Text = "アスペクト無視";
                }
                else
                {
                    BTN_scaler_asp.BackColor = Color.Yellow;
                    BTN_scaler_asp.Text = "No Data";
                }

                // 画像選択
                if (Set_Data.btImageSelect == 0)
                {
                    // For image select the tints are swapped relative to the scaler buttons: 0 is
                    // pink and 1 is green.
                    BTN_ImageSelect.BackColor = Color.FromArgb(0xff, 0xc0, 0xc0);
                    BTN_ImageSelect.Text = "ＤＶＩ";
                }
                else if (Set_Data.btImageSelect == 1)
                {
                    BTN_ImageSelect.BackColor = Color.FromArgb(0xc0, 0xff, 0xc0);
                    BTN_ImageSelect.Text = "ＨＤＭＩ";
                }
                else
                {
                    BTN_ImageSelect.BackColor = Color.Yellow;
                    BTN_ImageSelect.Text = "No Data";
                }

                // HDCP 再認証動作
                if (Set_Data.btHDCP_ReSet == 0)
                {
                    BTN_HDCP_ReSet.BackColor = Color.FromArgb(0xc0, 0xff, 0xc0);
                    BTN_HDCP_ReSet.Text = "繰り返し";
                }
                else if (Set_Data.btHDCP_ReSet == 1)
                {
                    BTN_HDCP_ReSet.BackColor = Color.FromArgb(0xff, 0xc0, 0xc0);
                    BTN_HDCP_ReSet.Text = "マスク画面出力";
                }
                else
                {
                    BTN_HDCP_ReSet.BackColor = Color.Yellow;
                    BTN_HDCP_ReSet.Text = "No Data";
                }

                // HDCP マスク画面色
                if (Set_Data.btHDCP_MaskColor == 0)
                {
                    BTN_HDCP_MaskColor.BackColor = Color.FromArgb(0xc0, 0xff, 0xc0);
                    BTN_HDCP_MaskColor.Text = "黒色";
                }
               else if (Set_Data.btHDCP_MaskColor == 1)
                {
                    BTN_HDCP_MaskColor.BackColor = Color.FromArgb(0xff, 0xc0, 0xc0);
                    BTN_HDCP_MaskColor.Text = "灰色";
                }
                else
                {
                    BTN_HDCP_MaskColor.BackColor = Color.Yellow;
                    BTN_HDCP_MaskColor.Text = "No Data";
                }

                // スケーラ選択
                CMB_scaler.SelectedIndex = (Set_Data.btscaler < CMB_scaler.Items.Count) ? Set_Data.btscaler : -1;

                // An out-of-range index clears the selection with -1 instead of throwing. For
                // colour, index 1 is green, 28 and above are yellow, and the rest are pink.
                if (Set_Data.btscaler == 1)
                {
                    CMB_scaler.BackColor = Color.FromArgb(0xc0, 0xff, 0xc0);
                }
                else if (Set_Data.btscaler >= 28)
                {
                    CMB_scaler.BackColor = Color.Yellow;
                }
                else
                {
                    CMB_scaler.BackColor = Color.FromArgb(0xff, 0xc0, 0xc0);
                }

                // HDCP選択
                if (Set_Data.btHDCPSelect == 0)
                {
                    BTN_HDCPSelect.BackColor = Color.FromArgb(0xff, 0xc0, 0xc0);
                    BTN_HDCPSelect.Text = "自動判別";
                }
                else if (Set_Data.btHDCPSelect == 1)
                {
                    BTN_HDCPSelect.BackColor = Color.FromArgb(0xc0, 0xff, 0xc0);
                    BTN_HDCPSelect.Text = "常時ＯＮ";
                }
                else
                {
                    BTN_HDCPSelect.BackColor = Color.Yellow;
                    BTN_HDCPSelect.Text = "No Data";
                }

                // HDCP 切替え検出時間
                if (Set_Data.btHDCP_CuttingDetectionTime == 0)
                {
                    BTN_HDCP_CuttingDetectionTime.BackColor = Color.FromArgb(0xff, 0xc0, 0xc0);
                    BTN_HDCP_CuttingDetectionTime.Text = "入力連動";
                    // With a detection time of 0, both dependent controls stay editable and keep
                    // their own values.
                    BTN_Cutting_Conditions.Enabled = true;
                    CMB_Waiting_Times.Enabled = true;
                }
                else if(Set_Data.btHDCP_CuttingDetectionTime == 1)
                {
                    BTN_HDCP_CuttingDetectionTime.BackColor = Color.FromArgb(0xc0, 0xff, 0xc0);
                    BTN_HDCP_CuttingDetectionTime.Text = "常時出力";
                    // A detection time of 1 locks both dependent controls and forces their data:
                    // cutting conditions to 1 and waiting time to 0. That also selects index 0 and
                    // drops any "No Data" entry from the waiting time combo.
                    BTN_Cutting_Conditions.Enabled = false;
                    Set_Data.btBTN_Cutting_Conditions = 1;
                    CMB_Waiting_Times.Enabled = false;
                    Set_Data.btBTN_Waiting_Times = 0;
                    CMB_Waiting_Times.SelectedIndex = Set_Data.btBTN_Waiting_Times;
                    CMB_Waiting_Times.Items.Remove("No Data");
                }
                else
                {
                    BTN_HDCP_CuttingDetectionTime.BackColor = Color.Yellow;
                    BTN_HDCP_CuttingDetectionTime.Text      = "No Data";
                    // An unknown detection time re-enables both dependent controls, so they can
                    // still be edited while this button shows "No Data".
                    BTN_Cutting_Conditions.Enabled          = true;
                    CMB_Waiting_Times.Enabled               = true;
                }

                {
                    // For a detection time of 0 or 1, an out-of-range cutting condition is clamped
                    // to 1 before display, so that button never shows "No Data" in this case.
                    if ((Set_Data.btHDCP_CuttingDetectionTime < 2) && (Set_Data.btBTN_Cutting_Conditions > 1))
                    {
                        Set_Data.btBTN_Cutting_Conditions = 1;
                    }
                }


                // HDCP 切替検出で利用する情報
                if (Set_Data.btBTN_Cutting_Conditions == 0)
                {
                    BTN_Cutting_Conditions.BackColor = Color.FromArgb(0xff, 0xc0, 0xc0);
                    BTN_Cutting_Conditions.Text = "ＳＤＩ周期信号";
                }
                else if(Set_Data.btBTN_Cutting_Conditions == 1)
                {
                    BTN_Cutting_Conditions.BackColor = Color.FromArgb(0xc0, 0xff, 0xc0);
                    BTN_Cutting_Conditions.Text = "ＳＤＩキャリア";
                }
                else
                {
                    BTN_Cutting_Conditions.BackColor = Color.Yellow;
                    BTN_Cutting_Conditions.Text = "No Data";
                }

                // HDCP 切替検出後の待ち時間
                {
                    // Likewise, a waiting time above 3 is reset to 0 when the detection time is
                    // known. With an unknown detection time the value stays and shows yellow from
                    // 4 up.
                    if ((Set_Data.btHDCP_CuttingDetectionTime < 2) && (Set_Data.btBTN_Waiting_Times > 3))
                    {
                        Set_Data.btBTN_Waiting_Times = 0;
                    }
                }

                // The index check keeps a value past the list from throwing; for example, 5 with
                // four items selects nothing.
                CMB_Waiting_Times.SelectedIndex = (Set_Data.btBTN_Waiting_Times < CMB_Waiting_Times.Items.Count) ? Set_Data.btBTN_Waiting_Times : -1;

                if (Set_Data.btBTN_Waiting_Times == 0)
                {
                    CMB_Waiting_Times.BackColor = Color.FromArgb(0xc0, 0xff, 0xc0);
                }
                else if (Set_Data.btBTN_Waiting_Times >= 4)
                {
                    CMB_Waiting_Times.BackColor = Color.Yellow;
                }
                else
                {
                    CMB_Waiting_Times.BackColor = Color.FromArgb(0xff, 0xc0, 0xc0);
                }

                // 受信開始時間
                CMB_AcquisitionStartTime.SelectedIndex = (Set_Data.btAcquisitionStartTime < CMB_AcquisitionStartTime.Items.Count) ? Set_Data.btAcquisitionStartTime : -1;

                // Colour: 0 is green, 6 and above are yellow, and 1–5 are pink.
                if (Set_Data.btAcquisitionStartTime == 0)
                {
                    CMB_AcquisitionStartTime.BackColor = Color.FromArgb(0xc0, 0xff, 0xc0);
                }
                else if (Set_Data.btAcquisitionStartTime >= 6)
                {
                    CMB_AcquisitionStartTime.BackColor = Color.Yellow;
                }
                else
                {
                    CMB_AcquisitionStartTime.BackColor = Color.FromArgb(0xff, 0xc0, 0xc0);
                }

                //SDIレベル選択
                CMB_SDISelect.SelectedIndex = (Set_Data.btSDISelect < CMB_SDISelect.Items.Count) ? Set_Data.btSDISelect : -1;
                // For SDI level, 1 is green, 0 and 2 are pink, and 3 and above are yellow.
                if (Set_Data.btSDISelect == 0)
                {
                    CMB_SDISelect.BackColor = Color.FromArgb(0xff, 0xc0, 0xc0);
                }
                else if (Set_Data.btSDISelect == 1)
                {
                    CMB_SDISelect.BackColor = Color.FromArgb(0xc0, 0xff, 0xc0);
                }
                else if (Set_Data.btSDISelect >= 3)
                {
                    CMB_SDISelect.BackColor = Color.Yellow;
                }
                else
                {
                    CMB_SDISelect.BackColor = Color.FromArgb(0xff, 0xc0, 0xc0);
                }

                //SDIアナログ出力選択
                CMB_AnalogAttenuator.SelectedIndex = (Set_Data.btAnalogAttenuator < CMB_AnalogAttenuator.Items.Count) ? Set_Data.btAnalogAttenuator : -1;
                // For analog output, 0 is green, 1–2 are pink, and 3 and above are yellow.
                if (Set_Data.btAnalogAttenuator == 0)
                {
                    CMB_AnalogAttenuator.BackColor = Color.FromArgb(0xc0, 0xff, 0xc0);
                }
                else if (Set_Data.btAnalogAttenuator >= 3)
                {
                    CMB_AnalogAttenuator.BackColor = Color.Yellow;
                }
                else
                {
                    CMB_AnalogAttenuator.BackColor = Color.FromArgb(0xff, 0xc0, 0xc0);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// ファイル選択かつロード処理
        /// </summary>
        private void File_Select()
        {
            // Collects one text entry per settings line, in the order FileDataSet reads them.
            ArrayList a = new ArrayList();

            // The filter and start folder are set only for the settings-file button; any other
            // NowBtn reuses what the dialog last had.
            if (NowBtn == BTN_Set_File_Slt)
            {
                OFD_File_Slt.InitialDirectory = @"P:\ITF-8300\設定データ";
                OFD_File_Slt.Filter = "ユーザー設定ファイル(*.usr) |*.usr";
            }

            // Cleared so the dialog does not prefill the previous file name.
            OFD_File_Slt.FileName = "";
            
            if (OFD_File_Slt.ShowDialog() == DialogResult.OK)
            {
                string path = OFD_File_Slt.FileName;
                StreamReader sr = null;

                try
                {
                    // Encoding.Default matches the encoding used by FileDataWrite_Usr_Mnt_Encdec,
                    // so saved files read back unchanged.
                    sr = new System.IO.StreamReader(path, Encoding.Default);

                    // The first line must equal the exact header text the writer puts first.
                    // Otherwise nothing is parsed and Set_Data is untouched.
                    if ("ITF-8300RX" != sr.ReadLine())
                    {
                        MessageBox.Show("設定ファイル読込みに失敗しました。ファイルを確認してください。", "ITF-8300RXコミュニケーションツール", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }

                    string line;
                    // Each following line loses its first comma, so "12," becomes "12". Blank
                    // lines still count as entries and make byte.Parse fail in FileDataSet.
                    while (null != (line = sr.ReadLine()))
                    {
                        int iPos;
                        // ','を探す
                        iPos = line.IndexOf(",");

                        // ','を消す
                        if (iPos >= 0)
                        {
                            line = line.Remove(iPos, 1);

                        }
                        a.Add(line);
                    }

                    // ユーザー設定ファイル────────────────────────────────
                    if (NowBtn == BTN_Set_File_Slt)
                    {
                        // FileDataSet may throw partway through. Fields set before the failing
                        // line keep their new values, and neither the file name label nor the
                        // controls are updated.
                        FileDataSet(a);
                        LBL_Set_File_Name.Text = System.IO.Path.GetFileName(OFD_File_Slt.FileName);
                    }
                    // ────────────────────────────────

                    if (NowBtn == BTN_Set_File_Slt)
                    {
                        // Repaints the controls and then drops the placeholders, because every
                        // setting now has a value.
                        SetDataSet();

                        CMB_scaler.Items.Remove("No Data");
                        CMB_Waiting_Times.Items.Remove("No Data");
                        CMB_AcquisitionStartTime.Items.Remove("No Data");
                        CMB_SDISelect.Items.Remove("No Data");
                        CMB_AnalogAttenuator.Items.Remove("No Data");

                        //  ファイル読み込みに成功しました。
                        MessageBox.Show("設定ファイル読込みに成功しました。", "ITF-8300RXコミュニケーションツール", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("設定ファイル読込みに失敗しました。ファイルを確認してください。", "ITF-8300RXコミュニケーションツール", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                finally
                {
                    // The reader is closed on every path, including the early return after a bad
                    // header, and the collected entries are discarded.
                    if (sr != null)
                    {
                        sr.Close();
                    }
                    a.Clear();
                }

            }
        }

        /// <summary>
        /// ファイル保存
        /// </summary>
        private void File_Save()
        {
            DialogResult SfdDr;

            if (NowBtn == BTN_Set_File_Save)
            {
                // As in File_Select, the filter and folder are set only for the settings-file
                // button.
                SFD_File_Save.InitialDirectory = @"P:\ITF-8300\設定データ";
                SFD_File_Save.Filter = "ユーザー設定ファイル(*.usr) |*.usr";
            }

            SFD_File_Save.FileName = "";

            SfdDr = SFD_File_Save.ShowDialog();

            if (SfdDr == DialogResult.OK)
            {
                string setPath;
                try
                {
                    setPath = SFD_File_Save.FileName;

                    if (NowBtn == BTN_Set_File_Save)
                    {
                        // The file is written first and the controls repainted after. A write
                        // exception skips both the repaint and the success box and shows the
                        // failure box instead.
                        FileDataWrite_Usr_Mnt_Encdec(setPath);
                        SetDataSet();
                    }

                    MessageBox.Show("設定ファイル書き込みに成功しました", "ITF-8300RXコミュニケーションツール", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                catch (Exception)
                {
                    MessageBox.Show("ファイル書き込みに失敗しました。", "ITF-8300RXコミュニケーションツール", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        /// <summary>
        /// 読み取ったファイルをセットする
        /// </summary>
        private void FileDataSet(ArrayList FileList)
        {
            // i walks the list in the fixed order of GetSetDataList. byte.Parse accepts 0–255 and
            // throws on anything else, including text with spaces or signs outside that range.
            int i = 0;

            try
            {
                // スケーラon・off
                Set_Data.btscaler_on = byte.Parse(FileList[i].ToString());
                i++;

                // スケーラアスペクト
                Set_Data.btscaler_asp = byte.Parse(FileList[i].ToString());
                i++;

                // スケーラー
                Set_Data.btscaler = byte.Parse(FileList[i].ToString());
                i++;

                // 画像選択
                Set_Data.btImageSelect = byte.Parse(FileList[i].ToString());
                i++;

                // HDCP選択
                Set_Data.btHDCPSelect = byte.Parse(FileList[i].ToString());
                i++;

                // HDCP 再認証動作
                Set_Data.btHDCP_ReSet = byte.Parse(FileList[i].ToString());
                i++;

                // HDCP マスク画面色
                Set_Data.btHDCP_MaskColor = byte.Parse(FileList[i].ToString());
                i++;

                // HDCP 切替検出時間
                Set_Data.btHDCP_CuttingDetectionTime = byte.Parse(FileList[i].ToString());
                i++;

                // HDCP 切替検出後の待ち時間
                Set_Data.btBTN_Waiting_Times = byte.Parse(FileList[i].ToString());
                i++;

                // HDCP 切替検出で利用する情報
                Set_Data.btBTN_Cutting_Conditions = byte.Parse(FileList[i].ToString());
                i++;

                // Shorter files are accepted. With 10 entries the acquisition start time becomes
                // 0, and with fewer than 12 the SDI level and analog output fall back to 1 and 0.
                // Once the count reaches 12 both SDI items are read, so that path needs 13
                // entries.
                if (FileList.Count >= 11)
                {
                    // 受信開始時間
                    Set_Data.btAcquisitionStartTime = byte.Parse(FileList[i].ToString());
                    i++;
                }
                else
                {
                    // 受信開始時間
                    Set_Data.btAcquisitionStartTime = 0;
                }

                if (FileList.Count >= 12)
                {
                    //SDIレベル選択
                    Set_Data.btSDISelect = byte.Parse(FileList[i].ToString());
                    i++;

                    //SDIアナログ出力選択
                    Set_Data.btAnalogAttenuator = byte.Parse(FileList[i].ToString());
                    i++;
                }
                else
                {
                    //SDIレベル選択
                    Set_Data.btSDISelect = 1;

                    //SDIアナログ出力選択
                    Set_Data.btAnalogAttenuator = 0;
                }
            }
            catch(Exception Ex)
            {
                // Rethrown so File_Select catches it and shows the load failure.
                throw Ex;
            }
        }

        #endregion

        #region イベント

        /// <summary>
        /// 通信設定
        /// </summary>
        private void BTN_Connect_Set_Click(object sender, EventArgs e)
        {
            // The dialog is refilled from the saved values before showing and read back only on
            // OK, so Cancel discards any edits.
            ConnectinInfoSetState();

            if (FM_Cnt.ShowDialog(this) == DialogResult.OK)
            {
                ConnectinInfoGetState();
            }
        }

        /// <summary>
        /// 設定受信
        /// </summary>
        private void BTN_Set_Rcv_Click(object sender, EventArgs e)
        {
            // NowBtn must be set before Data_Send, which chooses its prompt and the later reply
            // handling from it.
            NowBtn = BTN_Set_Rcv;
            Data_Send();
        }

        /// <summary>
        /// 設定送信
        /// </summary>
        private void BTN_Set_Send_Click(object sender, EventArgs e)
        {
            NowBtn = BTN_Set_Send;
            Data_Send();
        }

        /// <summary>
        /// 設定ファイル読込
        /// </summary>
        private void BTN_Set_File_Slt_Click(object sender, EventArgs e)
        {
            // File_Select reads NowBtn to set the filter and to decide whether to apply the loaded
            // data.
            NowBtn = BTN_Set_File_Slt;
            File_Select();
        }

        /// <summary>
        /// 設定ファイル保存
        /// </summary>
        private void BTN_Set_File_Save_Click(object sender, EventArgs e)
        {
            NowBtn = BTN_Set_File_Save;
            File_Save();
        }

        /// <summary>
        /// 設定ボタン　0なら1に、それ以外なら0にする
        /// </summary>
        private void BTN_Setting_Click(object sender, EventArgs e)
        {
            // One handler serves all toggle buttons, and the sender picks the field. 0 becomes 1,
            // and any other value, including an unknown one, becomes 0.
            if (sender == BTN_scaler_on)
            {
                Set_Data.btscaler_on = (byte)(Set_Data.btscaler_on == 0 ? 1 : 0);
            }
            else if (sender == BTN_scaler_asp)
            {
                Set_Data.btscaler_asp = (byte)(Set_Data.btscaler_asp == 0 ? 1 : 0);
            }
            else if (sender == BTN_ImageSelect)
            {
                Set_Data.btImageSelect = (byte)(Set_Data.btImageSelect == 0 ? 1 : 0);
            }
            else if (sender == BTN_HDCPSelect)
            {
                Set_Data.btHDCPSelect = (byte)(Set_Data.btHDCPSelect == 0 ? 1 : 0);
            }
            else if (sender == BTN_HDCP_ReSet)
            {
                Set_Data.btHDCP_ReSet = (byte)(Set_Data.btHDCP_ReSet == 0 ? 1 : 0);
            }
            else if (sender == BTN_HDCP_MaskColor)
            {
                Set_Data.btHDCP_MaskColor = (byte)(Set_Data.btHDCP_MaskColor == 0 ? 1 : 0);
            }
            else if (sender == BTN_HDCP_CuttingDetectionTime)
            {
                Set_Data.btHDCP_CuttingDetectionTime = (byte)(Set_Data.btHDCP_CuttingDetectionTime == 0 ? 1 : 0);
            }
            else if (sender == BTN_Cutting_Conditions)
            {
                Set_Data.btBTN_Cutting_Conditions = (byte)(Set_Data.btBTN_Cutting_Conditions == 0 ? 1 : 0);
            }

            // Repaints at once, which also applies SetDataSet's clamping of the dependent HDCP
            // fields.
            SetDataSet();
        }

        /// <summary>
        /// 設定コンボボックス　選択された番号を設定データにする
        /// </summary>
        private void CMB_Setting_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // The committed index is stored as the setting value: index n means value n, the same
            // mapping SetDataSet uses when it selects.
            byte btIndex = (byte)((ComboBox)sender).SelectedIndex;

            if (sender == CMB_scaler)
            {
                Set_Data.btscaler = btIndex;
            }
            else if (sender == CMB_Waiting_Times)
            {
                Set_Data.btBTN_Waiting_Times = btIndex;
            }
            else if (sender == CMB_AcquisitionStartTime)
            {
                Set_Data.btAcquisitionStartTime = btIndex;
            }
            else if (sender == CMB_SDISelect)
            {
                Set_Data.btSDISelect = btIndex;
            }
            else if (sender == CMB_AnalogAttenuator)
            {
                Set_Data.btAnalogAttenuator = btIndex;
            }

            SetDataSet();
        }

        /// <summary>
        /// 通信エラーチェック時間内に応答が終わらなかった
        /// </summary>
        private void TMR_ConnectError_Tick(object sender, EventArgs e)
        {
            // Fires only while an exchange is still open after the interval, because AnalyzCommand
            // disables the timer whenever it ends one. It is stopped first so the error box shows
            // once.
            TMR_ConnectError.Enabled = false;
            DisposeConnection();
            MessageBox.Show("通信エラーです。\n\r接続と通信設定を確認してください", "ITF-8300RXコミュニケーションツール", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        #endregion

        #region 通信

        /// <summary>
        /// 接続方法に従って接続し、受信スレッドを起動する
        /// </summary>
        private void CreateConnection()
        {
            // Receive hides the transport: each call blocks for the next chunk of bytes and throws
            // once the link is gone.
            Func<byte[]> Receive;

            if (nConnectType == 0)
            {
                SLP_232C.Open();
                Stream st = SLP_232C.BaseStream;
                // The port's BaseStream is captured once, and the thread reads it through
                // ReadStream.
                Receive = () => ReadStream(st);
            }
            else if (nConnectType == 1)
            {
                // The client is bound to nReceivePort for receiving. SendCommand also uses it to
                // send to sSendIP:nSendPort, and ep receives the sender's address, which is not
                // checked.
                UdpClient udp = UDP_Client = new UdpClient(nReceivePort);
                Receive = () =>
                {
                    IPEndPoint ep = null;
                    return udp.Receive(ref ep);
                };
            }
            else
            {
                if (nConnectType == 2)
                {
                    // 本体からの接続を通信エラーチェック時間まで待つ
                    TCP_Listener = new TcpListener(IPAddress.Any, nReceivePort);
                    TCP_Listener.Start();
                    // Socket.Poll takes microseconds, so the timer interval in milliseconds times
                    // 1000 waits one timer period; for example, 3000 ms waits 3,000,000 µs. If no
                    // client connects in that time, TimeoutException goes to Data_Send.
                    if (TCP_Listener.Server.Poll(TMR_ConnectError.Interval * 1000, SelectMode.SelectRead) == false)
                    {
                        throw new TimeoutException();
                    }
                    TCP_Client = TCP_Listener.AcceptTcpClient();
                }
                else
                {
                    // Client mode connects to the saved address and send port; a refused
                    // connection throws to Data_Send.
                    TCP_Client = new TcpClient(sSendIP, nSendPort);
                }
                Stream st = TCP_Client.GetStream();
                Receive = () => ReadStream(st);
            }

            // Set only after the transport has opened, so a failure above leaves it false.
            bConnected = true;

            // MonoではSerialPort.DataReceivedが発生しないので、どの接続方法でもスレッドで受信する
            Thread th = new Thread(() => ReceiveThread(Receive));
            // The thread runs in the background, so it does not keep the process alive after the
            // form closes.
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// 受信スレッド　CRまでを1つの応答としてAnalyzCommandに渡す
        /// </summary>
        /// <param name="Receive">受信処理(切断されると例外)</param>
        private void ReceiveThread(Func<byte[]> Receive)
        {
            // Bytes accumulate across reads, because a reply may arrive split over several chunks
            // or several replies may arrive in one.
            List<byte> lstRcv = new List<byte>();

            try
            {
                while (true)
                {
                    // An empty array from a read timeout just loops again; any exception ends the
                    // thread.
                    foreach (byte bt in Receive())
                    {
                        lstRcv.Add(bt);
                        if (bt == 0x0d)
                        {
                            // The whole line, including its CR, is passed on. AnalyzCommand
                            // therefore runs on this receive thread, not on the UI thread.
                            AnalyzCommand(lstRcv.ToArray());
                            lstRcv.Clear();
                        }
                    }
                }
            }
            catch
            {
                // 切断されたので終了
            }
        }

        /// <summary>
        /// ストリームから受信する　タイムアウトは0バイト、切断は例外
        /// </summary>
        private byte[] ReadStream(Stream st)
        {
            // Reads at most 256 bytes per call and returns only the bytes that arrived.
            byte[] btRcv = new byte[256];

            try
            {
                int nLen = st.Read(btRcv, 0, btRcv.Length);
                // A zero-length read means the peer closed the stream, and turning it into
                // IOException ends ReceiveThread.
                if (nLen == 0)
                {
                    throw new IOException();
                }
                Array.Resize(ref btRcv, nLen);
                return btRcv;
            }
            catch (TimeoutException)
            {
                // A timeout returns an empty array so ReceiveThread keeps waiting; other
                // exceptions propagate and end it.
                return new byte[0];
            }
        }

        /// <summary>
        /// 切断する(受信スレッドからも呼ばれる)
        /// </summary>
        private void DisposeConnection()
        {
            // Cleared first so the next Data_Send can connect again. The serial port is closed
            // whatever the method, and each network object is closed and nulled if present, so a
            // second call finds them null.
            bConnected = false;
            SLP_232C.Close();

            if (UDP_Client != null)
            {
                UDP_Client.Close();
                UDP_Client = null;
            }
            if (TCP_Client != null)
            {
                TCP_Client.Close();
                TCP_Client = null;
            }
            if (TCP_Listener != null)
            {
                TCP_Listener.Stop();
                TCP_Listener = null;
            }
        }

        /// <summary>
        /// コマンド文字列を送信データにする
        /// </summary>
        private byte[] CreateCommand(string sCmd)
        {
            // Encoding.ASCII turns any non-ASCII character into '?'.
            return Encoding.ASCII.GetBytes(sCmd);
        }

        /// <summary>
        /// 接続先に送信する
        /// </summary>
        private void SendCommand(byte[] btSend)
        {
            // Dispatches on nConnectType. The last branch covers both TCP server and client,
            // writing to whichever TcpClient CreateConnection set.
            if (nConnectType == 0)
            {
                SLP_232C.Write(btSend, 0, btSend.Length);
            }
            else if (nConnectType == 1)
            {
                UDP_Client.Send(btSend, btSend.Length, sSendIP, nSendPort);
            }
            else
            {
                TCP_Client.GetStream().Write(btSend, 0, btSend.Length);
            }
        }

        /// <summary>
        /// 設定13項目を16進2桁ずつ並べ、CRを付ける
        /// </summary>
        private string CreateCommand_SetData()
        {
            // For example, settings 1, 0 and 27 followed by ten zeros give "01001B", then twenty
            // zeros and CR. X2 pads each byte, so the result is always 26 hex digits.
            StringBuilder sb = new StringBuilder();

            foreach (byte bt in GetSetDataList())
            {
                sb.Append(bt.ToString("X2"));
            }
            return sb.Append("\r").ToString();
        }

        /// <summary>
        /// 16進2桁ずつの受信データを1バイト1文字の文字列にする
        /// </summary>
        private string Change2_1byte(byte[] btCmd)
        {
            StringBuilder sb = new StringBuilder();

            // 最後のCRは対にならないので読まない
            for (int i = 0; i + 1 < btCmd.Length; i += 2)
            {
                // Each pair of ASCII hex digits becomes one char with that value, so "1B" gives
                // char 27. A 51-byte line of 50 digits and CR yields 25 chars, and Convert.ToByte
                // throws on a non-hex pair.
                sb.Append((char)Convert.ToByte(Encoding.ASCII.GetString(btCmd, i, 2), 16));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 受信した設定と本体の状態を構造体に格納する
        /// </summary>
        private void SetRcvData_Set(string sSetData)
        {
            // Positions 0–12 are the 13 settings in GetSetDataList order, and 13–24 are the
            // read-only status. A string shorter than 25 throws IndexOutOfRangeException into
            // AnalyzCommand's catch.
            Set_Data.btscaler_on = (byte)sSetData[0];
            Set_Data.btscaler_asp = (byte)sSetData[1];
            Set_Data.btscaler = (byte)sSetData[2];
            Set_Data.btImageSelect = (byte)sSetData[3];
            Set_Data.btHDCPSelect = (byte)sSetData[4];
            Set_Data.btHDCP_ReSet = (byte)sSetData[5];
            Set_Data.btHDCP_MaskColor = (byte)sSetData[6];
            Set_Data.btHDCP_CuttingDetectionTime = (byte)sSetData[7];
            Set_Data.btBTN_Waiting_Times = (byte)sSetData[8];
            Set_Data.btBTN_Cutting_Conditions = (byte)sSetData[9];
            Set_Data.btAcquisitionStartTime = (byte)sSetData[10];
            Set_Data.btSDISelect = (byte)sSetData[11];
            Set_Data.btAnalogAttenuator = (byte)sSetData[12];
            Set_Data.btSDI_H1 = (byte)sSetData[13];
            Set_Data.btSDI_H2 = (byte)sSetData[14];
            Set_Data.btSDI_H3 = (byte)sSetData[15];
            Set_Data.btSDI_H4 = (byte)sSetData[16];
            Set_Data.btSDI_V1 = (byte)sSetData[17];
            Set_Data.btSDI_V2 = (byte)sSetData[18];
            Set_Data.btSDI_V3 = (byte)sSetData[19];
            Set_Data.btSDI_V4 = (byte)sSetData[20];
            Set_Data.btInputFormat = (byte)sSetData[21];
            Set_Data.btFrameRate = (byte)sSetData[22];
            Set_Data.btSDIError = (byte)sSetData[23];
            Set_Data.btHDMI_edid_write = (byte)sSetData[24];
        }

        /// <summary>
        /// 設定13項目を送信・ファイルの順に並べる
        /// </summary>
        private byte[] GetSetDataList()
        {
            // This order is shared by SETSEND, the file writer and FileDataSet's reading order, so
            // reordering one means reordering all three.
            return new byte[] { Set_Data.btscaler_on, Set_Data.btscaler_asp, Set_Data.btscaler, Set_Data.btImageSelect,
                                Set_Data.btHDCPSelect, Set_Data.btHDCP_ReSet, Set_Data.btHDCP_MaskColor,
                                Set_Data.btHDCP_CuttingDetectionTime, Set_Data.btBTN_Waiting_Times,
                                Set_Data.btBTN_Cutting_Conditions, Set_Data.btAcquisitionStartTime,
                                Set_Data.btSDISelect, Set_Data.btAnalogAttenuator };
        }

        #endregion

        #region ファイル書き込み

        /// <summary>
        /// ユーザー設定ファイルを書き込む　File_Selectで読める形(ヘッダの後に1行1項目"値,")
        /// </summary>
        private void FileDataWrite_Usr_Mnt_Encdec(string path)
        {
            // Overwrites any existing file. Each value is written in decimal with a trailing
            // comma, such as "27,", and File_Select strips the comma on reading.
            using (StreamWriter sw = new StreamWriter(path, false, Encoding.Default))
            {
                // The header must match the text File_Select compares the first line against.
                sw.WriteLine("ITF-8300RX");

                foreach (byte bt in GetSetDataList())
                {
                    sw.WriteLine(bt.ToString() + ",");
                }
            }
        }

        #endregion

    }

}
