using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using ObroVik.Projects.Common;
using System.Runtime.InteropServices;

namespace ObroVik.SmartTag
{
	/// <summary>
	/// Represents the smart tag. 
	/// </summary>
	[ToolboxItem(false)]
	[ComVisible(false)]
	[DesignTimeVisible(true)]
	[OBDELIXToolBoxItem(typeof(ObroVik.SmartTag.OBDELIXSmartTag),
		 new string[] {"SmartTag.bmp", "SmartTag-11.bmp"})]
	[Designer("ObroVik.Design.OBDELIXSmartTagDesigner, ObroVik.Design.2005")]
	[DesignerSerializer("ObroVik.Design.OBDELIXLocalizedStringsCodeDomSerializer, ObroVik.Design.2005", "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design")]
	public sealed class OBDELIXSmartTag : Component
	{
		private System.ComponentModel.Container components = null;
		private OBDELIXLocalizedList caption = null;
		private OBDELIXSmartTagActionCollection actions;
		private OBDELIXSmartTagKindType kind;
		private OBDELIXRecognizedWordCollection recognizedWords;
		private string downloadURL = "";
		private string obdelixTag = "";

		/// <summary>
		/// Occurs when the smart tag has been recognized. Use this event to change the list of actions according to the current context.
		/// </summary>
		[Description("Occurs when the smart tag has been recognized. Use this event to change the list of actions according to the current context.")]
		public event System.EventHandler ActionNeeded;
		/// <summary>
		/// Occurs when the user clicks the Property button on the AutoCorrect dialog box.
		/// </summary>
		[Description("Occurs when the user clicks the Property button on the AutoCorrect dialog box.")]
		public event ObroVik.SmartTag.OBDELIXSmartTagPropertyPage_EventHandler PropertyPage;
		/// <summary>
		/// Occurs when the host application calls the smart tag recognizer and if the type of the smart tag recognizer is ktCustom.
		/// </summary>
		[Description("Occurs when the host application calls the smart tag recognizer and if the type of the smart tag recognizer is ktCustom.")]
		public event ObroVik.SmartTag.OBDELIXSmartTagRecognize_EventHandler Recognize;
		/// <summary>
		/// Occurs when the smart tag is recognized.
		/// </summary>
		[Description("Occurs when the smart tag is recognized.")]
		public event ObroVik.SmartTag.OBDELIXSmartTagRecognized_EventHandler Recognized;

		/// <summary>
		/// Creates a smart tag object.
		/// </summary>
		public OBDELIXSmartTag(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}

		public OBDELIXSmartTag()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			InitializeComponent();
		}
		// Runs once per process, before the first instance is created, to adjust the attributes of
		// this type.
		static OBDELIXSmartTag()
		{
			ObroVik.Projects.Common.Utilities.UpdateTypeAttributes(typeof(ObroVik.SmartTag.OBDELIXSmartTag));
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Clears the words and captions instead of disposing them. InitializeComponent has
			// created all three collections, so none of them is null here.
			if( disposing )
			{
				actions.Dispose();
				recognizedWords.Clear();
				caption.Clear();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.actions = new ObroVik.SmartTag.OBDELIXSmartTagActionCollection(this);
			this.recognizedWords = new OBDELIXRecognizedWordCollection(this);
			this.caption = new OBDELIXLocalizedList();
		}
		#endregion
	
		/// <summary>
		/// Returns or sets a string representing the Uniform Resource Locator (URL) for the smart tag. 
		/// </summary>
		[DefaultValue("")]
		[Browsable(true)]
		[Description("Returns or sets a string representing the Uniform Resource Locator (URL) for the smart tag.")]
		public string DownloadURL
		{
			get
			{
				return this.downloadURL;
			}
			set
			{
				this.downloadURL = value;
			}
		}

		/// <summary>
		/// The caption of the smart tag.
		/// </summary>
		[Browsable(true)]
		[Description("The caption of the smart tag.")]
		[TypeConverter("ObroVik.Design.OBDELIXLocalizedStringsConverter, ObroVik.Design.2005")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public OBDELIXLocalizedList Caption
		{
			get
			{
				return this.caption;
			}
			// Assigning null replaces the list with a new empty one, so Caption never returns
			// null.
			set
			{
				this.caption = value;
				if(this.caption == null)
				{
					this.caption = new OBDELIXLocalizedList();
				}
			}
		}

		/// <summary>
		/// A string value that uniquely identifies the smart tag.
		/// </summary>
		[DefaultValue("")]
		[Description("A string value that uniquely identifies the smart tag.")]
		[Browsable(true)]
		public string OBDELIXTag
		{
			get
			{
				return this.obdelixTag;
			}
			// All spaces are removed from the tag, for example "My Tag 1" becomes "MyTag1". A null
			// value throws here.
			set
			{
				this.obdelixTag = value.Replace(" ","");
			}
		}

		/// <summary>
		/// The smart tag's action list.
		/// </summary>
		[Browsable(true)]
		[Description("The smart tag's action list.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ObroVik.SmartTag.OBDELIXSmartTagActionCollection Actions
		{
			get
			{
				return this.actions;
			}
		}

		/// <summary> 
		/// The type of the smart tag recognizer.
		/// </summary>
		[DefaultValue(ObroVik.SmartTag.OBDELIXSmartTagKindType.ktList)]
		[Description("The type of the smart tag recognizer.")]
		[Browsable(true)]
		public ObroVik.SmartTag.OBDELIXSmartTagKindType Kind
		{
			get
			{
				return this.kind;
			}
			set
			{
				this.kind = value;
			}
		}

		/// <summary>
		/// The list of words and phrases recognized by the smart tag recognizer.
		/// </summary>
		[Browsable(true)]
		[Description("The list of words and phrases recognized by the smart tag recognizer.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ObroVik.SmartTag.OBDELIXRecognizedWordCollection RecognizedWords
		{
			get
			{
				return this.recognizedWords;
			}
		}

		// True only while at least one PropertyPage handler is attached.
		internal bool IsPropertyPage
		{
			get
			{
				return (this.PropertyPage != null);
			}
		}

		internal void DoActionNeeded(object sender, System.EventArgs e)
		{
			if(this.ActionNeeded != null)
			{
				this.ActionNeeded(sender, e);
			}
		}

		internal void DoPropertyPage(object sender, int localeID)
		{
			if(this.PropertyPage != null)
			{
				this.PropertyPage(sender, localeID);
			}
		}

		internal void DoRecognize(object sender, OBDELIXSmartTagRecognizeEventArgs e)
		{
			if(this.Recognize != null)
			{
				this.Recognize(sender, e);
			}
		}

		internal void DoRecognized(object sender, object propertiesObj)
		{
			if(this.Recognized != null)
			{
				this.Recognized(sender, propertiesObj);
			}
		}
	}
}
