/*
 * Attaches keystroke filtering and leave-time validation to Windows Forms text boxes, one filter
 * object per box. The abstract base class hooks the box's KeyPress and Validating events in its
 * constructor. Subclasses override KeyPress to reject characters by setting Handled, and override
 * Validating to accept, reject or rewrite the text (for example SSNs, plates, phone numbers, names
 * and emails). On a failed validation the base handler can cancel the focus change and tint the
 * box; it restores the original color after a later success. An optional ShouldValidate callback
 * can turn validation off per filter. A list-item type at the end wraps language records from the
 * data layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using VELRINIX.Data_Access;

namespace VELRINIX
{
    /// <summary>
    /// Base for every filter. The constructor subscribes two virtual handlers to the given box.
    /// KeyPress decides which typed characters reach the box, and DoValidating runs the subclass's
    /// Validating when focus tries to leave and applies the shared failure handling.
    /// </summary>
    public abstract class Filter
    {
		//----------------------------------------------------------------------------------------
		public delegate bool ShouldValidateType(Filter inFilter);

		//----------------------------------------------------------------------------------------
		//Data Descriptors
		protected TextBoxBase mTB;
        /// <summary>
        /// True while the box shows the salmon warning color. Only DoValidating sets it, a later
        /// successful validation clears it, and ValidationFailed reads it to decide whether to show
        /// a message box.
        /// </summary>
        protected bool mShowingWarning = false;
        /// <summary>
        /// Captured once at construction, so a back color set on the box afterwards is replaced by
        /// this one when a warning is cleared.
        /// </summary>
        protected Color mOrigBackColor;

		//----------------------------------------------------------------------------------------
		protected KeyPressEventHandler mKPEV;
		/// <summary>
		/// These hold the exact delegate instances added in the constructor, so RemoveFilters can
		/// detach them later.
		/// </summary>
		protected CancelEventHandler mCEEV;

		//----------------------------------------------------------------------------------------
		//Public Varaibles
		public ShouldValidateType ShouldValidate = null;

		//----------------------------------------------------------------------------------------
		public virtual void RemoveFilters()
		{
			// After both handlers are removed the box no longer filters keys or validates, but mTB
			// still references it.
			mTB.KeyPress -= mKPEV;
			mTB.Validating -= mCEEV;
		}
		//----------------------------------------------------------------------------------------
		protected Filter(TextBoxBase inTB)
		{
            // mTB must be assigned before anything else, because the color capture and both
            // handlers read it.
            mTB = inTB;
            mOrigBackColor = mTB.BackColor;
			// The delegates are built from virtual methods, so they call the most-derived
			// override. Subclass fields such as mMaxDigits are set after this base constructor
			// runs, but they are in place before any key or validation event can fire.
			inTB.KeyPress += mKPEV = new KeyPressEventHandler(KeyPress);
			inTB.Validating += mCEEV = new CancelEventHandler(DoValidating);
		}
        //----------------------------------------------------------------------------------------
        protected Form GetOwningForm()
        {
            // Returns null when no box is attached. The walk below also returns null when the box
            // has no Form among its ancestors, for example before it is added to a form.
            if (mTB == null)
                return null;

            // Climbs the Parent chain through panels and group boxes until it reaches the first
            // Form.
            System.Windows.Forms.Control parent = mTB.Parent;
            while (parent != null && !(parent is Form))
                parent = parent.Parent;

            return parent as Form;
        }
		//----------------------------------------------------------------------------------------
		protected void DoValidating(Object sender, System.ComponentModel.CancelEventArgs e)
		{
            // If ShouldValidate isn't set, then it implies the filter should always be valid
            if (ShouldValidate == null || ShouldValidate(this))
            {
                // A false result from the subclass's Validating is treated as a failure; the base
                // implementation always returns true.
                if (!Validating(sender, e))
                {
                    // The focus change is cancelled only if the owning form itself contains focus,
                    // or if no form can be found. When focus is leaving for another window, the
                    // user is not trapped in the box, although the warning tint below may still
                    // apply.
                    Form parent = GetOwningForm();
                    if (parent == null || parent.ContainsFocus)
                        e.Cancel = true;

                    // ValidationFailed runs before mShowingWarning is set. On the first failure no
                    // message appears and the box turns salmon. On a second consecutive failure
                    // the flag is already true, so the message box is shown. A subclass override
                    // of ValidationFailed that returns true suppresses the tint.
                    if (mTB.Focused && !ValidationFailed())
                    {
                        // The color is changed only while the box still has focus.
                        mTB.BackColor = Color.Salmon;
                        mShowingWarning = true;
                    }
                }
                else
                {
                    // The original color is restored only when this filter applied the warning, so
                    // a color set elsewhere is left alone otherwise.
                    if (mShowingWarning)
                    {
                        mTB.BackColor = mOrigBackColor;
                        mShowingWarning = false;
                    }
                }
            }
		}
		//----------------------------------------------------------------------------------------
		protected virtual bool Validating(Object sender, System.ComponentModel.CancelEventArgs e)
		{
			// By default any text is accepted.
			return true;
		}
		//----------------------------------------------------------------------------------------
		protected virtual void KeyPress(Object sender, KeyPressEventArgs e)
		{
		}

		//----------------------------------------------------------------------------------------
		protected virtual String ValidationFailedMessage()
		{
			// Subclasses can override this to give a field-specific text for the message box.
			return "Field validation failed.  Please check the information you entered for errors.";
		}
		//----------------------------------------------------------------------------------------
		protected virtual bool ValidationFailed()
		{
			// The message appears only on a repeated failure while the warning is already showing.
			// Returning false lets DoValidating go on to tint the box.
			if (mShowingWarning)
				MessageBox.Show(ValidationFailedMessage(), "Validation Failed", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			return false;
		}
		//----------------------------------------------------------------------------------------
		protected bool StdKey(Char inChar)
		{
			//0x08 == BACK SPACE
			if (inChar == (Char)0x08)
				return true;
			// Backspace is the only control character accepted here. Other control characters,
			// such as those produced by Ctrl key combinations, are rejected by every filter that
			// relies on this check.
			return false;
		}
	}
	//========================================================================================


	//========================================================================================
	public class DigitFilter : Filter
	{
		//----------------------------------------------------------------------------------------
		private int mMaxDigits = 0;
		//----------------------------------------------------------------------------------------
		public DigitFilter(TextBoxBase inTB)
			: base(inTB)
		{
		}
		//----------------------------------------------------------------------------------------
		public DigitFilter(TextBoxBase inTB, int inLimit)
			: base(inTB)
		{
			// A limit of zero, which is the default from the other constructor, means the digit
			// count is unlimited.
			mMaxDigits = inLimit;
		}
		//----------------------------------------------------------------------------------------
		static public String Strip(String inText)
		{
			// Removes thousands separators, for example "1,234" becomes "1234". The argument must
			// not be null.
			return inText.Replace(",", "");
		}
		//----------------------------------------------------------------------------------------
		protected override void KeyPress(Object sender, KeyPressEventArgs e)
		{
			// Char.IsNumber also accepts Unicode numeric characters outside 0-9, such as
			// superscripts.
			if (Char.IsNumber(e.KeyChar) || StdKey(e.KeyChar)) {
				// With a limit of 5 and the text "12345", a sixth digit is rejected. It is allowed
				// when some text is selected, because typing replaces the selection. The count
				// uses the whole Text length, including any non-digit characters already in the
				// box.
				if (!StdKey(e.KeyChar) && mMaxDigits > 0 && mTB.Text.Length >= mMaxDigits && mTB.SelectionLength == 0) {
					e.Handled = true;
					return;
				}
			}
			else {
				// Any character that is neither a number nor backspace is swallowed.
				e.Handled = true;
				return;
			}
		}
	}

	//========================================================================================
	public class LimitingFilter : Filter
	{
		//----------------------------------------------------------------------------------------
		int mMaxLength = -1;
		/// <summary>
		/// A value of -1 means no limit is set. The constructor overwrites both fields through
		/// SetLimits.
		/// </summary>
		int mMinLength = -1;
		//----------------------------------------------------------------------------------------
		public LimitingFilter(TextBoxBase inTB, int inMinLimit, int inMaxLimit)
			: base(inTB)
		{
			// Routes through SetLimits so that the control's MaxLength is applied immediately.
			SetLimits(inMinLimit, inMaxLimit);
		}
		//----------------------------------------------------------------------------------------
		public void SetLimits(int inMinLimit, int inMaxLimit)
		{
			mMinLength = inMinLimit;
			mMaxLength = inMaxLimit;

			// The control itself enforces the maximum. A maximum of zero or below maps to
			// Int32.MaxValue, which is effectively unlimited; for example, SetLimits(2, 0) caps
			// nothing.
			mTB.MaxLength = mMaxLength > 0 ? mMaxLength : Int32.MaxValue;
		}
		//----------------------------------------------------------------------------------------
		protected override bool Validating(Object sender, CancelEventArgs e)
		{
			// A negative minimum disables the check. With a minimum of 3, the text "ab" fails, and
			// empty text fails whenever the minimum is above zero.
			if (mMinLength < 0)
				return true;
			return mTB.Text.Length >= mMinLength;
		}
	}


	//========================================================================================
	public class DollarFilter : Filter
	{
		//----------------------------------------------------------------------------------------
		public DollarFilter(TextBoxBase inTB)
			: base(inTB)
		{
		}
		//----------------------------------------------------------------------------------------
		protected override void KeyPress(Object sender, KeyPressEventArgs e)
		{
			// Digits, a decimal point and backspace are allowed. Minus signs and commas are not.
			if (Char.IsNumber(e.KeyChar) || e.KeyChar == '.' || StdKey(e.KeyChar)) {
				// A second '.' is rejected whenever the text already contains one, even if the
				// existing dot is inside a selection that typing would replace.
				if (e.KeyChar == '.' && mTB.Text.Contains(".")) {
					e.Handled = true;
					return;
				}
			}
			else {
				e.Handled = true;
				return;
			}
		}
	}
	//----------------------------------------------------------------------------------------
	public class SSNFilter : Filter
	{
		//----------------------------------------------------------------------------------------
		public SSNFilter(TextBoxBase inTB)
			: base(inTB)
		{
		}
		//----------------------------------------------------------------------------------------
		static public String Strip(String inText)
		{
			// Removes dashes and uppercases the result, so "ab-12" becomes "AB12". The argument
			// must not be null.
			return inText.Replace("-", "").ToUpper();
		}
		//----------------------------------------------------------------------------------------
		static public String Strip(TextBoxBase inTB)
		{
			// Convenience overload that strips the box's current text.
			return Strip(inTB.Text);
		}
		//----------------------------------------------------------------------------------------
		static public String Format(String inText)
		{
			// Null and all-dash input both produce an empty string. Format(TextBoxBase, String)
			// treats an empty result as nothing to apply.
			if (inText == null)
				return "";

			// Nine characters become 3-2-4 groups, for example "123456789" becomes "123-45-6789".
			String strippedStr = Strip(inText);
			if (strippedStr.Length == 0)
				return "";

			//Reg. SSN  ND-ID-D   9 digits
			//Pri. SSN  ND-ID-D*  10 digits
			//ITIN      ND-ID-D*  NID-IIDD-DDD* 18 digits
			//CTIN      ND-ID-D* 
			//EIN       ND-ID-D* 
			//PTIN      ND-ID-D* 
			if (strippedStr.Length == 9)
				return String.Format("{0}-{1}-{2}", strippedStr.Substring(0, 3), strippedStr.Substring(3, 2), strippedStr.Substring(5, 4));
			// With ten characters, a leading letter keeps the text undashed and uppercased.
			// Otherwise a fourth group is added, so "1234567890" becomes "123-45-6789-0".
			if (strippedStr.Length == 10) {
				if (Char.IsLetter(strippedStr[0]))
					return strippedStr.ToUpper();
				return String.Format("{0}-{1}-{2}-{3}", strippedStr.Substring(0, 3), strippedStr.Substring(3, 2), strippedStr.Substring(5, 4), strippedStr.Substring(9, 1));
			}
			// Eighteen characters are returned uppercased without dashes.
			if (strippedStr.Length == 18)
				return strippedStr.ToUpper();
			
			// Any other length yields an empty string.
			return "";
		}
		//----------------------------------------------------------------------------------------
		static public bool Format(TextBoxBase inTB, String inText)
		{
			// An empty result leaves the box unchanged and still succeeds. For example, "12345"
			// stays as typed and is accepted.
			String formattedString = Format(inText);
			if (formattedString.Length == 0)
				return true;
			// A null box simply skips the write-back.
			if (inTB != null)
				inTB.Text = formattedString;

			// Every path returns true, so SSN validation never fails; it only reformats lengths it
			// recognizes.
			return true;
		}
		//----------------------------------------------------------------------------------------
		protected override bool Validating(Object sender, CancelEventArgs e)
		{
			// The sender is the filtered box. Its text is rewritten in place when its length
			// matches a known layout.
			return Format(sender as TextBoxBase, (sender as TextBoxBase).Text);
		}
		//----------------------------------------------------------------------------------------
		protected override void KeyPress(Object sender, KeyPressEventArgs e)
		{
		}
	}
	//========================================================================================
	public class VehicleLicenseFilter : Filter
	{
		//----------------------------------------------------------------------------------------
		public VehicleLicenseFilter(TextBoxBase inTB)
			: base(inTB)
		{
		}
		//----------------------------------------------------------------------------------------
		static public String Strip(String inText)
		{
			// Only spaces are removed, and case is not changed here. The argument must not be
			// null.
			return inText.Replace(" ", "");
		}
		//----------------------------------------------------------------------------------------
		static public String Strip(TextBoxBase inTB)
		{
			return Strip(inTB.Text);
		}
		//----------------------------------------------------------------------------------------
		static public String Format(String inText)
		{
			// Returns "" when the input is empty after stripping. Lengths other than 6 or 7 return
			// the original input, spaces included.
			String outStr = "";

			String stripped = Strip(inText);
			if (stripped.Length == 0)
				return outStr;

			// Six characters become 3 and 3, so "abc123" becomes "ABC 123". Seven characters
			// become 3 and 4, so "abc1234" becomes "ABC 1234".
			if (stripped.Length == 6)
				outStr = String.Format("{0} {1}", stripped.Substring(0, 3).ToUpper(), stripped.Substring(3, 3).ToUpper());
			else if (stripped.Length == 7)
				outStr = String.Format("{0} {1}", stripped.Substring(0, 3).ToUpper(), stripped.Substring(3, 4).ToUpper());
			else
				return inText;

			return outStr;
		}
		//----------------------------------------------------------------------------------------
		static public bool Format(String inText, out String outText)
		{
			// outText is "" on both the empty path and the failure path, so callers must check the
			// return value to tell them apart.
			outText = "";
			String stripped = Strip(inText);
			if (stripped.Length == 0)
				return true;
			// Any length other than 6 or 7, after spaces are removed, is a failure, which makes
			// validation fail.
			if (stripped.Length != 6 && stripped.Length != 7)
				return false;
			// Substring(3, Length - 3) covers both lengths in one expression and gives the same
			// layout as the string overload.
			outText = String.Format("{0} {1}", stripped.Substring(0, 3).ToUpper(), stripped.Substring(3, stripped.Length - 3).ToUpper());
			return true;
		}
		//----------------------------------------------------------------------------------------
		static public bool Format(TextBoxBase inTB, String inText)
		{
			// On failure the box text is left untouched.
			String formattedString;
			if (Format(inText, out formattedString) == false)
				return false;

			// On success the text is overwritten, even with "". Text made only of spaces is
			// therefore cleared.
			inTB.Text = formattedString;
			return true;
		}
		//----------------------------------------------------------------------------------------
		protected override bool Validating(Object sender, CancelEventArgs e)
		{
			// Validation succeeds exactly when the text can be formatted or is blank.
			return Format(sender as TextBoxBase, (sender as TextBoxBase).Text);
		}
		//----------------------------------------------------------------------------------------
		protected override void KeyPress(Object sender, KeyPressEventArgs e)
		{
			// Letters, digits, space and backspace are allowed. All other characters are
			// swallowed.
			if (Char.IsNumber(e.KeyChar) || Char.IsLetter(e.KeyChar) ||
				e.KeyChar == ' ' ||
				StdKey(e.KeyChar))
				return;

			e.Handled = true;
		}
	}
	//========================================================================================
	public class EmpNumFilter : Filter
	{
		//----------------------------------------------------------------------------------------
		public EmpNumFilter(TextBoxBase inTB)
			: base(inTB)
		{
		}
		//----------------------------------------------------------------------------------------
		protected override bool Validating(Object sender, CancelEventArgs e)
		{
			// Empty text is accepted, so the field is optional. Otherwise exactly 9 characters are
			// required.
			TextBoxBase textBox = sender as TextBoxBase;
			if (textBox.Text.Length == 0)
				return true;
			if (textBox.Text.Length != 9)
				return false;

			// The accepted value is uppercased in the box.
			textBox.Text = textBox.Text.ToUpper();
			return true;
		}
		//----------------------------------------------------------------------------------------
		protected override void KeyPress(Object sender, KeyPressEventArgs e)
		{
			// The character class depends on the current total length, not on the caret position.
			// With "AB" a letter is accepted; once the text is "ABC", only digits are.
			if ((sender as TextBoxBase).Text.Length < 3) {
				if (Char.IsLetter(e.KeyChar) || StdKey(e.KeyChar))
					return;
			}
			else {
				if (Char.IsNumber(e.KeyChar) || StdKey(e.KeyChar))
					return;
			}

			e.Handled = true;
		}
	}
	//========================================================================================
	public class ClientNumFilter : Filter
	{
		//----------------------------------------------------------------------------------------
		public ClientNumFilter(TextBoxBase inTB)
			: base(inTB)
		{
		}
		//----------------------------------------------------------------------------------------
		protected override bool Validating(Object sender, CancelEventArgs e)
		{
			// Empty text passes. Non-empty text must be 9 to 11 characters long, inclusive.
			TextBoxBase textBox = sender as TextBoxBase;
			if (textBox.Text.Length == 0)
				return true;
			if (textBox.Text.Length < 9 || textBox.Text.Length > 11)
				return false;

			// The accepted value is written back uppercased.
			textBox.Text = textBox.Text.ToUpper();
			return true;
		}
		//----------------------------------------------------------------------------------------
		protected override void KeyPress(Object sender, KeyPressEventArgs e)
		{
			// While fewer than four characters are present, letters and digits are allowed; after
			// that only digits are. This is based on length, as in EmpNumFilter.
			if ((sender as TextBoxBase).Text.Length < 4) {
				if (Char.IsNumber(e.KeyChar) || Char.IsLetter(e.KeyChar) || StdKey(e.KeyChar))
					return;
			}
			else {
				if (Char.IsNumber(e.KeyChar) || StdKey(e.KeyChar))
					return;
			}

			e.Handled = true;
		}
	}
	//----------------------------------------------------------------------------------------
	public class PhoneNumFilter : Filter
	{
		//----------------------------------------------------------------------------------------
		public PhoneNumFilter(TextBoxBase inTB)
			: base(inTB)
		{
		}
		//----------------------------------------------------------------------------------------
		static public String Strip(String inText)
		{
			// Null or empty input returns "".
			if (String.IsNullOrEmpty(inText))
				return "";

			//Validate against alpha chars
			if (inText.Count(x => char.IsLetter(x)) > 0)
				return "";

			//Clean out non digit characters
			String outStr = inText.Replace("-", "");
			// Any letter in the input makes Strip return "", before separators are removed.
			outStr = outStr.Replace("\\", "");
			outStr = outStr.Replace("/", "");
			outStr = outStr.Replace("(", "");
			outStr = outStr.Replace(")", "");
			outStr = outStr.Replace(" ", "");
			// Only these separators are removed, so characters like '+' or '#' remain. For
			// example, "(555) 123-4567" becomes "5551234567".
			outStr = outStr.Replace(".", "");

			return outStr;
		}
		//----------------------------------------------------------------------------------------
		static public String Strip(TextBoxBase inTB)
		{
			return Strip(inTB.Text);
		}
		//----------------------------------------------------------------------------------------
		static public String Format(String inText, CountryCode inCountry = null, bool inIncludeCountryCode = false)
		{
			String outStr;
			// The bool overload returns true on every path, so this returns its formatted output.
			if (Format(inText, out outStr, inCountry, inIncludeCountryCode))
				return outStr;
			return inText;
		}
		//----------------------------------------------------------------------------------------
		static public bool Format(String inText, out String outText, CountryCode inCountry = null, bool inIncludeCountryCode = false)
		{
			outText = "";
			// An empty strip result, which also happens when the input contains letters, succeeds
			// with outText "". Through Format(TextBoxBase, …) this clears the box.
			String stripped = Strip(inText);
			if (stripped.Length == 0)
				return true;

			// Ten digits with no country, or with country code "1", get the (555) 123-4567 layout.
			if (stripped.Length == 10) {
				if (inCountry == null || inCountry.Code == "1") {
					outText = String.Format("({0}) {1}-{2}", stripped.Substring(0, 3), stripped.Substring(3, 3), stripped.Substring(6, 4));
					return true;
				}
			}

			// In all other cases the digits are kept bare. A "+code " prefix is added only when a
			// country is known and the caller asks for it, for example "+44 2079460000".
			if(inCountry != null && inIncludeCountryCode)
			{
				outText = "+" + inCountry.Code + " " + stripped;
			}
			else
			{
				outText = stripped; // country code excluded.
			}

			return true;
		}

        //----------------------------------------------------------------------------------------
        static public bool Format(TextBoxBase inTB, String inText, CountryCode inCountry = null, bool inIncludeCountryCode = false)
        {
			#region Begin Validation
			// Fills inCountry from the box's Tag only when the caller passed null.
			GetCountryCode(inTB, ref inCountry);
            String formattedString;
            if (Format(inText, out formattedString, inCountry, inIncludeCountryCode) == false)
                return false;

            // The box is overwritten unconditionally, which can set it to "".
            inTB.Text = formattedString;
            return true;
		}

		//----------------------------------------------------------------------------------------
		static protected void GetCountryCode(TextBoxBase inTB, ref CountryCode ioCountryCode)
		{
			// A country supplied by the caller takes priority over the UI selection.
			if (ioCountryCode != null)
				return;
			if (inTB == null)
				return;

			// The Tag must hold a CountryCode.UIData. If it does not, or its selected item is not
			// a CountryCode, the country stays null and 10-digit numbers use the (555) 123-4567
			// layout.
			CountryCode.UIData uiData = inTB.Tag as CountryCode.UIData;

			if(uiData != null && uiData.Countries != null)
				ioCountryCode = uiData.Countries.SelectedItem as CountryCode;
		}

		#endregion End Validation

		//----------------------------------------------------------------------------------------
		protected override bool Validating(Object sender, CancelEventArgs e)
        {
			// Senders that are not text boxes are accepted without change.
			TextBoxBase tb = sender as TextBoxBase;
			if (tb == null)
				return true;

			// The country is resolved here, so the lookup inside Format finds it already set.
			// inIncludeCountryCode keeps its default of false, so validation never adds a "+"
			// prefix.
			CountryCode cc = null;
			GetCountryCode(tb, ref cc);
			// Format reports false only when the bool overload does, which it never does, so phone
			// validation only reformats and never fails.
			return Format(tb, tb.Text, cc);
        }

		//----------------------------------------------------------------------------------------
		protected override void KeyPress(Object sender, KeyPressEventArgs e)
		{
			// Digits, '-', parentheses and backspace can be typed. Spaces, dots and slashes are
			// not, although Strip removes them from pasted text.
			if (Char.IsNumber(e.KeyChar) || e.KeyChar == '-' || e.KeyChar == '(' || e.KeyChar == ')' || StdKey(e.KeyChar))
				return;

			e.Handled = true;
		}
	}
	//========================================================================================
	public class PrivateIDFilter : Filter
	{
		//----------------------------------------------------------------------------------------
		public PrivateIDFilter(TextBoxBase inTB)
			: base(inTB)
		{
		}
		//----------------------------------------------------------------------------------------
		static public bool Format(TextBoxBase inTB, String inText)
		{
			// Accepts any text and leaves it unchanged.
			return true;
		}
		//----------------------------------------------------------------------------------------
		protected override bool Validating(Object sender, CancelEventArgs e)
		{
			return Format(sender as TextBoxBase, (sender as TextBoxBase).Text);
		}
		//----------------------------------------------------------------------------------------
		protected override void KeyPress(Object sender, KeyPressEventArgs e)
		{
			// Only digits, '*' and backspace are allowed.
			if (Char.IsNumber(e.KeyChar) || e.KeyChar == '*' || StdKey(e.KeyChar))
				return;

			e.Handled = true;
		}
	}
	//========================================================================================
	public class PINFilter : Filter
	{
		//----------------------------------------------------------------------------------------
		public PINFilter(TextBoxBase inTB)
			: base(inTB)
		{
		}
		//----------------------------------------------------------------------------------------
		protected override bool Validating(Object sender, CancelEventArgs e)
		{
			// Empty text passes. Otherwise the length must be exactly 4, and the characters are
			// not checked here; KeyPress limits them to numbers.
			String text = (sender as TextBoxBase).Text;
			if (text.Length == 0)
				return true;
			if (text.Length != 4)
				return false;
			return true;
		}
		//----------------------------------------------------------------------------------------
		protected override void KeyPress(Object sender, KeyPressEventArgs e)
		{
			if (Char.IsNumber(e.KeyChar) || StdKey(e.KeyChar))
				return;

			e.Handled = true;
		}
	}
	//----------------------------------------------------------------------------------------
	public class PasswordFilter : Filter
	{
		//----------------------------------------------------------------------------------------
		public PasswordFilter(TextBoxBase inTB)
			: base(inTB)
		{
		}
		//----------------------------------------------------------------------------------------
		protected override bool Validating(Object sender, CancelEventArgs e)
		{
			// Empty text passes. Any text of 1 to 8 characters passes, and longer text fails.
			String text = (sender as TextBoxBase).Text;
			if (text.Length == 0)
				return true;
			if (text.Length > 8)
				return false;
			return true;
		}
		//----------------------------------------------------------------------------------------
		protected override void KeyPress(Object sender, KeyPressEventArgs e)
		{
			// Letters and digits in the Unicode sense, plus backspace, are allowed. All
			// punctuation is rejected.
			if (Char.IsLetterOrDigit(e.KeyChar) || StdKey(e.KeyChar))
				return;

			e.Handled = true;
		}
	}
	//========================================================================================
	public class NameFilter : Filter
	{
		//----------------------------------------------------------------------------------------
		bool mAllowAllCaps = false;
		/// <summary>
		/// Both flags default to false with the single-argument constructor.
		/// </summary>
		bool mAllowNumbers = false;

		//----------------------------------------------------------------------------------------
		public NameFilter(TextBoxBase inTB)
			: base(inTB)
		{
		}
		//----------------------------------------------------------------------------------------
		public NameFilter(TextBoxBase inTB, bool inAllowAllCaps, bool inAllowNumbers)
			: base(inTB)
		{
			mAllowAllCaps = inAllowAllCaps;
			mAllowNumbers = inAllowNumbers;
		}
		//----------------------------------------------------------------------------------------
		static public String Format(String t, bool inAllowAllCaps)
		{
			// Null or empty input is returned unchanged.
			if (t == null || t.Length == 0)
				return t;

			//Don't convert all caps strings
			if (!inAllowAllCaps && t.Length > 1 && Char.IsUpper(t[1]))
				t = t.ToLower();

			// After the optional lowercasing, the first letter is capitalized. With all caps not
			// allowed, "mCDONALD" becomes "mcdonald", then "Mcdonald", and the Mc rule below gives
			// "McDonald".
			if (Char.IsLower(t[0]))
				t = Char.ToUpper(t[0]).ToString() + t.Substring(1, t.Length - 1);

			//Find the single dash separator
			if (t.Contains("-")) {
				// Only the first dash is handled. "smith-jones" becomes "Smith-Jones", while a
				// trailing dash as in "Anne-" leaves the text unchanged.
				Int32 index = t.IndexOf('-');
				if (index < t.Length - 1)
					t = String.Format("{0}-{1}{2}", t.Substring(0, index), Char.ToUpper(t[index + 1]), t.Substring(index + 2));
			}

			//Check for and correct Mc Name
			if (t.StartsWith("Mc") && t.Length >= 3) {
				// The character after "Mc" is uppercased. Length 3 is safe because Substring(3)
				// then returns "", so "Mca" becomes "McA".
				t = String.Format("{0}{1}{2}", t.Substring(0, 2), Char.ToUpper(t[2]), t.Substring(3));
			}

			return t;
		}
		//----------------------------------------------------------------------------------------
		protected override bool Validating(Object sender, CancelEventArgs e)
		{
			// Name validation always succeeds. It only reformats non-empty text.
			TextBoxBase textBox = sender as TextBoxBase;

			String text = textBox.Text;
			if (text.Length == 0)
				return true;

			textBox.Text = Format(text, mAllowAllCaps);
			return true;
		}
		//----------------------------------------------------------------------------------------
		protected override void KeyPress(Object sender, KeyPressEventArgs e)
		{
			// Letters, apostrophe, space, comma, period, dash, ampersand and backspace are
			// allowed.
			if (Char.IsLetter(e.KeyChar) || e.KeyChar == '\'' || e.KeyChar == ' ' || e.KeyChar == ',' || e.KeyChar == '.' || e.KeyChar == '-' || e.KeyChar == '&' || StdKey(e.KeyChar))
				return;

			// Digits are added only when the filter was built with inAllowNumbers.
			if (mAllowNumbers && Char.IsNumber(e.KeyChar))
				return;


			e.Handled = true;
		}
	}
	//========================================================================================
	public class EmailFilter : Filter
	{
		//----------------------------------------------------------------------------------------
		public EmailFilter(TextBoxBase inTB)
			: base(inTB)
		{
		}
		//----------------------------------------------------------------------------------------
		protected override bool Validating(Object sender, CancelEventArgs e)
		{
			TextBoxBase textBox = sender as TextBoxBase;

			// The checks run on a lowercased copy. They require some '@' and some '.', and forbid
			// spaces and angle brackets, but do not check order; "a.b@c" passes and "a@b" fails.
			// The box is rewritten in lowercase only on success.
			String text = textBox.Text.ToLower();
			if (text.Length == 0)
				return true;
			if (text.IndexOf('@') == -1)
				return false;
			if (text.IndexOf('.') == -1)
				return false;
			if (text.IndexOf(' ') != -1)
				return false;
			if (text.IndexOf('<') != -1)
				return false;
			if (text.IndexOf('>') != -1)
				return false;
			textBox.Text = text;
			return true;
		}
		//----------------------------------------------------------------------------------------
		protected override void KeyPress(Object sender, KeyPressEventArgs e)
		{
			// A second '@' is rejected while the text already has one, regardless of any
			// selection.
			if (e.KeyChar == '@') {
				if ((sender as TextBoxBase).Text.IndexOf("@") != -1) {
					e.Handled = true;
					return;
				}
			}
			else {
				// Besides '@', only letters, digits, '-', '.', '_' and backspace can be typed, so
				// characters such as '+' are swallowed.
				if (Char.IsLetter(e.KeyChar) || Char.IsDigit(e.KeyChar) || e.KeyChar == '-' || e.KeyChar == '.' || e.KeyChar == '_' || StdKey(e.KeyChar))
					return;

				e.Handled = true;
			}
		}
	}
	//========================================================================================
	public class LangItem : PKListItem
	{
		//----------------------------------------------------------------------------------------
		static public List<LangItem> GetLanguages(ConnMgr inConnMgr)
		{
			// Each CLang record is wrapped in a LangItem, in the order the data layer returns
			// them.
			List<CLang> langs = CLang.GetLanguages(inConnMgr);
			List<LangItem> items = new List<LangItem>();
			foreach (CLang lang in langs) {
				LangItem itm = new LangItem(lang);
				items.Add(itm);
			}
			return items;
		}
		//----------------------------------------------------------------------------------------
		public CLang Lang { get; private set; }
		//----------------------------------------------------------------------------------------
		public LangItem(CLang inLang)
			: base(new PrimaryKey((int)inLang.Lang, PrimaryKey.EOwner.eUnknown), inLang.Name)
		{
			// The base list item receives a PrimaryKey built from inLang.Lang cast to int with
			// owner eUnknown, plus the language name. The full record is kept here for callers.
			Lang = inLang;
		}
	}
}
