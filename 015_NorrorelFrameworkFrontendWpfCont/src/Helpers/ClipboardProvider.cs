/*
 * Reads and writes plain text on the system clipboard, running each access synchronously on the
 * application's UI dispatcher.
 */
using System.Windows;
using Norrorel.Framework.Frontend.Interfaces.Other;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers
{
    public class ClipboardProvider : IClipboardProvider
    {
        public string GetData()
        {
            // Clipboard content that is not a string yields null.
            return Application.Current.Dispatcher.Invoke(() => Clipboard.GetData(DataFormats.Text) as string);
        }

        public void SetData(string s)
        {
            Application.Current.Dispatcher.Invoke(() => Clipboard.SetData(DataFormats.Text, s));
        }
    }
}
