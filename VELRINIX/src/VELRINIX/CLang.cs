using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading;

namespace VELRINIX
{
	/// <summary>
	/// Specifies a language and a related culture info
	/// </summary>
	public class CLang
	{
		#region STATICS
		public static readonly CLang English = new CLang(ELang.eEnglish, "en", "English");
		public static readonly CLang Spanish = new CLang(ELang.eSpanish, "es", "Spanish");

		#region ENUMS
		public enum ELang
		{
			eUnknown = -1,
			eEnglish = 0,
			eSpanish
		}
		#endregion
		#endregion

		#region PROPERTIES
		public readonly ELang Lang;
		public readonly string Code;
		public readonly string Name;
		// .Net compiled language and globalization parameters
		public readonly CultureInfo Culture;

		/// <summary>
		/// Default database language. Users logging-in will use this language specification
		/// </summary>
		public static CLang DefaultDB
		{
			get
			{
				return sDefLangDB;
			}
			private set
			{
				sDefLangDB = value;
			}
		}
		/// Current thread language for displaying error message code.
		public static CLang DefaultCode
		{
			get
			{
				return sDefLangCode;
			}
		}
		/// <summary>
		/// Current thread language for displaying information text and buttons
		/// </summary>
		public static CLang Default
		{
			get
			{
				return sDefLangUI;
			}
			set
			{
				sDefLangUI = value;
			}
		}

		#region STATICS
		/// <summary>
		/// <para>Sets the default culture for UI and for the data base.
		/// 
		/// For the database, retrieves from credentials.</para>
		/// <para>In the UI sets the culture from the local USER_CULTURE setting. 
		/// If not found uses the inDefaultCulture parameter or Thread.CurrentThread.CurrentUICulture.ToString()
		/// </para>
		/// Examples: es-MX, en-US, es-CR, en-150
		/// Use CultureInfo.IetfLanguageTag and CultureInfo.TwoLetterISOLanguageName
		/// </summary>
		/// <param name="inConnMgr">Open connection to get language setting from database HQ</param>
		/// <param name="inResourceManager">Resource manager contains all translations resources of the presenter or program</param>
		/// <param name="inDefaultCulture">Culture to use in case no setting found in database HQ</param>
		/// <example>
		/// HQ.CLang.SetupDefaultCulture(_ConnMgr, Properties.Resources.ResourceManager);
		/// </example>
		public static void SetupDefaultCulture(ConnMgr inConnMgr, ResourceManager inResourceManager, string inDefaultCulture = null)
		{
			// The translator is replaced before any connection is attempted, so it is set even if
			// the database cannot be reached.
			CTranslator.sInternalTranslator = new CTranslator(inConnMgr, PrimaryKey.EOwner.eStringLiteral, null);
			CTranslator.sInternalTranslator.ResourceManager = inResourceManager;

			// Setup the database language (Language for logged in users defined at database)
			Connection cnn = inConnMgr.Connect(inConnMgr.UserListLogin, inConnMgr.UserListPassword, inConnMgr.UserDatabase, false);
			if (cnn != null && !cnn.HasError)
			{
				string sCommand = "SELECT Value FROM hq WHERE Setting='CULTURE_DATABASE'";
				Query qry = new Query(cnn, sCommand, "hq");
				DataTable dt = qry.Run();
				qry.Close();
				// Only a single matching row is used; otherwise DefaultDB keeps its current value.
				if (dt.Rows.Count == 1)
				{
					string sCultureCode = dt.Rows[0][0] as string;
					// Passing false means the database culture must be one of the supported
					// languages, or DefaultDB is left unchanged.
					CLang lang = GetLanguage(inConnMgr, sCultureCode, false);
					if (lang != null)
						DefaultDB = lang;
				}
			}
			// Setup the default UI language: First of all check local settings. 
			//	Then try to use the default culture given
			// Then check for Thread culture setting

			// Check local settings first
			string sLocalSettingCulture = inConnMgr.ReadLocalSetting("USER_CULTURE", null);
			// A saved local setting overrides the inDefaultCulture argument.
			if (sLocalSettingCulture != null)
				inDefaultCulture = sLocalSettingCulture;
			CultureInfo culture = (inDefaultCulture == null) ? Thread.CurrentThread.CurrentUICulture : CultureInfo.CreateSpecificCulture(inDefaultCulture);
			// Only the calling thread's formatting and resource cultures change.
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
			// For example "es-MX" resolves to Spanish through its two-letter prefix.
			CLang defaultLang = CLang.GetLanguage(inConnMgr, culture.ToString());
			if (defaultLang != null)
				sDefLangUI = defaultLang;
		}

		public static CLang GetSavedUserCulture(ConnMgr inConnMgr)
		{
			string sLocalSettingCulture = inConnMgr.ReadLocalSetting("USER_CULTURE", null);
			CultureInfo culture = (sLocalSettingCulture == null) ? Thread.CurrentThread.CurrentUICulture : CultureInfo.CreateSpecificCulture(sLocalSettingCulture);
			return GetLanguage(inConnMgr, culture.ToString()) ?? DefaultDB;
		}

		public static void SaveUserCulture(ConnMgr inConnMgr, CLang inLang)
		{
			// A null language saves the code of the current database default.
			inConnMgr.SaveLocalSetting("USER_CULTURE", (inLang == null) ? DefaultDB.Code : inLang.Code);
		}

		#endregion STATICS
		#endregion PROPERTIES

		#region CONSTRUCTORS
		public CLang(CultureInfo inCulture)
		{
			Lang = ELang.eUnknown;
			// The code is the full culture name, for example "en-US".
			Code = inCulture.ToString();
			Name = inCulture.DisplayName;
			Culture = inCulture;
		}

