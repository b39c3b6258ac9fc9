/*
 * Pairs an experiment file's path on the instrument with its path on the PC and its owner. The
 * owner and instrument path are fixed at construction; only the PC path can be changed later.
 */
namespace Agilent.AriaMx.Communication
{
    public class PostRunFileInfo 
    {
        #region Public Members
        public UserInfo FileOwner { get; private set; }
        public string FullFilePathAtInstrument { get; private set; }
        public string FullFilePathAtPC { get; set; }
        public PostRunFileInfo(UserInfo experimentOwnerUserInfo, string fullFilePathAtInstrument, string fullFilePathAtPC)
        {
            FileOwner = experimentOwnerUserInfo;
            FullFilePathAtInstrument = fullFilePathAtInstrument;
            FullFilePathAtPC = fullFilePathAtPC;
        }

        #endregion Public Members
    }
}
