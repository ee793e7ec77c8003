/*
 * Builds the text of new source files for forms and task panes as arrays of lines, chosen by an
 * integer code. GetTemplate is the single entry point: it maps the code to one static method on a
 * host-specific template class and returns that method's array unchanged. Each template method
 * that emits text fills a 1000-slot buffer one line at a time, then copies the used part into an
 * array of exact length. The other template methods in this file return an empty array. The
 * returned lines still contain the [%namespace%] and [%filenamebase%] markers, which the caller
 * must replace before writing a file. No state is shared between calls, and every template method
 * in this file builds a new array on each call.
 */
using System;

namespace ObroVik
{
    #region TemplateGenerator
    /// <summary>
    /// Holds only the static dispatch method and no fields, so calls can come in any order and be
    /// repeated freely.
    /// </summary>
    internal class TemplateGenerator
    {
        /// <summary>
        /// Maps a numeric template code to the lines of one source file. In the four-digit codes
        /// the first digit picks the host class (5 OBDELIXOlFolderFormTemplates, 6 ADXXXLFormTemplates,
        /// 7 ADXXWDFormTemplates, 8 ADXXPPFormTemplates). The second digit picks the language (1
        /// C#, 2 VB, 3 J#, 4 C++, 5 C++ header, 6 D9/D10, 8 Chrome). The last two digits pick the
        /// version (01 for 2003, 02 for 2005). A trailing extra 1 selects the companion file of a
        /// 2005 template. For example, 6102 is the Excel C# 2005 code file and 61021 is its
        /// designer file.
        /// </summary>
        public static string[] GetTemplate(int Template)
        {
            // The cases cover host digits 5 to 8 and language digits 1 to 6 and 8. A code with
            // language digit 7, a three-digit or six-digit code, zero, or a negative number
            // matches no case. Five-digit companion codes exist only for 2005 C#, VB and C++, so
            // 51021 works but 53021 or 51011 does not.
            switch (Template)
            {
                #region 2003
                // In this block every code ends in 01 and no companion code exists. Codes with
                // language digit 6 are not here; they are in the Dot Net block below.
                case 5101: return OBDELIXOlFolderFormTemplates.t2003_CSharp();
                case 5201: return OBDELIXOlFolderFormTemplates.t2003_VB();
                case 5301: return OBDELIXOlFolderFormTemplates.t2003_JSharp();
                case 5401: return OBDELIXOlFolderFormTemplates.t2003_Cpp();
                case 5501: return OBDELIXOlFolderFormTemplates.t2003_CppH();
                case 5801: return OBDELIXOlFolderFormTemplates.t2003_Chrome();
                case 6101: return ADXXXLFormTemplates.t2003_CSharp();
                case 6201: return ADXXXLFormTemplates.t2003_VB();
                case 6301: return ADXXXLFormTemplates.t2003_JSharp();
                case 6401: return ADXXXLFormTemplates.t2003_Cpp();
                case 6501: return ADXXXLFormTemplates.t2003_CppH();
                case 6801: return ADXXXLFormTemplates.t2003_Chrome();
                case 7101: return ADXXWDFormTemplates.t2003_CSharp();
                case 7201: return ADXXWDFormTemplates.t2003_VB();
                case 7301: return ADXXWDFormTemplates.t2003_JSharp();
                case 7401: return ADXXWDFormTemplates.t2003_Cpp();
                case 7501: return ADXXWDFormTemplates.t2003_CppH();
                case 7801: return ADXXWDFormTemplates.t2003_Chrome();
                case 8101: return ADXXPPFormTemplates.t2003_CSharp();
                case 8201: return ADXXPPFormTemplates.t2003_VB();
                case 8301: return ADXXPPFormTemplates.t2003_JSharp();
                case 8401: return ADXXPPFormTemplates.t2003_Cpp();
                case 8501: return ADXXPPFormTemplates.t2003_CppH();
                case 8801: return ADXXPPFormTemplates.t2003_Chrome();
                #endregion
                #region 2005
                case 5102: return OBDELIXOlFolderFormTemplates.t2005_CSharp();
                case 51021: return OBDELIXOlFolderFormTemplates.t2005_CSharp_Designer();
                case 5202: return OBDELIXOlFolderFormTemplates.t2005_VB();
                case 52021: return OBDELIXOlFolderFormTemplates.t2005_VB_Designer();
                case 5302: return OBDELIXOlFolderFormTemplates.t2005_JSharp();
                case 5402: return OBDELIXOlFolderFormTemplates.t2005_Cpp();
                // For C++ the trailing 1 gives the header template rather than a designer file:
                // 54021 maps to t2005_CppH. In the 2003 block the header has its own language
                // digit instead, as in 5501.
                case 54021: return OBDELIXOlFolderFormTemplates.t2005_CppH();
                case 5802: return OBDELIXOlFolderFormTemplates.t2005_Chrome();
                case 6102: return ADXXXLFormTemplates.t2005_CSharp();
                case 61021: return ADXXXLFormTemplates.t2005_CSharp_Designer();
                case 6202: return ADXXXLFormTemplates.t2005_VB();
                case 62021: return ADXXXLFormTemplates.t2005_VB_Designer();
                case 6302: return ADXXXLFormTemplates.t2005_JSharp();
                case 6402: return ADXXXLFormTemplates.t2005_Cpp();
                case 64021: return ADXXXLFormTemplates.t2005_CppH();
                case 6802: return ADXXXLFormTemplates.t2005_Chrome();
                case 7102: return ADXXWDFormTemplates.t2005_CSharp();
                case 71021: return ADXXWDFormTemplates.t2005_CSharp_Designer();
                case 7202: return ADXXWDFormTemplates.t2005_VB();
                case 72021: return ADXXWDFormTemplates.t2005_VB_Designer();
                case 7302: return ADXXWDFormTemplates.t2005_JSharp();
                case 7402: return ADXXWDFormTemplates.t2005_Cpp();
                case 74021: return ADXXWDFormTemplates.t2005_CppH();
                case 7802: return ADXXWDFormTemplates.t2005_Chrome();
                case 8102: return ADXXPPFormTemplates.t2005_CSharp();
                case 81021: return ADXXPPFormTemplates.t2005_CSharp_Designer();
                case 8202: return ADXXPPFormTemplates.t2005_VB();
                case 82021: return ADXXPPFormTemplates.t2005_VB_Designer();
                case 8302: return ADXXPPFormTemplates.t2005_JSharp();
                case 8402: return ADXXPPFormTemplates.t2005_Cpp();
                case 84021: return ADXXPPFormTemplates.t2005_CppH();
                case 8802: return ADXXPPFormTemplates.t2005_Chrome();
                #endregion
                #region Dot Net
                // D9 is paired with the 01 suffix and D10 with 02, so 6601 returns
                // ADXXXLFormTemplates.t2003_D9 and 6602 returns its t2005_D10.
                case 5601: return OBDELIXOlFolderFormTemplates.t2003_D9();
                case 5602: return OBDELIXOlFolderFormTemplates.t2005_D10();
                case 6601: return ADXXXLFormTemplates.t2003_D9();
                case 6602: return ADXXXLFormTemplates.t2005_D10();
                case 7601: return ADXXWDFormTemplates.t2003_D9();
                case 7602: return ADXXWDFormTemplates.t2005_D10();
                case 8601: return ADXXPPFormTemplates.t2003_D9();
                case 8602: return ADXXPPFormTemplates.t2005_D10();
                    #endregion
            }
            // Reached for any code without a case. Many listed codes also return an empty array,
            // for example 5101 or 6302, because their template methods emit no lines. An empty
            // result alone therefore does not tell an unknown code from a known one.
            return new string[0];
        }
    }
    #endregion
    /// <summary>
    /// Template bodies whose generated class derives from ObroVik.OL.OBDELIXOlForm, reached through
    /// GetTemplate codes that begin with 5. Only the four 2005 C# and VB methods emit lines; every
    /// other method here returns a new empty array.
    /// </summary>
    internal class OBDELIXOlFolderFormTemplates
    {
        /// <summary>
        /// Returns a new zero-length array on each call, and GetTemplate passes it through, so the
        /// caller receives no lines for code 5101.
        /// </summary>
        public static string[] t2003_CSharp()
        {
            return new string[0];
        }

