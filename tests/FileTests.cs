/*
 * Saves and loads .usr setting files through FRM_Main's file buttons, with Ui.Run typing a temp
 * path into each file dialog and answering the one message box that follows. In these tests a .usr
 * file is a model line, then one value and a comma per line. The tests check a save-then-load
 * round trip, the defaults applied to shorter files, and that a file naming another model is
 * refused without changing anything.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ITF_8300RXTool.Tests
{
    /// <summary>
    /// ファイル保存 and ファイル読込 of .usr files through their file dialogs.
    /// </summary>
    public class FileTests
    {
        static string TempUsr()
        {
            // A random name in the temp folder gives each test its own file.
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".usr");
        }

        [Fact]
        public void SavedFileLoadsBack()
        {
            string path = TempUsr();
            using (FRM_Main f = Ui.NewMain())
            {
                Ui.Click(Ui.Get<Button>(f, "BTN_ImageSelect"));
                Ui.Choose(Ui.Get<ComboBox>(f, "CMB_scaler"), 5);
                Ui.Choose(Ui.Get<ComboBox>(f, "CMB_AnalogAttenuator"), 2);

                var saved = Ui.Run(() => Ui.Click(Ui.Get<Button>(f, "BTN_Set_File_Save")), 1, path);
                // The same three settings change after the save, so the load is visible: the
                // asserts expect the saved 1, 5 and 2 back instead of 0, 7 and 0.
                Ui.Click(Ui.Get<Button>(f, "BTN_ImageSelect"));
                Ui.Choose(Ui.Get<ComboBox>(f, "CMB_scaler"), 7);
                Ui.Choose(Ui.Get<ComboBox>(f, "CMB_AnalogAttenuator"), 0);
                var loaded = Ui.Run(() => Ui.Click(Ui.Get<Button>(f, "BTN_Set_File_Slt")), 1, path);

                Assert.Equal("設定ファイル書き込みに成功しました", saved[0]);
                Assert.Equal("設定ファイル読込みに成功しました。", loaded[0]);
                Assert.Equal(1, Ui.Setting(f, "btImageSelect"));
                Assert.Equal(5, Ui.Setting(f, "btscaler"));
                Assert.Equal(2, Ui.Setting(f, "btAnalogAttenuator"));
                Assert.Equal("ＨＤＭＩ", Ui.Get<Button>(f, "BTN_ImageSelect").Text);
                // A successful load shows the file name without its folder.
                Assert.Equal(Path.GetFileName(path), Ui.Get<Label>(f, "LBL_Set_File_Name").Text);
            }
        }

        /// <summary>
        /// The first row holds 10 values, the second adds an 11th (acquisition start time 4), and
        /// the third adds a 12th and 13th. Values a file lacks come out as 0, 1 and 0.
        /// </summary>
        [Theory]
        [InlineData("ITF-8300RX\n0,\n0,\n3,\n1,\n1,\n0,\n0,\n0,\n2,\n0,\n", 0, 1, 0)]
        [InlineData("ITF-8300RX\n0,\n0,\n3,\n1,\n1,\n0,\n0,\n0,\n2,\n0,\n4,\n", 4, 1, 0)]
        [InlineData("ITF-8300RX\n0,\n0,\n3,\n1,\n1,\n0,\n0,\n0,\n2,\n0,\n4,\n2,\n2,\n", 4, 2, 2)]
        public void OlderFileGetsDefaults(string text, int acquisitionStartTime, int sdiSelect, int analogAttenuator)
        {
            string path = TempUsr();
            File.WriteAllText(path, text);
            using (FRM_Main f = Ui.NewMain())
            {
                Ui.Run(() => Ui.Click(Ui.Get<Button>(f, "BTN_Set_File_Slt")), 1, path);

                // In every row the third value, 3, becomes btscaler and the ninth value, 2,
                // becomes btBTN_Waiting_Times.
                Assert.Equal(3, Ui.Setting(f, "btscaler"));
                Assert.Equal(2, Ui.Setting(f, "btBTN_Waiting_Times"));
                Assert.Equal(acquisitionStartTime, Ui.Setting(f, "btAcquisitionStartTime"));
                Assert.Equal(sdiSelect, Ui.Setting(f, "btSDISelect"));
                Assert.Equal(analogAttenuator, Ui.Setting(f, "btAnalogAttenuator"));
            }
        }

        [Fact]
        public void WrongHeaderChangesNothing()
        {
            string path = TempUsr();
            // The file names ITF-8300TX, so the load fails and btscaler_on stays 0 even though the
            // file's first value is 1.
            File.WriteAllText(path, "ITF-8300TX\n1,\n1,\n3,\n1,\n1,\n1,\n1,\n1,\n2,\n0,\n");
            using (FRM_Main f = Ui.NewMain())
            {
                var texts = Ui.Run(() => Ui.Click(Ui.Get<Button>(f, "BTN_Set_File_Slt")), 1, path);

                Assert.StartsWith("設定ファイル読込みに失敗しました。", texts[0]);
                Assert.Equal(0, Ui.Setting(f, "btscaler_on"));
                Assert.Equal("No Data", Ui.Get<Button>(f, "BTN_scaler_on").Text);
                Assert.Equal("", Ui.Get<Label>(f, "LBL_Set_File_Name").Text);
            }
        }
    }
}
