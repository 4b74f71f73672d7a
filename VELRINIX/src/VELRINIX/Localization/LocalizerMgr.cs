/*
 * Creates string localizers from one shared ResourceManager-based factory, built on first use with
 * default localization options and a logger factory that discards output. Localizers come from
 * either a type argument or a form's runtime type. GetString builds a new localizer for each
 * lookup, and a missing resource gives back the ID itself.
 */
using System.Windows.Forms;

using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging.Abstractions;

namespace VELRINIX.Localization
{
    public static class LocalizerMgr
    {
        private static ResourceManagerStringLocalizerFactory sRMSLFactory;

        private static void CreateStringFactory()
        {
            if (sRMSLFactory != null)
                return;

            var factory = new NullLoggerFactory();
            sRMSLFactory = new ResourceManagerStringLocalizerFactory(Options.Create(new LocalizationOptions()), factory);
        }

        private static ResourceManagerStringLocalizerFactory StringFactory
        {
            get
            {
                if (sRMSLFactory == null)
                    CreateStringFactory();

                return sRMSLFactory;
            }
        }

        public static IStringLocalizer GetStringLocalizer<T>()
        {
            return new StringLocalizer<T>(StringFactory);
        }
        public static IStringLocalizer GetStringLocalizer(Form inForm)
        {
            // Uses the form's derived class, so resources are looked up under that class's name.
            return StringFactory.Create(inForm.GetType());
        }
        public static string GetString(Form inForm, string inID)
        {
            var localizer = GetStringLocalizer(inForm);
            return localizer[inID];
        }
    }
}