        public static string[] t2003_VB()
        {
            return new string[0];
        }

        public static string[] t2003_JSharp()
        {
            return new string[0];
        }

        public static string[] t2003_Cpp()
        {
            return new string[0];
        }

        public static string[] t2003_CppH()
        {
            return new string[0];
        }

        public static string[] t2003_Chrome()
        {
            return new string[0];
        }

        /// <summary>
        /// Emits the user-editable C# half of the partial form class, 16 lines. This half declares
        /// the base type, and its constructor calls InitializeComponent, which only the designer
        /// half from t2005_CppH's sibling t2005_CSharp_Designer defines. The outputs for codes 5102
        /// and 51021 must therefore be generated together for the result to compile.
        /// </summary>
        public static string[] t2005_CSharp()
        {
            // The 1000 slots only need to exceed the number of lines written, and every slot from
            // l upward stays null. Writing more than 1000 lines would throw
            // IndexOutOfRangeException at the 1001st assignment.
            string[] S = new string[1000];
            // l is both the index of the next free slot and, after the last assignment, the count
            // of lines written, because each S[l++] stores first and increments afterwards.
            int l = 0;

            S[l++] = "using System;";
            S[l++] = "using System.Drawing;";
            S[l++] = "using System.Windows.Forms;";
            S[l++] = "using System.Runtime.InteropServices;";
            S[l++] = "using ObroVik.OL;";
            // Blank lines are stored as two spaces rather than an empty string, so every element
            // of the result is non-empty.
            S[l++] = "  ";
            // The markers stay literal here. The file name base becomes both the class name and
            // the constructor name, so after substitution it must be a valid C# identifier.
            S[l++] = "namespace [%namespace%]";
            S[l++] = "{";
            S[l++] = "    public partial class [%filenamebase%] : ObroVik.OL.OBDELIXOlForm";
            S[l++] = "    {";
            S[l++] = "        public [%filenamebase%]()";
            S[l++] = "        {";
            S[l++] = "            InitializeComponent();";
            S[l++] = "        }";
            S[l++] = "    }";
            S[l++] = "}";


            // Trims the result to exactly l elements, so for this method N has length 16 and holds
            // no trailing nulls. Callers can write every element without a null check.
            string[] N = new string[l];
            for (int k = 0; k < l; k++)
            {
                N[k] = S[k];
            }
            return N;
        }