		public CLang(ELang inLang, string inCode, string inName)
		{
			Lang = inLang;
			Code = inCode;
			Name = inName;
			Culture = CultureInfo.CreateSpecificCulture(inCode);
		}

		public CLang(ELang inLang, string inCode, CultureInfo inCulture)
		{
			Lang = inLang;
			Code = inCode;
			Name = inCulture.DisplayName;
			Culture = inCulture;
		}
		#endregion CONSTRUCTORS

		#region OPERATORS
		/// <summary>
		/// Two languages are equal when either Code or Lang matches, so any two eUnknown instances
		/// compare equal whatever their codes.
		/// </summary>
		public static bool operator ==(CLang obj1, CLang obj2)
		{
			// The casts to object avoid calling this operator recursively.
			if ((object)obj1 == null && (object)obj2 == null)
				return true;
			if ((object)obj1 == null || (object)obj2 == null)
				return false;
			if (obj1.Code == obj2.Code)
				return true;
			if (obj1.Lang == obj2.Lang)
				return true;
			return false;
		}

		public static bool operator !=(CLang obj1, CLang obj2)
		{
			return !(obj1 == obj2);
		}
		#endregion OPERATORS

		/// <summary>
		/// These initializers run in textual order after English and Spanish are already set, so
		/// each default starts as English. Moving English or Spanish below them would leave the
		/// defaults null.
		/// </summary>
		private static CLang sDefLangDB = English;
		private static CLang sDefLangUI = English;
		private static CLang sDefLangCode = English;

		/// <summary>
		/// List with the complete supported languages.
		/// It uses the languages defined at translations_lang .
		/// <para>If no languages defined at the database, the method returns a collection with languages
		/// English and Spanish, that are currently supported.</para>
		/// </summary>
		/// <param name="inConnMgr">A validated Connection Mgr or use the user list credentials</param>
		/// <returns>Returns a collection with the supported languages</returns>
		public static List<CLang> GetLanguages(ConnMgr inConnMgr)
		{
			// The first successful load is cached for the process, and later calls ignore
			// inConnMgr. A call with null, such as from GetLanguage(ELang), fixes the list to
			// English and Spanish.
			if (sLanguages != null)
				return sLanguages;
			if (inConnMgr == null)
			{
				sLanguages = new List<CLang>();
				sLanguages.Add(English);
				sLanguages.Add(Spanish);
				return sLanguages;
			}
			string sCommand = "SELECT * FROM translations_lang WHERE Deprecated=@Deprecated ORDER BY LangCode";
			Query qry;
			if (inConnMgr.ValidatedCredentials)
				qry = new Query(inConnMgr, sCommand, "translations_lang", false);
			else
			{
				Connection cnn = inConnMgr.Connect(inConnMgr.UserListLogin, inConnMgr.UserListPassword, inConnMgr.UserDatabase, false);
				// Returns null without caching, so a later call retries the database.
				if (cnn == null || cnn.HasError)
					return null;
				qry = new Query(cnn, sCommand, "translations_lang");
			}
			qry.AddInputParameter("@Deprecated", false);
			DataTable dt = qry.Run();
			qry.Close();
			sLanguages = new List<CLang>();
			if (dt.Rows.Count == 0)
			{
				sLanguages.Add(English);
				sLanguages.Add(Spanish);
			}
			else
			{
				foreach (DataRow row in dt.Rows)
				{
					// The LangCode value must unbox as a byte, so it can never map to eUnknown.
					CLang lang = new CLang((ELang)(byte)row["LangCode"], row["Code"] as string, row["Name"] as string);
					// Rows for English and Spanish are replaced by the shared static instances.
					// Other rows keep the Code and Name from the database.
					switch (lang.Lang)
					{
						case ELang.eEnglish:
							lang = English;
							break;
						case ELang.eSpanish:
							lang = Spanish;
							break;
					}
					sLanguages.Add(lang);
				}
			}
			return sLanguages;
		}

		public static CLang GetLanguage(ELang inLang)
		{
			// Ensure array has been loaded
			GetLanguages(null);
			switch (inLang)
			{
				case ELang.eEnglish:
					return English;
				case ELang.eSpanish:
					return Spanish;
				default:
					throw new Exception(string.Format("Language not defined: {0}", inLang));
			}
		}

		public static CLang GetLanguage(ConnMgr inConnMgr, string inCode, bool inCreateIfNotFound = true)
		{
			// Ensure languages has been loaded; while the database cannot be reached, English and
			// Spanish are looked at, and the next call tries the database again.
			List<CLang> languages = GetLanguages(inConnMgr) ?? new List<CLang> { English, Spanish };
			// First try to find names whose code matchs inCode
			foreach (CLang language in languages)
				if (language.Code == inCode)
					return language;
			//  Secondly try to find names whose code matchs the two first characters of inCode
			if (inCode.Contains('-'))
			{
				// For example "es-MX" becomes "es", which matches Spanish.
				string sShortCode = inCode.Substring(0, 2);
				foreach (CLang language in languages)
					if (language.Code == sShortCode)
						return language;
			}
			if (!inCreateIfNotFound)
				return null;
			// Create new language from culture
			CultureInfo culture = CultureInfo.CreateSpecificCulture(inCode);
			return new CLang(ELang.eUnknown, inCode, culture);
		}

		public override bool Equals(object obj)
		{
			if ((object)this == obj)
				return true;
			if (obj == null)
				return false;
			CLang objCard = obj as CLang;
			if ((object)objCard == null)
				return false;
			return objCard == this;
		}

		public override int GetHashCode()
		{
			return this.Name.GetHashCode();
		}
		// Collection of supported languages. Used to pick specific language translations when instantiating presenters
		private static List<CLang> sLanguages = null;

	}
}
