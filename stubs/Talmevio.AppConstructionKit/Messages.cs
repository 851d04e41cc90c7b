// Stand-in for the maker's message boxes (Talmevio.Aop4Fun.Configuration.Messages): a question and
// an error box that return the button the user chose, shown through the app framework's dialog.
using System.Threading.Tasks;
using System.Windows;
using Talmevio.AppConstructionKit.AppControls;

namespace Talmevio.Aop4Fun.Configuration.Messages
{
    /// <summary>
    /// Message boxes with Yes and No buttons.
    /// </summary>
    public static class Message
    {
        /// <summary>
        /// Asks a yes/no question.
        /// </summary>
        public static Task<MessageBoxResult> QuestionAsync(string title, string text)
        {
            return new MessageDialog(text, title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes).ShowAsync();
        }

        /// <summary>
        /// Reports an error and asks whether to go on (Yes) or not (No).
        /// </summary>
        public static Task<MessageBoxResult> ErrorAsync(string title, string text)
        {
            return new MessageDialog(text, title, MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.Yes).ShowAsync();
        }
    }
}
