using Autodesk.Revit.UI;

namespace EnergyCostRange.Helpers
{
    /// <summary>
    /// Writes the add-in's log lines as comments into the host's journal.
    /// </summary>
    public class LogCommentToJournal
    {
        private readonly UIApplication _uiApp;

        public LogCommentToJournal(UIApplication uiApp)
        {
            _uiApp = uiApp;
        }

        public void LogInfo(string message)
        {
            _uiApp.Application.WriteJournalComment(message, true);
        }
    }
}
