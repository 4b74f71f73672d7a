/*
 * Holds one language's text for a translatable item, together with its database key and its
 * changed and deleted flags, and writes edits back to the translations table. Rows already in the
 * database come in through the DataRow constructor. New entries are built as CNewTranslation
 * through the static factories or the FindOrCreate helpers, which append them to the caller's
 * list. Setting Translation marks the object changed. Save then deletes the row, updates its text,
 * or throws for an object that reports New.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace VELRINIX
{
	public class CTranslation
	{
		//============================================ Constructors ============================================
		protected CTranslation(CTranslation inTrans)								//Copy constructor
		{
			// The flags are copied along with the data, so a copy of an edited or deleted
			// translation saves the same way as its source.
			mTranslationKey	= inTrans.mTranslationKey;
			mTranslation	= inTrans.mTranslation;
			mLanguage		= inTrans.mLanguage;
			mChanged		= inTrans.mChanged;
			mDeleted		= inTrans.mDeleted;
		}

		protected CTranslation(CLang inLanguage, string inTranslation)
		{				//Constructor for new translation - use derived class
			// There is no key until the row exists in the database, so the derived new-translation
			// class starts with a null key.
			mTranslationKey	= null;
			mLanguage		= inLanguage;
			mTranslation	= inTranslation;
		}

		public CTranslation(CLang inLanguage, string inTranslation, PrimaryKey inTranslationKey)
		{
			// This public path is for translations that already have a row, so a key is required
			// here.
			if (inTranslationKey == null) {
				throw (new Exception("TranslationKey cannot be null"));
			}
			mTranslationKey = inTranslationKey;
			mLanguage		= inLanguage;
			mTranslation	= inTranslation;
		}
	
		internal CTranslation(DataRow inRow)											//Constructor for existing translation loaded from DB
		{
			// The boxed Lang value is unboxed as a byte before the cast to the enum, so the column
			// must arrive as a byte. A NULL TranslatedText becomes a null string through the "as"
			// cast.
			mTranslationKey = new PrimaryKey(inRow, PrimaryKey.EOwner.eUnknown);
			mTranslation	= inRow["TranslatedText"] as string;
			mLanguage		= CLang.GetLanguage((CLang.ELang)(byte) inRow["Lang"]);
		}

		public static CTranslation NewTranslation(CLang inLanguage, string inTranslation, PrimaryKey.EOwner inOwner, 
			PrimaryKey inOwnerKey, string inTag)											//Create NEW Translation
		{
			return (new CNewTranslation(inLanguage, inTranslation, inOwner, inOwnerKey, inTag));
		}

		public static CTranslation NewTranslation(CLang inLanguage, string inTranslation, PrimaryKey.EOwner inOwner, 
			PrimaryKey inOwnerKey)											//Create NEW Translation
		{
			return (new CNewTranslation(inLanguage, inTranslation, inOwner, inOwnerKey, null));
		}

		public static CTranslation NewTranslation(CLang inLanguage, string inTranslation, PrimaryKey.EOwner inOwner,
			string inTag)											//Create NEW Translation
		{
			return (new CNewTranslation(inLanguage, inTranslation, inOwner, null, inTag));
		}

		/// <summary>
		/// This is a linear scan that returns the first entry for the language. A null list or no
		/// match gives null.
		/// </summary>
		public static CTranslation FindTranslation(List<CTranslation> inTranslations, CLang inLanguage)
		{
			if (inTranslations == null) {
				return (null);
			}
			foreach (CTranslation curTrans in inTranslations) {
				if (curTrans.Language == inLanguage) {
					return (curTrans);
				}
			}
			return (null);
		}

		public static CTranslation FindOrCreateTranslation(List<CTranslation> inTranslations, CLang inLanguage, PrimaryKey.EOwner inOwner,
														   PrimaryKey inOwnerKey, string inTag)
		{
			// An existing entry wins. Otherwise a new one with empty text is made and added to the
			// list, so the next lookup finds it instead of creating a duplicate. With a null list,
			// the new entry is returned but kept nowhere.
			CTranslation curTrans = CTranslation.FindTranslation(inTranslations, inLanguage);
			if (curTrans != null) {
				return (curTrans);
			}
			CNewTranslation trans = new CNewTranslation(inLanguage, "", inOwner, inOwnerKey, inTag);
			if (inTranslations != null) {
				inTranslations.Add(trans);
			}
			return (trans);
		}

		public static CTranslation FindOrCreateTranslation(List<CTranslation> inTranslations, CLang inLanguage, PrimaryKey.EOwner inOwner, PrimaryKey inOwnerKey)
		{
			CTranslation curTrans = CTranslation.FindTranslation(inTranslations, inLanguage);
			if (curTrans != null) {
				return (curTrans);
			}
			CNewTranslation trans = new CNewTranslation(inLanguage, "", inOwner, inOwnerKey, null);
			if (inTranslations != null) {
				inTranslations.Add(trans);
			}
			return (trans);
		}

		public static CTranslation FindOrCreateTranslation(List<CTranslation> inTranslations, CLang inLanguage, PrimaryKey.EOwner inOwner, string inTag)
		{
			CTranslation curTrans = CTranslation.FindTranslation(inTranslations, inLanguage);
			if (curTrans != null) {
				return (curTrans);
			}
			CNewTranslation trans = new CNewTranslation(inLanguage, "", inOwner, null, inTag);
			if (inTranslations != null) {
				inTranslations.Add(trans);
			}
			return (trans);
		}

		/// <summary>
		/// This may return null for a row loaded with NULL text.
		/// </summary>
		public override string ToString()
		{
			return (mTranslation);
		}

		//====================================== Accessors ==================================================

		public PrimaryKey TranslationKey
		{
			get { return (mTranslationKey); }
		}

		public CLang Language
		{
			get { return (mLanguage); }
		}

		public string Translation
		{
			get { return (mTranslation); }
			// Assigning any value, even the current one, sets Changed, so the next Save issues an
			// UPDATE.
			set { 
				mTranslation = value;
				Changed = true;
			}
		}

		public virtual bool New
		{
			get { return (false); }
		}

		public bool Changed
		{
			get { return (mChanged); }
			// The private setter means only the Translation setter can raise this flag.
			private set { mChanged = value; }
		}

		//===================================== Translation Management =====================================
		public bool Deleted
		{
			get { return (mDeleted); }
			set { mDeleted = value; }
		}

		/// <summary>
		///	Delete or update this translation in the database
		/// </summary>
		public virtual void Save(ConnMgr inConnMgr)
		{
			// Deleted is tested first, so a translation that was both edited and deleted is only
			// deleted. The New test comes before Changed, so this base Save never updates an
			// unsaved translation.
			if (Deleted) {//Delete translation
				string sql = "DELETE FROM translations WHERE " + PrimaryKey.WhereClause;
				NonQuery qry = new NonQuery(inConnMgr, sql);
				mTranslationKey.AddWhereParms(qry);
				// The finally block closes the query even when Run throws, and the exception still
				// reaches the caller.
				try {
					qry.Run();
				}
				finally {
					qry.Close();
				}
				return;
			}
			else if (New) {
				throw (new Exception("Use CNewTranslation when creating a new translation"));
			}
			else if (Changed) {//Update translation
				string sql = "UPDATE translations SET TranslatedText=@TranslatedText WHERE " + PrimaryKey.WhereClause;
				NonQuery qry = new NonQuery(inConnMgr, sql);
				mTranslationKey.AddWhereParms(qry);
				qry.AddInputParameter("@TranslatedText", mTranslation);
				try {
					qry.Run();
				}
				finally {
					qry.Close();
				}
			}
		}

		public static CTranslation Clone(CTranslation inTrans)
		{
			// Dispatching on the runtime type keeps a copied new translation of the
			// new-translation type, so it still reports New.
			if (inTrans is CNewTranslation) {
				return (CNewTranslation.Clone((CNewTranslation)inTrans));
			}
			else {
				return (new CTranslation(inTrans));
			}
		}

		public static List<CTranslation> Clone(List<CTranslation> inList)
		{
			if (inList == null) {
				return (null);
			}
			// A null list gives null. Otherwise each element is copied into a list presized to the
			// same count.
			List <CTranslation> ret = new List<CTranslation>(inList.Count);
			foreach (CTranslation trans in inList) {
				ret.Add(Clone(trans));
			}
			return (ret);
		}

		//====================================== Internal ==================================================
		protected PrimaryKey    mTranslationKey;
		protected CLang			mLanguage;
		protected string		mTranslation;
		protected bool			mChanged;
		protected bool			mDeleted = false; //Only set if mTranslationKey is not null

	};

}
