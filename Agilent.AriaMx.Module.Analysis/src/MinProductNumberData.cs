/*
 * Value holder for a minimum product number and a value range.
 */
namespace Agilent.AriaMx.Module.Analysis
{
  public struct MinProductNumberData
  {
    public double MinProductNumber { get; set; }
    public double MinValue { get; set; }
    public double MaxValue { get; set; }
  }
}