        /// <summary>
        /// Emits the designer half, 43 lines. It declares the components container, overrides
        /// Dispose to release it, and defines InitializeComponent. It repeats the partial class
        /// name but not the base type, which C# takes from the other half.
        /// </summary>
        public static string[] t2005_CSharp_Designer()
        {
            string[] S = new string[1000];
            int l = 0;

            S[l++] = "namespace [%namespace%]";
            S[l++] = "{";
            S[l++] = "    partial class [%filenamebase%]";
            S[l++] = "    {";
            S[l++] = "        /// <summary>";
            S[l++] = "        /// Required designer variable.";
            S[l++] = "        /// </summary>";
            S[l++] = "        private System.ComponentModel.IContainer components = null;";
            // Both consecutive blank lines are emitted. The Excel and Word versions have only one
            // here, so their designer output is 42 lines.
            S[l++] = "  ";
            S[l++] = "  ";
            S[l++] = "        /// <summary>";
            S[l++] = "        /// Clean up any resources being used.";
            S[l++] = "        /// </summary>";
            S[l++] = "        protected override void Dispose(bool disposing)";
            S[l++] = "        {";
            S[l++] = "            if (disposing)";
            S[l++] = "            {";
            S[l++] = "                if (components != null)";
            S[l++] = "                {";
            S[l++] = "                    components.Dispose();";
            S[l++] = "                }";
            S[l++] = "            }";
            S[l++] = "            base.Dispose(disposing);";
            S[l++] = "        }";
            S[l++] = "  ";
            S[l++] = "        #region Designer generated code";
            S[l++] = "        /// <summary>";
            S[l++] = "        /// Required method for Designer support - do not modify";
            S[l++] = "        /// the contents of this method with the code editor.";
            S[l++] = "        /// </summary>";
            S[l++] = "        private void InitializeComponent()";
            S[l++] = "        {";
            S[l++] = "            //";
            S[l++] = "            // [%filenamebase%]";
            S[l++] = "            //";
            // These four assignments give every generated form a fixed 300 by 300 client size and
            // no border. The name marker sits inside quotes, so after substitution Name and Text
            // become the same string literal.
            S[l++] = "            this.ClientSize = new System.Drawing.Size(300, 300);";
            S[l++] = "            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;";
            S[l++] = "            this.Name = \"[%filenamebase%]\";";
            S[l++] = "            this.Text = \"[%filenamebase%]\";";
            S[l++] = "        }";
            S[l++] = "        #endregion";
            S[l++] = "    }";
            S[l++] = "}";

            string[] N = new string[l];
            for (int k = 0; k < l; k++)
            {
                N[k] = S[k];
            }
            return N;
        }

