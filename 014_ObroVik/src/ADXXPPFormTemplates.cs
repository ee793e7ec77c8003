/*
 * Supplies source text templates as arrays of lines, one static method per year and language pair,
 * for a form built on ObroVik.PP.OBDELIXPowerPointTaskPane. Each such form has a main file and a
 * designer partial file. Only the 2005 C# and VB methods return text, and every other method
 * returns a new empty array. Each filled method writes lines into a 1000-slot buffer with a
 * running index, then copies exactly that many lines into a right-sized array. No state is shared
 * between calls, so the methods may be called in any order, and each call returns fresh arrays.
 */
using System;

namespace ObroVik
{
    class ADXXPPFormTemplates
    {
        /// <summary>
        /// Returns a zero-length array rather than null, so a caller can loop over the result and
        /// simply get no lines.
        /// </summary>
        public static string[] t2003_CSharp()
        {
            string[] arr = new string[0];
            return arr;
        }

        public static string[] t2003_VB()
        {
            string[] arr = new string[0];
            return arr;
        }

        public static string[] t2003_JSharp()
        {
            string[] arr = new string[0];
            return arr;
        }

        public static string[] t2003_Cpp()
        {
            string[] arr = new string[0];
            return arr;
        }

        public static string[] t2003_CppH()
        {
            string[] arr = new string[0];
            return arr;
        }

        public static string[] t2003_Chrome()
        {
            string[] arr = new string[0];
            return arr;
        }

        /// <summary>
        /// Builds the main C# file, which declares the base class and a constructor that calls
        /// InitializeComponent. That method is defined only in the text from t2005_CSharp_Designer,
        /// so the two outputs belong together.
        /// </summary>
        public static string[] t2005_CSharp()
        {
            // The fixed 1000-slot buffer caps a template at 1000 lines; writing a 1001st line
            // would throw IndexOutOfRangeException.
            string[] arr = new string[1000];
            // After each write, i holds the count of lines written so far, so it is also the index
            // of the next free slot.
            int i = 0;

            arr[i++] = "using System;";
            arr[i++] = "using System.Drawing;";
            arr[i++] = "using System.Windows.Forms;";
            arr[i++] = "using System.Runtime.InteropServices;";
            arr[i++] = "using ObroVik.PP;";
            // Blank lines in every template are two spaces rather than an empty string.
            arr[i++] = "  ";
            // The literal tokens [%namespace%] and [%filenamebase%] are returned exactly as
            // written; nothing in this class replaces them.
            arr[i++] = "namespace [%namespace%]";
            arr[i++] = "{";
            arr[i++] = "    public partial class [%filenamebase%] : ObroVik.PP.OBDELIXPowerPointTaskPane";
            arr[i++] = "    {";
            arr[i++] = "        public [%filenamebase%]()";
            arr[i++] = "        {";
            arr[i++] = "            InitializeComponent();";
            arr[i++] = "        }";
            arr[i++] = "    }";
            arr[i++] = "}";

            // Trims the buffer to the lines actually written: here 16 writes leave i at 16, so the
            // result has 16 entries and none of the unused null slots.
            string[] _arr = new string[i];
            for (int k = 0; k < i; k++)
            {
                _arr[k] = arr[k];
            }
            return _arr;
        }

        /// <summary>
        /// Builds the C# designer partial, with the components container, the Dispose override and
        /// InitializeComponent. The base class is not repeated here because the partial in
        /// t2005_CSharp already names it.
        /// </summary>
        public static string[] t2005_CSharp_Designer()
        {
            string[] arr = new string[1000];
            int i = 0;

            arr[i++] = "namespace [%namespace%]";
            arr[i++] = "{";
            arr[i++] = "    partial class [%filenamebase%]";
            arr[i++] = "    {";
            arr[i++] = "        /// <summary>";
            arr[i++] = "        /// Required designer variable.";
            arr[i++] = "        /// </summary>";
            arr[i++] = "        private System.ComponentModel.IContainer components = null;";
            arr[i++] = "  ";
            arr[i++] = "        /// <summary>";
            arr[i++] = "        /// Clean up any resources being used.";
            arr[i++] = "        /// </summary>";
            arr[i++] = "        protected override void Dispose(bool disposing)";
            arr[i++] = "        {";
            arr[i++] = "            if (disposing)";
            arr[i++] = "            {";
            arr[i++] = "                if (components != null)";
            arr[i++] = "                {";
            arr[i++] = "                    components.Dispose();";
            arr[i++] = "                }";
            arr[i++] = "            }";
            arr[i++] = "            base.Dispose(disposing);";
            arr[i++] = "        }";
            arr[i++] = "  ";
            arr[i++] = "        #region Designer generated code";
            arr[i++] = "        /// <summary>";
            arr[i++] = "        /// Required method for Designer support - do not modify";
            arr[i++] = "        /// the contents of this method with the code editor.";
            arr[i++] = "        /// </summary>";
            arr[i++] = "        private void InitializeComponent()";
            arr[i++] = "        {";
            arr[i++] = "            //";
            arr[i++] = "            //[%filenamebase%]";
            arr[i++] = "            //";
            // The generated form starts at 300 by 300 with no border, and both its Name and Text
            // are set to the file-name token.
            arr[i++] = "            this.ClientSize = new System.Drawing.Size(300, 300);";
            arr[i++] = "            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;";
            arr[i++] = "            this.Name = \"[%filenamebase%]\";";
            arr[i++] = "            this.Text = \"[%filenamebase%]\";";
            arr[i++] = "        }";
            arr[i++] = "        #endregion";
            arr[i++] = "    }";
            arr[i++] = "}";

            // 42 lines are written above, so i is 42 and the returned array holds 42 entries.
            string[] _arr = new string[i];
            for (int k = 0; k < i; k++)
            {
                _arr[k] = arr[k];
            }
            return _arr;
        }

