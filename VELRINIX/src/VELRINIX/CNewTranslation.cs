/*
 * Represents a translation held only in memory and not yet stored. It carries the owner kind,
 * owner key and tag that identify what the text translates, and its Save inserts one row into the
 * translations table. CTranslator returns one of these when a lookup misses but a default text was
 * given, so saving it stores that default for later lookups.
 */
namespace VELRINIX
{
	using System;
	using System.Data;
	using Devart.Data.MySql;

	public class CNewTranslation : CTranslation
	{
		PrimaryKey.EOwner mOwner;
		PrimaryKey mOwnerKey;
		string mTag;

		/// <summary>
		/// Copy constructor behind Clone. The base copies its own state, then the three fields this
		/// class adds are copied here.
		/// </summary>
		protected CNewTranslation( CNewTranslation inTrans ) : base( inTrans )
		{
			mOwner = inTrans.mOwner;
			mOwnerKey = inTrans.mOwnerKey;
			mTag = inTrans.mTag;
		}

		public CNewTranslation( CLang inLanguage, String inTranslation, PrimaryKey.EOwner inOwner, PrimaryKey inOwnerKey, String inTag )
			:
			base( inLanguage, inTranslation )
		{
			// The language and text are assigned again here after the base constructor has already
			// received them.
			mLanguage = inLanguage;
			mTranslation = inTranslation;
			mOwner = inOwner;
			mOwnerKey = inOwnerKey;
			mTag = inTag;
		}

		//========================================================================================
		//========================================================================================
		internal CNewTranslation( DataRow inRow )
			:
			base( inRow )
		{
			// A null OwnerKey column leaves mOwnerKey null rather than building a key.
			if( !inRow.IsNull( "OwnerKey" ) )
			{
				mOwnerKey = new PrimaryKey( inRow, "OwnerKey", PrimaryKey.EOwner.eUnknown );
			}

			// Unboxing through Int64 requires the Owner column to arrive as a 64-bit integer; any
			// other boxed type throws InvalidCastException. A DBNull Tag becomes null through the
			// as cast.
			mOwner = (PrimaryKey.EOwner)(Int64)inRow[ "Owner" ];
			mTag = inRow[ "Tag" ] as String;
		}

		//========================================================================================
		//========================================================================================
		public override bool New
		{
			get
			{
				// This is always true, so Save inserts on every call unless the object is marked
				// Deleted. Calling Save twice inserts two rows.
				return true;
			}
		}

		//========================================================================================
		//========================================================================================
		public PrimaryKey OwnerKey
		{
			get
			{
				return mOwnerKey;
			}
			set
			{
				mOwnerKey = value;
			}
		}

		//========================================================================================
		//========================================================================================
		public override void Save( ConnMgr inConnMgr )
		{
			if( Deleted )
				return;

			if( New )
			{
				String sql = "INSERT translations SET TranslatedText=@TranslatedText, Lang=@Lang, Owner=@Owner, OwnerKey=@OwnerKey, Tag=@Tag";
				NonQuery insertTrans = new NonQuery( inConnMgr, sql );
				insertTrans.AddInputParameter( "@TranslatedText", mTranslation );
				insertTrans.AddInputParameter( "@Lang", mLanguage.Lang );
				// The owner kind is written as its Int32 value, the same form CTranslator uses
				// when it filters on Owner.
				insertTrans.AddInputParameter( "@Owner", (Int32)mOwner );
				insertTrans.AddInputParameter( "@OwnerKey", mOwnerKey );
				insertTrans.AddInputParameter( "@Tag", mTag );
				try
				{
					insertTrans.Run();
				}
				finally
				{
					// Close runs in finally, so the command is released even if the insert throws;
					// the exception still propagates to the caller.
					insertTrans.Close();
				}
			}
		}

		//========================================================================================
		//========================================================================================
		public static CNewTranslation Clone( CNewTranslation inTrans )
		{
			return new CNewTranslation( inTrans );
		}
	}
}
