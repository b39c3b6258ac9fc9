/*
 * Declares three generic delegates: one takes a value, and two return a value with identical
 * signatures.
 */
namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    public delegate void ChangeAction<T>(T value);

    public delegate T GenerateAction<T>();

    public delegate T SetAction<T>();
}