        /// <summary>
        /// Emits the VB code half, 13 lines. Unlike the C# version it has no namespace marker and
        /// no Inherits clause. The base class is declared only in the designer half from
        /// t2005_VB_Designer, so code 5202 without 52021 yields a class with no base.
        /// </summary>
        public static string[] t2005_VB()
        {
            string[] S = new string[1000];
            int l = 0;

            S[l++] = "Imports System.Runtime.InteropServices";
            S[l++] = "Imports ObroVik.OL";
            S[l++] = "  ";
            S[l++] = "Public Class [%filenamebase%]";
            S[l++] = "  ";
            S[l++] = "    Public Sub New()";
            // VB requires an explicit MyBase.New call to be the first statement of a constructor,
            // so it must stay ahead of InitializeComponent().
            S[l++] = "        MyBase.New()";
            S[l++] = "  ";
            S[l++] = "        InitializeComponent()";
            S[l++] = "  ";
            S[l++] = "    End Sub";
            S[l++] = "  ";
            S[l++] = "End Class";

            string[] N = new string[l];
            for (int k = 0; k < l; k++)
            {
                N[k] = S[k];
            }
            return N;
        }

        /// <summary>
        /// Emits the VB designer half, 32 lines, marked DesignerGenerated. It carries the Inherits
        /// line naming ObroVik.OL.OBDELIXOlForm and the components field that the Dispose override
        /// releases.
        /// </summary>
        public static string[] t2005_VB_Designer()
        {
            string[] S = new string[1000];
            int l = 0;
            // The attribute ends in a space and underscore, the VB line continuation, so the
            // Partial Class line must follow it directly in the output.
            S[l++] = "<Global.Microsoft.VisualBasic.CompilerServices.DesignerGenerated()> _";
            S[l++] = "Partial Class [%filenamebase%]";
            S[l++] = "    Inherits ObroVik.OL.OBDELIXOlForm";
            S[l++] = "  ";
            S[l++] = "    'Form overrides dispose to clean up the component list.";
            S[l++] = "    <System.Diagnostics.DebuggerNonUserCode()> _";
            S[l++] = "    Protected Overloads Overrides Sub Dispose(ByVal disposing As Boolean)";
            S[l++] = "        If disposing Then";
            S[l++] = "            If Not (components Is Nothing) Then";
            S[l++] = "                components.Dispose()";
            S[l++] = "            End If";
            S[l++] = "        End If";
            S[l++] = "        MyBase.Dispose(disposing)";
            S[l++] = "    End Sub";
            S[l++] = "  ";
            S[l++] = "    'Required by the Windows Form Designer";
            S[l++] = "    Private components As System.ComponentModel.IContainer";
            S[l++] = "  ";
            S[l++] = "    'NOTE: The following procedure is required by the Windows Form Designer";
            S[l++] = "    'It can be modified using the Windows Form Designer.";
            S[l++] = "    'Do not modify it using the code editor.";
            // Here the DebuggerStepThrough attribute and the Sub header share one line. The Excel
            // and Word versions split them with a continuation, which is why those methods return
            // 33 lines.
            S[l++] = "    <System.Diagnostics.DebuggerStepThrough()> Private Sub InitializeComponent()";
            S[l++] = "        '";
            S[l++] = "        '[%filenamebase%]";
            S[l++] = "        '";
            S[l++] = "        Me.ClientSize = New System.Drawing.Size(300, 300)";
            S[l++] = "        Me.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None";
            S[l++] = "        Me.Name = \"[%filenamebase%]\"";
            S[l++] = "        Me.Text = \"[%filenamebase%]\"";
            S[l++] = "    End Sub";
            S[l++] = "  ";
            S[l++] = "End Class";
            // Same copy-out step as in the C# methods: N gets exactly 32 elements.
            string[] N = new string[l];
            for (int k = 0; k < l; k++)
            {
                N[k] = S[k];
            }
            return N;
        }

        /// <summary>
        /// This method and the ones after it in this class return new empty arrays. Codes 5302,
        /// 5402, 54021, 5802, 5601 and 5602 therefore give the caller nothing to write.
        /// </summary>
        public static string[] t2005_JSharp()
        {
            return new string[0];
        }

