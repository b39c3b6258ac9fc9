/*
 * Maps a boolean to the word an audit entry shows for it, with the pair of words chosen by
 * TwoStateMode. Most modes read a localized label from LocalizationManager, either through a named
 * property or by a GetLocalizedString key, while StringValue writes the boolean itself.
 * AuditTrailStringBuilder calls GetValue for each boolean it logs. Standard and NONE have no case,
 * fall through the switch, and return string.Empty.
 */
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Infrastructure.AuditTrailServices
{
    public static class TwoStateValueManager
    {
        public static string GetValue(TwoStateMode twoStateMode, bool value)
        {
            // Starting from string.Empty gives a mode with no case a defined, non-null result.
            var text = string.Empty;

            switch (twoStateMode)
            {
                case TwoStateMode.CheckUncheck:
                    if (value)
                    {
                        text = LocalizationManager.AuditChecked;
                    }
                    else
                    {
                        text = LocalizationManager.AuditUnchecked;
                    }
                    break;
                case TwoStateMode.OnOff:
                    if (value)
                    {
                        text = LocalizationManager.On;
                    }
                    else
                    {
                        text = LocalizationManager.Off;
                    }
                    break;
                case TwoStateMode.EnabledDisabled:
                    if (value)
                    {
                        text = LocalizationManager.AuditEnabled;
                    }
                    else
                    {
                        text = LocalizationManager.AuditDisabled;
                    }
                    break;
                // The word order is the reverse of the mode's name: true gives the Cq label and
                // false gives the Fluorescence label.
                case TwoStateMode.FluorescenceCq:
                    if (value)
                    {
                        text = LocalizationManager.AuditCq;
                    }
                    else
                    {
                        text = LocalizationManager.AuditFluorescence;
                    }
                    break;
                // true writes the AuditAutoEnabled label and false writes the AuditManualEnabled
                // label.
                case TwoStateMode.AutoManual:
                    if (value)
                    {
                        text = LocalizationManager.AuditAutoEnabled;
                    }
                    else
                    {
                        text = LocalizationManager.AuditManualEnabled;
                    }
                    break;
                // true gives the first word of the mode's name: Horizontal here, and Log2 and Lock
                // in the cases below.
                case TwoStateMode.HorizontalVertical:
                    if (value)
                    {
                        text = LocalizationManager.AuditHorizontal;
                    }
                    else
                    {
                        text = LocalizationManager.AuditVertical;
                    }
                    break;
                case TwoStateMode.Log2Fold:
                    if (value)
                    {
                        text = LocalizationManager.Log2;
                    }
                    else
                    {
                        text = LocalizationManager.Fold;
                    }
                    break;
                case TwoStateMode.LockUnlock:
                    if (value)
                    {
                        text = LocalizationManager.Lock;
                    }
                    else
                    {
                        text = LocalizationManager.Unlock;
                    }
                    break;
                // Selected comes from a named property, while Unselected and both ShowOrNot words
                // are looked up by key on each call.
                case TwoStateMode.SelectedOrUnselected:
                    if (value)
                    {
                        text = LocalizationManager.Selected;
                    }
                    else
                    {
                        text = LocalizationManager.GetLocalizedString("Unselected");
                    }
                    break;
                case TwoStateMode.ShowOrNot:
                    if (value)
                    {
                        text = LocalizationManager.GetLocalizedString("Show");
                    }
                    else
                    {
                        text = LocalizationManager.GetLocalizedString("Hide");
                    }
                    break;
                // The value itself, "True" or "False", unlocalized.
                case TwoStateMode.StringValue:
                    text = value.ToString();
                    break;
            }

            // When the result is empty, a Compose overload that writes "{2} {3}" ends its entry
            // with a space after the property text.
            return text;
        }
    }
}
