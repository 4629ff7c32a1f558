using System;

namespace I2.Loc
{
	public enum eSpreadsheetUpdateMode { None, Replace, Merge, AddNewTerms }
	public enum ePluralType { Zero, One, Two, Few, Many, Plural }
	public enum TranslationFlag : byte { Normal = 1, AutoTranslated = 2}
	/// <summary>
	/// Flags uses one bit per member, so a language can hold several at once, e.g. DISABLED |
	/// KEEP_LOADED = 0x03.
	/// </summary>
	[Flags]
	public enum eLanguageDataFlags { DISABLED=0x01, KEEP_LOADED=0x02, NOT_LOADED=0x04 }	// NOT_LOADED is used for languages that can be in the Editor, but get downloaded when needed
}
