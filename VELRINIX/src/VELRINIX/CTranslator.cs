/*
 * Looks up translated text in the translations table, matching language and owner kind plus some
 * combination of owner key and tag, and returns it as a CTranslation. An instance remembers an
 * owner kind and, optionally, a key, a tag and a language. Its instance overloads pick which
 * lookup to run from which of those are set, and record the outcome in LastTranslation. A match of
 * exactly one row yields a stored CTranslation; zero or several rows yield null, or an unsaved
 * CNewTranslation holding the default text when one is given. TranslateInternal layers
 * resource-file lookups over a shared static translator for the program's own interface strings.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Resources;

using Devart.Data.MySql;

namespace VELRINIX
{
	public class CTranslator
	{
		private ConnMgr             mConnMgr        = null;
		private PrimaryKey.EOwner   mOwner          = PrimaryKey.EOwner.eUnknown;
		private PrimaryKey          mOwnerKey       = null;
		private String              mTag            = null;
		private CLang               mLang           = null;
		/// <summary>
		/// Holds the result of the most recent instance-overload call, including null or an unsaved
		/// default; ToString reads it.
		/// </summary>
		private CTranslation        mLastTranslation= null;

		/// <summary>
		/// The first key-and-tag lookup creates this query and later ones reset and reuse it. It is
		/// closed only by the finalizer.
		/// </summary>
		private Query               mQuery          = null;

		/// <summary>
		/// Shared translator used by TranslateInternal. While it is null, TranslateInternal returns
		/// the literal unchanged.
		/// </summary>
		public static CTranslator    sInternalTranslator = null; 

		//========================================================================================
		public CTranslator( ConnMgr inConnMgr, PrimaryKey.EOwner inOwner, CLang inLang = null )
		{
			mConnMgr = inConnMgr;
			mOwner = inOwner;
			mLang = inLang;
		}

		//========================================================================================
		public CTranslator( ConnMgr inConnMgr, PrimaryKey.EOwner inOwner, PrimaryKey inOwnerKey, CLang inLang = null )
		{
			mConnMgr = inConnMgr;
			mOwner = inOwner;
			mOwnerKey = inOwnerKey;
			mLang = inLang;
		}

		//========================================================================================
		public CTranslator( ConnMgr inConnMgr, PrimaryKey.EOwner inOwner, String inTag, CLang inLang = null )
		{
			mConnMgr = inConnMgr;
			mOwner = inOwner;
			mTag = inTag;
			mLang = inLang;
		}

		//========================================================================================
		public CTranslator( ConnMgr inConnMgr, PrimaryKey.EOwner inOwner, PrimaryKey inOwnerKey, String inTag, CLang inLang = null )
		{
			mConnMgr = inConnMgr;
			mOwner = inOwner;
			mOwnerKey = inOwnerKey;
			mTag = inTag;
			mLang = inLang;
		}

		//========================================================================================
		//========================================================================================
		~CTranslator()
		{
			// This runs on the finalizer thread at an unpredictable time, so the reused query
			// stays open until the instance is collected.
			if( mQuery != null )
				mQuery.Close();
		}

		//========================================================================================
		//========================================================================================
		public CTranslation LastTranslation
		{
			get
			{
				return mLastTranslation;
			}
			private set
			{
				mLastTranslation = value;
			}
		}

		//========================================================================================
		//========================================================================================
		public override String ToString()
		{
			// Returns an empty string when no lookup has run or the last one returned null.
			return mLastTranslation?.Translation ?? "";
		}

		//========================================================================================
		//========================================================================================
		public CTranslation Translate( CLang inLanguage )
		{
			// With a tag and no key, the tag lookup runs; with a key and no tag, the key lookup
			// runs. When both are set, or neither, the call falls through to the key-and-tag
			// lookup.
			if( (mOwnerKey == null) && (mTag != null) )
			{
				LastTranslation = Translate( mConnMgr, mOwner, mTag, inLanguage );
			}
			else
			{
				if( (mOwnerKey != null) && (mTag == null) )
				{
					LastTranslation = Translate( mConnMgr, mOwner, mOwnerKey, inLanguage );
				}
				else
				{
					LastTranslation = Translate( mConnMgr, mOwner, mOwnerKey, mTag, inLanguage );
				}
			}

			return mLastTranslation;
		}

		//========================================================================================
		//========================================================================================
		public CTranslation TryTranslate( CLang inLanguage, String inDefaultResponse )
		{
			// Uses the same dispatch as Translate(CLang) but passes the default text, so a miss
			// yields a CNewTranslation instead of null.
			if( (mOwnerKey == null) && (mTag != null) )
			{
				LastTranslation = Translate( mConnMgr, mOwner, mTag, inLanguage, inDefaultResponse );
			}
			else
			{
				if( (mOwnerKey != null) && (mTag == null) )
				{
					LastTranslation = Translate( mConnMgr, mOwner, mOwnerKey, inLanguage, inDefaultResponse );
				}
				else
				{
					LastTranslation = Translate( mConnMgr, mOwner, mOwnerKey, mTag, inLanguage, inDefaultResponse );
				}
			}

			return mLastTranslation;
		}

		//========================================================================================
		//========================================================================================
		public CTranslation Translate( CLang inLanguage, PrimaryKey inOwnerKey )
		{
			// The key passed in replaces any stored key for this call only. The stored tag decides
			// whether the tag is matched as well.
			if( mTag != null )
			{
				LastTranslation = Translate( mConnMgr, mOwner, inOwnerKey, mTag, inLanguage );
			}
			else
			{
				LastTranslation = Translate( mConnMgr, mOwner, inOwnerKey, inLanguage );
			}

			return mLastTranslation;
		}

		//========================================================================================
		//========================================================================================
		public CTranslation TryTranslate( CLang inLanguage, PrimaryKey inOwnerKey, String inDefaultResponse )
		{
			if( mTag != null )
			{
				LastTranslation = Translate( mConnMgr, mOwner, inOwnerKey, mTag, inLanguage, inDefaultResponse );
			}
			else
			{
				LastTranslation = Translate( mConnMgr, mOwner, inOwnerKey, inLanguage, inDefaultResponse );
			}

			return mLastTranslation;
		}

		//========================================================================================
		public CTranslation Translate( String inTag, String inDefaultResponse )
		{
			// Uses the language given to the constructor, so this overload needs a translator
			// built with one. When a key is stored, it narrows the match.
			if( mOwnerKey == null )
			{
				LastTranslation = Translate( mConnMgr, mOwner, inTag, mLang, inDefaultResponse );
			}
			else
			{
				LastTranslation = Translate( mConnMgr, mOwner, mOwnerKey, inTag, mLang, inDefaultResponse );
			}

			return mLastTranslation;
		}

		//========================================================================================
		//========================================================================================
		public CTranslation Translate( CLang inLanguage, String inTag )
		{
			// The tag passed in replaces any stored tag for this call.
			if( mOwnerKey == null )
			{
				LastTranslation = Translate( mConnMgr, mOwner, inTag, inLanguage );
			}
			else
			{
				LastTranslation = Translate( mConnMgr, mOwner, mOwnerKey, inTag, inLanguage );
			}

			return mLastTranslation;
		}

		//========================================================================================
		//========================================================================================
		public CTranslation TryTranslate( CLang inLanguage, String inTag, String inDefaultResponse )
		{
			if( mOwnerKey == null )
			{
				LastTranslation = Translate( mConnMgr, mOwner, inTag, inLanguage, inDefaultResponse );
			}
			else
			{
				LastTranslation = Translate( mConnMgr, mOwner, mOwnerKey, inTag, inLanguage, inDefaultResponse );
			}

			return mLastTranslation;
		}

		//========================================================================================
		//========================================================================================
		public CTranslation Translate( CLang inLanguage, PrimaryKey inOwnerKey, String inTag )
		{
			// Ignores the stored key and tag and matches on the given ones together with the
			// stored owner kind.
			LastTranslation = Translate( mConnMgr, mOwner, inOwnerKey, inTag, inLanguage );
			return mLastTranslation;
		}

		//========================================================================================
		//========================================================================================
		public CTranslation TryTranslate( CLang inLanguage, PrimaryKey inOwnerKey, String inTag, String inDefaultResponse )
		{
			LastTranslation = Translate( mConnMgr, mOwner, inOwnerKey, inTag, inLanguage, inDefaultResponse );
			return mLastTranslation;
		}

		//========================================================================================
		//========================================================================================
		public CTranslation Translate( ConnMgr inConnMgr, PrimaryKey.EOwner inOwner, PrimaryKey inOwnerKey, String inTag, CLang inLanguage, String inDefaultResponse = null )
		{
			String sql = "SELECT translations.PK_Index, translations.TranslatedText FROM translations WHERE Lang=@Lang AND Owner=@Owner AND OwnerKey=@OwnerKey AND Tag=@Tag";
			// The first call creates the query for this instance; later calls reset it with the
			// same SQL, so the parameters are added fresh each time.
			if( mQuery == null )
				mQuery = new Query( inConnMgr, sql, "translations", false );
			else
				mQuery.Reset( sql );

			mQuery.AddInputParameter( "@Lang", inLanguage.Lang );
			mQuery.AddInputParameter( "@Owner", (Int32)inOwner );
			mQuery.AddInputParameter( "@OwnerKey", inOwnerKey );
			mQuery.AddInputParameter( "@Tag", inTag );
			DataTable dt = mQuery.Run();
			// Anything but exactly one row counts as a miss, so duplicate rows for the same key
			// and tag behave like no row. Unlike the key-only overload, a miss here makes no
			// lookup by the default text.
			if( dt.Rows.Count != 1 )
			{
				if( inDefaultResponse != null )
					return new CNewTranslation( inLanguage, inDefaultResponse, inOwner, inOwnerKey, inTag );
				else
					return null;
			}

			String sTranslation = dt.Rows[ 0 ][ "TranslatedText" ] as string;
			// The matched row's primary key is read with owner kind eUnknown and becomes the
			// returned translation's key.
			PrimaryKey pk = new PrimaryKey( dt.Rows[ 0 ], PrimaryKey.EOwner.eUnknown );
			return new CTranslation( inLanguage, sTranslation, pk );
		}

		//========================================================================================
		//========================================================================================
		public static CTranslation Translate( ConnMgr inConnMgr, PrimaryKey.EOwner inOwner, PrimaryKey inOwnerKey, CLang inLanguage, String inDefaultResponse = null )
		{
			String sql = "SELECT translations.PK_Index, translations.TranslatedText FROM translations WHERE Lang=@Lang AND Owner=@Owner AND OwnerKey=@OwnerKey";
			Query query = new Query( inConnMgr, sql, "translations", false );

			query.AddInputParameter( "@Lang", inLanguage.Lang );
			query.AddInputParameter( "@Owner", (Int32)inOwner );
			query.AddInputParameter( "@OwnerKey", inOwnerKey );
			DataTable queryResult = query.Run();
			// The query is closed right after Run and before the result table is read, so each
			// static lookup opens and releases its own query.
			query.Close();
			if( queryResult.Rows.Count != 1 )
			{
				if( inDefaultResponse != null )
				{
					// On a miss, the default text itself is tried as a tag under owner kind
					// eUnknown. For example, a default of "Cancel" finds a row tagged "Cancel" in
					// the requested language, and that stored translation wins. Only if this also
					// misses is the default wrapped unsaved, with a null tag.
					CTranslation defaultTranslation = Translate( inConnMgr, PrimaryKey.EOwner.eUnknown, inDefaultResponse, inLanguage );
					if( defaultTranslation != null )
						return defaultTranslation;
					return new CNewTranslation( inLanguage, inDefaultResponse, inOwner, inOwnerKey, null );
				}
				else
					return null;
			}

			String sTranslation = queryResult.Rows[ 0 ][ "TranslatedText" ] as string;
			PrimaryKey pk = new PrimaryKey( queryResult.Rows[ 0 ], PrimaryKey.EOwner.eUnknown );
			return new CTranslation( inLanguage, sTranslation, pk );
		}

		//========================================================================================
		//========================================================================================
		public static CTranslation Translate( ConnMgr inConnMgr, PrimaryKey.EOwner inOwner, String inTag, CLang inLanguage, String inDefaultResponse = null )
		{
			String sql = "SELECT translations.PK_Index, translations.TranslatedText FROM translations WHERE Lang=@Lang AND Owner=@Owner AND Tag=@Tag";
			Query query = new Query( inConnMgr, sql, "translations", false );

			query.AddInputParameter( "@Lang", inLanguage.Lang );
			query.AddInputParameter( "@Owner", (Int32)inOwner );
			query.AddInputParameter( "@Tag", inTag );
			DataTable queryResult = query.Run();
			query.Close();
			if( queryResult.Rows.Count != 1 )
			{
				if( inDefaultResponse != null )
				{
					// The unsaved default carries a null owner key because this lookup had only a
					// tag.
					return new CNewTranslation( inLanguage, inDefaultResponse, inOwner, null, inTag );
				}
				else
					return null;
			}
			String sTranslation = queryResult.Rows[ 0 ][ "TranslatedText" ] as string;
			PrimaryKey pk = new PrimaryKey( queryResult.Rows[ 0 ], PrimaryKey.EOwner.eUnknown );
			return new CTranslation( inLanguage, sTranslation, pk );
		}

		//========================================================================================
		//========================================================================================
		static public CTranslation Translate<T>( ConnMgr inConnMgr, T inValue, CLang inLanguage, String inDefaultResponse = null )
		{
			// Builds two candidate tags from the runtime type name and the value's ToString. For
			// example, an enum type Shade with value Dark gives "Shade.Dark" and "Shade_Dark", and
			// either spelling matches.
			String tag1 = String.Format( "{0}.{1}", inValue.GetType().Name, inValue );
			String tag2 = String.Format( "{0}_{1}", inValue.GetType().Name, inValue );

			// Owner is not filtered, so a row of any owner kind with that tag counts. A row under
			// each spelling gives two rows and therefore a miss.
			String sql = "SELECT translations.PK_Index, translations.TranslatedText FROM translations WHERE Lang=@Lang AND (Tag=@Tag1 OR Tag=@Tag2)";
			Query query = new Query( inConnMgr, sql, "translations", false );

			query.AddInputParameter( "@Lang", inLanguage.Lang );
			query.AddInputParameter( "@Tag1", tag1 );
			query.AddInputParameter( "@Tag2", tag2 );
			DataTable queryResult = query.Run();
			query.Close();
			if( queryResult.Rows.Count != 1 )
			{
				if( inDefaultResponse != null )
				{
					// On a miss, the dotted spelling becomes the tag of the unsaved default.
					return new CNewTranslation( inLanguage, inDefaultResponse, PrimaryKey.EOwner.eUnknown, null, tag1 );
				}
				else
					return null;
			}

			String sTranslation = queryResult.Rows[ 0 ][ "TranslatedText" ] as string;
			PrimaryKey pk = new PrimaryKey( queryResult.Rows[ 0 ], PrimaryKey.EOwner.eUnknown );
			return new CTranslation( inLanguage, sTranslation, pk );
		}


		//========================================================================================
		public static List<CTranslation> LoadTranslations( ConnMgr inConnMgr, PrimaryKey.EOwner inOwner, PrimaryKey inOwnerKey )
		{
			String sql = "SELECT * FROM translations WHERE Owner=@Owner AND OwnerKey=@OwnerKey";
			Query query = new Query( inConnMgr, sql, "translations", false );

			query.AddInputParameter( "@Owner", (Int32)inOwner );
			query.AddInputParameter( "@OwnerKey", inOwnerKey );
			DataTable queryResult = query.Run();
			query.Close();
			// Returns the rows for this owner key in every language, or null when none exist.
			return CreateTranslations( queryResult );
		}

		//========================================================================================
		public static List<CTranslation> LoadTranslations( ConnMgr inConnMgr, PrimaryKey.EOwner inOwner, String inTag )
		{
			String sql = "SELECT * FROM translations WHERE Owner=@Owner AND Tag=@Tag";
			Query query = new Query( inConnMgr, sql, "translations", false );

			query.AddInputParameter( "@Owner", (Int32)inOwner );
			query.AddInputParameter( "@Tag", inTag );
			DataTable queryResult = query.Run();
			query.Close();
			return CreateTranslations( queryResult );
		}

		//========================================================================================
		public static List<CTranslation> LoadTranslations( ConnMgr inConnMgr, PrimaryKey.EOwner inOwner, PrimaryKey inOwnerKey, String inTag )
		{
			String sql = "SELECT * FROM translations WHERE Owner=@Owner AND OwnerKey=@OwnerKey AND Tag=@Tag";
			Query query = new Query( inConnMgr, sql, "translations", false );

			query.AddInputParameter( "@Owner", (Int32)inOwner );
			query.AddInputParameter( "@OwnerKey", inOwnerKey );
			query.AddInputParameter( "@Tag", inTag );
			DataTable queryResult = query.Run();
			query.Close();
			return CreateTranslations( queryResult );
		}

		//========================================================================================
		public static void TranslateTable( ConnMgr inConnMgr, DataTable dt, List<String> columns, PrimaryKey.EOwner inOwner, CLang inLang )
		{
			// Null or empty tables return at once, and so does a request for CLang.DefaultDB,
			// without any query.
			if( dt == null || dt.Rows.Count == 0 )
				return;

			if( inLang == CLang.DefaultDB )
				return;

			// One translator serves all rows, so every lookup below reuses its single query
			// object.
			CTranslator trans = new CTranslator( inConnMgr, inOwner, inLang );

			foreach( DataRow row in dt.Rows )
			{
				// Each row's primary key is the owner key and each column name is the tag. For
				// example, for a row whose key is 42, column Name looks up OwnerKey 42 with Tag
				// "Name".
				PrimaryKey pk = new PrimaryKey( row, PrimaryKey.EOwner.eUnknown );
				foreach( String col in columns )
				{
					CTranslation t = trans.Translate( inConnMgr, inOwner, pk, col, inLang, null );
					// A miss leaves the cell's original value. A hit stores the CTranslation
					// object itself in the cell.
					if( t != null )
						row[ col ] = t;
				}
			}
		}

		//========================================================================================
		//========================================================================================
		public System.Resources.ResourceManager ResourceManager { get; set; }

		//========================================================================================
		//========================================================================================
		public static String TranslateInternal( String inTag, String inStringLiteral, System.Resources.ResourceManager inAltRM = null)
		{
			// Nothing is looked up when the current default language equals CLang.DefaultCode or
			// when no shared translator is set; the literal is returned as is.
			if( CLang.Default == CLang.DefaultCode || sInternalTranslator == null )
				return inStringLiteral;

			// Sources are tried in this order: the caller's resource manager, the shared
			// translator's resource manager, the database by tag in CLang.Default, then the
			// literal.
			if( inAltRM != null )
			{
				String translation = inAltRM.GetString( inTag );
				if( translation != null )
					return translation;
			}

			if( sInternalTranslator != null )
			{
				String translation = sInternalTranslator.ResourceManager?.GetString( inTag );
				if( translation != null )
					return translation;

				// This goes through Translate(CLang, String), so the shared translator's stored
				// owner kind, and its key when set, also filter the row.
				CTranslation translationClass = sInternalTranslator?.Translate( CLang.Default, inTag );
				if( translationClass != null )
					return translationClass.Translation;
			}

			return inStringLiteral;
		}

		//========================================================================================
		//========================================================================================
		public static String TranslateInternal<T>( T inValue, String inStringLiteral, System.Resources.ResourceManager inAltRM = null ) where T: Enum
		{
			if( CLang.Default == CLang.DefaultCode || sInternalTranslator == null )
				return inStringLiteral;

			// Only the dotted spelling is tried here, for example "Shade.Dark". The early check
			// above means the tag is not formatted at all when translation is off.
			String tag1 = String.Format( "{0}.{1}", inValue.GetType().Name, inValue );
			return TranslateInternal( tag1, inStringLiteral, inAltRM );
		}

		//========================================================================================
		//========================================================================================
		protected static List<CTranslation> CreateTranslations( DataTable dt )
		{
			// Returns null rather than an empty list when no rows match, so callers must check for
			// null.
			if( dt.Rows.Count == 0 )
				return null;

			List<CTranslation> translations = new List<CTranslation>( dt.Rows.Count );
			foreach( DataRow row in dt.Rows )
			{
				translations.Add( new CTranslation( row ) );
			}

			return translations;
		}
	}
}