        public static string[] t2005_Cpp()
        {
            return new string[0];
        }

        public static string[] t2005_CppH()
        {
            return new string[0];
        }

        public static string[] t2005_Chrome()
        {
            return new string[0];
        }

        public static string[] t2003_D9()
        {
            return new string[0];
        }

        public static string[] t2005_D10()
        {
            return new string[0];
        }
    }

    /// <summary>
    /// Same layout as the Outlook templates, except the base class is ObroVik.XL.OBDELIXExcelTaskPane
    /// and the imported namespace is ObroVik.XL.
    /// </summary>
    internal class ADXXXLFormTemplates
    {
        /// <summary>
        /// Like every 2003 method in this class, it returns a new empty array. The 2003 codes 6101,
        /// 6201, 6301, 6401, 6501 and 6801 therefore produce no lines.
        /// </summary>
        public static string[] t2003_CSharp()
        {
            return new string[0];
        }

        public static string[] t2003_VB()
        {
            return new string[0];
        }

        public static string[] t2003_JSharp()
        {
            return new string[0];
        }

        public static string[] t2003_Cpp()
        {
            return new string[0];
        }

        public static string[] t2003_CppH()
        {
            return new string[0];
        }

        public static string[] t2003_Chrome()
        {
            return new string[0];
        }

        /// <summary>
        /// Produces 16 lines for code 6102 and is paired with 61021. As with the Outlook pair,
        /// InitializeComponent is defined only in the designer output.
        /// </summary>
        public static string[] t2005_CSharp()
        {
            string[] S = new string[1000];
            int l = 0;

            S[l++] = "using System;";
            S[l++] = "using System.Drawing;";
            S[l++] = "using System.Windows.Forms;";
            S[l++] = "using System.Runtime.InteropServices;";
            S[l++] = "using ObroVik.XL;";
            S[l++] = "  ";
            S[l++] = "namespace [%namespace%]";
            // The opening brace line carries two trailing spaces. C# ignores them, so the compiled
            // result matches the other C# code templates.
            S[l++] = "{  ";
            S[l++] = "    public partial class [%filenamebase%] : ObroVik.XL.OBDELIXExcelTaskPane";
            S[l++] = "    {";
            S[l++] = "        public [%filenamebase%]()";
            S[l++] = "        {";
            S[l++] = "            InitializeComponent();";
            S[l++] = "        }";
            S[l++] = "    }";
            S[l++] = "}";

            string[] N = new string[l];
            for (int k = 0; k < l; k++)
            {
                N[k] = S[k];
            }
            return N;
        }

        /// <summary>
        /// Designer half for code 61021, 42 lines. Its only difference in length from the Outlook
        /// designer is a single blank line after the components field instead of two.
        /// </summary>
        public static string[] t2005_CSharp_Designer()
        {
            string[] S = new string[1000];
            int l = 0;

            S[l++] = "namespace [%namespace%]";
            S[l++] = "{";
            S[l++] = "    partial class [%filenamebase%]";
            S[l++] = "    {";
            S[l++] = "        /// <summary>";
            S[l++] = "        /// Required designer variable.";
            S[l++] = "        /// </summary>";
            S[l++] = "        private System.ComponentModel.IContainer components = null;";
            S[l++] = "  ";
            S[l++] = "        /// <summary>";
            S[l++] = "        /// Clean up any resources being used.";
            S[l++] = "        /// </summary>";
            S[l++] = "        protected override void Dispose(bool disposing)";
            S[l++] = "        {";
            S[l++] = "            if (disposing)";
            S[l++] = "            {";
            S[l++] = "                if (components != null)";
            S[l++] = "                {";
            S[l++] = "                    components.Dispose();";
            S[l++] = "                }";
            S[l++] = "            }";
            S[l++] = "            base.Dispose(disposing);";
            S[l++] = "        }";
            S[l++] = "  ";
            S[l++] = "        #region Designer generated code";
            S[l++] = "        /// <summary>";
            S[l++] = "        /// Required method for Designer support - do not modify";
            S[l++] = "        /// the contents of this method with the code editor.";
            S[l++] = "        /// </summary>";
            S[l++] = "        private void InitializeComponent()";
            S[l++] = "        {";
            S[l++] = "            //";
            S[l++] = "            // [%filenamebase%]";
            S[l++] = "            //";
            S[l++] = "            this.ClientSize = new System.Drawing.Size(300, 300);";
            S[l++] = "            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;";
            S[l++] = "            this.Name = \"[%filenamebase%]\";";
            S[l++] = "            this.Text = \"[%filenamebase%]\";";
            S[l++] = "        }";
            S[l++] = "        #endregion";
            S[l++] = "    }";
            S[l++] = "}";

            string[] N = new string[l];
            for (int k = 0; k < l; k++)
            {
                N[k] = S[k];
            }
            return N;
        }