        /// <summary>
        /// Builds the main VB file, whose constructor calls MyBase.New and then
        /// InitializeComponent. Unlike the C# pair, this text names no base class; the Inherits
        /// line is only in t2005_VB_Designer.
        /// </summary>
        public static string[] t2005_VB()
        {
            string[] arr = new string[1000];
            int i = 0;

            arr[i++] = "Imports System.Runtime.InteropServices";
            arr[i++] = "Imports ObroVik.PP";
            arr[i++] = "  ";
            arr[i++] = "Public Class [%filenamebase%]";
            arr[i++] = "  ";
            arr[i++] = "    Public Sub New()";
            arr[i++] = "        MyBase.New()";
            arr[i++] = "  ";
            arr[i++] = "        InitializeComponent()";
            arr[i++] = "  ";
            arr[i++] = "    End Sub";
            arr[i++] = "  ";
            arr[i++] = "End Class";

            // Same trimming as the other templates: 13 writes give a 13-line result.
            string[] _arr = new string[i];
            for (int k = 0; k < i; k++)
            {
                _arr[k] = arr[k];
            }
            return _arr;
        }

        /// <summary>
        /// Builds the VB designer partial, which carries the DesignerGenerated attribute, the
        /// Inherits clause, Dispose, the components field and InitializeComponent.
        /// </summary>
        public static string[] t2005_VB_Designer()
        {
            string[] arr = new string[1000];
            int i = 0;

            // The trailing " _" is VB's line-continuation, which joins each attribute line to the
            // declaration on the next line.
            arr[i++] = "<Global.Microsoft.VisualBasic.CompilerServices.DesignerGenerated()> _";
            arr[i++] = "Partial Class [%filenamebase%]";
            arr[i++] = "    Inherits ObroVik.PP.OBDELIXPowerPointTaskPane";
            arr[i++] = "  ";
            arr[i++] = "    'Form overrides dispose to clean up the component list.";
            arr[i++] = "    <System.Diagnostics.DebuggerNonUserCode()> _";
            arr[i++] = "    Protected Overloads Overrides Sub Dispose(ByVal disposing As Boolean)";
            arr[i++] = "        If disposing Then";
            arr[i++] = "            If Not (components Is Nothing) Then";
            arr[i++] = "                components.Dispose()";
            arr[i++] = "            End If";
            arr[i++] = "        End If";
            arr[i++] = "        MyBase.Dispose(disposing)";
            arr[i++] = "    End Sub";
            arr[i++] = "  ";
            arr[i++] = "    'Required by the Windows Form Designer";
            arr[i++] = "    Private components As System.ComponentModel.IContainer";
            arr[i++] = "  ";
            arr[i++] = "    'NOTE: The following procedure is required by the Windows Form Designer";
            arr[i++] = "    'It can be modified using the Windows Form Designer.";
            arr[i++] = "    'Do not modify it using the code editor.";
            arr[i++] = "    <System.Diagnostics.DebuggerStepThrough()> _";
            arr[i++] = "    Private Sub InitializeComponent()";
            arr[i++] = "        '";
            arr[i++] = "        '[%filenamebase%]";
            arr[i++] = "        '";
            arr[i++] = "        Me.ClientSize = New System.Drawing.Size(300, 300)";
            arr[i++] = "        Me.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None";
            arr[i++] = "        Me.Name = \"[%filenamebase%]\"";
            arr[i++] = "        Me.Text = \"[%filenamebase%]\"";
            arr[i++] = "    End Sub";
            arr[i++] = "  ";
            arr[i++] = "End Class";

            // 33 lines are written above, so the returned array has 33 entries.
            string[] _arr = new string[i];
            for (int k = 0; k < i; k++)
            {
                _arr[k] = arr[k];
            }
            return _arr;
        }

        /// <summary>
        /// Like the 2003 methods, these 2005 J#, C++, header and Chrome entries return empty
        /// arrays, so no file text exists for them.
        /// </summary>
        public static string[] t2005_JSharp()
        {
            string[] arr = new string[0];
            return arr;
        }

        public static string[] t2005_Cpp()
        {
            string[] arr = new string[0];
            return arr;
        }

        public static string[] t2005_CppH()
        {
            string[] arr = new string[0];
            return arr;
        }

        public static string[] t2005_Chrome()
        {
            string[] arr = new string[0];
            return arr;
        }

        /// <summary>
        /// t2003_D9 and t2005_D10 likewise return empty, non-null arrays.
        /// </summary>
        public static string[] t2003_D9()
        {
            string[] arr = new string[0];
            return arr;
        }

        public static string[] t2005_D10()
        {
            string[] arr = new string[0];
            return arr;
        }
    }
}
