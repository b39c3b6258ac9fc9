/*
 * Loads one PGP keyring shared by all subclasses. The static constructor registers the library
 * license, then loads the public and secret key rings from resources embedded in this assembly
 * into s_keyring. This runs once per process, before the type is first used.
 */
using System.IO;
using System.Reflection;
using SBPGPKeys;
using SBUtils;

namespace Agilent.AriaMx.Storage
{
    public abstract class PGPInitBase
    {
        #region Constants

        protected const string PUBLIC_KEY_NAME = "Agilent.AriaMx.Storage.public.pgp";
        protected const string SECRET_KEY_NAME = "Agilent.AriaMx.Storage.secret.pgp";

        #endregion //Constants

        #region Members
        protected static TElPGPKeyring s_keyring;
        #endregion //Members

        #region Constructor
        static PGPInitBase()
        {
            __Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");

            s_keyring = new TElPGPKeyring();
            Assembly assembly = Assembly.GetExecutingAssembly();
            using (Stream stream = assembly.GetManifestResourceStream(PUBLIC_KEY_NAME))
            {
                using (Stream stream2 = assembly.GetManifestResourceStream(SECRET_KEY_NAME))
                    s_keyring.Load(stream, stream2, true);
            }
        }
        #endregion //Constructor
    }
}