        /// <summary>
        /// VB code half for 6202, 13 lines. As in the Outlook version, the base class
        /// ObroVik.XL.OBDELIXExcelTaskPane appears only in the designer half from code 62021.
        /// </summary>
        public static string[] t2005_VB()
        {
            string[] S = new string[1000];
            int l = 0;

            S[l++] = "Imports System.Runtime.InteropServices";
            S[l++] = "Imports ObroVik.XL";
            S[l++] = "  ";
            S[l++] = "Public Class [%filenamebase%]";
            S[l++] = "  ";
            S[l++] = "    Public Sub New()";
            S[l++] = "        MyBase.New()";
            S[l++] = "  ";
            S[l++] = "        InitializeComponent()";
            S[l++] = "  ";
            S[l++] = "    End Sub";
            S[l++] = "  ";
            S[l++] = "End Class";

            string[] N = new string[l];
            for (int k = 0; k < l; k++)
            {
                N[k] = S[k];
            }
            return N;
        }

        /// <summary>
        /// VB designer for 62021, 33 lines. It has one more line than the Outlook version because
        /// the DebuggerStepThrough attribute sits on its own line.
        /// </summary>
        public static string[] t2005_VB_Designer()
        {
            string[] S = new string[1000];
            int l = 0;
            S[l++] = "<Global.Microsoft.VisualBasic.CompilerServices.DesignerGenerated()> _";
            S[l++] = "Partial Class [%filenamebase%]";
            S[l++] = "    Inherits ObroVik.XL.OBDELIXExcelTaskPane";
            S[l++] = "  ";
            S[l++] = "    'Form overrides dispose to clean up the component list.";
            S[l++] = "    <System.Diagnostics.DebuggerNonUserCode()> _";
            S[l++] = "    Protected Overloads Overrides Sub Dispose(ByVal disposing As Boolean)";
            S[l++] = "        If disposing Then";
            S[l++] = "            If Not (components Is Nothing) Then";
            S[l++] = "                components.Dispose()";
            S[l++] = "            End If";
            S[l++] = "        End If";
            S[l++] = "        MyBase.Dispose(disposing)";
            S[l++] = "    End Sub";
            S[l++] = "  ";
            S[l++] = "    'Required by the Windows Form Designer";
            S[l++] = "    Private components As System.ComponentModel.IContainer";
            S[l++] = "  ";
            S[l++] = "    'NOTE: The following procedure is required by the Windows Form Designer";
            S[l++] = "    'It can be modified using the Windows Form Designer.";
            S[l++] = "    'Do not modify it using the code editor.";
            // The trailing space and underscore continue the attribute onto the Sub line, so these
            // two strings must stay adjacent and in this order.
            S[l++] = "    <System.Diagnostics.DebuggerStepThrough()> _";
            S[l++] = "    Private Sub InitializeComponent()";
            S[l++] = "        '";
            S[l++] = "        '[%filenamebase%]";
            S[l++] = "        '";
            S[l++] = "        Me.ClientSize = New System.Drawing.Size(300, 300)";
            S[l++] = "        Me.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None";
            S[l++] = "        Me.Name = \"[%filenamebase%]\"";
            S[l++] = "        Me.Text = \"[%filenamebase%]\"";
            S[l++] = "    End Sub";
            S[l++] = "  ";
            S[l++] = "End Class";
            string[] N = new string[l];
            for (int k = 0; k < l; k++)
            {
                N[k] = S[k];
            }
            return N;
        }

        /// <summary>
        /// From here on, the methods in this class return new empty arrays. This covers codes 6302,
        /// 6402, 64021, 6802, 6601 and 6602.
        /// </summary>
        public static string[] t2005_JSharp()
        {
            return new string[0];
        }

        public static string[] t2005_Cpp()
        {
            return new string[0];
        }

