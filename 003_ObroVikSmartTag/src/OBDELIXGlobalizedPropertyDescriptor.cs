/*
 * Lets a property grid edit one culture's entry of an OBDELIXLocalizedList as a plain string row.
 * The descriptor name is looked up in a fixed table of names to get an LCID key. GetValue,
 * SetValue and ResetValue all use that key to read or write the list through its indexer. The
 * culture field only supplies DisplayName and Description. A name missing from the table makes
 * reads return an empty string and writes do nothing, and those three methods swallow every
 * exception.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;

namespace ObroVik.SmartTag
{
	/// <summary>
	/// Exposes one culture as a string property of an OBDELIXLocalizedList, so a property grid can show
	/// and edit the caption for that culture as a separate row. The descriptor name selects the
	/// LCID used to index the list, and the culture only supplies the displayed name and
	/// description.
	/// </summary>
	internal class OBDELIXGlobalizedPropertyDescriptor : PropertyDescriptor
		{
			#region Fields

			/// <summary>
			/// Used only for the row's label and description text. It plays no part in choosing the
			/// list entry, so a culture and name that disagree would show one culture's label over
			/// another culture's entry.
			/// </summary>
			private CultureInfo culture;
			/// <summary>
			/// Returned by Name and passed to the base constructor; it is the key
			/// GetLCIDForDelphiSupport maps to an LCID, matched exactly and case-sensitively.
			/// </summary>
			private string name;

			#endregion
		
			#region Constructors

			/// <summary>
			/// The base gets an empty attribute array, so the row carries no attributes of its own;
			/// the name is also kept in the field because Name is overridden to return it.
			/// </summary>
			public OBDELIXGlobalizedPropertyDescriptor(CultureInfo culture, string name) : base(name, new Attribute[0])
			{
				this.culture = culture;
				this.name = name;
			}
			#endregion

			/// <summary>
			/// Returns true if it is possible to reset the value of the property.
			/// </summary>
			public override bool CanResetValue(object component)
			{
				// Always true, so Reset is offered on every row, even for names with no LCID;
				// ResetValue then does nothing for those.
				return true;
			}

			/// <summary>
			/// Returns the component type.
			/// </summary>
			public override Type ComponentType
			{
				get
				{
					// GetValue, SetValue and ResetValue still check the component's type at run
					// time and ignore any object that is not an OBDELIXLocalizedList.
					return typeof(OBDELIXLocalizedList);
				}
			}

			/// <summary>
			/// Returns than name of the culture.
			/// </summary>
			public override string DisplayName
			{
				get
				{
					return culture.DisplayName;
				}
			}

			/// <summary>
			/// Returns the name of the culture with its LCID.
			/// </summary>
			public override string Description
			{
				get
				{
					// For the en-US culture this reads "en-US (LCID=1033)", since
					// CultureInfo.ToString gives the culture name.
					return culture.ToString()+" (LCID=" + culture.LCID.ToString() + ")";
				}
			}

			/// <summary>
			/// Returns the value of the property.
			/// </summary>
			public override object GetValue(object component)
			{
				// Any failure, including a component that is not an OBDELIXLocalizedList or an unknown
				// name, yields an empty string instead of an exception, so the grid never faults
				// while reading a row.
				try
				{
					if(component is OBDELIXLocalizedList)
					{
						OBDELIXLocalizedList loc = component as OBDELIXLocalizedList;
						// The lookup runs on every call; for example, a descriptor named
						// "GermanGermany" maps to 0x00000407 and the call returns loc[0x407].
						int LCID = GetLCIDForDelphiSupport(this.Name);
						// -1 is the lookup's marker for an unknown name; every value in the table
						// is positive, so only that marker fails this test.
						if(LCID > -1)
						{
							// The indexer's result is returned as is; any exception it throws
							// lands in the catch below and becomes an empty string.
							return loc[LCID];
						}
						else
							return "";
					}
				}
				catch
				{}
				// Also reached when the component is not an OBDELIXLocalizedList.
				return "";
			}

			/// <summary>
			/// Returns true, if the property is read only.
			/// </summary>
			public override bool IsReadOnly
			{
				get
				{
					// Always writable, so the grid lets the user edit every culture row, including
					// rows whose name has no LCID (SetValue ignores those).
					return false;
				}
			}

			/// <summary>
			/// Returns the name of the property descriptor.
			/// </summary>
			public override string Name
			{
				get
				{
					return name;
				}
			}

			/// <summary>
			/// Returns the type of the property.
			/// </summary>
			public override Type PropertyType
			{
				get
				{
					return typeof(string);
				}
			}

			/// <summary>
			/// Resets the value for this property of the component to the default value.
			/// </summary>
			public override void ResetValue(object component)
			{
				try
				{
					if(component is OBDELIXLocalizedList)
					{
						OBDELIXLocalizedList loc = component as OBDELIXLocalizedList;
						int LCID = GetLCIDForDelphiSupport(this.Name);
						if(LCID > -1)
						{
							// Reset clears the entry to an empty string, the same text GetValue
							// shows for a missing or failed entry.
							loc[LCID] = "";
						}
					}
				}
				catch
				{}
			}

			/// <summary>
			/// Determines a value indicating whether the value of this property needs to be
			///  persisted.
			/// </summary>
			public override bool ShouldSerializeValue(object component)
			{
				// False tells the designer this row has nothing to persist, so captions are not
				// saved through this descriptor.
				return false;
			}

			/// <summary>
			/// Sets the value of the component to a different value.
			/// </summary>
			public override void SetValue(object component, object value)
			{
				try
				{
					if(component is OBDELIXLocalizedList)
					{
						OBDELIXLocalizedList loc = component as OBDELIXLocalizedList;
						int LCID = GetLCIDForDelphiSupport(this.Name);
						if(LCID > -1)
						{
							// The cast throws for a non-string value, and the catch swallows it,
							// leaving the entry unchanged; a null value passes the cast and is
							// stored as null.
							loc[LCID] = (string)value;
						}
					}
				}
				catch
				{}
			}

			/// <summary>
			/// Maps a descriptor name to its LCID through an exact, case-sensitive string switch
			/// and returns -1 for any name not listed, including null. Most languages have a
			/// bare-language name and one or more name-plus-region names, each with its own key, so
			/// their rows edit separate entries of the list.
			/// </summary>
			private int GetLCIDForDelphiSupport(string name)
			{
				switch (name)
				{
					// Bare language names map to small keys and regional names to larger ones; for
					// example, "Arabic" gives 0x1 while "ArabicSaudiArabia" gives 0x401.
					case "Arabic":
						return 0x00000001;
					case "ArabicSaudiArabia":
						return 0x00000401;
					case "ArabicIraq":
						return 0x00000801;
					case "ArabicEgypt":
						return 0x00000C01;
					case "ArabicLibya":
						return 0x00001001;
					case "ArabicAlgeria":
						return 0x00001401;
					case "ArabicMorocco":
						return 0x00001801;
					case "ArabicTunisia":
						return 0x00001C01;
					case "ArabicOman":
						return 0x00002001;
					case "ArabicYemen":
						return 0x00002401;
					case "ArabicSyria":
						return 0x00002801;
					case "ArabicJordan":
						return 0x00002C01;
					case "ArabicLebanon":
						return 0x00003001;
					case "ArabicKuwait":
						return 0x00003401;
					case "ArabicUAE":
						return 0x00003801;
					case "ArabicBahrain":
						return 0x00003C01;
					case "ArabicQatar":
						return 0x00004001;
					case "Bulgarian":
						return 0x00000002;
					case "BulgarianBulgaria":
						return 0x00000402;
					case "Catalan":
						return 0x00000003;
					case "CatalanCatalan":
						return 0x00000403;
					// There is no plain "Chinese" case; only the names listed here match.
					case "ChineseSimplified":
						return 0x00000004;
					case "ChineseTaiwan":
						return 0x00000404;
					case "ChinesePeopleRepublicChina":
						return 0x00000804;
					case "ChineseHongKongSAR":
						return 0x00000C04;
					case "ChineseSingapore":
						return 0x00001004;
					case "ChineseMacauSAR":
						return 0x00001404;
					case "ChineseTraditional":
						return 0x00007C04;
					case "Czech":
						return 0x00000005;
					case "CzechCzechRepublic":
						return 0x00000405;
					case "Danish":
						return 0x00000006;
					case "DanishDenmark":
						return 0x00000406;
					case "German":
						return 0x00000007;
					case "GermanGermany":
						return 0x00000407;
					case "GermanSwitzerland":
						return 0x00000807;
					case "GermanAustria":
						return 0x00000C07;
					case "GermanLuxembourg":
						return 0x00001007;
					case "GermanLiechtenstein":
						return 0x00001407;
					case "Greek":
						return 0x00000008;
					case "GreekGreece":
						return 0x00000408;
					case "English":
						return 0x00000009;
					case "EnglishUnitedStates":
						return 0x00000409;
					case "EnglishUnitedKingdom":
						return 0x00000809;
					case "EnglishAustralia":
						return 0x00000C09;
					case "EnglishCanada":
						return 0x00001009;
					case "EnglishNewZealand":
						return 0x00001409;
					case "EnglishIreland":
						return 0x00001809;
					case "EnglishSouthAfrica":
						return 0x00001C09;
					case "EnglishJamaica":
						return 0x00002009;
					case "EnglishCaribbean":
						return 0x00002409;
					case "EnglishBelize":
						return 0x00002809;
					case "EnglishTrinidadTobago":
						return 0x00002C09;
					case "EnglishZimbabwe":
						return 0x00003009;
					case "EnglishRepublicPhilippines":
						return 0x00003409;
					case "Spanish":
						return 0x0000000A;
					case "SpanishMexico":
						return 0x0000080A;
					case "SpanishSpain":
						return 0x00000C0A;
					case "SpanishGuatemala":
						return 0x0000100A;
					case "SpanishCostaRica":
						return 0x0000140A;
					case "SpanishPanama":
						return 0x0000180A;
					case "SpanishDominicanRepublic":
						return 0x00001C0A;
					case "SpanishVenezuela":
						return 0x0000200A;
					case "SpanishColombia":
						return 0x0000240A;
					case "SpanishPeru":
						return 0x0000280A;
					case "SpanishArgentina":
						return 0x00002C0A;
					case "SpanishEcuador":
						return 0x0000300A;
					case "SpanishChile":
						return 0x0000340A;
					case "SpanishUruguay":
						return 0x0000380A;
					case "SpanishParaguay":
						return 0x00003C0A;
					case "SpanishBolivia":
						return 0x0000400A;
					case "SpanishElSalvador":
						return 0x0000440A;
					case "SpanishHonduras":
						return 0x0000480A;
					case "SpanishNicaragua":
						return 0x00004C0A;
					case "SpanishPuertoRico":
						return 0x0000500A;
					case "Finnish":
						return 0x0000000B;
					case "FinnishFinland":
						return 0x0000040B;
					case "French":
						return 0x0000000C;
					case "FrenchFrance":
						return 0x0000040C;
					case "FrenchBelgium":
						return 0x0000080C;
					case "FrenchCanada":
						return 0x00000C0C;
					case "FrenchSwitzerland":
						return 0x0000100C;
					case "FrenchLuxembourg":
						return 0x0000140C;
					case "FrenchPrincipalityMonaco":
						return 0x0000180C;
					case "Hebrew":
						return 0x0000000D;
					case "HebrewIsrael":
						return 0x0000040D;
					case "Hungarian":
						return 0x0000000E;
					case "HungarianHungary":
						return 0x0000040E;
					case "Icelandic":
						return 0x0000000F;
					case "IcelandicIceland":
						return 0x0000040F;
					case "Italian":
						return 0x00000010;
					case "ItalianItaly":
						return 0x00000410;
					case "ItalianSwitzerland":
						return 0x00000810;
					case "Japanese":
						return 0x00000011;
					case "JapaneseJapan":
						return 0x00000411;
					case "Korean":
						return 0x00000012;
					case "KoreanKorea":
						return 0x00000412;
					case "Dutch":
						return 0x00000013;
					case "DutchNetherlands":
						return 0x00000413;
					case "DutchBelgium":
						return 0x00000813;
					case "Norwegian":
						return 0x00000014;
					case "NorwegianBokmalNorway":
						return 0x00000414;
					case "NorwegianNynorskNorway":
						return 0x00000814;
					case "Polish":
						return 0x00000015;
					case "PolishPoland":
						return 0x00000415;
					case "Portuguese":
						return 0x00000016;
					case "PortugueseBrazil":
						return 0x00000416;
					case "PortuguesePortugal":
						return 0x00000816;
					case "Romanian":
						return 0x00000018;
					case "RomanianRomania":
						return 0x00000418;
					case "Russian":
						return 0x00000019;
					case "RussianRussia":
						return 0x00000419;
					case "Croatian":
						return 0x0000001A;
					case "CroatianCroatia":
						return 0x0000041A;
					// Serbian appears only with script-and-region names, so a descriptor named
					// just "Serbian" falls through to -1.
					case "SerbianLatinSerbia":
						return 0x0000081A;
					case "SerbianCyrillicSerbia":
						return 0x00000C1A;
					case "Slovak":
						return 0x0000001B;
					case "SlovakSlovakia":
						return 0x0000041B;
					case "Albanian":
						return 0x0000001C;
					case "AlbanianAlbania":
						return 0x0000041C;
					case "Swedish":
						return 0x0000001D;
					case "SwedishSweden":
						return 0x0000041D;
					case "SwedishFinland":
						return 0x0000081D;
					case "Thai":
						return 0x0000001E;
					case "ThaiThailand":
						return 0x0000041E;
					case "Turkish":
						return 0x0000001F;
					case "TurkishTurkey":
						return 0x0000041F;
					case "Urdu":
						return 0x00000020;
					case "UrduIslamicRepublicofPakistan":
						return 0x00000420;
					case "Indonesian":
						return 0x00000021;
					case "IndonesianIndonesia":
						return 0x00000421;
					case "Ukrainian":
						return 0x00000022;
					case "UkrainianUkraine":
						return 0x00000422;
					case "Belarusian":
						return 0x00000023;
					case "BelarusianBelarus":
						return 0x00000423;
					case "Slovenian":
						return 0x00000024;
					case "SlovenianSlovenia":
						return 0x00000424;
					case "Estonian":
						return 0x00000025;
					case "EstonianEstonia":
						return 0x00000425;
					case "Latvian":
						return 0x00000026;
					case "LatvianLatvia":
						return 0x00000426;
					case "Lithuanian":
						return 0x00000027;
					case "LithuanianLithuania":
						return 0x00000427;
					case "Farsi":
						return 0x00000029;
					case "FarsiIran":
						return 0x00000429;
					case "Vietnamese":
						return 0x0000002A;
					case "VietnameseVietNam":
						return 0x0000042A;
					case "Armenian":
						return 0x0000002B;
					case "ArmenianArmenia":
						return 0x0000042B;
					case "Azeri":
						return 0x0000002C;
					case "AzeriLatinAzerbaijan":
						return 0x0000042C;
					case "AzeriCyrillicAzerbaijan":
						return 0x0000082C;
					case "Basque":
						return 0x0000002D;
					case "BasqueBasque":
						return 0x0000042D;
					case "FYROMacedonian":
						return 0x0000002F;
					case "FYROMacedonianFormerYugoslavRepublicMacedonia":
						return 0x0000042F;
					case "Afrikaans":
						return 0x00000036;
					case "AfrikaansSouthAfrica":
						return 0x00000436;
					case "Georgian":
						return 0x00000037;
					case "GeorgianGeorgia":
						return 0x00000437;
					case "Faeroese":
						return 0x00000038;
					case "FaroeseFaroeIslands":
						return 0x00000438;
					case "Hindi":
						return 0x00000039;
					case "HindiIndia":
						return 0x00000439;
					case "Malay":
						return 0x0000003E;
					case "MalayMalaysia":
						return 0x0000043E;
					case "MalayBruneiDarussalam":
						return 0x0000083E;
					case "Kazakh":
						return 0x0000003F;
					case "KazakhKazakhstan":
						return 0x0000043F;
					case "Kyrgyz":
						return 0x00000040;
					case "KyrgyzKyrgyzstan":
						return 0x00000440;
					case "Swahili":
						return 0x00000041;
					case "SwahiliKenya":
						return 0x00000441;
					case "Uzbek":
						return 0x00000043;
					case "UzbekLatinUzbekistan":
						return 0x00000443;
					case "UzbekCyrillicUzbekistan":
						return 0x00000843;
					case "Tatar":
						return 0x00000044;
					case "TatarRussia":
						return 0x00000444;
					case "Punjabi":
						return 0x00000046;
					case "PunjabiIndia":
						return 0x00000446;
					case "Gujarati":
						return 0x00000047;
					case "GujaratiIndia":
						return 0x00000447;
					case "Tamil":
						return 0x00000049;
					case "TamilIndia":
						return 0x00000449;
					case "Telugu":
						return 0x0000004A;
					case "TeluguIndia":
						return 0x0000044A;
					case "Kannada":
						return 0x0000004B;
					case "KannadaIndia":
						return 0x0000044B;
					case "Marathi":
						return 0x0000004E;
					case "MarathiIndia":
						return 0x0000044E;
					case "Sanskrit":
						return 0x0000004F;
					case "SanskritIndia":
						return 0x0000044F;
					case "Mongolian":
						return 0x00000050;
					case "MongolianMongolia":
						return 0x00000450;
					case "Galician":
						return 0x00000056;
					case "GalicianGalician":
						return 0x00000456;
					case "Konkani":
						return 0x00000057;
					case "KonkaniIndia":
						return 0x00000457;
					case "Syriac":
						return 0x0000005A;
					case "SyriacSyria":
						return 0x0000045A;
					case "Divehi":
						return 0x00000065;
					case "DivehiMaldives":
						return 0x00000465;
					// The -1 result makes GetValue return an empty string, and it makes SetValue
					// and ResetValue do nothing.
					default:
						return -1;
				}
			}
		}
}
