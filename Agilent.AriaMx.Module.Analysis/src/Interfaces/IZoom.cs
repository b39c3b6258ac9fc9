/*
 * Declares a single operation that implementers use to reset their zoom.
 */
namespace Agilent.AriaMx.Module.Analysis.Interfaces
{
   public interface IZoom
   {
      void ResetZoom();
   }
}
