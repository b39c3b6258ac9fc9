using System.Windows;
using System.Windows.Controls;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// A text box that raises OnSearch with the typed keyword each time its text changes.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        /// <summary>
        /// Identifies the OnSearch routed event.
        /// </summary>
        public static readonly RoutedEvent OnSearchEvent =
            EventManager.RegisterRoutedEvent("OnSearch", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

        /// <summary>
        /// Occurs when the keyword changes; the arguments are SearchTextEventArgs.
        /// </summary>
        public event RoutedEventHandler OnSearch
        {
            add { AddHandler(OnSearchEvent, value); }
            remove { RemoveHandler(OnSearchEvent, value); }
        }

        /// <summary>
        /// Raises OnSearch with the new text.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            RaiseEvent(new SearchTextEventArgs(OnSearchEvent, Text));
        }
    }

    /// <summary>
    /// Arguments of SearchTextBox.OnSearch: the keyword to search for.
    /// </summary>
    public class SearchTextEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchTextEventArgs"/> class.
        /// </summary>
        public SearchTextEventArgs(RoutedEvent routedEvent, string keyword)
            : base(routedEvent)
        {
            Keyword = keyword;
        }

        /// <summary>
        /// Gets the keyword.
        /// </summary>
        public string Keyword { get; private set; }
    }
}
