/*
 * Declares event-argument members exposing an ElementChangedEventArgs and two ToString forms, one
 * of which takes indentation strings.
 */
namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    #region InterfaceTypes
    public interface IChainedEventArgs
    {

        ElementChangedEventArgs CauseEventArgs { get; }

        string ToString(string baseIndentation, string additionalIndentation);

        string ToString();
    }

    #endregion
}
