/*
 * Represents a phone country code as a list item and keeps a process-wide cache of all codes,
 * loaded once from phone_codes, with the current user's default marked. CountryCodes returns fresh
 * copies of the cached items, whose display text is either the country name or its abbreviation.
 * The key constructor looks in those copies before it queries a single row. The ComboBox overload
 * fills a combo, stores one shared UIData in the Tag of each bound control and hooks their change
 * events. Picking a country then shows its dialling prefix, and typing a number that starts with
 * '+' turns the country choice off.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;

using VELRINIX.App;

namespace VELRINIX.Data_Access
{
    public class CountryCode : PKListItem
    {
        /// <summary>
        /// Null until the first load; after that it is only appended to and never reloaded, so
        /// later changes to phone_codes or to the user's default are not seen.
        /// </summary>
        private static List<CountryCode> sCountryCodes;

        #region Properties
        public bool Default { get; set; }
        public string Country { get; set; }
        public string Abbrev { get; set; }
        public string Code { get; set; }
        public int MinDigits { get; set; }
        public int MaxDigits { get; set; }
        #endregion

        #region Constructors
        public CountryCode(PrimaryKey inKey)
            : base(inKey)
        {
        }
        public CountryCode(CountryCode cc)
            : base(cc.Key)
        {
            Update(cc);
        }
        /// <summary>
        /// Builds the item for a key and prefers the cached copy, taking that copy's display text.
        /// A key not in the cache is read on its own and appended to the cache. That single-row
        /// query selects no FK_CountryCode, so such an item is never the default. If no row is
        /// found, the item keeps only its key.
        /// </summary>
        public CountryCode(ConnMgr inConnMgr, PrimaryKey inKey, bool inUseAbbrev = false)
            : base(inKey)
        {
            foreach (var cc in CountryCodes(inConnMgr, inUseAbbrev))
            {
                if (cc.Key == inKey)
                {
                    Update(cc);
                    SetItems(cc.Text, null);
                    return;
                }
            }

            var SQLStr = "SELECT Country, Abbrev, CountryCode FROM phone_codes WHERE " + PrimaryKey.WhereClause;
            var query = new Query(inConnMgr, SQLStr, "phone_codes", false);
            inKey.AddWhereParms(query);
            var dt = query.Run();
            query.Close();

            if (dt.Rows.Count == 1)
            {
                Update(dt.Rows[0]);
                if (inUseAbbrev)
                    UpdateItemsShort();
                else
                    UpdateItems();

                sCountryCodes.Add(this);
            }
        }
        public CountryCode(DataRow inRow) : base(inRow)
        {
            Update(inRow);
        }
        #endregion

        #region Support Methods
        private void Update(DataRow inRow)
        {
            Country = inRow["Country"] as string;
            Abbrev = inRow["Abbrev"] as string;
            Code = inRow["CountryCode"] as string;
            // Only the bulk load selects FK_CountryCode, the user's chosen code. The LEFT JOIN
            // repeats that value on every row, so the row whose own key matches it is flagged as
            // the default.
            if (inRow.Table.Columns.Contains("FK_CountryCode"))
            {
                var key = new PrimaryKey(inRow, "FK_CountryCode", PrimaryKey.EOwner.eUnknown);
                if (key == Key)
                    Default = true;
            }
        }
        private void Update(CountryCode inCC)
        {
            Country = inCC.Country;
            Abbrev = inCC.Abbrev;
            Code = inCC.Code;
            Default = inCC.Default;
        }
        #endregion

        public override void UpdateItems()
        {
            SetItems(Country, null);
        }
        public void UpdateItemsShort()
        {
            SetItems(Abbrev, null);
        }

        /// <summary>
        /// Returns copies, so callers can change display text or Default without touching the
        /// cache; each copy shows the abbreviation or the country name, as asked.
        /// </summary>
        public static List<CountryCode> CountryCodes(ConnMgr inConnMgr, bool inUseAbbrev)
        {
            LoadDefaultCodes(inConnMgr);
            var items = new List<CountryCode>(sCountryCodes.Count);
            foreach (var cc in sCountryCodes)
            {
                var item = new CountryCode(cc);
                if (inUseAbbrev)
                    item.UpdateItemsShort();
                else
                    item.UpdateItems();
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Rows come ordered by country name. If no row matches the user's saved code, the first
        /// one alphabetically becomes the default. An empty result leaves the cache as an empty
        /// list, which still counts as loaded.
        /// </summary>
        private static void LoadDefaultCodes(ConnMgr inConnMgr)
        {
            if (sCountryCodes != null)
                return;

            var countryCodes = new List<CountryCode>();
            var SQLStr = "SELECT phone_codes.PK_Index, Country, Abbrev, CountryCode, FK_CountryCode" +
                         " FROM phone_codes LEFT JOIN users ON users.PK_Index=@UserKey ORDER BY Country";
            var query = new Query(inConnMgr, SQLStr, "phone_codes", false);
            query.AddInputParameter("@UserKey", inConnMgr.UserKey);
            var dt = query.Run();
            query.Close();

            var found = false;
            foreach (DataRow dr in dt.Rows)
            {
                var cc = new CountryCode(dr);
                cc.UpdateItems();
                countryCodes.Add(cc);
                if (cc.Default)
                    found = true;
            }
            if (!found && countryCodes.Count >= 1)
                countryCodes[0].Default = true;

            sCountryCodes = countryCodes;
        }

        /// <summary>
        /// Returns the item it selected as the default, which is null only when there are no codes.
        /// </summary>
        static public CountryCode CountryCodes(ConnMgr inConnMgr, bool inUseAbbrev, ComboBox inCountries, Label inLabel,
            TextBox inText = null, ComboBox inAddress = null)
        {
            var items = CountryCodes(inConnMgr, inUseAbbrev);

            inCountries.Items.Clear();
            inCountries.SelectedValueChanged += InCombo_SelectedValueChanged;
            var ui = new UIData()
            {
                Countries = inCountries,
                Label = inLabel,
                Text = inText,
                Addresses = inAddress
            };
            // The same UIData object goes into the Tag of each bound control, so any handler can
            // reach the other controls.
            inCountries.Tag = ui;

            if (inText != null)
            {
                inText.Tag = ui;
                inText.TextChanged += InText_TextChanged;
            }
            if (inAddress != null)
            {
                inAddress.Tag = ui;
                inAddress.TextChanged += InAddress_TextChanged;
            }

            CountryCode def = null;

            foreach (var cc in items)
            {
                inCountries.Items.Add(cc);
                if (cc.Default)
                    def = cc;
            }
            if (def != null)
                inCountries.SelectedItem = def;

            return def;
        }

        private static void InAddress_TextChanged(object sender, EventArgs e)
        {
            try
            {
                var combo = sender as ComboBox;
                if (combo == null) return;
                var ui = combo.Tag as UIData;
                if (ui == null) return;

                HandleTextChanged(combo.Text, ui);
            }
            catch { }
        }
        private static void InText_TextChanged(object sender, EventArgs e)
        {
            try
            {
                var text = sender as TextBox;
                if (text == null) return;
                var ui = text.Tag as UIData;
                if (ui == null) return;

                HandleTextChanged(text.Text, ui);
            }
            catch { }
        }

        /// <summary>
        /// A leading '+' means the number carries its own country code, so the combo is disabled
        /// and cleared; clearing also fires SelectedValueChanged with no item, which blanks the
        /// label. Otherwise the combo is re-enabled and, if nothing is selected, the default item
        /// is picked back, or the first item when none is marked. With an empty combo, Items[0]
        /// throws, and the calling handler's catch swallows it.
        /// </summary>
        private static void HandleTextChanged(string inText, UIData inData)
        {
            if (inText.Length > 0 && inText[0] == '+')
            {
                inData.Countries.Enabled = false;
                inData.Countries.SelectedIndex = -1;
                if (inData.Label != null)
                    inData.Label.Text = "";
            }
            else
            {
                inData.Countries.Enabled = true;
                if (inData.Countries.SelectedIndex < 0)
                {
                    var def = inData.Countries.Items[0] as CountryCode;
                    foreach (var item in inData.Countries.Items)
                    {
                        var cc = item as CountryCode;
                        if (cc == null) continue;
                        if (cc.Default)
                        {
                            def = cc;
                            break;
                        }
                    }
                    inData.Countries.SelectedItem = def;
                }
            }
        }

        private static void InCombo_SelectedValueChanged(object sender, EventArgs e)
        {
            try
            {
                var combo = sender as ComboBox;
                if (combo == null) return;
                var ui = combo.Tag as UIData;
                if (ui == null) return;

                var cc = combo.SelectedItem as CountryCode;
                if (cc != null)
                {
                    // Example: a code of "44" shows "+44". The typed number is reformatted for the
                    // new country and replaced only when formatting returns a non-empty string.
                    ui.Label.Text = "+" + cc.Code;
                    if (ui.Text != null && ui.Text.Text.Length > 0)
                    {
                        string num = PhoneNumFilter.Format(ui.Text.Text, cc, false);
                        if (num.Length > 0)
                            ui.Text.Text = num;
                    }
                }
                else
                    ui.Label.Text = "";
            }
            catch { }
        }
        /// <summary>
        /// Groups the controls of one binding; Text and Addresses may be null.
        /// </summary>
        public class UIData
        {
            public ComboBox Countries { get; set; }
            public ComboBox Addresses { get; set; }
            public Label   Label { get; set; }
            public TextBox Text { get; set; }
        }
    }
}
