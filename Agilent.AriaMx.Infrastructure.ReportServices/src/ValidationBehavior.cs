using System.Windows.Controls;
using System.Windows.Data;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Helpers for the validation state of input boxes.
    /// </summary>
    public static class ValidationBehavior
    {
        /// <summary>
        /// Clears the validation errors of the box's text binding, so a stale error does not show
        /// when the view is used again.
        /// </summary>
        /// <param name="textBox">The box</param>
        public static void ClearHasErrorProperty(TextBox textBox)
        {
            BindingExpression binding = textBox.GetBindingExpression(TextBox.TextProperty);
            if (binding != null)
            {
                Validation.ClearInvalid(binding);
            }
        }
    }

    /// <summary>
    /// The restore experiment dialog (a Window), exported by the archiving module.
    /// </summary>
    public interface IRestoreExperimentDialog
    {
    }

    /// <summary>
    /// The transaction log dialog (a Window), exported by the archiving module.
    /// </summary>
    public interface ITransactionLogDialog
    {
    }
}
