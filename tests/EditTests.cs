/*
 * Checks FRM_Main's setting controls before any data arrives and after local edits, with Ui.Click
 * and Ui.Choose raising the same events a user would. Every setting button and combo box starts
 * with "No Data", and the buttons start yellow. An edit writes the matching Set_Data byte, and the
 * tests also cover the colour and enable rules the window applies.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace ITF_8300RXTool.Tests
{
    /// <summary>
    /// The window before any data, and changing settings on it.
    /// </summary>
    public class EditTests
    {
        /// <summary>
        /// Eight buttons plus five combo boxes match the 13 setting bytes the Unit keeps.
        /// </summary>
        static readonly string[] SettingButtons = { "BTN_scaler_on", "BTN_scaler_asp", "BTN_ImageSelect", "BTN_HDCPSelect",
            "BTN_HDCP_ReSet", "BTN_HDCP_MaskColor", "BTN_HDCP_CuttingDetectionTime", "BTN_Cutting_Conditions" };
        static readonly string[] SettingCombos = { "CMB_scaler", "CMB_Waiting_Times", "CMB_AcquisitionStartTime", "CMB_SDISelect", "CMB_AnalogAttenuator" };

        [Fact]
        public void StartShowsNoData()
        {
            using (FRM_Main f = Ui.NewMain())
            {
                foreach (string name in SettingButtons)
                {
                    Assert.Equal("No Data", Ui.Get<Button>(f, name).Text);
                    Assert.Equal(Color.Yellow.ToArgb(), Ui.Get<Button>(f, name).BackColor.ToArgb());
                }
                foreach (string name in SettingCombos)
                {
                    Assert.Equal("No Data", Ui.Get<ComboBox>(f, name).Text);
                }
            }
        }

        [Fact]
        public void ClickAndChoiceChangeSettings()
        {
            using (FRM_Main f = Ui.NewMain())
            {
                Button image = Ui.Get<Button>(f, "BTN_ImageSelect");
                // Each click toggles btImageSelect: 0 to 1 shows ＨＤＭＩ, and back to 0 shows ＤＶＩ.
                Ui.Click(image);
                Assert.Equal(1, Ui.Setting(f, "btImageSelect"));
                Assert.Equal("ＨＤＭＩ", image.Text);
                Ui.Click(image);
                Assert.Equal(0, Ui.Setting(f, "btImageSelect"));
                Assert.Equal("ＤＶＩ", image.Text);

                // Index 1 gets the light green back colour (c0,ff,c0), the value the Unit's
                // defaults hold; index 12 gets light red (ff,c0,c0).
                Ui.Choose(Ui.Get<ComboBox>(f, "CMB_scaler"), 1);
                Assert.Equal(Color.FromArgb(0xc0, 0xff, 0xc0), Ui.Get<ComboBox>(f, "CMB_scaler").BackColor);
                Ui.Choose(Ui.Get<ComboBox>(f, "CMB_scaler"), 12);
                Assert.Equal(12, Ui.Setting(f, "btscaler"));
                Assert.Equal(Color.FromArgb(0xff, 0xc0, 0xc0), Ui.Get<ComboBox>(f, "CMB_scaler").BackColor);
            }
        }

        [Fact]
        public void AlwaysOutputForcesDependents()
        {
            using (FRM_Main f = Ui.NewMain())
            {
                // Waiting time is set to 2 first, so the test can see it forced back to 0.
                Ui.Choose(Ui.Get<ComboBox>(f, "CMB_Waiting_Times"), 2);
                Assert.True(Ui.Get<ComboBox>(f, "CMB_Waiting_Times").Enabled);

                // One click from the start state turns cutting detection time to 常時出力. That forces
                // waiting time to 0 and cutting conditions to 1 and disables both controls.
                Ui.Click(Ui.Get<Button>(f, "BTN_HDCP_CuttingDetectionTime"));

                Assert.Equal("常時出力", Ui.Get<Button>(f, "BTN_HDCP_CuttingDetectionTime").Text);
                Assert.Equal(0, Ui.Setting(f, "btBTN_Waiting_Times"));
                Assert.Equal(1, Ui.Setting(f, "btBTN_Cutting_Conditions"));
                Assert.False(Ui.Get<ComboBox>(f, "CMB_Waiting_Times").Enabled);
                Assert.False(Ui.Get<Button>(f, "BTN_Cutting_Conditions").Enabled);
            }
        }
    }
}
