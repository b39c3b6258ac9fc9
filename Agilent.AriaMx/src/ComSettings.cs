/*
 * Supplies the empty constructor used to build the synchronized shared settings instance.
 */
namespace Agilent.AriaMx {

    internal sealed partial class ComSettings {

        public ComSettings() {
        }
    }
}
