/*
 * Holds the collections that belong to an OBDELIXSmartTag: its actions, its recognized words, and
 * a set of strings keyed by integer culture code that designers see as one property per culture.
 * Each collection keeps the owner it was built with. The action list keeps a two-way link:
 * inserting an action points the action back at the list, and Remove clears that link before
 * dropping it. Clear and RemoveAt dispose actions rather than removing them here. The localized
 * list builds its property descriptors on first request from every culture .NET reports, keeping
 * only those whose LCID has a name in its switch table.
 */
namespace ObroVik.SmartTag
{
  using System;
  using System.Collections;
  using System.ComponentModel;
  using System.Globalization;
  using System.Runtime.InteropServices;

    [ComVisible(false)]
  [TypeConverter("ObroVik.Design.OBDELIXSmartTagActionCollectionConverter, ObroVik.Design.2005")]
  [EditorAttribute("ObroVik.Design.OBDELIXSmartTagActionCollectionEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
  public class OBDELIXSmartTagActionCollection : CollectionBase, IDisposable
	{
		#region Fields

		/// <summary>
		/// Set by the first Dispose so a later call does not clear the list again.
		/// </summary>
		private bool disposed = false;
		/// <summary>
		/// The smart tag passed to the constructor; it is only stored and exposed through Owner.
		/// </summary>
		private OBDELIXSmartTag owner;

		#endregion
		
		public OBDELIXSmartTagActionCollection(OBDELIXSmartTag owner) 
			: base()
		{
			this.owner = owner;
		}

		/// <summary>
		/// The finalizer runs the same Dispose path as an explicit call, so the disposed flag
		/// guards both.
		/// </summary>
		~OBDELIXSmartTagActionCollection()
		{
			Dispose();
		}

		/// <summary>
		/// Marks the list disposed and empties it through Clear on the first call only.
		/// SuppressFinalize runs on every call, so the finalizer is skipped once Dispose has run.
		/// </summary>
		public void Dispose()
		{
			if(!disposed)
			{
				this.disposed = true;
				this.Clear();
			}
	
			GC.SuppressFinalize(this);
		}

		#region Properties

		public OBDELIXSmartTag Owner
		{
			get { return this.owner; }
		}

		/// <summary>
		/// Read-only positional access; the cast throws InvalidCastException if a non-action object
		/// was stored through the base IList.
		/// </summary>
		public OBDELIXSmartTagAction this[int index]
		{
			get	{ return (OBDELIXSmartTagAction)List[index]; }
		}
		 
		#endregion

		#region Methods

		/// <summary>
		/// A duplicate is not added a second time; the same instance is returned, so callers cannot
		/// tell a new insert from an existing one by the result. Null is returned only if List.Add
		/// reports a negative index.
		/// </summary>
		public OBDELIXSmartTagAction Add(OBDELIXSmartTagAction action)
		{
			if (List.Contains(action)) return action;
			if (List.Add(action) >= 0) return action;
			return null;
		}

		/// <summary>
		/// Nothing in this loop removes an item. It ends only when each action's Dispose takes that
		/// action out of this list, so Count drops; for example, with 3 actions it disposes
		/// whatever sits at index 0 three times.
		/// </summary>
		public void Clear() 
		{
			while(List.Count > 0) this[0].Dispose();
		}

		/// <summary>
		/// Removal depends on the action's own Dispose; the action is disposed, not just detached,
		/// so it should not be reused afterwards.
		/// </summary>
		public void RemoveAt(int index)
		{
			this[index].Dispose();
		}
		
		public int IndexOf(OBDELIXSmartTagAction action)
		{
			return List.IndexOf(action); 
		}
		
		/// <summary>
		/// Linear scan comparing each action's OBDELIXTag with Utilities.CompareOBDELIXStrings. It
		/// returns the first match, so with duplicate tags later ones are never found, and it
		/// returns -1 for an empty list or no match.
		/// </summary>
		public int IndexOf(string obdelixTag)
		{
			int result = -1;
			for (int i = 0; i < this.Count; i++)
				if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(this[i].OBDELIXTag, obdelixTag))
				{
					result = i;
					break;
				}
			return result;
		}
		
		/// <summary>
		/// Takes object rather than an action, so any value can be tested; a value of another type
		/// simply reports false.
		/// </summary>
		public bool Contains(object action)
		{
			return List.Contains(action);
		}

		/// <summary>
		/// Does nothing if the action is not in the list. Unlike RemoveAt, it detaches without
		/// disposing.
		/// </summary>
		public void Remove(OBDELIXSmartTagAction action)
		{
			if (List.IndexOf(action) != -1) 
			{
				// The back-reference is cleared before removal, so the action no longer points at
				// this list once it is gone.
				action.SetCollection(null);
				List.Remove(action);
			}

    }

		#endregion

		/// <summary>
		/// Runs after every successful insert and wires the new item back to this list. The type
		/// test lets non-action values stored through the base IList pass without error.
		/// </summary>
		protected override void OnInsertComplete(int index, Object value)
			{
				base.OnInsertComplete (index, value);
				
				if (value is OBDELIXSmartTagAction)
				{
					OBDELIXSmartTagAction action = value as OBDELIXSmartTagAction;
					action.SetCollection(this);

					// Default captions are filled in only while the action is in design mode; at
					// run time an empty caption stays empty.
					if (action.IsDesignMode)
					{
						if (action.Caption[0] == null || action.Caption[0] == string.Empty)
						{
							// The caption number is the 1-based position found by IndexOf. For
							// example, an action added to a list already holding two actions sits
							// at index 2 and becomes "My Action 3".
							int i = this.IndexOf(action) + 1;
							action.Caption[0] =  "My Action " + i.ToString(); 
						}
					}
				}
			}
    }


	/// <summary>
	/// StringCollection of recognized words that adds only an owner reference and a disposed flag;
	/// duplicates and nulls follow StringCollection's own rules.
	/// </summary>
	[ComVisible(false)]
	[TypeConverter("ObroVik.Design.OBDELIXRecognizedWordCollectionConverter, ObroVik.Design.2005")]
	[EditorAttribute("System.Windows.Forms.Design.StringCollectionEditor, System.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
	public sealed class OBDELIXRecognizedWordCollection : System.Collections.Specialized.StringCollection 
	{
		#region Fields

		private bool disposed = false;
		private OBDELIXSmartTag owner;

		#endregion

		public OBDELIXRecognizedWordCollection(OBDELIXSmartTag owner) 
			: base()
		{
			this.owner = owner;
		}

		~OBDELIXRecognizedWordCollection()
		{
			Dispose();
		}

		/// <summary>
		/// Sets the flag only; the stored words are not cleared, so the collection stays usable
		/// after Dispose.
		/// </summary>
		public void Dispose()
		{
			if(!disposed) 
			{
				this.disposed = true;
			}
	
			GC.SuppressFinalize(this);
		}

		#region Properties

		public OBDELIXSmartTag Owner
		{
			get { return this.owner; }
		}

		#endregion
	}


	/// <summary>
	/// String table keyed by int culture code, wrapped around a SortedList and exposed to the
	/// property grid as one property per named culture through ICustomTypeDescriptor.
	/// </summary>
	[ComVisible(false)]
	public sealed class OBDELIXLocalizedList : ICustomTypeDescriptor, ICloneable, IDisposable
	{
		#region Fields

		bool disposed = false;
		/// <summary>
		/// Descriptor cache, null until the first GetProperties call and then reused for the life
		/// of the object.
		/// </summary>
		private PropertyDescriptorCollection props;
		/// <summary>
		/// Keys are boxed ints, because both Add overloads store Int32 keys; GetKey depends on this
		/// for its cast.
		/// </summary>
		private SortedList list; 

		#endregion

		#region Constructor, Destuctor

	  public OBDELIXLocalizedList()
	  {
		list = new SortedList(); 
	  } 

	    /// <summary>
	    /// Adopts the given SortedList directly, so later changes through either reference show in
	    /// both; Clone relies on this to wrap its copy.
	    /// </summary>
	    public OBDELIXLocalizedList(SortedList list)
	    {
	      this.list = list; 
	    } 

	    ~OBDELIXLocalizedList()
	    {
	      Dispose();
	    }

	    /// <summary>
	    /// Empties the wrapped list on the first call only; with the shared-list constructor this
	    /// also empties the caller's SortedList.
	    /// </summary>
	    public void Dispose()
	    {
	      if( !disposed )
	      {
	        disposed = true;
	        list.Clear(); 
	      }
	
	      GC.SuppressFinalize(this);
    }

		#endregion

		#region Public methods

		/// <summary>
		/// SortedList.Clone is shallow, but the values are immutable strings, so the copy can be
		/// edited without affecting this list. The copy starts with no descriptor cache and builds
		/// its own.
		/// </summary>
		public object Clone()
    {
      return new OBDELIXLocalizedList(list.Clone() as SortedList);
    }

    #endregion

		#region Indexers

		/// <summary>
		/// Index is a key, not a position: get returns null for a missing key, and set adds the key
		/// or replaces its value.
		/// </summary>
		[Browsable(false)]
		public string this[int key]
    {
      get {
        return (string)list[key];
      }
      set {
        list[key] = value; 
      }
    }

    #endregion        

		#region Public properties

		[Browsable(false)]
		public int Capacity
    {
      get {
        return list.Capacity;
      }
      set {
        list.Capacity = value; 
      }
    }

    [Browsable(false)]
    public int Count
    {
      get{
        return list.Count;
      }
    }

    [Browsable(false)]
    public bool IsFixedSize
    {
      get
      {
        return list.IsFixedSize; 
      }
    }

    [Browsable(false)]
    public bool IsReadOnly
    {
      get
      {
        return list.IsReadOnly; 
      }
    }

    [Browsable(false)]
    public bool IsSynchronized
    {
      get
      {
        return list.IsSynchronized; 
      }
    }

    [Browsable(false)]
    public ICollection Keys
    {
      get
      {
        return list.Keys; 
      }
    }

    [Browsable(false)]
    public object SyncRoot
    {
      get
      {
        return list.SyncRoot; 
      }
    }

    [Browsable(false)]
    public ICollection Values
    {
      get
      {
        return list.Values; 
      }
    }

    #endregion

		#region Public methods
    
		public void Clear()
    {
      list.Clear(); 
    }

    /// <summary>
    /// SortedList.Add throws ArgumentException if the key already exists; use the indexer to
    /// overwrite.
    /// </summary>
    public void Add(int key, string value)
    {
      list.Add(key, value); 
    } 

    /// <summary>
    /// Convert.ToInt32 throws OverflowException for keys outside the Int32 range, so all stored
    /// keys stay Int32.
    /// </summary>
    public void Add(long key, string value)
    {
      list.Add(Convert.ToInt32(key), value); 
    } 

    public bool ContainsKey(object key)
    {
      return list.ContainsKey(key); 
    }

    public void CopyTo(Array array, int arrayIndex)
    {
      list.CopyTo(array, arrayIndex); 
    }

    /// <summary>
    /// Position-based, in ascending key order, unlike the key-based indexer.
    /// </summary>
    public string GetByIndex(int index)
    {
      return (string) list.GetByIndex(index); 
    }

    public int GetKey(int index)
    {
      return (int) list.GetKey(index); 
    }

    public IList GetKeyList()
    {
      return list.GetKeyList(); 
    }

    public IList GetValueList()
    {
      return list.GetValueList(); 
    } 

    public int IndexOfKey(int key)
    {
      return list.IndexOfKey(key); 
    }

    public int IndexOfValue(string value)
    {
      return list.IndexOfValue(value); 
    }

    public void Remove(int key)
    {
      list.Remove(key); 
    }

    public void RemoveAt(int index)
    {
      list.RemoveAt(index); 
    }

    public void SetByIndex(int index, string value)
    {
      list.SetByIndex(index, value); 
    }

    public void TrimToSize()
    {
      list.TrimToSize(); 
    }

		#endregion

		#region ICustomTypeDescriptor

		/// <summary>
		/// The ICustomTypeDescriptor members pass true for noCustomTypeDesc so TypeDescriptor reads
		/// the type's static metadata instead of calling back into this object and recursing.
		/// </summary>
		TypeConverter ICustomTypeDescriptor.GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		string ICustomTypeDescriptor.GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		/// <summary>
		/// Every descriptor reads from and writes to this list itself, so the owner is always this
		/// instance.
		/// </summary>
		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}

		AttributeCollection ICustomTypeDescriptor.GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}

		/// <summary>
		/// The attribute filter is ignored; this overload builds and returns the same cached set as
		/// the parameterless one.
		/// </summary>
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[]	attributes)
		{
			if (props==null) 
			{
				props = new PropertyDescriptorCollection(new PropertyDescriptor[0]);
				string localizedProperty;
				// Iterates every culture .NET knows, neutral and specific alike. Cultures whose
				// LCID falls through the switch default are skipped by the empty-string check
				// below.
				CultureInfo[] languages = CultureInfo.GetCultures(CultureTypes.AllCultures);
				for (int i=0; i<languages.Length; i++) 
				{
					localizedProperty = this.GetPropertyNameForDelphiSupport((languages.GetValue(i) as CultureInfo).LCID);
					if (localizedProperty != string.Empty)
						props.Add(new OBDELIXGlobalizedPropertyDescriptor(languages.GetValue(i) as CultureInfo, localizedProperty));
				}
			}
				
			return props;
		}

		/// <summary>
		/// Builds the descriptor set once, with one OBDELIXGlobalizedPropertyDescriptor for each
		/// culture whose LCID has a property name. Later calls return the cache, so cultures added
		/// to the system afterwards are not picked up.
		/// </summary>
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
		{
			if (props==null) 
			{
				props = new PropertyDescriptorCollection(new PropertyDescriptor[0]);
				string localizedProperty;
				CultureInfo[] languages = CultureInfo.GetCultures(CultureTypes.AllCultures);
				for (int i=0; i<languages.Length; i++) 
				{
					localizedProperty = this.GetPropertyNameForDelphiSupport((languages.GetValue(i) as CultureInfo).LCID);
					if (localizedProperty != string.Empty)
						props.Add(new OBDELIXGlobalizedPropertyDescriptor(languages.GetValue(i) as CultureInfo, localizedProperty));
				}
			}
				
			return props;
		}

		Object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty(this, true);
		}

		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		string ICustomTypeDescriptor.GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Maps a Windows LCID to the property name shown for that culture. In an LCID the low 10
		/// bits hold the primary language and the upper bits the sublanguage, so 0x0007 and 0x0c07
		/// share primary language 0x07 and get separate entries.
		/// </summary>
		private string GetPropertyNameForDelphiSupport(int lcid)
		{
			switch (lcid)
			{
				case 0x0001:
					return "Arabic";
				case 0x0401:
					return "ArabicSaudiArabia";
				case 0x0801:
					return "ArabicIraq";
				case 0x0c01:
					return "ArabicEgypt";
				case 0x1001:
					return "ArabicLibya";
				case 0x1401:
					return "ArabicAlgeria";
				case 0x1801:
					return "ArabicMorocco";
				case 0x1c01:
					return "ArabicTunisia";
				case 0x2001:
					return "ArabicOman";
				case 0x2401:
					return "ArabicYemen";
				case 0x2801:
					return "ArabicSyria";
				case 0x2c01:
					return "ArabicJordan";
				case 0x3001:
					return "ArabicLebanon";
				case 0x3401:
					return "ArabicKuwait";
				case 0x3801:
					return "ArabicUAE";
				case 0x3c01:
					return "ArabicBahrain";
				case 0x4001:
					return "ArabicQatar";
				case 0x0002:
					return "Bulgarian";
				case 0x0402:
					return "BulgarianBulgaria";
				case 0x0003:
					return "Catalan";
				case 0x0403:
					return "CatalanCatalan";
				case 0x0004:
					return "ChineseSimplified";
				case 0x0404:
					return "ChineseTaiwan";
				case 0x0804:
					return "ChinesePeopleRepublicChina";
				case 0x0c04:
					return "ChineseHongKongSAR";
				case 0x1004:
					return "ChineseSingapore";
				case 0x1404:
					return "ChineseMacauSAR";
				case 0x7c04:
					return "ChineseTraditional";
				case 0x0005:
					return "Czech";
				case 0x0405:
					return "CzechCzechRepublic";
				case 0x0006:
					return "Danish";
				case 0x0406:
					return "DanishDenmark";
				case 0x0007:
					return "German";
				case 0x0407:
					return "GermanGermany";
				case 0x0807:
					return "GermanSwitzerland";
				case 0x0c07:
					return "GermanAustria";
				case 0x1007:
					return "GermanLuxembourg";
				case 0x1407:
					return "GermanLiechtenstein";
				case 0x0008:
					return "Greek";
				case 0x0408:
					return "GreekGreece";
				case 0x0009:
					return "English";
				case 0x0409:
					return "EnglishUnitedStates";
				case 0x0809:
					return "EnglishUnitedKingdom";
				case 0x0c09:
					return "EnglishAustralia";
				case 0x1009:
					return "EnglishCanada";
				case 0x1409:
					return "EnglishNewZealand";
				case 0x1809:
					return "EnglishIreland";
				case 0x1c09:
					return "EnglishSouthAfrica";
				case 0x2009:
					return "EnglishJamaica";
				case 0x2409:
					return "EnglishCaribbean";
				case 0x2809:
					return "EnglishBelize";
				case 0x2c09:
					return "EnglishTrinidadTobago";
				case 0x3009:
					return "EnglishZimbabwe";
				case 0x3409:
					return "EnglishRepublicPhilippines";
				case 0x000a:
					return "Spanish";
				case 0x080a:
					return "SpanishMexico";
				case 0x0c0a:
					return "SpanishSpain";
				case 0x100a:
					return "SpanishGuatemala";
				case 0x140a:
					return "SpanishCostaRica";
				case 0x180a:
					return "SpanishPanama";
				case 0x1c0a:
					return "SpanishDominicanRepublic";
				case 0x200a:
					return "SpanishVenezuela";
				case 0x240a:
					return "SpanishColombia";
				case 0x280a:
					return "SpanishPeru";
				case 0x2c0a:
					return "SpanishArgentina";
				case 0x300a:
					return "SpanishEcuador";
				case 0x340a:
					return "SpanishChile";
				case 0x380a:
					return "SpanishUruguay";
				case 0x3c0a:
					return "SpanishParaguay";
				case 0x400a:
					return "SpanishBolivia";
				case 0x440a:
					return "SpanishElSalvador";
				case 0x480a:
					return "SpanishHonduras";
				case 0x4c0a:
					return "SpanishNicaragua";
				case 0x500a:
					return "SpanishPuertoRico";
				case 0x000b:
					return "Finnish";
				case 0x040b:
					return "FinnishFinland";
				case 0x000c:
					return "French";
				case 0x040c:
					return "FrenchFrance";
				case 0x080c:
					return "FrenchBelgium";
				case 0x0c0c:
					return "FrenchCanada";
				case 0x100c:
					return "FrenchSwitzerland";
				case 0x140c:
					return "FrenchLuxembourg";
				case 0x180c:
					return "FrenchPrincipalityMonaco";
				case 0x000d:
					return "Hebrew";
				case 0x040d:
					return "HebrewIsrael";
				case 0x000e:
					return "Hungarian";
				case 0x040e:
					return "HungarianHungary";
				case 0x000f:
					return "Icelandic";
				case 0x040f:
					return "IcelandicIceland";
				case 0x0010:
					return "Italian";
				case 0x0410:
					return "ItalianItaly";
				case 0x0810:
					return "ItalianSwitzerland";
				case 0x0011:
					return "Japanese";
				case 0x0411:
					return "JapaneseJapan";
				case 0x0012:
					return "Korean";
				case 0x0412:
					return "KoreanKorea";
				case 0x0013:
					return "Dutch";
				case 0x0413:
					return "DutchNetherlands";
				case 0x0813:
					return "DutchBelgium";
				case 0x0014:
					return "Norwegian";
				case 0x0414:
					return "NorwegianBokmalNorway";
				case 0x0814:
					return "NorwegianNynorskNorway";
				case 0x0015:
					return "Polish";
				case 0x0415:
					return "PolishPoland";
				case 0x0016:
					return "Portuguese";
				case 0x0416:
					return "PortugueseBrazil";
				case 0x0816:
					return "PortuguesePortugal";
				case 0x0018:
					return "Romanian";
				case 0x0418:
					return "RomanianRomania";
				case 0x0019:
					return "Russian";
				case 0x0419:
					return "RussianRussia";
				case 0x001a:
					return "Croatian";
				case 0x041a:
					return "CroatianCroatia";
				case 0x081a:
					return "SerbianLatinSerbia";
				case 0x0c1a:
					return "SerbianCyrillicSerbia";
				case 0x001b:
					return "Slovak";
				case 0x041b:
					return "SlovakSlovakia";
				case 0x001c:
					return "Albanian";
				case 0x041c:
					return "AlbanianAlbania";
				case 0x001d:
					return "Swedish";
				case 0x041d:
					return "SwedishSweden";
				case 0x081d:
					return "SwedishFinland";
				case 0x001e:
					return "Thai";
				case 0x041e:
					return "ThaiThailand";
				case 0x001F:
					return "Turkish";
				case 0x041f:
					return "TurkishTurkey";
				case 0x0020:
					return "Urdu";
				case 0x0420:
					return "UrduIslamicRepublicPakistan";
				case 0x0021:
					return "Indonesian";
				case 0x0421:
					return "IndonesianIndonesia";
				case 0x0022:
					return "Ukrainian";
				case 0x0422:
					return "UkrainianUkraine";
				case 0x0023:
					return "Belarusian";
				case 0x0423:
					return "BelarusianBelarus";
				case 0x0024:
					return "Slovenian";
				case 0x0424:
					return "SlovenianSlovenia";
				case 0x0025:
					return "Estonian";
				case 0x0425:
					return "EstonianEstonia";
				case 0x0026:
					return "Latvian";
				case 0x0426:
					return "LatvianLatvia";
				case 0x0027:
					return "Lithuanian";
				case 0x0427:
					return "LithuanianLithuania";
				case 0x0029:
					return "Farsi";
				case 0x0429:
					return "FarsiIran";
				case 0x002a:
					return "Vietnamese";
				case 0x042a:
					return "VietnameseVietNam";
				case 0x002b:
					return "Armenian";
				case 0x042b:
					return "ArmenianArmenia";
				case 0x002c:
					return "Azeri";
				case 0x042c:
					return "AzeriLatinAzerbaijan";
				case 0x082c:
					return "AzeriCyrillicAzerbaijan";
				case 0x002d:
					return "Basque";
				case 0x042d:
					return "BasqueBasque";
				case 0x002F:
					return "FYROMacedonian";
				case 0x042F:
					return "FYROMacedonianFormerYugoslavRepublicMacedonia)";
				case 0x0036:
					return "Afrikaans";
				case 0x0436:
					return "AfrikaansSouthAfrica";
				case 0x0037:
					return "Georgian";
				case 0x0437:
					return "GeorgianGeorgia";
				case 0x0038:
					return "Faeroese";
				case 0x0438:
					return "FaroeseFaroeIslands";
				case 0x0039:
					return "Hindi";
				case 0x0439:
					return "HindiIndia";
				case 0x003e:
					return "Malay";
				case 0x043e:
					return "MalayMalaysia";
				case 0x083e:
					return "MalayBruneiDarussalam";
				case 0x003f:
					return "Kazakh";
				case 0x043f:
					return "KazakhKazakhstan";
				case 0x0040:
					return "Kyrgyz";
				case 0x0440:
					return "KyrgyzKyrgyzstan";
				case 0x0041:
					return "Swahili";
				case 0x0441:
					return "SwahiliKenya";
				case 0x0043:
					return "Uzbek";
				case 0x0443:
					return "UzbekLatinUzbekistan";
				case 0x0843:
					return "UzbekCyrillicUzbekistan";
				case 0x0044:
					return "Tatar";
				case 0x0444:
					return "TatarRussia";
				case 0x0046:
					return "Punjabi";
				case 0x0446:
					return "PunjabiIndia";
				case 0x0047:
					return "Gujarati";
				case 0x0447:
					return "GujaratiIndia";
				case 0x0049:
					return "Tamil";
				case 0x0449:
					return "TamilIndia";
				case 0x004a:
					return "Telugu";
				case 0x044a:
					return "TeluguIndia";
				case 0x004b:
					return "Kannada";
				case 0x044b:
					return "KannadaIndia";
				case 0x004e:
					return "Marathi";
				case 0x044e:
					return "MarathiIndia";
				case 0x004f:
					return "Sanskrit";
				case 0x044f:
					return "SanskritIndia";
				case 0x0050:
					return "Mongolian";
				case 0x0450:
					return "MongolianMongolia";
				case 0x0056:
					return "Galician";
				case 0x0456:
					return "GalicianGalician";
				case 0x0057:
					return "Konkani";
				case 0x0457:
					return "KonkaniIndia";
				case 0x005a:
					return "Syriac";
				case 0x045a:
					return "SyriacSyria";
				case 0x0065:			
					return "Divehi";
				case 0x0465:			
					return "DivehiMaldives";
				// An unlisted LCID yields an empty string, which GetProperties treats as having no
				// property.
				default:
					return "";
			}
		}
		#endregion
	}
}
