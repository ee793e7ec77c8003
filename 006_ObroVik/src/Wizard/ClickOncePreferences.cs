using System;
using System.Collections;
using System.Windows.Forms;
using ObroVik.Projects.Common;

namespace ObroVik.Wizard
{
    /// <summary>
    /// The ClickOnce publish preferences: the setup UI, logging, running after install, the publisher config files and the support URL. A plain dialog with the controls the publish form reads and sets.
    /// </summary>
    internal class ClickOncePreferences : DialogForm
    {
        public CheckBox ChkErrors;
        public CheckBox ChkGenerateConfig;
        public CheckBox ChkLogFile;
        public CheckBox ChkRunAfterInstalling;
        public CheckBox ChkSeparateConfigDirs;
        public CheckBox ChkShowAppsWarning;
        public CheckBox ChkShowRegMsg;
        public TextBox ConfigsTbx;
        public RadioButton RBtnCustomUI;
        public RadioButton RBtnDefaultUI;
        public TextBox SupportURL;

        public ClickOncePreferences(string projectDir)
        {
            Text = "Click Once Preferences";
            ChkErrors = Add(new CheckBox(), "Errors");
            ChkGenerateConfig = Add(new CheckBox(), "Generate Config");
            ChkLogFile = Add(new CheckBox(), "Log File");
            ChkRunAfterInstalling = Add(new CheckBox(), "Run After Installing");
            ChkSeparateConfigDirs = Add(new CheckBox(), "Separate Config Dirs");
            ChkShowAppsWarning = Add(new CheckBox(), "Show Apps Warning");
            ChkShowRegMsg = Add(new CheckBox(), "Show Reg Msg");
            ConfigsTbx = Add(new TextBox(), "Configs");
            RBtnCustomUI = Add(new RadioButton(), "Custom UI");
            RBtnDefaultUI = Add(new RadioButton(), "Default UI");
            SupportURL = Add(new TextBox(), "Support URL");
        }
    }
}
