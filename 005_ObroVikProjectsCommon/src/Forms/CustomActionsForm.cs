using System;
using System.Collections;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// The custom action assembly and class the downloader and the automatic updates run. A plain dialog with the controls the publish form reads and sets.
    /// </summary>
    internal class CustomActionsForm : DialogForm
    {
        public TextBox CAAssemblyText;
        public ComboBox CAClassNameDropDown;
        public CheckBox CAUseForAU;
        public CheckBox CAUseForDownloader;

        public CustomActionsForm(WebPublicationForm owner)
        {
            Text = "Custom Actions";
            CAAssemblyText = Add(new TextBox(), "Assembly");
            CAClassNameDropDown = Add(new ComboBox(), "Class Name Drop Down");
            CAUseForAU = Add(new CheckBox(), "Use For AU");
            CAUseForDownloader = Add(new CheckBox(), "Use For Downloader");
        }
    }
}
