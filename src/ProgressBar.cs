using System;

namespace Fenrirex.PasswordAuditTool
{
    /// <summary> A text progress bar drawn on one console line. </summary>
    public class ProgressBar : IDisposable
    {
        private const int BAR_WIDTH = 30;

        private readonly bool silent;
        private string lastText = "";

        /// <summary> Creates a bar; a silent bar draws nothing. </summary>
        public ProgressBar(bool silent)
        {
            this.silent = silent;
        }

        /// <summary> Draws the bar at the given fraction of the work, from 0 to 1. </summary>
        public void Report(double value)
        {
            value = Math.Max(0, Math.Min(1, value));
            var filled = (int)(value * BAR_WIDTH);
            UpdateText(String.Format("[{0}{1}] {2,3}%", new string('#', filled), new string('-', BAR_WIDTH - filled), (int)(value * 100)));
        }

        /// <summary> Replaces the bar's line with the given text. </summary>
        public void UpdateText(string text)
        {
            if (silent || text == lastText) return;

            // Overwrite the rest of a longer previous line with spaces.
            var padding = Math.Max(0, lastText.Length - text.Length);
            Console.Write("\r" + text + new string(' ', padding) + new string('\b', padding));
            lastText = text;
        }

        /// <summary> Ends the bar's line. </summary>
        public void Dispose()
        {
            if (!silent) Console.WriteLine();
        }
    }
}