        public static string[] t2005_CppH()
        {
            return new string[0];
        }

        public static string[] t2005_Chrome()
        {
            return new string[0];
        }

        public static string[] t2003_D9()
        {
            return new string[0];
        }

        public static string[] t2005_D10()
        {
            return new string[0];
        }
    }

    /// <summary>
    /// Same layout again, for Word, with the base class ObroVik.WD.OBDELIXWordTaskPane and the
    /// imported namespace ObroVik.WD.
    /// </summary>
    internal class ADXXWDFormTemplates
    {
        /// <summary>
        /// All six 2003 methods for Word return new empty arrays. The codes 7101, 7201, 7301, 7401,
        /// 7501 and 7801 therefore yield no lines.
        /// </summary>
        public static string[] t2003_CSharp()
        {
            return new string[0];
        }

        public static string[] t2003_VB()
        {
            return new string[0];
        }

        public static string[] t2003_JSharp()
        {
            return new string[0];
        }

        public static string[] t2003_Cpp()
        {
            return new string[0];
        }

        public static string[] t2003_CppH()
        {
            return new string[0];
        }

        public static string[] t2003_Chrome()
        {
            return new string[0];
        }

        /// <summary>
        /// Word C# code half for 7102, 16 lines. It is paired with 71021, which supplies
        /// InitializeComponent.
        /// </summary>
        public static string[] t2005_CSharp()
        {
            string[] S = new string[1000];
            int l = 0;

            S[l++] = "using System;";
            S[l++] = "using System.Drawing;";
            S[l++] = "using System.Windows.Forms;";
            S[l++] = "using System.Runtime.InteropServices;";
            S[l++] = "using ObroVik.WD;";
            S[l++] = "  ";
            S[l++] = "namespace [%namespace%]";
            S[l++] = "{";
            // No space precedes the colon here. C# does not require one, so after substitution the
            // declaration is still valid.
            S[l++] = "    public partial class [%filenamebase%]: ObroVik.WD.OBDELIXWordTaskPane";
            S[l++] = "    {";
            S[l++] = "        public [%filenamebase%]()";
            S[l++] = "        {";
            S[l++] = "            InitializeComponent();";
            S[l++] = "        }";
            S[l++] = "    }";
            S[l++] = "}";

            string[] N = new string[l];
            for (int k = 0; k < l; k++)
            {
                N[k] = S[k];
            }
            return N;
        }

        /// <summary>
        /// Word designer half for 71021, 42 lines. Like the Excel version, it has a single blank
        /// line after the components field.
        /// </summary>
        public static string[] t2005_CSharp_Designer()
        {
            string[] S = new string[1000];
            int l = 0;

            S[l++] = "namespace [%namespace%]";
            S[l++] = "{";
            S[l++] = "    partial class [%filenamebase%]";
            S[l++] = "    {";
            S[l++] = "        /// <summary>";
            S[l++] = "        /// Required designer variable.";
            S[l++] = "        /// </summary>";
            S[l++] = "        private System.ComponentModel.IContainer components = null;";
            S[l++] = "  ";
            S[l++] = "        /// <summary>";
            S[l++] = "        /// Clean up any resources being used.";
            S[l++] = "        /// </summary>";
            S[l++] = "        protected override void Dispose(bool disposing)";
            S[l++] = "        {";
            S[l++] = "            if (disposing)";
            S[l++] = "            {";
            S[l++] = "                if (components != null)";
            S[l++] = "                {";
            S[l++] = "                    components.Dispose();";
            S[l++] = "                }";
            S[l++] = "            }";
            S[l++] = "            base.Dispose(disposing);";
            S[l++] = "        }";
            S[l++] = "  ";
            S[l++] = "        #region Designer generated code";
            S[l++] = "        /// <summary>";
            S[l++] = "        /// Required method for Designer support - do not modify";
            S[l++] = "        /// the contents of this method with the code editor.";
            S[l++] = "        /// </summary>";
            S[l++] = "        private void InitializeComponent()";
            S[l++] = "        {";
            S[l++] = "            //";
            // This line lacks the space after the slashes that the other designers have. It only
            // changes how the generated comment looks.
            S[l++] = "            //[%filenamebase%]";
            S[l++] = "            //";
            S[l++] = "            this.ClientSize = new System.Drawing.Size(300, 300);";
            S[l++] = "            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;";
            S[l++] = "            this.Name = \"[%filenamebase%]\";";
            S[l++] = "            this.Text = \"[%filenamebase%]\";";
            S[l++] = "        }";
            S[l++] = "        #endregion";
            S[l++] = "    }";
            S[l++] = "}";


            string[] N = new string[l];
            for (int k = 0; k < l; k++)
            {
                N[k] = S[k];
            }
            return N;
        }

