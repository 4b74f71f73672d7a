/*
 * Adds Form extension methods that cache a string localizer in the form's Tag and look strings up
 * through it. The setup methods store a localizer the first time and return the cached one
 * afterwards. Localizer uses the cached one if there is one; otherwise it builds a new one for
 * that single lookup.
 */
using System.Windows.Forms;
using Microsoft.Extensions.Localization;

namespace VELRINIX.Localization
{
    public static class FormLocalizer
    {
        public static string Localizer(this Form form, string inID)
        {
            if (form.Tag is IStringLocalizer localizer)
                return localizer.GetString(inID);

            return LocalizerMgr.GetString(form, inID);
        }

        /// <summary>
        /// Any other object already held in Tag is replaced.
        /// </summary>
        public static IStringLocalizer SetupLocalizerForForm<T>(this Form inForm)
        {
            if (inForm.Tag is IStringLocalizer localizer) return localizer;

            localizer = LocalizerMgr.GetStringLocalizer<T>();
            inForm.Tag = localizer;

            return localizer;
        }

        public static IStringLocalizer SetupFormLocalizer(this Form inForm)
        {
            if (inForm.Tag is IStringLocalizer localizer) return localizer;

            localizer = LocalizerMgr.GetStringLocalizer(inForm);
            inForm.Tag = localizer;

            return localizer;
        }
    }
}