        /// <summary>
        /// VB code half for 7202, 13 lines. The Inherits clause naming
        /// ObroVik.WD.OBDELIXWordTaskPane comes only from the designer output for 72021.
        /// </summary>
        public static string[] t2005_VB()
        {
            string[] S = new string[1000];
            int l = 0;

            S[l++] = "Imports System.Runtime.InteropServices";
            S[l++] = "Imports ObroVik.WD";
            S[l++] = "  ";
            S[l++] = "Public Class [%filenamebase%]";
            S[l++] = "  ";
            S[l++] = "    Public Sub New()";
            S[l++] = "        MyBase.New()";
            S[l++] = "  ";
            S[l++] = "        InitializeComponent()";
            S[l++] = "  ";
            S[l++] = "    End Sub";
            S[l++] = "  ";
            S[l++] = "End Class";

            string[] N = new string[l];
            for (int k = 0; k < l; k++)
            {
                N[k] = S[k];
            }
            return N;
        }

        /// <summary>
        /// VB designer for 72021, 33 lines. It matches the Excel version line for line apart from
        /// the Inherits target.
        /// </summary>
        public static string[] t2005_VB_Designer()
        {
            string[] S = new string[1000];
            int l = 0;
            S[l++] = "<Global.Microsoft.VisualBasic.CompilerServices.DesignerGenerated()> _";
            S[l++] = "Partial Class [%filenamebase%]";
            S[l++] = "    Inherits ObroVik.WD.OBDELIXWordTaskPane";
            S[l++] = "  ";
            S[l++] = "    'Form overrides dispose to clean up the component list.";
            S[l++] = "    <System.Diagnostics.DebuggerNonUserCode()> _";
            S[l++] = "    Protected Overloads Overrides Sub Dispose(ByVal disposing As Boolean)";
            S[l++] = "        If disposing Then";
            S[l++] = "            If Not (components Is Nothing) Then";
            S[l++] = "                components.Dispose()";
            S[l++] = "            End If";
            S[l++] = "        End If";
            S[l++] = "        MyBase.Dispose(disposing)";
            S[l++] = "    End Sub";
            S[l++] = "  ";
            S[l++] = "    'Required by the Windows Form Designer";
            S[l++] = "    Private components As System.ComponentModel.IContainer";
            S[l++] = "  ";
            S[l++] = "    'NOTE: The following procedure is required by the Windows Form Designer";
            S[l++] = "    'It can be modified using the Windows Form Designer.";
            S[l++] = "    'Do not modify it using the code editor.";
            S[l++] = "    <System.Diagnostics.DebuggerStepThrough()> _";
            S[l++] = "    Private Sub InitializeComponent()";
            S[l++] = "        '";
            S[l++] = "        '[%filenamebase%]";
            S[l++] = "        '";
            S[l++] = "        Me.ClientSize = New System.Drawing.Size(300, 300)";
            S[l++] = "        Me.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None";
            S[l++] = "        Me.Name = \"[%filenamebase%]\"";
            S[l++] = "        Me.Text = \"[%filenamebase%]\"";
            S[l++] = "    End Sub";
            S[l++] = "  ";
            S[l++] = "End Class";
            string[] N = new string[l];
            for (int k = 0; k < l; k++)
            {
                N[k] = S[k];
            }
            return N;
        }

        /// <summary>
        /// The remaining Word methods all return new empty arrays. Codes 7302, 7402, 74021, 7802,
        /// 7601 and 7602 therefore give the caller nothing to write.
        /// </summary>
        public static string[] t2005_JSharp()
        {
            return new string[0];
        }

        public static string[] t2005_Cpp()
        {
            return new string[0];
        }

        public static string[] t2005_CppH()
        {
            return new string[0];
        }

        public static string[] t2005_Chrome()
        {
            return new string[0];
        }

        public static string[] t2003_D9()
        {
            return new string[0];
        }

        public static string[] t2005_D10()
        {
            return new string[0];
        }
    }
}
